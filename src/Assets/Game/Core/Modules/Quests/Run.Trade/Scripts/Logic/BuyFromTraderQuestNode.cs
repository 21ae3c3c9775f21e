/*
 * Counts how many units of one configured item the player buys from traders and turns that count
 * into quest progress. OnInitialize fetches the scene trade manager, so it has to run before
 * OnEnabled subscribes to its transaction event. Each transaction adds the matching bought
 * amounts, publishes an update, and publishes process once the target is reached. The counter is
 * cleared by ResetData and kept across sessions through the save register.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Quests.Logic;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.Items.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
	[NodeGroup("Trade")]
	internal class BuyFromTraderQuestNode : QuestNode
	{
		// Constants
		private static readonly string _key = "buy_from_trader";
		private const string SAVE_REGISTER_GUID = "b3178da7-9fbf-4b16-89ef-90e10b95af71";

		// Editor Fields
		[SerializeField] private ItemSchemeSO _itemScheme = default;
		[SerializeField] private int _amount = 1;

		// Fields
		private ITradeSceneManager _tradeManager = null;
		private int _counter = default;

		protected override void OnInitialize(IObjectContainer p_playerContainer)
		{
			_tradeManager = p_playerContainer.Scene.GetElement<ITradeSceneManager>();
		}

		protected override void OnEnabled(IObjectContainer p_playerContainer)
		{
			_tradeManager.OnTransactionMade += TransactionMadeHandler;
		}

		protected override void OnDisabled(IObjectContainer p_playerContainer)
		{
			_tradeManager.OnTransactionMade -= TransactionMadeHandler;
		}

		protected override void ResetData()
		{
			_counter = 0;
		}

		private void TransactionMadeHandler(TradeTransaction p_transaction)
		{
			// Purchases are matched only by the item ID's Uint1 part against the scheme's element
			// ID, so every bought stack of that item counts.
			var id = _itemScheme.ElementID.Value;

			foreach (var itemStack in p_transaction.BuyItems)
			{
				if (itemStack.Item.ID.Uint1 == id)
				{
					_counter += itemStack.Amount;
				}
			}
			PublishOnUpdate();

			// The counter is not capped, so a transaction made after the target is reached
			// publishes process again.
			if (_counter >= _amount)
			{
				PublishOnProcess();
			}
		}

		public override string GetObjectiveText()
		{
			// Shown progress is clamped. For example, a counter of 7 with a target of 5 displays 5
			// of 5.
			return string.Format(LocalizationManager.GetLocalizedText("Quests", _key),
								 _itemScheme.Data.Name, Mathf.Min(_counter, _amount), _amount);
		}

		// Save/Load

		protected override string SaveRegisterGuid() => SAVE_REGISTER_GUID;

		protected override void OnSave(ISaveRegisterController p_register)
		{
			// The single saved value lives in slot 0, and OnLoad reads it back.
			p_register.SetValue(0u, _counter, true);
		}

		protected override void OnLoad(ILoadRegisterController p_register)
		{
			_counter = p_register.GetValue<int>();
		}
	}
}
