/*
 * Runs one trader's stock on top of the trader's inventory and equipment managers.
 * RefreshAssortment empties the unequipped inventory and refills it with stacks built from the
 * shared limited items, plus freshly rolled repeatable items for the current trading level.
 * Whenever an item leaves the inventory, the matching shared limited stack is reduced. Stock that
 * runs out therefore stays gone on the next refresh, and for any trader holding the same
 * TradeLimitedItemsData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Utils;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Trade.Data;
using Zenject;
using UnityEngine;
using UlongID = ElleLia.Core.Architecture.Data.UlongID;

namespace ElleLia.VF.Trade.Logic
{
    public class TraderObjectManager : LogicManager<IObjectContainer>, ITraderObjectManager
    {
        private IInventoryObjectManager _inventoryManager;
        public IInventoryObjectManager Inventory => _inventoryManager;
        internal TraderAssortmentConfigSO AssortmentConfig => _assortmentConfig;
        private IEquipmentObjectManager _equipmentManager;

        private TraderAssortmentConfigSO _assortmentConfig;
        private TradeLimitedItemsData _sharedLimitedItems;
        /// <summary>
        /// Schemes this trader may not sell; they are skipped when drawing repeatable items and
        /// hidden from GetAssortment.
        /// </summary>
        private HashSet<ItemSchemeSO> _lockedItems = new();
        private int _tradingLevel;

        public TraderObjectManager(IObjectContainer p_container, [InjectOptional] TraderAssortmentConfigSO p_assortmentConfig) : base(p_container)
        {
            _assortmentConfig = p_assortmentConfig;

            if (_assortmentConfig != null)
            {
                // The config may be absent when injected; SetAssortmentConfig can supply it and
                // the shared data later.
                _sharedLimitedItems = Container.Scene.GetElement<TradeSceneManager>(true).GetSharedLimitedItemsData(_assortmentConfig);
            }
        }

        public void InitializeElement()
        {
            _inventoryManager = Container.GetElement<IInventoryObjectManager>(true);
            _equipmentManager = Container.GetElement<IEquipmentObjectManager>(true);
            _inventoryManager.OnRemoveItems += InventoryRemoveItemsHandler;
            Container.Scene.GetElement<TradeSceneManager>(true).AddTrader(this);
        }

        public void DisposeElement()
        {
            Container.Scene.GetElement<TradeSceneManager>(true).RemoveTrader(this);
        }

        internal void SetAssortmentConfig(TraderAssortmentConfigSO p_assortment, TradeLimitedItemsData p_sharedLimitedItems)
        {
            _assortmentConfig = p_assortment;
            _sharedLimitedItems = p_sharedLimitedItems;
        }

        internal void SetTradingLevel(int p_level)
        {
            _tradingLevel = p_level;
        }

        internal void UpdateLockedItems(HashSet<ItemSchemeSO> p_lockedItems)
        {
            _lockedItems = p_lockedItems;
        }

        public List<ItemStack> GetAssortment()
        {
            List<ItemStack> assortment = new();
            // Locked schemes are compared by ElementID against the first part of each item's ID,
            // which is the part CreateAssortmentItems fills with the scheme ID.
            HashSet<UintID> lockedIDs = _lockedItems.Where(p_scheme => p_scheme != null).Select(p_scheme => p_scheme.ElementID).ToHashSet();

            foreach (var itemStack in _inventoryManager.GetAllStacks())
            {
                // Equipped stacks stay with the trader and are never offered; the result holds new
                // stacks built from the inventory ones.
                if (!lockedIDs.Contains(new UintID(itemStack.Item.ID.Uint1)) && !_equipmentManager.IsEquipped(itemStack))
                    assortment.Add(new ItemStack(itemStack));
            }

            return assortment;
        }

        public void RefreshAssortment()
        {
            if (_assortmentConfig == null)
            {
                Debug.LogError($"AssormtentConfig is null in {Container.GameObject.name}!");
                return;
            }

            CreateAssortmentItems();
        }

        private void CreateAssortmentItems()
        {
            if (_inventoryManager == null)
                return;

            // Unsubscribed while clearing, so removing old stock does not reduce the shared
            // limited items; it is resubscribed right after.
            _inventoryManager.OnRemoveItems -= InventoryRemoveItemsHandler;
            foreach (ItemStack stack in _inventoryManager.GetAllStacks())
            {
                if (!_equipmentManager.IsEquipped(stack))
                    _inventoryManager.Remove(stack);
            }
            _inventoryManager.OnRemoveItems += InventoryRemoveItemsHandler;

            // Each limited stack keeps its GUID, which InventoryRemoveItemsHandler matches to find
            // the shared entry to reduce.
            foreach (ItemStack stack in _sharedLimitedItems.Items)
            {
                _inventoryManager.AddWithGuid(new ItemStack(stack));
            }

            List<(ItemSchemeSO p_item, int p_amount)> items = _assortmentConfig.DrawRepeatableItems(_tradingLevel, _lockedItems);

            foreach ((ItemSchemeSO p_item, int p_amount) in items)
            {
                UlongID itemSchemeID = new UlongID(p_item.ElementID.Value, 0);

                // Stackable items go in as one stack with an empty GUID. Non-stackable items get
                // one stack per unit, each with a new GUID, so an amount of 3 makes three stacks
                // of 1.
                if (p_item.Data.CanBeStacked)
                    _inventoryManager.Add(itemSchemeID, "", p_amount);
                else
                {
                    for (int i = 0; i < p_amount; i++)
                        _inventoryManager.Add(itemSchemeID, Guid.NewGuid().ToString(), 1);
                }
            }
        }

        private void InventoryRemoveItemsHandler(Item p_item, int p_removeAmount)
        {
            if (_sharedLimitedItems == null)
                return;

            // Only removals whose GUID matches a shared limited stack change the shared data; all
            // other removals are ignored.
            ItemStack stack = _sharedLimitedItems.Items.FirstOrDefault(stack => stack.Item.GUID == p_item.GUID);

            if (stack != null)
            {
                stack.Amount -= p_removeAmount;

                // Stacks that reach zero or below are dropped, so later refreshes no longer add
                // them.
                if (stack.Amount <= 0)
                    _sharedLimitedItems.Items.Remove(stack);
            }
        }
    }
}
