// Stand-in for XNA 3.1's vector, matrix and quaternion math. Same conventions as XNA (row
// vectors, right-handed); the work is handed on to System.Numerics, which does the same.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);
        public const float TwoPi = (float)(Math.PI * 2);
        public static float ToRadians(float degrees) { return degrees * (float)(Math.PI / 180); }
        public static float Min(float value1, float value2) { return Math.Min(value1, value2); }
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public Vector2(float value) { X = value; Y = value; }
        public static Vector2 Zero { get { return new Vector2(0); } }
        public static Vector2 One { get { return new Vector2(1); } }
        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
        public void Normalize() { float l = Length(); X /= l; Y /= l; }
        public static float Distance(Vector2 value1, Vector2 value2) { return (value1 - value2).Length(); }
        public static Vector2 operator +(Vector2 value1, Vector2 value2) { return new Vector2(value1.X + value2.X, value1.Y + value2.Y); }
        public static Vector2 operator -(Vector2 value1, Vector2 value2) { return new Vector2(value1.X - value2.X, value1.Y - value2.Y); }
        public static Vector2 operator *(Vector2 value, float scaleFactor) { return new Vector2(value.X * scaleFactor, value.Y * scaleFactor); }
        public static Vector2 operator /(Vector2 value1, float divider) { return new Vector2(value1.X / divider, value1.Y / divider); }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        internal Vector3(N.Vector3 v) { X = v.X; Y = v.Y; Z = v.Z; }
        internal N.Vector3 V { get { return new N.Vector3(X, Y, Z); } }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 Forward { get { return new Vector3(0, 0, -1); } }

        public float Length() { return V.Length(); }
        public void Normalize() { this = Normalize(this); }
        public static Vector3 Normalize(Vector3 value) { return value / value.Length(); }
        public static float Distance(Vector3 value1, Vector3 value2) { return (value1 - value2).Length(); }
        public static float Dot(Vector3 vector1, Vector3 vector2) { return N.Vector3.Dot(vector1.V, vector2.V); }
        public static Vector3 Cross(Vector3 vector1, Vector3 vector2) { return new Vector3(N.Vector3.Cross(vector1.V, vector2.V)); }
        public static Vector3 Reflect(Vector3 vector, Vector3 normal) { return new Vector3(N.Vector3.Reflect(vector.V, normal.V)); }
        public static Vector3 Transform(Vector3 value, Quaternion rotation) { return new Vector3(N.Vector3.Transform(value.V, rotation.q)); }
        public static Vector3 Transform(Vector3 position, Matrix matrix) { return new Vector3(N.Vector3.Transform(position.V, matrix.m)); }

        /// <summary>
        /// XNA checks both arrays first: ArgumentNullException for a null array, ArgumentException
        /// when the destination is shorter than the source. This stub checks neither. It fails with
        /// NullReferenceException or IndexOutOfRangeException, and by then it may have written part
        /// of the destination.
        /// </summary>
        public static void Transform(Vector3[] sourceArray, ref Matrix matrix, Vector3[] destinationArray)
        {
            for (int i = 0; i < sourceArray.Length; i++) destinationArray[i] = Transform(sourceArray[i], matrix);
        }

        public static Vector3 operator +(Vector3 value1, Vector3 value2) { return new Vector3(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z); }
        public static Vector3 operator -(Vector3 value1, Vector3 value2) { return new Vector3(value1.X - value2.X, value1.Y - value2.Y, value1.Z - value2.Z); }
        public static Vector3 operator -(Vector3 value) { return new Vector3(-value.X, -value.Y, -value.Z); }
        public static Vector3 operator *(Vector3 value, float scaleFactor) { return new Vector3(value.X * scaleFactor, value.Y * scaleFactor, value.Z * scaleFactor); }
        public static Vector3 operator /(Vector3 value, float divider) { return new Vector3(value.X / divider, value.Y / divider, value.Z / divider); }
        public static bool operator ==(Vector3 value1, Vector3 value2) { return value1.X == value2.X && value1.Y == value2.Y && value1.Z == value2.Z; }
        public static bool operator !=(Vector3 value1, Vector3 value2) { return !(value1 == value2); }
        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return V.GetHashCode(); }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(float value) { X = Y = Z = W = value; }
        public static Vector4 Zero { get { return new Vector4(0); } }
        public static Vector4 operator /(Vector4 value1, float divider) { return new Vector4(value1.X / divider, value1.Y / divider, value1.Z / divider, value1.W / divider); }
    }

    public struct Quaternion
    {
        /// <summary>
        /// XNA's Quaternion exposes X, Y, Z and W as public fields; here the components sit only in
        /// this internal System.Numerics value.
        /// </summary>
        internal N.Quaternion q;
        Quaternion(N.Quaternion q) { this.q = q; }
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle) { return new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.V, angle)); }
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) { return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll)); }
        public static Quaternion operator *(Quaternion quaternion1, Quaternion quaternion2) { return new Quaternion(quaternion1.q * quaternion2.q); }
    }

    public struct Matrix
    {
        /// <summary>
        /// XNA's Matrix exposes M11 through M44 as public fields. Here the elements are reachable
        /// only inside this assembly, through this System.Numerics matrix.
        /// </summary>
        internal N.Matrix4x4 m;
        internal Matrix(N.Matrix4x4 m) { this.m = m; }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector) { return new Matrix(N.Matrix4x4.CreateLookAt(cameraPosition.V, cameraTarget.V, cameraUpVector.V)); }
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance) { return new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance)); }
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane) { return new Matrix(N.Matrix4x4.CreateOrthographic(width, height, zNearPlane, zFarPlane)); }
        public static Matrix CreateRotationY(float radians) { return new Matrix(N.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return new Matrix(N.Matrix4x4.CreateRotationZ(radians)); }
        public static Matrix CreateTranslation(Vector3 position) { return new Matrix(N.Matrix4x4.CreateTranslation(position.V)); }
        public static Matrix CreateFromQuaternion(Quaternion quaternion) { return new Matrix(N.Matrix4x4.CreateFromQuaternion(quaternion.q)); }
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) { return new Matrix(N.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll)); }
        public static Matrix Transpose(Matrix matrix) { return new Matrix(N.Matrix4x4.Transpose(matrix.m)); }

        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4 r;
            N.Matrix4x4.Invert(matrix.m, out r);
            return new Matrix(r);
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2) { return new Matrix(matrix1.m * matrix2.m); }
    }
}
