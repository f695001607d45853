/*
 * Bundles a fixed-size window with Direct3D, DirectInput and DirectSound devices and paces them
 * with a CfrUpdater. In each Update the updater's move step feeds one queued keyboard and joystick
 * buffer into KeyState and the JoyStates, polls the mouse and raises MoveEvent. Its draw step
 * raises DrawEvent, and its flip step presents, recovers a lost device, drains unread buffers and
 * polls new queues for the coming frames. Accelerate reads Enter and Esc combinations to switch
 * window mode, frame skip and sync, or to close after the frame.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace Melretro.MdxLayer.GameEngine
{
	public sealed class MdxEngine
		: System.IDisposable
	{
		#region 変数
		/// <summary>
		/// Return state from the previous Accelerate call, so a held Enter triggers only once.
		/// </summary>
		bool previousEnterFlag;
		/// <summary>
		/// Set by Esc and acted on in Update, after the updater has finished the frame.
		/// </summary>
		bool closeFlag;

		Microsoft.DirectX.DirectInput.Device        keyboard;
		Microsoft.DirectX.DirectInput.Device[]      joysticks;
		Microsoft.DirectX.DirectInput.Device        mouse;
		/// <summary>
		/// Replaced by each poll in the flip step; the move step takes one collection from it per
		/// call.
		/// </summary>
		Queue<BufferedDataCollection>   keyBuffersQueue;
		Queue<BufferedDataCollection>[] joyBuffersQueues;
		JoyState[]    joyStates;
		
		CfrUpdater    cfrUpdater;
		FpsCounter    fpsCounter;
		/// <summary>
		/// timeGetTime value at the last poll, passed to the next poll.
		/// </summary>
		uint          previousPollTime;
		#endregion

		public void Dispose()
		{
			// Font and Sprite were created on Graph, so they are released before it; the form that
			// all devices were created for goes last.
			Font.Dispose();
			Sprite.Dispose();
			Graph.Dispose();
			keyboard.Dispose();
			for (int i = 0; i < joysticks.Length; i++) joysticks[i].Dispose();
			mouse.Dispose();
			Sound.Dispose();
			Form.Dispose();
		}


		#region プロパティ
		public Form Form { get; private set; }
		public Size DefaultClientSize { get; private set; }

		public Microsoft.DirectX.Direct3D.Device Graph   { get; private set; }
		public Font Font   { get; set; }
		public Sprite Sprite { get; private set; }
		
		public KeyState KeyState { get; private set; }
		/// <summary>
		/// Copies only the array; the JoyState objects are shared and keep updating every frame.
		/// </summary>
		public JoyState[] GetJoyStates()  { return (JoyState[])joyStates.Clone(); }
		public MouseState MouseState { get; private set; }
		
		public Microsoft.DirectX.DirectSound.Device Sound { get; private set; }

		public int FrameSkip
		{
			get { return cfrUpdater.FrameSkip; }
			set { cfrUpdater.FrameSkip = value; }
		}
		public bool NoWaitUpdateFlag
		{
			get { return cfrUpdater.NoWaitUpdateFlag; }
			set
			{
				cfrUpdater.NoWaitUpdateFlag = value;
				MdxGraph.TogglePresentationInterval(Graph, value || !SyncFlag);
			}
		}
		public bool SyncFlag
		{
			get { return !cfrUpdater.TimeManagementFlag; }
			set
			{
				// Turning sync on clears the updater's TimeManagementFlag, so CfrUpdater skips its
				// spin-wait and stamps the frame time after FlipEvent.
				cfrUpdater.TimeManagementFlag = !value;
				// This equals NoWaitUpdateFlag || !value, the same argument the NoWaitUpdateFlag
				// setter passes for the same pair of flags.
				MdxGraph.TogglePresentationInterval(Graph, value ? NoWaitUpdateFlag : true);
			}
		}
		#endregion

		#region イベント
		public event System.EventHandler MoveEvent;
		public event System.EventHandler DrawEvent;
		public event System.EventHandler Recovering;
		public event System.EventHandler Recoveried;
		#endregion

		#region コンストラクタ
		public MdxEngine()
			: this("タイトル未定", true, 0) { }
		public MdxEngine(string title, bool windowed, int frameSkip)
			: this(title, windowed, frameSkip, new Size(640, 480), new Size(640, 480), 0, true) { }
		public MdxEngine(string title, bool windowed, int frameSkip,
			Size backBufferSize, Size clientSize, int adapter, bool syncFlag)
		{
			// The form comes first because the graphics, input and sound devices are all created
			// for it.
			Form = new Form();
			Form.ClientSize = clientSize;
			Form.FormBorderStyle = FormBorderStyle.FixedSingle;
			Form.MaximizeBox = false;
			Form.Text = title ?? "nullなんですけど…";
			DefaultClientSize = clientSize;

			Graph = MdxGraph.NewGraphDevice(adapter,  Form, backBufferSize, windowed, true, !syncFlag);
			Sprite = new Sprite(Graph);
			// Sprite and Font are built on the graphics device, so they follow it.
			Font = new Font(Graph, new FontDescription() { FaceName = "ＭＳ ゴシック", Height = 12 });
			
			
			// One queue and one JoyState are kept per joystick device, in parallel arrays; with no
			// joysticks all three arrays are empty.
			joysticks   = MdxInput.NewJoystickDevices(Form);
			joyBuffersQueues = new Queue<BufferedDataCollection>[joysticks.Length];
			joyStates = new JoyState[joysticks.Length];
			for (int i = 0; i < joysticks.Length; i++)
			{
				joyBuffersQueues[i] = new Queue<BufferedDataCollection>();
				joyStates[i] = new JoyState();
			}
			keyboard = MdxInput.NewKeyboardDevice(Form);
			keyBuffersQueue = new Queue<BufferedDataCollection>();
			KeyState = new KeyState();
			mouse    = MdxInput.NewMouseDevice(Form);
			

			Sound = MdxSound.NewSoundDevice(Form);


			// noWaitUpdateFlag starts off, and TimeManagementFlag is the inverse of syncFlag,
			// matching the SyncFlag property.
			cfrUpdater = new CfrUpdater(frameSkip, !syncFlag, /*noWaitUpdateFlag*/false);
			cfrUpdater.MoveEvent  += cfrUpdater_MoveEvent;
			cfrUpdater.DrawEvent  += cfrUpdater_DrawEvent;
			cfrUpdater.FlipEvent  += cfrUpdater_FlipEvent;
			fpsCounter = new FpsCounter();
		}
		#endregion

		#region 加速機能
		public void Accelerate()
		{
			//一度だけ反応させるため、前回のフラグを用意する
			bool enterFlag = (KeyState[Key.Return] & MdxInput.PressFlags.Press) != 0;
			// Acts only on the call where Enter goes down. Esc is also checked only when Enter was
			// not held on the previous call.
			if (previousEnterFlag == false)
			{
				if (enterFlag)
				{
					// Either the left or the right modifier key counts.
					bool shiftFlag = ((KeyState[Key.LeftShift] | KeyState[Key.RightShift]) & MdxInput.PressFlags.Press) != 0;
					bool altFlag   = ((KeyState[Key.LeftAlt]   | KeyState[Key.RightAlt])   & MdxInput.PressFlags.Press) != 0;
					bool ctrlFlag  = ((KeyState[Key.LeftControl] | KeyState[Key.RightControl]) & MdxInput.PressFlags.Press) != 0;
					
					bool windowedFlag = altFlag  ? !Graph.PresentationParameters.Windowed : Graph.PresentationParameters.Windowed;
					// Example: Ctrl+Enter with FrameSkip 2 asks for 3, which the FrameSkip setter
					// turns into 0, so repeated presses cycle through 0, 1, 2, 0.
					int  frameSkip    = ctrlFlag ?  cfrUpdater.FrameSkip + 1             :  cfrUpdater.FrameSkip;
					bool syncFlag     = shiftFlag? !SyncFlag                             :  SyncFlag;

					ToggleGraphParameters(windowedFlag, frameSkip, syncFlag);
				}

				if ((KeyState[Key.Escape] & MdxInput.PressFlags.Press) != 0)
				{
					// The device returns to windowed mode before closing, with Recovering and
					// Recoveried around its reset. The close itself waits until Update finishes its
					// current frame.
					if (Recovering != null) Recovering(this, System.EventArgs.Empty);
					MdxGraph.ToggleWindowed(Graph, true, DefaultClientSize);
					if (Recoveried != null) Recoveried(this, System.EventArgs.Empty);
					closeFlag = true;
				}
			}
			previousEnterFlag = enterFlag;
		}

		/// <summary>
		/// Recovering and Recoveried fire only around a windowed or fullscreen switch (and the
		/// reset Esc makes), so handlers can release and rebuild device resources.
		/// </summary>
		public void ToggleGraphParameters(bool windowed, int frameSkip, bool syncFlag)
		{
			// Only a change of window mode resets the device and raises the recovery events; frame
			// skip and sync are applied every time.
			if (Graph.PresentationParameters.Windowed != windowed)
			{
				if (Recovering != null) Recovering(this, System.EventArgs.Empty);
				MdxGraph.ToggleWindowed(Graph, windowed, DefaultClientSize);
				if (Recoveried != null) Recoveried(this, System.EventArgs.Empty);
			}
			cfrUpdater.FrameSkip = frameSkip;
			// Set through the property, so the presentation interval is updated as well.
			SyncFlag = syncFlag;
		}
		#endregion

		public void Update()
		{
			cfrUpdater.Update();
			// Checked after the frame, so the close never falls between the move, draw and flip
			// steps.
			if (closeFlag) Form.Close();
		}

		#region 描画関連
		/// <summary>DrawEvent自身にかけば使えるかも？</summary>
		public void DrawEngineInfo(Point position, int lineHeight, Color color)
		{
			// The first line is drawn at position itself; each drawT then moves down one
			// lineHeight before drawing.
			Font.DrawText(null, "Buffer size   : " + Graph.PresentationParameters.BackBufferWidth + " * " + Graph.PresentationParameters.BackBufferHeight, position, color);
			drawT(ref position, "Client size    : " + Form.ClientSize.Width + " * " + Form.ClientSize.Height, lineHeight, color);
			// Moves run FrameSkip+1 times per draw, so 20 draws per second with FrameSkip 2 show
			// 60.
			drawT(ref position, "Move fps       : " + (fpsCounter.Fps * (cfrUpdater.FrameSkip + 1)).ToString("#00.000"), lineHeight, color);
			drawT(ref position, "Draw fps       : " + fpsCounter.Fps.ToString("#00.000"), lineHeight, color);
			drawT(ref position, "Frame skip     : " + cfrUpdater.FrameSkip, lineHeight, color);
			drawT(ref position, "Sleep accuracy : " + cfrUpdater.SleepAccuracy, lineHeight, color);
			drawT(ref position, "No wait update : " + NoWaitUpdateFlag, lineHeight, color);
			drawT(ref position, "Sync flag      : " + SyncFlag, lineHeight, color);

			// Two steps from the last line leave one empty line before the key help.
			position.Y += lineHeight;
			position.Y += lineHeight;
			
			DrawAccelerateInfo(position, lineHeight, color);
		}

		/// <summary>DrawEvent自身にかけば使えるかも？</summary>
		public void DrawInputInfo(Point position, int lineHeight, int rowWidth, Color color)
		{
			const string PressUp   = " Up";
			const string PressDown = " Down";
			const string PovUp    = "povUp";
			const string PovRight = "povRight";
			const string PovDown  = "povDown";
			const string PovLeft  = "povLeft";

			// Each joystick column restarts at this height, shifted right by rowWidth.
			int rememberedY = position.Y;
			
			#region Keyboard
			Font.DrawText(null, "Keyboard", position, color);

			MdxInput.PressFlags[] keys = KeyState.GetKeys();
			for (int i = 0; i < keys.Length; i++)
			{
				string text = "";
				// Only flag values exactly equal to Down, Change or Press are listed, with "
				// Down", " Up" or no suffix; any other value, None included, is skipped.
				switch(keys[i])
				{
					case MdxInput.PressFlags.Down: text = PressDown; break;
					case MdxInput.PressFlags.Change: text = PressUp;  break;
					case MdxInput.PressFlags.Press: break;
					default: continue;
				}
				// Casting the index to Key prints its enum name, or the number when that value has
				// no name.
				drawT(ref position, "" + (Key)i + text, lineHeight, color);
			}
			#endregion

			#region Joystick
			for (int i = 0; i < joyStates.Length; i++)
			{
				position.Y = rememberedY;
				position.X += rowWidth;

				Font.DrawText(null, "joystick" + i, position, color);
				drawT(ref position, "X : " + joyStates[i].X, lineHeight, color);
				drawT(ref position, "Y : " + joyStates[i].Y, lineHeight, color);
				drawT(ref position, "Z : " + joyStates[i].Z, lineHeight, color);
				drawT(ref position, "R : " + joyStates[i].R, lineHeight, color);

				MdxInput.PressFlags[] buttons = joyStates[i].GetButtons();
				for (int j = 0; j < buttons.Length; j++)
				{
					string text = "";
					switch(buttons[j])
					{
						case MdxInput.PressFlags.Down: text = PressDown; break;
						case MdxInput.PressFlags.Change: text = PressUp;  break;
						case MdxInput.PressFlags.Press: break;
						default: continue;
					}
					drawT(ref position, "button " + j.ToString("00") + text, lineHeight, color);
				}
				if(joyStates[i].PovUp    == MdxInput.PressFlags.Press) drawT(ref position, PovUp,    lineHeight, color);
				if(joyStates[i].PovRight == MdxInput.PressFlags.Press) drawT(ref position, PovRight, lineHeight, color);
				if(joyStates[i].PovDown  == MdxInput.PressFlags.Press) drawT(ref position, PovDown,  lineHeight, color);
				if(joyStates[i].PovLeft  == MdxInput.PressFlags.Press) drawT(ref position, PovLeft,  lineHeight, color);
			}
			#endregion
		}
		public void DrawLightsInfo(Point position, int lineHeight, int rowWidth, Color color)
		{
			Point top = position;
			for (int i = 0; i < Graph.Lights.Count; i++)
			{
				// Each light gets its own column, starting at the same top as the first.
				position = new Point(top.X + i * rowWidth, top.Y);
				Font.DrawText(null, "Light" + i.ToString("00"), position, color);
				drawT(ref position, "Amb : " + Graph.Lights[i].Ambient       , lineHeight, color);
				drawT(ref position, "Dif : " + Graph.Lights[i].Diffuse       , lineHeight, color);
				drawT(ref position, "Ena : " + Graph.Lights[i].Enabled       , lineHeight, color);
				drawT(ref position, "Fal : " + Graph.Lights[i].Falloff       , lineHeight, color);
				drawT(ref position, "In  : " + Graph.Lights[i].InnerConeAngle, lineHeight, color);
				drawT(ref position, "Out : " + Graph.Lights[i].OuterConeAngle, lineHeight, color);
				drawT(ref position, "Pos : " + Graph.Lights[i].Position.X + ", " + Graph.Lights[i].Position.Y + ", " + Graph.Lights[i].Position.Z, lineHeight, color);
				drawT(ref position, "Ran : " + Graph.Lights[i].Range         , lineHeight, color);
				drawT(ref position, "Spe : " + Graph.Lights[i].Specular      , lineHeight, color);
			}
		}

		public void DrawFogInfo(Point position, int lineHeight, Color color)
		{
			Font.DrawText(null, "FogInfo", position, color);
			drawT(ref position, "Enable   : " + Graph.RenderState.FogEnable, lineHeight, color);
			drawT(ref position, "Color    : " + Graph.RenderState.FogColor, lineHeight, color);
			drawT(ref position, "Mode     : " + Graph.RenderState.FogVertexMode, lineHeight, color);
			drawT(ref position, " Start   : " + Graph.RenderState.FogStart, lineHeight, color);
			drawT(ref position, " End     : " + Graph.RenderState.FogEnd, lineHeight, color);
			drawT(ref position, " Density : " + Graph.RenderState.FogDensity, lineHeight, color);
		}
		public void DrawPointSpriteInfo(Point position, int lineHeight, Color color)
		{
			Font.DrawText(null, "P-SpriteInfo", position, color);
			drawT(ref position, "Enable   : " + Graph.RenderState.PointSpriteEnable, lineHeight, color);
			drawT(ref position, "Scalable : " + Graph.RenderState.PointScaleEnable, lineHeight, color);
			drawT(ref position, " A(0)    : " + Graph.RenderState.PointScaleA, lineHeight, color);
			drawT(ref position, " B(0)    : " + Graph.RenderState.PointScaleB, lineHeight, color);
			drawT(ref position, " C(1)    : " + Graph.RenderState.PointScaleC, lineHeight, color);
			drawT(ref position, " Size    : " + Graph.RenderState.PointSize, lineHeight, color);
		}

		public void DrawAccelerateInfo(Point position, int lineHeight, Color color)
		{
			Font.DrawText(null, "フルスクリーン切替 : Alt + Enter"  , position, color);
			drawT(ref position, "Skip変更           : Ctrl + Enter" , lineHeight, color);
			drawT(ref position, "垂直同期切替       : Shift + Enter", lineHeight, color);
			drawT(ref position, "終了               : Esc"          , lineHeight, color);
		}
		#endregion
		
		/// <summary>
		/// Moves down before drawing, so a caller draws its header at position and the following
		/// lines appear below it.
		/// </summary>
		private void drawT(ref Point position, string text, int lineHeight, Color color)
		{
			position.Y += lineHeight;
			Font.DrawText(null, text, position, color);
		}

		#region CfrUpdaterのイベント
		/// <summary>
		/// Takes at most one queued collection per move step. An empty queue passes null, which
		/// only clears the Change flags.
		/// </summary>
		void cfrUpdater_MoveEvent(object sender, System.EventArgs e)
		{
			//更新状態
			BufferedDataCollection keyBuffer = keyBuffersQueue.Count > 0 ? keyBuffersQueue.Dequeue() : null;
			KeyState.Update(keyBuffer);

			for (int i = 0; i < joyStates.Length; i++)
			{
				BufferedDataCollection joyBuffer = joyBuffersQueues[i].Count > 0 ? joyBuffersQueues[i].Dequeue() : null;
				joyStates[i].Update(joyBuffer);
			}
			
			MouseState mouseState;
			// The mouse is polled directly on each move step rather than buffered.
			MdxInput.PollsMouse(mouse, out mouseState);
			MouseState = mouseState;
			

			//更新
			if (MoveEvent != null)
				MoveEvent(this, System.EventArgs.Empty);
		}
		void cfrUpdater_DrawEvent(object sender, System.EventArgs e)
		{
			if (DrawEvent != null) DrawEvent(this, System.EventArgs.Empty);
		}
		void cfrUpdater_FlipEvent(object sender, System.EventArgs e)
		{
			// Any exception from Present is treated as a lost device: the recovery runs between
			// the two events, and fpsCounter is not updated for this frame.
			try
			{
				Graph.Present();
				fpsCounter.Update();
			}
			catch (System.Exception)
			{
				if (Recovering != null) Recovering(this, System.EventArgs.Empty);	//復帰イベントを起こす
				MdxGraph.RecoveryLostedDevice(Graph);
				if (Recoveried != null) Recoveried(this, System.EventArgs.Empty);	//復帰イベントを起こす
			}

			//蓄積してしまった入力情報を吐き出す(Moveで処理できないほど入力してしまった場合のオーバーフローを処理)
			while (keyBuffersQueue.Count > 0)
				KeyState.Update(keyBuffersQueue.Dequeue());
			// These are applied before the polls below replace the queues, so changes the move
			// steps did not reach are still recorded.
			for (int i = 0; i < joysticks.Length; i++)
				while (joyBuffersQueues[i].Count > 0)
					joyStates[i].Update(joyBuffersQueues[i].Dequeue());



			//入力取得
			MdxInput.PollsAsBuffersQueue(keyboard, previousPollTime, cfrUpdater.FrameSkip+1, out keyBuffersQueue);
			
			// As for the keyboard, FrameSkip+1 matches the number of move steps before the next
			// flip, each of which takes one collection.
			for (int i = 0; i < joyBuffersQueues.Length; i++)
				MdxInput.PollsAsBuffersQueue(joysticks[i], previousPollTime, cfrUpdater.FrameSkip+1, out joyBuffersQueues[i]);
			
			// Stamped after polling, so the next poll starts from this time.
			previousPollTime = CommonUtilities.timeGetTime();
		}
		#endregion
	}
}
