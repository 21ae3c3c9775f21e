/*
 * Describes one limited-stock item: for each trader tier it stores whether the item is offered and
 * a fixed amount. GetAmountForTier turns that into a single count, which
 * TraderAssortmentConfigSO.GetLimited reads.
 */
using System.Collections.Generic;
using System.Linq;
using ElleLia.VF.Items.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    [System.Serializable]
    public class LimitedAssortmentItem
    {
        public ItemSchemeSO ItemScheme => _itemScheme;

        [SerializeField]
        private ItemSchemeSO _itemScheme;
        [SerializeField]
        private List<TierData> _tiersData = new List<TierData>();

        public LimitedAssortmentItem(ItemSchemeSO p_scheme)
        {
            _itemScheme = p_scheme;
        }

        /// <summary>
        /// Returns 0 when no entry has this tier or the entry is disabled. If several entries share
        /// a tier, the first one in the list wins.
        /// </summary>
        public int GetAmountForTier(int p_tier)
        {
            TierData data = _tiersData.FirstOrDefault((data) => data.Tier == p_tier);

            if (data == null)
                return 0;

            if (!data.Enabled)
                return 0;

            return data.Amount;
        }

        [System.Serializable]
        internal class TierData
        {
            public int Tier;
            public bool Enabled;
            public int Amount;
        }
    }
}
