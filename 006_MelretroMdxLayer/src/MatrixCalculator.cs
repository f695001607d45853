/*
 * Provides static Direct3D math helpers for angles, follow-camera views, orientation matrices,
 * segment–plane intersection, depth-buffer conversion and screen-to-plane unprojection. The
 * rotation builders store the local X, Y and Z axes in the first, second and third matrix rows.
 * GetLocalX/Y/Z read those rows back, and the RotateLocal and RotateToTarget helpers turn a matrix
 * about one of its own axes. Unproject combines Vector3.Unproject with GetIntersection.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;

namespace Melretro.MdxLayer
{
  public static class MatrixCalculator
  {
    /// <summary>
    /// vectorからvectorBへの角度（ラジアン）を取得する。
    /// </summary>
    public static double CalculateAngleBetweenVectorPair(Vector3 vectorA, Vector3 vectorB)
    {
      float dot = Vector3.Dot(vectorB, vectorA) / (vectorB.Length() * vectorA.Length());
      // The cosine is clamped to [-1, 1] because float rounding can push it just outside that
      // range, where Math.Acos returns NaN; the result lies in [0, π].
      dot = dot < -1 ? -1 : dot <= 1 ? dot : 1;
      return Math.Acos(dot);
    }

    /// <summary>
    /// targetPositionを凝視点とし、fulcrumから自身へのベクトルを伸ばした点に観察者の位置を持つカメラのViewMatrixを生成する。
    /// </summary>
    /// <param name="cameraPosition">算出された観察者の位置。</param>
    public static Matrix CalculateFollowingView(Vector3 targetPosition, Vector3 fulcrum, Vector3 upperVector, float distance, out Vector3 cameraPosition)
    {
      Vector3 vector = fulcrum - targetPosition;
      // The camera sits on the line from the target through the fulcrum, `distance` beyond the
      // fulcrum; e.g. target (0,0,0), fulcrum (0,0,-10), distance 5 gives (0,0,-15).
      cameraPosition = targetPosition + vector * (1f + distance / vector.Length());
      return Matrix.LookAtLH(cameraPosition, targetPosition, upperVector);
    }

    /// <summary>
    /// currentPositionからendPositionへの移動する際のmoveValue移動した点の座標を返す。
    /// </summary>
    public static Vector3 CalculateMovingVector(Vector3 endPosition, Vector3 currentPosition, float moveValue)
    {
      Vector3 vector = endPosition - currentPosition;
      // The step is taken as a fraction of the remaining gap, so the point never passes the end;
      // e.g. end (10,0,0) from the origin with moveValue 4 gives (4,0,0), and with 12 gives the
      // end itself.
      float normalizedMoveValue = moveValue / vector.Length();
      return currentPosition + ((1f <= normalizedMoveValue) ? vector : vector * normalizedMoveValue);
    }

    /// <summary>
    /// directionの向きに自身を向ける回転マトリックスを生成する。
    /// </summary>
    public static Matrix CalculateRotation(Vector3 direction, Vector3 upperVector)
    {
      // The cross products are taken before normalizing, so the three rows stay mutually
      // perpendicular whatever the input lengths; direction is a by-value copy, so the caller's
      // vector is not changed.
      Vector3 cross = Vector3.Cross(upperVector, direction);
      Vector3 upper = Vector3.Cross(direction, cross);

      direction.Normalize();
      cross.Normalize();
      upper.Normalize();

      Matrix rotation = Matrix.Identity;

      rotation.M11 = cross.X; rotation.M12 = cross.Y; rotation.M13 = cross.Z;
      rotation.M21 = upper.X; rotation.M22 = upper.Y; rotation.M23 = upper.Z;
      rotation.M31 = direction.X; rotation.M32 = direction.Y; rotation.M33 = direction.Z;

      return rotation;
    }

    /// <summary>
    /// directionの向きに自身を向ける回転マトリックスを生成する。（深度の推移を固定する場合）
    /// </summary>
    public static Matrix CalculateRotationOfFixedUpper(Vector3 direction, Vector3 upperVector)
    {
      upperVector.Normalize();

      // Unlike CalculateRotation, the given up vector is kept as row two unchanged, and row three
      // is the direction flattened onto the plane perpendicular to it; e.g. up (0,1,0) and
      // direction (0,1,1) give a forward row of (0,0,1).
      Vector3 cross = Vector3.Cross(upperVector, direction);
      cross.Normalize();

      Vector3 upper = Vector3.Cross(cross, upperVector);
      upper.Normalize();

      Matrix rotation = Matrix.Identity;

      rotation.M11 = cross.X; rotation.M12 = cross.Y; rotation.M13 = cross.Z;
      rotation.M21 = upperVector.X; rotation.M22 = upperVector.Y; rotation.M23 = upperVector.Z;
      rotation.M31 = upper.X; rotation.M32 = upper.Y; rotation.M33 = upper.Z;

      return rotation;
    }

    /// <summary>
    /// 自身の左方向ベクトルを返す。
    /// </summary>
    public static Vector3 GetLocalX(Matrix rotation, bool isNormalized = false)
    {
      Vector3 localX = new Vector3(rotation.M11, rotation.M12, rotation.M13);

      if (isNormalized)
        localX.Normalize();

      return localX;
    }

    /// <summary>
    /// 自身の上方向ベクトルを返す。
    /// </summary>
    public static Vector3 GetLocalY(this Matrix rotation, bool isNormalized = false)
    {
      Vector3 localY = new Vector3(rotation.M21, rotation.M22, rotation.M23);

      if (isNormalized)
        localY.Normalize();

      return localY;
    }

    /// <summary>
    /// 自身の正面方向ベクトルを返す。
    /// </summary>
    public static Vector3 GetLocalZ(this Matrix rotation, bool isNormalized = false)
    {
      Vector3 localZ = new Vector3(rotation.M31, rotation.M32, rotation.M33);

      if (isNormalized)
        localZ.Normalize();

      return localZ;
    }

    /// <summary>
    /// a,b点の２点と平面の切片を求める。
    /// </summary>
    public static bool GetIntersection(Plane plane, Vector3 pointA, Vector3 pointB, ref Vector3 intersection)
    {
      // The denominator is the plane normal dotted with the segment direction; near zero means the
      // segment runs parallel to the plane, so false is returned and intersection is left
      // untouched.
      float denominator = (plane.A * (pointB.X - pointA.X)) + (plane.B * (pointB.Y - pointA.Y)) + (plane.C * (pointB.Z - pointA.Z));
      if (0.0001 < Math.Abs(denominator))
      {
        // The factor is t in A + t(B − A) on the plane Ax+By+Cz+D=0; e.g. plane (0,0,1,-5) from
        // (0,0,0) to (0,0,10) gives t = 0.5 and (0,0,5).
        float factor = -(plane.D + plane.A * pointA.X + plane.B * pointA.Y + plane.C * pointA.Z) / (denominator);

        intersection = new Vector3(
          ((1 - factor) * pointA.X) + (factor * pointB.X),
          ((1 - factor) * pointA.Y) + (factor * pointB.Y),
          ((1 - factor) * pointA.Z) + (factor * pointB.Z));

        // The intersection is written even when t falls outside [0, 1]; the return value only says
        // whether the hit lies between the two points.
        return ((0 <= factor) && (factor <= 1));
      }

      return false;
    }

    /// <summary>
    /// 指定した角度を正規化する。
    /// </summary>
    public static float NormalizeAngle(float angle)
    {
      float max = (float)(Math.PI * 2);
      if (angle < 0)
      {
        // Steps by 2π until the angle lands in [0, 2π).
        while (angle < 0)
          angle += max;
        return angle;
      }
      if (max <= angle)
      {
        // Each pass removes one 2π, so 7 becomes about 0.717; the loop count grows with the
        // angle's size.
        while (max <= angle)
          angle -= max;
        return angle;
      }
      return angle;
    }

    /// <summary>
    /// yaw（ローカルのy軸を中心に左右回転角）を加算する。
    /// </summary>
    public static Matrix RotateLocalYaw(this Matrix rotation, float yaw)
    {
      // The turn is about the matrix's own second row, so yaw follows the current orientation
      // rather than the world Y axis.
      return Matrix.Multiply(rotation, Matrix.RotationAxis(GetLocalY(rotation, false), yaw));
    }

    /// <summary>
    /// pitch（ローカルのx軸を中心に上下回転角）を加算する。
    /// </summary>
    public static Matrix RotateLocalPitch(this Matrix rotation, float pitch)
    {
      return Matrix.Multiply(rotation, Matrix.RotationAxis(GetLocalX(rotation, false), pitch));
    }

    /// <summary>
    /// roll（ローカルのz軸を中心に回転する角度）を加算する。
    /// </summary>
    public static Matrix RotateLocalRoll(Matrix rotation, float roll)
    {
      return Matrix.Multiply(rotation, Matrix.RotationAxis(GetLocalZ(rotation, false), roll));
    }

    public static Matrix RotateToTarget(this Matrix rotation, Vector3 targetDirection, float angle)
    {
      // The cross product of the current forward row and the target gives the turning axis. The
      // angle is capped at the remaining gap so one step never overshoots; e.g. a step of 0.1 with
      // 0.05 left turns by 0.05.
      Vector3 cross = Vector3.Cross(GetLocalZ(rotation, false), targetDirection);

      double angleBetweenVectors = CalculateAngleBetweenVectorPair(GetLocalZ(rotation, false), targetDirection);
      if (angleBetweenVectors <= angle)
        angle = (float)angleBetweenVectors;

      return Matrix.Multiply(rotation, Matrix.RotationAxis(cross, angle));
    }

    /// <summary>
    /// zBuffer値を視界Z値に変換する。
    /// </summary>
    public static float ToViewZValue(float nearClip, float farClip, float zBuffer)
    {
      // This is the inverse of ToZBufferValue; with near 1 and far 100, buffer 0 gives 1 and
      // buffer 1 gives 100.
      return -(nearClip * farClip) / (zBuffer * (farClip - nearClip) - farClip);
    }

    /// <summary>
    /// 視界Z値をzBuffer値に変換する。
    /// </summary>
    public static float ToZBufferValue(float nearClip, float farClip, float viewZ)
    {
      return (farClip / viewZ) * (viewZ - nearClip) / (farClip - nearClip);
    }

    /// <summary>
    /// 互いの座標軸の関係で起こる逆回転し始める挙動を修正する値を返す。(×の回転状態を〇に変換している)
    /// </summary>
    /// <param name="angle">zx座標軸の回転量。ただし、π/2≦θ＜3π/2とする。</param>
    public static float ToYxAngle(float angle)
    {
      // After normalizing to [0, 2π), the result is π/2 − angle or 5π/2 − angle, so it also stays
      // in [0, 2π); e.g. 0 gives π/2, π gives 3π/2 and π/2 gives 0.
      angle = NormalizeAngle(angle);
      if (angle <= Math.PI / 2)
        return (float)((Math.PI / 2) - angle);

      return (float)(Math.PI * (5.0 / 2.0) - angle);
    }

    /// <summary>
    /// スクリーン座標を平面座標に変換する。
    /// zは視錐台における変換用の座標値となる。
    /// </summary>
    public static Vector3 Unproject(Device device, Vector3 screenPosition, float viewZ)
    {
      // The screen point is unprojected at depths 0 and 1 with an identity world matrix, which
      // gives world points on the near and far clip planes.
      Vector3 nearVector = Vector3.Unproject(new Vector3(screenPosition.X, screenPosition.Y, 0), device.Viewport, device.Transform.Projection, device.Transform.View, Matrix.Identity);
      Vector3 farVector = Vector3.Unproject(new Vector3(screenPosition.X, screenPosition.Y, 1), device.Viewport, device.Transform.Projection, device.Transform.View, Matrix.Identity);

      Vector3 result = Vector3.Empty;
      // The plane (0,0,1,viewZ) is z = −viewZ. The result of GetIntersection is ignored, so a
      // parallel ray leaves the zero vector in result.
      GetIntersection(new Plane(0, 0, 1, viewZ), nearVector, farVector, ref result);
      return result;
    }
  }
}
