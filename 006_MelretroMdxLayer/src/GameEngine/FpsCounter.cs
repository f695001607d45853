/*
 * Averages per-call frame rates over a time window. Each Update queues 1 / (seconds since the
 * previous call). Once more than Interval seconds have passed since the last report, Fps becomes
 * the mean of the queued samples and the queue is emptied. For example, samples of 50, 60 and 70
 * gathered in a 0.5 s window give an Fps of 60.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Melretro.MdxLayer.GameEngine
{
	/// <summary>
	/// FPSを計測するクラスです。
	/// </summary>
	public sealed class FpsCounter
	{
		private readonly Stopwatch stopwatch;
		private readonly Queue<double> tempFpses;
		private double macroPrevious = 0;
		private double previous = 0;
		/// <summary>
		/// 現在のFPSを取得します。
		/// </summary>
		public double Fps { get; private set; }
		/// <summary>
		/// FPSを取得する間隔を取得設定します。
		/// </summary>
		public double Interval { get; set; }
		/// <summary>
		/// new演算子を実行後に計測を開始して、初期化を行います。
		/// </summary>
		public FpsCounter() : this(0.5) { }
		/// <summary>
		/// new演算子を実行後に計測を開始して、初期化を行います。
		/// </summary>
		/// <param name="interval">FPSを取得する間隔を秒単位で指定します。</param>
		public FpsCounter(double interval)
		{
			Interval = interval;
			tempFpses = new Queue<double>();
			stopwatch = Stopwatch.StartNew();
		}
		/// <summary>
		/// 毎ループ呼び出して、内部状態の更新を行います。3倍速や1/4倍速、逐次再生などの機能があっても正常なFPSを取得できます。
		/// </summary>
		public void Update()
		{
			// Elapsed ticks divided by Stopwatch.Frequency give seconds since construction, so the
			// first call measures from then.
			double current = (double)stopwatch.ElapsedTicks / Stopwatch.Frequency;
			tempFpses.Enqueue(1.0 / (current - previous));
			previous = current;
			if (Interval < current - macroPrevious)
			{
				int count = tempFpses.Count;
				double e = 0;
				while (0 < tempFpses.Count)
				{ e += tempFpses.Dequeue(); }
				Fps = e / count;
				macroPrevious = current;
			}
		}
	}
}
