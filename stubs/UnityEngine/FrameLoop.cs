// Stand-in for the Unity engine's player loop: one Step runs one frame (Start, FixedUpdate, Update, coroutines,
// Invoke, LateUpdate, pending destroys, camera renders, end of frame) and advances Time. The start and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class FrameLoop
	{
		/// <summary>The length of one frame in unscaled seconds, used by Step().</summary>
		public static float frameTime = 1f / 60f;

		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		/// <summary>The pass (FixedUpdate, Update, LateUpdate) now running, 0 between passes; a behaviour enabled during a pass joins the next one.</summary>
		internal static int runningPass;
		static int passCount;
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

		class InvokeEntry
		{
			public MonoBehaviour target;
			public string method;
			public float time;
			public float repeat;
		}

		public static void Step()
		{
			Step(frameTime);
		}

		/// <summary>Runs one frame of dt unscaled seconds.</summary>
		public static void Step(float dt)
		{
			Time.Advance(dt);
			SceneManager.ProcessPendingLoads();
			RunStarts();
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				CallAll("FixedUpdate");
			}
			CallAll("Update");
			RunInvokes();
			ResumeCoroutines(false);
			CallAll("LateUpdate");
			RunDestroys();
			Camera.RenderAll();
			ResumeCoroutines(true);
			RunDestroys();
		}

		/// <summary>Destroys every object and clears the loop, time and scenes: a fresh engine, for tests.</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.sceneObjects.ToArray())
			{
				if (go && go.transform.parent == null)
				{
					go.DestroyNow();
				}
			}
			GameObject.sceneObjects.Clear();
			ScriptableObject.live.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			Time.Reset();
			SceneManager.Reset();
			Input.Reset();
			Resources.ClearCache();
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			behaviours.RemoveAll(b => b.isDestroyed);
			return behaviours.ToArray().Where(b => b.gameObject != null && !b.gameObject.isAsset);
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour b in Live())
				{
					if (!b.started && b.awoken && b.isActiveAndEnabled && !b.isDestroyed)
					{
						b.started = true;
						any = true;
						object result = Messages.Call(b, "Start");
						if (result is IEnumerator routine)
						{
							StartCoroutine(b, routine);
						}
					}
				}
			}
		}

		static void CallAll(string message)
		{
			runningPass = ++passCount;
			foreach (MonoBehaviour b in Live())
			{
				if (b.started && b.isActiveAndEnabled && !b.isDestroyed && b.enabledInPass != runningPass)
				{
					Messages.Call(b, message);
				}
			}
			runningPass = 0;
		}

		/// <summary>Sends a message that the engine raises outside the frame (OnApplicationQuit and the like) to every live behaviour.</summary>
		public static void Broadcast(string message, object value = null)
		{
			foreach (MonoBehaviour b in Live())
			{
				if (b.isActiveAndEnabled)
				{
					Messages.Send(b, message, value);
				}
			}
		}

		// Destroy

		internal static void ScheduleDestroy(Object obj, float time)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
		}

		static void RunDestroys()
		{
			KeyValuePair<Object, float>[] due = destroyQueue.Where(e => e.Value <= Time.time).ToArray();
			foreach (KeyValuePair<Object, float> e in due)
			{
				destroyQueue.Remove(e);
				if (e.Key)
				{
					e.Key.DestroyNow();
				}
			}
		}

		// Invoke

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToArray())
			{
				if (!invokes.Contains(entry) || entry.time > Time.time)
				{
					continue;
				}
				if (!entry.target)
				{
					invokes.Remove(entry);
					continue;
				}
				if (entry.repeat > 0f)
				{
					entry.time += entry.repeat;
				}
				else
				{
					invokes.Remove(entry);
				}
				if (entry.target.isActiveAndEnabled || entry.repeat <= 0f)
				{
					Messages.Call(entry.target, entry.method);
				}
			}
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			c.MoveNext();
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.owner == (object)owner)
				{
					c.done = true;
					coroutines.Remove(c);
				}
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || !c.owner)
				{
					coroutines.Remove(c);
					continue;
				}
				if (c.startFrame == Time.frameCount || (c.waitingForEndOfFrame != endOfFrame))
				{
					continue;
				}
				if (c.Ready())
				{
					c.MoveNext();
				}
				if (c.done)
				{
					coroutines.Remove(c);
				}
			}
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal bool waitingForEndOfFrame;
		internal int startFrame;
		object waitingFor;
		float resumeTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Ready()
		{
			switch (waitingFor)
			{
				case WaitForSeconds w:
					return Time.time >= resumeTime;
				case Coroutine other:
					return other.done;
				// Any other yielded value, null included, lets the routine go on the next time its
				// stage of the frame comes round. In this stub that also holds for a Unity yield
				// instruction with no case here, such as WaitForFixedUpdate, which Unity resumes
				// only after the next fixed step.
				default:
					return true;
			}
		}

		/// <summary>Runs the routine on to its next yield; a yielded IEnumerator runs nested, to its end, first.</summary>
		internal void MoveNext()
		{
			startFrame = Time.frameCount;
			waitingFor = null;
			waitingForEndOfFrame = false;
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, owner);
					done = true;
					return;
				}
				if (done)
				{
					return;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				waitingFor = current;
				if (current is WaitForSeconds ws)
				{
					resumeTime = Time.time + ws.seconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					waitingForEndOfFrame = true;
					startFrame = -1;
				}
				return;
			}
			done = true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Calls the engine's messages (Awake, Update, ...) and SendMessage targets by name, as Unity does.</summary>
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			if (!cache.TryGetValue(key, out MethodInfo[] methods))
			{
				List<MethodInfo> found = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
				}
				methods = found.ToArray();
				cache[key] = methods;
			}
			return methods;
		}

		/// <summary>Calls the parameterless method of that name, if the object has one; returns what it returned.</summary>
		internal static object Call(object target, string name)
		{
			MethodInfo m = Find(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
			return m == null ? null : Run(target, m, new object[0]);
		}

		internal static bool Send(object target, string name, object value)
		{
			MethodInfo m = Find(target.GetType(), name).FirstOrDefault();
			if (m == null)
			{
				return false;
			}
			Run(target, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
			return true;
		}

		static object Run(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException, target as Object);
				return null;
			}
		}
	}
}
