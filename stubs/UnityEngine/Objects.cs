// Stand-in for the engine's scene objects: Object, GameObject, components, transform, renderer, material, camera, audio.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name = string.Empty;

		/// <summary>
		/// Only a GameObject is affected here, taken out of the scene list at once; Unity also
		/// destroys components and assets, and delays destruction until after the current Update
		/// loop.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				Engine.s_objects.Remove(go);
			}
		}

		/// <summary>
		/// Copies only the name, position, rotation and the renderer's material; Unity clones every
		/// component and child and accepts any Object, where this cast throws for one that is not a
		/// GameObject.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = (GameObject)original;
			GameObject clone = new GameObject(source.name + "(Clone)");
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			if (source.renderer != null)
			{
				clone.AddComponent<Renderer>().material = new Material(source.renderer.material);
			}
			return clone;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_active = true;
		public Transform transform { get; private set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.s_objects.Add(this);
		}

		public bool activeSelf { get { return m_active; } }
		public void SetActive(bool value) { m_active = value; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			m_components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.s_objects)
			{
				if (go.name == name && go.m_active)
					return go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
	}

	public class MonoBehaviour : Component
	{
		internal bool m_started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(routine);
			Engine.s_coroutines.Add(coroutine);
			Engine.Step(coroutine);
			return coroutine;
		}
	}

	/// <summary>Keeps local values only; Translate moves in local space without rotation.</summary>
	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localPosition;
		public Vector3 localEulerAngles;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Transform parent;
		public void Translate(Vector3 translation) { localPosition = localPosition + translation; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material("Default");
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public int renderQueue = 2000;
		public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		public readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(string name) { this.name = name; }

		/// <summary>
		/// Copies three members, not the textures, offsets and scales dictionaries; Unity's copy
		/// constructor takes all of the source's properties.
		/// </summary>
		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			renderQueue = source.renderQueue;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			textures[propertyName] = texture;
			if (propertyName == "_MainTex")
				mainTexture = texture;
		}
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }
	}

	public class Camera : Component
	{
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public static Camera main
		{
			get
			{
				GameObject go = GameObject.Find("Main Camera");
				return go != null ? go.GetComponent<Camera>() : null;
			}
		}
		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z); }
	}

	public class AudioSource : Component
	{
		public void Play() { Console.WriteLine("[audio] play on " + gameObject.name); }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Font : Object { }

	public static class Resources
	{
		/// <summary>Reads Resources/NAME.txt beside the build as a TextAsset; null when there is none.</summary>
		public static Object Load(string path)
		{
			string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!System.IO.File.Exists(file))
				return null;
			return new TextAsset { name = path, text = System.IO.File.ReadAllText(file) };
		}
	}
}
