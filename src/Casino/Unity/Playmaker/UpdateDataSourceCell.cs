/*
 * Fills a dynamic table cell from one row of a data source when the state is entered. It gets the
 * DynamicTableDataSource and DynamicTableCell components from the two game objects and checks that
 * the row exists. It then passes that row's dictionary to the cell, and it finishes on every path.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;
using Wellezo.Casino.Unity.Playmaker;
using Wellezo.Casino.Unity.UI.DynamicTable;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory("Data Sources")]
	[Tooltip("Updates the cell with data at index from the data source.")]
	public class UpdateDataSourceCell : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Game Object for the cell")]
		public FsmGameObject dataCellObject;

		[RequiredField]
		[Tooltip("Game Object the data source is on")]
		public FsmGameObject dataSourceObject;

		[Tooltip("Which index to lookup")]
		public FsmInt index;

		private DynamicTableDataSource dataSource;

		private DynamicTableCell dataCell;

		public override void OnEnter()
		{
			this.dataSource = this.dataSourceObject.Value.GetComponent<DynamicTableDataSource>();
			// The index must be below the cell count of an initialized source. With 5 cells, an
			// index of 5 or more skips the update.
			if (this.dataSource == null || !this.dataSource.IsInitialized() || this.dataSource.GetCellCount() <= this.index.Value)
			{
				Finish();
				return;
			}
			this.dataCell = this.dataCellObject.Value.GetComponent<DynamicTableCell>();
			if (this.dataCell == null)
			{
				Finish();
				return;
			}
			UpdateCell();
			Finish();
		}

		private void UpdateCell()
		{
			this.dataCell.InitWithDictionary(this.dataSource.GetTableCellDataAtIndex(this.index.Value));
		}
	}
}
