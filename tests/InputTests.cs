/*
 * Tests the input layer: KeyState's per-key press cycle, JoyState's decoding of buffered
 * DirectInput joystick records, InputAssign's mapping with its auto-repeat and bit-state round
 * trip, and time-sliced keyboard polling. The joy helper builds joystick input as buffered records
 * rather than reading a device. Keyboard polling is driven by raising key events on a form
 * subclass. KeyState and JoyState advance one step per Update call, and that step is what turns a
 * Down into Press and an Up into None.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Microsoft.DirectX.DirectInput;
using Xunit;
using PressFlags = Melretro.MdxLayer.MdxInput.PressFlags;

namespace Melretro.Tests
{
    public class InputTests
    {
        [Fact]
        public void KeyStateGoesDownPressUpNone()
        {
            KeyState state = new KeyState();
            List<PressFlags> seen = new List<PressFlags>();
            state.Hold(Key.A); seen.Add(state[Key.A]);
            state.Update(null); seen.Add(state[Key.A]);
            state.Release(Key.A); seen.Add(state[Key.A]);
            state.Update(null); seen.Add(state[Key.A]);
            // A key reads Down on the step it is held, Press after the next Update, Up on the step
            // it is released and None after that; at the end Presses reports false.
            Assert.Equal(new[] { PressFlags.Down, PressFlags.Press, PressFlags.Up, PressFlags.None }, seen.ToArray());
            Assert.False(state.Presses(Key.A));
        }

        /// <summary>
        /// Arguments come as offset and data pairs, so the count must be even.
        /// </summary>
        static BufferedDataCollection joy(params int[] offsetThenData)
        {
            BufferedDataCollection buffer = new BufferedDataCollection();
            for (int i = 0; i < offsetThenData.Length; i += 2)
                buffer.Add(new BufferedData { Offset = offsetThenData[i], Data = offsetThenData[i + 1] });
            return buffer;
        }

        [Fact]
        public void JoyStateReadsAxesButtonsAndPov()
        {
            JoyState state = new JoyState();
            // Axes absent from the buffer read 127, and Rz feeds R. Button data 0x80 marks button
            // 3 held. POV values are hundredths of a degree clockwise from up, so 4500, which is
            // 45 degrees, sets both up and right.
            state.Update(joy((int)JoystickOffset.X, 10, (int)JoystickOffset.Rz, 200, (int)JoystickOffset.Button0 + 3, 0x80,
                (int)JoystickOffset.PointOfView0, 4500));
            Assert.Equal(new[] { 10, 127, 127, 200 }, new[] { state.X, state.Y, state.Z, state.R });
            Assert.Equal(PressFlags.Down, state[3]);
            Assert.Equal(new[] { PressFlags.Press, PressFlags.Press, PressFlags.None, PressFlags.None },
                new[] { state.PovUp, state.PovRight, state.PovDown, state.PovLeft });

            // Button 3 gets no record here, so it stays held and moves from Down to Press. 31500
            // is 315 degrees, between up and left.
            state.Update(joy((int)JoystickOffset.PointOfView0, 31500));
            Assert.Equal(PressFlags.Press, state[3]);
            Assert.Equal(new[] { PressFlags.Press, PressFlags.None, PressFlags.None, PressFlags.Press },
                new[] { state.PovUp, state.PovRight, state.PovDown, state.PovLeft });

            // -1 is the centred POV, which clears all four directions, and button data 0 releases
            // button 3, which then reads Up.
            state.Update(joy((int)JoystickOffset.PointOfView0, -1, (int)JoystickOffset.Button0 + 3, 0));
            Assert.Equal(PressFlags.Up, state[3]);
            Assert.Equal(new[] { PressFlags.None, PressFlags.None, PressFlags.None, PressFlags.None },
                new[] { state.PovUp, state.PovRight, state.PovDown, state.PovLeft });

            // When one buffer holds two POV records, only the last one counts: 9000, which is
            // right.
            state.Update(joy((int)JoystickOffset.PointOfView0, 0, (int)JoystickOffset.PointOfView0, 9000));
            Assert.Equal(new[] { PressFlags.None, PressFlags.Press, PressFlags.None, PressFlags.None },
                new[] { state.PovUp, state.PovRight, state.PovDown, state.PovLeft });
        }

        [Fact]
        public void InputAssignMapsKeysAndJoystick()
        {
            InputAssign assign = new InputAssign();
            KeyState keys = new KeyState();
            keys.Hold(Key.UpArrow, Key.Z);
            JoyState joystick = new JoyState();
            joystick.Update(joy((int)JoystickOffset.Button0 + 1, 0x80));
            assign.Update(keys, joystick);
            Assert.True(assign.UpFlag);
            Assert.Equal(0, assign.Y);
            Assert.True(assign.PressesAct(0));
            Assert.True(assign.PressesAct(1));
            Assert.False(assign.PressesAct(2));

            InputAssign restored = new InputAssign();
            // Updating a fresh InputAssign from BitState reproduces the direction and the acts
            // without any KeyState or JoyState.
            restored.Update(assign.BitState);
            Assert.True(restored.UpFlag && restored.PressesAct(0) && restored.PressesAct(1));

            // UpArrow and DownArrow held together cancel out: Y returns to Center and neither flag
            // is set. A null joystick is accepted.
            keys.Hold(Key.DownArrow);
            assign.Update(keys, null);
            Assert.Equal(InputAssign.Center, assign.Y);
            Assert.False(assign.UpFlag || assign.DownFlag);

            // Null keys are accepted as well, and the joystick alone still drives act 1; releasing
            // button 1 clears it on the next Update.
            assign.Update(null, joystick);
            Assert.True(assign.PressesAct(1));
            joystick.Update(joy((int)JoystickOffset.Button0 + 1, 0));
            assign.Update(null, joystick);
            Assert.False(assign.PressesAct(1));

            // Built with the four direction keys, an empty key array and an empty int array, the
            // assignment reports no joystick act settings.
            InputAssign unassigned = new InputAssign(new[] { Key.W, Key.D, Key.S, Key.A }, new Key[0], new int[0], 0);
            Assert.Empty(unassigned.GetJoystickActSettings());
        }

        [Fact]
        public void InputAssignRepeatsHeldDirection()
        {
            InputAssign assign = new InputAssign();
            KeyState keys = new KeyState();
            keys.Hold(Key.UpArrow);
            List<int> repeats = new List<int>();
            for (int frame = 1; frame <= 29; frame++)
            {
                assign.Update(keys, null);
                if (assign.UpFlagAR) repeats.Add(frame);
            }
            // A held up direction repeats on the first frame, again 24 frames later on frame 25,
            // and then 4 frames after that on frame 29.
            Assert.Equal(new[] { 1, 25, 29 }, repeats);
        }

        class KeyForm : Form
        {
            /// <summary>
            /// Calls the form's protected key handlers directly, so a test can feed keys without a
            /// real keyboard.
            /// </summary>
            public void Key(Keys key, bool down)
            {
                if (down) OnKeyDown(new KeyEventArgs(key)); else OnKeyUp(new KeyEventArgs(key));
            }
        }

        [Fact]
        public void PollsAsBuffersQueueSlicesEventsByTime()
        {
            using (KeyForm form = new KeyForm())
            {
                Device keyboard = MdxInput.NewKeyboardDevice(form);
                Queue<BufferedDataCollection> queue;
                // A first poll from the current time is expected to succeed.
                Assert.True(MdxInput.PollsAsBuffersQueue(keyboard, CommonUtilities.timeGetTime(), 3, out queue));

                uint start = CommonUtilities.timeGetTime();
                form.Key(Keys.A, true);
                form.Key(Keys.A, true);
                form.Key(Keys.A, false);
                Thread.Sleep(60);
                form.Key(Keys.B, true);
                Thread.Sleep(60);
                // Polling from start in 3 slices puts A's down and up in the first slice, with the
                // repeated down adding no entry, and B, pressed 60 ms later, in the second. The
                // last slice, which has no events, comes back null.
                Assert.True(MdxInput.PollsAsBuffersQueue(keyboard, start, 3, out queue));

                BufferedDataCollection[] slices = queue.ToArray();
                Assert.Equal(3, slices.Length);
                Assert.Equal(new[] { (int)Key.A, (int)Key.A }, slices[0].Select(d => d.Offset));
                Assert.Equal(new[] { 0x80, 0 }, slices[0].Select(d => d.Data));
                Assert.Equal(new[] { (int)Key.B }, slices[1].Select(d => d.Offset));
                Assert.Null(slices[2]);
            }
        }
    }
}
