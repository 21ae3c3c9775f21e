/*
 * Drives the scene through text commands passed to Run, which advance the in-game clock in
 * minutes, then checks when the sea trader's boat and the trader appear and leave. Each wait adds
 * to the Monday 08:00 start, so every time named below is a running sum. The tests cover trade
 * days with and without a port, the boat's trail before arrival, the spawn command and the loading
 * flag, the cheat, and the quest that waits for arrival.
 */
using ElleLia.Core.Quests.Logic;
using ElleLia.VF.Notification.Logic;
using ElleLia.VF.Save.Logic;
using ElleLia.VF.Settlement.Logic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Splines;

namespace ElleLia.VF.Trade.Tests
{
    // The scene starts on a Monday at 08:00; Wednesday 00:00 is 2400 minutes away.
    public class SeaTraderTests : SceneTest
    {
        /// <summary>
        /// Null whenever no boat instance exists, so asserting Is.Null on it checks that nothing
        /// has spawned yet.
        /// </summary>
        private GameObject Boat => GameObject.Find("Trader Boat(Clone)");

        [Test]
        public void Job10_OnATradeDayAfterThePortTheSeaTraderSailsInTradesAndLeaves()
        {
            Run("build port");
            Assert.That(Output.ToString(), Does.Contain("[event] Port built."));
            Assert.That(Scene.Get<ISettlersSceneManager>().AppearingController.Enabled, Is.True);

            // 2400 minutes lands on Wednesday 00:00; the trader is still inactive there, already
            // holding 200 silver.
            Run("wait 2400");
            Assert.That(Output.ToString(), Does.Contain("[event] Sea trader day."));
            Assert.That(SeaTrader.GameObject.activeSelf, Is.False);
            Assert.That(Amount(SeaTrader, "Silver"), Is.EqualTo(200));

            // 600 more minutes reaches Wednesday 10:00, the arrival time the following checks rely
            // on.
            Run("wait 600", "talk Sea Trader");
            Assert.That(Output.ToString(), Does.Contain("[event] The sea trader has arrived."));
            Assert.That(SeaTrader.GameObject.transform.position.ToString(), Is.EqualTo("(10.0, 0.0, 8.0)"));
            Assert.That(Scene.Get<NotificationSceneManager>().Shown[0].name, Is.EqualTo("Sea Trader Arrived"));
            Assert.That(AK.Wwise.Event.Posted, Does.Contain("Play_Ship_Bell"));
            Assert.That(Scene.TradePanel.IsActive, Is.True);

            // Closing the trade and waiting 420 minutes reaches 17:00: the trader has left, but
            // the controller lives on until the boat is gone at 17:40.
            Run("input close", "wait 420");
            Assert.That(SeaTrader.GameObject.activeSelf, Is.False);
            Assert.That(Scene.Get<NotificationSceneManager>().Shown[1].name, Is.EqualTo("Sea Trader Left"));
            Assert.That(Trade.SeaTradeController, Is.Not.Null);

            Run("wait 40");
            Assert.That(Output.ToString(), Does.Contain("[event] The sea trader's boat is gone."));
            Assert.That(Trade.SeaTradeController, Is.Null);

            // 3300 minutes from Wednesday 17:40 is Saturday 00:40, so a controller exists again on
            // the next trade day.
            Run("wait 3300");
            Assert.That(Output.ToString(), Does.Contain("SATURDAY"));
            Assert.That(Trade.SeaTradeController, Is.Not.Null);
        }

        [Test]
        public void NoSeaTraderComesWithoutAPortOrOnAnotherDay()
        {
            Run("wait 2400");
            Assert.That(Trade.SeaTradeController, Is.Null);

            // Once the port is built, 1440 minutes from Wednesday 00:00 reaches Thursday, which
            // brings no trader.
            Run("build port", "wait 1440");
            Assert.That(Trade.SeaTradeController, Is.Null);
        }

        [Test]
        public void TheBoatWaitsForTheBeginHourThenFollowsItsTrail()
        {
            // Monday 08:00 plus 2939 minutes is Wednesday 08:59, when no boat exists yet.
            Run("build port", "wait 2400", "wait 539");
            Assert.That(Boat, Is.Null);

            // At 09:30 the boat sits at the halfway point of the incoming spline, while the trader
            // is still hidden.
            Run("wait 31");
            var income = GameObject.Find("Boat Trail INCOME").GetComponent<SplineContainer>().Spline;
            Assert.That(Boat.transform.position.ToString(), Is.EqualTo(income.EvaluatePosition(0.5f).ToString()));
            Assert.That(SeaTrader.GameObject.activeSelf, Is.False);
        }

        [Test]
        public void Job11_SpawnSeaTraderBringsTheBoatAtOnceOnlyWithAPortAndNotWhileLoading()
        {
            Run("spawn");
            Assert.That(Trade.SeaTradeController, Is.Null);

            // The loading flag blocks spawning even once a port exists.
            Scene.Scene.Project.GetElement<SaveProjectManager>().IsLoadingGame = true;
            Run("build port", "spawn");
            Assert.That(Trade.SeaTradeController, Is.Null);

            Scene.Scene.Project.GetElement<SaveProjectManager>().IsLoadingGame = false;
            Run("spawn");
            Assert.That(Boat.activeSelf, Is.True);
            // The trader becomes active 60 minutes after the boat is spawned.
            Run("wait 60");
            Assert.That(SeaTrader.GameObject.activeSelf, Is.True);
        }

        [Test]
        public void TheCheatBringsTheSeaTraderWithoutAPort()
        {
            Run("cheat", "wait 60");

            Assert.That(SeaTrader.GameObject.activeSelf, Is.True);
            // Two full days later the controller is gone again.
            Run("wait 1440", "wait 1440");
            Assert.That(Trade.SeaTradeController, Is.Null);
        }

        [Test]
        public void Job12_WaitForSeaTraderCompletesWhenTheSeaTraderHasArrived()
        {
            var quests = Scene.Get<QuestsSceneManager>();
            Assert.That(Scene.WaitQuest.GetObjectiveText(), Is.EqualTo("Wait for the sea trader"));

            // 59 minutes after the cheat the quest is still open; it completes at minute 60, when
            // the trader arrives.
            Run("cheat", "wait 59");
            Assert.That(quests.IsCompleted(Scene.WaitQuest), Is.False);
            Run("wait 1");
            Assert.That(quests.IsCompleted(Scene.WaitQuest), Is.True);
        }
    }
}
