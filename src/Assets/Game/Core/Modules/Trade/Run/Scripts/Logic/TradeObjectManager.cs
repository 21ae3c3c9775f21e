/*
 * Keeps per-object trade state. It records the current trader, raises start and end events, and
 * lists the object's inventory as item stacks. InitializeElement must run before Inventory or
 * GetAssortment is used, because it fetches the inventory manager from the container.
 */
using System;
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;

namespace ElleLia.VF.Trade.Logic
{
	public class TradeObjectManager : LogicManager<IObjectContainer>, ITradeObjectManager
	{
		//Events
		public event Action<ITraderObjectManager> OnTradeStarted = null;
		public event Action<ITraderObjectManager> OnTradeEnded = null;

		// Properties
		public IInventoryObjectManager Inventory => _inventoryManager;
		public ITraderObjectManager CurrentTrader => _currentTraderManager;

		// Dependencies
		private IInventoryObjectManager _inventoryManager = default;

		// Fields
		private ITraderObjectManager _currentTraderManager = null;

		public TradeObjectManager(
				IObjectContainer p_container) :
				base(p_container)
		{
		}

		public void InitializeElement()
		{
			_inventoryManager = Container.GetElement<IInventoryObjectManager>();
		}

		// API
		public void StartTrade(ITraderObjectManager p_traderManager)
		{
			_currentTraderManager = p_traderManager;
			// The trader is stored before listeners are told, so they can read CurrentTrader.
			OnTradeStarted?.Invoke(p_traderManager);
		}

		public void EndTrade(ITraderObjectManager p_traderManager)
		{
			// The current trader is cleared whatever trader is passed in. The argument is only
			// forwarded to listeners.
			_currentTraderManager = null;
			OnTradeEnded?.Invoke(p_traderManager);
		}

		/// <summary>
		/// Flattens the inventory's nested lookup of groups and entries into one list. Each entry
		/// gets a new ItemStack, and the result follows the lookup's enumeration order.
		/// </summary>
		public List<ItemStack> GetAssortment()
		{
			var res = new List<ItemStack>();

			foreach (var itemGroup in _inventoryManager.ItemStacksLookup)
			{
				foreach (var itemEntry in itemGroup.Value)
				{
					res.Add(new ItemStack(itemEntry.Value));
				}
			}

			return res;
		}
	}
}
