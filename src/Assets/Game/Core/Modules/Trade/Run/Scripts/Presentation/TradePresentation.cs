/*
 * UI helpers nested in the trade presentation. Cart keeps item-stack rows in a UiElement and
 * handles value, capacity, merging and click-to-move. Footer wires the exit and equalize buttons
 * with a sound. MessageBox builds option buttons on demand and reports the chosen index. Summary
 * shows the buy and sell values and raises confirm. Cart, Footer and Summary expose Initialize and
 * Dispose, and Dispose drops event subscribers.
 */
using System;
using System.Linq;

using ElleLia.Core.UI.Data;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
	internal partial class TradePresentation
	{
		/// <summary>
		/// Each cart row is a runtime child of the container carrying a TradeCartPanelItem, and
		/// that component's ItemStack is the row's data.
		/// </summary>
		internal class Cart
		{
			// Constants
			private static readonly int MAX_CAPACITY = 10;

			// Events
			public event Action<VF.Items.Data.ItemStack> OnMoveItem = null;

			// Properties
			public int Count => _container.RuntimeElements.Count;

			// Fields
			private readonly UiElement _container = default;

			public Cart(UiElement p_uiElement)
			{
				_container = p_uiElement;
			}

			public void Initialize()
			{
				
			}

			public void Dispose()
			{
				// Rows are destroyed before subscribers are dropped, which leaves the cart empty
				// for reuse.
				_container.DestroyAllRuntimeElements();
				OnMoveItem = null;
			}

			/// <summary>
			/// Adds up amount times unit value for each row. For example, rows x3 worth 5 and x1
			/// worth 20 give 35. Rows without a TradeCartPanelItem are skipped.
			/// </summary>
			public int CalculateValue()
			{
				int res = 0;

				foreach (var oItem in _container.RuntimeElements)
				{
					var panelItem = oItem.GetComponent<TradeCartPanelItem>();
					if (panelItem == null) continue;

					var itemStack = panelItem.ItemStack;
					res += itemStack.Amount * itemStack.Item.GetValue();
				}

				return res;
			}

			/// <summary>
			/// A stackable item that already has a row always fits, because AddItem will merge it.
			/// For example, with 10 rows full, adding more of a stacked item returns true, but a
			/// new item returns false.
			/// </summary>
			public bool CheckCapacity(Items.Data.ItemStack p_itemStack)
			{
				// we can store in capacity more than 10 items if it's stackable
				if (p_itemStack.Item.CanBeStacked && GetItemStack(p_itemStack.Item.ID.Uint1) != null)
				{
					return true;
				}
				
				return _container.RuntimeElements.Count < MAX_CAPACITY;
			}

			/// <summary>
			/// Returns one stack per row in row order. Unlike the other lookups, there is no null
			/// check, so every row must carry a TradeCartPanelItem.
			/// </summary>
			public VF.Items.Data.ItemStack[] GetItemStacks()
			{
				var res = new Items.Data.ItemStack[_container.RuntimeElements.Count];

				for (int i = 0; i < res.Length; i++)
				{
					var panelItem = _container.RuntimeElements[i].GetComponent<TradeCartPanelItem>();
					res[i] = panelItem.ItemStack;
				}

				return res;
			}

			/// <summary>
			/// Returns the first row's stack whose item ID Uint1 matches, or null when none does.
			/// </summary>
			private Items.Data.ItemStack GetItemStack(uint p_searchId)
			{
				foreach (var itemTemplate in _container.RuntimeElements)
				{
					var panelItem = itemTemplate.GetComponent<TradeCartPanelItem>();
					if (panelItem == null) continue;

					uint id = panelItem.ItemStack.Item.ID.Uint1;
					if (p_searchId == id) return panelItem.ItemStack;
				}

				return null;
			}

			/// <summary>
			/// Capacity is not checked here, so callers use CheckCapacity first. A new row keeps
			/// the passed stack object as its ItemStack, so a later merge changes that object's
			/// Amount.
			/// </summary>
			public void AddItem(VF.Items.Data.ItemStack p_itemStack)
			{
				if (TryMergeItemStack(p_itemStack))
					return;

				var newTemplate = _container.AddRuntimeElement();
				var runtimeItem = newTemplate.GetComponent<TradeCartPanelItem>();
				runtimeItem.Icon.sprite = p_itemStack.Item.Icon;
				runtimeItem.Amount.text = $"x{p_itemStack.Amount}";
				runtimeItem.ItemStack = p_itemStack;

				// The local function captures this row's component, so a click removes exactly
				// that row.
				void ClickedHandler() =>
					ItemClickedHandler(runtimeItem);

				runtimeItem.Button.onClick.AddListener(ClickedHandler);
			}

			/// <summary>
			/// Rows are found with the ItemStack == comparison in FindElement. An unknown stack is
			/// ignored.
			/// </summary>
			public void RemoveItem(VF.Items.Data.ItemStack p_itemStack)
			{
				var panelItem = FindElement(p_itemStack);
				if (panelItem == null)
					return;

				RemoveItem(panelItem);
			}

			private void RemoveItem(TradeCartPanelItem p_panelItem)
			{
				_container.DestroyRuntimeElement(p_panelItem.GetComponent<RectTransform>());
			}

			/// <summary>
			/// For example, a row x3 of a stackable item plus an added x2 becomes x5, its label is
			/// updated, and no row is added.
			/// </summary>
			private bool TryMergeItemStack(VF.Items.Data.ItemStack p_itemStack)
			{
				// non-stackable items should not be added together
				if (!p_itemStack.Item.CanBeStacked)
					return false;

				var equalStack = GetItemStack(p_itemStack.Item.ID.Uint1);
				if (equalStack == null)
					return false;

				equalStack.Amount += p_itemStack.Amount;
				// equalStack came from a row, so FindElement finds that row here.
				FindElement(equalStack).Amount.text = $"x{equalStack.Amount}";
				return true;
			}

			private TradeCartPanelItem FindElement(Items.Data.ItemStack p_itemStack)
			{
				foreach (var oItem in _container.RuntimeElements)
				{
					var panelItem = oItem.GetComponent<TradeCartPanelItem>();
					if (panelItem != null && panelItem.ItemStack == p_itemStack)
						return panelItem;
				}

				return null;
			}

			/// <summary>
			/// The stack is read before the row is destroyed, so it can still be handed to
			/// OnMoveItem, whose handler can move it elsewhere.
			/// </summary>
			private void ItemClickedHandler(TradeCartPanelItem p_panelItem)
			{
				var itemStack = p_panelItem.ItemStack;
				RemoveItem(p_panelItem);

				OnMoveItem?.Invoke(itemStack);
			}
		}

		internal class Footer
		{
			// Events
			public event Action OnExit = null;
			public event Action OnEqualize = null;

			// Fields
			private readonly Button _btnExit = default;
			private readonly Button _btnEqualize = default;
			private TradeAudioData _audioData;

			/// <summary>
			/// Camera.main is cached when the footer is built, and the button sounds are posted on
			/// that camera's object.
			/// </summary>
			private Camera _currentCamera;
			
			public Footer(UiElement p_uiElement, TradeAudioData p_audioData)
			{
				_btnExit = p_uiElement.GetReference<Button>("Btn_Exit");
				_btnEqualize = p_uiElement.GetReference<Button>("Btn_Equalize");
				_audioData = p_audioData;
				_currentCamera = Camera.main;
			}

			/// <summary>
			/// The listeners are added only here. Dispose removes these same method delegates.
			/// </summary>
			public void Initialize()
			{
				_btnExit.onClick.AddListener(ExitButtonClicked);
				_btnEqualize.onClick.AddListener(EqualizeButtonClicked);
			}

			public void Dispose()
			{
				OnExit = null;
				OnEqualize = null;

				_btnExit.onClick.RemoveListener(ExitButtonClicked);
				_btnEqualize.onClick.RemoveListener(EqualizeButtonClicked);
			}

			private void ExitButtonClicked()
			{
				_audioData.SelectButtonSFX?.Post(_currentCamera.gameObject);
				OnExit?.Invoke();
			}

			private void EqualizeButtonClicked()
			{
				_audioData.SelectButtonSFX?.Post(_currentCamera.gameObject);
				OnEqualize?.Invoke();
			}
		}

		internal class MessageBox
		{
			// Events
			public Action<int> OnOptionSelect = null;

			// Properties
			public bool IsActive => _container.Transform.gameObject.activeInHierarchy;

			// Fields
			private readonly UiElement _container = default;
			private readonly TextMeshProUGUI _headerText = default;

			public MessageBox(UiElement p_uiElement)
			{
				_container = p_uiElement;
				_headerText = _container.GetReference<TextMeshProUGUI>("Header");
			}

			/// <summary>
			/// Earlier buttons are destroyed first, so each Open shows only the given options.
			/// </summary>
			public void Open(string p_label, string[] p_options)
			{
				_container.DestroyAllRuntimeElements();

				for (int i = 0; i < p_options.Length; i++)
				{
					// A for loop shares one variable i across iterations. Without this copy, every
					// button would report p_options.Length.
					int buttonIndex = i;

					var button = _container.AddRuntimeElement();
					button.GetComponentInChildren<TextMeshProUGUI>().text = p_options[i];

					void ButtonClickHandler() => ButtonClickedHandler(buttonIndex);
					button.GetComponent<Button>().onClick.AddListener(ButtonClickHandler);
					button.gameObject.SetActive(true);
				}

				_headerText.text = p_label;
				_container.Transform.gameObject.SetActive(true);

				// батьківська група прораховує ширину дітей з відомими дочірніми міжами,
				// тож ширину будь якої доччірної групи потрібно перераховувати знизу вгору
				foreach (var layout in _container.Transform.gameObject.GetComponentsInChildren<LayoutGroup>().Reverse())
				{
					// GetComponentsInChildren returns parents before children, so the reversed
					// order rebuilds the deepest groups first.
					var rectTransform = layout.transform;
					LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)rectTransform);
					// rebuild twice for safety (otherwise width html's in TMP are wrong)
					LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)rectTransform);
				}
			}

			/// <summary>
			/// The handler is cleared before hiding, so callers must assign OnOptionSelect again
			/// after the next Open.
			/// </summary>
			public void Close()
			{
				OnOptionSelect = null;

				_container.Transform.gameObject.SetActive(false);
				_container.DestroyAllRuntimeElements();
			}

			private void ButtonClickedHandler(int p_buttonIndex)
			{
				OnOptionSelect?.Invoke(p_buttonIndex);
			}
		}

		internal class Summary
		{
			// Events
			public event Action OnConfirm = null;

			// Properties
			public int BuyValue { get; private set; } = 0;
			public int SellValue { get; private set; } = 0;

			// Fields
			private readonly TextMeshProUGUI _buyText = default;
			private readonly TextMeshProUGUI _sellText = default;
			private readonly Button _btnConfirm = default;

			public Summary(UiElement p_uiElement)
			{
				// The buy total is shown in the element named Trader and the sell total in Player.
				_buyText = p_uiElement.GetReference<TextMeshProUGUI>("Trader");
				_sellText = p_uiElement.GetReference<TextMeshProUGUI>("Player");

				_btnConfirm = p_uiElement.GetReference<Button>("Btn_Confirm");
			}

			public void Initialize()
			{
				_btnConfirm.onClick.AddListener(ConfirmButtonClicked);
			}

			public void Dispose()
			{
				// Dispose resets both totals and texts to zero so a reopened screen starts clean.
				Update(0, 0);
				OnConfirm = null;

				_btnConfirm.onClick.RemoveListener(ConfirmButtonClicked);
			}

			/// <summary>
			/// Stores both totals and writes them to the texts, so BuyValue and SellValue always
			/// match what is shown.
			/// </summary>
			public void Update(int p_buyValue, int p_sellValue)
			{
				BuyValue = p_buyValue;
				SellValue = p_sellValue;

				_buyText.text = BuyValue.ToString();
				_sellText.text = SellValue.ToString();
			}

			private void ConfirmButtonClicked()
			{
				OnConfirm?.Invoke();
			}
		}
	}
}
