/*
 * Raises the Windows timer resolution to the device minimum between Begin and End, and reports
 * that period through SleepAccuracy, which is 0 otherwise. Begin and End must alternate; a
 * repeated call shows a message box and changes nothing. Dispose calls End only if Begin is still
 * active.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Melretro.MdxLayer
{
	/// <summary>
	/// CommonUtilities.timeBeginPeriod/timeEndPeriodを用いて、CommonUtilities.Sleepの精度を向上するクラスです。
	/// </summary>
	public sealed class SleepAccuracyShifter : IDisposable
	{
		/// <summary>
		/// CommonUtilities.timeGetDevCaps/timeBeginPeriod/timeEndPeriodを実行して時間分解能を1msに下げます。
		/// </summary>
		public void Begin()
		{
			// 停止またはメソッド呼び出し前の場合
			if (!beginnedFlag)
			{
				caps = new TimeCaps();
				CommonUtilities.timeGetDevCaps(ref caps, (uint)Marshal.SizeOf(typeof(TimeCaps)));
				// The minimum period is kept in caps because End must pass the same value to
				// timeEndPeriod.
				CommonUtilities.timeBeginPeriod(caps.wPeriodMin);
				beginnedFlag = true;
				accuracy = (int)caps.wPeriodMin;
			}
			// 停止せずに再び実行しようとしているならば
			else
			{
				string appName = typeof(SleepAccuracyShifter).FullName;
				MessageBox.Show("EndせずにBeginを再び呼び出さないでください。", appName);
			}
		}

		/// <summary>
		/// CommonUtilities.timeEndPeriodを実行して時間分解能を元に戻します。
		/// </summary>
		public void End()
		{
			// 開始中の場合は、性能情報と時間分解能を1msにしたフラグを初期化
			if (beginnedFlag)
			{
				CommonUtilities.timeEndPeriod(caps.wPeriodMin);
				beginnedFlag = false;
				accuracy = 0;
			}
			// 逆の場合
			else
			{
				string appName = typeof(SleepAccuracyShifter).FullName;
				MessageBox.Show("BeginせずにEndを呼び出さないで下さい。", appName);
			}
		}

		/// <summary>
		/// 時間精度を表すフィールド変数です。
		/// </summary>
		private int accuracy;
		/// <summary>
		/// Beginを実行してまだEndを実行していないか確認するためのフラグです。
		/// </summary>
		private bool beginnedFlag;
		/// <summary>
		/// 認識出来る最小の分解能などの情報が入っています。
		/// </summary>
		private TimeCaps caps;

		/// <summary>
		/// Beginしたまま削除したならば、意図しない動作となってしまうため、Beginしたままだった場合は踏み倒しでEndして終了します。
		/// </summary>
		public void Dispose()
		{
			// Checking the flag first avoids End's message box when disposing an instance that was
			// never begun or has already ended.
			if (beginnedFlag)
			{ this.End(); }
		}

		/// <summary>
		/// 時間精度を返すプロパティです。
		/// </summary>
		public int SleepAccuracy
		{
			get
			{
				return accuracy;
			}
		}
	}
}
