/*
 * Drives the sample game's Player and Camera with simulated keys on a real MdxEngine and checks
 * speed, lock-on toggling and camera lean over many frames. As in the model tests, the working
 * directory is set to the test binaries so relative file paths resolve. Each Update is one frame,
 * so loop counts are frame counts. KeyState.Update(null) is used to pass a frame that brings no
 * new key events.
 */
using System;
using Melretro.MdxLayer.GameEngine;
using Melretro.TpsSample;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectInput;
using Xunit;

namespace Melretro.Tests
{
    public class TpsTests
    {
        public TpsTests() { Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory; }

        [Fact]
        public void PlayerAcceleratesAlongLocalZAndBrakes()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                Player player = new Player(engine);
                engine.KeyState.Hold(Key.Z);
                float step = 0;
                for (int i = 0; i < 600; i++)
                {
                    // Each frame the move is along Z only, never shrinks and never exceeds 5, so
                    // the speed rises to a cap of 5.
                    Vector3 before = player.Position;
                    player.Update(engine);
                    Vector3 moved = player.Position - before;
                    Assert.Equal(0, moved.X, 4);
                    Assert.True(moved.Z >= step && moved.Z <= 5.0001f);
                    step = moved.Z;
                }
                // After 600 frames the speed has reached that cap.
                Assert.Equal(5, step, 3);
                engine.KeyState.Release(Key.Z);
                // After the key is released, 101 frames are enough to stop completely, and one
                // more update leaves the position unchanged.
                for (int i = 0; i < 101; i++) player.Update(engine);
                Vector3 stopped = player.Position;
                player.Update(engine);
                Assert.Equal(stopped, player.Position);
            }
        }

        [Fact]
        public void LockonTogglesOncePerPress()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                Player player = new Player(engine);
                engine.KeyState.Hold(Key.X);
                // The press is seen on the first update; a second update with the key still down
                // and no new events must not toggle lock-on back.
                player.Update(engine);
                engine.KeyState.Update(null);
                player.Update(engine);
                Assert.True(player.IsLockon);
                engine.KeyState.Release(Key.X);
                player.Update(engine);
                // Releasing and pressing again counts as a new press, which turns lock-on off.
                engine.KeyState.Hold(Key.X);
                player.Update(engine);
                Assert.False(player.IsLockon);
            }
        }

        [Fact]
        public void CameraLeansWhileArrowHeldAndReturns()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                Player player = new Player(engine);
                Camera camera = new Camera();
                engine.KeyState.Hold(Key.LeftArrow);
                engine.KeyState.Update(null);
                camera.Update(engine, player);
                float first = Math.Abs(camera.TargetPosition.X);
                for (int i = 0; i < 20; i++) camera.Update(engine, player);
                // The sideways offset keeps growing while the arrow stays down.
                Assert.True(first > 0 && Math.Abs(camera.TargetPosition.X) > first);
                engine.KeyState.Release(Key.LeftArrow);
                // After release the offset returns to 0 within 25 frames, with the target 200
                // ahead in Z.
                for (int i = 0; i < 25; i++) camera.Update(engine, player);
                Assert.Equal(0, camera.TargetPosition.X, 3);
                Assert.Equal(200, camera.TargetPosition.Z, 2);
            }
        }
    }
}
