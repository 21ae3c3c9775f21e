/*
 * Contract for the scene-wide trade service. It exposes the configuration, the trader list and the
 * sea trader, and raises events for assortment refreshes, sea trader days, completed transactions
 * and built ports. It applies transactions, gathers buy and sell price modifiers from
 * FloatDelegate subscribers, and lets items be locked or unlocked for trade.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Architecture.Management;
using ElleLia.Helpers;
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Notification.Presentation;
using ElleLia.VF.Settlement.Logic;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    public interface ITradeSceneManager : ILogicManager<ISceneContainer>
    {
        public TradeSceneConfigSO Config { get; }
        public IReadOnlyList<TraderObjectManager> Traders { get; }
        public SeaTraderController SeaTradeController { get; }

        public event Action RefreshTradersAssortments;
        public event Action OnSeaTraderDay;
        public event Action<TradeTransaction> OnTransactionMade;
        public event Action<IPortBuildingManager> OnPortBuilt;
        public event FloatDelegate OnGetBuyValuesModifier;
        public event FloatDelegate OnGetSellValuesModifier;

        public void SetTradeLevel(int p_newLevel);
        /// <summary>
        /// Returns whether the transaction went through; the trade panel closes only when this is
        /// true.
        /// </summary>
        public bool MakeTransaction(TradeTransaction p_transaction);
        public void LockTradeItem(ItemSchemeSO p_item);
        public void UnlockTradeItem(ItemSchemeSO p_item);

        public float GetBuyValuesModifier();
        public float GetSellValuesModifier();
    }
}
