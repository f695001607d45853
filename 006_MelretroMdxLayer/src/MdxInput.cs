/*
 * Creates DirectInput keyboard, mouse and game-controller devices and reads them, retrying once
 * after Acquire when a read throws. Joystick axes are set to the 0..255 range, so
 * JoystickAnalogCenter is 255 >> 1 = 127. PollsAsBuffersQueue splits one buffered read into
 * splitNumber time slices between the previous poll time and now, so several inputs arriving
 * within one frame can be handled in order. Each Polls method reports failure through its bool
 * result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;

namespace Melretro.MdxLayer
{
	/// <summary>
	/// Microsoft.DirectX.DirectInput.Deviceクラスに関する便利機能を纏めた静的クラスです。
	/// </summary>
	public static class MdxInput
	{
		/// <summary>
		/// デバイスのバッファサイズを表します。
		/// </summary>
		public const int BufferSize = 16;

		/// <summary>
		/// ジョイスティックの軸の範囲の下限値を表す整数です。
		/// </summary>
		public const int JoystickAnalogMinValue = 0;

		/// <summary>
		/// ジョイスティックの軸の範囲の上限値を表す整数です。
		/// </summary>
		public const int JoystickAnalogMaxValue = 0xFF;

		/// <summary>
		/// ジョイスティックの軸の範囲の中心を表す整数です。
		/// </summary>
		public const int JoystickAnalogCenter = JoystickAnalogMaxValue >> 1;

		/// <summary>
		/// ジョイスティックの軸の範囲の幅を表す整数です。
		/// </summary>
		public const int JoystickAnalogRength = JoystickAnalogMaxValue + 1;

		/// <summary>
		/// GameControllerデバイスの配列を作成して返します。
		/// </summary>
		/// <param name="focusWindow">アプリケーションのフォーカスがあるコントロールを指定します。</param>
		/// <returns>作成されたGameControllerデバイスの配列が返ります。</returns>
		public static Device[] NewJoystickDevices(Control focusWindow)
		{
			// AttachedOnly limits the list to controllers currently connected; with none, an empty
			// array is returned.
			DeviceList deviceList = Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly);
			List<Device> devices = new List<Device>();
			// 列挙された各デバイスについて
			foreach (DeviceInstance deviceInstance in deviceList)
			{
				// インスタンスからデバイスを作成
				Device device = new Device(deviceInstance.InstanceGuid);
				// Each controller uses the joystick data format, is readable in the background
				// with exclusive access, and gets a buffer of BufferSize events.
				device.SetDataFormat(DeviceDataFormat.Joystick);
				// フォーカスを設定
				device.SetCooperativeLevel(focusWindow, CooperativeLevelFlags.Background | CooperativeLevelFlags.Exclusive);
				// 取得したデバイスが持っているデバイスオブジェクトのうち、軸であるものの値の範囲を設定する
				foreach (DeviceObjectInstance obj in device.Objects)
				{
					// Only objects whose ID carries the Axis type bit get a range, so every axis
					// reports values from 0 to 255.
					if ((obj.ObjectId & (int)DeviceObjectTypeFlags.Axis) != 0)
					{ device.Properties.SetRange(ParameterHow.ById, obj.ObjectId, new InputRange(JoystickAnalogMinValue, JoystickAnalogMaxValue)); }
				}
				device.Properties.BufferSize = BufferSize;
				// 作成したデバイスを返り値のリストに登録する
				devices.Add(device);
			}
			return devices.ToArray();
		}

		/// <summary>
		/// Keyboardデバイスを作成して返します。
		/// </summary>
		/// <param name="focusWindow">アプリケーションのフォーカスがあるコントロールを指定します。</param>
		/// <returns>作成されたKeyboardデバイスが返ります。</returns>
		public static Device NewKeyboardDevice(Control focusWindow)
		{
			// The keyboard is shared non-exclusively in the background and keeps up to BufferSize
			// buffered events.
			Device device = new Device(SystemGuid.Keyboard);
			device.SetCooperativeLevel(focusWindow, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
			device.SetDataFormat(DeviceDataFormat.Keyboard);
			device.Properties.BufferSize = BufferSize;
			return device;
		}

		/// <summary>
		/// Mouseデバイスを作成して返します。
		/// </summary>
		/// <param name="focusWindow">アプリケーションのフォーカスがあるコントロールを指定します。</param>
		/// <returns>作成されたMouseデバイスが返ります。</returns>
		public static Device NewMouseDevice(Control focusWindow)
		{
			// Unlike the keyboard and joysticks, no buffer size is set here.
			Device device = new Device(SystemGuid.Mouse);
			device.SetCooperativeLevel(focusWindow, CooperativeLevelFlags.Background | CooperativeLevelFlags.NonExclusive);
			device.SetDataFormat(DeviceDataFormat.Mouse);
			return device;
		}

		/// <summary>
		/// このメソッドはデバイスのタイムスタンプを参照して、バッファされているデータコレクションを前回ポーリング開始時間との差を等分に分類して返します。
		/// この技法を用いることで1フレームの間に複数回入力を受け付けるキューステートを生成できます。
		/// </summary>
		/// <param name="device">ポーリングを行う、またはバッファされているデータコレクションを取得するデバイスを指定します。</param>
		/// <param name="previousPollTime">前回のポーリングを開始した時間を指定します。</param>
		/// <param name="splitNumber">キューの数を指定します。</param>
		/// <param name="splittedBuffers">参照渡しで、バッファされているデータコレクションを前回ポーリング開始時間との差を等分に分類したものを格納するBufferedDataCollectionのジェネリクス・キューを受け取ります。</param>
		/// <returns>現在のバッファを取得することができたならば、trueを返します。デバイスが獲得されていない等によりポーリングと取得に失敗したならば、falseを返します。</returns>
		public static bool PollsAsBuffersQueue(Device device, uint previousPollTime, int splitNumber, out Queue<BufferedDataCollection> splittedBuffers)
		{
			// 返り値を生成
			splittedBuffers = new Queue<BufferedDataCollection>();
			// バッファを受け取る変数を生成
			BufferedDataCollection buffers = null;
			// 失敗したらfalseを返すbool変数を生成
			bool polls = true;
			// The first read may throw when the device is not acquired. The catch acquires the
			// device and reads once more; a second failure leaves polls false and the queue empty.
			try
			{
				// 一度ポーリングを実行してバッファされたデータコレクションを取得を試みて、取得出来たら変数に代入
				buffers = device.GetBufferedData();
			}
			catch
			{
				try
				{
					// ポーリングの対象となったデバイスが獲得されていなかったり、その他の例外が発生したとき獲得を試みて、獲得してから再びポーリングを実行してバッファされたデータコレクションを取得を行う。
					device.Acquire();
					buffers = device.GetBufferedData();
				}
				catch
				{
					// さらに例外が発生したならばポーリングと取得に失敗。
					polls = false;
				}
			}
			// ポーリングと取得に成功したならば
			// A read with no buffered events gives null; it still yields splitNumber entries.
			if (polls)
			{
				// n is the index of the slice being filled and tempBuffers collects its events;
				// splitNumber must be at least 1, because it divides the elapsed time.
				int n = 0;
				BufferedDataCollection tempBuffers = new BufferedDataCollection();
				// 前回のポーリング開始時刻と現在の時刻の差を分割する値で割った値を算出する。
				uint d = (CommonUtilities.timeGetTime() - previousPollTime) / (uint)splitNumber;
				// 前回のポーリング開始時刻 + 算出値 * ポーリング回数が、バッファされたデータのタイムスタンプより小さいならばそれまでのバッファ・コレクションをキューに挿入し、ループ回数を加える
				foreach (BufferedData data in buffers ?? new BufferedDataCollection())
				{
					// For example, previousPollTime 1000, a current time of 1030 and splitNumber 3
					// give d = 10 and slice bounds of 1010 and 1020, so events stamped 1005, 1015
					// and 1025 land in slices 0, 1 and 2. The long casts keep the sum from
					// wrapping as uint, and the n + 1 < splitNumber test sends anything later into
					// the last slice.
					while ((long)previousPollTime + (long)d * (n + 1) < data.TimeStamp && n + 1 < splitNumber)
					{ n++; splittedBuffers.Enqueue(tempBuffers); tempBuffers = new BufferedDataCollection(); }
					// バッファを追加する。
					tempBuffers.Add(data);
				}
				// 最後にバッファされたデータコレクションを格納したキューを挿入する。
				splittedBuffers.Enqueue(tempBuffers);
				// 分割した数に満たないならば差分をnullのキューで満たす。
				while (splittedBuffers.Count < splitNumber)
				{ splittedBuffers.Enqueue(null); }
			}
			// On success the queue holds exactly splitNumber entries: slices up to the last event
			// are collections, empty ones included, and any remaining slices are null.
			return polls;
		}

		/// <summary>
		/// Device.PlollsとデバイスのCurrentJoystickStateの取得を同時に行います。
		/// </summary>
		/// <param name="joystick">ポーリング及び現行のデータの取得を行うジョイスティックデバイスを指定します。</param>
		/// <param name="state">参照渡しでジョイスティックデバイスの状態を受け取ります。</param>
		/// <returns>現在のバッファを取得することができたならば、trueを返します。デバイスが獲得されていない等によりポーリングと取得に失敗したならば、falseを返します。</returns>
		public static bool PollsJoystick(Device joystick, out JoystickState state)
		{
			// Same pattern as the buffered read: one Acquire and retry, and on a second failure
			// state becomes a default JoystickState and false is returned.
			try
			{
				// ジョイスティックデバイスのポーリングを試みる
				joystick.Poll();
				// ジョイスティックデバイスの現行のデータの取得を試みて
				state = joystick.CurrentJoystickState;
			}
			catch
			{
				try
				{
					// ポーリングの対象となったデバイスが獲得されていなかったり、その他の例外が発生したとき獲得を試みて、獲得してから再びポーリングを実行して
					joystick.Acquire();
					joystick.Poll();
					state = joystick.CurrentJoystickState;
				}
				catch
				{
					// さらに例外が発生したならばポーリングと取得に失敗
					state = new JoystickState();
					return false;
				}
			}
			// ポーリングと取得に成功
			return true;
		}

		/// <summary>
		/// Device.PlollsとデバイスのGetCurrentKeyboardStateの取得を同時に行います。
		/// </summary>
		/// <param name="keyboard">ポーリング及び現行のデータの取得を行うキーボードデバイスを指定します。</param>
		/// <param name="state">参照渡しでキーボードデバイスの状態を受け取ります。</param>
		/// <returns>現在のバッファを取得することができたならば、trueを返します。デバイスが獲得されていない等によりポーリングと取得に失敗したならば、falseを返します。</returns>
		public static bool PollsKeyboard(Device keyboard, out KeyboardState state)
		{
			// On a second failure the keyboard state is null rather than an empty object, so
			// callers must check the result before indexing the state.
			try
			{
				// キーボードデバイスのポーリングを試みる
				keyboard.Poll();
				// キーボードデバイスの現行のデータの取得を試みて
				state = keyboard.GetCurrentKeyboardState();
			}
			catch
			{
				try
				{
					// ポーリングの対象となったデバイスが獲得されていなかったり、その他の例外が発生したとき獲得を試みて、獲得してから再びポーリングを実行して
					keyboard.Acquire();
					keyboard.Poll();
					state = keyboard.GetCurrentKeyboardState();
				}
				catch
				{
					// さらに例外が発生したならばポーリングと取得に失敗
					state = null;
					return false;
				}
			}
			// ポーリングと取得に成功
			return true;
		}

		/// <summary>
		/// Device.PlollsとデバイスのCurrentMouseStateの取得を同時に行います。
		/// </summary>
		/// <param name="mouse">ポーリング及び現行のデータの取得を行うマウスデバイスを指定します。</param>
		/// <param name="state">参照渡しでマウスデバイスの状態を受け取ります。</param>
		/// <returns>現在のバッファを取得することができたならば、trueを返します。デバイスが獲得されていない等によりポーリングと取得に失敗したならば、falseを返します。</returns>
		public static bool PollsMouse(Device mouse, out MouseState state)
		{
			// Failure leaves a default MouseState, as in the joystick case.
			try
			{
				// マウスデバイスのポーリングを試みる
				mouse.Poll();
				// マウスデバイスの現行のデータの取得を試みて
				state = mouse.CurrentMouseState;
			}
			catch
			{
				try
				{
					// ポーリングの対象となったデバイスが獲得されていなかったり、その他の例外が発生したとき獲得を試みて、獲得してから再びポーリングを実行して
					mouse.Acquire();
					mouse.Poll();
					state = mouse.CurrentMouseState;
				}
				catch
				{
					// さらに例外が発生したならばポーリングと取得に失敗
					state = new MouseState();
					return false;
				}
			}
			// ポーリングと取得に成功
			return true;
		}

		/// <summary>
		/// プレスキーの種類を表す列挙型です。
		/// </summary>
		[Flags]
		public enum PressFlags : int
		{
			/// <summary>
			/// 押すことができない。
			/// </summary>
			None = 0,
			/// <summary>
			/// 押すことができる。
			/// </summary>
			Press = 1,
			/// <summary>
			/// 前のフレームから変化した。
			/// </summary>
			Change = 2,
			/// <summary>
			/// 押しているかつ前回から変化している。
			/// </summary>
			Down = Press | Change,
			/// <summary>
			/// 前回から変化している。
			/// </summary>
			Up = Change,
		}
	}
}
