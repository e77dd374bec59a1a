// Stand-in for the Unity engine's GameObject: components, activation and the scene an object lives in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		/// <summary>Every live GameObject of the loaded scenes, in creation order (prefab assets are not here).</summary>
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool isAsset;
		[NonSerialized] internal bool keptOnLoad;
		[NonSerialized] internal string sceneName;
		[NonSerialized] bool activeSelfFlag = true;
		[NonSerialized] bool activeState;

		/// <summary>
		/// Any string is accepted here, while Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is accepted here, while Unity logs an error for a layer outside 0 to 31 and does
		/// not set it.
		/// </summary>
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			Type transformType = components.Any(t => t == typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
			AttachTransform((Transform)Activator.CreateInstance(transformType));
			RefreshActiveState();
			foreach (Type t in components)
			{
				if (!typeof(Transform).IsAssignableFrom(t))
				{
					AddComponent(t);
				}
			}
		}

		/// <summary>Creates the object without a transform; used by cloning and asset loading.</summary>
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			if (!asset)
			{
				sceneName = SceneManager.GetActiveScene().name;
				sceneObjects.Add(this);
			}
		}

		internal void AttachTransform(Transform t)
		{
			t.attachedGameObject = this;
			components.Insert(0, t);
		}

		public Transform transform
		{
			get { return components.Count > 0 ? components[0] as Transform : null; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Scene scene
		{
			get { return new Scene(transform.root.gameObject.keptOnLoad ? "DontDestroyOnLoad" : sceneName); }
		}

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get { return activeState; }
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value)
			{
				return;
			}
			activeSelfFlag = value;
			RefreshActiveState();
		}

		bool ComputeActive()
		{
			if (isAsset || isDestroyed || !activeSelfFlag)
			{
				return false;
			}
			Transform p = transform != null ? transform.parent : null;
			return p == null || p.gameObject.activeState;
		}

		/// <summary>Brings the activation of this object and its children up to date, calling Awake, OnEnable and OnDisable.</summary>
		/// <summary>Sets the active state of the whole hierarchy first, then tells the components of each object that changed, from the top down.</summary>
		internal void RefreshActiveState()
		{
			List<KeyValuePair<GameObject, bool>> changed = new List<KeyValuePair<GameObject, bool>>();
			UpdateActiveState(changed);
			foreach (KeyValuePair<GameObject, bool> pair in changed)
			{
				GameObject go = pair.Key;
				bool now = pair.Value;
				foreach (Component c in go.components.ToArray())
				{
					if (c is Behaviour b && go.activeState == now)
					{
						if (now)
						{
							b.OnActivated();
						}
						else
						{
							b.OnDeactivated();
						}
					}
				}
			}
		}

		void UpdateActiveState(List<KeyValuePair<GameObject, bool>> changed)
		{
			bool now = ComputeActive();
			if (now != activeState)
			{
				activeState = now;
				changed.Add(new KeyValuePair<GameObject, bool>(this, now));
			}
			if (transform != null)
			{
				foreach (Transform child in transform.children.ToArray())
				{
					child.gameObject.UpdateActiveState(changed);
				}
			}
		}

		// Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			if (componentType == typeof(RectTransform) && !(transform is RectTransform))
			{
				RectTransform rt = new RectTransform();
				rt.attachedGameObject = this;
				transform.ReplaceWith(rt);
				components[0] = rt;
				return rt;
			}
			Component c = (Component)Serializer.CreateObject(componentType);
			c.attachedGameObject = this;
			components.Add(c);
			if (c is Behaviour b && activeState)
			{
				b.OnActivated();
			}
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			components.Remove(c);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t && c)
				{
					return t;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => c).OfType<T>().ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c) && c).ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> results = new List<T>();
			CollectInChildren(results, includeInactive);
			return results.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			CollectInChildren(results, includeInactive);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();
		}

		void CollectInChildren<T>(List<T> results, bool includeInactive)
		{
			if (!includeInactive && !activeState)
			{
				return;
			}
			results.AddRange(GetComponents<T>());
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.CollectInChildren(results, includeInactive);
			}
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
		}

		public Component GetComponentInParent(Type type)
		{
			return GetComponentsInParent<Component>().FirstOrDefault(type.IsInstanceOfType);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> results = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeState)
				{
					results.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return results.ToArray();
		}

		// Messages

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && mb)
				{
					received |= Messages.Send(mb, methodName, value);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		// Finders

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// An undefined tag gives an empty array here, unlike Unity, which throws for a tag
			// that is not defined.
			return sceneObjects.Where(g => g && g.activeInHierarchy && g.tag == tag).ToArray();
		}

		internal override void DestroyNow()
		{
			if (isDestroyed)
			{
				return;
			}
			foreach (Transform child in transform.children.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			bool wasActive = activeState;
			activeState = false;
			foreach (Component c in components.ToArray())
			{
				if (c is Behaviour b)
				{
					if (wasActive)
					{
						b.OnDeactivated();
					}
					b.OnDestroyed();
				}
				c.isDestroyed = true;
			}
			if (transform.parent != null)
			{
				transform.parent.children.Remove(transform);
			}
			sceneObjects.Remove(this);
			base.DestroyNow();
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
