// Stand-in for Managed DirectX's DirectInput (Microsoft.DirectX.DirectInput), written from the
// project's callers. The keyboard and mouse devices read the key and mouse events of the control
// handed to SetCooperativeLevel; no game controller is attached to these machines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }
    public enum EnumDevicesFlags { AttachedOnly = 1 }
    public enum DeviceDataFormat { Keyboard, Mouse, Joystick }
    [Flags] public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Background = 8 }
    public enum ParameterHow { ById = 1 }
    [Flags] public enum DeviceObjectTypeFlags { Axis = 3 }

    /// <summary>DIJOYSTATE's offsets.</summary>
    public enum JoystickOffset { X = 0, Y = 4, Z = 8, Rz = 20, PointOfView0 = 32, Button0 = 48 }

    /// <summary>DirectInput's key codes.</summary>
    public enum Key
    {
        Escape = 1, D1 = 2, D2 = 3, D3 = 4, D4 = 5, D5 = 6, D6 = 7, D7 = 8, D8 = 9, D9 = 10, D0 = 11,
        Minus = 12, Equals = 13, Back = 14, Tab = 15,
        Q = 16, W = 17, E = 18, R = 19, T = 20, Y = 21, U = 22, I = 23, O = 24, P = 25,
        LeftBracket = 26, RightBracket = 27, Return = 28, LeftControl = 29,
        A = 30, S = 31, D = 32, F = 33, G = 34, H = 35, J = 36, K = 37, L = 38,
        SemiColon = 39, Apostrophe = 40, Grave = 41, LeftShift = 42, BackSlash = 43,
        Z = 44, X = 45, C = 46, V = 47, B = 48, N = 49, M = 50,
        Comma = 51, Period = 52, Slash = 53, RightShift = 54, NumPadStar = 55, LeftAlt = 56, Space = 57,
        CapsLock = 58, F1 = 59, F2 = 60, F3 = 61, F4 = 62, F5 = 63, F6 = 64, F7 = 65, F8 = 66, F9 = 67, F10 = 68,
        Numlock = 69, Scroll = 70, NumPad7 = 71, NumPad8 = 72, NumPad9 = 73, NumPadMinus = 74,
        NumPad4 = 75, NumPad5 = 76, NumPad6 = 77, NumPadPlus = 78, NumPad1 = 79, NumPad2 = 80, NumPad3 = 81,
        NumPad0 = 82, NumPadPeriod = 83, F11 = 87, F12 = 88, NumPadEnter = 156, RightControl = 157,
        Divide = 181, SysRq = 183, RightAlt = 184, Pause = 197, Home = 199, UpArrow = 200, PageUp = 201,
        LeftArrow = 203, RightArrow = 205, End = 207, DownArrow = 208, PageDown = 209, Insert = 210, Delete = 211,
        LeftWindows = 219, RightWindows = 220, Apps = 221,
        Up = 200, Left = 203, Right = 205, Down = 208,
    }

    public static class SystemGuid
    {
        public static readonly Guid Keyboard = new Guid("6f1d2b61-d5a0-11cf-bfc7-444553540000");
        public static readonly Guid Mouse = new Guid("6f1d2b60-d5a0-11cf-bfc7-444553540000");
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
    }

    public class DeviceList : IEnumerable
    {
        readonly List<DeviceInstance> instances = new List<DeviceInstance>();

        public IEnumerator GetEnumerator() { return instances.GetEnumerator(); }
    }

    public static class Manager
    {
        /// <summary>No game controller is attached to these machines: the list is empty.</summary>
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags) { return new DeviceList(); }
    }

    public class DeviceObjectInstance
    {
        public int ObjectId { get; internal set; }
    }

    public struct InputRange
    {
        public InputRange(int min, int max) { Min = min; Max = max; }

        internal int Min { get; private set; }
        internal int Max { get; private set; }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }

        /// <summary>
        /// Does nothing in this stub; in DirectInput it sets the minimum and maximum that an axis
        /// reports.
        /// </summary>
        public void SetRange(ParameterHow how, int objectId, InputRange range) { }
    }

    public class BufferedData
    {
        public int Offset { get; set; }
        public int Data { get; set; }
        /// <summary>Milliseconds on the clock timeGetTime reads.</summary>
        public uint TimeStamp { get; set; }
    }

    public class BufferedDataCollection : IEnumerable<BufferedData>
    {
        readonly List<BufferedData> items = new List<BufferedData>();

        public void Add(BufferedData data) { items.Add(data); }

        public IEnumerator<BufferedData> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class KeyboardState
    {
        readonly bool[] keys;

        internal KeyboardState(bool[] keys) { this.keys = keys; }

        public bool this[Key key] { get { return keys[(int)key]; } }
    }

    public struct MouseState
    {
        byte[] buttons;

        internal MouseState(int x, int y, int z, byte[] buttons) : this()
        {
            X = x; Y = y; Z = z;
            this.buttons = buttons;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Z { get; private set; }

        /// <summary>A byte a button, 0x80 while held: 0 left, 1 right, 2 middle.</summary>
        public byte[] GetMouseButtons() { return buttons == null ? new byte[8] : (byte[])buttons.Clone(); }
    }

    /// <summary>
    /// Has no members in this stub, while DirectInput's JoystickState carries the axes,
    /// point-of-view hats and buttons, so nothing can be read from it here.
    /// </summary>
    public struct JoystickState
    {
    }

    public class Device : IDisposable
    {
        static readonly Dictionary<Keys, Key> keyCodes = new Dictionary<Keys, Key>
        {
            { Keys.Escape, Key.Escape }, { Keys.D1, Key.D1 }, { Keys.D2, Key.D2 }, { Keys.D3, Key.D3 }, { Keys.D4, Key.D4 },
            { Keys.D5, Key.D5 }, { Keys.D6, Key.D6 }, { Keys.D7, Key.D7 }, { Keys.D8, Key.D8 }, { Keys.D9, Key.D9 },
            { Keys.D0, Key.D0 }, { Keys.OemMinus, Key.Minus }, { Keys.Oemplus, Key.Equals }, { Keys.Back, Key.Back },
            { Keys.Tab, Key.Tab }, { Keys.Q, Key.Q }, { Keys.W, Key.W }, { Keys.E, Key.E }, { Keys.R, Key.R },
            { Keys.T, Key.T }, { Keys.Y, Key.Y }, { Keys.U, Key.U }, { Keys.I, Key.I }, { Keys.O, Key.O }, { Keys.P, Key.P },
            { Keys.OemOpenBrackets, Key.LeftBracket }, { Keys.OemCloseBrackets, Key.RightBracket }, { Keys.Return, Key.Return },
            { Keys.ControlKey, Key.LeftControl }, { Keys.LControlKey, Key.LeftControl }, { Keys.A, Key.A }, { Keys.S, Key.S },
            { Keys.D, Key.D }, { Keys.F, Key.F }, { Keys.G, Key.G }, { Keys.H, Key.H }, { Keys.J, Key.J }, { Keys.K, Key.K },
            { Keys.L, Key.L }, { Keys.OemSemicolon, Key.SemiColon }, { Keys.OemQuotes, Key.Apostrophe },
            { Keys.Oemtilde, Key.Grave }, { Keys.ShiftKey, Key.LeftShift }, { Keys.LShiftKey, Key.LeftShift },
            { Keys.OemPipe, Key.BackSlash }, { Keys.OemBackslash, Key.BackSlash }, { Keys.Z, Key.Z }, { Keys.X, Key.X },
            { Keys.C, Key.C }, { Keys.V, Key.V }, { Keys.B, Key.B }, { Keys.N, Key.N }, { Keys.M, Key.M },
            { Keys.Oemcomma, Key.Comma }, { Keys.OemPeriod, Key.Period }, { Keys.OemQuestion, Key.Slash },
            { Keys.RShiftKey, Key.RightShift }, { Keys.Multiply, Key.NumPadStar }, { Keys.Menu, Key.LeftAlt },
            { Keys.LMenu, Key.LeftAlt }, { Keys.Space, Key.Space }, { Keys.CapsLock, Key.CapsLock },
            { Keys.F1, Key.F1 }, { Keys.F2, Key.F2 }, { Keys.F3, Key.F3 }, { Keys.F4, Key.F4 }, { Keys.F5, Key.F5 },
            { Keys.F6, Key.F6 }, { Keys.F7, Key.F7 }, { Keys.F8, Key.F8 }, { Keys.F9, Key.F9 }, { Keys.F10, Key.F10 },
            { Keys.NumLock, Key.Numlock }, { Keys.Scroll, Key.Scroll }, { Keys.NumPad7, Key.NumPad7 },
            { Keys.NumPad8, Key.NumPad8 }, { Keys.NumPad9, Key.NumPad9 }, { Keys.Subtract, Key.NumPadMinus },
            { Keys.NumPad4, Key.NumPad4 }, { Keys.NumPad5, Key.NumPad5 }, { Keys.Clear, Key.NumPad5 }, { Keys.NumPad6, Key.NumPad6 },
            { Keys.Add, Key.NumPadPlus }, { Keys.NumPad1, Key.NumPad1 }, { Keys.NumPad2, Key.NumPad2 },
            { Keys.NumPad3, Key.NumPad3 }, { Keys.NumPad0, Key.NumPad0 }, { Keys.Decimal, Key.NumPadPeriod },
            { Keys.F11, Key.F11 }, { Keys.F12, Key.F12 }, { Keys.RControlKey, Key.RightControl }, { Keys.Divide, Key.Divide },
            { Keys.PrintScreen, Key.SysRq }, { Keys.RMenu, Key.RightAlt }, { Keys.Pause, Key.Pause }, { Keys.Home, Key.Home },
            { Keys.Up, Key.UpArrow }, { Keys.PageUp, Key.PageUp }, { Keys.Left, Key.LeftArrow }, { Keys.Right, Key.RightArrow },
            { Keys.End, Key.End }, { Keys.Down, Key.DownArrow }, { Keys.PageDown, Key.PageDown }, { Keys.Insert, Key.Insert },
            { Keys.Delete, Key.Delete }, { Keys.LWin, Key.LeftWindows }, { Keys.RWin, Key.RightWindows }, { Keys.Apps, Key.Apps },
        };

        readonly Guid guid;
        readonly bool[] heldKeys = new bool[256];
        readonly List<BufferedData> buffer = new List<BufferedData>();
        readonly byte[] mouseButtons = new byte[8];
        int mouseX, mouseY, mouseZ;
        System.Drawing.Point lastMouse;
        bool hasLastMouse;
        bool acquired;

        public Device(Guid deviceGuid)
        {
            guid = deviceGuid;
            Properties = new DeviceProperties();
        }

        public DeviceProperties Properties { get; private set; }

        /// <summary>
        /// Always empty in this stub; DirectInput lists the device's axes, buttons and other
        /// objects here, so loops over it, such as ones that set per-axis ranges, run zero times.
        /// </summary>
        public IEnumerable<DeviceObjectInstance> Objects { get { return new DeviceObjectInstance[0]; } }

        /// <summary>
        /// Ignores the format in this stub; in DirectInput the chosen format fixes which state and
        /// buffered offsets the device reports.
        /// </summary>
        public void SetDataFormat(DeviceDataFormat format) { }

        /// <summary>The control's key (keyboard) or mouse (mouse) events feed the device from here on.</summary>
        public void SetCooperativeLevel(Control control, CooperativeLevelFlags flags)
        {
            // The flags are ignored here; DirectInput uses them to choose exclusive or shared and
            // foreground or background access, while this stub only sees the events that reach the
            // control.
            if (guid == SystemGuid.Keyboard)
            {
                control.KeyDown += (sender, e) => keyEvent(e.KeyCode, true);
                control.KeyUp += (sender, e) => keyEvent(e.KeyCode, false);
            }
            else if (guid == SystemGuid.Mouse)
            {
                control.MouseMove += (sender, e) => mouseMove(e.Location);
                control.MouseDown += (sender, e) => mouseButton(e.Button, 0x80);
                control.MouseUp += (sender, e) => mouseButton(e.Button, 0);
                control.MouseWheel += (sender, e) => { if (acquired) mouseZ += e.Delta; };
            }
        }

        void keyEvent(Keys keyCode, bool down)
        {
            Key key;
            if (!acquired || !keyCodes.TryGetValue(keyCode, out key)) return;
            if (heldKeys[(int)key] == down) return;
            heldKeys[(int)key] = down;
            buffer.Add(new BufferedData { Offset = (int)key, Data = down ? 0x80 : 0, TimeStamp = (uint)Environment.TickCount });
            int size = Math.Max(1, Properties.BufferSize);
            if (buffer.Count > size) buffer.RemoveRange(0, buffer.Count - size);
        }

        void mouseMove(System.Drawing.Point location)
        {
            if (acquired && hasLastMouse)
            {
                mouseX += location.X - lastMouse.X;
                mouseY += location.Y - lastMouse.Y;
            }
            lastMouse = location;
            hasLastMouse = true;
        }

        void mouseButton(MouseButtons button, byte state)
        {
            if (!acquired) return;
            int index = button == MouseButtons.Left ? 0 : button == MouseButtons.Right ? 1 : button == MouseButtons.Middle ? 2 : -1;
            if (index >= 0) mouseButtons[index] = state;
        }

        void checkAcquired()
        {
            // Throws InvalidOperationException, where DirectInput reports its own not-acquired
            // error.
            if (!acquired) throw new InvalidOperationException("The device is not acquired.");
        }

        public void Acquire() { acquired = true; }

        public void Poll() { checkAcquired(); }

        /// <summary>The events since the last call, oldest first.</summary>
        public BufferedDataCollection GetBufferedData()
        {
            checkAcquired();
            BufferedDataCollection result = new BufferedDataCollection();
            foreach (BufferedData data in buffer) result.Add(data);
            buffer.Clear();
            return result;
        }

        public KeyboardState GetCurrentKeyboardState()
        {
            checkAcquired();
            return new KeyboardState((bool[])heldKeys.Clone());
        }

        /// <summary>X, Y and Z moved since the last read, and the buttons held.</summary>
        public MouseState CurrentMouseState
        {
            get
            {
                checkAcquired();
                MouseState state = new MouseState(mouseX, mouseY, mouseZ, (byte[])mouseButtons.Clone());
                mouseX = mouseY = mouseZ = 0;
                return state;
            }
        }

        public JoystickState CurrentJoystickState
        {
            get
            {
                checkAcquired();
                return new JoystickState();
            }
        }

        /// <summary>
        /// Only unacquires in this stub and leaves the control's event handlers attached, so a
        /// later Acquire makes it read events again; DirectInput releases the device instead.
        /// </summary>
        public void Dispose() { acquired = false; }
    }
}
