// Stands in for the Unity engine, which can't be had here: the scene of GameObjects and their
// components, the Transform hierarchy, the scripts' lifecycle, coroutines, time and the frame loop.
// Written from what the game scripts and the start call; not the engine's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	//! @brief Base of every object in the scene
	public class Object {
		public string name;
		internal bool destroyed;

		//! @brief Clones a GameObject with its children and components, then wakes the clone
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			GameObject clone = ((GameObject)(Object)original).Clone(null);
			clone.name = original.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			foreach (Component c in clone.Tree().SelectMany(g => g.components)) {
				Engine.Awaken(c);
			}
			return (T)(Object)clone;
		}

		//! @brief Takes a GameObject and its children out of the scene
		public static void Destroy(Object obj) {
			GameObject gameObject = obj as GameObject;
			if (gameObject == null || gameObject.destroyed) {
				return;
			}
			gameObject.transform.SetParent(null, false);
			foreach (GameObject g in gameObject.Tree()) {
				g.destroyed = true;
				GameObject.scene.Remove(g);
				foreach (Component c in g.components) {
					c.destroyed = true;
					if (c.awake) {
						Engine.Call(c, "OnDestroy");
					}
				}
			}
		}

		//! @brief Components of type T on the objects active in the scene
		public static T[] FindObjectsOfType<T>() where T : Object {
			return GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();

		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; }

		//! @brief A new object joins the scene, active
		public GameObject(string name) {
			this.name = name;
			activeSelf = true;
			transform = Attach(new Transform());
			scene.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		//! @brief Adds a component; it wakes at the start of the next frame
		public T AddComponent<T>() where T : Component, new() {
			T component = Attach(new T());
			Engine.pending.Add(component);
			return component;
		}

		private T Attach<T>(T component) where T : Component {
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		//! @brief Activates or deactivates the object, enabling or disabling the scripts that it turns on or off
		public void SetActive(bool value) {
			List<GameObject> tree = Tree();
			bool[] was = tree.Select(g => g.activeInHierarchy).ToArray();
			activeSelf = value;
			for (int i = 0; i < tree.Count; i++) {
				if (tree[i].activeInHierarchy == was[i]) {
					continue;
				}
				foreach (Component c in tree[i].components.Where(c => c.awake).ToArray()) {
					Engine.Call(c, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		//! @brief Components of the object and its descendants that are active in the hierarchy, its own first
		public T[] GetComponentsInChildren<T>() {
			return Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}

		//! @brief The object and all its descendants, depth first
		internal List<GameObject> Tree() {
			List<GameObject> tree = new List<GameObject> { this };
			foreach (Transform child in transform.children) {
				tree.AddRange(child.gameObject.Tree());
			}
			return tree;
		}

		internal GameObject Clone(Transform parent) {
			GameObject copy = new GameObject(name) { activeSelf = activeSelf };
			copy.transform.SetParent(parent, false);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components.Where(c => !(c is Transform))) {
				Component d = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						f.SetValue(d, f.GetValue(c));
					}
				}
			}
			foreach (Transform child in transform.children) {
				child.gameObject.Clone(copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object {
		internal bool awake;
		internal bool started;

		public GameObject gameObject { get; internal set; }
		public Transform transform {
			get { return gameObject.transform; }
		}

		public T[] GetComponentsInChildren<T>() {
			return gameObject.GetComponentsInChildren<T>();
		}
	}

	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1.0f, 1.0f, 1.0f);

		public Transform parent { get; private set; }

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public void SetParent(Transform parent, bool worldPositionStays) {
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			if (this.parent != null) {
				this.parent.children.Remove(this);
			}
			this.parent = parent;
			if (parent != null) {
				parent.children.Add(this);
			}
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
			}
		}
	}

	public class Behaviour : Component {
	}

	public class MonoBehaviour : Behaviour {
		//! @brief Runs the routine up to its first yield, then on from the frame loop
		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine coroutine = new Coroutine { owner = this, routine = routine };
			Engine.Step(coroutine);
			if (!coroutine.done) {
				Engine.coroutines.Add(coroutine);
			}
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine) {
			routine.done = true;
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int frame;
		internal float resumeAt;
	}

	public sealed class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public static class Time {
		//! @brief Scaled seconds since the first frame
		public static float time { get; internal set; }
		public static float timeScale = 1.0f;
	}

	//! @brief The frame loop: what the engine runs between the scene's load and its end
	public static class Engine {
		internal static List<Component> pending = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		private static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		private static int frameCount;

		//! @brief Runs one frame of the given step: wakes new components, then Start, Update and the coroutines
		public static void Frame(float deltaTime) {
			frameCount++;
			Time.time += deltaTime * Time.timeScale;
			while (pending.Count > 0) {
				Component c = pending[0];
				pending.RemoveAt(0);
				Awaken(c);
			}
			MonoBehaviour[] scripts = Object.FindObjectsOfType<MonoBehaviour>().Where(c => c.awake).ToArray();
			foreach (MonoBehaviour c in scripts.Where(c => !c.started)) {
				c.started = true;
				Call(c, "Start");
			}
			foreach (MonoBehaviour c in scripts.Where(c => !c.destroyed && c.gameObject.activeInHierarchy)) {
				Call(c, "Update");
			}
			foreach (Coroutine coroutine in coroutines.ToArray()) {
				if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy) {
					coroutine.done = true;
				}
				else if (!coroutine.done && coroutine.frame < frameCount && Time.time >= coroutine.resumeAt) {
					Step(coroutine);
				}
			}
			coroutines.RemoveAll(coroutine => coroutine.done);
			Input.touches = new Touch[0];
		}

		internal static void Awaken(Component c) {
			if (c.destroyed || c.awake) {
				return;
			}
			c.awake = true;
			Call(c, "Awake");
			if (c.gameObject.activeInHierarchy) {
				Call(c, "OnEnable");
			}
		}

		internal static void Step(Coroutine coroutine) {
			coroutine.frame = frameCount;
			try {
				coroutine.done = !coroutine.routine.MoveNext();
			}
			catch (Exception e) {
				coroutine.done = true;
				Console.Error.WriteLine(e);
			}
			WaitForSeconds wait = coroutine.done ? null : coroutine.routine.Current as WaitForSeconds;
			coroutine.resumeAt = wait == null ? 0.0f : Time.time + wait.seconds;
		}

		//! @brief Calls a script's message method by name, public or not; an exception is logged, as the engine does
		internal static void Call(Component c, string message) {
			Type type = c.GetType();
			MethodInfo method;
			if (!messages.TryGetValue((type, message), out method)) {
				for (Type t = type; method == null && t != null; t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				messages[(type, message)] = method;
			}
			try {
				method?.Invoke(c, null);
			}
			catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
			}
		}
	}
}
