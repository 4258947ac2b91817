// Stand-in for the Unity engine: not the engine, only the members that the project's code calls, and a plain
// frame loop (Engine) for whoever starts the program. It renders nothing; objects, components and time are kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		internal List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}
}

namespace UnityEngine.UI
{
	public class Image : Component { public Color color = Color.white; public Sprite sprite; }
	public class Text : Component { public string text = ""; }
	public class CanvasGroup : Component { public float alpha = 1.0f; public bool interactable = true; }

	public class Button : Component
	{
		public Events.UnityEvent onClick = new Events.UnityEvent();

		internal override Component Clone(GameObject owner)
		{
			Button copy = (Button)base.Clone(owner);
			copy.onClick = new Events.UnityEvent();
			copy.onClick.calls.AddRange(onClick.calls);
			return copy;
		}
	}
}

namespace UnityEngine
{
	// Unity's frame loop: Step lets time pass in frames of Time.deltaTime; touch and keyDown hold for one frame.
	public static class Engine
	{
		public static float time;
		public static Touch? touch;
		public static KeyCode? keyDown;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<(MonoBehaviour behaviour, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
		static List<(IEnumerator routine, float at)> coroutines = new List<(IEnumerator, float)>();

		public static void Reset()
		{
			objects.Clear();
			invokes.Clear();
			coroutines.Clear();
			time = 0;
			touch = null;
			keyDown = null;
			QualitySettings.shadows = ShadowQuality.All;
		}

		public static void Step(float seconds)
		{
			for (float passed = 0; passed < seconds - 0.001f; passed += Time.deltaTime)
				Frame();
		}

		static void Frame()
		{
			time += Time.deltaTime;
			MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
			foreach (MonoBehaviour b in live.Where(b => !b.awoken)) { b.awoken = true; b.Call("Awake"); }
			foreach (MonoBehaviour b in live.Where(b => !b.started)) { b.started = true; b.Call("Start"); }
			// FixedUpdate runs once per frame here, just before Update, while Unity runs it on its
			// own fixed timestep.
			foreach (string method in new[] { "FixedUpdate", "Update" })
				foreach (MonoBehaviour b in live.Where(b => b.gameObject.activeInHierarchy))
					b.Call(method);
			foreach (var due in invokes.Where(i => i.at <= time).ToArray())
			{
				invokes.Remove(due);
				due.behaviour.Call(due.method);
			}
			foreach (var due in coroutines.Where(c => c.at <= time).ToArray())
			{
				coroutines.Remove(due);
				Resume(due.routine);
			}
			touch = null;
			keyDown = null;
		}

		internal static void Resume(IEnumerator routine)
		{
			if (routine.MoveNext())
				coroutines.Add((routine, time + (routine.Current is WaitForSecondsRealtime wait ? wait.waitTime : 0)));
		}
	}

	public class Object
	{
		public string name;

		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			GameObject copy = Copy(original, parent);
			copy.name += "(Clone)";
			return copy;
		}

		static GameObject Copy(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
			copy.components = original.components.Select(c => c.Clone(copy)).ToList();
			copy.transform.SetParent(parent);
			foreach (Transform child in original.transform)
				Copy(child.gameObject, copy.transform);
			return copy;
		}

		/// <summary>
		/// Removal happens at once here, while Unity destroys objects at the end of the frame.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is Component component)
				component.gameObject.components.Remove(component);
			else if (obj is GameObject gameObject)
			{
				gameObject.transform.SetParent(null);
				gameObject.activeSelf = false;
				Forget(gameObject);
			}
		}

		static void Forget(GameObject gameObject)
		{
			Engine.objects.Remove(gameObject);
			foreach (Transform child in gameObject.transform)
				Forget(child.gameObject);
		}

		// The components of type T on the scene's active objects.
		public static T[] FindObjectsOfType<T>() where T : Component
		{
			return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		public int layer;
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject(string name)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			Engine.objects.Add(this);
		}

		/// <summary>
		/// No OnEnable or OnDisable is sent here, unlike Unity; a behaviour whose Awake has not run
		/// gets it on the next frame.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		// A RectTransform takes the place of the Transform: add it before the object gets a parent.
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			if (component is Transform)
				components[0] = component;
			else
				components.Add(component);
			return component;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
				behaviour.Call(methodName, value == null ? new object[0] : new[] { value });
		}

		public static GameObject Find(string name)
		{
			return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		internal virtual Component Clone(GameObject owner)
		{
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		internal override Component Clone(GameObject owner)
		{
			MonoBehaviour copy = (MonoBehaviour)base.Clone(owner);
			copy.awoken = copy.started = false;
			return copy;
		}

		// Calls this behaviour's method of that name and count of arguments, private or inherited, as Unity's messages do.
		internal object Call(string methodName, params object[] args)
		{
			for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (method.Name == methodName && method.GetParameters().Length == args.Length)
						return method.Invoke(this, args);
			return null;
		}

		public void Invoke(string methodName, float time) { Engine.invokes.Add((this, methodName, Engine.time + time)); }
		public void CancelInvoke(string methodName) { Engine.invokes.RemoveAll(i => i.behaviour == this && i.method == methodName); }
		public void StartCoroutine(string methodName) { Engine.Resume((IEnumerator)Call(methodName)); }
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 position, localPosition, localEulerAngles, localScale = Vector3.one;

		internal override Component Clone(GameObject owner)
		{
			Transform copy = (Transform)base.Clone(owner);
			copy.children = new List<Transform>();
			copy.parent = null;
			return copy;
		}

		public void SetParent(Transform newParent)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}

		public Transform Find(string childName) { return children.Find(c => c.gameObject.name == childName); }
		public Transform GetChild(int index) { return children[index]; }
		public int childCount { get { return children.Count; } }
		// Loops over a copy, so that children may be destroyed while looping.
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform { public Vector2 sizeDelta; }

	public static class RectTransformUtility
	{
		// True for a point inside the rect, centered on its position.
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			// The camera is ignored and the position is treated as the rect's center, with
			// sizeDelta as its full size, while Unity uses the camera, pivot and anchors.
			return Math.Abs(screenPoint.x - rect.position.x) <= rect.sizeDelta.x / 2 && Math.Abs(screenPoint.y - rect.position.y) <= rect.sizeDelta.y / 2;
		}
	}

	public class Camera : Component
	{
		/// <summary>
		/// Returns the point unchanged, while Unity maps it through the camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
	}

	public class Renderer : Component { public Material material; }
	public class Texture : Object { }
	public class Sprite : Object { }

	public class Material : Object
	{
		public Texture mainTexture;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color color) ? color : Color.white; }
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
	}

	public static class Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }
		public static float Clamp01(float value) { return Clamp(value, 0, 1); }

		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3 - 2 * t);
			return from + (to - from) * t;
		}
	}

	/// <summary>
	/// A fixed 0.02 s per frame, while Unity measures each frame's real duration.
	/// </summary>
	public static class Time { public static float deltaTime = 0.02f; }

	public struct Touch { public Vector2 position, deltaPosition; }
	public enum KeyCode { Escape }

	public static class Input
	{
		public static int touchCount { get { return Engine.touch.HasValue ? 1 : 0; } }
		public static Touch GetTouch(int index) { return Engine.touch.Value; }
		public static bool GetKeyDown(KeyCode key) { return Engine.keyDown == key; }
	}

	public enum ShadowQuality { Disable, All }
	public static class QualitySettings { public static ShadowQuality shadows = ShadowQuality.All; }

	/// <summary>
	/// Frees nothing here, unlike Unity.
	/// </summary>
	public static class Resources { public static void UnloadUnusedAssets() { } }

	public class WaitForSecondsRealtime
	{
		public float waitTime;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public class HideInInspectorAttribute : Attribute { }
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}
}
