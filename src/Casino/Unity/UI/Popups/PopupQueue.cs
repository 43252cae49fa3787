using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	/// <summary>
	/// PopupQueue is a queue of Popups that are pending display.
	/// </summary>
	public class PopupQueue : PopupCollection 
	{
		/// <summary>
		/// Both queues are created in Awake, so Add or GetAndRemoveNext called before Awake finds
		/// them null.
		/// </summary>
		private Queue<Popup> popups;
		private Queue<Popup> immediatePopups;

		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.Unity.UI.Popups.PopupQueue"/> class.
		/// </summary>
		public PopupQueue()
			: base()
		{
		}

		/// <summary>
		/// Awake this instance.
		/// </summary>
		public void Awake()
		{
			popups = new Queue<Popup>();
			immediatePopups = new Queue<Popup>();
		}

		/// <summary>
		/// Add the specified popup to the back of the queue.
		/// </summary>
		/// <param name="popup">The popup to add to the queue.</param>
		public override void Add( Popup popup ) { 
			Log.instance.Channel( "PopupDisplayer", "Adding popup " + popup.name );
			// Immediate popups go to a separate lane that is always served before normal ones,
			// whatever order they were added in.
			if ( popup.waitBehavior == Popup.WaitBehavior.Immediate ) {
				immediatePopups.Enqueue( popup );
			}
			else {
				popups.Enqueue( popup );
			 }
		}

		/// <summary>
		/// Gets the popup at the front of the queue.
		/// </summary>
		/// <returns>The popup at the front of the queue.</returns>
		public override Popup GetAndRemoveNext() { 
			// Unity's equality treats destroyed objects as null, so popups destroyed while queued
			// are dequeued and dropped here. If both lanes are empty or hold only such entries,
			// the method returns null.
			while ( immediatePopups.Count > 0 ) {
				Popup immediatePopup = immediatePopups.Dequeue();

				if ( immediatePopup != null )
				{
					return immediatePopup;
				}
			}

			while ( popups.Count > 0 ) {
				Popup pop = popups.Dequeue();

				if ( pop != null )
				{
					return pop;
				}
			}

			return null;

		}
	}
}
