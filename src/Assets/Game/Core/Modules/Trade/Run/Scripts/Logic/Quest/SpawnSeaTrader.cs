/*
 * Quest logic node that, when executed, asks the scene's TradeSceneManager to spawn the trader as
 * soon as it can.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Quests.Logic;
using ElleLia.VF.Save.Logic;
using ElleLia.VF.Trade.Logic;

namespace ElleLia.VF.Trade.Logic.Quest
{
    [NodeGroup("Trade")]
    public class SpawnSeaTrader : LogicNode
    {
        protected override void OnExecute(IObjectContainer p_playerContainer)
        {
            // Does nothing while a saved game is loading.
            if (p_playerContainer.Scene.Project.GetElement<ISaveProjectManager>(true).IsLoadingGame)
                return;

            p_playerContainer.Scene.GetElement<TradeSceneManager>(true).SpawnTraderAsFastAsPossible();
        }
    }
}
