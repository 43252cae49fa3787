using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Draws a pay line as a band through a list of points (the end caps and the winning
	/// symbols): an outline, the inline in the line's colour and a thin highlight, each a mesh of
	/// one quad per segment. Like PaylineBoxDrawer, but along a path instead of round a box.
	/// </summary>
	public class PaylineLineDrawer : MonoBehaviour
	{
		public MeshRenderer outlineRenderer;
		public MeshRenderer inlineRenderer;
		public MeshRenderer highlightRenderer;

		public MeshFilter outlineFilter;
		public MeshFilter inlineFilter;
		public MeshFilter highlightFilter;

		public Color outlineColor = Color.black;
		public Color inlineColor = Color.grey;
		public Color highlightColor = Color.white;

		/// <summary>
		/// Multiplies all three colours; its alpha fades the whole line.
		/// </summary>
		public Color tint = Color.white;

		public float outlineThickness = 0.09f;
		public float inlineThickness = 0.05f;
		public float highlightThickness = 0.01f;

		private Vector2[] points = new Vector2[0];

		public Vector2[] currentPoints
		{
			get { return points; }
		}

		/// <summary>
		/// The path of the line in the drawer's local space; the meshes are built again.
		/// </summary>
		public void setPoints(Vector2[] newPoints)
		{
			points = newPoints ?? new Vector2[0];
			refreshShape();
		}

		public void refreshShape()
		{
			outlineFilter.mesh = computeLineMesh(points, outlineThickness, 0.01f);
			inlineFilter.mesh = computeLineMesh(points, inlineThickness, 0.0f);
			highlightFilter.mesh = computeLineMesh(points, highlightThickness, -0.01f);
		}

		public void refreshColor()
		{
			outlineRenderer.material.color = new Color(outlineColor.r * tint.r, outlineColor.g * tint.g, outlineColor.b * tint.b, outlineColor.a * tint.a);
			inlineRenderer.material.color = new Color(inlineColor.r * tint.r, inlineColor.g * tint.g, inlineColor.b * tint.b, inlineColor.a * tint.a);
			highlightRenderer.material.color = new Color(highlightColor.r * tint.r, highlightColor.g * tint.g, highlightColor.b * tint.b, highlightColor.a * tint.a);

			// Higher queues render later: highlight over inline over outline.
			outlineRenderer.material.renderQueue = 3100;
			inlineRenderer.material.renderQueue = 3200;
			highlightRenderer.material.renderQueue = 3300;
		}

		/// <summary>
		/// One quad per segment, thickness wide and centred on it: segment i uses vertices 4i to
		/// 4i+3 (start left, start right, end left, end right). Segments of zero length are
		/// skipped.
		/// </summary>
		public static Mesh computeLineMesh(Vector2[] path, float thickness, float zOffset)
		{
			int segments = path.Length > 1 ? path.Length - 1 : 0;
			Vector3[] vertices = new Vector3[segments * 4];
			Color[] colors = new Color[segments * 4];
			int[] triangles = new int[segments * 6];
			float half = thickness * 0.5f;

			for (int i = 0; i < segments; i++)
			{
				Vector2 start = path[i];
				Vector2 end = path[i + 1];
				float dx = end.x - start.x;
				float dy = end.y - start.y;
				float length = Mathf.Sqrt(dx * dx + dy * dy);
				float nx = 0f;
				float ny = 0f;
				if (length > 0f)
				{
					nx = -dy / length * half;
					ny = dx / length * half;
				}

				int v = i * 4;
				vertices[v] = new Vector3(start.x + nx, start.y + ny, zOffset);
				vertices[v + 1] = new Vector3(start.x - nx, start.y - ny, zOffset);
				vertices[v + 2] = new Vector3(end.x + nx, end.y + ny, zOffset);
				vertices[v + 3] = new Vector3(end.x - nx, end.y - ny, zOffset);
				for (int c = 0; c < 4; c++)
				{
					colors[v + c] = Color.white;
				}

				int t = i * 6;
				triangles[t] = v;
				triangles[t + 1] = v + 2;
				triangles[t + 2] = v + 1;
				triangles[t + 3] = v + 1;
				triangles[t + 4] = v + 2;
				triangles[t + 5] = v + 3;
			}

			Mesh mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.colors = colors;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
			return mesh;
		}
	}
}
