/*
 * Computes the grid size and the world-space minimum corner of a set of terrain patches, scaled by
 * the x scale of the scene's LOS object.
 */
using UnityEngine;

public static class TerrainHelper {
	/// <summary>
	/// Searches the scene for an LOS object on every read, so callers in loops pay that search on
	/// each access.
	/// </summary>
	public static float Scale { get => UnityEngine.Object.FindObjectOfType<LOS> ().transform.localScale.x; }

	public static void GetSize (TerrainPatch[] patches, out int width, out int height) {
		width = 0;
		height = 0;
		foreach (var p in patches) {
			// Init runs before X and Y are read; the result is the largest index plus one, so
			// patches at X 0..3 give width 4, and an empty array gives 1 by 1.
			p.Init ();
			if (p.X > width)
				width = p.X;
			if (p.Y > height)
				height = p.Y;
		}
		width++;
		height++;
	}

	public static Vector2 GetMin (TerrainPatch[] patches) {
		Vector2 min = new Vector2 (float.MaxValue, float.MaxValue);
		for (int i = 0; i < patches.Length; i++) {
			var pos = patches[i].transform.position;
			min.x = Mathf.Min (min.x, pos.x);
			min.y = Mathf.Min (min.y, pos.z);
		}
		// Steps back half a patch (PATCH_SIZE times Scale) from the smallest x and z positions;
		// with an empty array the result stays near float.MaxValue.
		min.x -= TerrainController.PATCH_SIZE * 0.5f * Scale;
		min.y -= TerrainController.PATCH_SIZE * 0.5f * Scale;
		return min;
	}
}
