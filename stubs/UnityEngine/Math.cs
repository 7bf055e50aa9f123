// Stand-in for the Unity engine, written for this project: the math types the game's scripts use.
using System;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero => new Vector2(0f, 0f);
		public float magnitude => (float)Math.Sqrt(x * x + y * y);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

		public static float Angle(Vector2 from, Vector2 to)
		{
			float length = from.magnitude * to.magnitude;
			return length == 0f ? 0f : (float)(Math.Acos(Math.Clamp((from.x * to.x + from.y * to.y) / length, -1f, 1f)) * 180.0 / Math.PI);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);
		public static Vector3 back => new Vector3(0f, 0f, -1f);
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized { get { float length = magnitude; return length == 0f ? this : this * (1f / length); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
	}

	public struct Quaternion
	{
		private N.Quaternion m_q;

		private Quaternion(N.Quaternion q) => m_q = q;

		public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

		// Turns about z first, then x, then y.
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, new Vector3(0f, 0f, 1f));
		}

		internal static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			return new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(new N.Vector3(axis.x, axis.y, axis.z)), angle * Mathf.PI / 180f));
		}

		internal static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.m_q));

		// The angles that Euler takes, in degrees 0..360.
		public Vector3 eulerAngles
		{
			get
			{
				Vector3 forward = this * new Vector3(0f, 0f, 1f), right = this * Vector3.right, up = this * Vector3.up;
				return new Vector3(Degrees(Math.Asin(Math.Clamp(-forward.y, -1f, 1f))), Degrees(Math.Atan2(forward.x, forward.z)), Degrees(Math.Atan2(right.y, up.y)));
			}
		}

		private static float Degrees(double radians) => Mathf.Repeat((float)(radians * 180.0 / Math.PI), 360f);

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.m_q * b.m_q);

		public static Vector3 operator *(Quaternion rotation, Vector3 v)
		{
			N.Vector3 turned = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), rotation.m_q);
			return new Vector3(turned.X, turned.Y, turned.Z);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Abs(float f) => Math.Abs(f);
		public static float Repeat(float t, float length) => Math.Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	// Linear between its keys, holding the end values outside them.
	public class AnimationCurve
	{
		private Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] keys) => m_keys = keys;

		/// <summary>
		/// Interpolates linearly between neighbouring keys in this stub, whereas Unity evaluates a
		/// cubic through the keys' tangents, which the two-argument Keyframe constructor sets to
		/// zero; the two agree at the key times.
		/// </summary>
		public float Evaluate(float time)
		{
			// A curve with no keys throws here; Unity's returns 0.
			if (time <= m_keys[0].time)
			{
				return m_keys[0].value;
			}

			for (int i = 1; i < m_keys.Length; i++)
			{
				Keyframe a = m_keys[i - 1], b = m_keys[i];
				if (time <= b.time)
				{
					return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
				}
			}

			return m_keys[m_keys.Length - 1].value;
		}
	}
}
