// Stand-in for Managed DirectX's Direct3D and D3DX (Microsoft.DirectX.Direct3D), written from the
// project's callers. It is no renderer: the device keeps a 32-bit back buffer Bitmap that Clear,
// Font.DrawText and Sprite.Draw paint and Present copies onto the window; 3D calls (transforms,
// materials, textures, vertex buffers, DrawPrimitives, DrawSubset) are taken and kept, and nothing
// 3D is drawn.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }
    [Flags] public enum SpriteFlags { AlphaBlend = 0x10, SortDepthBackToFront = 0x80 }
    [Flags] public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40 }
    [Flags] public enum MeshFlags { OptimizeVertexCache = 0x4000000, SystemMemory = 0x110, Managed = 0x220 }
    public enum DeviceType { Hardware = 1 }
    public enum Format { Unknown = 0, A8R8G8B8 = 21, X8R8G8B8 = 22, R5G6B5 = 23 }
    public enum DepthFormat { D16 = 80 }
    public enum MultiSampleType { None = 0 }
    public enum PresentInterval { Default = 0, Immediate = unchecked((int)0x80000000) }
    public enum PresentFlag { None = 0 }
    public enum SwapEffect { Discard = 1 }
    public enum ResultCode { DeviceLost = -2005530520, DeviceNotReset = -2005530519 }
    public enum TransformType { View = 2, Projection = 3, World = 256 }
    public enum PrimitiveType { LineList = 2 }
    public enum Usage { None = 0 }
    public enum Pool { Managed = 1 }
    public enum LockFlags { None = 0 }
    public enum ImageFileFormat { Bmp = 0 }
    public enum BackBufferType { Mono = 0 }
    public enum LightType { Directional = 3 }
    public enum Blend { Zero = 1, One = 2, SourceAlpha = 5, InvSourceAlpha = 6, InvDestinationColor = 10 }
    public enum VertexBlend { Disable = 0, OneWeights = 1, TwoWeights = 2, ThreeWeights = 3, ZeroWeights = 256 }
    public enum BlendOperation { }
    public enum Compare { }
    public enum ColorSource { }
    public enum ColorWriteEnable { }
    public enum StencilOperation { }
    public enum Cull { }
    public enum FillMode { }
    public enum FogMode { }
    public enum DegreeType { }
    public enum PatchEdge { }
    public enum ShadeMode { }
    public enum WrapCoordinates { }

    public static class Manager
    {
        /// <summary>
        /// Gives fixed capabilities here, whatever the adapter and device type. Direct3D reports
        /// the hardware's own.
        /// </summary>
        public static Caps GetDeviceCaps(int adapter, DeviceType deviceType) { return new Caps(); }

        /// <summary>Every format pair is taken, with no multisample quality levels.</summary>
        public static bool CheckDeviceType(int adapter, DeviceType checkType, Format displayFormat,
            Format backBufferFormat, bool windowed, out int qualityLevels)
        {
            qualityLevels = 0;
            return true;
        }
    }

    /// <summary>Vertices are processed in software, so no hardware transform and lighting.</summary>
    public class Caps
    {
        public DeviceCapabilities DeviceCaps { get; } = new DeviceCapabilities();
        public int MaxVertexBlendMatrices { get { return 4; } }
        public int MaxVertexBlendMatrixIndex { get { return 255; } }
    }

    public class DeviceCapabilities
    {
        public bool SupportsHardwareTransformAndLight { get { return false; } }
    }

    public class PresentParameters
    {
        public DepthFormat AutoDepthStencilFormat;
        public int BackBufferCount;
        public int BackBufferHeight;
        public int BackBufferWidth;
        public Format BackBufferFormat;
        public Control DeviceWindow;
        public bool EnableAutoDepthStencil;
        public bool ForceNoMultiThreadedFlag;
        public int FullScreenRefreshRateInHz;
        public MultiSampleType MultiSample;
        public int MultiSampleQuality;
        public PresentInterval PresentationInterval;
        public PresentFlag PresentFlag;
        public SwapEffect SwapEffect;
        public bool Windowed;

        internal PresentParameters Copy() { return (PresentParameters)MemberwiseClone(); }
    }

    public struct DeviceCreationParameters
    {
        public int AdapterOrdinal { get; internal set; }
        public IntPtr FocusWindowHandle { get; internal set; }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinZ;
        public float MaxZ;
    }

    public struct Material
    {
        public Color Diffuse;
        public Color Ambient;
        public Color Specular;
        public Color Emissive;
        public float SpecularSharpness;
    }

    public class Device : IDisposable
    {
        readonly Control window;
        readonly int adapter;
        PresentParameters presentParameters;
        Bitmap backBuffer;
        Rectangle windowedBounds;
        bool fullScreen;
        Graphics windowGraphics;
        IntPtr windowGraphicsHandle;
        Size windowGraphicsSize;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            PresentParameters presentationParameters)
        {
            // deviceType and behaviorFlags go unused here.
            window = renderWindow;
            this.adapter = adapter;
            Lights = new Lights();
            Transform = new Transforms();
            DeviceCaps = new Caps();
            Reset(presentationParameters);
        }

        public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags,
            PresentParameters presentationParameters)
            : this(adapter, deviceType, Control.FromHandle(renderWindowHandle), behaviorFlags, presentationParameters) { }

        public PresentParameters PresentationParameters { get { return presentParameters.Copy(); } }
        public DeviceCreationParameters CreationParameters
        {
            get { return new DeviceCreationParameters { AdapterOrdinal = adapter, FocusWindowHandle = window == null ? IntPtr.Zero : window.Handle }; }
        }
        public Caps DeviceCaps { get; private set; }
        public RenderStates RenderState { get; private set; }
        public Lights Lights { get; private set; }
        public Transforms Transform { get; private set; }
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public Viewport Viewport
        {
            // Read-only here and always the whole back buffer, whereas Direct3D lets a viewport be
            // set.
            get { return new Viewport { Width = backBuffer.Width, Height = backBuffer.Height, MinZ = 0, MaxZ = 1 }; }
        }

        internal Graphics BackBufferGraphics { get; private set; }
        internal Texture[] Textures { get; } = new Texture[8];
        internal VertexBuffer[] StreamSources { get; } = new VertexBuffer[8];

        public void SetTransform(TransformType state, Matrix matrix)
        {
            switch (state)
            {
                case TransformType.World: Transform.World = matrix; break;
                case TransformType.View: Transform.View = matrix; break;
                case TransformType.Projection: Transform.Projection = matrix; break;
            }
        }

        public void SetTexture(int stage, Texture texture) { Textures[stage] = texture; }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
        {
            // offsetInBytes goes unused here.
            StreamSources[streamNumber] = streamData;
        }

        /// <summary>Taken; nothing 3D is drawn.</summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            // Only the Target flag acts. There is no depth or stencil buffer here, so ZBuffer,
            // zdepth and stencil are ignored.
            if ((flags & ClearFlags.Target) != 0) BackBufferGraphics.Clear(color);
        }

        /// <summary>
        /// BeginScene and EndScene do nothing here and are not checked for pairing, which Direct3D
        /// does.
        /// </summary>
        public void BeginScene() { }

        public void EndScene() { }

        /// <summary>Paints the back buffer onto the window's client area, stretched to fit.</summary>
        public void Present()
        {
            if (window == null || window.IsDisposed || !window.IsHandleCreated) return;
            // One window Graphics is kept while the window stays the same: under Mono, making one a
            // frame slows the message loop.
            if (windowGraphics == null || windowGraphicsHandle != window.Handle || windowGraphicsSize != window.ClientSize)
            {
                if (windowGraphics != null) windowGraphics.Dispose();
                windowGraphics = window.CreateGraphics();
                windowGraphicsHandle = window.Handle;
                windowGraphicsSize = window.ClientSize;
            }
            if (window.ClientSize == backBuffer.Size)
                windowGraphics.DrawImageUnscaled(backBuffer, 0, 0);
            else
                windowGraphics.DrawImage(backBuffer, window.ClientRectangle);
            windowGraphics.Flush();
        }

        /// <summary>
        /// Takes the new parameters, remakes the back buffer and, as Direct3D's Reset does, puts render
        /// states, lights and transforms back to their defaults.
        /// </summary>
        public void Reset(PresentParameters presentationParameters)
        {
            presentParameters = presentationParameters.Copy();
            if (BackBufferGraphics != null) BackBufferGraphics.Dispose();
            if (backBuffer != null) backBuffer.Dispose();
            int width = presentParameters.BackBufferWidth > 0 ? presentParameters.BackBufferWidth : window.ClientSize.Width;
            int height = presentParameters.BackBufferHeight > 0 ? presentParameters.BackBufferHeight : window.ClientSize.Height;
            backBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            BackBufferGraphics = Graphics.FromImage(backBuffer);
            RenderState = new RenderStates();
            for (int i = 0; i < Lights.Count; i++) Lights[i].FromLight(new Light());
            Transform.World = Transform.View = Transform.Projection = Matrix.Identity;
            Form form = window as Form;
            if (form == null) return;
            // Full screen is imitated by a borderless, topmost form over the screen. The display
            // mode is not changed, as it is in Direct3D's full screen.
            if (!presentParameters.Windowed && !fullScreen)
            {
                windowedBounds = form.Bounds;
                form.FormBorderStyle = FormBorderStyle.None;
                form.TopMost = true;
                form.Bounds = Screen.FromControl(form).Bounds;
                fullScreen = true;
            }
            else if (presentParameters.Windowed && fullScreen)
            {
                form.Location = windowedBounds.Location;
                fullScreen = false;
            }
        }

        public bool CheckCooperativeLevel(out int result)
        {
            // The device is never reported lost here, whereas Direct3D can give DeviceLost or
            // DeviceNotReset.
            result = 0;
            return true;
        }

        public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
        {
            // swapChain, backBuffer and type go unused. The surface wraps the live back buffer,
            // not a copy.
            return new Surface(this.backBuffer);
        }

        public void Dispose()
        {
            if (windowGraphics != null) windowGraphics.Dispose();
            windowGraphics = null;
            if (BackBufferGraphics != null) BackBufferGraphics.Dispose();
            if (backBuffer != null) backBuffer.Dispose();
            BackBufferGraphics = null;
            backBuffer = null;
        }
    }

    /// <summary>The render states the project reads and writes, at Direct3D's defaults.</summary>
    public class RenderStates
    {
        public float AdaptiveTessellateW { get; set; }
        public float AdaptiveTessellateX { get; set; }
        public float AdaptiveTessellateY { get; set; }
        public float AdaptiveTessellateZ { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public BlendOperation AlphaBlendOperation { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public Compare AlphaFunction { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public bool AlphaTestEnable { get; set; }
        public Color Ambient { get; set; }
        public int AmbientColor { get; set; }
        public ColorSource AmbientMaterialSource { get; set; }
        public bool AntiAliasedLineEnable { get; set; }
        public Color BlendFactor { get; set; }
        public int BlendFactorColor { get; set; }
        public BlendOperation BlendOperation { get; set; }
        public bool Clipping { get; set; }
        public bool ColorVertex { get; set; }
        public ColorWriteEnable ColorWriteEnable { get; set; }
        public ColorWriteEnable ColorWriteEnable1 { get; set; }
        public ColorWriteEnable ColorWriteEnable2 { get; set; }
        public ColorWriteEnable ColorWriteEnable3 { get; set; }
        public StencilOperation CounterClockwiseStencilFail { get; set; }
        public Compare CounterClockwiseStencilFunction { get; set; }
        public StencilOperation CounterClockwiseStencilPass { get; set; }
        public StencilOperation CounterClockwiseStencilZBufferFail { get; set; }
        public Cull CullMode { get; set; }
        public bool DebugMonitorTokenEnabled { get; set; }
        public float DepthBias { get; set; }
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public ColorSource DiffuseMaterialSource { get; set; }
        public bool DitherEnable { get; set; }
        public ColorSource EmissiveMaterialSource { get; set; }
        public bool EnableAdaptiveTessellation { get; set; }
        public FillMode FillMode { get; set; }
        public Color FogColor { get; set; }
        public int FogColorValue { get; set; }
        public float FogDensity { get; set; } = 1;
        public bool FogEnable { get; set; }
        public float FogEnd { get; set; } = 1;
        public float FogStart { get; set; }
        public FogMode FogTableMode { get; set; }
        public FogMode FogVertexMode { get; set; }
        public bool IndexedVertexBlendEnable { get; set; }
        public bool LastPixel { get; set; }
        public bool Lighting { get; set; } = true;
        public bool LocalViewer { get; set; }
        public float MaxTessellationLevel { get; set; }
        public float MinTessellationLevel { get; set; }
        public bool MultiSampleAntiAlias { get; set; }
        public int MultiSampleMask { get; set; }
        public DegreeType NormalDegree { get; set; }
        public bool NormalizeNormals { get; set; }
        public PatchEdge PatchEdgeStyle { get; set; }
        public float PointScaleA { get; set; }
        public float PointScaleB { get; set; }
        public float PointScaleC { get; set; } = 1;
        public bool PointScaleEnable { get; set; }
        public float PointSize { get; set; } = 1;
        public float PointSizeMax { get; set; }
        public float PointSizeMin { get; set; }
        public bool PointSpriteEnable { get; set; }
        public DegreeType PositionDegree { get; set; }
        public bool RangeFogEnable { get; set; }
        public int ReferenceAlpha { get; set; }
        public int ReferenceStencil { get; set; }
        public bool ScissorTestEnable { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public ShadeMode ShadeMode { get; set; }
        public float SlopeScaleDepthBias { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
        public bool SpecularEnable { get; set; }
        public ColorSource SpecularMaterialSource { get; set; }
        public bool SrgbWriteEnable { get; set; }
        public bool StencilEnable { get; set; }
        public StencilOperation StencilFail { get; set; }
        public Compare StencilFunction { get; set; }
        public int StencilMask { get; set; }
        public StencilOperation StencilPass { get; set; }
        public int StencilWriteMask { get; set; }
        public StencilOperation StencilZBufferFail { get; set; }
        public int TextureFactor { get; set; }
        public float TweenFactor { get; set; }
        public bool TwoSidedStencilMode { get; set; }
        public bool UseWBuffer { get; set; }
        public VertexBlend VertexBlend { get; set; }
        public WrapCoordinates Wrap0 { get; set; }
        public WrapCoordinates Wrap1 { get; set; }
        public WrapCoordinates Wrap10 { get; set; }
        public WrapCoordinates Wrap11 { get; set; }
        public WrapCoordinates Wrap12 { get; set; }
        public WrapCoordinates Wrap13 { get; set; }
        public WrapCoordinates Wrap14 { get; set; }
        public WrapCoordinates Wrap15 { get; set; }
        public WrapCoordinates Wrap2 { get; set; }
        public WrapCoordinates Wrap3 { get; set; }
        public WrapCoordinates Wrap4 { get; set; }
        public WrapCoordinates Wrap5 { get; set; }
        public WrapCoordinates Wrap6 { get; set; }
        public WrapCoordinates Wrap7 { get; set; }
        public WrapCoordinates Wrap8 { get; set; }
        public WrapCoordinates Wrap9 { get; set; }
        public bool ZBufferEnable { get; set; } = true;
        public Compare ZBufferFunction { get; set; }
        public bool ZBufferWriteEnable { get; set; } = true;
    }

    public class Transforms
    {
        readonly Matrix[] worldMatrices = new Matrix[256];

        public Matrix World { get { return worldMatrices[0]; } set { worldMatrices[0] = value; } }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void SetWorldMatrixByIndex(int index, Matrix matrix) { worldMatrices[index] = matrix; }
    }

    public class Lights
    {
        readonly Light[] lights = new Light[8];

        internal Lights()
        {
            for (int i = 0; i < lights.Length; i++) lights[i] = new Light();
        }

        public int Count { get { return lights.Length; } }
        public Light this[int index] { get { return lights[index]; } }
    }

    public class Light
    {
        public LightType Type { get; set; } = LightType.Directional;
        public Color Diffuse { get; set; } = Color.White;
        public Color Specular { get; set; }
        public Color Ambient { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; } = new Vector3(0, 0, 1);
        public float Range { get; set; }
        public float Falloff { get; set; }
        public float InnerConeAngle { get; set; }
        public float OuterConeAngle { get; set; }
        public bool Enabled { get; set; }

        /// <summary>Hands the values to the device: this Light is the device's own, so nothing is left to do.</summary>
        public void Update() { }

        public void FromLight(Light light)
        {
            Type = light.Type; Diffuse = light.Diffuse; Specular = light.Specular; Ambient = light.Ambient;
            Position = light.Position; Direction = light.Direction; Range = light.Range; Falloff = light.Falloff;
            InnerConeAngle = light.InnerConeAngle; OuterConeAngle = light.OuterConeAngle; Enabled = light.Enabled;
        }
    }

    public class Surface : IDisposable
    {
        internal Surface(Bitmap bitmap) { Bitmap = bitmap; }

        internal Bitmap Bitmap { get; private set; }

        /// <summary>The bitmap is the device's back buffer, so the device keeps it.</summary>
        public void Dispose() { }
    }

    public static class SurfaceLoader
    {
        /// <summary>The surface as a BMP, at position 0.</summary>
        public static GraphicsStream SaveToStream(ImageFileFormat destFormat, Surface sourceSurface)
        {
            GraphicsStream stream = new GraphicsStream();
            // destFormat goes unused here.
            sourceSurface.Bitmap.Save(stream, ImageFormat.Bmp);
            stream.Position = 0;
            return stream;
        }
    }

    public class Texture : IDisposable
    {
        /// <summary>Keeps its own copy of the bitmap.</summary>
        public Texture(Device device, Bitmap image, Usage usage, Pool pool)
        {
            // device, usage and pool go unused here.
            Bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(Bitmap)) g.DrawImage(image, 0, 0, image.Width, image.Height);
        }

        internal Bitmap Bitmap { get; private set; }

        public void Dispose() { Bitmap.Dispose(); }
    }

    public static class TextureLoader
    {
        public static Texture FromFile(Device device, string srcFile)
        {
            if (!File.Exists(srcFile)) throw new FileNotFoundException("Texture file not found.", srcFile);
            using (Bitmap image = new Bitmap(srcFile)) return new Texture(device, image, Usage.None, Pool.Managed);
        }

        public static Texture FromStream(Device device, Stream stream)
        {
            using (Bitmap image = new Bitmap(stream)) return new Texture(device, image, Usage.None, Pool.Managed);
        }
    }

    public class Sprite : IDisposable
    {
        readonly Device device;

        public Sprite(Device device)
        {
            this.device = device;
            Transform = Matrix.Identity;
        }

        public Matrix Transform { get; set; }

        /// <summary>
        /// flags go unused: no alpha or sort state is set. Draw paints at once instead of being
        /// batched until End, as D3DX's sprite is.
        /// </summary>
        public void Begin(SpriteFlags flags) { }

        public void End() { }

        /// <summary>
        /// Paints the texture (srcRectangle, or all of it when empty) at position - center, through
        /// the 2D part of Transform, tinted by color.
        /// </summary>
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color)
        {
            // The Z values of position and center go unused here, so depth sorting has no effect.
            Graphics g = device.BackBufferGraphics;
            Rectangle source = srcRectangle.IsEmpty
                ? new Rectangle(0, 0, srcTexture.Bitmap.Width, srcTexture.Bitmap.Height) : srcRectangle;
            Matrix m = Transform;
            using (System.Drawing.Drawing2D.Matrix transform = new System.Drawing.Drawing2D.Matrix(m.M11, m.M12, m.M21, m.M22, m.M41, m.M42))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix(new float[][] {
                    new float[] { color.R / 255f, 0, 0, 0, 0 },
                    new float[] { 0, color.G / 255f, 0, 0, 0 },
                    new float[] { 0, 0, color.B / 255f, 0, 0 },
                    new float[] { 0, 0, 0, color.A / 255f, 0 },
                    new float[] { 0, 0, 0, 0, 1 } }));
                g.Transform = transform;
                g.DrawImage(srcTexture.Bitmap,
                    new Rectangle((int)Math.Round(position.X - center.X), (int)Math.Round(position.Y - center.Y), source.Width, source.Height),
                    source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
                g.ResetTransform();
            }
        }

        public void Dispose() { }
    }

    public struct FontDescription
    {
        public string FaceName { get; set; }
        public int Height { get; set; }
    }

    public class Font : IDisposable
    {
        readonly Device device;
        readonly System.Drawing.Font font;

        /// <summary>A System.Drawing font of that face and pixel height (the system's fallback where the face is missing).</summary>
        public Font(Device device, FontDescription description)
        {
            this.device = device;
            font = new System.Drawing.Font(description.FaceName, description.Height, GraphicsUnit.Pixel);
        }

        public void DrawText(Sprite sprite, string text, Point position, Color color)
        {
            // sprite goes unused. The text is painted straight onto the back buffer rather than
            // through the sprite's batch.
            using (SolidBrush brush = new SolidBrush(color))
                device.BackBufferGraphics.DrawString(text, font, brush, position.X, position.Y);
        }

        public void DrawText(Sprite sprite, string text, int x, int y, Color color)
        {
            DrawText(sprite, text, new Point(x, y), color);
        }

        public void Dispose() { font.Dispose(); }
    }

    public class VertexBuffer : IDisposable
    {
        GraphicsStream locked;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            Vertices = Array.CreateInstance(typeVertexType, numVerts);
        }

        internal Array Vertices { get; private set; }

        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
        {
            // offsetToLock, sizeToLock and flags go unused. Each lock hands out a fresh stream
            // rather than the buffer's memory, and Unlock copies from the first vertex.
            return locked = new GraphicsStream();
        }

        /// <summary>Takes the vertices written to the locked stream.</summary>
        public void Unlock()
        {
            if (locked != null && locked.WrittenArray != null)
                Array.Copy(locked.WrittenArray, Vertices, Math.Min(locked.WrittenArray.Length, Vertices.Length));
            locked = null;
        }

        public void Dispose() { }
    }

    public static class CustomVertex
    {
        public struct PositionColored
        {
            public float X;
            public float Y;
            public float Z;
            public int Color;

            public PositionColored(float xvalue, float yvalue, float zvalue, int c)
            {
                X = xvalue; Y = yvalue; Z = zvalue; Color = c;
            }

            public static VertexFormats Format { get { return VertexFormats.Position | VertexFormats.Diffuse; } }
        }
    }
}
