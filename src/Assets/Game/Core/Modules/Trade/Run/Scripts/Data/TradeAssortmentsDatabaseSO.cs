/*
 * Asset that lists trader assortment configs; the field: attribute makes Unity serialize the
 * auto-property's backing field, so the Elements array is stored with the asset.
 */
using ElleLia.Core.Architecture.Data;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    [CreateAssetMenu(menuName = "Databases/Trade/Assortments Database", fileName = "Trade_Assortments_Database")]
    public class TradeAssortmentsDatabaseSO : DatabaseSO<TraderAssortmentConfigSO>
    {
        [field: SerializeField]
        public override TraderAssortmentConfigSO[] Elements { get; set; }
    }
}
