/*
 * Runs the sample. Main creates the engine, the player and the camera, sets the projection and one
 * directional light, and shows the window. It hooks handlers to the engine's MoveEvent and
 * DrawEvent, then loops calling engine.Update until the form is closed. The move handler advances
 * the player, then the camera, and copies the camera's view into the graphics transform. The draw
 * handler clears the buffers and, between BeginScene and EndScene, draws text overlays, the player
 * model, axes and grid planes. The player and camera live in static fields so that both handlers
 * share them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Melretro.MdxLayer.Extend;

namespace Melretro.TpsSample
{
    static class EntryPoint
    {
        /// <summary>
        /// These are assigned in Main before the handlers are hooked.
        /// </summary>
        private static Player player;
		private static Camera camera;

        /// <summary>
        /// STAThread puts the main thread in a single-threaded apartment, which Windows Forms
        /// requires.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The using block disposes the engine once the loop exits.
            using (MdxEngine engine = new MdxEngine())
            {
                player = new Player(engine);
                camera = new Camera();
				// The projection is set once here because the camera's field of view, aspect and
				// clip planes are constants.
				camera.SetProjectionToEngine(engine);

                // ライトを1つ作る
                engine.Graph.Lights[0].Type = LightType.Directional;
                engine.Graph.Lights[0].Diffuse = Color.White;
                // A direction of (2, -1, 3) points downward and toward +X and +Z.
                engine.Graph.Lights[0].Direction = new Vector3(2, -1, 3);
                engine.Graph.Lights[0].Enabled = true;
                engine.Graph.Lights[0].Update();

                // 画面表示
                engine.Form.Show();

                // イベントハンドラーを追加
                engine.MoveEvent += new EventHandler(engine_MoveEvent);
                engine.DrawEvent += new EventHandler(engine_DrawEvent);

                // ウィンドウが閉じられるまでメイン処理
                while (engine.Form.Created)
                {
                    engine.Update();

					// Sleep(1) yields the CPU on each pass, and DoEvents pumps window messages so
					// the form stays responsive.
					Thread.Sleep(1);	// 処理を譲る
                    Application.DoEvents();
                }
            }
        }

		/// <summary>
		/// メイン処理
		/// </summary>
        static void engine_MoveEvent(object sender, EventArgs e)
        {
            MdxEngine engine = (MdxEngine)sender;

			engine.Accelerate();

            // The player has to update before the camera, because Camera.Update reads the player's
            // new position and rotation. The view is then copied into the transform.
            player.Update(engine);

			camera.Update(engine, player);
			engine.Graph.Transform.View = camera.View;
		}

		/// <summary>
		/// 描画処理
		/// </summary>
        static void engine_DrawEvent(object sender, EventArgs e)
        {
            MdxEngine engine = (MdxEngine)sender;

            // 書き込みバッファを初期化
            engine.Graph.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.DarkBlue, 1, 0);
            // The color buffer is cleared to dark blue and the depth buffer to 1, the far value.
            // All drawing below has to stay between BeginScene and EndScene.
            engine.Graph.BeginScene();

            // エンジン情報を表示
            Point point = new Point(10, 10);
            // Text rows are 12 pixels apart. Each later DrawText increments point.Y by margin
            // inside its argument, so the row moves down before that text is drawn.
            int margin = 12;
			int secondColumn = 200;
			int secondLine = 300;
            engine.DrawEngineInfo(point, margin, Color.White);

            point.X = secondColumn;
            engine.DrawInputInfo(point, margin, 100, Color.White);

			// 操作案内
			point.X = 10;
			// The guide rows sit at y 300, 312 and 324. Row 336 is skipped, the object rows follow
			// at 348 and 360, and the camera rows at 372, 384 and 396.
			point.Y = secondLine;
			engine.Font.DrawText(null, "ピッチ　　　　　: ↓,↑", point, Color.Pink);
			engine.Font.DrawText(null, "アクセル　　　　: Z", point.X, point.Y += margin, Color.Pink);
			engine.Font.DrawText(null, "原点をロック　　: X", point.X, point.Y += margin, Color.Pink);

            // 物体の情報
			point.Y += margin;
			Vector3 axisZ = player.Rotation.GetLocalZ(false);	// Zベクトルを利用する
            engine.Font.DrawText(null, "オブジェクト: "
					+ "位置 = " + player.Position.X.ToString("0.00") + ", " + player.Position.Y.ToString("0.00") + ", " + player.Position.Z.ToString("0.00")
					+ "　　向き = " + axisZ.X.ToString("0.00") + ", " + axisZ.Y.ToString("0.00") + ", " + axisZ.Z.ToString("0.00")
					, point.X, point.Y += margin, Color.Yellow);
            engine.Font.DrawText(null, "ロック状態　: " + player.IsLockon.ToString()
					, point.X, point.Y += margin, Color.Yellow);

			// カメラの情報
            engine.Font.DrawText(null, "支点　　　　: "
					+ "位置 = " + camera.FulcrumPosition.X.ToString("0.00") + ", " + camera.FulcrumPosition.Y.ToString("0.00") + ", " + camera.FulcrumPosition.Z.ToString("0.00")
					, point.X, point.Y += margin, Color.Yellow);
            engine.Font.DrawText(null, "注視点　　　: "
					+ "位置 = " + camera.TargetPosition.X.ToString("0.00") + ", " + camera.TargetPosition.Y.ToString("0.00") + ", " + camera.TargetPosition.Z.ToString("0.00")
					, point.X, point.Y += margin, Color.Yellow);
            engine.Font.DrawText(null, "カメラ位置　: "
					+ "位置 = " + camera.ViewPosition.X.ToString("0.00") + ", " + camera.ViewPosition.Y.ToString("0.00") + ", " + camera.ViewPosition.Z.ToString("0.00")
					, point.X, point.Y += margin, Color.Yellow);

			player.Draw(engine);

            // 座標軸
            engine.Graph.DrawXyzAxis(Matrix.Identity, 200);

            // 平行地平面
            float planeSize = 1000;
            // Each plane is 1000 units, the same as the far clip distance, with a squares count of
            // 40.
            int squares = 40;
            engine.Graph.DrawXPlane(Matrix.Identity, planeSize, squares, Color.Red);
            engine.Graph.DrawYPlane(Matrix.Identity, planeSize, squares, Color.Green);
            engine.Graph.DrawZPlane(Matrix.Identity, planeSize, squares, Color.Blue);

            engine.Graph.EndScene();
        }
    }
}
