/*
 * View references for one inventory row on the trade screen. It holds the icon and the name,
 * amount, value, durability and weight texts, a button, and a durability bar made of a fill image
 * and a colour gradient. ItemStack holds the stack the row represents.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
	public class TradeInventoryPanelItem : MonoBehaviour
	{
		[SerializeField] private Image _icon = default;
		[SerializeField] private TextMeshProUGUI _label = default;
		[SerializeField] private TextMeshProUGUI _amount = default;
		[SerializeField] private TextMeshProUGUI _value = default;
		[SerializeField] private TextMeshProUGUI _durability = default;
		[SerializeField] private TextMeshProUGUI _weight = default;
		[SerializeField] private Button _button = default;
		
		// D" - durability bar
		[SerializeField] private GameObject _durabilityBar = default;
		[SerializeField] private Image _durabilityBarFill = default;
		/// <summary>
		/// A Gradient maps a 0–1 position to a colour, which suits a durability fraction.
		/// </summary>
		[SerializeField] private Gradient _durabilityGradient = default;

		public Image Icon => _icon;
		public TextMeshProUGUI Label => _label;
		public TextMeshProUGUI Amount => _amount;
		public TextMeshProUGUI Value => _value;
		public TextMeshProUGUI Durability => _durability;
		public TextMeshProUGUI Weight => _weight;
		public Button Button => _button;
		public GameObject DurabilityBar => _durabilityBar;
		public Image DurabilityBarFill => _durabilityBarFill;
		public Gradient DurabilityGradient => _durabilityGradient;

		/// <summary>
		/// The setter is public, so the code that fills the row assigns the stack.
		/// </summary>
		public VF.Items.Data.ItemStack ItemStack { get; set; }
	}
}
