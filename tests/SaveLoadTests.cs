using System.Linq;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Trade.Logic;
using NUnit.Framework;
using UnityEngine;

namespace ElleLia.VF.Trade.Tests
{
    public class SaveLoadTests : SceneTest
    {
        [Test]
        public void Job15_ASeaTraderVisitSavedWhileTheBoatSailsInGoesOnAfterALoad()
        {
            // 2400 + 570 is Wednesday 09:30, with the boat midway along its incoming trail. The
            // load must put it back there.
            Run("build port", "wait 2400", "wait 570", "save", "load");

            Assert.That(GameObject.Find("Trader Boat(Clone)").transform.position.ToString(), Is.EqualTo("(59.0, 0.0, 50.8)"));
            Assert.That(SeaTrader.GameObject.activeSelf, Is.False);
            // Exactly one Sea Trader after the load, not a second one registered.
            Assert.That(Trade.Traders.Count(trader => trader.Container.GameObject.name == "Sea Trader"), Is.EqualTo(1));

            // The remaining 30 minutes reach the 10:00 arrival.
            Run("wait 30", "talk Sea Trader");
            Assert.That(Output.ToString(), Does.Contain("[event] The sea trader has arrived."));
            Assert.That(Amount(SeaTrader, "Silver"), Is.EqualTo(200));
            Assert.That(Scene.TradePanel.IsActive, Is.True);
        }

        [Test]
        public void TheSharedLimitedStockLoadsAsSaved()
        {
            // Buying one sword leaves Sword x1 in the pool, and "level 1" adds Amber x3. All of it
            // must come back as saved.
            var sword = Scene.Greta.GetElement<ITraderObjectManager>().GetAssortment().First(stack => stack.Item.Name == "Sword");
            MakeTrade(new[] { new ItemStack(sword.Item, 1) }, new ItemStack[0]);
            Run("level 1", "save", "load");

            var stock = Trade.GetSharedLimitedItemsData(Scene.VillageAssortment).Items.Select(stack => $"{stack.Item.Name} x{stack.Amount}");
            Assert.That(stock, Is.EqualTo(new[] { "Sword x1", "Amber x3" }));
            Assert.That(Amount(Scene.Greta, "Sword"), Is.EqualTo(1));
            Assert.That(Amount(Scene.Greta, "Amber"), Is.EqualTo(3));
        }

        [Test]
        public void TheSavedPortDecidesWhetherTheNextTradeDayBringsTheSeaTrader()
        {
            // The port built after the save is gone after the load, so Wednesday brings no sea
            // trader.
            Run("save", "build port", "load", "wait 2400");
            Assert.That(Trade.SeaTradeController, Is.Null);

            // From Wednesday 00:00, 4320 minutes is Saturday 00:00, the next trade day. This time
            // the port was saved.
            Run("build port", "save", "load", "wait 4320");
            Assert.That(Trade.SeaTradeController, Is.Not.Null);
        }

        [Test]
        public void ABoatSavedSailingOutLeavesAfterALoad()
        {
            // Saved while the boat is sailing out. After the load it must still leave on its own.
            Run("cheat", "wait 560", "save", "load");

            Assert.That(SeaTrader.GameObject.activeSelf, Is.False);
            Assert.That(Trade.SeaTradeController, Is.Not.Null);
            Run("wait 20");
            Assert.That(Output.ToString(), Does.Contain("[event] The sea trader's boat is gone."));
            Assert.That(Trade.SeaTradeController, Is.Null);
        }
    }
}
