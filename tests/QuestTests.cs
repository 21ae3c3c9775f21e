using ElleLia.Core.Quests.Logic;
using ElleLia.VF.Achievements.Logic;
using ElleLia.VF.Items.Data;
using NUnit.Framework;

namespace ElleLia.VF.Trade.Tests
{
    public class QuestTests : SceneTest
    {
        private static readonly ItemStack[] None = new ItemStack[0];

        /// <summary>
        /// Reads the scene's first achievement controller.
        /// </summary>
        private bool IsUnlocked => Scene.Get<AchievementsSceneManager>().Controllers[0].IsUnlocked;

        [Test]
        public void Job13_BuyFromTraderCountsBoughtGoodsOfItsSchemeUntilTheAmount()
        {
            var quests = Scene.Get<QuestsSceneManager>();
            Assert.That(Scene.BuyQuest.GetObjectiveText(), Is.EqualTo("Buy Iron (0/5)"));

            // Only bought Iron counts, so 0 becomes 2. Bought Grain and the 3 sold Iron change
            // nothing.
            MakeTrade(new[] { Stack("Iron", 2), Stack("Grain", 4) }, new[] { Stack("Iron", 3) });
            Assert.That(Scene.BuyQuest.GetObjectiveText(), Is.EqualTo("Buy Iron (2/5)"));

            // Progress survives a save and load.
            Run("save", "load");
            Assert.That(Scene.BuyQuest.GetObjectiveText(), Is.EqualTo("Buy Iron (2/5)"));
            Assert.That(quests.IsCompleted(Scene.BuyQuest), Is.False);

            // 2 + 4 would be 6, but the objective shows its target, 5/5.
            MakeTrade(new[] { Stack("Iron", 4) }, None);
            Assert.That(Scene.BuyQuest.GetObjectiveText(), Is.EqualTo("Buy Iron (5/5)"));
            Assert.That(Scene.Get<QuestsSceneManager>().IsCompleted(Scene.BuyQuest), Is.True);
        }

        [Test]
        public void Job14_TradeIncomeAddsUpWhatThePlayerSoldAndUnlocksAtTheRequiredIncome()
        {
            // Selling 15 Grain at 4 is 60 income. Buying the Sword adds nothing.
            MakeTrade(new[] { Stack("Sword", 1) }, new[] { Stack("Grain", 15) });
            Assert.That(IsUnlocked, Is.False);

            Run("save", "load");
            // 60 + 5 × 4 = 80, still short of the requirement.
            MakeTrade(None, new[] { Stack("Grain", 5) });
            Assert.That(IsUnlocked, Is.False);

            // 80 + 4 × 10 = 120 unlocks, so the requirement lies above 80.
            MakeTrade(None, new[] { Stack("Iron", 4) });
            Assert.That(IsUnlocked, Is.True);
        }

        [Test]
        public void ALoadedIncomeAtTheRequiredSumUnlocksAtOnce()
        {
            // 10 Iron at 10 is 100. A loaded income at or over the requirement must unlock without
            // a further trade.
            MakeTrade(None, new[] { Stack("Iron", 10) });
            Run("save", "load");

            Assert.That(IsUnlocked, Is.True);
        }
    }
}
