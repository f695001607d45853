/*
 * Runs an empty game loop: the engine's window is shown and move and draw handlers are hooked,
 * then the engine is updated, the thread sleeps briefly and window messages are pumped until the
 * form closes. The move handler feeds key and first-joystick state into a shared input assignment;
 * the draw handler renders engine, input and assignment info.
 */
namespace Melretro.EmptyProject
{
	static class Program
	{
		/// <summary>
		/// Shared by both handlers and created before they are attached.
		/// </summary>
		static Melretro.MdxLayer.GameEngine.InputAssign assign;
		[System.STAThread]
		private static void Main()
		{
			using (Melretro.MdxLayer.GameEngine.MdxEngine engine = new Melretro.MdxLayer.GameEngine.MdxEngine())
			{
				assign = new Melretro.MdxLayer.GameEngine.InputAssign();
				engine.Form.Show();
				engine.MoveEvent += new System.EventHandler(engine_MoveEvent);
				engine.DrawEvent += new System.EventHandler(engine_DrawEvent);

				// Once the form is destroyed the loop ends and the using block disposes the
				// engine.
				while (engine.Form.Created)
				{
					engine.Update();
					System.Threading.Thread.Sleep(1);
					System.Windows.Forms.Application.DoEvents(); // ウィンドウメッセージループ
				}
			}
		}

		private static void engine_MoveEvent(object sender, System.EventArgs e)
		{
			Melretro.MdxLayer.GameEngine.MdxEngine engine = (Melretro.MdxLayer.GameEngine.MdxEngine)sender;
			
			// Without any joystick this passes null.
			var joyState = 0 < engine.GetJoyStates().Length ? engine.GetJoyStates()[0] : null;

			assign.Update(engine.KeyState, joyState);

			engine.Accelerate();
		}
		private static void engine_DrawEvent(object sender, System.EventArgs e)
		{
			Melretro.MdxLayer.GameEngine.MdxEngine engine = (Melretro.MdxLayer.GameEngine.MdxEngine)sender;

			engine.Graph.Clear(
				Microsoft.DirectX.Direct3D.ClearFlags.Target | Microsoft.DirectX.Direct3D.ClearFlags.ZBuffer,
				System.Drawing.Color.DarkBlue, 1.0f, 0);
			// Drawing calls must stay between BeginScene and EndScene.
			engine.Graph.BeginScene();

			System.Drawing.Point p = new System.Drawing.Point(10, 10);
			// ゲームエンジン情報
			engine.DrawEngineInfo(p, 12, System.Drawing.Color.White);
			p.X += 200;
			engine.DrawInputInfo(p, 12, 100, System.Drawing.Color.White);
			// 描画
			assign.DrawInputAssignInfo(engine.Font, new System.Drawing.Point(10, 160), System.Drawing.Color.Yellow);
			// シーン終了
			engine.Graph.EndScene();

		}
		
		/// <summary>
		/// Down yields "Press  Down" with two spaces, Press yields "Press " and values outside the
		/// switch yield "None".
		/// </summary>
		static string getText(Melretro.MdxLayer.MdxInput.PressFlags flag)
		{
			string s = "";
			switch (flag)
			{
				case Melretro.MdxLayer.MdxInput.PressFlags.Down:
					s = " Down";
					break;
				case Melretro.MdxLayer.MdxInput.PressFlags.Up:
					s = " Up";
					break;
				case Melretro.MdxLayer.MdxInput.PressFlags.Press:
					break;
				default:
					return "None";
			}
			return "Press " + s;
		}

	}
}
