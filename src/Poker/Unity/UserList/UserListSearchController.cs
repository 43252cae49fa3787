/*
 * Shows the clear-search button while the search input holds text and the search icon while it is
 * empty.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Wellezo.Poker.Unity.UserList
{
	public class UserListSearchController : Behavior
	{
		[RequireField]
		[UnityEngine.SerializeField]
		private UIInput input;

		[RequireField]
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject clearSearchButton;

		[RequireField]
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject searchIcon;

		public void Awake()
		{
			UpdateUI();
		}

		/// <summary>
		/// UpdateUI runs after clearing so the icons match the now empty input.
		/// </summary>
		public void ClearSearch()
		{
			input.value = string.Empty;
			UpdateUI();
		}

		public void UpdateUI()
		{
			var isDirty = !string.IsNullOrEmpty(input.value);
			clearSearchButton.SetActive(isDirty);
			searchIcon.SetActive(!isDirty);
		}
	}
}
