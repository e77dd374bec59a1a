/*
 * Draws a square grid of textured lines on the XZ plane, centred on gridOffset, and also shows it
 * as blue editor gizmos. The mesh is rebuilt in OnPostRender whenever the width, count, line width
 * or offset changes, and is drawn only while a material is set.
 */
using UnityEngine;

public class GridRenderer : MonoBehaviour {

	public Material material;
	private TexturedLine gridLine;
	public int gridWidth = 1000;
	public int gridCount = 10;
	public int lineWidth = 30;

	public bool drawDebugGrid = true;

	public Vector3 gridOffset = new Vector3(0.0f,0.0f,0.0f);

	private int oldGridWidth = -1;
	private int oldGridCount= -1; 
	private int oldLineWidth = -1;
	private Vector3 oldGridOffset = new Vector3(0.0f,0.0f,0.0f);
	
	protected void Start()
	{
		gridLine = new TexturedLine();
		UpdateMesh ();
	}
	
	protected void OnPostRender () 
	{
		if(material == null)
		{
			return;
		}

		
		// The old values start at -1, so the first render always rebuilds the mesh.
		if(gridWidth != oldGridWidth || gridCount != oldGridCount || lineWidth != oldLineWidth || Vector3.Distance(gridOffset, oldGridOffset) > 0.0f)
		{
			UpdateMesh();
			
			oldGridWidth = gridWidth;
			oldGridCount = gridCount;
			oldLineWidth = lineWidth;
			oldGridOffset = gridOffset;
		}

		gridLine.Flush(material, Matrix4x4.identity);
	}

	/// <summary>
	/// Each of the gridCount steps adds one line along Z and one along X. With gridCount 10 and
	/// gridWidth 1000, lineLength is 5000 and lines sit at -5000, -4000 … 4000, so no line is drawn
	/// at +5000.
	/// </summary>
	protected void UpdateMesh()
	{
		gridLine.Clear ();

		int lineLength = gridCount*gridWidth/2;

		gridLine.Reserve (gridCount*8);

		for(int i = 0; i < gridCount; i++)
		{
			gridLine.DrawLine(new Vector3(i * gridWidth - lineLength,0,-lineLength)+gridOffset,new Vector3(i * gridWidth - lineLength,0,lineLength)+gridOffset, lineWidth);
			gridLine.DrawLine(new Vector3(lineLength,0,i * gridWidth - lineLength)+gridOffset,new Vector3(-lineLength,0,i * gridWidth - lineLength)+gridOffset, lineWidth);
		}
	}

	protected void OnDrawGizmos()
	{
		if (!drawDebugGrid)
			return;

		Gizmos.color = Color.blue;

		int lineLength = gridCount*gridWidth/2;

		for(int i = 0; i < gridCount; i++)
		{
			Vector3 vert1 = new Vector3(i * gridWidth - lineLength,0,-lineLength) + gridOffset;
			Vector3 vert2 = new Vector3(i * gridWidth - lineLength,0,lineLength)  + gridOffset;
			Gizmos.DrawLine ( vert1, vert2 );

			Vector3 vert3 = new Vector3(-lineLength,0,i * gridWidth - lineLength)  + gridOffset;
			Vector3 vert4 = new Vector3(lineLength,0,i * gridWidth - lineLength)  + gridOffset;
			Gizmos.DrawLine ( vert3, vert4 );
		}
	}
}
