/*
 * Tests the drawing helpers: sprite drawing with a scale and a centre, cached text textures and
 * the character sprite built on them, and the orbit camera's view matrix. The sprite test draws
 * inside DrawEvent and reads the back buffer there, since Update is what raises that event. The
 * camera test maps points through the view matrix by hand with the transform helper.
 */
using System;
using System.Drawing;
using Melretro.CharTextureSample;
using Melretro.MdxLayer;
using Melretro.MdxLayer.Extend;
using Melretro.MdxLayer.GameEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace Melretro.Tests
{
    public class GraphicsTests
    {
        [Fact]
        public void DrawSpriteScalesAboutPositionAndRestoresTransform()
        {
            using (MdxEngine engine = new MdxEngine())
            using (Bitmap red = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                Texture texture = new Texture(engine.Graph, red, 0, Pool.Managed);
                Bitmap shot = null;
                Matrix before = Matrix.Translation(new Vector3(7, 0, 0));
                engine.Sprite.Transform = Matrix.Identity;
                engine.DrawEvent += (s, e) =>
                {
                    engine.Graph.Clear(ClearFlags.Target, Color.Black, 1, 0);
                    engine.Sprite.Begin(SpriteFlags.AlphaBlend);
                    // Centre (5,5) scaled by 2 lands on position (100,100), so the 10-pixel
                    // texture covers about 90 to 110 on both axes: pixels 91 and 108 fall inside,
                    // and 88 and 112 fall outside.
                    MdxGraph.DrawSprite(engine.Sprite, texture, new Vector3(100, 100, 0), 0, new Vector2(2, 2),
                        Rectangle.Empty, new Vector2(5, 5), Color.White);
                    engine.Sprite.End();
                    shot = MdxGraph.GetBackBuffer(engine.Graph);
                };
                engine.NoWaitUpdateFlag = true;
                engine.Update();

                // DrawSprite is expected to restore the sprite transform it replaced, here the
                // identity set before drawing.
                Assert.Equal(Matrix.Identity, engine.Sprite.Transform);
                Assert.Equal(new Size(640, 480), shot.Size);
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(91, 91).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(108, 108).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(88, 100).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(112, 100).ToArgb());
            }
        }

        [Fact]
        public void TextTexturesAreCachedAndPowerOfTwo()
        {
            using (MdxEngine engine = new MdxEngine())
            using (TextTextureDictionary dictionary = new TextTextureDictionary(engine.Graph, FontFamily.GenericMonospace, 40))
            using (System.Drawing.Font font = new System.Drawing.Font(FontFamily.GenericMonospace, 40))
            {
                TextTextureContainer container = dictionary.GetValue("Return");
                Assert.Same(container, dictionary.GetValue("Return"));
                Assert.NotSame(container, dictionary.GetValue("Space"));
                Assert.Equal(System.Windows.Forms.TextRenderer.MeasureText("Return", font), container.Size);
                Size texture = container.Value.Bitmap.Size;
                // Together with the power-of-two checks below, this pins each side to the smallest
                // power of two no less than the measured size; for example, a 100-pixel width
                // gives 128. x & (x - 1) is zero only for powers of two and zero.
                Assert.True(texture.Width >= container.Size.Width && texture.Width < container.Size.Width * 2);
                Assert.True(texture.Height >= container.Size.Height && texture.Height < container.Size.Height * 2);
                Assert.Equal(0, texture.Width & (texture.Width - 1));
                Assert.Equal(0, texture.Height & (texture.Height - 1));

                CharSprite sprite = new CharSprite(container, 40, 10, 0, 2.5f, 0.1f);
                sprite.Move();
                sprite.Move();
                // After two Move calls the sprite is expected at Y 15, to three decimal places,
                // and at X 40.
                Assert.Equal(15, sprite.Y, 3);
                Assert.Equal(40, sprite.X);
            }
        }

        /// <summary>
        /// Multiplies a row vector by the matrix, the Direct3D convention with the translation in
        /// M41 to M43. w is dropped, which is exact for the affine view matrix used here.
        /// </summary>
        static Vector3 transform(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        [Fact]
        public void OrbitCameraPlacesEyeOnSphere()
        {
            using (MdxEngine engine = new MdxEngine())
            {
                Melretro.MdxLayer.Extend.Camera camera = new Melretro.MdxLayer.Extend.Camera
                {
                    Radius = 10, ThetaAngle = 0, PhiAngle = 0, TargetPosition = new Vector3(1, 2, 3),
                };
                camera.SetToDevice(engine.Graph);
                Matrix view = engine.Graph.Transform.View;
                // With both angles at 0, the eye is expected at the target plus the radius along
                // X, (11,2,3). It must map to the view-space origin, and the target must sit 10
                // units straight ahead on Z with X at 0.
                Vector3 eye = transform(new Vector3(11, 2, 3), view);
                Vector3 target = transform(new Vector3(1, 2, 3), view);
                Assert.Equal(0, eye.Length(), 3);
                Assert.Equal(10, target.Z, 3);
                Assert.Equal(0, target.X, 3);

                // A phi beyond plus or minus pi/2 is expected to be clamped just inside that
                // bound, to a magnitude between 1.56 and pi/2.
                camera.PhiAngle = 3;
                Assert.True(camera.PhiAngle < Math.PI / 2 && camera.PhiAngle > 1.56);
                camera.PhiAngle = -3;
                Assert.True(camera.PhiAngle > -Math.PI / 2 && camera.PhiAngle < -1.56);
            }
        }
    }
}
