/*
 * Holds one joystick's state between frames: 32 button flags, four axes and four hat directions.
 * Update applies one DirectInput buffered-data collection. It first clears Change from every
 * button and hat direction, then applies the records in order: axes take the raw value, the hat is
 * split into up to two directions, and buttons are set from their data byte.
 */
using Microsoft.DirectX.DirectInput;

namespace Melretro.MdxLayer.GameEngine
{
	#region JoyState class

	public sealed class JoyState
	{
		#region 定数

		public const int ButtonLength = 32;
		public const int PovLength    = 4;

		#endregion

		#region 変数

		readonly MdxInput.PressFlags[] buttons;

		#endregion

		public MdxInput.PressFlags this[int index]
		{
			get { return buttons[index]; }
			set { buttons[index] = value; }
		}
		/// <summary>
		/// Returns a copy of the flags array, so callers cannot change this state through it.
		/// </summary>
		public MdxInput.PressFlags[] GetButtons() { return (MdxInput.PressFlags[])buttons.Clone(); }

		#region プロパティ

		public int X { get; private set; }
		public int Y { get; private set; }
		public int Z { get; private set; }
		public int R { get; private set; }

		public MdxInput.PressFlags PovUp    { get; private set; }
		public MdxInput.PressFlags PovRight { get; private set; }
		public MdxInput.PressFlags PovDown  { get; private set; }
		public MdxInput.PressFlags PovLeft  { get; private set; }
		#endregion

		#region コンストラクタ
		public JoyState()
		{
			buttons = new MdxInput.PressFlags[ButtonLength];

			for (int i = 0; i < buttons.Length; i++)
				buttons[i] = MdxInput.PressFlags.None;		
			// Axes start at the centre, before any buffered axis data arrives.
			X = Y = Z = R = MdxInput.JoystickAnalogCenter;

			this.clearPov();
		}
		#endregion

		#region publicメソッド
		public void Update(BufferedDataCollection joyBuffer)
		{
			// Because Change is cleared first, a release marked by Change lasts one Update unless
			// a new record replaces it.
			for (int i = 0; i < buttons.Length; i++)
				buttons[i] &= ~MdxInput.PressFlags.Change;
			PovDown  &= ~MdxInput.PressFlags.Change;
			PovLeft  &= ~MdxInput.PressFlags.Change;
			PovRight &= ~MdxInput.PressFlags.Change;
			PovUp    &= ~MdxInput.PressFlags.Change;
			
			if (joyBuffer != null)
				foreach (BufferedData joyData in joyBuffer)
					switch (joyData.Offset)
					{
						case (int)JoystickOffset.X : X = joyData.Data; break;
						case (int)JoystickOffset.Y : Y = joyData.Data; break;
						case (int)JoystickOffset.Z : Z = joyData.Data; break;
						case (int)JoystickOffset.Rz: R = joyData.Data; break;

						case (int)JoystickOffset.PointOfView0:
							// Every POV record clears all four directions, so a later record in
							// the same buffer replaces the earlier one.
							clearPov();

							// -1 means the hat is centred, which leaves all four directions at
							// None.
							if (joyData.Data != -1)
							{
								// 1回45度分足し算して、それを8回繰り返すので、ダウンポソならUpとRightで「0と9000」「1と13500」「2と18000」「3と22500」で「4と27000」「5と31500」「6と36000」「7と40500」
								int totalDirection = joyData.Data / 4500;
								int direction      = totalDirection / 2;

								updatePov(direction);
								if (totalDirection % 2 != 0) updatePov(direction + 1);
							}
							break;
						
						default:
							const int start = (int)JoystickOffset.Button0;
							// Offsets outside the 32 button slots are ignored. Data 0x80 marks a
							// pressed button and gives Press and Down; any other value gives
							// Change alone, marking a release.
							if (start <= joyData.Offset && joyData.Offset < start + ButtonLength)
								buttons[joyData.Offset - start] = (joyData.Data == 0x80)
									? MdxInput.PressFlags.Press | MdxInput.PressFlags.Down
									: MdxInput.PressFlags.Change;
							break;
					}
		}
		#endregion

		private void clearPov()
		{
			PovUp    = MdxInput.PressFlags.None;
			PovRight = MdxInput.PressFlags.None;
			PovDown  = MdxInput.PressFlags.None;
			PovLeft  = MdxInput.PressFlags.None;
		}
		/// <summary>
		/// Sets one direction to Press; any value outside 0 to 4 changes nothing.
		/// </summary>
		private void updatePov(int direction)
		{
			switch(direction)
			{
				case 0: PovUp    = MdxInput.PressFlags.Press; break;
				case 1: PovRight = MdxInput.PressFlags.Press; break;
				case 2: PovDown  = MdxInput.PressFlags.Press; break;
				case 3: PovLeft  = MdxInput.PressFlags.Press; break;
				case 4: PovUp    = MdxInput.PressFlags.Press; break;	//角度次第で考えられるのでね
			}
		}
	}
	#endregion // JoyState class
}
