/*
 * View references for one cart row. Cart sets ItemStack in AddItem, then reads it to sum values,
 * match IDs and find rows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
	public class TradeCartPanelItem : MonoBehaviour
	{
		// Editor Fields
		[SerializeField] private Image _icon = default;
		[SerializeField] private TextMeshProUGUI _amount = default;
		[SerializeField] private Button _button = default;

		public Image Icon => _icon;
		public TextMeshProUGUI Amount => _amount;
		public Button Button => _button;

		public VF.Items.Data.ItemStack ItemStack { get; set; }
	}
}
