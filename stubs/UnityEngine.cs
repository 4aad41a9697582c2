// Stand-in for the Unity engine (UnityEngine, 4.x scripting API). Not Unity: only the members the
// game's scripts call, written from those calls, plus what the host (example/, tests/) needs to play
// the engine's part: build a scene, send Start and frames, hold a key, move the clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum KeyCode { Escape }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum TextureFormat { RGB24 }
	public class SerializeField : Attribute { }

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public override string ToString() { return string.Format("({0:0.##}, {1:0.##}, {2:0.##})", x, y, z); }
	}

	public struct Quaternion { public static Quaternion identity { get { return new Quaternion(); } } }

	public static class Mathf { public static float Floor(float f) { return (float)Math.Floor(f); } }

	public static class Random
	{
		static System.Random random = new System.Random();
		/// <summary>
		/// NextDouble never reaches 1, so this gives [0, 1), while Unity's Random.value includes 1.
		/// </summary>
		public static float value { get { return (float)random.NextDouble(); } }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
	}

	public static class Screen
	{
		/// <summary>
		/// These are fixed at 1024 by 768 and can be written, unlike Unity, where they follow the
		/// real screen and are read-only.
		/// </summary>
		public static int width = 1024, height = 768;
	}

	public static class Input
	{
		// Keys the host holds down for the current frame.
		public static HashSet<KeyCode> held = new HashSet<KeyCode>();
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
	}

	public static class Time
	{
		static Stopwatch clock = Stopwatch.StartNew();
		static double skipped;
		/// <summary>
		/// Unlike Unity's, this clock runs ahead of real time by everything passed to Advance.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)(clock.Elapsed.TotalSeconds + skipped); } }
		// Moves the clock on instead of waiting (coroutine waits, the host's "wait").
		public static void Advance(float seconds) { skipped += seconds; }
	}

	public static class Application
	{
		/// <summary>
		/// This gives the working directory, where Unity gives a per-platform app folder, so
		/// PlayerPrefs.txt and the game's files land there.
		/// </summary>
		public static string persistentDataPath { get { return Directory.GetCurrentDirectory(); } }
		public static int loadedLevel = -1;
		public static string loadedLevelName = "";
		public static bool hasQuit;
		/// <summary>
		/// These only record the level and log it; no scene loads and the current objects stay,
		/// whereas Unity replaces them.
		/// </summary>
		public static void LoadLevel(int index) { loadedLevel = index; loadedLevelName = ""; Debug.Log("Application.LoadLevel(" + index + ")"); }
		public static void LoadLevel(string name) { loadedLevel = -1; loadedLevelName = name; Debug.Log("Application.LoadLevel(\"" + name + "\")"); }
		/// <summary>
		/// Only sets hasQuit, which the example's loop checks; Unity ends the player.
		/// </summary>
		public static void Quit() { hasQuit = true; Debug.Log("Application.Quit()"); }
	}

	// Saved in PlayerPrefs.txt in persistentDataPath, one key=value a line: read on first use, written by Save.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, string>();
					if (System.IO.File.Exists(File))
						foreach (string line in System.IO.File.ReadAllLines(File))
						{
							string[] pair = line.Split('=', 2);
							if (pair.Length == 2)
								prefs[pair[0]] = pair[1].Replace("\\n", "\n");
						}
				}
				return prefs;
			}
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
		public static void DeleteAll() { Prefs.Clear(); }
		public static int GetInt(string key) { int i; int.TryParse(GetString(key), out i); return i; }
		public static float GetFloat(string key)
		{
			float f;
			float.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
			return f;
		}
		public static string GetString(string key) { string s; return Prefs.TryGetValue(key, out s) ? s : ""; }
		public static void SetInt(string key, int value) { Prefs[key] = value.ToString(); }
		public static void SetFloat(string key, float value) { Prefs[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		/// <summary>
		/// Only Save writes the file here, while Unity also writes PlayerPrefs when the app quits.
		/// </summary>
		public static void Save() { System.IO.File.WriteAllLines(File, Prefs.Select(p => p.Key + "=" + p.Value.Replace("\n", "\\n"))); }
	}

	public class Object
	{
		public virtual string name { get; set; }

		// Clones the original's whole object into the scene and returns the clone's counterpart of original.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = source.Clone();
			copy.name += "(Clone)";
			copy.transform.position = position;
			return original is GameObject ? copy : copy.components[source.components.IndexOf((Component)original)];
		}
	}

	public class GameObject : Object
	{
		// Every object of the one scene; the host empties it between runs.
		public static List<GameObject> scene = new List<GameObject>();
		public string tag = "Untagged";
		public Transform transform;
		public List<Component> components = new List<Component>();
		// A prefab root: outside the scene, as are its children; Find doesn't see them.
		public bool isPrefab;
		bool active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			scene.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !isPrefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) { active = value; }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }

		// By name, or by a path from a root object down through its children ("A/B/C").
		public static GameObject Find(string name)
		{
			string[] path = name.Split('/');
			GameObject found = scene.FirstOrDefault(g => g.name == path[0] && g.activeInHierarchy && (path.Length == 1 || g.transform.parent == null));
			for (int i = 1; i < path.Length && found != null; i++)
			{
				Transform child = found.transform.FindChild(path[i]);
				found = child != null && child.gameObject.activeInHierarchy ? child.gameObject : null;
			}
			return found;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
			{
				MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
				if (method == null)
					continue;
				received = true;
				object result = method.Invoke(behaviour, method.GetParameters().Length == 1 ? new[] { value } : null);
				if (result is IEnumerator)
					behaviour.StartCoroutine((IEnumerator)result);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal GameObject Clone()
		{
			GameObject copy = new GameObject(name) { tag = tag, active = active };
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			copy.transform.eulerAngles = transform.eulerAngles;
			foreach (Component component in components.Skip(1))
			{
				Component c = component.Copy();
				c.gameObject = copy;
				copy.components.Add(c);
			}
			foreach (Transform child in transform.children)
			{
				Transform t = child.gameObject.Clone().transform;
				t.parent = copy.transform;
				t.localPosition = child.localPosition;
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		internal Component Copy() { return (Component)MemberwiseClone(); }
	}

	// Translation only: world position = parent's world position + localPosition.
	public class Transform : Component
	{
		public Vector3 localPosition, eulerAngles, localScale = Vector3.one;
		public List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				position = world;
			}
		}

		public Transform FindChild(string name) { return children.FirstOrDefault(c => c.name == name); }
	}

	public class Renderer : Component { public bool enabled = true; }
	public class TextMesh : Component { public string text = ""; }

	public class MonoBehaviour : Component
	{
		public static void print(object message) { Debug.Log(message); }

		// Runs the routine to its end at once: a wait moves the clock on (passes in real time while a
		// download is under way), a nested routine runs in turn.
		public void StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext())
			{
				if (routine.Current is WaitForSeconds && !WWW.Await(((WaitForSeconds)routine.Current).seconds))
					Time.Advance(((WaitForSeconds)routine.Current).seconds);
				else if (routine.Current is IEnumerator)
					StartCoroutine((IEnumerator)routine.Current);
			}
		}
	}

	public class WaitForSeconds
	{
		public float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Texture : Object { }

	// Keeps the image's bytes; nothing decodes them, as the renderer is not rebuilt.
	public class Texture2D : Texture
	{
		byte[] bytes = new byte[0];
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }
		/// <summary>
		/// This always returns true and keeps the bytes as given; Unity decodes PNG or JPG, resizes
		/// the texture and returns false for data it can't read. EncodeToPNG here returns the same
		/// bytes.
		/// </summary>
		public bool LoadImage(byte[] data) { bytes = data; return true; }
		public byte[] EncodeToPNG() { return bytes; }
	}

	// A real HTTP fetch, run in the background as the engine does: nothing can be read before isDone.
	public class WWW
	{
		static List<Task> fetching = new List<Task>();
		Task fetch;
		string failure, body;
		byte[] bytes = new byte[0];

		public WWW(string url)
		{
			fetch = Task.Run(() =>
			{
				try
				{
					using (HttpClient client = new HttpClient())
					{
						HttpResponseMessage response = client.GetAsync(url).Result;
						bytes = response.Content.ReadAsByteArrayAsync().Result;
						body = System.Text.Encoding.UTF8.GetString(bytes);
						if (!response.IsSuccessStatusCode)
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e)
				{
					failure = e.GetBaseException().Message;
				}
			});
			lock (fetching)
				fetching.Add(fetch);
		}

		public bool isDone { get { return fetch.IsCompleted; } }
		public string error { get { return isDone ? failure : null; } }
		public string text { get { Done(); return body; } }

		public Texture2D texture
		{
			get
			{
				Done();
				Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false);
				t.LoadImage(bytes);
				return t;
			}
		}

		void Done()
		{
			if (!isDone)
				throw new InvalidOperationException("WWW: the download is not done yet");
		}

		// A coroutine's wait while a fetch is under way passes in real time, up to the fetch's end.
		internal static bool Await(float seconds)
		{
			Task[] open;
			lock (fetching)
			{
				fetching.RemoveAll(t => t.IsCompleted);
				open = fetching.ToArray();
			}
			if (open.Length > 0)
				Task.WaitAny(open, TimeSpan.FromSeconds(seconds));
			return open.Length > 0;
		}
	}
}
