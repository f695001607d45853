/*
 * Keeps the player's position, orientation and speed and advances them once per frame from
 * keyboard input. Arrow keys pitch and yaw the orientation, holding Z accelerates and anything
 * else brakes, and X toggles turning the orientation toward the origin. Movement follows the local
 * Z axis at the clamped speed. The constructor loads an animated model and starts its animation,
 * Update advances it, and Draw places the model at the current position and rotation.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

using Melretro.MdxLayer;
using Melretro.MdxLayer.GameEngine;
using Melretro.MdxLayer.Extend;

namespace Melretro.TpsSample
{
	/// <summary>
	/// プレーヤー
	/// </summary>
	class Player
	{
		#region 定数ゾーン

		/// <summary>
		/// These are rotation steps per frame while an arrow key is held; pitch turns twice as fast
		/// as yaw.
		/// </summary>
		private const float PITCH = 0.04f;		// 上下角度変位量
		private const float YAW = 0.02f;		// 左右角度変位量

		/// <summary>
		/// Speed rises 0.01 per frame while Z is held and falls 0.05 otherwise, within 0 to 5. From
		/// rest it takes 500 frames to reach top speed, and from top speed 100 frames to stop.
		/// </summary>
		private const float ACCELE = 0.01f;	// 加速量
		private const float BRAKE = 0.05f;		// 加速量負

		private const float MAX_SPEED = 5f;	// 最高速度

		private const float LOCKON_ROTATE_SPEED = 0.02f;	// 目標をロック状態である時の回転速度

		private const int ANIME_1LOOP_FRAME = 60;	// アニメーションの1ループのフレーム数

		// 蝶のアニメーションID
		private const int ANIME_LEFT = 0;
		private const int ANIME_RIGHT = 1;
		private const int ANIME_OPEN = 2;	// 開く
		private const int ANIME_CLOSE = 3;	// 閉じる
		private const int ANIME_BATABATA = 4;
		private const int ANIME_NORMAL = 5;	// 移動

		#endregion

		#region フィールドゾーン

		// modelは蝶々のモデル
		private ArfWrapper model;

		// 補間アニメーション
		private AnimationCrossFader fader;

		// 次に設定する加速度
		private float accele;

		// 現在の速さ
		private float speed;

		#endregion

		#region プロパティ

		/// <summary>
		/// 座標
		/// </summary>
		public Vector3 Position { get; private set; }

		/// <summary>
		/// 回転
		/// </summary>
		public Matrix Rotation { get; private set; }

		/// <summary>
		/// 常にカメラが目標に向くかどうか
		/// </summary>
		public bool IsLockon { get; private set; }

		#endregion

		public Player(MdxEngine engine)
		{
			// モデルをアニメーション付きで読み込む
			model = new ArfWrapper(MdxGraphEx.LoadArf(engine.Graph, "butterfly.x", null));

			// 初期姿勢
			Position = new Vector3(0, 0, 0);	// 原点
			Rotation = Matrix.Identity;

			// 補間アニメーション管理
			fader = new AnimationCrossFader();
			// The cross-fader starts on the ANIME_NORMAL animation with a 60-frame loop.
			fader.ChangeAnimation(model.AnimationController, ANIME_NORMAL, ANIME_1LOOP_FRAME, 0);
		}

		/// <summary>
		/// 自分の状態を更新。
		/// </summary>
		public void Update(MdxEngine engine)
		{
			#region 向きの変更

			// 上に向く
			if (engine.KeyState.Presses(Key.UpArrow))
			{ Rotation = Rotation.RotateLocalPitch(PITCH); }
			// 下に向く
			else if (engine.KeyState.Presses(Key.DownArrow))
			{ Rotation = Rotation.RotateLocalPitch(-PITCH); }

			// 右に振れる
			if (engine.KeyState.Presses(Key.RightArrow))	// ←は何故かこれ
			{ Rotation = Rotation.RotateLocalYaw(YAW); }
			// 左に振れる
			else if (engine.KeyState.Presses(Key.LeftArrow))	// →は何故かこれ
			{ Rotation = Rotation.RotateLocalYaw(-YAW); }

			#endregion

			#region 加速処理

			// 加速度を決定
			if (engine.KeyState.Presses(Key.Z))
			{ accele = ACCELE; }
			else
			{ accele = -BRAKE; }

            // ロックオン切り替え
            if (engine.KeyState[Key.X] == MdxInput.PressFlags.Down)
            { IsLockon = !IsLockon; }
            // 常に原点を正面とするかどうか
            if (IsLockon)
            {
                // Vector3.Empty - Position points from the player to the origin. The turn toward
                // it is applied after the arrow-key rotation in the same frame, at
                // LOCKON_ROTATE_SPEED.
                Rotation = Rotation.RotateToTarget(
                    Vector3.Empty - Position, LOCKON_ROTATE_SPEED); }

			#endregion

			//
			// ここより下は全ての物体の移動に必ず必要な処理
			//

			#region アニメーション

			// アニメーション制御を進める
			model.AnimationController.AdvanceTime(1d);

			#endregion

			#region 移動処理

			// 自分は速さのみで進む
			speed += accele;
			// Speed is clamped to the range 0 to MAX_SPEED. Because it never goes below 0,
			// velocity never points against the local Z axis.
			speed = speed <= 0 ? 0 : (speed <= MAX_SPEED ? speed : MAX_SPEED);
			Vector3 velocity = Rotation.GetLocalZ(true) * speed;

			// 移動を決定
			Position += velocity;

			#endregion
		}

		/// <summary>
		/// モデルを描画
		/// </summary>
		public void Draw(MdxEngine engine)
		{
			Matrix matIden = Matrix.Identity;
			// The 180-degree yaw is used only for drawing; Rotation itself is unchanged.
			Matrix matRot = Rotation.RotateLocalYaw((float)Math.PI);	// モデルの特性上
			Matrix matPos = Matrix.Translation(Position);
			// Under Direct3D's row-vector order, this product rotates first and then translates;
			// the identity factor has no effect.
			Matrix matAll = matIden * matRot * matPos;

			// The combined matrix is pushed to the frame hierarchy before DrawArf renders it.
			model.FrameHierarchy.UpdateCombinedMatrix(matAll);
			model.FrameHierarchy.DrawArf();
		}
	}
}
