/*
 * Shows a trade assortment as a list of non-draggable slots, moves items out of that list on
 * click, and keeps silver and weight totals current. Setup returns all existing slots to the pool,
 * then adds each stack. Stackable stacks merge into an existing stack with the same ID, and each
 * newly slotted item gets a buy or sell value modifier bound. A click first asks OnStartMoveItem;
 * MoveItem then checks Bounded and CanMoveItem, reduces any origin stack, removes the moved
 * stack's slot, refreshes totals and sorting, and raises OnEndMoveItem. Slots are keyed by item
 * GUID in _slotsLookup, and searches by stack reference or by ID.Uint1 scan it linearly.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Helpers;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory;
using ElleLia.VF.Items.Inventory.Presentation;
using ElleLia.VF.Items.Presentation;
using ElleLia.VF.Trade.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
    internal partial class TradePresentation
    {
        internal partial class TradeItemListUiController : ItemListUIController
        {
            #region Events

            /// <summary>
            /// Raised on a slot click before any move; the results are combined with AND, so a
            /// single false cancels the click.
            /// </summary>
            public event BoolDelegate<ItemStack> OnStartMoveItem;
            /// <summary>
            /// Raised with the moved stack once it has left this list, so a listener can place it
            /// elsewhere.
            /// </summary>
            public event Action<ItemStack> OnEndMoveItem;
            /// <summary>
            /// Consulted by MoveItem unless the move is forced; when no one subscribes, every move
            /// passes this check.
            /// </summary>
            public event BoolDelegate<ItemStack> CanMoveItem;

            #endregion

            #region Constructors

            /// <summary>
            /// The trade scene manager resolved here is queried by both value-modifier methods each
            /// time an item's value is computed.
            /// </summary>
            public TradeItemListUiController(ref PanelControllerBaseData p_baseData, ItemListUIData p_data) : base(ref p_baseData, p_data)
            {
                _categoryText = PanelReferences.PanelElements[8].GetReference<TextMeshProUGUI>("Category");
                _tradeManager = SceneContainer.GetElement<ITradeSceneManager>();
            }

            #endregion

            #region Methods

            public override void PreActivationLogic()
            {
                base.PreActivationLogic();

                // Every activation starts on the first tab.
                SetTab(0);
            }

            public override void DeactivationLogic()
            {
                base.DeactivationLogic();

                // Handlers attached for one activation do not survive deactivation and must be
                // attached again afterwards.
                OnStartMoveItem = null;
                OnEndMoveItem = null;
                CanMoveItem = null;
            }

            #region Setup

            public void Setup(ITradeObjectManager p_tradeManager)
            {
                // This statistic supplies the maximum shown by GetWeightText; when it is null,
                // only the carried weight is shown.
                _maxWeightStatistic = p_tradeManager.Container.GetElement<ElleLia.Core.Statistics.Logic.IStatisticsObjectManager>().GetStatistic(new UintID(196614u));

                // Passes false, so these items get sell modifiers, while the other overload keeps
                // the buy default.
                SetupAssortment(p_tradeManager.GetAssortment(), false);
            }


            public void Setup(ITraderObjectManager p_tradeManager, string p_itemListHeader = null)
            {
                // The header is replaced only when a non-empty text is given; otherwise it keeps
                // its current text.
                if (!string.IsNullOrEmpty(p_itemListHeader))
                {
                    PanelReferences.PanelElements[8].GetReference<TextMeshProUGUI>("Header").SetText(p_itemListHeader, true);
                }

                _maxWeightStatistic = p_tradeManager.Container.GetElement<ElleLia.Core.Statistics.Logic.IStatisticsObjectManager>().GetStatistic(new UintID(196614u));

                SetupAssortment(p_tradeManager.GetAssortment());
            }

            private void SetupAssortment(List<ItemStack> p_assortment, bool p_useBuyModifiers = true)
            {
                // Clearing first makes a repeated Setup replace the list rather than append to it.
                foreach (ItemSlot i in _slotsLookup.Values)
                {
                    PutBackSlotToPool(i);
                }
                _slotsLookup.Clear();

                foreach (ItemStack i in p_assortment)
                {
                    // Per-item sorting is skipped here and done once below, after all stacks are
                    // in.
                    AddItem(i, true, p_useBuyModifiers);
                }

                UpdateSilver();
                UpdateWeight();
                UpdateSlotsWithCurrentSorting();
            }


            #endregion

            protected override void OnSetTab(ItemTab p_currentTab)
            {
                if (_categoryText != null)
                {
                    _categoryText.text = p_currentTab.LocalizeStringEvent.StringReference.GetLocalizedString();
                }
            }

            protected override void OnItemSlotSpawn(ItemSlot p_slot)
            {
                if (p_slot is InventorySlot panel)
                {
                    // Slots are not draggable, so items move only through clicks.
                    panel.IsDraggable = false;
                }
            }

            private ItemStack SplitItemStack(ItemStack p_originStack, int p_desireAmount)
            {
                // A copy of the origin stack with only the amount changed; the origin itself is
                // adjusted later in MoveItem.
                return new ItemStack(p_originStack)
                {
                    Amount = p_desireAmount
                };
            }

            public void MoveItem(ItemStack p_itemStack, int p_amount)
            {
                // Example: with an origin of 10 and an amount of 3, a new stack of 3 is moved and
                // the origin drops to 7.
                MoveItem(SplitItemStack(p_itemStack, p_amount), p_itemStack);
            }

            public void MoveItem(ItemStack p_itemStack, ItemStack p_originStack = null, bool p_forced = false)
            {
                // Bounded items never move, even when forced, and no event fires for them.
                if (p_itemStack.Item.Bounded)
                {
                    return;
                }

                // p_forced bypasses only this check, not the Bounded one.
                if (!p_forced && CanMoveItem != null && !CanMoveItem.InvokeAllMembers(BoolDelegateOperation.AND, p_itemStack))
                {
                    return;
                }

                if (p_originStack != null)
                {
                    // Example: 10 - 3 = 7 keeps the origin slot, while 3 - 3 = 0 removes it below.
                    int newOriginstackAmount = p_originStack.Amount - p_itemStack.Amount;
                    p_originStack.Amount = newOriginstackAmount;
                    FindElement(p_originStack).UpdateAmount(newOriginstackAmount);
                    FindElement(p_originStack).UpdateDynamicValues();

                    if (p_originStack.Amount == 0)
                    {
                        RemoveItem(p_originStack);
                    }
                }

                // A copy from SplitItemStack is a new object that no slot holds, so this finds
                // nothing; for a whole-stack click it removes the clicked slot.
                RemoveItem(p_itemStack);
                UpdateSilver();
                UpdateWeight();
                UpdateSlotsWithCurrentSorting();

                // Reached only when the move went through.
                OnEndMoveItem?.Invoke(p_itemStack);
            }

            #region Add/Remove

            public void AddItem(ItemStack p_itemStack, bool p_ignoreSorting = false, bool p_useBuyModifiers = true)
            {
                // When a merge happens no slot is created and no modifier is rebound; the existing
                // stack keeps its own.
                if (TryMergeItemStack(p_itemStack, p_useBuyModifiers))
                {
                    return;
                }

                Item itemClass = p_itemStack.Item;

                //Unbind value modifiers
                itemClass.OnGetValueModifiers -= GetBuyValueModifierForItem;
                // Removing both handlers first leaves exactly one modifier bound when the same
                // Item is added again; removing a handler that is not subscribed does nothing.
                itemClass.OnGetValueModifiers -= GetSellValueModifierForItem;

                //Bind buy or sell value modifier
                itemClass.OnGetValueModifiers += p_useBuyModifiers ? GetBuyValueModifierForItem : GetSellValueModifierForItem;

                InventorySlot panelItem = (InventorySlot)GetSlotFromPool();
                // The GUID key is what RemoveItem uses to drop the entry.
                _slotsLookup.Add(p_itemStack.Item.GUID, panelItem);

                panelItem.SetLogicInventoryStack(p_itemStack);
                panelItem.IsDraggable = false;

                Button actionButton = panelItem.GetComponent<Button>();
                // Pooled slots can still carry a click handler from an earlier item, so old
                // listeners are cleared first.
                actionButton.onClick.RemoveAllListeners();
                // The lambda captures this slot, so a click passes whatever stack the slot holds
                // at that moment.
                actionButton.onClick.AddListener(() => ItemClickedHandler(panelItem));

                UpdateStackVisibility(panelItem.ItemStack.Item.GUID);
                UpdateSilver();
                UpdateWeight();

                // Bulk setup defers sorting to a single pass.
                if (!p_ignoreSorting)
                {
                    UpdateSlotsWithCurrentSorting();
                }
            }

            private void RemoveItem(ItemStack p_itemStack)
            {
                // Matching is by stack reference, so a stack that no slot holds is ignored.
                InventorySlot panelItem = FindElement(p_itemStack);

                if (panelItem == null)
                {
                    return;
                }

                _slotsLookup.Remove(p_itemStack.Item.GUID);
                PutBackSlotToPool(panelItem);

                UpdateSilver();
                UpdateWeight();
            }

            #endregion

            private bool TryMergeItemStack(ItemStack p_itemStack, bool p_useBuyModifiers)
            {
                // Matching uses ID.Uint1, not the GUID key, so separate instances with equal IDs
                // combine.
                if (p_itemStack.Item.CanBeStacked)
                {
                    ItemStack mergeItemStack = GetItemStack(p_itemStack.Item.ID.Uint1);

                    if (mergeItemStack != null)
                    {
                        // Example: an existing 5 plus an incoming 3 becomes 8, shown on the
                        // existing slot.
                        mergeItemStack.Amount += p_itemStack.Amount;
                        InventorySlot panelItem = FindElement(mergeItemStack);
                        UpdateSlotsWithCurrentSorting();
                        panelItem.UpdateAmount(mergeItemStack.Amount);
                        panelItem.UpdateDynamicValues();
                        UpdateSilver();
                        UpdateWeight();

                        return true;
                    }
                }

                return false;
            }

            private void ItemClickedHandler(InventorySlot p_panelItem)
            {
                if (OnStartMoveItem != null)
                {
                    // With no subscribers, any click moves the whole stack.
                    if (!OnStartMoveItem.InvokeAllMembers(BoolDelegateOperation.AND, p_panelItem.ItemStack))
                    {
                        return;
                    }
                }

                // Moves the whole stack with no origin and without forcing, so CanMoveItem still
                // applies.
                MoveItem(p_panelItem.ItemStack);
            }

            public ItemStack GetItemStack(ItemSchemeSO p_itemScheme)
            {
                return GetItemStack(p_itemScheme.ElementID.Value);
            }

            private ItemStack GetItemStack(uint p_searchId)
            {
                // Linear scan that skips null slots and returns the first match, or null when
                // nothing matches.
                foreach (KeyValuePair<System.Guid, ItemSlot> item in _slotsLookup)
                {
                    if (item.Value == null)
                    {
                        continue;
                    }

                    uint value = item.Value.ItemStack.Item.ID.Uint1;

                    if (p_searchId == value)
                    {
                        return item.Value.ItemStack;
                    }
                }

                return null;
            }


            private InventorySlot FindElement(ItemStack p_itemStack)
            {
                // Returns the first slot whose stack compares equal with ==, or null.
                foreach (ItemSlot panelItem in _slotsLookup.Values)
                {
                    if (panelItem != null)
                    {
                        if (panelItem.ItemStack == p_itemStack)
                        {
                            return (InventorySlot)panelItem;
                        }
                    }
                }

                return null;
            }

            private float GetBuyValueModifierForItem(Item p_item)
            {
                // Silver returns 1.0, so its value is never scaled by the trade manager's
                // modifier.
                if(p_item.ID.Uint1 == SILVER_GUID)
                {
                    return 1.0f;
                }

                // The modifier is read on every call, so a change in the manager applies without
                // rebinding.
                return _tradeManager.GetBuyValuesModifier();
            }

            private float GetSellValueModifierForItem(Item p_item)
            {
                if (p_item.ID.Uint1 == SILVER_GUID)
                {
                    return 1.0f;
                }

                return _tradeManager.GetSellValuesModifier();
            }

            protected override string GetSilverText()
            {
                // Uses the first slot whose ID matches SILVER_GUID; without one the text is "0".
                ItemSlot silver = _slotsLookup.Values.FirstOrDefault(y => y.ItemStack.Item.ID.Uint1 == SILVER_GUID);

                if (silver == null)
                {
                    return "0";
                }

                return silver.ItemStack.Amount.ToString();
            }

            protected override string GetWeightText()
            {
                // Sums weight times amount over all slots, e.g. 2 × 1.25 + 3 × 0.5 = 4.
                float weightAmount = _slotsLookup.Select(y => y.Value.ItemStack.Item.Weight * y.Value.ItemStack.Amount).Sum();

                if (_maxWeightStatistic == null)
                {
                    // Truncates to two decimals rather than rounding: 4.567 becomes 456.7, floors
                    // to 456, and is shown as 4.56.
                    return string.Format("{0}", Mathf.FloorToInt(weightAmount * 100.0f) / 100.0f);
                }

                // The maximum from GetValue(true) is truncated to two decimals the same way.
                return string.Format("{0} / {1}", Mathf.FloorToInt(weightAmount * 100.0f) / 100.0f, Mathf.FloorToInt(_maxWeightStatistic.GetValue(true) * 100.0f) / 100.0f);
            }

            #endregion
        }
    }
}
