/*
 * Builds bare GameObject hierarchies for the trade panel and its item list in code. Child names
 * match the reference keys that AmountBox asks for, such as "Value" and "Btn_Ok". Each panel's
 * UiElement array is handed to its PanelReferences by setting a serialized field through
 * reflection. Slot indices are fixed: the trade panel puts the carts at 3 and 4, the amount box at
 * 7 and the message box at 8, and slots without content get empty placeholder objects. List-like
 * sections carry a hidden template child.
 */
using System;
using System.Linq;

using ElleLia.Core.UI.Data;
using ElleLia.Core.UI.Presentation;
using ElleLia.VF.Items.Inventory.Presentation;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
	// The views (prefabs) of the trade panel and of its item list sub-panels, in their plainest form.
	internal static class TradeViews
	{
		public static GameObject CreateTradePanel()
		{
			var root = Create("Trade Panel", null, typeof(PanelReferences));
			var elements = new UiElement[9];

			// Slots 0 to 2 are empty placeholders that keep the later sections at their fixed
			// indices.
			for (int i = 0; i < 3; i++)
			{
				elements[i] = new UiElement(Create($"Element {i}", root));
			}

			elements[3] = CreateCart("Player Cart", root);
			elements[4] = CreateCart("Trader Cart", root);

			var footer = Create("Footer", root);
			Create("Btn_Exit", footer, typeof(Button));
			Create("Btn_Equalize", footer, typeof(Button));
			elements[5] = new UiElement(footer);

			var summary = Create("Summary", root);
			Create("Trader", summary, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "0";
			Create("Player", summary, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "0";
			Create("Btn_Confirm", summary, typeof(Button));
			elements[6] = new UiElement(summary);

			var amountBox = Create("Amount Box", root);
			Create("Background", amountBox, typeof(Image));
			Create("Value", amountBox, typeof(TextMeshProUGUI));
			Create("Btn_Decrease", amountBox, typeof(Button));
			Create("Btn_Increase", amountBox, typeof(Button));
			Create("Btn_Ok", amountBox, typeof(Button));
			Create("Btn_Cancel", amountBox, typeof(Button));
			elements[7] = new UiElement(amountBox);

			var messageBox = Create("Message Box", root);
			Create("Header", messageBox, typeof(TextMeshProUGUI));
			var option = Create("Option", messageBox, typeof(Button));
			Create("Text", option, typeof(TextMeshProUGUI));
			elements[8] = new UiElement(messageBox, Template(option));

			// The array goes in by field name through SerializedFields.Set, which throws if
			// PanelReferences has no _panelElements field.
			root.GetComponent<PanelReferences>().Set("_panelElements", elements);
			return root.gameObject;
		}

		public static GameObject CreateItemListPanel()
		{
			var root = Create("Trade Item List", null, typeof(PanelReferences));
			var elements = new UiElement[9];

			var items = Create("Items", root);
			Create("Silver", items, typeof(TextMeshProUGUI));
			Create("Weight", items, typeof(TextMeshProUGUI));
			// Slot 0 is the item grid: its Silver and Weight texts plus a hidden Slot template
			// carrying InventorySlot and Button.
			elements[0] = new UiElement(items, Template(Create("Slot", items, typeof(InventorySlot), typeof(Button))));

			// Slots 1 to 7 are placeholders, so Info lands at index 8, matching the nine-slot
			// array of the trade panel.
			for (int i = 1; i < 8; i++)
			{
				elements[i] = new UiElement(Create($"Element {i}", root));
			}

			var info = Create("Info", root);
			Create("Header", info, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = "Inventory";
			Create("Category", info, typeof(TextMeshProUGUI));
			elements[8] = new UiElement(info);

			root.GetComponent<PanelReferences>().Set("_panelElements", elements);
			return root.gameObject;
		}

		/// <summary>
		/// Each cart gets a hidden Cart Item template whose TradeCartPanelItem fields are wired to
		/// its own Icon, Amount and Button; Set returns the component, so the calls chain.
		/// </summary>
		private static UiElement CreateCart(string p_name, RectTransform p_parent)
		{
			var cart = Create(p_name, p_parent);
			var item = Create("Cart Item", cart, typeof(TradeCartPanelItem), typeof(Button));

			item.GetComponent<TradeCartPanelItem>()
				.Set("_icon", Create("Icon", item, typeof(Image)).GetComponent<Image>())
				.Set("_amount", Create("Amount", item, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>())
				.Set("_button", item.GetComponent<Button>());

			return new UiElement(cart, Template(item));
		}

		private static RectTransform Template(RectTransform p_template)
		{
			p_template.gameObject.SetActive(false);
			return p_template;
		}

		private static RectTransform Create(string p_name, RectTransform p_parent, params Type[] p_components)
		{
			// RectTransform goes first in the component list, so the new object's transform is a
			// RectTransform and the cast holds; a null parent leaves the object at the root.
			var transform = (RectTransform)new GameObject(p_name, p_components.Prepend(typeof(RectTransform)).ToArray()).transform;
			transform.SetParent(p_parent);
			return transform;
		}
	}
}
