// Stand-in for the Unity engine, written for this project: bodies move by their velocity and rays
// hit axis-aligned boxes. No gravity, collision response, joints or wheel simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 centerOfMass;
		public float mass = 1f;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force:			velocity += force * (Time.fixedDeltaTime / mass); break;
				case ForceMode.Acceleration:	velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse:			velocity += force * (1f / mass); break;
			}
		}

		public void MovePosition(Vector3 position) => transform.position = position;
		public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
	}

	public class WheelCollider : Component
	{
		public float motorTorque, brakeTorque, rpm, radius, suspensionDistance;
	}

	// Axis-aligned, around its transform's position plus center.
	public class BoxCollider : Component
	{
		public Vector3 center, size;
	}

	public struct RaycastHit
	{
		public float distance;
	}

	public static class Physics
	{
		// The nearest hit within maxDistance on the boxes of objects whose layer is in the mask.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = new RaycastHit();
			float nearest = float.PositiveInfinity;
			Vector3 dir = direction.normalized;

			foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
			{
				if ((layerMask & (1 << box.gameObject.layer)) == 0)
				{
					continue;
				}

				Vector3 center = box.transform.position + box.center;
				float near = 0f, far = maxDistance;
				if (Slab(origin.x, dir.x, center.x, box.size.x, ref near, ref far)
					&& Slab(origin.y, dir.y, center.y, box.size.y, ref near, ref far)
					&& Slab(origin.z, dir.z, center.z, box.size.z, ref near, ref far))
				{
					nearest = Math.Min(nearest, near);
				}
			}

			hit.distance = nearest;
			return nearest <= maxDistance;
		}

		// Narrows near..far to where the ray lies between the box's two faces on one axis.
		private static bool Slab(float origin, float dir, float center, float size, ref float near, ref float far)
		{
			float low = center - size / 2f - origin, high = center + size / 2f - origin;
			if (dir == 0f)
			{
				return low <= 0f && high >= 0f;
			}

			near = Math.Max(near, Math.Min(low / dir, high / dir));
			far = Math.Min(far, Math.Max(low / dir, high / dir));
			return near <= far;
		}

		public static void Simulate(float step)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				body.position = body.position + body.velocity * step;
			}
		}
	}

	public struct LayerMask
	{
		private static Dictionary<string, int> s_layers = new Dictionary<string, int>();

		// A name not yet known takes the next free user layer, from 8 on.
		public static int NameToLayer(string name)
		{
			if (!s_layers.TryGetValue(name, out int layer))
			{
				layer = 8 + s_layers.Count;
				s_layers[name] = layer;
			}
			return layer;
		}
	}
}
