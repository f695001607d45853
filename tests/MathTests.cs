/*
 * Checks the MatrixCalculator helpers and the matrix extension methods against hand-worked
 * numbers: camera placement, plane and segment intersection, angle wrapping, depth conversion,
 * limited rotation and capped movement. Each test builds its own inputs and compares the results
 * within a small tolerance, so the tests share no state and can run in any order.
 */
using System;
using Melretro.MdxLayer;
using Microsoft.DirectX;
using Xunit;

namespace Melretro.Tests
{
    public class MathTests
    {
        /// <summary>
        /// Compares by the length of the difference vector, so a single tolerance of 1e-4 covers
        /// all three components at once, and on failure the message prints both vectors component
        /// by component.
        /// </summary>
        static void near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length() < 1e-4f, "expected " + expected.X + ", " + expected.Y + ", " + expected.Z + " but was " + actual.X + ", " + actual.Y + ", " + actual.Z);
        }

        [Fact]
        public void CalculateFollowingViewPlacesCameraBeyondFulcrum()
        {
            Vector3 camera;
            // With the first point at the origin, the second at z=-2 and a distance of 3, the
            // camera is expected 3 past the second point on the same line, at z=-5; M43 of 5 is
            // then the origin's depth in view space.
            Matrix view = MatrixCalculator.CalculateFollowingView(Vector3.Empty, new Vector3(0, 0, -2), new Vector3(0, 1, 0), 3, out camera);
            near(new Vector3(0, 0, -5), camera);
            Assert.Equal(5, view.M43, 4);
        }

        [Fact]
        public void GetIntersectionInsideOutsideAndParallel()
        {
            // The plane z = 1, with normal +Z and d = -1.
            Plane plane = new Plane(0, 0, 1, -1);
            Vector3 hit = Vector3.Empty;
            // The segment from z=0 to z=2 crosses z=1 at its midpoint, giving (1,1,1).
            Assert.True(MatrixCalculator.GetIntersection(plane, new Vector3(1, 1, 0), new Vector3(1, 1, 2), ref hit));
            near(new Vector3(1, 1, 1), hit);
            // The segment from z=2 to z=3 lies wholly beyond the plane, so the call returns false,
            // yet it still writes the point where the extended line meets the plane, (0,0,1).
            Assert.False(MatrixCalculator.GetIntersection(plane, new Vector3(0, 0, 2), new Vector3(0, 0, 3), ref hit));
            near(new Vector3(0, 0, 1), hit);
            // A sentinel value, so the next check can show that a segment parallel to the plane
            // leaves hit untouched.
            hit = new Vector3(9, 9, 9);
            Assert.False(MatrixCalculator.GetIntersection(plane, new Vector3(0, 0, 0), new Vector3(5, 0, 0), ref hit));
            near(new Vector3(9, 9, 9), hit);
        }

        [Fact]
        public void NormalizeAngleLandsInOnePeriod()
        {
            // Any angle is wrapped into one 2π period that contains both 0 and π: 3π and -5π both
            // land on π rather than -π, 1.5+8π gives 1.5, 1 stays 1, and 2π gives 0.
            Assert.Equal(Math.PI, MatrixCalculator.NormalizeAngle((float)(3 * Math.PI)), 4);
            Assert.Equal(Math.PI, MatrixCalculator.NormalizeAngle((float)(-5 * Math.PI)), 4);
            Assert.Equal(1.5, MatrixCalculator.NormalizeAngle((float)(1.5 + 8 * Math.PI)), 4);
            Assert.Equal(1, MatrixCalculator.NormalizeAngle(1), 6);
            Assert.Equal(0, MatrixCalculator.NormalizeAngle((float)(2 * Math.PI)), 4);
        }

        [Fact]
        public void ZBufferAndViewZUndoEachOther()
        {
            // With near 1, far 100 and view z 10 the depth is far/z·(z−near)/(far−near) =
            // 100/10·9/99 ≈ 0.909, and ToViewZValue turns it back into 10.
            float z = MatrixCalculator.ToZBufferValue(1, 100, 10);
            Assert.Equal(100f / 10 * 9 / 99, z, 5);
            Assert.Equal(10, MatrixCalculator.ToViewZValue(1, 100, z), 3);
            // Depths 0 and 1 map back to the near plane and the far plane.
            Assert.Equal(1, MatrixCalculator.ToViewZValue(1, 100, 0), 5);
            Assert.Equal(100, MatrixCalculator.ToViewZValue(1, 100, 1), 3);
        }

        [Fact]
        public void RotateToTargetStopsAtTarget()
        {
            Vector3 target = new Vector3(1, 0, 0);
            // A step of 10 radians is larger than the 90° gap between +Z and +X, so the rotation
            // stops exactly on the target instead of overshooting it.
            near(target, Matrix.Identity.RotateToTarget(target, 10).GetLocalZ(true));
            // A 0.1 radian step from +Z toward +X leaves π/2 − 0.1 of the angle still to turn.
            double remaining = MatrixCalculator.CalculateAngleBetweenVectorPair(Matrix.Identity.RotateToTarget(target, 0.1f).GetLocalZ(), target);
            Assert.Equal(Math.PI / 2 - 0.1, remaining, 4);
        }

        [Fact]
        public void CalculateMovingVectorStopsAtEndPoint()
        {
            // Moving from the origin toward (1,0,0), a step of 5 is capped at the end point, while
            // a step of 0.5 goes halfway.
            near(new Vector3(1, 0, 0), MatrixCalculator.CalculateMovingVector(new Vector3(1, 0, 0), Vector3.Empty, 5));
            near(new Vector3(0.5f, 0, 0), MatrixCalculator.CalculateMovingVector(new Vector3(1, 0, 0), Vector3.Empty, 0.5f));
        }
    }
}
