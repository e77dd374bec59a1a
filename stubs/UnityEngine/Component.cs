// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour and ScriptableObject, with their messages called as Unity calls them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject attachedGameObject;

		public GameObject gameObject
		{
			get { return attachedGameObject; }
		}

		public Transform transform
		{
			get { return attachedGameObject != null ? attachedGameObject.transform : null; }
		}

		public override string name
		{
			get { return attachedGameObject != null ? attachedGameObject.name : base.name; }
			set
			{
				if (attachedGameObject != null)
				{
					attachedGameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return gameObject.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results)
		{
			gameObject.GetComponents(results);
		}

		public Component[] GetComponents(Type type)
		{
			return gameObject.GetComponents(type);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return gameObject.GetComponentInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			gameObject.GetComponentsInChildren(includeInactive, results);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			gameObject.GetComponentsInChildren(results);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentInParent<T>(includeInactive);
		}

		public Component GetComponentInParent(Type type)
		{
			return gameObject.GetComponentInParent(type);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			gameObject.SendMessage(methodName, value, options);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			gameObject.SendMessage(methodName, null, options);
		}

		internal override void DestroyNow()
		{
			// Destroying a Transform does nothing here and logs nothing, while Unity refuses it
			// and logs an error telling the caller to destroy the game object instead.
			if (isDestroyed || this is Transform)
			{
				return;
			}
			if (this is Behaviour b)
			{
				if (gameObject.activeInHierarchy)
				{
					b.OnDeactivated();
				}
				b.OnDestroyed();
			}
			gameObject.RemoveComponent(this);
			base.DestroyNow();
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				if (gameObject != null && gameObject.activeInHierarchy)
				{
					if (value)
					{
						OnActivated();
					}
					else
					{
						OnDeactivated();
					}
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		/// <summary>The object became active in the hierarchy, or the behaviour was enabled on an active object.</summary>
		internal virtual void OnActivated()
		{
		}

		/// <summary>The object became inactive in the hierarchy, or the behaviour was disabled.</summary>
		internal virtual void OnDeactivated()
		{
		}

		internal virtual void OnDestroyed()
		{
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken;
		[NonSerialized] internal bool onEnableCalled;
		[NonSerialized] internal bool started;
		[NonSerialized] internal int enabledInPass;

		public MonoBehaviour()
		{
			FrameLoop.behaviours.Add(this);
		}

		internal override void OnActivated()
		{
			if (!awoken)
			{
				awoken = true;
				Messages.Call(this, "Awake");
				if (isDestroyed || !gameObject.activeInHierarchy)
				{
					return;
				}
			}
			if (enabled && !onEnableCalled)
			{
				onEnableCalled = true;
				enabledInPass = FrameLoop.runningPass;
				Messages.Call(this, "OnEnable");
			}
		}

		internal override void OnDeactivated()
		{
			if (onEnableCalled)
			{
				onEnableCalled = false;
				Messages.Call(this, "OnDisable");
			}
			if (!gameObject.activeInHierarchy || isDestroyed)
			{
				FrameLoop.StopCoroutines(this);
			}
		}

		internal override void OnDestroyed()
		{
			FrameLoop.StopCoroutines(this);
			FrameLoop.CancelInvokes(this, null);
			if (awoken)
			{
				Messages.Call(this, "OnDestroy");
			}
		}

		// Coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return FrameLoop.StartCoroutine(this, routine);
		}

		// Invoke

		public void Invoke(string methodName, float time)
		{
			FrameLoop.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			FrameLoop.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			FrameLoop.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			FrameLoop.CancelInvokes(this, methodName);
		}
	}

	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Serializer.CreateObject(type);
			so.Enable();
			return so;
		}

		/// <summary>Registers the object and calls Awake and OnEnable, once its fields hold their values.</summary>
		internal void Enable()
		{
			live.Add(this);
			Messages.Call(this, "Awake");
			Messages.Call(this, "OnEnable");
		}

		internal override void DestroyNow()
		{
			if (isDestroyed)
			{
				return;
			}
			Messages.Call(this, "OnDisable");
			Messages.Call(this, "OnDestroy");
			live.Remove(this);
			base.DestroyNow();
		}
	}
}
