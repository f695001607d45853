/*
 * A sample that loads an animated .x model, lets the arrow keys and letter keys move, scale and
 * turn it, lets mouse drags move the camera, and draws it with help text and state readouts. Main
 * builds the engine, model, camera and one light, attaches handlers to the engine's move and draw
 * events, then loops on engine.Update until the form is gone. The static fields are the shared
 * state: the move handler writes position, scale, direction and camera, and the draw handler reads
 * them to place the model.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using System.Drawing;

using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Melretro.MdxLayer.Extend;

namespace Melretro.ArfSample
{
	internal static class EntryPoint
	{
		static ArfWrapper arf;
		static Vector3 position;
		static float direction;
		/// <summary>
		/// Only X and Y are kept; the draw handler derives the Z scale as their mean, so X = 1.2
		/// and Y = 0.8 give Z = 1.0.
		/// </summary>
		static Vector2 scale;

		static Camera camera;


		[STAThread]
		private static void Main()
		{
			using (MdxEngine engine = new MdxEngine())
			{
				//▼ .xファイルをアニメーション付き(arf)で読み込む
				arf = new ArfWrapper(MdxGraphEx.LoadArf(engine.Graph, "sample.x", null));
				position = new Vector3(0, 0, 0);
				scale = new Vector2(1,1);
				direction = 0;

				camera = new Camera();
				camera.SetToDevice(engine.Graph);

				//▼ ライトを設定
				engine.Graph.Lights[0].Type = Microsoft.DirectX.Direct3D.LightType.Directional;
				engine.Graph.Lights[0].Diffuse = Color.White;
				engine.Graph.Lights[0].Direction = new Vector3(2, -1, 3);
				engine.Graph.Lights[0].Enabled = true;
				engine.Graph.Lights[0].Update();

				//▼ Formを表示
				engine.Form.Show();

				//▼ イベントを割り当てる
				engine.MoveEvent += new EventHandler(engine_MoveEvent);
				engine.DrawEvent += new EventHandler(engine_DrawEvent);

				//▼　メインループ
				while (engine.Form.Created)
				{
					engine.Update();
					// Sleeping yields the CPU each pass, and DoEvents pumps window messages so
					// closing the form can clear Form.Created and end the loop.
					Thread.Sleep(1);
					Application.DoEvents();
				}
			}
		}

		static void engine_MoveEvent(object sender, EventArgs e)
		{
			MdxEngine engine = (MdxEngine)sender;

			//▼ 加速度を記録する
			engine.Accelerate();

			//▼ キーでObject移動
			if (engine.KeyState.Presses(Key.Up))
				position.Z += 0.01f;
			if (engine.KeyState.Presses(Key.Right))
				position.X += 0.01f;
			if (engine.KeyState.Presses(Key.Down))
				position.Z -= 0.01f;
			if (engine.KeyState.Presses(Key.Left))
				position.X -= 0.01f;

			//▼ キーでスケールと回転を変更
			if (engine.KeyState.Presses(Key.Z))
				scale.X *= 1f / 1.01f;
			if (engine.KeyState.Presses(Key.X))
				scale.X *= 1.01f;
			if (engine.KeyState.Presses(Key.C))
				scale.Y *= 1f / 1.01f;
			if (engine.KeyState.Presses(Key.V))
				scale.Y *= 1.01f;
			if (engine.KeyState.Presses(Key.A))
				direction -= 0.1f;
			if (engine.KeyState.Presses(Key.S))
				direction += 0.1f;


			//▼　Animationを現在のレイヤーで再生
			arf.AnimationController.AdvanceTime(1);

			// Button 0 drives the left-drag orbit and button 1 the right-drag zoom, matching the
			// help text; 0x80 is the DirectInput pressed bit, compared exactly.
			if (engine.MouseState.GetMouseButtons()[0] == 0x80)
			{
				camera.ThetaAngle += engine.MouseState.X * 0.02f;
				camera.PhiAngle += engine.MouseState.Y * 0.01f;
				// The camera is pushed to the device again after each change, or the new angles
				// would not take effect.
				camera.SetToDevice(engine.Graph);
			}
			if (engine.MouseState.GetMouseButtons()[1] == 0x80)
			{
				camera.Radius += engine.MouseState.Y * 0.02f;
				camera.SetToDevice(engine.Graph);
			}
		}

		static void engine_DrawEvent(object sender, EventArgs e)
		{
			MdxEngine engine = (MdxEngine)sender;
			// The depth buffer is reset to 1, the far limit, so each frame's depth test starts
			// fresh.
			engine.Graph.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.DarkBlue, 1f, 0);
			engine.Graph.BeginScene();

			Point pos = new Point(10, 10);
			int lineHeight = 12;
			int col1 = 200;
			int col2 = 10;
			int line = 360;

			//▼　情報を出力
			engine.DrawEngineInfo(pos, lineHeight, Color.White);
			pos.X = col1;
			engine.DrawInputInfo(pos, lineHeight, 100, Color.White);
			pos.X = col2;
			pos.Y = line;
			engine.Font.DrawText(null, "移動      : ↑、→、↓、←", pos, Color.Pink);
			// Each row adds lineHeight to pos.Y inside the call, so rows fall 12 pixels apart
			// below the first at y = 360.
			engine.Font.DrawText(null, "スケールX : Z、X", pos.X, pos.Y += lineHeight, Color.Pink);
			engine.Font.DrawText(null, "スケールY : C、V", pos.X, pos.Y += lineHeight, Color.Pink);
			engine.Font.DrawText(null, "回転      : A、S", pos.X, pos.Y += lineHeight, Color.Pink);
			engine.Font.DrawText(null, "カメラ移動: 左ドラッグ", pos.X, pos.Y += lineHeight, Color.Pink);
			engine.Font.DrawText(null, "カメラ前後: 右ドラッグ", pos.X, pos.Y += lineHeight, Color.Pink);
			pos.Y += lineHeight;
			engine.Font.DrawText(null, "Object情報: X = "
				+ position.X.ToString("0.00")
				+ ", Y = " + position.Y.ToString("0.00")
				+ ", Z =" + position.Z.ToString("0.00")
				+ ", Direction = " + direction.ToString("0.00") , pos.X, pos.Y += lineHeight, Color.Yellow);
			engine.Font.DrawText(null, "Camera情報: r = " + camera.Radius.ToString("0.00")
				+ ", θ = " + camera.ThetaAngle.ToString("0.00") + ", φ = " + camera.PhiAngle.ToString("0.00"), pos.X, pos.Y += lineHeight, Color.Yellow);

			//▼　Objectの姿勢と位置を更新
			Matrix scaleMatrix = Matrix.Scaling(new Vector3(scale.X, scale.Y, (scale.X + scale.Y) / 2));
			Matrix rotMatrix = MatrixCalculator.RotateLocalYaw(Matrix.Identity, direction);
			Matrix transMatrix = Matrix.Translation(position);

			// With DirectX row vectors the product applies scale first, then rotation about the
			// model's own origin, then the move; putting the translation first would swing the
			// model around the world origin instead.
			MdxGraphEx.UpdateCombinedMatrix(arf.FrameHierarchy, scaleMatrix *rotMatrix * transMatrix);

			//▼　Objectを描画
			MdxGraphEx.DrawArf(arf.FrameHierarchy);

			//▼　ワールド座標軸を描く
			MdxGraph.DrawXyzAxis(engine.Graph, Matrix.Identity, 2);

			engine.Graph.EndScene();
		}
	}
}
