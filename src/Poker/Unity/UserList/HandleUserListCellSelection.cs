using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Wellezo.Poker.Unity.UserList
{
    /// <summary>
    /// Custom handler that colorizes the background sprite of a user list cell when it is
    /// selected or deselected, since the cell layout offers no other easy way to do it.
    /// </summary>
    class HandleUserListCellSelection : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// Reference to the object that is created in the Wellezo/UserList/UserListCell.prefab.
        /// </summary>
        [UnityEngine.SerializeField] UnityEngine.GameObject background;

        DynamicTableCellSelection select;
        UISprite sprite;

        /// <summary>
        /// If the default sprite is selected, make it this color.
        /// </summary>
        [UnityEngine.SerializeField] UnityEngine.Color colorSelect = UnityEngine.Color.green;

        /// <summary>
        /// If the default sprite is deselected, make it this color.
        /// </summary>
        [UnityEngine.SerializeField] UnityEngine.Color colorDeselect = UnityEngine.Color.white;

        /// <summary>
        /// The selection component must sit on this object and the UISprite on the background
        /// object. The asserts check both before the handlers are attached.
        /// </summary>
        public void Awake()
        {
            AssertTrue(null != background, "this.background was null", "DynamicTable");

            select = GetComponent<DynamicTableCellSelection>();
            AssertTrue(null != select, "this.select was null", "DynamicTable");

            sprite = background.GetComponent<UISprite>();
            AssertTrue(null != sprite, "this.sprite was null", "DynamicTable");

            select.cellSelected += HandleCellEvent;
            select.cellDeselected += HandleCellEvent;
        }

        /// <summary>
        /// Relies on select having been set in Awake.
        /// </summary>
        public void OnDestroy()
        {
            select.cellSelected -= HandleCellEvent;
            select.cellDeselected -= HandleCellEvent;
        }

        /// <summary>
        /// Both select and deselect events land here. The color follows select.isSelected rather
        /// than which event fired.
        /// </summary>
        void HandleCellEvent(DynamicTableCell cell)
        {
            if (select.isSelected)
            {
                sprite.color = colorSelect;
            }
            else
            {
                sprite.color = colorDeselect;
            }
        }
    }
}
