using System;
using Melretro.MdxLayer.GameEngine;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace Melretro.EmptyProject
{
    /// <summary>
    /// ゲームのメインクラスです
    /// </summary>
    static class Program
    {
        /// <summary>
        /// メインエントリポイントです
        /// </summary>
        [STAThread]
        static void Main()
        {
            // ゲームエンジンの使用が終わったら後によきに破棄する
            using (MdxEngine engine = new MdxEngine())
            {
                // ウィンドウを表示する(やるのが遅いとメッセージを取りこぼす)
                engine.Form.Show();

                // 移動後イベントにハンドラを結び付ける
                engine.MoveEvent += engine_MoveEvent;

                // 描画処理イベントにハンドラを結び付ける
                engine.DrawEvent += engine_DrawEvent;

                // フォームが有効な間はメインループを続ける
                while (engine.Form.Created)
                {
                    // エンジンを更新する
                    engine.Update();
                    // 他のスレッドにCPUパワーを分け与えるために一時停止する
                    Thread.Sleep(1);
                    // Windowメッセージを配送する
                    Application.DoEvents();
                }
            }
        }

        /// <summary>
        /// 移動後イベントハンドラです
        /// </summary>
        /// <param name="sender">呼び出し元のインスタンス</param>
        /// <param name="e">イベントデータ</param>
        private static void engine_MoveEvent(object sender, EventArgs e)
        {
            // 呼び出し元は MdxEngine
            MdxEngine engine = (MdxEngine)sender;

            // Runs on every move, so the engine's hotkeys (Alt, Ctrl and Shift+Enter, Esc) are
            // read each frame.
            engine.Accelerate();
        }

        /// <summary>
        /// 描画処理イベントハンドラです
        /// </summary>
        /// <param name="sender">呼び出し元のインスタンス</param>
        /// <param name="e">イベントデータ</param>
        private static void engine_DrawEvent(object sender, EventArgs e)
        {
            // 呼び出し元は MdxEngine
            MdxEngine engine = (MdxEngine)sender;

            // 表示をクリアする
            // 色々な指定ができるがクリアをやらない場合は
            // 今までの描画は消えずに残る。
            engine.Graph.Clear(
                ClearFlags.Target | ClearFlags.ZBuffer,
                Color.DarkBlue, 1.0f, 0);

            // ここからグラフィックを描き始める
            // 終わったらEndSceneを呼ぶ
            engine.Graph.BeginScene();

            // エンジン情報の表示位置
            Point pos = new Point(10, 10);

            // エンジン情報を表示する
            engine.DrawEngineInfo(pos, 12, Color.White);

            // 右にずらした位置に入力情報を表示する
            pos.X += 200;

            // 入力情報を表示する
            engine.DrawInputInfo(pos, 12, 100, Color.White);
            
            // グラフィックを描き終わったら呼ぶ
            engine.Graph.EndScene();
        }
    }
}
