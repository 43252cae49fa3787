/*
 * Builds three flat, soft-edged rectangular frame meshes (outline, inline and highlight) and tints
 * each one through its renderer's material. Start calls refreshShape and then refreshColor, and
 * either can be called again after changing the sizes, thicknesses or color fields. Every mesh
 * uses the same 16-vertex layout and the same lazily built static triangle and vertex-color
 * arrays. Vertex alpha fades the frame edges, while the material color sets the hue and overall
 * alpha.
 */
using UnityEngine;

/**
 * A class to draw payline box around reel symbols
 */
public class PaylineBoxDrawer : MonoBehaviour 
{
#region public properties
	//--------------------------------------
	//   public properties
	//--------------------------------------
	
	// the payline renderers
	public MeshRenderer outlineRenderer;
	public MeshRenderer inlineRenderer;
	public MeshRenderer highlightRenderer;
	
	// the payline meshes
	public MeshFilter outlineFilter;
	public MeshFilter inlineFilter;
	public MeshFilter highlightFilter;
	
	// the payline colors
	public Color outlineColor = Color.black;
	public Color inlineColor = Color.grey;
	public Color highlightColor = Color.white;
	
	// the payline thicknesses
	public float outlineThickness = 0.09f;
	public float inlineThickness = 0.05f;
	public float highlightThickness = 0.01f;
	/// <summary>
	/// Width of the fading band added beyond each side of the solid stroke; zero gives hard edges.
	/// </summary>
	public float softnessThickness = 0.01f;
	
	// the payline box size
	public Vector2 boxSize = Vector2.one;
	
#endregion
	
#region private properties
	//--------------------------------------
	//  private variables
	//--------------------------------------
	
	// the payline triangles
	private static int[] _boxMeshTriangles;
	
	// the payline vertex colors
	private static Color[] _boxMeshColors;
	
	// the payline color
	[HideInInspector]
	public Color color = Color.grey;
	
#endregion
	
#region MonoBehaviour
	//--------------------------------------
	//   MonoBehaviour
	//--------------------------------------
	/**
	 * override the MonoBehaviour Start method
	 * compute mesh positions and colors
	 */
	public void Start()
	{
		refreshShape();
		refreshColor();
	}
	
#endregion
	
#region public methods
	//--------------------------------------
	//   public methods
	//--------------------------------------
	
	/**
	 * compute box mesh colors
	 */
	public static Color[] boxMeshColors
	{
		get 
		{
			if (_boxMeshColors == null)
			{
				Color transparentColor = new Color(1f, 1f, 1f, 0f);
				Color color = new Color(1f, 1f, 1f, 1f);

				// Each row is one corner, ordered from inside to outside: the outer two vertices
				// of the fade bands are transparent and the two stroke vertices are opaque, so
				// alpha ramps across each band.
				_boxMeshColors = new Color[]{
					transparentColor, color,          color,        transparentColor,
					transparentColor, color,          color,        transparentColor,
					transparentColor, color,          color,        transparentColor,
					transparentColor, color,          color,        transparentColor
				};
			}
			return _boxMeshColors;
		}
	}
	
	/**
	 * compute box triangles
	 */
	public static int[] boxMeshTriangles
	{
		get
		{
			if (_boxMeshTriangles == null)
			{
				// Each row of six indices links matching vertices of two neighbouring corners into
				// two triangles, giving three bands per side: inner fade, solid stroke and outer
				// fade. For example, 1,4,5 and 4,1,0 form the inner fade along the top edge, and
				// the last block wraps corner 12–15 back to corner 0–3.
				_boxMeshTriangles = new int[]{
					1,  4,   5,     4,  1,  0, 
					2,  5,   6,     5,  2,  1, 
					3,  6,   7,     6,  3,  2, 
					                       
					5,  8,   9,     8,  5,  4, 
					6,  9,  10,     9,  6,  5, 
					7, 10,  11,    10,  7,  6, 
					                       
					9, 12,  13,    12,  9,  8, 
					10, 13,  14,    13, 10,  9, 
					11, 14,  15,    14, 11, 10, 
					                       
					13, 0,   1,     0, 13, 12, 
					14, 1,   2,     1, 14, 13, 
					15, 2,   3,     2, 15, 14 
				};
			}
			return _boxMeshTriangles;
		}
	}
	
	/**
	 * refresh payline shape
	 */
	public void refreshShape() 
	{
		// The z offsets of 0.01, 0 and -0.01 place the three frames at different depths so they do
		// not share a plane.
		outlineFilter.mesh = computeBoxMesh(boxSize.x, boxSize.y, outlineThickness, softnessThickness, 0.01f);
		inlineFilter.mesh = computeBoxMesh(boxSize.x, boxSize.y, inlineThickness, softnessThickness, 0.0f);
		highlightFilter.mesh = computeBoxMesh(boxSize.x, boxSize.y, highlightThickness, softnessThickness, -0.01f);
	}
	
	/**
	 * refresh payline color
	 */
	public void refreshColor() 
	{
		// outline color
		Color effectiveOutlineColor = new Color(outlineColor.r, outlineColor.g, outlineColor.b, outlineColor.a * color.a);
		
		// inline color
		Color effectiveInlineColor = color;
		
		// highlight color
		Color effectiveHighlightColor = new Color(highlightColor.r, highlightColor.g, highlightColor.b, highlightColor.a * color.a);
		
		// Outline and highlight keep their own RGB but multiply their alpha by color.a, so
		// lowering color.a fades all three frames together; the inline frame takes color
		// unchanged.
		outlineRenderer.material.color = effectiveOutlineColor;
		inlineRenderer.material.color = effectiveInlineColor;
		highlightRenderer.material.color = effectiveHighlightColor;
		
		// Queues above the transparent range start, in increasing order, draw the outline first,
		// then inline, then highlight on top.
		outlineRenderer.material.renderQueue = 3100;
		inlineRenderer.material.renderQueue = 3200;
		highlightRenderer.material.renderQueue = 3300;
	}
#endregion
	
#region private methods
	//--------------------------------------
	//   private methods
	//--------------------------------------
	/**
	 * compute payline mesh
	 */
	private Mesh computeBoxMesh(float width, float height, float thickness, float softness, float zOffset) 
	{
		Mesh boxMesh = new Mesh();
		// For example, thickness 0.09 and softness 0.01 give a solid stroke spanning ±0.045 around
		// the box edge that fades out to ±0.055.
		float innerHalfThickness = thickness * 0.5f;
		float outerHalfThickness = innerHalfThickness + softness;
		// Corners sit at (±width, ±height), so boxSize is a half-extent: (1,1) frames a 2×2 area.
		// Corners run top-right, top-left, bottom-left, bottom-right, each offset diagonally from
		// inside to outside.
		Vector3[] newVertices = new Vector3[]{
			new Vector3( 1 * width - outerHalfThickness,  1 * height - outerHalfThickness, zOffset),
			new Vector3( 1 * width - innerHalfThickness,  1 * height - innerHalfThickness, zOffset),
			new Vector3( 1 * width + innerHalfThickness,  1 * height + innerHalfThickness, zOffset),
			new Vector3( 1 * width + outerHalfThickness,  1 * height + outerHalfThickness, zOffset),

			new Vector3(-1 * width + outerHalfThickness,  1 * height - outerHalfThickness, zOffset),
			new Vector3(-1 * width + innerHalfThickness,  1 * height - innerHalfThickness, zOffset),
			new Vector3(-1 * width - innerHalfThickness,  1 * height + innerHalfThickness, zOffset),
			new Vector3(-1 * width - outerHalfThickness,  1 * height + outerHalfThickness, zOffset),
			
			new Vector3(-1 * width + outerHalfThickness, -1 * height + outerHalfThickness, zOffset),
			new Vector3(-1 * width + innerHalfThickness, -1 * height + innerHalfThickness, zOffset),
			new Vector3(-1 * width - innerHalfThickness, -1 * height - innerHalfThickness, zOffset),
			new Vector3(-1 * width - outerHalfThickness, -1 * height - outerHalfThickness, zOffset),
			
			new Vector3( 1 * width - outerHalfThickness, -1 * height + outerHalfThickness, zOffset),
			new Vector3( 1 * width - innerHalfThickness, -1 * height + innerHalfThickness, zOffset),
			new Vector3( 1 * width + innerHalfThickness, -1 * height - innerHalfThickness, zOffset),
			new Vector3( 1 * width + outerHalfThickness, -1 * height - outerHalfThickness, zOffset),
		};
		boxMesh.vertices = newVertices;
		boxMesh.colors = boxMeshColors;
		boxMesh.triangles = boxMeshTriangles;
		// Bounds must follow the new vertices, or culling would use stale extents.
		boxMesh.RecalculateBounds();
		return boxMesh;
	}
	
#endregion
}
