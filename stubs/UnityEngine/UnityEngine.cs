// Stand-in for the Unity engine, the host the scripts run in: not Unity. It holds the members that
// the game's scripts, the example and the tests call, and a player loop of one physics tick a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

  public class Object {
    public string name;

    /// <summary>
    /// Clones a GameObject with its components and children; references to parts of the original
    /// are pointed at the clone's own parts.
    /// </summary>
    public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
      var map = new Dictionary<Object, Object> ();
      var clone = ((GameObject) original).Clone (null, map);
      clone.name += "(Clone)";
      foreach (var c in map.Values.OfType<Component> ()) {
        for (var t = c.GetType (); t != typeof (Component); t = t.BaseType) {
          foreach (var f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
            if (f.GetValue (c) is Object o && map.TryGetValue (o, out var part)) {
              f.SetValue (c, part);
            }
          }
        }
      }
      clone.transform.position = position;
      clone.transform.rotation = rotation;
      return clone;
    }

    public static T FindObjectOfType<T> () {
      return Engine.objects.SelectMany (o => o.components).OfType<T> ().FirstOrDefault ();
    }

    public static void Destroy (Object obj) {
      Engine.objects.Remove ((GameObject) obj);
    }
  }

  public class GameObject : Object {
    public GameObject parent;
    public Transform transform;
    internal List<Component> components = new List<Component> ();
    List<GameObject> children = new List<GameObject> ();

    /// <summary>
    /// A new object is live in the loaded level, unless it is an asset (a prefab) or the child of one.
    /// </summary>
    public GameObject (string name, GameObject parent = null, bool asset = false) {
      this.name = name;
      this.parent = parent;
      parent?.children.Add (this);
      transform = AddComponent<Transform> ();
      if (parent == null ? !asset : Engine.objects.Contains (parent)) {
        Engine.objects.Add (this);
      }
    }

    public T AddComponent<T> () where T : Component, new () {
      var c = new T { gameObject = this };
      components.Add (c);
      return c;
    }

    public T GetComponent<T> () {
      return components.OfType<T> ().FirstOrDefault ();
    }

    internal GameObject Clone (GameObject parent, Dictionary<Object, Object> map) {
      var go = (GameObject) MemberwiseClone ();
      map[this] = go;
      go.parent = parent;
      Engine.objects.Add (go);
      go.components = components.Select (c => c.CopyTo (go, map)).ToList ();
      go.transform = go.GetComponent<Transform> ();
      go.children = children.Select (child => child.Clone (go, map)).ToList ();
      return go;
    }
  }

  public class Component : Object {
    public GameObject gameObject;

    public Transform transform => gameObject.transform;

    public T GetComponent<T> () {
      return gameObject.GetComponent<T> ();
    }

    internal Component CopyTo (GameObject go, Dictionary<Object, Object> map) {
      var c = (Component) MemberwiseClone ();
      c.gameObject = go;
      map[this] = c;
      return c;
    }
  }

  /// <summary>
  /// A child's position is kept relative to its parent, so it moves with it.
  /// </summary>
  public class Transform : Component {
    Vector3 local;
    public Quaternion rotation;

    Vector3 origin => gameObject.parent?.transform.position ?? default;

    public Vector3 position {
      get => origin + local;
      set => local = value - origin;
    }
  }

  public class MonoBehaviour : Component {
    /// <summary>
    /// Runs the routine to its first yield at once; the player loop resumes it when it is due.
    /// </summary>
    public void StartCoroutine (IEnumerator routine) {
      Engine.Step (this, routine);
    }

    public static void print (object message) {
      Console.WriteLine (message);
    }
  }

  public class WaitForSeconds {
    internal float seconds;

    public WaitForSeconds (float seconds) {
      this.seconds = seconds;
    }
  }

  public class SpriteRenderer : Component {
    public Sprite sprite;
    public Color color = Color.white;
  }

  /// <summary>
  /// The speaker's stand-in: each play writes a line naming the clip.
  /// </summary>
  public class AudioSource : Component {
    public AudioClip clip;

    public void Play () {
      PlayOneShot (clip);
    }

    public void PlayOneShot (AudioClip clip) {
      Console.WriteLine ("(sound) " + clip.name);
    }
  }

  /// <summary>
  /// A blank placeholder, named for what it shows.
  /// </summary>
  public class Sprite : Object {
    public Sprite (string name) {
      this.name = name;
    }
  }

  public class AudioClip : Object {
    public AudioClip (string name) {
      this.name = name;
    }
  }

  public record struct Vector3 (float x, float y, float z) {
    public static Vector3 up => new Vector3 (0, 1, 0);
    public static Vector3 operator * (Vector3 v, float f) => new Vector3 (v.x * f, v.y * f, v.z * f);
    public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
  }

  public struct Quaternion {
  }

  public record struct Color (float r, float g, float b, float a) {
    public static Color clear => new Color (0, 0, 0, 0);
    public static Color white => new Color (1, 1, 1, 1);
  }

  public enum KeyCode {
    None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
  }

  public static class Input {
    public static bool anyKey => Engine.down.Count > 0;

    public static bool GetKeyDown (KeyCode key) {
      return Engine.down.Contains (key) && !Engine.before.Contains (key);
    }
  }

  public static class Time {
    public static float deltaTime => fixedDeltaTime;
    public static float fixedDeltaTime => 0.02f;
  }

  public static class Random {
    static System.Random random = new System.Random ();

    public static int Range (int min, int max) {
      return random.Next (min, max);
    }

    public static float Range (float min, float max) {
      return min + (max - min) * random.Next (0x1000001) / 0x1000000;
    }
  }

  public static class Mathf {
    public static int Max (int a, int b) => Math.Max (a, b);
    public static int FloorToInt (float f) => (int) Math.Floor (f);
  }

  public static class Debug {
    public static void Log (object message) => Console.WriteLine (message);
    public static void LogWarning (object message) => Console.WriteLine (message);
  }

  public class HeaderAttribute : Attribute {
    public HeaderAttribute (string header) {
    }
  }

  public class RangeAttribute : Attribute {
    public RangeAttribute (float min, float max) {
    }
  }

  public static class Application {
    public static void LoadLevel (int index) {
      Engine.pending = index;
    }
  }

  /// <summary>
  /// The host's side: the levels it can build, the live objects of the loaded one, and the player
  /// loop, called once per frame with the keys down in it.
  /// </summary>
  public static class Engine {
    public static readonly List<Action> levels = new List<Action> ();
    public static readonly List<GameObject> objects = new List<GameObject> ();
    internal static HashSet<KeyCode> down = new HashSet<KeyCode> (), before = down;
    internal static int? pending;
    static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour> ();
    static readonly List<(MonoBehaviour owner, IEnumerator routine, int due)> routines = new ();
    static int frame;

    public static void Load (int level) {
      objects.Clear ();
      routines.Clear ();
      started.Clear ();
      levels[level] ();
    }

    public static void Frame (params KeyCode[] keys) {
      frame++;
      before = down;
      down = new HashSet<KeyCode> (keys);
      List<MonoBehaviour> fresh;
      while ((fresh = Behaviours ().Where (b => !started.Contains (b)).ToList ()).Count > 0) {
        started.UnionWith (fresh);
        Call (fresh, "Awake");
        Call (fresh, "Start");
      }
      Call (Behaviours (), "FixedUpdate");
      Call (Behaviours (), "Update");
      foreach (var r in routines.Where (r => r.due <= frame).ToList ()) {
        routines.Remove (r);
        if (objects.Contains (r.owner.gameObject)) {
          Step (r.owner, r.routine);
        }
      }
      if (pending is int level) {
        pending = null;
        Load (level);
      }
    }

    internal static void Step (MonoBehaviour owner, IEnumerator routine) {
      if (routine.MoveNext ()) {
        float seconds = routine.Current is WaitForSeconds wait ? wait.seconds : 0;
        routines.Add ((owner, routine, frame + Math.Max (1, (int) Math.Ceiling (seconds / Time.deltaTime - 0.001))));
      }
    }

    static List<MonoBehaviour> Behaviours () {
      return objects.SelectMany (o => o.components).OfType<MonoBehaviour> ().ToList ();
    }

    /// <summary>
    /// Magic methods are found by name, public or not; a behaviour gone in the meantime is skipped.
    /// </summary>
    static void Call (List<MonoBehaviour> behaviours, string method) {
      foreach (var b in behaviours.Where (b => started.Contains (b)).ToList ()) {
        if (objects.Contains (b.gameObject)) {
          b.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (b, null);
        }
      }
    }
  }
}
