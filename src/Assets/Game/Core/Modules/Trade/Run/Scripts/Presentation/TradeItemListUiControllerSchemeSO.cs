/*
 * Asset that builds the trade item-list panel controller and passes it the item-list UI data set
 * in the editor.
 */
using ElleLia.Core.UI.Logic;

using UnityEngine;
using ElleLia.VF.Items.Presentation;

namespace ElleLia.VF.Trade.Presentation
{
	[CreateAssetMenu(menuName = "UI/Gameplay/Trade/Trade Item List UI Controller Scheme")]
	internal class TradeItemListUiControllerSchemeSO : PanelControllerSchemeSO
	{
		// Editor Fields
		[SerializeField] private ItemListUIData _data = default;

		public override PanelController CreatePanelController(ref PanelControllerBaseData p_baseData)
		{
			// The controller type is nested inside TradePresentation.
			return new TradePresentation.TradeItemListUiController(ref p_baseData, _data);
		}
	}
}
