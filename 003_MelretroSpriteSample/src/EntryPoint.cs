/*
 * Shows a sprite that the arrow keys move, Z/X and C/V scale on each axis, and A/S rotate, all in
 * an MdxEngine window. Main loads the texture, sets the starting state, then hooks the move and
 * draw handlers and pumps the engine until the form is closed. The handlers share the static
 * position, scale, direction and center fields: the move handler changes them, and the draw
 * handler reads them to render the sprite and a text readout.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;

namespace Melretro.SpriteSample{
	internal static class EntryPoint{
		
		#region ハンドル(クラスインスタンス等のnew)

		private static Texture		texture;		//テクスチャ

		#endregion


		#region 独自変数

		private static Vector3		position;		//座標
		private static float		direction;		//方向
		private static Vector2		scale;			//スケール
		private static Vector2		center;			//回転中心

		#endregion
		

		/// <summary>
		/// アプリケーションのメインエントリです
		/// </summary>
		[STAThread]
		private static void Main(){
			using(MdxEngine engine = new MdxEngine()){

				// The texture stays alive only inside this using block, which encloses the whole
				// loop, so every draw event sees a loaded texture.
				using(texture = MdxGraph.LoadTexture(engine.Graph,"spriteSample.bmp",null)){
					position	= new Vector3(320.0f,240.0f,0.0f);
					center		= new Vector2(64.0f,64.0f);

					scale		= new Vector2(1.0f,1.0f);
					direction	= 0.0f;

					engine.Form.Show();
				
					// The handlers are attached only after the state fields are set, so the first
					// update never reads unset values.
					engine.MoveEvent	+= new EventHandler(engine_MoveEvent);
					engine.DrawEvent	+= new EventHandler(engine_DrawEvent);

					// The loop ends once the form is closed and no longer created; Sleep(1) yields
					// the CPU on each pass.
					while(engine.Form.Created){
						engine.Update();
						Thread.Sleep(1);
						Application.DoEvents();
					}
				}
			}
		}


		/// <summary>
		/// 移動イベント
		/// </summary>
		private static void engine_MoveEvent(object sender, EventArgs e){
			MdxEngine engine = (MdxEngine)sender;

			engine.Accelerate();

			// A held key moves one unit on every move event.
			if(engine.KeyState.Presses(Key.UpArrow)){position.Y -= 1.0f;}
			if(engine.KeyState.Presses(Key.RightArrow)){position.X += 1.0f;}
			if(engine.KeyState.Presses(Key.DownArrow)){position.Y += 1.0f;}
			if(engine.KeyState.Presses(Key.LeftArrow)){position.X -= 1.0f;}

			// 0.990099 is close to 1/1.01, so one Z step and one X step cancel (0.990099 × 1.01 ≈
			// 1.0000).
			if(engine.KeyState.Presses(Key.Z)){scale.X	*= 0.990099f;}
			if(engine.KeyState.Presses(Key.X)){scale.X	*= 1.010000f;}
			if(engine.KeyState.Presses(Key.C)){scale.Y	*= 0.990099f;}
			if(engine.KeyState.Presses(Key.V)){scale.Y	*= 1.010000f;}

			if(engine.KeyState.Presses(Key.A)){direction	-= 0.1f;}
			if(engine.KeyState.Presses(Key.S)){direction	+= 0.1f;}
		}


		/// <summary>
		/// 描画イベント
		/// </summary>
		private static void engine_DrawEvent(object sender, EventArgs e){
			MdxEngine engine = (MdxEngine)sender;
           
			engine.Graph.Clear(ClearFlags.Target | ClearFlags.ZBuffer,Color.DarkBlue, 1.0f, 0);
			engine.Graph.BeginScene();


			#region 描画処理

			Point point = new Point(10,10);
			int offset	= 12;
			int width	= 200;
			int line	= 360;

			//デフォルト・フォント
			engine.DrawEngineInfo(point,offset,Color.White);

			//入力情報
			point.X = width;
			engine.DrawInputInfo(point,offset,100,Color.White);
            

			//操作方法
			point.X = 10;
			point.Y = line;
			
			engine.Font.DrawText(null,"移動      : ↑、→、↓、←",point,Color.Pink);
			engine.Font.DrawText(null,"スケールX : Z、X",point.X,point.Y += offset,Color.Pink);
			engine.Font.DrawText(null,"スケールY : C、V",point.X,point.Y += offset,Color.Pink);
			engine.Font.DrawText(null,"回転      : A、S",point.X,point.Y += offset,Color.Pink);
			

			//Object状態
			point.Y += offset;
			// Y is raised twice before this draw (408, then 420), so one blank line sits above the
			// object readout.
			engine.Font.DrawText(null,"Object情報: X = " + position.X.ToString("0.00") 
						+ ", Y = "	+ position.Y.ToString("0.00") 
						+ ", Z ="	+ position.Z.ToString("0.00")
						+ ", Direction = " + direction.ToString("0.00"),point.X,point.Y += offset,Color.Yellow);

			//スプライト描画
			engine.Sprite.Begin(SpriteFlags.SortDepthBackToFront | SpriteFlags.AlphaBlend);
			MdxGraph.DrawSprite(engine.Sprite, texture,position, direction, scale, Rectangle.Empty, center, Color.White);
			engine.Sprite.End();

			#endregion
									
			engine.Graph.EndScene();
		}
		
	}
}
