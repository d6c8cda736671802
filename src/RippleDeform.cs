/*
 * Builds a flat grid mesh in Awake and gives it to the MeshFilter. The grid is a unit square
 * centred on the origin in the local XZ plane, split into Width by Height quads. The vertex
 * positions are kept in Vertices, and Update does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class RippleDeform : MonoBehaviour {
	private MeshFilter MeshFilter;
	
	private Mesh MyMesh;
	private Vector3[] Vertices;

	public int Width = 128;
	public int Height = 128;
	
	/// <summary>
	/// ContextMenu also lets this mesh build run from the component's inspector menu in the editor.
	/// </summary>
	[ContextMenu("Create Mesh")]
	void Awake()
	{
		MeshFilter = GetComponent<MeshFilter>();
		
		MyMesh = new Mesh();

		// Next we need two triangles (six vertex indexes) per quad we're using
		int[] Triangles = new int[Width * Height * 6];

		// Each quad shares corners with its neighbours, so 128 by 128 quads need 129 × 129 = 16641
		// vertices.
		Vertices = new Vector3[(Width + 1) * (Height + 1)];

		// Populate arrays (positions and triangle indexes)
		for (int Y = 0; Y <= Height; Y++)
		{
			for (int X = 0; X <= Width; X++)
			{           
				int LocalIndex = Y * (Width + 1) + X;
				ref Vector3 LocalPosition = ref Vertices[LocalIndex];
				// X/Width and Y/Height run from 0 to 1, and subtracting 0.5 centres the grid. A
				// Width or Height of zero gives NaN positions.
				LocalPosition = new Vector3((float) X / Width - 0.5f, 0, (float) Y / Height - 0.5f);

				// The last row and column of vertices only close quads, so no quad starts there.
				if (X < Width && Y < Height)
				{
					int QuadIndex = Y * Width + X;
					// Width + 1 is the next vertex row. With Width 2, the quad at (0,0) uses
					// triangles 0, 3, 1 and 1, 3, 4.
					Triangles[QuadIndex * 6 + 0] = LocalIndex;
					Triangles[QuadIndex * 6 + 1] = LocalIndex + Width + 1;
					Triangles[QuadIndex * 6 + 2] = LocalIndex + 1;
					Triangles[QuadIndex * 6 + 3] = LocalIndex + 1;
					Triangles[QuadIndex * 6 + 4] = LocalIndex + Width + 1;
					Triangles[QuadIndex * 6 + 5] = LocalIndex + Width + 2;
				}
			} 
		}

		// The default 16-bit index format allows at most 65535 vertices, which bounds the grid at
		// about 255 by 255 quads.
		MyMesh.vertices = Vertices;
		MyMesh.triangles = Triangles;
		
		MeshFilter.mesh = MyMesh;
	}
	
	void Update()
	{

	}
}
