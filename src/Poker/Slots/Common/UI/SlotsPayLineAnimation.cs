/*
 * Draws a pay line through a PaylineLineDrawer. PlayOnce passes the drawer the points from the
 * row's left end cap, through each node, to the right end cap, and then shows the drawer's object.
 * Stop hides it again and calls the pay line's Hide. Color comes from SetColor, which
 * PayLineGenerator sends as a message, while DrawerAlpha changes only the tint alpha that the
 * flicker subclass animates.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Poker.Slots.Common.Model;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class SlotsPayLineAnimation : PayLineAnimation
	{
		public PaylineLineDrawer drawer;
		protected bool isPlaying;
		protected float currentAlpha;
		public Vector3 offset = Vector3.zero;
		/// <summary>
		/// When false, SetColor messages are ignored, but ForceSetColor still applies.
		/// </summary>
		public bool allowColorChange = true;

		protected Transform lineContainer { get; private set; }

		#region Initialization Methods

		protected override void Start()
		{
			base.Start();
		}

		#endregion

		#region PayLineAnimation impl

		protected override void PlayOnce()
		{
			PositionEndPoints(drawer, nodePositions, payLine.nodes, offset);
			drawer.gameObject.SetActive(true);
			isPlaying = true;
		}
		
		protected override void PlayLoop()
		{
			PlayOnce();
		}
		
		protected override void Stop()
		{
			drawer.gameObject.SetActive(false);
			isPlaying = false;
			payLine.Hide();
		}

		public void ForceSetColor(Color color)
		{
			// Keeps the drawer's current inline alpha so that a color change does not alter
			// transparency.
			color.a = drawer.inlineColor.a;
			drawer.inlineColor = color;
			drawer.refreshColor();
		}

		public void SetColor(Color color)
		{
			if (allowColorChange)
			{
				ForceSetColor(color);
			}
		}
		#endregion

		#region Seriously, Thats, Like, All You Had To Do? Yeesh.

		protected void DrawerAlpha(float val)
		{
			currentAlpha = val;
			var color = drawer.tint;
			color.a = val;
			drawer.tint = color;
			drawer.refreshColor();
		}
		#endregion

		#region Drawer Helpers

		void PositionEndPoints(PaylineLineDrawer drawer, PayLineNodePositionCollection nodePositions, IList<PayLineNode> nodes, Vector3 offset)
		{
			var parent = transform;
			// The node count plus the two end caps: three nodes give five points.
			var points = new Vector2[nodes.Count + 2];
			// Points are converted from world space into this object's local space and stored as
			// Vector2, so the local z is dropped.
			points[0] = parent.worldToLocalMatrix.MultiplyPoint(nodePositions.GetLeftEndCap(nodes[0].row) + offset);
			for (int i = 0; i < nodes.Count; i++)
			{
				points[i + 1] = parent.worldToLocalMatrix.MultiplyPoint(GetPosition(nodes[i]) + offset);
			}
			points[points.Length - 1] = parent.worldToLocalMatrix.MultiplyPoint(nodePositions.GetRightEndCap(nodes[nodes.Count - 1].row) + offset); 
			drawer.setPoints(points);
		}

		Vector3 GetPosition(PayLineNode node)
		{
			return nodePositions[node.row, node.column];
		}
#endregion
	}
}
