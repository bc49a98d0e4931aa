// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core): the vector and matrix math the game calls,
// and the mapping of the device's /Application/ folder. No drawing, no sound, no network.
using System;
using System.IO;

namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X, Y;
		public Vector2(float x, float y) { X = x; Y = y; }
		public Vector2(float v) { X = v; Y = v; }
		public static readonly Vector2 Zero = new Vector2(0, 0);
		public static readonly Vector2 One = new Vector2(1, 1);
		public static readonly Vector2 UnitX = new Vector2(1, 0);
		public static readonly Vector2 UnitY = new Vector2(0, 1);
		public float Length() { return (float)System.Math.Sqrt(X * X + Y * Y); }
		public Vector2 Normalize() { float l = Length(); return l == 0 ? this : this / l; }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator *(float f, Vector2 a) { return a * f; }
		public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
		public override string ToString() { return "(" + X + "," + Y + ")"; }
	}

	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
		public float R { get { return X; } set { X = value; } }
		public float G { get { return Y; } set { Y = value; } }
		public float B { get { return Z; } set { Z = value; } }
		public float A { get { return W; } set { W = value; } }
		public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
		public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W); }
		public static Vector4 operator *(Vector4 a, float f) { return new Vector4(a.X * f, a.Y * f, a.Z * f, a.W * f); }
	}

	/// <summary>A 4x4 matrix, column vectors: M[row, column], applied as M * v.</summary>
	public struct Matrix4
	{
		public float[,] M;
		static Matrix4 Identity()
		{
			var m = new Matrix4 { M = new float[4, 4] };
			for (int i = 0; i < 4; i++) m.M[i, i] = 1;
			return m;
		}
		public static Matrix4 Translation(Vector3 t)
		{
			var m = Identity();
			m.M[0, 3] = t.X; m.M[1, 3] = t.Y; m.M[2, 3] = t.Z;
			return m;
		}
		public static Matrix4 Scale(Vector3 s)
		{
			var m = Identity();
			m.M[0, 0] = s.X; m.M[1, 1] = s.Y; m.M[2, 2] = s.Z;
			return m;
		}
		public static Matrix4 RotationZ(float radians)
		{
			var m = Identity();
			float c = (float)System.Math.Cos(radians), s = (float)System.Math.Sin(radians);
			m.M[0, 0] = c; m.M[0, 1] = -s; m.M[1, 0] = s; m.M[1, 1] = c;
			return m;
		}
		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			var m = new Matrix4 { M = new float[4, 4] };
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						m.M[i, j] += a.M[i, k] * b.M[k, j];
			return m;
		}
	}

	public static class FMath
	{
		public static float Sin(float x) { return (float)System.Math.Sin(x); }
	}

	/// <summary>The device's /Application/ folder is the running program's own folder here.</summary>
	internal static class StandInFiles
	{
		public static string Resolve(string path)
		{
			const string app = "/Application/";
			// Only paths that begin with /Application/ are remapped onto the program's folder; any
			// other path is used as given, so a relative one resolves against the current
			// directory.
			string file = path.StartsWith(app) ? Path.Combine(AppContext.BaseDirectory, path.Substring(app.Length)) : path;
			// A missing file throws at once, when the Sound or Bgm is constructed, and the
			// exception names the device path the game asked for rather than the mapped one.
			if (!File.Exists(file))
				throw new FileNotFoundException("File not found: " + path, path);
			return file;
		}
	}
}
