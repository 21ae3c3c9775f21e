/*
 * Editor data for sea trading. It holds the weekdays and hour window when trading runs, the boat
 * prefab, the sea traders' assortments, the enter and exit icons, and the Wwise event for a
 * trader's arrival.
 */
using ElleLia.VF.DateTime.Data;
using ElleLia.VF.Trade.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
	[System.Serializable]
	internal class SeaTradeData
	{
		[SerializeField] private WeekDay[] _tradeDays = default;
		/// <summary>
		/// Only the start hour is limited to 0–24 in the inspector. The finish hour has no range,
		/// so nothing here makes it come after the start.
		/// </summary>
		[SerializeField, Range(0, 24)] private int _beginTradeHour = 0;
		[SerializeField] private int _finishTradeHour = 0;
		[SerializeField] private GameObject _boatPre = default;
		[SerializeField] private TraderAssortmentConfigSO[] _seaTradersAssortments = default;
		[SerializeField] private Sprite _traderEnterIcon = default;
		[SerializeField] private Sprite _traderExitIcon = default;
		[SerializeField] private AK.Wwise.Event _traderEnterEvent = default;
		public WeekDay[] TradeDays => _tradeDays;
		public int BeginTradeHour => _beginTradeHour;
		public int FinishTradeHour => _finishTradeHour;
		public GameObject BoatPre => _boatPre;
		public TraderAssortmentConfigSO[] SeaTradersAssortments => _seaTradersAssortments;
		public Sprite TraderEnterIcon => _traderEnterIcon;
		public Sprite TraderExitIcon => _traderExitIcon;
		/// <summary>
		/// The property name differs from the field name, but it returns the same arrival event.
		/// </summary>
		public AK.Wwise.Event TradeEnterEvent => _traderEnterEvent;
	}
}
