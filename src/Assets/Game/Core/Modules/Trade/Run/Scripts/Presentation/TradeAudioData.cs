/*
 * Wwise events for trade UI sounds. The footer posts SelectButtonSFX for both its buttons.
 */
using AK.Wwise;

namespace ElleLia.VF.Trade.Presentation
{
	[System.Serializable]
	public class TradeAudioData
	{
		public Event SellSfx = default;
		public Event BuySfx = default;
		public Event ChangeValueButtonSFX = default;
		public Event SelectButtonSFX = default;
		public Event ConfirmButtonSFX = default;
		public Event CancelButtonSFX = default;
		public Event MoveButtonSFX = default;
	}
}
