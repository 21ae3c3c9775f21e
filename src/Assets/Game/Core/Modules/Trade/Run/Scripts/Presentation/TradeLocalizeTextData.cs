/*
 * Localized strings for the trade dialogs: the cancel and OK option labels, and two trader
 * warnings.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace ElleLia.VF.Trade.Presentation
{
	[System.Serializable]
	internal class LocalizeTextData
	{
		[SerializeField] private LocalizedString _cancelText = default;
		[SerializeField] private LocalizedString _okText = default;
		[SerializeField] private LocalizedString _traderDontHaveEnoughMoneyText = default;
		/// <summary>
		/// These are LocalizedString assets, so the texts are resolved per locale when used.
		/// </summary>
		[SerializeField] private LocalizedString _traderConfirmNotEqualCartsText = default;

		public LocalizedString CancelText => _cancelText;
		public LocalizedString OkText => _okText;
		public LocalizedString TraderDontHaveEnoughMoneyText => _traderDontHaveEnoughMoneyText;
		public LocalizedString TraderConfirmNotEqualCartsText => _traderConfirmNotEqualCartsText;
	}
}
