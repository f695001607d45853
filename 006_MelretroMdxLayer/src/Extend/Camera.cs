/*
 * Orbit camera whose eye sits on a sphere of Radius around TargetPosition, placed by a horizontal
 * angle ThetaAngle and a vertical angle PhiAngle in radians. SetToDevice turns these settings into
 * the device's projection and view matrices, so any change takes effect at the next call.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Melretro.MdxLayer.Extend
{
	///<summary>球(原点を中心に回転する)</summary>
	public class Camera
	{
		private Vector3 targetPosition;
		private float   phiAngle;

		#region プロパティ
		/// <summary>半径r、距離</summary>
		public float Radius { get; set; }

		/// <summary>見つめるターゲット位置</summary>
		public Vector3 TargetPosition
		{
			get { return targetPosition; }
			set { targetPosition = value; }
		}
		/// <summary>見つめるターゲット位置X</summary>
		public float TargetX
		{
			get { return targetPosition.X; }
			set { targetPosition.X = value; }
		}
		/// <summary>見つめるターゲット位置Y</summary>
		public float TargetY
		{
			get { return targetPosition.Y; }
			set { targetPosition.Y = value; }
		}
		/// <summary>見つめるターゲット位置Z</summary>
		public float TargetZ
		{
			get { return targetPosition.Z; }
			set { targetPosition.Z = value; }
		}

		/// <summary>
		/// horizontalAngle、水平角(XZ平面で回転するときに純粋な角度)
		/// </summary>
		public float ThetaAngle { get; set; }

		/// <summary>
		/// verticalAngle、垂直角
		/// 限界値を超えたらそれ以上超えないように、限界値以内に収める
		/// </summary>
		public float PhiAngle
		{
			get { return phiAngle; }
			// Clamps to ±1.560796: for example, 2.0 stores 1.560796f and -3 stores -1.560796f. NaN
			// fails both comparisons and becomes the upper limit.
			set { phiAngle = value < -1.560796327018414 ? -1.560796327018414f : (value < 1.560796327018414 ? value : 1.560796327018414f); } 
		}
		/// <summary>カメラの視野角</summary>
		public float FieldOfView { get; set; }
		/// <summary>遠近法の係数</summary>
		public float AspectRatio { get; set; }
		/// <summary>描画距離の下限</summary>
		public float NearPlane { get; set; }
		/// <summary>描画距離の上限</summary>
		public float FarPlane { get; set; }

		public Vector3 UpperVector { get; set; }

		#endregion

		#region コンストラクタ
		/// <summary>
		/// Defaults are radius 10 around the origin, π/4 for both angles and for the field of view,
		/// a 4:3 aspect, near 1 and far 1000.
		/// </summary>
		public Camera()
			: this(10, Vector3.Empty, (float)(Math.PI/4), (float)(Math.PI/4), (float)(Math.PI/4), 4f/3f, 1f, 1000f) { }

		public Camera(float radius, Vector3 targetPosition, float thetaAngle, float phiAngle, float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
		{
			this.TargetX        = targetPosition.X;
			this.TargetY        = targetPosition.Y;
			this.TargetZ        = targetPosition.Z;
			this.ThetaAngle     = thetaAngle;
			this.PhiAngle       = phiAngle;
			this.Radius         = radius;

			this.FieldOfView = fieldOfView;
			this.AspectRatio = aspectRatio;
			this.NearPlane   = nearPlane;
			this.FarPlane    = farPlane;
			
			this.UpperVector = new Vector3(0, 1, 0);
		}
		#endregion

		public void SetToDevice(Device device)
		{
			device.Transform.Projection = Matrix.PerspectiveFovLH(this.FieldOfView, this.AspectRatio, this.NearPlane, this.FarPlane);
			// Example: theta 0 and phi 0 put the eye at (R, 0, 0), and theta π/2 moves it to (0,
			// 0, -R). A positive phi raises the eye by R·sin(phi) while shrinking its horizontal
			// distance by cos(phi).
			Vector3 eyePosition	= new Vector3((float)(Radius * Math.Cos(ThetaAngle) * Math.Cos(PhiAngle)), (float)(Radius * Math.Sin(PhiAngle)), (float)(Radius * -Math.Sin(ThetaAngle) * Math.Cos(PhiAngle)));
			// The offset is added to the target, so the camera orbits the target rather than the
			// origin.
			device.Transform.View       = Matrix.LookAtLH(eyePosition + TargetPosition, TargetPosition, UpperVector);
		}
	}
}
