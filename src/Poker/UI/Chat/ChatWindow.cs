/*
 * Scrolling chat log built on NGUI. Each message becomes a clone of the chatGridObject prefab,
 * parented under a UITable and named by a running count. Adding a row asks the table to
 * reposition, and the table's onReposition callback then scrolls the panel so the newest rows sit
 * at the bottom. Once the user finishes a drag, that auto-scroll stays off for the rest of the
 * component's life.
 */
namespace Wellezo.Poker.UI.Chat
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Chat;
	using Wellezo.Casino.Unity;

	public class ChatWindow : Behavior
	{
		/// <summary>
		/// Width for zero-padded row names: message 7 becomes "0000000007", which sorts before
		/// "0000000012", so ordering rows by name keeps their arrival order.
		/// </summary>
		private const int NamePadding = 10;

		[SerializeField]
		private GameObject chatGridObject;

		[SerializeField]
		private UITable chatTable;

		[SerializeField]
		private UIPanel chatPanel;

		private UIScrollView scrollView;

		protected int numberOfChatMessages;

		private Transform chatPanelTransform;

		/// <summary>
		/// True from Awake until the first finished drag; nothing here sets it back to true.
		/// </summary>
		private bool shouldAutoReposition;

		public SmartfoxChat sfxChat { get; protected set; }

		private void Awake ()
		{
			this.numberOfChatMessages = 0;

			AssertTrue(this.chatGridObject != null, "this.chatGridObject is null");
			AssertTrue(this.chatGridObject.GetComponent<ChatGridItem>() != null, "ChatWindow: The chat object doesn't have a ChatGridItem. Was the prefab set up properly?");
			AssertTrue(this.chatTable != null, "this.chatTable is null");
			AssertTrue(this.chatPanel != null, "this.chatPanel is null");

			this.scrollView = this.chatPanel.GetComponent<UIScrollView>();
			AssertTrue(this.scrollView != null, "There is no UIScrollView attached to the panel. Was the prefab set up properly?");
			this.chatPanelTransform = this.chatPanel.transform;
			this.shouldAutoReposition = true;
		}

		protected virtual void OnEnable()
		{
			this.chatTable.Reposition();
			// Every later table reposition, including the one AddObjectToDisplay triggers, ends in
			// MoveToBottom.
			this.chatTable.onReposition = this.MoveToBottom;
			this.scrollView.onDragFinished = this.OnDragFinished;
		}

		public void AddChatMessage(string message)
		{
			// The null name passes through to the virtual overload, so a subclass decides what an
			// unnamed row shows.
			AddChatMessage(null, message);
		}

		public virtual void AddChatMessage(string name, string message)
		{
			// A row is rejected only when both parts are empty; a name alone or a message alone
			// still gets a row.
			if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(message))
			{
				Singleton<Log>.instance.Warning("ChatWindow: Name and message are both null");
				return;
			}

			GameObject chatObject = NGUITools.AddChild(this.chatTable.gameObject, this.chatGridObject);
			ChatGridItem chatDisplay = chatObject.GetComponent<ChatGridItem>();
			chatDisplay.Set(name, message);

			this.AddObjectToDisplay(chatObject);
		}

		private void AddObjectToDisplay(GameObject chatObject)
		{
			this.numberOfChatMessages++;
			chatObject.name = this.numberOfChatMessages.ToString().PadLeft(NamePadding, '0');

			this.chatTable.Reposition();
		}

		private void MoveToBottom()
		{
			if (!this.shouldAutoReposition)
			{
				return;
			}

			this.scrollView.ResetPosition();

			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(this.chatTable.transform);
			// Scrolls only when the content is taller than the panel. For example, a 300-high
			// panel over 500 of table content gives 200, so the clip offset becomes -200 and the
			// panel moves up by 200; content shorter than the panel gives 0 and stays at the top.
			float clipOffsetY = this.chatPanel.height > bounds.size.y ? 0f : bounds.size.y - this.chatPanel.height;

			Vector2 clipOffset = this.chatPanel.clipOffset;
			clipOffset.y = -clipOffsetY;
			this.chatPanel.clipOffset = clipOffset;

			Vector3 localPosition = this.chatPanelTransform.localPosition;
			localPosition.y = clipOffsetY;
			this.chatPanelTransform.localPosition = localPosition;

			this.scrollView.UpdatePosition();
		}

		private void OnDragFinished()
		{
			// Any finished drag turns auto-scroll off, so new messages no longer pull the view
			// away from where the user left it.
			this.shouldAutoReposition = false;
		}
	}
}
