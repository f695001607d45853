/*
 * Merges keyboard and joystick input into one 64-bit word, BitState, and derives digital
 * directions and auto-repeat from it each frame. SetAssign validates and copies the key and button
 * mappings. Update(KeyState, JoyState) recentres the axes, clears the act slots, adds keyboard
 * direction offsets and joystick deflection to the axes, writes press flags, and then advances the
 * auto-repeat counters. Every property reads or writes a field of BitState through getBitState and
 * setBitState, so passing a saved BitState to Update(UInt64) restores the same readings under the
 * same assignment. Direction flags compare the axes with Center plus or minus RoomValue.
 */
using System;
using System.Windows.Forms;
using Melretro.MdxLayer;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using Microsoft.DirectX.DirectInput;

namespace Melretro.MdxLayer.GameEngine
{
	/// <summary>
	/// キーボードとジョイスティックの情報を一か所にまとめて制御するクラスです。
	/// </summary>
	public sealed class InputAssign
	{
		/// <summary>
		/// ジョイスティックの軸の割り当てを解決のレベルを表す整数です。
		/// </summary>
		public const int RoomLevelResolution = 4;
		/// <summary>
		/// ジョイスティックの軸の割り当てを解決のレベルの間隔を表す整数です。
		/// </summary>
		public const int RoomStepValue = 18;
		/// <summary>
		/// ジョイスティックの軸の割り当てを解決のレベルの下限を表す整数です。
		/// </summary>
		public const int OffsetRoom = 10;
		/// <summary>
		/// ジョイスティックの軸の割り当ての中心値を定数です。
		/// </summary>
		public const int Center = MdxInput.JoystickAnalogCenter;
		/// <summary>
		/// ジョイスティックの軸の割り当ての最大値を定信数す。
		/// </summary>
		public const int AnalogMax = MdxInput.JoystickAnalogMaxValue;
		/// <summary>
		/// 方向のオートリピートの前半のディレイフレーム数を表す整数です。
		/// </summary>
		public const int RepeatDelay = 24;
		/// <summary>
		/// 方向のオートリピートの後半のリピートフレーム数を表す整数です。
		/// </summary>
		public const int RepeatInterval = 4;
		/// <summary>
		/// 認識できる動作キーの最大数を表す整数です。
		/// </summary>
		public const int MaxButtonValue = 12;
		/// <summary>
		/// Masks are applied after shifting, so each one gives the width of a BitState field: one
		/// POV flag, one act slot or the room level, one axis, or all four axes at once.
		/// </summary>
		private const UInt64 bit1 = 0x1; // 1bit分のビットマスク
		private const UInt64 bit2 = 0x3; // 2bit分のビットマスク
		private const UInt64 bit8 = 0xFF; // 8bit分のビットマスク
		private const UInt64 bit32 = 0xFFFFFFFF; // 4byte分のビットマスク
		/// <summary>
		/// Each 0x7F byte is 127, the value of Center, so writing this at shiftR recentres R, Z, Y
		/// and X in one step.
		/// </summary>
		private const UInt64 xyzrCentering = 0x7F7F7F7F; // 7FはAnalogMaxの半分値
		// ビットシフト定数項目
		private const int shiftX = 56;
		/// <summary>
		/// BitState layout from the top: X in bits 56-63, Y in 48-55, Z in 40-47, R in 32-39, bits
		/// 30-31 unused, room level in 28-29, and POV up, right, down and left in 24-27.
		/// MaxButtonValue act slots of two bits each fill bits 0-23.
		/// </summary>
		private const int shiftY = 48;
		private const int shiftZ = 40;
		private const int shiftR = 32;
		private const int shiftUnused = 30;
		private const int shiftRoom = 28;
		private const int shiftPov = 24;
		/// <summary>
		/// Indexes 0 to 3 are up, right, down and left; each counts consecutive updates with that
		/// direction held and returns to 0 on release.
		/// </summary>
		private readonly int[] arCounters; // ARカウンタ値
		private Key[] keyDirs; // キーボードの方向キーのキー
		private Key[] keyActs; // キーボードの動作キー
		private int[] joyActs; // ジョイスティックの動作キーの対応
		private string keyDirsString; // 方向キーのテキスト
		private string keyActsString; // キーのテキスト
		private string joyActsString; // ジョイスティックのテキスト
		/// <summary>
		/// 動作キーの状態を取得します。
		/// actIndexに指定された値の2ビット分のビット状態をPressFlagsとして返します。
		/// </summary>
		/// <param name="actIndex">PressFlags配列のインデックスを指定します。</param>
		/// <returns>PressFlagsを返します。</returns>
		public MdxInput.PressFlags this[int actIndex]
		{
			get
			{
				// ボタン状態を返す
				int shift = actIndex * 2;
				// Slot actIndex occupies bits actIndex*2 and actIndex*2+1, so slot 3 is bits 6-7;
				// indexes 0 to 11 stay inside the act area, while higher ones reach the POV and
				// room fields.
				return (MdxInput.PressFlags)getBitState(bit2, shift);
			}
			private set
			{
				int shift = actIndex * 2;
				setBitState(bit2, (UInt64)value, shift);
			}
		}

		/// <summary>
		/// X軸の中心値は127です。小さくすると左、大きくすると右へ動かしたことになるように意図していますがジョイスティックの状況次第です。なお、新しい方向のキーをキーボードで押しているならばキーが割り当てられている方を優先して、キーボードで抑えていなければジョイスティックを優先します。0~255を指定できます。
		/// </summary>
		public int X
		{
			get
			{
				return getBitState(bit8, shiftX);
			}
			private set
			{
				// Clamping keeps the 8-bit field from spilling into its neighbours: after X +=
				// -200 from 127, the value -73 is stored as 0, and 300 becomes 255.
				int posiInt = (value < 0) ? 0 : ((value <= AnalogMax) ? value : AnalogMax);
				setBitState(bit8, (UInt64)posiInt, shiftX);
			}
		}
		/// <summary>
		/// Y軸の中心値は127です。小さくすると下、大きくすると上へ動かしたことになるように意図していますがジョイスティックの状況次第です。なお、新しい方向のキーをキーボードで押しているならばキーが割り当てられている方を優先して、キーボードで抑えていなければジョイスティックを優先します。0~255を指定できます。
		/// </summary>
		public int Y
		{
			get
			{
				return getBitState(bit8, shiftY);
			}
			private set
			{
				int posiInt = (value < 0) ? 0 : ((value <= AnalogMax) ? value : AnalogMax);
				setBitState(bit8, (UInt64)posiInt, shiftY);
			}
		}
		/// <summary>
		/// Z軸の中心値は127です。小さくすると上、大きくすると下へ動かしたことになるように意図していますがジョイスティックの状況次第です。なお、新しい方向のキーをキーボードで押しているならばキーが割り当てられている方を優先して、キーボードで抑えていなければジョイスティックを優先します。0~255を指定できます。
		/// </summary>
		public int Z
		{
			get
			{
				return getBitState(bit8, shiftZ);
			}
			private set
			{
				int posiInt = (value < 0) ? 0 : ((AnalogMax < value) ? AnalogMax : value);
				setBitState(bit8, (UInt64)posiInt, shiftZ);
			}
		}
		/// <summary>
		/// R軸の中心値は127です。小さくすると上、大きくすると下へ動かしたことになるように意図していますがジョイスティックの状況次第です。なお、新しい方向のキーをキーボードで押しているならばキーが割り当てられている方を優先して、キーボードで抑えていなければジョイスティックを優先します。0~255を指定できます。
		/// </summary>
		public int R
		{
			get
			{
				return getBitState(bit8, shiftR);
			}
			private set
			{
				int posiInt = (value < 0) ? 0 : ((AnalogMax < value) ? AnalogMax : value);
				setBitState(bit8, (UInt64)posiInt, shiftR);
			}
		}
		/// <summary>
		/// POV(ポイントオブビュー(Point of View))の上ボタン状態を真偽値として返します。
		/// </summary>
		public bool PovUpFlag
		{
			get
			{
				// Each POV direction is one bit at shiftPov plus 0 to 3, in up, right, down, left
				// order.
				return getBitState(bit1, shiftPov + 0) != 0;
			}
			private set
			{
				setBitState(bit1, value ? 1UL : 0UL, shiftPov + 0);
			}
		}
		/// <summary>
		/// POV(ポイントオブビュー(Point of View))のの右ボタン状態を真偽値として返します。
		/// </summary>
		public bool PovRightFlag
		{
			get
			{
				return getBitState(bit1, shiftPov + 1) != 0;
			}
			private set
			{
				setBitState(bit1, value ? 1UL : 0UL, shiftPov + 1);
			}
		}
		/// <summary>
		/// POV(ポイントオブビュー(Point of View))の下ボタン状態を真偽値として返します。
		/// </summary>
		public bool PovDownFlag
		{
			get
			{
				return getBitState(bit1, shiftPov + 2) != 0;
			}
			private set
			{
				setBitState(bit1, value ? 1UL : 0UL, shiftPov + 2);
			}
		}
		/// <summary>
		/// POV(ポイントオブビュー(Point of View))の左ボタン状態を真偽値として返します。
		/// </summary>
		public bool PovLeftFlag
		{
			get
			{
				return getBitState(bit1, shiftPov + 3) != 0;
			}
			private set
			{
				setBitState(bit1, value ? 1UL : 0UL, shiftPov + 3);
			}
		}
		/// <summary>
		/// このクラスの8バイトデータのビット状態を制御する変数に設定をすると、ビット割り当てに則ったそれぞれの状態を取得できます。これを外部に保存することによって割り当てを復帰できます。
		/// </summary>
		public ulong BitState
		{
			// All axis, button, POV and room readings above are views of this one word.
			get;
			private set;
		}
		/// <summary>
		/// ジョイスティックの軸の割り当ての解決のレベルを0~3で指定できます。
		/// </summary>
		public int JoystickRoomLevel
		{
			get
			{
				return getBitState(bit2, shiftRoom);
			}
			set
			{
				// Values outside 0..3 are clamped, so 7 becomes 3 and -1 becomes 0.
				int posiInt = (value < 0) ? 0 : ((value <= 3) ? value : 3);
				setBitState(bit2, (UInt64)posiInt, shiftRoom);
			}
		}
		/// <summary>
		/// ジョイスティックの軸の割り当ての解決のレベルを数値で表して取得します。
		/// </summary>
		public int RoomValue
		{
			get
			{
				// Level 0 gives 10, 1 gives 28, 2 gives 46 and 3 gives 64; this is the margin on
				// each side of Center before a direction counts as held.
				return JoystickRoomLevel * RoomStepValue + OffsetRoom;
			}
		}
		/// <summary>
		/// キーボードの方向キーの割り当ての複製を返します。
		/// </summary>
		/// <returns>上右下左の順序の割り当てが返ります。</returns>
		public Key[] GetKeyboardeDirectionSettings()
		{
			// A copy is returned, so changing the result does not alter the mapping used by
			// Update.
			return (Key[])keyDirs.Clone();
		}
		/// <summary>
		/// キーボードの動作キーの割り当ての複製を返します。
		/// </summary>
		/// <returns>動作キーの割り当てが返ります。</returns>
		public Key[] GetKeyboardActSettings()
		{
			return (Key[])keyActs.Clone();
		}
		/// <summary>
		/// ジョイスティックの動作ボタンの割り当ての複製を返します。
		/// </summary>
		/// <returns>動作ボタンの割り当てが返ります。</returns>
		public int[] GetJoystickActSettings()
		{
			return (int[])joyActs.Clone();
		}
		/// <summary>
		/// 上キーの状態を取得します。ジョイスティックが十字キーを上に押した状態と同等になります。
		/// </summary>
		public bool UpFlag
		{
			get
			{
				// At room level 0, Up needs Y below 117; a held keyboard up key drives Y to 0.
				return Y < Center - RoomValue;
			}
		}
		/// <summary>
		/// 右キーの状態を取得します。ジョイスティックが十字キーを右に押した状態と同等になります。
		/// </summary>
		public bool RightFlag
		{
			get
			{
				// At room level 0, Right needs X above 137; a held keyboard right key gives 254.
				return Center + RoomValue < X;
			}
		}
		/// <summary>
		/// 下キーの状態を取得します。ジョイスティックが十字キーを下に押した状態と同等になります。
		/// </summary>
		public bool DownFlag
		{
			get
			{
				return Center + RoomValue < Y;
			}
		}
		/// <summary>
		/// 左キーの状態を取得します。ジョイスティックが十字キーを左に押した状態と同等になります。
		/// </summary>
		public bool LeftFlag
		{
			get
			{
				return X < Center - RoomValue;
			}
		}
		/// <summary>
		/// 上右下左どれかのキーの状態を取得します。ジョイスティックが十字キーをどれかに押した状態と同等になります。
		/// </summary>
		public bool AnyDirectionFlag
		{
			get
			{
				return UpFlag || RightFlag || DownFlag || LeftFlag;
			}
		}
		/// <summary>
		/// 上キーの状態をオートリピートの情報を織り込んで取得します。
		/// </summary>
		public bool UpFlagAR
		{
			get
			{
				return getsAR(0);
			}
		}
		/// <summary>
		/// 右キーの状態をオートリピートの情報を織り込んで取得します。
		/// </summary>
		public bool RightFlagAR
		{
			get
			{
				return getsAR(1);
			}
		}
		/// <summary>
		/// 下キーの状態をオートリピートの情報を織り込んで取得します。
		/// </summary>
		public bool DownFlagAR
		{
			get
			{
				return getsAR(2);
			}
		}
		/// <summary>
		/// 左キーの状態をオートリピートの情報を織り込んで取得します。
		/// </summary>
		public bool LeftFlagAR
		{
			get
			{
				return getsAR(3);
			}
		}
		/// <summary>
		/// Pressを抑えている状態を取得します。キーボードのキーとジョイスティックの動作キーの割り当てが重複していた場合は、重複したボタンを押しっぱなしにする不特定動作を起こす可能性があります。気を付けて使って下さい。
		/// </summary>
		/// <param name="actIndex">0～Mdx.MaxButtonValueの番号を指定します。</param>
		/// <returns>状態が返ります。</returns>
		public bool PressesAct(int actIndex)
		{
			// Any flag value containing the Press bit counts, so Down (Press | Change) is pressed
			// as well.
			return (this[actIndex] & MdxInput.PressFlags.Press) != 0;
		}

		/// <summary>
		/// 既定の割り当てを設定して初期化します。
		/// </summary>
		public InputAssign()
			: this(new Key[] { Key.UpArrow, Key.RightArrow, Key.DownArrow, Key.LeftArrow },
				new Key[] { Key.Z, Key.X, Key.C, Key.V, Key.A, Key.S },
				new int[] { 0, 1, 2, 3, 4, 5 }, 0) { }
		/// <summary>
		/// 指定された割り当てで初期化します。
		/// </summary>
		/// <param name="keyboardDirections">キーボードの上右下左の順序で割り当てを指定します。</param>
		/// <param name="keyboardActs">キーボードのスロット数から割り当てを指定します。</param>
		/// <param name="joystickActs">ジョイスティックの動作ボタンの割り当てを指定します。0~31を指定できます。</param>
		/// <param name="joystickRoomLevel">ジョイスティックの軸の割り当ての解決のレベルを0~3で指定できます。</param>
		public InputAssign(Key[] keyboardDirections, Key[] keyboardActs, int[] joystickActs, byte joystickRoomLevel)
		{
			// The counters are created before SetAssign because SetAssign can return early. A
			// rejected initial assignment leaves keyDirs, keyActs and joyActs null, and Update
			// then skips both input blocks.
			arCounters = new int[4];
			SetAssign(keyboardDirections, keyboardActs, joystickActs, joystickRoomLevel); // 割り当ての更新を行います
		}
		/// <summary>
		/// 渡されたパラメータに従ってキーの割り当ての設定を行います。
		/// </summary>
		/// <param name="keyboardDirections">キーボードの上右下左の順序で割り当てを指定します。</param>
		/// <param name="keyboardActs">キーボードのスロット数から割り当てを指定します。</param>
		/// <param name="joystickActs">ジョイスティックの動作ボタンの割り当てを指定します。0~31を指定できます。</param>
		/// <param name="joystickRoomLevel">ジョイスティックの軸の割り当ての解決のレベルを0~3で指定できます。</param>
		public void SetAssign(Key[] keyboardDirections, Key[] keyboardActs, int[] joystickActs, byte joystickRoomLevel)
		{
			// キーボードに割り当てるボタン数が最大ボタン数を超えているならば
			if (MaxButtonValue < keyboardActs.Length)
			{ MessageBox.Show("keyboardActs.Lengthが最大ボタン識別数を超えています。" + MaxButtonValue.ToString()
						   + "までにして下さい。", typeof(InputAssign).FullName); return; }
			// ジョイスティックに割り当てるボタン数が最大ボタン数を超えているならば
			if (MaxButtonValue < joystickActs.Length)
			{ MessageBox.Show("joystickActs.Lengthが最大ボタン識別数を超えています。" + MaxButtonValue.ToString()
						   + "までにして下さい。", typeof(InputAssign).FullName); return; }
			// キーボードの方向キーに対するコンフィグは4方向に対するものしか設定できない
			if (keyboardDirections.Length != 4)
			{ MessageBox.Show("キーボードの方向キーに対するコンフィグは4方向にして下さい。", typeof(InputAssign).FullName); return; }
			// ジョイスティックに割り当てるボタンの値が JoyStateの仕様を超えているならば
			for (int i = 0; i < joystickActs.Length; i++)
			{
				// As with the length checks above, a rejected value shows a message box and
				// returns before any field changes, so the previous assignment stays in effect.
				if (31 < joystickActs[i])
				{ MessageBox.Show("この機能はMelretro.MdxLayer.GameEngine.JoyStateに依存しているため、ジョイスティックのボタン割り当てで有効な値は" + 31.ToString() + "までです。", typeof(InputAssign).FullName); return; }
			}
			// Clones detach the stored mapping from the caller's arrays, so later edits to those
			// arrays have no effect here.
			keyDirs = (Key[])keyboardDirections.Clone();
			keyActs = (Key[])keyboardActs.Clone();
			joyActs = (int[])joystickActs.Clone();
			// The byte goes through the clamping setter, so 200 is stored as level 3.
			JoystickRoomLevel = joystickRoomLevel;
			// 割り当て情報を処理のタイミングでDrawするためのテキスト
			keyDirsString = "↑=" + keyDirs[0].ToString()
						  + ", →=" + keyDirs[1].ToString()
						  + ", ↓=" + keyDirs[2].ToString()
						  + ", ←=" + keyDirs[3].ToString();
			// An empty keyActs or joyActs array means no assignment and leaves its text empty.
			keyActsString = "";
			// All but the last entry get a trailing separator, so Z, X and C become "Z, X, C".
			for (int i = 0; i < keyActs.Length - 1; i++)
			{ keyActsString += keyActs[i].ToString() + ", "; }
			if (0 < keyActs.Length) keyActsString += keyActs[keyActs.Length - 1].ToString();
			joyActsString = "";
			for (int i = 0; i < joyActs.Length - 1; i++)
			{ joyActsString += joyActs[i].ToString() + ", "; }
			if (0 < joyActs.Length) joyActsString += joyActs[joyActs.Length - 1].ToString();
		}
		/// <summary>
		/// 現在の割り当て情報を指定した座標に文字列で描画します。
		/// </summary>
		/// <param name="font">割り当て情報を描画するフォント表示オブジェクトを指定します。</param>
		/// <param name="position">割り当て情報を描画する座標を指定します。</param>
		/// <param name="color">文字色を指定します。</param>
		public void DrawInputAssignInfo(Microsoft.DirectX.Direct3D.Font font, Point position, Color color)
		{
			// テキストの垂直方向の間隔
			int v = MaxButtonValue;
			// デバッグフォントでInput情報を表示
			font.DrawText(null, "InputAssign Info", position, color);
			// Rows are spaced by v, here 12, so row n is drawn at position.Y + 12n.
			font.DrawText(null, "Key Dirs Assign : " + keyDirsString, new Point(position.X, position.Y + v), color);
			font.DrawText(null, "Key Acts Assign : " + keyActsString, new Point(position.X, position.Y + v * 2), color);
			font.DrawText(null, "Joy Acts Assign : " + joyActsString, new Point(position.X, position.Y + v * 3), color);
			// X16 prints the word as 16 hex digits, two per byte, so the first two digits are X
			// and the last six are the act slots.
			font.DrawText(null, "BitState : " + BitState.ToString("X16"), new Point(position.X, position.Y + v * 4), color);
			font.DrawText(null, "X        : " + X, new Point(position.X, position.Y + v * 5), color);
			font.DrawText(null, "Y        : " + Y, new Point(position.X, position.Y + v * 6), color);
			font.DrawText(null, "Z        : " + Z, new Point(position.X, position.Y + v * 7), color);
			font.DrawText(null, "R        : " + R, new Point(position.X, position.Y + v * 8), color);
			font.DrawText(null, "Up AR    : " + (UpFlagAR ? "ture" : ""), new Point(position.X, position.Y + v * 9), color);
			font.DrawText(null, "Right AR : " + (RightFlagAR ? "ture" : ""), new Point(position.X, position.Y + v * 10), color);
			font.DrawText(null, "Down AR  : " + (DownFlagAR ? "ture" : ""), new Point(position.X, position.Y + v * 11), color);
			font.DrawText(null, "Left AR  : " + (LeftFlagAR ? "ture" : ""), new Point(position.X, position.Y + v * 12), color);
		}
		/// <summary>
		/// 指定したキーボード情報・ジョイスティック情報にて情報を更新し、押か否かの値を優先順位を加味して評価し、反映を行います。
		/// </summary>
		/// <param name="keyState">使用したいキーボード情報を指定します。nullにされた場合はキーボードの入力を無視してジョイスティックでの入力のみを行います。また、ジョイスティックの動作ボタンを割り当てないならばキーボードのnull値を指定しても同等の動作となります。</param>
		/// <param name="joyState">使用したいジョイスティック情報を指定します。ジョイスティックの動作ボタンの割り当てを行っているのに、かつnull値を指定されたならば新規にJoyStateを生成して入力値を取得した体にしてジョイスティックでの処理を行います。つまり、軸の入力が常に真中で入力値がないことにしてロジックを進めます。ジョイスティックの動作ボタンを割り当てていないならばジョイスティックの入力値を無視します。</param>
		public void Update(KeyState keyState, JoyState joyState)
		{
			// XYZ軸のスタート値を設定(仮定1,127は方向のみに作用する,仮定2,128はスロット割り付けも扱う逆説,だがキーボードによる割り当てを通ると必ず127が端数としてまわされる)
			setBitState(bit32, xyzrCentering, shiftR);
			// The act buttons start cleared each frame, so a joystick button that is released does not
			// stay pressed when no keyboard act overwrites it.
			setBitState((1UL << (MaxButtonValue * 2)) - 1, 0, 0);
			// キーコンフィグ情報があるならば
			if (keyDirs != null && keyActs != null && keyState != null)
			{
				// 方向キーの分、処理を施す(分岐としては使わない、この実装を持つ関数が使う為の軸を操作する)
				Y += (keyState[keyDirs[0]] & MdxInput.PressFlags.Press) != 0 ? -(Center - 0) : 0;
				// After recentring, each axis starts at 127. Up subtracts 127 to give Y 0, down
				// adds 127 to give 254, right gives X 254, and left gives 0. Pressing both keys of
				// a pair cancels, so up then down leaves Y at 0 + 127 = 127.
				X += (keyState[keyDirs[1]] & MdxInput.PressFlags.Press) != 0 ? +(Center + 0) : 0;
				Y += (keyState[keyDirs[2]] & MdxInput.PressFlags.Press) != 0 ? +(Center + 0) : 0;
				X += (keyState[keyDirs[3]] & MdxInput.PressFlags.Press) != 0 ? -(Center - 0) : 0;
				// キーボードのキーの入力状態を取得
				for (int k = 0; k < keyActs.Length; k++)
				{ this[k] = keyState[keyActs[k]]; }
			}
			// ジョイスティックの動作キー割り当て情報があるならば
			if (joyActs != null)
			{
				// ジョイスティックに作用するならば入力情報が無くても動作するようにしてジョイスティックが割り当てられていない時でもrefを使わずにPressesAct(button)で処理を記述できるようにする
				if (joyState == null)
				{ joyState = new JoyState(); }
				// ゲームパッドがない環境を考慮してoutを使わなくても処理できるようにして、ゲームパッドの値を方向キーの値に加味して、多少の支障はありますが多くのシーケンスでゲームパッドが両手ジョイスティックになるように対応している。
				X += (256 * (joyState.X - Center) / 256);
				Y += (256 * (joyState.Y - Center) / 256);
				// Z and R get only the joystick offset, because no keyboard key is mapped to them.
				Z += (256 * (joyState.Z - Center) / 256);
				R += (256 * (joyState.R - Center) / 256);
				// POVは一括で値が来る訳ではないようです(値を疑ったけどダメだったから来ない)
				PovUpFlag = (joyState.PovUp & MdxInput.PressFlags.Press) != 0;
				// POV bits are written only here; the reset at the top of Update leaves bits 24-27
				// untouched.
				PovRightFlag = (joyState.PovRight & MdxInput.PressFlags.Press) != 0;
				PovDownFlag = (joyState.PovDown & MdxInput.PressFlags.Press) != 0;
				PovLeftFlag = (joyState.PovLeft & MdxInput.PressFlags.Press) != 0;
				// ボタンキーを割り当てるならばあらゆる従来の実装の方向コンフィグの視界に入るボタン値をジョイスティックの入力を考慮して|= 代入演算子で代入します。
				for (int j = 0; j < joyActs.Length; j++)
				{ this[j] = this[j] | joyState[joyActs[j]]; }
			}
			// ARカウンタ値のカウントを更新
			updateArCounters();
		}
		/// <summary>
		/// 渡された値でビット状態を置換します。記録したビット状態をここに記録することによって、記録した時の状態を復帰できます。
		/// ビットを適切な状態で更新するには、Updteを使用して下さい。
		/// 割り当ての復帰を行うために、復帰先の割り当ての設定と同じ設定と解決のレベルにして下さい。
		/// </summary>
		/// <param name="saveData">BitStateから取得したビット状態か、それを保存したものをセットして下さい。</param>
		public void Update(UInt64 saveData)
		{
			// The whole word is replaced, including the room level and POV bits, and the counters
			// then advance once from the restored directions.
			BitState = saveData;
			updateArCounters();
		}
		// ビットシフトを行い、コードを綺麗にする処理
		private void setBitState(UInt64 bit, UInt64 value, int shift)
		{
			// The field is cleared through the shifted mask and value is ORed in unmasked, so
			// callers must pass values that fit; the property setters clamp first. For example, Y
			// = 200 clears bits 48-55 and ORs in 200 << 48.
			BitState = (BitState & ~(bit << shift)) | (value << shift);
		}
		// ビットシフトを行い、コードを綺麗にする処理
		private int getBitState(UInt64 bit, int shift)
		{
			// Masking before shifting down leaves only that field, returned as a non-negative int.
			return (int)((BitState & (bit << shift)) >> shift);
		}
		// ARカウンタの計算を行う処理
		private void updateArCounters()
		{
			// A direction held for three updates reads 3, and releasing it for one update resets
			// it to 0.
			arCounters[ 0 ] = UpFlag    ? (arCounters[ 0 ] + 1) : 0;
			arCounters[ 1 ] = RightFlag ? (arCounters[ 1 ] + 1) : 0;
			arCounters[ 2 ] = DownFlag  ? (arCounters[ 2 ] + 1) : 0;
			arCounters[ 3 ] = LeftFlag  ? (arCounters[ 3 ] + 1) : 0;
		}
		// 指定された方向でARが成立しているかを取得する処理
		private bool getsAR(int upRightDownLeft)
		{
			// Returns true at counts 1, 25, 29, 33 and so on: the first held update fires, then
			// nothing until RepeatDelay is reached, then every count where count % 4 == 1.
			return 1 == arCounters[ upRightDownLeft ] ||
					 RepeatDelay <= arCounters[ upRightDownLeft ] &&
					 (arCounters[ upRightDownLeft ] % RepeatInterval) == 1;
		}
	}
}
