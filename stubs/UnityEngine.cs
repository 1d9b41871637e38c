// Plain stand-in for the Unity engine (UnityEngine), not the engine: only the members that funzioni.cs calls,
// plus the setters and the frame step that the example uses to play Unity's part. It keeps a scene of named
// objects, an orthographic camera and the coroutines; nothing is drawn, and AudioSource only prints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;

		/// <summary>
		/// Removes a GameObject at once, and a component not at all. Unity delays destruction until
		/// after the current Update and also destroys components.
		/// </summary>
		public static void Destroy(Object obj) {
			GameObject.scene.Remove(obj as GameObject);
		}

		/// <summary>
		/// Makes a bare object with only the name and position. Unity clones every component of the
		/// original.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject copia = new GameObject(original.name);
			copia.transform.position = position;
			return copia;
		}
	}

	public class GameObject : Object {
		public static List<GameObject> scene = new List<GameObject>();
		public Transform transform;
		public string tag;
		private List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}

		public static GameObject Find(string name) {
			return scene.Find(o => o.name == name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return scene.FindAll(o => o.tag == tag).ToArray();
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component {
			foreach (Component component in components) {
				if (component is T) {
					return (T)component;
				}
			}
			return null;
		}

		/// <summary>
		/// A name that no MonoBehaviour has does nothing here. Unity logs an error for a message
		/// with no receiver.
		/// </summary>
		public void SendMessage(string methodName) {
			foreach (Component component in components.ToArray()) {
				MethodInfo metodo = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (component is MonoBehaviour && metodo != null) {
					metodo.Invoke(component, null);
				}
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Transform parent;
	}

	public class Collider : Component {
	}

	public class MonoBehaviour : Component {
		public static List<KeyValuePair<float, IEnumerator>> coroutines = new List<KeyValuePair<float, IEnumerator>>();

		public void StartCoroutine(IEnumerator routine) {
			riprendi(routine);
		}

		private static void riprendi(IEnumerator routine) {
			if (routine.MoveNext()) {
				// Every yielded value must be a WaitForSeconds; yield return null throws here,
				// whereas Unity waits one frame.
				coroutines.Add(new KeyValuePair<float, IEnumerator>(Time.time + ((WaitForSeconds)routine.Current).seconds, routine));
			}
		}

		// The frame step: resumes, after Update, the coroutines whose wait ended before this frame.
		public static void RunCoroutines() {
			foreach (KeyValuePair<float, IEnumerator> coroutine in coroutines.ToArray()) {
				if (coroutine.Key < Time.time) {
					coroutines.Remove(coroutine);
					riprendi(coroutine.Value);
				}
			}
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}

	public class WaitForSeconds {
		public float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public class AudioSource : Component {
		public void Play() {
			Console.WriteLine("play " + name);
		}

		public void Stop() {
		}
	}

	public class Camera : Component {
		public float orthographicSize;

		/// <summary>
		/// With no object tagged MainCamera this throws, where Unity returns null.
		/// </summary>
		public static Camera main { get { return GameObject.FindGameObjectsWithTag("MainCamera")[0].GetComponent<Camera>(); } }

		private float unita { get { return orthographicSize * 2 / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			Vector3 centro = transform.position;
			return new Vector3(centro.x + (position.x - Screen.width / 2.0f) * unita, centro.y + (position.y - Screen.height / 2.0f) * unita, centro.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 centro = transform.position;
			return new Vector3((position.x - centro.x) / unita + Screen.width / 2.0f, (position.y - centro.y) / unita + Screen.height / 2.0f, position.z - centro.z);
		}

		public Ray ScreenPointToRay(Vector3 position) {
			return new Ray { origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0)) };
		}
	}

	public struct Ray {
		public Vector3 origin;
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public static class Physics {
		// The collider that the example puts under the pointer: there is no geometry to hit.
		public static Collider underPointer;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit { collider = underPointer };
			return underPointer != null;
		}
	}

	public static class Input {
		public static Vector3 mousePosition;
		public static bool buttonDown, button, buttonUp;

		public static bool GetMouseButtonDown(int numero) { return numero == 0 && buttonDown; }
		public static bool GetMouseButton(int numero) { return numero == 0 && button; }
		public static bool GetMouseButtonUp(int numero) { return numero == 0 && buttonUp; }
	}

	public static class Screen {
		public static int width, height;
	}

	public static class Time {
		public static float deltaTime, time;
	}

	public static class Application {
		public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ear");
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	public static class Mathf {
		public static float Abs(float f) { return Math.Abs(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
	}

	public struct Vector3 {
		public float x, y, z;
		public static readonly Vector3 zero = new Vector3(0, 0, 0);

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Math.Clamp(t, 0f, 1f);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Exact comparison. Unity's == treats vectors within about 1e-5 as equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Quaternion {
		public static readonly Quaternion identity = new Quaternion();
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Bounds {
		public Vector3 min, max;
	}
}
