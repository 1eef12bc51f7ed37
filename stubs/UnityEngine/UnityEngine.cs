// Stand-in for the game engine that the scripts in src/ are written for. It is not the engine: it
// holds only the members that src/ and the program's start (src/Player.cs) call, runs the scripts'
// callbacks frame by frame as the engine would, and prints what a frame shows instead of rendering it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null);
		}

		internal Object copy()
		{
			return (Object)MemberwiseClone();
		}

		/// <summary>
		/// Clones the object with its components and children into the scene, and wakes the clone.
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			GameObject clone = original.copyTree();
			clone.name = original.name + "(Clone)";
			Engine.roots.Add(clone.transform);
			Engine.wake(clone);
			return clone;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return Engine.components(true).OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return gameObject.components.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// The components of this object and of its active children.
		/// </summary>
		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.tree(true).SelectMany(g => g.components).OfType<T>().ToArray();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
	}

	public class GameObject : Object
	{
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true;

		/// <summary>
		/// A new object enters the current scene as a root.
		/// </summary>
		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = (Transform)AddComponent(typeof(Transform));
			Engine.roots.Add(transform);
			foreach(Type type in types)
			{
				AddComponent(type);
			}
		}

		public static GameObject Find(string name)
		{
			return Engine.objects(true).FirstOrDefault(g => g.name == name || g.path() == name);
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			if(!Engine.loading && Engine.objects(true).Contains(this))
			{
				Engine.wake(component);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			return transform.GetComponent<T>();
		}

		internal string path()
		{
			return transform.parent ? transform.parent.gameObject.path() + "/" + name : name;
		}

		/// <summary>
		/// This object and its children, depth first; activeOnly leaves out inactive objects and
		/// everything below them.
		/// </summary>
		internal IEnumerable<GameObject> tree(bool activeOnly)
		{
			if(activeOnly && !activeSelf)
			{
				return Enumerable.Empty<GameObject>();
			}
			return new[] { this }.Concat(transform.children.ToList().SelectMany(t => t.gameObject.tree(activeOnly)));
		}

		internal GameObject copyTree()
		{
			var clone = (GameObject)copy();
			clone.components = components.Select(c => (Component)c.copy()).ToList();
			clone.transform = (Transform)clone.components[0];
			clone.transform.children = new List<Transform>();
			clone.transform.parent_  = null;
			foreach(Component c in clone.components)
			{
				c.gameObject = clone;
				if(c is MonoBehaviour m)
				{
					m.awoken = m.started = false;
				}
			}
			foreach(Transform child in transform.children)
			{
				child.gameObject.copyTree().transform.parent = clone.transform;
			}
			return clone;
		}
	}

	public class Transform : Component
	{
		internal Transform parent_;
		internal List<Transform> children = new List<Transform>();
		public Quaternion localRotation = Quaternion.identity;

		/// <summary>
		/// Moving an object under a parent takes it from wherever it was: the scene's roots or
		/// another parent.
		/// </summary>
		public Transform parent
		{
			get { return parent_; }
			set
			{
				(parent_ != null ? parent_.children : Engine.roots).Remove(this);
				parent_ = value;
				(parent_ != null ? parent_.children : Engine.roots).Add(this);
			}
		}

		public Quaternion rotation
		{
			get { return parent_ ? parent_.rotation * localRotation : localRotation; }
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0f, 0f, 1f); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 up    { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

		public static Vector3 operator -(Vector3 v)
		{
			return new Vector3(-v.x, -v.y, -v.z);
		}

		public override string ToString()
		{
			return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static readonly Quaternion identity = new Quaternion(0f, 0f, 0f, 1f);

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			double half   = angle * Math.PI / 360.0;
			float  scale  = (float)(Math.Sin(half) / Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z));
			return new Quaternion(axis.x * scale, axis.y * scale, axis.z * scale, (float)Math.Cos(half));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		/// <summary>
		/// Rotates v: v + 2w(q x v) + 2q x (q x v).
		/// </summary>
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + q.y * tz - q.z * ty,
				v.y + q.w * ty + q.z * tx - q.x * tz,
				v.z + q.w * tz + q.x * ty - q.y * tx);
		}
	}

	public static class Mathf
	{
		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}
	}

	public enum KeyCode { Space, R, W, A, S, D, LeftShift, Mouse0 }

	/// <summary>
	/// Holds the input of the current frame, which the program's start hands in with SetFrame.
	/// </summary>
	public static class Input
	{
		static HashSet<KeyCode> held_     = new HashSet<KeyCode>();
		static HashSet<KeyCode> previous_ = new HashSet<KeyCode>();
		static Dictionary<string, float> axes_ = new Dictionary<string, float>();

		public static void SetFrame(IEnumerable<KeyCode> held, Dictionary<string, float> axes)
		{
			previous_ = held_;
			held_     = new HashSet<KeyCode>(held);
			axes_     = axes;
		}

		public static bool GetKey(KeyCode key)
		{
			return held_.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return held_.Contains(key) && !previous_.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return held_.Contains(KeyCode.Mouse0 + button);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return axes_.TryGetValue(axisName, out value) ? value : 0f;
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
	}

	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public class Sprite : Object
	{
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
	}

	public class Material : Object
	{
		internal Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

		public void SetTexture(string name, Texture2D value)
		{
			textures[name] = value;
		}
	}

	public enum TextureFormat { RGBA32 }

	/// <summary>
	/// RGBA32 pixels in pinned memory, so native code can write them through GetNativeTexturePtr.
	/// </summary>
	public class Texture2D : Object
	{
		public readonly int width;
		public readonly int height;
		internal readonly byte[] pixels;
		GCHandle handle_;

		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.width  = width;
			this.height = height;
			pixels      = new byte[width * height * 4];
		}

		public void Apply()
		{
		}

		public IntPtr GetNativeTexturePtr()
		{
			if(!handle_.IsAllocated)
			{
				handle_ = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			}
			return handle_.AddrOfPinnedObject();
		}
	}

	public static class GL
	{
		delegate void RenderEvent(int eventId);

		/// <summary>
		/// Calls the native render callback with the event id, here on the calling thread.
		/// </summary>
		public static void IssuePluginEvent(IntPtr callback, int eventId)
		{
			Marshal.GetDelegateForFunctionPointer<RenderEvent>(callback)(eventId);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine(message);
		}
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer }

	public static class Application
	{
		public static RuntimePlatform platform
		{
			get
			{
				return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
					: OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}
	}

	/// <summary>
	/// The stand-in's own frame loop: scenes registered by name, the callbacks of each frame, quit,
	/// and the renderer stand-in that prints what a frame shows.
	/// </summary>
	public static class Engine
	{
		internal static List<Transform> roots = new List<Transform>();
		internal static bool loading;
		static Dictionary<string, Action> scenes_ = new Dictionary<string, Action>();
		static string pendingScene_;
		static long frameCount_;

		public static void AddScene(string name, Action build)
		{
			scenes_[name] = build;
		}

		internal static void LoadScene(string name)
		{
			pendingScene_ = name;
		}

		/// <summary>
		/// Takes a built object out of the scene, so that it stays an asset, such as a prefab.
		/// </summary>
		public static GameObject Asset(GameObject gameObject)
		{
			roots.Remove(gameObject.transform);
			return gameObject;
		}

		/// <summary>
		/// Unloads the current scene, builds the next and wakes it once it is whole.
		/// </summary>
		public static void OpenScene(Action build)
		{
			call(behaviours(false).Where(b => b.awoken), "OnDestroy");
			roots.Clear();
			loading = true;
			build();
			loading = false;
			foreach(Transform root in roots.ToList())
			{
				wake(root.gameObject);
			}
		}

		/// <summary>
		/// One frame: Start where due, the UI events, Update, OnPreRender for each camera, the
		/// screen when asked, then a scene load that was asked for during the frame.
		/// </summary>
		public static void Frame(Action uiEvents, bool screen)
		{
			frameCount_++;
			var due = behaviours(true).Where(b => b.enabled && !b.started).ToList();
			due.ForEach(b => b.started = true);
			call(due, "Start");
			guarded(uiEvents);
			call(behaviours(true).Where(b => b.enabled), "Update");
			foreach(Camera camera in components(true).OfType<Camera>().Where(c => c.enabled).ToList())
			{
				call(camera.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled), "OnPreRender");
			}
			if(screen)
			{
				printScreen();
			}
			if(pendingScene_ != null)
			{
				string name = pendingScene_;
				pendingScene_ = null;
				OpenScene(scenes_[name]);
			}
		}

		public static void Quit()
		{
			call(behaviours(false).Where(b => b.awoken), "OnApplicationQuit");
			call(behaviours(false).Where(b => b.awoken), "OnDestroy");
		}

		internal static IEnumerable<GameObject> objects(bool activeOnly)
		{
			return roots.ToList().SelectMany(t => t.gameObject.tree(activeOnly));
		}

		internal static IEnumerable<Component> components(bool activeOnly)
		{
			return objects(activeOnly).SelectMany(g => g.components);
		}

		static IEnumerable<MonoBehaviour> behaviours(bool activeOnly)
		{
			return components(activeOnly).OfType<MonoBehaviour>();
		}

		/// <summary>
		/// Calls Awake on the behaviours of an active object and its active children.
		/// </summary>
		internal static void wake(Object target)
		{
			var all = target is GameObject g ? g.tree(true).SelectMany(o => o.components) : new[] { (Component)target };
			var due = all.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList();
			due.ForEach(b => b.awoken = true);
			call(due, "Awake");
		}

		static void call(IEnumerable<MonoBehaviour> targets, string method)
		{
			foreach(MonoBehaviour target in targets.ToList())
			{
				MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if(info != null)
				{
					guarded(() => info.Invoke(target, null));
				}
			}
		}

		/// <summary>
		/// An exception in a callback is printed and the frame goes on, as in the engine.
		/// </summary>
		static void guarded(Action action)
		{
			try
			{
				action();
			}
			catch(Exception e)
			{
				Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Console.WriteLine(cause.GetType().Name + ": " + cause.Message);
			}
		}

		static void printScreen()
		{
			Console.WriteLine("screen: frame " + frameCount_);
			foreach(GameObject g in objects(true).ToList())
			{
				foreach(Component c in g.components)
				{
					string line = c is Camera camera ? "camera fov " + camera.fieldOfView + " forward " + g.transform.forward
						: c is Renderer renderer ? "renderer " + describe(renderer.sharedMaterial)
						: c is CanvasGroup group ? "canvas alpha " + group.alpha.ToString("F2")
						: c is UI.Slider slider ? "slider value " + slider.value.ToString("F2")
						: c is UI.Image image ? "image sprite " + (image.sprite ? image.sprite.name : "none") : null;
					if(line != null)
					{
						Console.WriteLine("screen: " + g.path() + ": " + line);
					}
				}
			}
		}

		static string describe(Material material)
		{
			Texture2D texture;
			if(material == null || !material.textures.TryGetValue("_MainTex", out texture) || texture.pixels.Length == 0)
			{
				return "no texture";
			}
			int centre = (texture.height / 2 * texture.width + texture.width / 2) * 4;
			return "texture " + texture.width + "x" + texture.height + " centre RGBA " + string.Join(" ", texture.pixels.Skip(centre).Take(4));
		}
	}
}

namespace UnityEngine.UI
{
	public class Slider : Behaviour
	{
		public float value;
	}

	public class Image : Behaviour
	{
		public Sprite sprite;
	}
}

namespace UnityEngine.VR
{
	public static class VRSettings
	{
		public static bool enabled;
	}

	public static class InputTracking
	{
		/// <summary>
		/// There is no headset here: it only says that it recentred.
		/// </summary>
		public static void Recenter()
		{
			Console.WriteLine("InputTracking: recentred");
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			Engine.LoadScene(sceneName);
		}
	}
}
