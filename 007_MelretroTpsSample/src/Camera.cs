/*
 * Computes a third-person view that follows the player each frame. Update turns the arrow keys
 * into a temporary yaw and pitch offset, which eases back to zero when the keys are released. It
 * rotates the player's orientation by that offset and derives a look-at target ahead of the player
 * and a pivot above it. The caller reads the View matrix and ViewPosition after each Update, so
 * Update has to run after the player has moved. SetProjectionToEngine is independent of Update and
 * is called once.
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
	/// カメラ
	/// </summary>
	class Camera
	{
        #region 定数ゾーン

        /// <summary>
        /// The target lies 200 units along the offset direction's Z axis and the pivot 10 units
        /// along its Y axis. CalculateFollowingView is given a distance of 50 from the pivot.
        /// </summary>
        private const float ConstTargetDistance = 200;  // 自分から注視点までの距離
        private const float ConstFulcrumDistance = 10;   // 自分から支点までの距離
        private const float ConstDistance = 50;            // 支点からカメラまでの距離
        /// <summary>
        /// The offset is capped at 22.5 degrees and moves one sixtieth of that, 0.375 degrees, per
        /// frame. Holding a key for 60 frames reaches the cap, and after release it takes up to 60
        /// frames to step back.
        /// </summary>
        private const float ConstCameraDirectionMaxDelta = (float)(22.5 * Math.PI / 180);   // カメラの向きの最大ずれ幅
        private const float ConstCameraDirectionDeltaPerFrame = ConstCameraDirectionMaxDelta / 60; // カメラの向きの1フレームでのずれ幅

        /// <summary>
        /// Projection uses a 45-degree vertical field of view, a 4:3 aspect and a depth range of 1
        /// to 1000; anything farther than 1000 units is clipped.
        /// </summary>
        private const float CAMERA_Y_ANGLE = (float)(Math.PI / 4); // 45度
        private const float CAMERA_ASPECT = 4f / 3f;
        private const float CAMERA_Z_NEAR = 1;
        private const float CAMERA_Z_FAR = 1000;

        #endregion

        /// <summary>
		/// 視点→注視点に向かう位置レンダリングエンジンへ渡す必要があるので戻り値扱い
		/// </summary>
		public Matrix View;

        /// <summary>
        /// カメラの位置
        /// </summary>
        public Vector3 ViewPosition;

		/// <summary>
		/// 注視点
		/// </summary>
		public Vector3 TargetPosition { get; private set; }

		/// <summary>
		/// 支点
		/// </summary>
		public Vector3 FulcrumPosition { get; private set; }

        #region フィールドゾーン

        // キーボードのカメラ操作でずれているかもしれないカメラの向き
        private float cameraPitchDelta;
        private float cameraYawDelta;

        #endregion

        /// <summary>
		/// カメラ状態を更新
		/// </summary>
        public void Update(MdxEngine engine, Player player)
        {
            #region カメラの向き
            // The previous offsets are kept so that a step crossing zero can be detected after the
            // update.
            float oldYawDelta = this.cameraYawDelta;
            float oldPitchDelta = this.cameraPitchDelta;

            // These locals shadow the fields and hold only this frame's key step, while the fields
            // keep the accumulated offset.
            float cameraPitchDelta = 0;
            // Up and Right give a negative step, which is the opposite sign to the player's own
            // rotation for the same keys. With no key held, the offset moves one step back toward
            // zero. If the offset's sign changes from the old value, it is forced to 0. Example:
            // the pitch offset is 0.375 degrees and no key is pressed, so it becomes 0. A key
            // opposite the current offset cancels it the same way.
            float cameraYawDelta = 0;

            // 上に向く
            if (engine.KeyState.Presses(Key.UpArrow))
            { cameraPitchDelta = -ConstCameraDirectionDeltaPerFrame; }
            // 下に向く
            else if (engine.KeyState.Presses(Key.DownArrow))
            { cameraPitchDelta = ConstCameraDirectionDeltaPerFrame; }

            // ずれたのか・ずれを戻したのか
            if (cameraPitchDelta != 0)
            { this.cameraPitchDelta += cameraPitchDelta; }
            else
            { this.cameraPitchDelta -= Math.Sign(this.cameraPitchDelta) * ConstCameraDirectionDeltaPerFrame; }
            // 上下角度のずれ幅を最大量の範囲に入れる
            this.cameraPitchDelta = this.cameraPitchDelta < -ConstCameraDirectionMaxDelta ? -ConstCameraDirectionMaxDelta
                : (this.cameraPitchDelta < ConstCameraDirectionMaxDelta ? this.cameraPitchDelta : ConstCameraDirectionMaxDelta);
            // 前回の入力で、0を飛び越えていたら0に戻す
            if (oldPitchDelta != 0 && Math.Sign(oldPitchDelta) != Math.Sign(this.cameraPitchDelta))
            { this.cameraPitchDelta = 0; }


            // 右に向く
            if (engine.KeyState.Presses(Key.RightArrow))	// ←は何故かこれ
            { cameraYawDelta = -ConstCameraDirectionDeltaPerFrame; }
            // 左に向く
            else if (engine.KeyState.Presses(Key.LeftArrow))	// →は何故かこれ
            { cameraYawDelta = ConstCameraDirectionDeltaPerFrame; }

            // ずれたのか・ずれを戻したのか
            if (cameraYawDelta != 0)
            { this.cameraYawDelta += cameraYawDelta; }
            else
            { this.cameraYawDelta -= Math.Sign(this.cameraYawDelta) * ConstCameraDirectionDeltaPerFrame; }
            // 左右角度のずれ幅を最大量の範囲に入れる
            this.cameraYawDelta = this.cameraYawDelta < -ConstCameraDirectionMaxDelta ? -ConstCameraDirectionMaxDelta
                : (this.cameraYawDelta < ConstCameraDirectionMaxDelta ? this.cameraYawDelta : ConstCameraDirectionMaxDelta);
            // 前回の入力で、0を飛び越えていたら0に戻す
            if (oldYawDelta != 0 && Math.Sign(oldYawDelta) != Math.Sign(this.cameraYawDelta))
            { this.cameraYawDelta = 0; }

            #endregion

            //
            // ここより下は視点・注視点の計算
            //
            Matrix cameraDirection =
                player.Rotation.RotateLocalYaw(this.cameraYawDelta).RotateLocalPitch(this.cameraPitchDelta);

            // The offset is applied to a copy of the player's rotation as a local yaw, then a
            // local pitch. The resulting Z axis is the look direction and the Y axis is the up
            // direction.
            Vector3 axisZ = cameraDirection.GetLocalZ(true);    // Zベクトルを利用する
            Vector3 axisY = cameraDirection.GetLocalY(true);    // Yベクトルを利用する

			// The target and the pivot both hang off the player's position. The Y axis is also
			// passed to CalculateFollowingView as the up vector, and the eye position comes back
			// through the out parameter into ViewPosition.
			TargetPosition = player.Position + axisZ * ConstTargetDistance;
			FulcrumPosition = player.Position + axisY * ConstFulcrumDistance;
			View = MatrixCalculator.CalculateFollowingView(
                TargetPosition, FulcrumPosition, axisY, ConstDistance, out ViewPosition);
		}

		/// <summary>
		/// レンダリングエンジンに射影行列をセットする
		///	カメラが1つしかなく、射影変換は変化しないので、一度設定すれば良い。
		/// </summary>
		public void SetProjectionToEngine(MdxEngine engine)
		{
			engine.Graph.Transform.Projection = Matrix.PerspectiveFovLH(CAMERA_Y_ANGLE, CAMERA_ASPECT, CAMERA_Z_NEAR, CAMERA_Z_FAR);
		}
	}
}
