// Stands in for the Unity engine, which can't be had here: the vector, rotation and ray maths that
// the game scripts and the stand-in's camera and physics use. Not the engine's code.
using System;

namespace UnityEngine {

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v) {
			return new Vector3(v.x, v.y, 0.0f);
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero {
			get { return new Vector3(0.0f, 0.0f, 0.0f); }
		}

		public float this[int i] {
			get { return i == 0 ? x : i == 1 ? y : z; }
		}

		public float magnitude {
			get { return (float)Math.Sqrt(x * x + y * y + z * z); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		//! @brief Turns a towards b by t along the arc between their directions, the length going linearly
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			t = Math.Clamp(t, 0.0f, 1.0f);
			float ma = a.magnitude;
			float mb = b.magnitude;
			double angle = ma == 0.0f || mb == 0.0f ? 0.0 : Math.Acos(Math.Clamp((a.x * b.x + a.y * b.y + a.z * b.z) / (ma * mb), -1.0f, 1.0f));
			if (angle < 1e-5) {
				return a + (b - a) * t;
			}
			float s = (float)Math.Sin(angle);
			Vector3 direction = a * ((float)Math.Sin((1.0f - t) * angle) / (s * ma)) + b * ((float)Math.Sin(t * angle) / (s * mb));
			return direction * (ma + (mb - ma) * t);
		}
	}

	public struct Quaternion {
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity {
			get { return new Quaternion(0.0f, 0.0f, 0.0f, 1.0f); }
		}

		//! @brief Rotation by z, then x, then y degrees about the axes
		public static Quaternion Euler(float x, float y, float z) {
			return Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
		}

		private static Quaternion Axis(float ax, float ay, float az, float degrees) {
			double half = degrees * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
		}

		public static Quaternion Inverse(Quaternion q) {
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		//! @brief Turns a vector by the rotation
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0.0f) * Inverse(q);
			return new Vector3(r.x, r.y, r.z);
		}
	}

	public struct Ray {
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 origin, Vector3 direction) {
			this.origin = origin;
			this.direction = direction * (1.0f / direction.magnitude);
		}
	}
}
