// Stand-in for Managed DirectX's math types (Microsoft.DirectX), written from the project's
// callers: Direct3D's conventions, row vectors (v' = v * M) and left-handed coordinates.
using System;
using System.IO;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Empty { get { return new Vector2(); } }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Empty { get { return new Vector3(); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }

        /// <summary>Normalizes in place; a zero vector stays zero.</summary>
        public void Normalize()
        {
            float length = Length();
            if (length == 0) return;
            X /= length; Y /= length; Z /= length;
        }

        public static float Dot(Vector3 left, Vector3 right)
        {
            return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
        }

        public static Vector3 Cross(Vector3 left, Vector3 right)
        {
            return new Vector3(left.Y * right.Z - left.Z * right.Y,
                               left.Z * right.X - left.X * right.Z,
                               left.X * right.Y - left.Y * right.X);
        }

        /// <summary>Screen position back to object space through the inverse of world*view*projection.</summary>
        public static Vector3 Unproject(Vector3 v, Direct3D.Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            Matrix inverse = Matrix.Invert(world * view * projection);
            float x = (v.X - viewport.X) / viewport.Width * 2 - 1;
            float y = 1 - (v.Y - viewport.Y) / viewport.Height * 2;
            float z = (v.Z - viewport.MinZ) / (viewport.MaxZ - viewport.MinZ);
            float w = x * inverse.M14 + y * inverse.M24 + z * inverse.M34 + inverse.M44;
            return new Vector3((x * inverse.M11 + y * inverse.M21 + z * inverse.M31 + inverse.M41) / w,
                               (x * inverse.M12 + y * inverse.M22 + z * inverse.M32 + inverse.M42) / w,
                               (x * inverse.M13 + y * inverse.M23 + z * inverse.M33 + inverse.M43) / w);
        }

        public static Vector3 operator +(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Vector3 operator -(Vector3 left, Vector3 right)
        {
            return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
        }

        public static Vector3 operator *(Vector3 left, float right)
        {
            return new Vector3(left.X * right, left.Y * right, left.Z * right);
        }
    }

    public struct Plane
    {
        public float A;
        public float B;
        public float C;
        public float D;

        public Plane(float a, float b, float c, float d) { A = a; B = b; C = c; D = d; }
    }

    /// <summary>Only named by a using alias in MdxGraph.</summary>
    public struct Quaternion
    {
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        float this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
                }
            }
        }

        public static Matrix Multiply(Matrix left, Matrix right)
        {
            Matrix result = new Matrix();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                {
                    float sum = 0;
                    for (int k = 0; k < 4; k++) sum += left[r, k] * right[k, c];
                    result[r, c] = sum;
                }
            return result;
        }

        public static Matrix operator *(Matrix left, Matrix right) { return Multiply(left, right); }

        /// <summary>Gauss-Jordan inverse; a singular matrix gives the zero matrix.</summary>
        internal static Matrix Invert(Matrix source)
        {
            double[,] a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++) a[r, c] = source[r, c];
                a[r, r + 4] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c])) pivot = r;
                if (a[pivot, c] == 0) return new Matrix();
                for (int k = 0; k < 8; k++) { double t = a[c, k]; a[c, k] = a[pivot, k]; a[pivot, k] = t; }
                double p = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= p;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                }
            }
            Matrix result = new Matrix();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++) result[r, c] = (float)a[r, c + 4];
            return result;
        }

        public static Matrix Scaling(Vector3 v)
        {
            return new Matrix { M11 = v.X, M22 = v.Y, M33 = v.Z, M44 = 1 };
        }

        public static Matrix Translation(Vector3 v)
        {
            Matrix m = Identity;
            m.M41 = v.X; m.M42 = v.Y; m.M43 = v.Z;
            return m;
        }

        /// <summary>The axis is normalized first; a zero axis stays zero.</summary>
        public static Matrix RotationAxis(Vector3 axis, float angle)
        {
            axis.Normalize();
            float x = axis.X, y = axis.Y, z = axis.Z;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1 - c;
            Matrix m = Identity;
            m.M11 = t * x * x + c; m.M12 = t * x * y + s * z; m.M13 = t * x * z - s * y;
            m.M21 = t * x * y - s * z; m.M22 = t * y * y + c; m.M23 = t * y * z + s * x;
            m.M31 = t * x * z + s * y; m.M32 = t * y * z - s * x; m.M33 = t * z * z + c;
            return m;
        }

        static Matrix rotationZ(float angle)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
            return m;
        }

        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = cameraTarget - cameraPosition;
            z.Normalize();
            Vector3 x = Vector3.Cross(cameraUpVector, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, cameraPosition);
            m.M42 = -Vector3.Dot(y, cameraPosition);
            m.M43 = -Vector3.Dot(z, cameraPosition);
            return m;
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float h = (float)(1 / Math.Tan(fieldOfViewY / 2));
            return new Matrix
            {
                M11 = h / aspectRatio,
                M22 = h,
                M33 = zfarPlane / (zfarPlane - znearPlane),
                M34 = 1,
                M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane),
            };
        }

        public static Matrix Transformation2D(Vector2 scalingCenter, float scalingRotation, Vector2 scaling,
            Vector2 rotationCenter, float rotation, Vector2 translation)
        {
            Vector3 sc = new Vector3(scalingCenter.X, scalingCenter.Y, 0);
            Vector3 rc = new Vector3(rotationCenter.X, rotationCenter.Y, 0);
            return Translation(sc * -1) * rotationZ(-scalingRotation) * Scaling(new Vector3(scaling.X, scaling.Y, 1))
                * rotationZ(scalingRotation) * Translation(sc) * Translation(rc * -1) * rotationZ(rotation)
                * Translation(rc) * Translation(new Vector3(translation.X, translation.Y, 0));
        }
    }

    /// <summary>
    /// A Stream over memory. Write(Array) takes an array of vertices (VertexBuffer.Lock); the BMP of
    /// SurfaceLoader.SaveToStream and the loader's adjacency are its bytes.
    /// </summary>
    public class GraphicsStream : MemoryStream
    {
        internal Array WrittenArray { get; private set; }

        /// <summary>
        /// Keeps a copy of the array and writes no bytes, so Position and Length stay unchanged;
        /// Managed DirectX's GraphicsStream writes the array's bytes into the locked memory.
        /// </summary>
        public void Write(Array value) { WrittenArray = (Array)value.Clone(); }
    }
}
