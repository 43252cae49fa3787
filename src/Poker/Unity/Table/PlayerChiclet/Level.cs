/*
 * Holds inspector-assigned icon and label objects; it has no behaviour.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.Unity.Table.PlayerChiclet
{
	public class Level : Behavior {
		
		public GameObject icon;
		public GameObject label;
		
		public Level () {
		}
	}
}
