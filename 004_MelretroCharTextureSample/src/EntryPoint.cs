/*
 * Runs the sample: Main creates the engine and a text texture dictionary in a monospace font at
 * size 40, shows the window, hooks the move and draw handlers, and loops until the form is gone.
 * The move handler advances the sprites, drops them and adds one textured with a key's enum name
 * per key just pressed. The draw handler clears, prints engine and input info and draws the static
 * sprite list.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Melretro.MdxLayer.Extend;

namespace Melretro.CharTextureSample {
  static class EntryPoint {
    static TextTextureDictionary dictionary;
    static System.Collections.Generic.List<CharSprite> spriteList;
    static System.Random random;

    [STAThread()]
    static void Main() {
      using (MdxEngine engine = new MdxEngine()) {
        //テクスチャの辞書
        using (dictionary = new TextTextureDictionary(engine.Graph, System.Drawing.FontFamily.GenericMonospace, 40)) {
          //乱数生成
          random = new System.Random();
          //スプライトを保持するリスト
          spriteList = new System.Collections.Generic.List<CharSprite>();
          //ウィンドウを表示
          engine.Form.Show();
          //移動と描画のイベントを登録
          engine.MoveEvent += new System.EventHandler(engine_MoveEvent);
          engine.DrawEvent += new System.EventHandler(engine_DrawEvent);
          //メインループ
          while (engine.Form.Created == true) {
            engine.Update();
            // Sleeping 1 ms between updates gives the CPU back, and DoEvents keeps the window
            // responsive.
            System.Threading.Thread.Sleep(1);
            System.Windows.Forms.Application.DoEvents();
          }
        }
      }
    }

    static void engine_MoveEvent(object sender, EventArgs e) {
      MdxEngine engine = (MdxEngine)sender;

      //ダウンした文字に関するテクスチャを1つ生成してリストに入れる
      //キー
      engine.Accelerate();

      //スプライトの移動
      for (int i = 0; i < spriteList.Count; i++) {
        spriteList[i].Move();
        // Decrementing i after RemoveAt revisits the sprite that shifted into the freed slot, so
        // none skips its move that frame.
        if (600.0f < spriteList[i].Y)
          spriteList.RemoveAt(i--);
      }

      //キーが押された瞬間のみ処理を行う
      for (int i = 0; i < KeyState.KeyboardLength /* 256個のキーすべてをチェック */; i++) {
        if (engine.KeyState[(Key)i] == MdxInput.PressFlags.Down) {
          string name = Enum.GetName(typeof(Key), i);
          // Start X is 40 to 599 and Y is 0. The angle is 0 to 239. Fall speed is 1.0 to below 2.0
          // per call, and spin is 0.05 or 0.1, since Next(1,3) yields 1 or 2.
          spriteList.Add(new CharSprite(
            dictionary.GetValue(name),
            random.Next(40, 600), 0,
            random.Next(0, 240),
            (float)random.NextDouble() + 1.0f,
            random.Next(1,3) / 20.0f
          ));
        }
      }
    }

    static void engine_DrawEvent(object sender, EventArgs e) {
      MdxEngine engine = (MdxEngine)sender;

      //画面の初期化
      engine.Graph.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.DarkBlue, 1.0f, 0);
      //描画司令の受付
      engine.Graph.BeginScene();
      //情報の表示
      System.Drawing.Point pos = new System.Drawing.Point(10, 10);
      engine.DrawEngineInfo(pos, 12, System.Drawing.Color.White);
      // Moves the input readout 200 pixels right of the engine info.
      pos.X += 200;
      engine.DrawInputInfo(pos, 12, 100, System.Drawing.Color.White);
      //文字列描画の開始
      engine.Sprite.Begin(SpriteFlags.AlphaBlend | SpriteFlags.SortDepthBackToFront);

      //スプライトの描画
      for (int i = 0; i < spriteList.Count; i++) {
        spriteList[i].Draw(engine.Sprite);
      }

      //文字列描画の終了
      engine.Sprite.End();
      //描画終了
      engine.Graph.EndScene();
    }
  }
}
