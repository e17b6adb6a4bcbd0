// Stand-in for Microsoft XNA Framework 3.1: the math types the game calls, computed for real.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);

        public static float ToRadians(float fDegrees) { return (float)(fDegrees * Math.PI / 180.0); }
        public static float ToDegrees(float fRadians) { return (float)(fRadians * 180.0 / Math.PI); }
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }
        public Vector2(float value) { X = value; Y = value; }

        public static Vector2 Zero { get { return new Vector2(0f, 0f); } }

        public static float Distance(Vector2 value1, Vector2 value2)
        {
            float fDistance;
            Distance(ref value1, ref value2, out fDistance);
            return fDistance;
        }

        public static void Distance(ref Vector2 value1, ref Vector2 value2, out float result)
        {
            float dx = value1.X - value2.X, dy = value1.Y - value2.Y;
            result = (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }

        public static void Cross(ref Vector3 vector1, ref Vector3 vector2, out Vector3 result)
        {
            result = new Vector3(vector1.Y * vector2.Z - vector1.Z * vector2.Y,
                                 vector1.Z * vector2.X - vector1.X * vector2.Z,
                                 vector1.X * vector2.Y - vector1.Y * vector2.X);
        }

        internal static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public void Normalize()
        {
            float fLength = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            // A zero vector stays zero here, where XNA divides by its zero length and gives NaN
            // components.
            if (fLength > 0f)
            {
                X /= fLength; Y /= fLength; Z /= fLength;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y) { X = x; Y = y; }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }
    }

    // Row vectors, as XNA: a point is transformed by v * M.
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        /// <summary>
        /// Private here, as is CreateRotationY, while XNA makes Matrix.Identity and CreateRotationY
        /// public.
        /// </summary>
        private static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1f;
                return m;
            }
        }

        public static Matrix CreateRotationX(float radians)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            m.M22 = c; m.M23 = s;
            m.M32 = -s; m.M33 = c;
            return m;
        }

        private static Matrix CreateRotationY(float radians)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            m.M11 = c; m.M13 = -s;
            m.M31 = s; m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            Matrix m = Identity;
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            m.M11 = c; m.M12 = s;
            m.M21 = -s; m.M22 = c;
            return m;
        }

        public static void CreateFromYawPitchRoll(float yaw, float pitch, float roll, out Matrix result)
        {
            result = CreateRotationZ(roll) * CreateRotationX(pitch) * CreateRotationY(yaw);
        }

        public static void CreateTranslation(ref Vector3 position, out Matrix result)
        {
            result = Identity;
            result.M41 = position.X; result.M42 = position.Y; result.M43 = position.Z;
        }

        public static void CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance, out Matrix result)
        {
            if (fieldOfView <= 0f || fieldOfView >= Math.PI) throw new ArgumentOutOfRangeException("fieldOfView");
            if (nearPlaneDistance <= 0f) throw new ArgumentOutOfRangeException("nearPlaneDistance");
            if (farPlaneDistance <= 0f || nearPlaneDistance >= farPlaneDistance) throw new ArgumentOutOfRangeException("farPlaneDistance");

            float yScale = 1f / (float)Math.Tan(fieldOfView / 2f);
            result = new Matrix();
            result.M11 = yScale / aspectRatio;
            result.M22 = yScale;
            result.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
        }

        public static void CreateLookAt(ref Vector3 cameraPosition, ref Vector3 cameraTarget, ref Vector3 cameraUpVector, out Matrix result)
        {
            Vector3 z = cameraPosition - cameraTarget;
            z.Normalize();
            Vector3 x;
            Vector3.Cross(ref cameraUpVector, ref z, out x);
            // An up vector along the line of sight therefore gives a zero x axis and a degenerate
            // matrix instead of XNA's NaN entries.
            x.Normalize();
            Vector3 y;
            Vector3.Cross(ref z, ref x, out y);

            result = Identity;
            result.M11 = x.X; result.M21 = x.Y; result.M31 = x.Z;
            result.M12 = y.X; result.M22 = y.Y; result.M32 = y.Z;
            result.M13 = z.X; result.M23 = z.Y; result.M33 = z.Z;
            result.M41 = -Vector3.Dot(x, cameraPosition);
            result.M42 = -Vector3.Dot(y, cameraPosition);
            result.M43 = -Vector3.Dot(z, cameraPosition);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix m;
            m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return m;
        }
    }
}
