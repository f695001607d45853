// Stand-in for D3DX's .x file loader: reads text .x files (header "xof 0303txt 0032") into objects,
// and builds meshes, frame hierarchies, skin information and animation sets from them. Read:
// Frame, FrameTransformMatrix, Mesh, MeshNormals, MeshMaterialList, Material, TextureFilename,
// SkinWeights, AnimTicksPerSecond, AnimationSet, Animation and AnimationKey; others are skipped.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
    internal class XFile
    {
        /// <summary>An object: its type, name, data values (numbers and strings), children and references.</summary>
        internal class XObject
        {
            public string Type;
            public string Name;
            public string Reference;
            public readonly List<string> Data = new List<string>();
            public readonly List<XObject> Children = new List<XObject>();
            int next;

            public string NextString() { return Data[next++]; }
            public int NextInt() { return (int)float.Parse(Data[next++], CultureInfo.InvariantCulture); }
            public float NextFloat() { return float.Parse(Data[next++], CultureInfo.InvariantCulture); }
            public Matrix NextMatrix()
            {
                Matrix m = new Matrix
                {
                    M11 = NextFloat(), M12 = NextFloat(), M13 = NextFloat(), M14 = NextFloat(),
                    M21 = NextFloat(), M22 = NextFloat(), M23 = NextFloat(), M24 = NextFloat(),
                    M31 = NextFloat(), M32 = NextFloat(), M33 = NextFloat(), M34 = NextFloat(),
                    M41 = NextFloat(), M42 = NextFloat(), M43 = NextFloat(), M44 = NextFloat(),
                };
                return m;
            }
            public void Rewind() { next = 0; }
        }

        readonly List<XObject> topLevel = new List<XObject>();
        readonly Dictionary<string, XObject> named = new Dictionary<string, XObject>();
        readonly List<string> tokens = new List<string>();
        int position;

        public static XFile Read(Stream stream)
        {
            string text = new StreamReader(stream, Encoding.ASCII).ReadToEnd();
            // Only text files are accepted here; binary and compressed .x files throw
            // InvalidDataException, while the D3DX loaders read those formats as well as text.
            if (text.Length < 16 || !text.StartsWith("xof ") || text.Substring(8, 4) != "txt ")
                throw new InvalidDataException("Only text .x files are read.");
            XFile file = new XFile();
            file.tokenize(text.Substring(16));
            while (file.position < file.tokens.Count)
            {
                XObject o = file.parseObject();
                if (o != null) file.topLevel.Add(o);
            }
            return file;
        }

        void tokenize(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c) || c == ';' || c == ',') { i++; continue; }
                if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/'))
                {
                    while (i < text.Length && text[i] != '\n') i++;
                    continue;
                }
                if (c == '<')
                {
                    while (i < text.Length && text[i] != '>') i++;
                    i++;
                    continue;
                }
                if (c == '{' || c == '}' || c == '[' || c == ']') { tokens.Add(c.ToString()); i++; continue; }
                if (c == '"')
                {
                    int end = text.IndexOf('"', i + 1);
                    if (end < 0) end = text.Length;
                    tokens.Add(text.Substring(i, end - i));
                    i = end + 1;
                    continue;
                }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && ";,{}[]\"<".IndexOf(text[i]) < 0) i++;
                tokens.Add(text.Substring(start, i - start));
            }
        }

        static bool isName(string token)
        {
            return token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_');
        }

        /// <summary>Type [name] { data children }; a template declaration is skipped and gives null.</summary>
        XObject parseObject()
        {
            XObject o = new XObject { Type = tokens[position++] };
            if (isName(tokens[position]) && tokens[position] != "{") o.Name = tokens[position++];
            if (tokens[position] != "{") throw new InvalidDataException("Expected { after " + o.Type + ".");
            position++;
            if (o.Type == "template")
            {
                int depth = 1;
                while (depth > 0)
                {
                    string token = tokens[position++];
                    if (token == "{") depth++;
                    else if (token == "}") depth--;
                }
                return null;
            }
            while (tokens[position] != "}")
            {
                string token = tokens[position];
                if (token == "{")
                {
                    o.Children.Add(new XObject { Reference = tokens[position + 1] });
                    position += 3;
                }
                else if (isName(token))
                    o.Children.Add(parseObject());
                else
                {
                    o.Data.Add(token[0] == '"' ? token.Substring(1) : token);
                    position++;
                }
            }
            position++;
            if (o.Name != null) named[o.Name] = o;
            return o;
        }

        XObject resolve(XObject o)
        {
            if (o.Reference == null) return o;
            XObject target;
            return named.TryGetValue(o.Reference, out target) ? target : null;
        }

        public XObject FindFirst(string type)
        {
            Stack<XObject> stack = new Stack<XObject>();
            for (int i = topLevel.Count - 1; i >= 0; i--) stack.Push(topLevel[i]);
            while (stack.Count > 0)
            {
                XObject o = stack.Pop();
                if (o.Type == type) return o;
                for (int i = o.Children.Count - 1; i >= 0; i--) if (o.Children[i].Type != null) stack.Push(o.Children[i]);
            }
            return null;
        }

        static Color readColor(XObject o, bool alpha)
        {
            float r = o.NextFloat(), g = o.NextFloat(), b = o.NextFloat(), a = alpha ? o.NextFloat() : 1;
            Func<float, int> byteOf = v => Math.Max(0, Math.Min(255, (int)Math.Round(v * 255)));
            return Color.FromArgb(byteOf(a), byteOf(r), byteOf(g), byteOf(b));
        }

        static ExtendedMaterial readMaterial(XObject o)
        {
            o.Rewind();
            Material m = new Material();
            m.Diffuse = readColor(o, true);
            m.SpecularSharpness = o.NextFloat();
            m.Specular = readColor(o, false);
            m.Emissive = readColor(o, false);
            string texture = null;
            foreach (XObject child in o.Children)
                if (child.Type == "TextureFilename") { child.Rewind(); texture = child.NextString(); }
            return new ExtendedMaterial { Material3D = m, TextureFilename = texture };
        }

        /// <summary>A Mesh object with its materials and, where it has SkinWeights, its skin.</summary>
        public Mesh ReadMesh(XObject o, Device device, out ExtendedMaterial[] materials, out SkinInformation skin)
        {
            o.Rewind();
            Vector3[] positions = new Vector3[o.NextInt()];
            for (int i = 0; i < positions.Length; i++) positions[i] = new Vector3(o.NextFloat(), o.NextFloat(), o.NextFloat());
            int faceCount = o.NextInt();
            List<int> indices = new List<int>();
            List<int> faceOfTriangle = new List<int>();
            for (int f = 0; f < faceCount; f++)
            {
                int[] face = new int[o.NextInt()];
                for (int k = 0; k < face.Length; k++) face[k] = o.NextInt();
                for (int k = 1; k + 1 < face.Length; k++)
                {
                    indices.AddRange(new[] { face[0], face[k], face[k + 1] });
                    faceOfTriangle.Add(f);
                }
            }
            VertexFormats format = VertexFormats.Position;
            List<ExtendedMaterial> materialList = new List<ExtendedMaterial>();
            int[] faceMaterials = new int[faceCount];
            List<SkinInformation.Bone> bones = new List<SkinInformation.Bone>();
            foreach (XObject child in o.Children)
            {
                if (child.Type == "MeshNormals") format |= VertexFormats.Normal;
                else if (child.Type == "MeshMaterialList")
                {
                    child.Rewind();
                    child.NextInt();
                    int indexCount = child.NextInt();
                    for (int f = 0; f < faceCount; f++)
                        faceMaterials[f] = f < indexCount ? child.NextInt() : (f > 0 ? faceMaterials[f - 1] : 0);
                    foreach (XObject m in child.Children)
                    {
                        XObject material = resolve(m);
                        if (material != null && material.Type == "Material") materialList.Add(readMaterial(material));
                    }
                }
                else if (child.Type == "SkinWeights")
                {
                    child.Rewind();
                    SkinInformation.Bone bone = new SkinInformation.Bone { Name = child.NextString() };
                    bone.Vertices = new int[child.NextInt()];
                    bone.Weights = new float[bone.Vertices.Length];
                    for (int i = 0; i < bone.Vertices.Length; i++) bone.Vertices[i] = child.NextInt();
                    for (int i = 0; i < bone.Weights.Length; i++) bone.Weights[i] = child.NextFloat();
                    bone.Offset = child.NextMatrix();
                    bones.Add(bone);
                }
            }
            if (materialList.Count == 0)
                materialList.Add(new ExtendedMaterial { Material3D = new Material { Diffuse = Color.White } });
            int[] attributes = new int[faceOfTriangle.Count];
            for (int t = 0; t < attributes.Length; t++) attributes[t] = faceMaterials[faceOfTriangle[t]];
            materials = materialList.ToArray();
            skin = bones.Count > 0 ? new SkinInformation(bones.ToArray()) : null;
            return new Mesh(device, format, positions, indices.ToArray(), attributes, materials.Length);
        }

        /// <summary>Three neighbouring faces a face (-1 where an edge has none).</summary>
        static GraphicsStream adjacency(Mesh mesh)
        {
            int[] indices = mesh.IndexBuffer.Indices;
            Dictionary<long, int> edges = new Dictionary<long, int>();
            int[] result = new int[indices.Length];
            for (int i = 0; i < result.Length; i++) result[i] = -1;
            for (int f = 0; f < mesh.NumberFaces; f++)
                for (int k = 0; k < 3; k++)
                {
                    int a = indices[f * 3 + k], b = indices[f * 3 + (k + 1) % 3];
                    long key = (long)Math.Min(a, b) << 32 | (uint)Math.Max(a, b);
                    int other;
                    if (edges.TryGetValue(key, out other))
                    {
                        result[f * 3 + k] = other / 3;
                        result[other] = f;
                    }
                    else edges[key] = f * 3 + k;
                }
            GraphicsStream stream = new GraphicsStream();
            BinaryWriter writer = new BinaryWriter(stream);
            foreach (int face in result) writer.Write(face);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        Frame buildFrame(XObject o, Device device, AllocateHierarchy allocator)
        {
            Frame frame = allocator.CreateFrame(o.Name ?? "");
            Frame lastChild = null;
            MeshContainer lastContainer = null;
            foreach (XObject reference in o.Children)
            {
                XObject child = resolve(reference);
                if (child == null) continue;
                if (child.Type == "FrameTransformMatrix")
                {
                    child.Rewind();
                    frame.TransformationMatrix = child.NextMatrix();
                }
                else if (child.Type == "Frame")
                {
                    Frame childFrame = buildFrame(child, device, allocator);
                    if (lastChild == null) frame.FrameFirstChild = childFrame; else lastChild.FrameSibling = childFrame;
                    lastChild = childFrame;
                }
                else if (child.Type == "Mesh")
                {
                    ExtendedMaterial[] materials;
                    SkinInformation skin;
                    Mesh mesh = ReadMesh(child, device, out materials, out skin);
                    MeshContainer container = allocator.CreateMeshContainer(child.Name ?? "", new MeshData { Mesh = mesh },
                        materials, new EffectInstance[0], adjacency(mesh), skin);
                    if (lastContainer == null) frame.MeshContainer = container; else lastContainer.NextContainer = container;
                    lastContainer = container;
                }
            }
            return frame;
        }

        /// <summary>The top-level frames as siblings; top-level meshes go into an unnamed frame first.</summary>
        public Frame BuildHierarchy(Device device, AllocateHierarchy allocator)
        {
            XObject meshHolder = new XObject { Type = "Frame" };
            Frame first = null, last = null;
            foreach (XObject o in topLevel)
            {
                if (o.Type == "Mesh") meshHolder.Children.Add(o);
                if (o.Type != "Frame") continue;
                Frame frame = buildFrame(o, device, allocator);
                if (last == null) first = frame; else last.FrameSibling = frame;
                last = frame;
            }
            if (meshHolder.Children.Count > 0)
            {
                Frame frame = buildFrame(meshHolder, device, allocator);
                frame.FrameSibling = first;
                first = frame;
            }
            return first;
        }

        /// <summary>One AnimationSet per AnimationSet object, in file order.</summary>
        public AnimationController BuildAnimationController()
        {
            double ticksPerSecond = 4800;
            List<AnimationSet> sets = new List<AnimationSet>();
            HashSet<string> outputs = new HashSet<string>();
            foreach (XObject o in topLevel)
            {
                if (o.Type == "AnimTicksPerSecond") { o.Rewind(); ticksPerSecond = o.NextInt(); }
            }
            foreach (XObject o in topLevel)
            {
                if (o.Type != "AnimationSet") continue;
                double lastTick = 0;
                foreach (XObject animation in o.Children)
                {
                    if (animation.Type != "Animation") continue;
                    foreach (XObject child in animation.Children)
                    {
                        if (child.Reference != null) outputs.Add(child.Reference);
                        else if (child.Type == "Frame" && child.Name != null) outputs.Add(child.Name);
                        if (child.Type != "AnimationKey") continue;
                        child.Rewind();
                        child.NextInt();
                        int keyCount = child.NextInt();
                        for (int k = 0; k < keyCount; k++)
                        {
                            lastTick = Math.Max(lastTick, child.NextInt());
                            int valueCount = child.NextInt();
                            // Key values are read only to step past them, and only the latest tick
                            // is kept, so each animation set here knows its length but has no
                            // keyframes, unlike D3DX, whose keyframed animation sets keep the keys
                            // for interpolation.
                            for (int v = 0; v < valueCount; v++) child.NextFloat();
                        }
                    }
                }
                sets.Add(new AnimationSet(o.Name ?? "", lastTick / ticksPerSecond));
            }
            return new AnimationController(sets.ToArray(), outputs.Count, 2);
        }
    }
}
