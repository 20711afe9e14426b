// Stand-in for the Unity engine, the host of the game's scripts: the members that they call, under
// their Unity names, and a plain loop (Engine) that plays the host's part: fixed steps, messages,
// a simple physics with no collision response, overlap checks for triggers and collisions, Invoke
// and coroutines, prefabs, Instantiate and Destroy, and scenes built in code. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
#pragma warning disable 660, 661

namespace UnityEngine
{
	public class HideInInspector : Attribute {}

	public enum ForceMode { Acceleration, VelocityChange }

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		// Both ends are in.
		public static float Range(float min, float max) { return min + (max - min) * random.Next(0x1000001) / 0x1000000; }
		// The upper end is out.
		public static int Range(int min, int max) { return random.Next(min, max); }
	}

	public static class Mathf
	{
		public const float Rad2Deg = 57.29578f;
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public void Set(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
			Vector3 toTarget = target - current;
			float distance = toTarget.magnitude;
			return distance <= maxDistanceDelta ? target : current + toTarget / distance * maxDistanceDelta;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		// Turns about z, then x, then y, as Unity does.
		public static Quaternion Euler(Vector3 euler) {
			return Axis(0, 1, 0, euler.y) * Axis(1, 0, 0, euler.x) * Axis(0, 0, 1, euler.z);
		}

		static Quaternion Axis(float x, float y, float z, float degrees) {
			double half = degrees / Mathf.Rad2Deg / 2;
			float sin = (float)Math.Sin(half);
			return new Quaternion(x * sin, y * sin, z * sin, (float)Math.Cos(half));
		}

		internal static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Quaternion turned = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
			return new Vector3(turned.x, turned.y, turned.z);
		}
	}

	public struct Bounds
	{
		public Vector3 min, max;

		public Bounds(Vector3 center, Vector3 size) { min = center - size / 2; max = center + size / 2; }
	}

	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		// A destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) {
			bool aIsNull = (object)a == null || a.destroyed, bIsNull = (object)b == null || b.destroyed;
			return aIsNull || bIsNull ? aIsNull && bIsNull : (object)a == (object)b;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		/// <summary>
		/// Unlike Unity, which copies any Object and returns the copied component when given a
		/// component, this stub casts to GameObject, so a component throws InvalidCastException;
		/// Destroy below casts the same way, where Unity can remove a single component.
		/// </summary>
		public static Object Instantiate(Object original) { return Engine.Copy((GameObject)original); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject copy = Engine.Copy((GameObject)original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		// Takes the object out at the end of the step.
		public static void Destroy(Object obj) { Engine.destroyQueue.Add((GameObject)obj); }

		internal Object Clone() { return (Object)MemberwiseClone(); }
	}

	public class GameObject : Object
	{
		/// <summary>
		/// This stub accepts any string, while Unity throws when a tag not defined in the project
		/// is set.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		bool active = true;

		public GameObject() : this("New Game Object") {}

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Only the flag changes here; Unity would also call OnEnable or OnDisable on the object's
		/// behaviours.
		/// </summary>
		public void SetActive(bool value) { active = value; }
		public Collider collider { get { return GetComponent<Collider>(); } }

		// Runs Awake at once.
		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			// Here Awake runs at once even on an inactive object, and OnEnable is never sent;
			// Unity defers Awake until the object is active and then also calls OnEnable.
			if (component is MonoBehaviour) (component as MonoBehaviour).Send("Awake");
			return component;
		}

		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

		public static GameObject Find(string name) { return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy); }

		/// <summary>
		/// A tag that was never defined gives an empty array here, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray(); }
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
	}

	// Keeps its place and turn relative to its parent, so children move and turn with it.
	public class Transform : Component, IEnumerable
	{
		Vector3 localPosition;
		Quaternion localRotation = Quaternion.identity;
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }

		// Keeps the world position and rotation, as in Unity.
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float drag;
		Vector3 acceleration, velocityChange;

		public void AddForce(Vector3 force, ForceMode mode) {
			if (mode == ForceMode.Acceleration) acceleration += force;
			else velocityChange += force;
		}

		internal void Simulate(float deltaTime) {
			// No gravity is applied here, unlike a Unity Rigidbody, whose useGravity is on by
			// default.
			velocity = (velocity + acceleration * deltaTime + velocityChange) * Math.Max(0, 1 - drag * deltaTime);
			acceleration = velocityChange = Vector3.zero;
			transform.position += velocity * deltaTime;
		}
	}

	public abstract class Collider : Component
	{
		public bool isTrigger;
		public abstract Bounds bounds { get; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = new Vector3(1, 1, 1);
		/// <summary>
		/// The box is axis-aligned at the object's position: rotation is ignored and there is no
		/// center offset or scale, both of which Unity's bounds include.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.position, size); } }
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	// Keeps what it was last told to play; nothing is animated.
	public class Animator : Behaviour
	{
		public float speed = 1;
		public string state;
		public int layer;
		public float normalizedTime;

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime) {
			state = stateName;
			this.layer = layer;
			this.normalizedTime = normalizedTime;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying; } }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class SpriteRenderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		// Runs even while the behaviour is disabled, as in Unity.
		public void Invoke(string methodName, float time) { StartCoroutine(Call(methodName, time)); }

		IEnumerator Call(string methodName, float time) {
			yield return new WaitForSeconds(time);
			Send(methodName);
		}

		// Runs to its first yield at once; each yield waits for a WaitForSeconds.
		public void StartCoroutine(IEnumerator routine) {
			// Every yield must be a WaitForSeconds or the cast throws, while Unity also accepts
			// null and other yield instructions; nothing is returned here, where Unity returns a
			// Coroutine.
			if (routine.MoveNext()) Engine.routines.Add(Tuple.Create(this, routine, Time.time + ((WaitForSeconds)routine.Current).seconds));
		}

		// Calls the named method, private ones included; as in Unity, an error is logged and the loop goes on.
		internal void Send(string message, params object[] args) {
			MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null) return;
			try { method.Invoke(this, method.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		}
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; }

		// Ends the current scene at the end of the step, or at once between steps.
		public static void LoadLevel(string name) {
			Engine.levelToLoad = name;
			if (!Engine.stepping) Engine.Load();
		}
	}

	// The host's part: what Unity does beside the scripts. The start and the tests drive it.
	public static class Engine
	{
		public const float fixedDeltaTime = 0.02f;
		// The scene builders, by name, that Application.LoadLevel runs.
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<GameObject> destroyQueue = new List<GameObject>();
		internal static List<Tuple<MonoBehaviour, IEnumerator, float>> routines = new List<Tuple<MonoBehaviour, IEnumerator, float>>();
		internal static string levelToLoad;
		internal static bool stepping;
		static HashSet<Tuple<Collider, Collider>> contacts = new HashSet<Tuple<Collider, Collider>>();
		static int steps;

		// One fixed step: Start where due, FixedUpdate, physics and overlaps, Update, timers, then
		// destroys and a scene load.
		public static void Step() {
			stepping = true;
			// Unity calls Update once per rendered frame and FixedUpdate as often as fixed time
			// has passed; here each step runs one of each, so Time.time only moves in 0.02 s
			// steps.
			Time.time = ++steps * fixedDeltaTime;
			Send("Start");
			Send("FixedUpdate");
			foreach (Rigidbody body in Live<Rigidbody>()) body.Simulate(fixedDeltaTime);
			Touch();
			Send("Update");
			foreach (var routine in routines.ToList()) {
				if (Time.time < routine.Item3 || !routines.Remove(routine)) continue;
				if (!routine.Item1.destroyed) routine.Item1.StartCoroutine(routine.Item2);
			}
			foreach (GameObject go in destroyQueue) Remove(go);
			destroyQueue.Clear();
			stepping = false;
			if (levelToLoad != null) Load();
		}

		// Keeps an object out of the scene, to be copied by Instantiate.
		public static GameObject Prefab(GameObject go) {
			foreach (GameObject part in Tree(go)) objects.Remove(part);
			return go;
		}

		internal static void Load() {
			foreach (GameObject go in objects.ToList()) Remove(go);
			routines.Clear();
			contacts.Clear();
			Application.loadedLevelName = levelToLoad;
			levelToLoad = null;
			Debug.Log("LoadLevel " + Application.loadedLevelName);
			scenes[Application.loadedLevelName]();
		}

		// Copies an object with its children and components; references to its own parts point to
		// the copy's.
		internal static GameObject Copy(GameObject original) {
			var copies = new Dictionary<Object, Object>();
			foreach (GameObject part in Tree(original)) {
				GameObject copy = (GameObject)part.Clone();
				copy.components = part.components.Select(c => (Component)c.Clone()).ToList();
				copies[part] = copy;
				for (int i = 0; i < part.components.Count; i++) copies[part.components[i]] = copy.components[i];
				objects.Add(copy);
			}
			foreach (Object copy in copies.Values) {
				for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType) {
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object value = field.GetValue(copy);
						if (value is Object && copies.ContainsKey((Object)value)) field.SetValue(copy, copies[(Object)value]);
						if (value is List<Transform>) field.SetValue(copy, ((List<Transform>)value).Select(c => (Transform)copies[c]).ToList());
					}
				}
			}
			return (GameObject)copies[original];
		}

		static IEnumerable<GameObject> Tree(GameObject go) {
			return new[] { go }.Concat(go.transform.children.SelectMany(child => Tree(child.gameObject)));
		}

		static void Remove(GameObject go) {
			foreach (GameObject part in Tree(go).ToList()) {
				part.destroyed = true;
				part.components.ForEach(c => c.destroyed = true);
				objects.Remove(part);
			}
			go.transform.parent = null;
			routines.RemoveAll(routine => routine.Item1.destroyed);
		}

		static List<T> Live<T>() where T : Component {
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
		}

		static void Send(string message) {
			bool isStart = message == "Start";
			foreach (MonoBehaviour behaviour in Live<MonoBehaviour>()) {
				if (!behaviour.enabled || !behaviour.gameObject.activeInHierarchy || behaviour.started == isStart) continue;
				behaviour.started = true;
				behaviour.Send(message);
			}
		}

		// Colliders under different roots whose bounds overlap: OnTriggerEnter, Stay and Exit when
		// either is a trigger, else OnCollisionEnter, to both objects.
		static void Touch() {
			List<Collider> colliders = Live<Collider>();
			var touching = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++) {
				for (int j = i + 1; j < colliders.Count; j++) {
					Collider a = colliders[i], b = colliders[j];
					if (Root(a.transform) == Root(b.transform) || !Overlap(a.bounds, b.bounds)) continue;
					var pair = Tuple.Create(a, b);
					touching.Add(pair);
					// Unity sends these only when one of the two objects has a Rigidbody, and it
					// also sends OnCollisionStay and OnCollisionExit; here any overlap counts, and
					// collisions get only Enter.
					if (a.isTrigger || b.isTrigger) Tell(pair, contacts.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
					else if (!contacts.Contains(pair)) Tell(pair, "OnCollisionEnter");
				}
			}
			foreach (var pair in contacts) {
				if (!touching.Contains(pair) && (pair.Item1.isTrigger || pair.Item2.isTrigger)) Tell(pair, "OnTriggerExit");
			}
			contacts = touching;
		}

		static Transform Root(Transform t) { return t.parent == null ? t : Root(t.parent); }

		static bool Overlap(Bounds a, Bounds b) {
			return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
		}

		static void Tell(Tuple<Collider, Collider> pair, string message) {
			Tell(pair.Item1, pair.Item2, message);
			Tell(pair.Item2, pair.Item1, message);
		}

		static void Tell(Collider self, Collider other, string message) {
			if (self.destroyed || !self.gameObject.activeInHierarchy) return;
			object argument = message == "OnCollisionEnter" ? new Collision { gameObject = other.gameObject } : (object)other;
			foreach (MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList()) behaviour.Send(message, argument);
		}
	}
}
