/*
 * Builds keyboard buffered-data records and feeds them to KeyState.Update, giving tests the Hold
 * and Release extension methods, which mark keys as down or up.
 */
using Melretro.MdxLayer.GameEngine;
using Microsoft.DirectX.DirectInput;

namespace Melretro.Tests
{
    /// <summary>Feeds a KeyState the way the keyboard's buffered data does.</summary>
    static class TestInput
    {
        public static BufferedDataCollection Buffer(int data, params Key[] keys)
        {
            BufferedDataCollection buffer = new BufferedDataCollection();
            // Each entry carries the key code as its offset and the same data value, whatever the
            // key.
            foreach (Key key in keys) buffer.Add(new BufferedData { Offset = (int)key, Data = data });
            return buffer;
        }

        /// <summary>
        /// 0x80 is the high bit DirectInput sets for a pressed key; 0 marks the key as released.
        /// </summary>
        public static void Hold(this KeyState state, params Key[] keys) { state.Update(Buffer(0x80, keys)); }

        public static void Release(this KeyState state, params Key[] keys) { state.Update(Buffer(0, keys)); }
    }
}
