/*
 * Quest step that completes when the sea trader arrives. On each sea-trader day event it starts
 * listening for the trade controller's OnEntered; when that fires, it stops listening and reports
 * progress. The day subscription exists only while the node is enabled.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Quests.Logic;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    [NodeGroup("Trade")]
    public class WaitForSeaTraderQuestNode : QuestNode
    {
        private static readonly string _key = "wait_for_sea_trader";
        private ITradeSceneManager _tradeManager;

        protected override void OnInitialize(IObjectContainer p_playerContainer)
        {
            _tradeManager = p_playerContainer.Scene.GetElement<ITradeSceneManager>(true);
        }

        protected override void OnEnabled(IObjectContainer p_playerContainer)
        {
            _tradeManager.OnSeaTraderDay += SeaTraderDayHandler;
        }

        protected override void OnDisabled(IObjectContainer p_playerContainer)
        {
            _tradeManager.OnSeaTraderDay -= SeaTraderDayHandler;
        }

        private void SeaTraderDayHandler()
        {
            // A fresh subscription is added on each day event because SeaTraderEnteredHandler
            // removes itself after the first entry.
            _tradeManager.SeaTradeController.OnEntered += SeaTraderEnteredHandler;
        }

        private void SeaTraderEnteredHandler()
        {
            _tradeManager.SeaTradeController.OnEntered -= SeaTraderEnteredHandler;
            this.PublishOnProcess();
        }

        public override string GetObjectiveText() => LocalizationManager.GetLocalizedText("Quests", _key);

        protected override string SaveRegisterGuid() => null;
    }
}
