// Stand-in for the Unity engine, written for this project: scene objects, time, audio and logging,
// with no renderer, editor or sound behind them. The host program runs the frame loop itself.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal static List<GameObject> s_scene = new List<GameObject>();

		public string name;

		public static implicit operator bool(Object obj) => obj != null;

		// Game objects and components alike.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject obj in s_scene.ToArray())
			{
				if (obj is T self)
				{
					found.Add(self);
				}
				found.AddRange(obj.GetComponents<T>());
			}
			return found.ToArray();
		}
	}

	public static class Application
	{
		// There are no scene files: every level loaded is empty.
		public static void LoadLevel(string name) => Object.s_scene.Clear();
	}

	public class GameObject : Object
	{
		private List<Component> m_components = new List<Component>();

		public Transform transform;
		public int layer;
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			s_scene.Add(this);
		}

		public Rigidbody rigidbody => GetComponent<Rigidbody>();

		public void SetActive(bool value) => activeSelf = value;

		/// <summary>
		/// Matches inactive objects too, unlike Unity's GameObject.Find, which returns only active
		/// ones.
		/// </summary>
		public static GameObject Find(string name) => s_scene.Find(obj => obj.name == name);

		/// <summary>
		/// Runs no Awake here, unlike Unity, which calls Awake on a newly added script at once;
		/// Program sends Awake itself.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			m_components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			T[] found = GetComponents<T>();
			return found.Length > 0 ? found[0] : null;
		}

		internal T[] GetComponents<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Component component in m_components)
			{
				if (component is T match)
				{
					found.Add(match);
				}
			}
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>(GetComponents<T>());
			foreach (Transform child in transform.m_children)
			{
				found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			}
			return found.ToArray();
		}

		// Calls the method, public or private, on each component that has one.
		public void SendMessage(string methodName)
		{
			// A message no component handles passes silently here; Unity's SendMessage by default
			// logs an error for it.
			foreach (Component component in m_components.ToArray())
			{
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
				method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	public class MonoBehaviour : Component
	{
	}

	// Holds its place relative to its parent; position and rotation are the world's.
	public class Transform : Component
	{
		internal List<Transform> m_children = new List<Transform>();
		private Transform m_parent;
		private Quaternion m_localRotation = Quaternion.identity;

		public Vector3 localPosition;

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				m_parent?.m_children.Remove(this);
				m_parent = value;
				m_parent?.m_children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition; }
			set { localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 localEulerAngles => m_localRotation.eulerAngles;

		public Transform FindChild(string name) => m_children.Find(child => child.gameObject.name == name);

		// About the world axis through this transform's own position.
		public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle, axis) * rotation;
	}

	public class Camera : Component
	{
		public static Camera main
		{
			get
			{
				// Takes the first camera found, where Unity's Camera.main takes the first enabled
				// one tagged MainCamera.
				Camera[] cameras = FindObjectsOfType<Camera>();
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}
	}

	public static class Time
	{
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	public class ScriptableObject : Object
	{
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output here; Unity sends it to its own console and log.
		/// </summary>
		public static void Log(object message) => Console.WriteLine(message);
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
