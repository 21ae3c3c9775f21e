/*
 * Fields of the nested trade item list controller: a TextMeshPro text for the category, the trade
 * scene manager, and the max-weight statistic, the only field not readonly and so assignable after
 * construction.
 */
using ElleLia.Core.Statistics.Logic;
using ElleLia.VF.Trade.Logic;
using TMPro;

namespace ElleLia.VF.Trade.Presentation
{
    internal partial class TradePresentation
    {
        internal partial class TradeItemListUiController
        {
            #region Constants

            // Scheme ID of the currency item (silver)
            internal const uint SILVER_GUID = 1u;

            #endregion

            #region Fields

            private readonly TextMeshProUGUI _categoryText;
            private readonly ITradeSceneManager _tradeManager;
            private IStatistic _maxWeightStatistic;

            #endregion
        }
    }
}
