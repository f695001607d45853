/*
 * Runs one game frame per Update call at a fixed target of 60 frames per second. Every call raises
 * MoveEvent. Calls that are not skipped also raise DrawEvent, wait out the rest of the frame time
 * since previous, then raise FlipEvent. The wait sleeps in 1 ms steps and can end with a spin when
 * TimeManagementFlag is set, while NoWaitUpdateFlag removes the wait entirely. Time is read from a
 * Stopwatch, in seconds.
 */
#region Using Directives

using System.Diagnostics;
using System.Threading;

#endregion


namespace Melretro.MdxLayer.GameEngine
{
	
	#region CfrUpdater class

	///<summary>
	///移動間隔を一定間隔にするもの(この表現が適切かどうかは分からない)
	///</summary>
	public sealed class CfrUpdater
		: System.IDisposable
	{
		#region 定数

		/// <summary>
		/// FrameSkipの最大値
		/// </summary>
		public const int SkipMax = 2; //描画を行わないフレーム数の最大値を設定
		
		/// <summary>
		/// フレームとフレームの間隔(秒)
		/// </summary>
		public const double Tick = 1.0 / 60;

		#endregion

		#region 変数
		readonly Stopwatch        stopwatch;
		readonly SleepAccuracyShifter shifter;
		

		///<summary>描画を行わないフレーム数</summary>
		int frameSkip;
		///<summary>前回からスキップしたフレーム累計</summary>
		int skipCounter;

		/// <summary>前回の処理を終了した時刻</summary>
		double previous;
		#endregion

		public void Dispose()
		{
			shifter.Dispose();
		}



		#region プロパティ
		/// <summary>
		/// intの値を返しセットする。
		/// </summary>
		public int FrameSkip
		{
			get { return frameSkip; }
			// Out-of-range values fall back to 0, not to the nearest limit, so 3 and -1 both give
			// 0.
			set { frameSkip = (0 <= value && value <= SkipMax) ? value : 0; }
		}

		public int  SleepAccuracy        { get { return shifter.SleepAccuracy; } }
		public bool TimeManagementFlag   { get; set; }
		public bool NoWaitUpdateFlag     { get; set; }
		#endregion

		#region イベント
		public event System.EventHandler MoveEvent;
		public event System.EventHandler DrawEvent;
		public event System.EventHandler FlipEvent;
		#endregion

		#region コンストラクタ
		/// <summary>
		/// FrameSkip = 0;
		/// </summary>
		public CfrUpdater()
			: this(0, false, false) { }

		/// <summary>
		/// FrameSkipを指定するコンストラクタ
		/// </summary>
		public CfrUpdater(int frameSkip, bool timeManagementFlag, bool noWaitUpdateFlag)
		{
			this.FrameSkip         = frameSkip;
			this.TimeManagementFlag = timeManagementFlag;
			this.NoWaitUpdateFlag  = noWaitUpdateFlag;


			shifter = new SleepAccuracyShifter();

			shifter.Begin();


			stopwatch = Stopwatch.StartNew();
		}
		#endregion

		#region メソッド
		public void Update()
		{
			bool doDrawFlag;

			if (MoveEvent != null)
				MoveEvent(this, System.EventArgs.Empty);



			#region 描画を行うかどうかの判断
			// Example: FrameSkip 2 makes skipCounter run 1, 2, 3, and the third call draws and
			// resets, giving one draw per three moves. FrameSkip 0 draws on every call.
			doDrawFlag = (FrameSkip < ++skipCounter);

			if (doDrawFlag)
				skipCounter = 0;
			#endregion

			if (doDrawFlag)
			{
				//必ずフレームスキップされてないときに行われる処理
				if (DrawEvent != null)
					DrawEvent(this, System.EventArgs.Empty);
			}

			if (doDrawFlag)
			{
				if (!NoWaitUpdateFlag)
				{
					// Sleeps until a margin before the deadline. For example, FrameSkip 0 with
					// SleepAccuracy 1 gives 1/60 s ≈ 16.7 ms minus 2 ms, so sleeping stops about
					// 14.7 ms after previous.
					while (this.current - previous < (Tick * (FrameSkip + 1)) - ((SleepAccuracy * 0.001f) + 0.001f))
					{
						Thread.Sleep(1);
					}

					if (TimeManagementFlag)
					{
						// Spins through the remaining margin to the exact deadline and stamps
						// previous before FlipEvent, so the flip's time counts toward the next
						// frame.
						while (this.current - previous < (Tick * (FrameSkip + 1))) { /*無駄なロジック*/ }

						previous = current;
					}
				}
			}

			if (doDrawFlag)
			{
				if (FlipEvent != null)
					FlipEvent(this, System.EventArgs.Empty);
			}

			// When there was no spin, previous is stamped after FlipEvent, so the next wait is
			// measured from when the flip returned.
			if (doDrawFlag && (!TimeManagementFlag || NoWaitUpdateFlag))
				previous = current;
		}
		#endregion

		private double current
		{
			// Seconds elapsed since the constructor started the stopwatch.
			get { return (double)stopwatch.ElapsedTicks / Stopwatch.Frequency; }
		}
	}
	#endregion // CfrUpdater class
}
