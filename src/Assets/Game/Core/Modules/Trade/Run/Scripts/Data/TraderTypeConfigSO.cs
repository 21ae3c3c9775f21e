/*
 * Odin-serialized asset describing a kind of trader by the item categories it deals in, plus extra
 * item schemes beyond those categories.
 */
using ElleLia.VF.Items.Data;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    [CreateAssetMenu(menuName = "Configs/Trade/Trader Type", fileName = "Tradee_Type")]
    public class TraderTypeConfigSO : SerializedScriptableObject
    {
        [SerializeField]
        private ItemCategorySO[] _availableItemCategories = new ItemCategorySO[0];
        [SerializeField]
        private ItemSchemeSO[] _additionalItems = new ItemSchemeSO[0];

        /// <summary>
        /// Strips every "SO" and then turns underscores into spaces, so "Fish_TraderSO" becomes
        /// "Fish Trader".
        /// </summary>
        public string TypeName => this.name.Replace("SO", "").Replace("_", " ");
        public ItemCategorySO[] AvailableItemCategories => _availableItemCategories;
        public ItemSchemeSO[] AdditionalItems => _additionalItems;
    }
}
