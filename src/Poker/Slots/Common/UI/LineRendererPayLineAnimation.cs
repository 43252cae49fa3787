/*
 * Draws a pay line as a chain of two-point LineRenderer segments that runs from the row's left end
 * cap, through each node of the pay line, to the right end cap. Start asks the asset manager for
 * the segment prefab, and PlayOnce later clones it into a child container as needed, reusing
 * segments it already made. The base class decides when PlayOnce, PlayLoop and Stop run. Stop
 * hides the segments and calls the pay line's Hide, so its Stopped listeners learn that the line
 * has ended. LineRendererAlpha is the fade hook that subclasses drive, and they share currentAlpha
 * and isPlaying with it.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class LineRendererPayLineAnimation : PayLineAnimation
	{
		public string lineRendererPrefabName;
		/// <summary>
		/// Render queue value written into the segments' shared material every time the segments
		/// are positioned.
		/// </summary>
		public int renderDepth = 3020;
		public Vector3 offset = Vector3.zero;

		/// <summary>
		/// Starts empty so the first resize creates every segment; later resizes grow or shrink it
		/// to the node count plus one.
		/// </summary>
		protected LineRenderer[] lineRenderers = new LineRenderer[]{};
		protected bool isPlaying;

		private GameObject lineRendererPrefab;

		protected float currentAlpha;

		protected Transform lineContainer { get; private set; }
		#region Initialization Methods

		protected override void Start()
		{
			base.Start();
			// The prefab arrives asynchronously, and segments can only be cloned after
			// OnLineRendererLoad has stored it.
			AssetManager.instance.Load<GameObject>(gameObject, lineRendererPrefabName, OnLineRendererLoad);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Clears pending load callbacks for this object so that a late load does not call back
			// into a destroyed component.
			if (BehaviorSingleton<AssetManager>.IsInstanceValid()) { AssetManager.instance.RemoveRequestHandlersForObject(gameObject); }
		}

		private void OnLineRendererLoad(string assetPath, Object asset)
		{
			lineRendererPrefab = (GameObject)asset;
		}
		#endregion

		#region Pay Line Actions

		protected override void PlayOnce()
		{
			// The container is made once and kept, so a replay reuses it and the segments parented
			// under it.
			if (lineContainer == null)
			{
				var container = new GameObject();
				container.transform.parent = transform;
				container.transform.localScale = Vector3.one;
				container.transform.localPosition = Vector3.zero;
				container.transform.localEulerAngles = Vector3.zero;
				container.name = "Line Container";
				lineContainer = container.transform;
			}

			var nodes = payLine.nodes;

			// One segment per gap: with three nodes, four segments join the left cap, node 0, node
			// 1, node 2 and the right cap.
			ResizeLineRendererArray(ref lineRenderers, nodes.Count + 1, lineContainer);
			PositionEndPoints(lineRenderers, nodePositions, nodes, offset);
		
			foreach (var renderer in lineRenderers)
			{
				renderer.enabled = true;
			}

			isPlaying = true;
		}
		
		protected override void PlayLoop()
		{
			PlayOnce();
		}


		protected override void Stop()
		{
			foreach (var renderer in lineRenderers)
			{
				renderer.enabled = false;
			}
			isPlaying = false;
			payLine.Hide();
		}

		/// <summary>
		/// Each call resets the color to white, so only the alpha carries over; the value is kept
		/// in currentAlpha as the starting point of the next fade.
		/// </summary>
		protected void LineRendererAlpha(float val)
		{
			currentAlpha = val;
			foreach (var lineRend in lineRenderers)
			{
				Color lineColor = Color.white;
				lineColor.a = val;
				lineRend.SetColors(lineColor, lineColor);
			}
		}
		#endregion

		#region LineRenderer Helpers

		/// <summary>
		/// Keeps the first min(old, new) segments, clones new ones for any extra slots and destroys
		/// the surplus. For example, going from 5 to 3 keeps 0 to 2 and destroys 3 and 4, while
		/// going from 3 to 5 keeps 0 to 2 and clones 3 and 4. Equal lengths leave the array
		/// untouched.
		/// </summary>
		void ResizeLineRendererArray(ref LineRenderer[] lines, int newLength, Transform lineContainer)
		{
			if (lines.Length != newLength)
			{
				var arr = new LineRenderer[newLength];
				for (int i = 0; i < newLength; i++)
				{
					arr[i] = (lines.Length > i) ? lines[i] : CreateLineRenderer(lineContainer, lineRendererPrefab);
				}

				for (int i = arr.Length; i < lines.Length; i++)
				{
					Destroy(lines[i].gameObject);
				}

				lines = arr;
			}
		}

		LineRenderer CreateLineRenderer(Transform parent, GameObject prefab)
		{
			var go = (GameObject) Instantiate(prefab);
			if (go == null) { return null; }

			go.SetParentKeepLocalTransformation(parent);

			return go.GetComponent<LineRenderer>();
		}

		/// <summary>
		/// Each segment starts where the previous one ended, because SetReturnEnd hands back its
		/// end point as the next start.
		/// </summary>
		void PositionEndPoints(LineRenderer[] lines, PayLineNodePositionCollection nodePositions, IList<PayLineNode> nodes, Vector3 offset)
		{
			var endPos = SetReturnEnd(lines[0], nodePositions.GetLeftEndCap(nodes[0].row) + offset, GetPosition(nodes[0]) + offset);
			for (int i = 1; i < lines.Length - 1; i++)
			{
				endPos = SetReturnEnd(lines[i], endPos, GetPosition(nodes[i]) + offset);
			}
			SetReturnEnd(lines[lines.Length - 1], endPos, nodePositions.GetRightEndCap(nodes[nodes.Count - 1].row) + offset);
		}

		Vector3 SetReturnEnd(LineRenderer renderer, Vector3 startPosition, Vector3 endPosition)
		{
			// Vertex 0 gets the end point and vertex 1 gets the start; both are world positions.
			renderer.SetVertexCount(2);
			renderer.useWorldSpace = true;
			renderer.SetPosition(0, endPosition);
			renderer.SetPosition(1, startPosition);
			// The material is shared, so this render queue applies to every renderer that uses it.
			renderer.sharedMaterial.renderQueue = renderDepth;
			return endPosition;
		}

		Vector3 GetPosition(PayLineNode node)
		{
			return nodePositions[node.row, node.column];
		}
		#endregion
	}
}
