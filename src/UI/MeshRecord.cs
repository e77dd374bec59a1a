using UnityEngine;

namespace UI
{
	/// <summary>
	/// A reusable mesh with buffers for up to maxImages quads. Quads past imagesCount get
	/// degenerate triangles, so what a larger batch left in the buffers is not drawn.
	/// </summary>
	internal class MeshRecord
	{
		public readonly Mesh mesh;
		public readonly Vector3[] vertices;
		public readonly Vector2[] UV;
		public readonly Vector2[] UV2;
		public readonly Color[] colors;
		public readonly int[] triangles;
		private int _imagesCount;
		
		public MeshRecord(int maxImages)
		{
			mesh = new Mesh();
			mesh.MarkDynamic();
			vertices = new Vector3[maxImages * 4];
			UV = new Vector2[maxImages * 4];
			UV2 = new Vector2[maxImages * 4];
			colors = new Color[maxImages * 4];
			triangles = new int[maxImages * 6];
		}
		
		public int imagesCount {
			get {
				return _imagesCount;
			}
			set {
				for(int i = _imagesCount; i < value; i++)
				{
					int t = i * 6;
					int v = i * 4;
					triangles[t] = v;
					triangles[t + 1] = v + 1;
					triangles[t + 2] = v + 2;
					triangles[t + 3] = v;
					triangles[t + 4] = v + 2;
					triangles[t + 5] = v + 3;
				}
				for(int i = value * 6, iLen = _imagesCount * 6; i < iLen; i++)
				{
					triangles[i] = 0;
				}
				_imagesCount = value;
			}
		}
	}
}
