using System.Collections.Generic;

/// <summary>
/// Base of pooled objects. Allocate hands out a released instance of T, or a new one when none is
/// free; Release gives the instance back. Each T's pool registers with ObjectsPoolManager on first
/// use, and ObjectsPoolManager.Destroy empties it, so instances released after that are dropped.
/// </summary>
public abstract class ObjectsPool<T> where T : ObjectsPool<T>, new() {
	private static Pool pool;

	public static T Allocate() {
		if (pool == null) {
			pool = new Pool();
			ObjectsPoolManager.Add(pool);
		}
		return pool.free.Count > 0 ? pool.free.Pop() : new T();
	}

	public virtual void Release() {
		if (pool != null) {
			pool.free.Push((T)this);
		}
	}

	private class Pool : IDestroyable {
		public readonly Stack<T> free = new Stack<T>();

		public void Destroy() {
			free.Clear();
			if (pool == this) {
				pool = null;
			}
		}
	}
}
