/*
 * Collects pools registered through Add and destroys them all in one call, then empties the list.
 */
using System.Collections.Generic;

public static class ObjectsPoolManager {
	private static readonly List<IDestroyable> pools = new List<IDestroyable>();

	public static void Add( IDestroyable pool ) {
		pools.Add( pool );
	}

	public static void Destroy() {
		for (int i = 0, len = pools.Count; i < len; i++) {
			pools[i].Destroy();
		}

		pools.Clear();
	}
}
