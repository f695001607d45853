/*
 * Tracks press flags for 256 keyboard slots, indexed by DirectInput key value and updated from one
 * buffered-data collection per Update call. Update first drops Change from every key, then applies
 * the records in order. Data 0x80 sets Press and Down, and anything else sets Change alone, so a
 * release shows for one Update.
 */
using Microsoft.DirectX.DirectInput;

namespace Melretro.MdxLayer.GameEngine
{
	public sealed class KeyState
	{
		#region 定数
		public const int KeyboardLength = 256;
		#endregion

		//プロパティとフィールド
		readonly MdxInput.PressFlags[] keys;
		public MdxInput.PressFlags this[Key key]
		{
			get { return keys[(int)key]; }
			set { keys[(int)key] = value; }
		}
		public MdxInput.PressFlags[] GetKeys() { return (MdxInput.PressFlags[])keys.Clone(); }
		

		//コンストラクタ
		public KeyState()
		{
			keys = new MdxInput.PressFlags[KeyboardLength];

			for (int i = 0; i < keys.Length; i++)
				keys[i] = MdxInput.PressFlags.None;
		}

		//publicメソッド
		/// <summary>
		/// MdxInputクラスのベースバッファ取得メソッドで取得したバッファを渡
		/// すことで、KeyStateを更新できる。
		/// (MdxInputのPollsAsBuffersQueueを、MdxEngine.MoveEventで実行し、
		/// 結果をMdxEngine.MoveEventで解析をしようとして期待通りにいかない
		/// ときは、FrameSkipを増やして試してみましょう。)
		/// (このクラスで、自動ではないことに注意すること。Moveイベントで回せばOK)
		/// </summary>
		public void Update(BufferedDataCollection keyBuffer)
		{
			for (int i = 0; i < keys.Length; i++)
				keys[i] &= ~MdxInput.PressFlags.Change;

			// Each record's Offset is used directly as the index, so it must be below 256.
			if (keyBuffer != null)
				foreach (BufferedData key in keyBuffer)
					keys[key.Offset] = (key.Data == 0x80)
						? MdxInput.PressFlags.Press | MdxInput.PressFlags.Down
						: MdxInput.PressFlags.Change;
		}

		public bool Presses(Key key)
		{
			// True from a key's press record until its release record.
			return (this[key] & MdxInput.PressFlags.Press) == MdxInput.PressFlags.Press;
		}
	}
}
