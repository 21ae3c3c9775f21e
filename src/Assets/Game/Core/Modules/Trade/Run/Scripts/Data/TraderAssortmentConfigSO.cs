/*
 * Asset that defines what a trader sells: a list of limited items with fixed per-tier amounts and
 * a list of repeatable items with random per-tier amounts. GetLimited reads the fixed amounts,
 * while DrawRepeatableItems rolls new amounts and skips locked schemes. Both return only items
 * whose amount is above zero, as (scheme, amount) pairs.
 */
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.VF.Items.Data;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    [CreateAssetMenu(menuName = "Configs/Trade/Trade Assortment Config", fileName = "Trade_Assortment_Config")]
    public class TraderAssortmentConfigSO : DatabaseElementSO
    {
        [SerializeField]
        private TraderTypeConfigSO _traderType;
        [SerializeField]
        private List<RepeatableAssortmentItem> _repeatableItems = new List<RepeatableAssortmentItem>();
        [SerializeField]
        private List<LimitedAssortmentItem> _limitedItems = new List<LimitedAssortmentItem>();

        public TraderTypeConfigSO TraderType => _traderType;
        public List<RepeatableAssortmentItem> RepeatableItems => _repeatableItems;
        public List<LimitedAssortmentItem> LimitedItems => _limitedItems;
        /// <summary>
        /// Builds a display name from the asset name, so "Trade_Assortment_Config" becomes "Trade
        /// Assortment Config". Every "SO" substring is removed, not only a suffix.
        /// </summary>
        public override string ElementName => this.name.Replace("_", " ").Replace("SO", "");

        public List<(ItemSchemeSO p_item, int p_amount)> GetLimited(int p_tier)
        {
            List<(ItemSchemeSO p_item, int p_amount)> limited = new List<(ItemSchemeSO p_item, int p_amount)>();

            foreach (LimitedAssortmentItem item in _limitedItems)
            {
                int amount = item.GetAmountForTier(p_tier);
                if (amount > 0)
                    limited.Add((item.ItemScheme, amount));
            }

            return limited;
        }

        public List<(ItemSchemeSO p_item, int p_amount)> DrawRepeatableItems(int p_tier, HashSet<ItemSchemeSO> p_lockedItems)
        {
            List<(ItemSchemeSO p_item, int p_amount)> result = new List<(ItemSchemeSO p_item, int p_amount)>();

            // A null locked set is treated as empty, so every repeatable item is rolled.
            p_lockedItems ??= new HashSet<ItemSchemeSO>();

            foreach (var repeatable in _repeatableItems)
            {
                if (p_lockedItems.Contains(repeatable.ItemScheme))
                    continue;

                // Each call rolls again, so two draws for the same tier can differ.
                int amount = repeatable.GetRandomAmount(p_tier);

                if (amount > 0)
                    result.Add((repeatable.ItemScheme, amount));
            }

            return result;
        }
    }
}
