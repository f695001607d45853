/*
 * Exercises the game engine through its public members: frame-skipped updates, the Enter hotkeys
 * combined with Ctrl, Shift or Alt, the lights info overlay, and device state kept across windowed
 * toggles. Each test creates its own MdxEngine in a using block, and the assembly attribute turns
 * off parallel test runs, so no two tests run at once. Keys are set with KeyState.Hold and
 * Release, and the tests then call Accelerate or Update to act on them. Drawn output is checked by
 * reading the back buffer inside the DrawEvent handler.
 */
using System.Collections.Generic;
using System.Drawing;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melretro.Tests
{
    public class EngineTests
    {
        [Fact]
        public void UpdateRaisesMoveAndDrawByFrameSkip()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                engine.NoWaitUpdateFlag = true;
                int moves = 0, draws = 0;
                engine.MoveEvent += (s, e) => moves++;
                engine.DrawEvent += (s, e) => draws++;
                engine.Update();
                Assert.Equal(1, moves);
                Assert.Equal(1, draws);
                // With FrameSkip 2, every update still raises MoveEvent, so moves goes from 1 to 7
                // over six updates, but DrawEvent fires only on every third update: updates 3 and
                // 6.
                engine.FrameSkip = 2;
                List<int> drawn = new List<int>();
                // draws already stands at 1, so draws > drawn.Count + 1 is true exactly on the
                // updates that added a new draw.
                for (int i = 1; i <= 6; i++) { engine.Update(); if (draws > drawn.Count + 1) drawn.Add(i); }
                Assert.Equal(7, moves);
                Assert.Equal(new[] { 3, 6 }, drawn.ToArray());
                // Out-of-range settings fall back to 0 rather than being clamped: 3 reads back as
                // 0, not 2.
                engine.FrameSkip = 3;
                Assert.Equal(0, engine.FrameSkip);
                engine.FrameSkip = -1;
                Assert.Equal(0, engine.FrameSkip);
            }
        }

        /// <summary>
        /// Makes one full press: the first Accelerate sees Return newly held, the second sees it
        /// released, so the next call starts a fresh press.
        /// </summary>
        static void pressEnter(MdxEngine engine)
        {
            engine.KeyState.Hold(Key.Return);
            engine.Accelerate();
            engine.KeyState.Release(Key.Return);
            engine.Accelerate();
        }

        [Fact]
        public void HotkeysActOncePerEnterPress()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                engine.KeyState.Hold(Key.LeftControl);
                List<int> skips = new List<int>();
                // Ctrl+Enter steps FrameSkip to 1, then 2, then wraps to 0, once for each press.
                for (int i = 0; i < 3; i++) { pressEnter(engine); skips.Add(engine.FrameSkip); }
                Assert.Equal(new[] { 1, 2, 0 }, skips);

                engine.KeyState.Hold(Key.Return);
                // Return stays held across three Accelerate calls, and KeyState.Update turns its
                // Down into Press between them. FrameSkip advancing only once, from 0 to 1, shows
                // the hotkey acts on the press edge and not while the key is held.
                for (int i = 0; i < 3; i++) { engine.Accelerate(); engine.KeyState.Update(null); }
                Assert.Equal(1, engine.FrameSkip);
                engine.KeyState.Release(Key.Return, Key.LeftControl);
                engine.Accelerate();

                engine.KeyState.Hold(Key.RightShift);
                pressEnter(engine);
                Assert.False(engine.SyncFlag);
                engine.KeyState.Release(Key.RightShift);

                List<string> events = new List<string>();
                engine.Recovering += (s, e) => events.Add("Recovering");
                engine.Recoveried += (s, e) => events.Add("Recoveried");
                engine.KeyState.Hold(Key.LeftAlt);
                // Alt+Enter switches to fullscreen, raising Recovering and then Recoveried around
                // the switch. A second press switches back, and after it only Windowed is checked.
                pressEnter(engine);
                Assert.False(engine.Graph.PresentationParameters.Windowed);
                Assert.Equal(new[] { "Recovering", "Recoveried" }, events);
                pressEnter(engine);
                Assert.True(engine.Graph.PresentationParameters.Windowed);
                engine.KeyState.Release(Key.LeftAlt);

                engine.Form.Show();
                // Escape leaves the form open through Accelerate alone; the test expects the form
                // to close only during the following Update.
                engine.KeyState.Hold(Key.Escape);
                engine.Accelerate();
                Assert.True(engine.Form.Created);
                engine.Update();
                Assert.False(engine.Form.Created);
            }
        }

        /// <summary>
        /// True when any pixel in the area differs from opaque black, the colour the draw handler
        /// clears to.
        /// </summary>
        static bool anyText(Bitmap shot, Rectangle area)
        {
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (shot.GetPixel(x, y).ToArgb() != Color.Black.ToArgb()) return true;
            return false;
        }

        [Fact]
        public void LightsInfoDrawsEachLightInItsOwnColumn()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                engine.Graph.Lights[0].Type = LightType.Directional;
                engine.Graph.Lights[0].Diffuse = Color.Red;
                engine.Graph.Lights[0].Enabled = true;
                Bitmap shot = null;
                engine.DrawEvent += (s, e) =>
                {
                    engine.Graph.Clear(ClearFlags.Target, Color.Black, 1, 0);
                    engine.DrawLightsInfo(new Point(10, 10), 12, 100, Color.White);
                    shot = MdxGraph.GetBackBuffer(engine.Graph);
                };
                engine.NoWaitUpdateFlag = true;
                engine.Update();

                // Text is expected in the column 100 pixels right of the origin, within its first
                // 12-pixel line, and the first column must be blank from its twelfth line (10 + 11
                // * 12) for 120 pixels.
                Assert.True(anyText(shot, new Rectangle(110, 10, 30, 12)));
                Assert.False(anyText(shot, new Rectangle(10, 10 + 11 * 12, 90, 120)));
            }
        }

        [Fact]
        public void DeviceResetKeepsStatesAndSetsWindow()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                Microsoft.DirectX.Direct3D.Device device = engine.Graph;
                device.RenderState.Lighting = false;
                device.RenderState.FogEnable = true;
                device.RenderState.FogColor = Color.Red;
                device.Lights[0].Diffuse = Color.Green;
                device.Lights[0].Enabled = true;
                device.Lights[1].Enabled = false;
                Matrix view = Matrix.Translation(new Vector3(1, 2, 3));
                Matrix projection = Matrix.PerspectiveFovLH(1, 1.5f, 1, 100);
                device.Transform.View = view;
                device.Transform.Projection = projection;

                // Immediate presentation is set and checked, then the device goes fullscreen and
                // back to windowed at 320 by 240. Every state set above must still hold
                // afterwards, and the form's client area must match the new size.
                MdxGraph.TogglePresentationInterval(device, true);
                Assert.Equal(PresentInterval.Immediate, device.PresentationParameters.PresentationInterval);
                MdxGraph.ToggleWindowed(device, false, new Size(640, 480));
                MdxGraph.ToggleWindowed(device, true, new Size(320, 240));

                Assert.Equal(new Size(320, 240), engine.Form.ClientSize);
                Assert.False(device.RenderState.Lighting);
                Assert.True(device.RenderState.FogEnable);
                Assert.Equal(Color.Red.ToArgb(), device.RenderState.FogColor.ToArgb());
                Assert.Equal(Color.Green.ToArgb(), device.Lights[0].Diffuse.ToArgb());
                Assert.True(device.Lights[0].Enabled);
                Assert.False(device.Lights[1].Enabled);
                Assert.Equal(view, device.Transform.View);
                Assert.Equal(projection, device.Transform.Projection);

                // Normal is standard alpha blending, and Addition adds the alpha-weighted source
                // onto the destination. Reverse writes the source times one minus the destination
                // colour, with Zero dropping the old destination.
                MdxGraph.ChangeAlphaBlendingMode(device, MdxGraph.AlphaBlendingMode.Normal);
                Assert.Equal(new[] { Blend.SourceAlpha, Blend.InvSourceAlpha }, new[] { device.RenderState.SourceBlend, device.RenderState.DestinationBlend });
                MdxGraph.ChangeAlphaBlendingMode(device, MdxGraph.AlphaBlendingMode.Addition);
                Assert.Equal(new[] { Blend.SourceAlpha, Blend.One }, new[] { device.RenderState.SourceBlend, device.RenderState.DestinationBlend });
                MdxGraph.ChangeAlphaBlendingMode(device, MdxGraph.AlphaBlendingMode.Reverse);
                Assert.Equal(new[] { Blend.InvDestinationColor, Blend.Zero }, new[] { device.RenderState.SourceBlend, device.RenderState.DestinationBlend });
            }
        }
    }
}
