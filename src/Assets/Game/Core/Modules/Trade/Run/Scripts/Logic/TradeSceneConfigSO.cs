/*
 * Scene-wide trade settings asset. It holds the number of trade levels (1–10), the sell and buy
 * price multipliers, the sea trading data, the trader settler scheme, the trader assortments and
 * the save container reference. It derives from Odin's SerializedScriptableObject so the save
 * reference can use Odin serialization.
 */
using ElleLia.Core.Save.Data;
using ElleLia.VF.DateTime.Data;
using ElleLia.VF.Settlement.Data;
using ElleLia.VF.Trade.Data;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
	[CreateAssetMenu(menuName = "Configs/Trade/Scene Config")]
	public class TradeSceneConfigSO : SerializedScriptableObject
	{
		[Range(1, 10)]
		[SerializeField] private int _tradeLevelsCount = 1;
		/// <summary>
		/// Both multipliers default to 0 until they are set in the asset.
		/// </summary>
		[SerializeField] private float _sellMultiplier = default;
		[SerializeField] private float _buyMultiplier = default;
		[SerializeField] private SeaTradeData _seaTradeData = default;
		[SerializeField] private SettlerSchemeSO _traderScheme = default;
		[SerializeField] private TraderAssortmentConfigSO[] _traderAssortments = default;
		[OdinSerialize] private SaveContainerElementRef _saveRef = default;

		internal int TradeLevelsCount => _tradeLevelsCount;
		public float SellMultiplier => _sellMultiplier;
		public float BuyMultiplier => _buyMultiplier;
		internal SeaTradeData SeaTradeData => _seaTradeData;
		public SettlerSchemeSO TraderScheme => _traderScheme;
		public TraderAssortmentConfigSO[] TraderAssortments => _traderAssortments;
		public SaveContainerElementRef SaveRef => _saveRef;
	}
}
