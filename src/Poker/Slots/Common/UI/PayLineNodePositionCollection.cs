/*
 * Looks up world positions for pay line nodes and end caps in a flat list of transforms stored row
 * by row. Each row holds a left end cap, one entry per column and then a right end cap.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class PayLineNodePositionCollection : Behavior
	{
		public Transform topLeft;
		public Transform bottomRight;
		public float endCapDistance;

		public int numberOfRows;
		public int numberOfColumns;

		public List<Transform> transforms;

		/// <summary>
		/// Invalid cells return Vector3.zero instead of throwing.
		/// </summary>
		public Vector3 this[int row, int column]
		{
			get
			{
				if (IsValid(row, column))
				{
					return transforms[GetIndex(row, column)].position;
				}
				return Vector3.zero;
			}
		}

		public Vector3 GetLeftEndCap(int row)
		{
			// With 5 columns the row stride is 7, so row 1's left cap is at index 7.
			return transforms[row * (numberOfColumns + 2)].position;
		}
		public Vector3 GetRightEndCap(int row)
		{
			// Last slot of the row: with 5 columns, row 1's right cap is at 7 + 6 = 13.
			return transforms[row * (numberOfColumns + 2) + (numberOfColumns + 1)].position;
		}

		public bool IsValid(int row, int column)
		{
			int index = GetIndex(row, column);
			return row < numberOfRows && column < numberOfColumns && index < transforms.Count;
		}

		private int GetIndex(int row, int column)
		{
			// Skips the left cap: with 5 columns, row 1 column 2 is at 7 + 2 + 1 = 10.
			return row * (numberOfColumns + 2) + column + 1;
		}
	}
}
