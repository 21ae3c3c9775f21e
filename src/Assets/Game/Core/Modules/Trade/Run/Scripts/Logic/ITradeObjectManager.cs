/*
 * Contract for the manager of a trade session. It exposes the trader currently traded with, an
 * inventory, events for the start and end of a trade with a trader, and the list of item stacks on
 * offer.
 */
using System;
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;

namespace ElleLia.VF.Trade.Logic
{
    public interface ITradeObjectManager : ILogicManager<IObjectContainer>
    {
        ITraderObjectManager CurrentTrader { get; }
        IInventoryObjectManager Inventory { get; }

        event Action<ITraderObjectManager> OnTradeStarted;
        event Action<ITraderObjectManager> OnTradeEnded;

        void StartTrade(ITraderObjectManager p_traderManager);
        void EndTrade(ITraderObjectManager p_traderManager);
        List<ItemStack> GetAssortment();
    }
}
