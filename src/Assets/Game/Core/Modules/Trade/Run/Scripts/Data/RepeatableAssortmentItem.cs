/*
 * Describes one restockable item whose quantity is drawn at random per trader tier. Each tier
 * entry gives a min and max, and GetRandomAmount starts at the min and adds one for each
 * successful random trial, with trials weighted by the probability curve.
 * TraderAssortmentConfigSO.DrawRepeatableItems calls it once per item on every draw.
 */
using System.Collections.Generic;
using System.Linq;
using ElleLia.VF.Items.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    [System.Serializable]
    public class RepeatableAssortmentItem
    {
        public ItemSchemeSO ItemScheme => _itemScheme;

        [SerializeField]
        private ItemSchemeSO _itemScheme;
        /// <summary>
        /// Maps progress through the trials (0 to 1) to the chance that each trial succeeds; the
        /// default is a flat 0.5.
        /// </summary>
        [SerializeField]
        private AnimationCurve _probabilityCurve = new(new Keyframe(0f, 0.5f), new Keyframe(1f, 0.5f));
        [SerializeField]
        private List<TierData> _tiersData = new();

        public RepeatableAssortmentItem(ItemSchemeSO p_scheme)
        {
            _itemScheme = p_scheme;
        }

        public int GetRandomAmount(int p_tier)
        {
            TierData tierData = GetTierData(p_tier);
            if (tierData == null || !tierData.Enabled)
                return 0;

            Vector2Int minMax = GetMinMaxForTier(p_tier);

            if (minMax.x == minMax.y)
                return minMax.x;

            int result = minMax.x;
            float t = 0;
            // Spaces the trials so t runs from 0 up to 1. For min 2 and max 5 the step is 1 / (5 -
            // 2 - 1) = 0.5, giving three trials at t = 0, 0.5 and 1, so the result lies between 2
            // and 5.
            float step = (1f / (minMax.y - minMax.x - 1));

            for (int i = minMax.x; i < minMax.y; i++)
            {
                float chance = Random.Range(0f, 1f);
                float probability = _probabilityCurve.Evaluate(t);

                if (chance <= probability)
                    result++;

                t += step;
            }

            return result;
        }

        internal TierData GetTierData(int p_tier)
        {
            return _tiersData.FirstOrDefault((data) => data.Tier == p_tier);
        }

        private Vector2Int GetMinMaxForTier(int p_targetTier)
        {
            TierData data = GetTierData(p_targetTier);

            if (!data.Enabled)
                return Vector2Int.zero;

            return new Vector2Int(data.MinRange, data.MaxRange);
        }

        [System.Serializable]
        internal class TierData
        {
            public int Tier;
            public bool Enabled;
            public int MinRange;
            public int MaxRange;
        }
    }
}
