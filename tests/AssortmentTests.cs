using System.Collections.Generic;
using System.Linq;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Trade.Data;
using ElleLia.VF.Trade.Logic;
using NUnit.Framework;
using UnityEngine;

namespace ElleLia.VF.Trade.Tests
{
    public class AssortmentTests : SceneTest
    {
        /// <summary>
        /// Lists the shared limited pool in its stored order, so the comparisons below check order
        /// as well as amounts.
        /// </summary>
        private string[] SharedStock(TraderAssortmentConfigSO p_assortment) =>
            Trade.GetSharedLimitedItemsData(p_assortment).Items.Select(stack => $"{stack.Item.Name} x{stack.Amount}").ToArray();

        [Test]
        public void Job6_ARefreshGivesTheTiersGoodsAndTheSharedStockAndKeepsEquippedItems()
        {
            // Starting tier 0 stock. Spice stays at zero until the Market Gate is entered (see
            // Job8).
            Assert.That(Amount(Scene.Greta, "Silver"), Is.EqualTo(150));
            Assert.That(Amount(Scene.Greta, "Sword"), Is.EqualTo(2));
            Assert.That(Amount(Scene.Greta, "Grain"), Is.InRange(5, 10));
            Assert.That(Amount(Scene.Greta, "Spice"), Is.Zero);

            var sword = Scene.Greta.GetElement<ITraderObjectManager>().GetAssortment().First(stack => stack.Item.Name == "Sword");
            // Buying one of Greta's two swords also takes it out of the village's shared pool,
            // which leaves one.
            MakeTrade(new[] { Stack("Silver", 100), new ItemStack(sword.Item, 1) }, new ItemStack[0]);
            Assert.That(SharedStock(Scene.VillageAssortment), Is.EqualTo(new[] { "Sword x1" }));

            // The refresh resets silver to the tier's 150. Swords come from the shared pool, not
            // from the tier's starting two.
            Run("season");
            Assert.That(Output.ToString(), Does.Contain("[event] Traders' goods refreshed."));
            Assert.That(Amount(Scene.Greta, "Silver"), Is.EqualTo(150));
            Assert.That(Amount(Scene.Greta, "Sword"), Is.EqualTo(1));
            // The Cloak is expected to remain through the refresh.
            Assert.That(Amount(Scene.Greta, "Cloak"), Is.EqualTo(1));
            Assert.That(SharedStock(Scene.VillageAssortment), Is.EqualTo(new[] { "Sword x1" }));
        }

        [Test]
        public void Job7_ANewTradeLevelAddsItsLimitedGoodsOnceAndTradersDrawFromIt()
        {
            // The second "level 1" must add nothing. The pool holds one level's goods, and the
            // season then draws from it.
            Run("level 1", "level 1", "season");

            Assert.That(SharedStock(Scene.VillageAssortment), Is.EqualTo(new[] { "Sword x2", "Amber x3" }));
            Assert.That(SharedStock(Scene.SeaAssortment), Is.EqualTo(new[] { "Iron x10", "Amber x5" }));
            // The level doubles tier 0's numbers: silver goes from 150 to 300 and grain from 5–10
            // to 10–20.
            Assert.That(Amount(Scene.Greta, "Silver"), Is.EqualTo(300));
            Assert.That(Amount(Scene.Greta, "Grain"), Is.InRange(10, 20));
        }

        [Test]
        public void Job8_LockedGoodsAreLeftOutUntilUnlocked()
        {
            var gate = GameObject.Find("Market Gate");
            // Entering the gate disables its collider and brings Spice into Greta's goods at 2–4.
            Run("enter Market Gate");

            Assert.That(gate.GetComponent<BoxCollider>().enabled, Is.False);
            Assert.That(Amount(Scene.Greta, "Spice"), Is.InRange(2, 4));

            // Locking takes effect at once, with no season run in between.
            Run("lock Grain");
            Assert.That(Amount(Scene.Greta, "Grain"), Is.Zero);
            Run("unlock Grain");
            Assert.That(Amount(Scene.Greta, "Grain"), Is.InRange(5, 10));
        }

        [Test]
        public void Job9_PricesFollowTheModifiersAndMultipliersAndSilverKeepsItsValue()
        {
            // With no handler added, the sell modifier is the config multiplier as set.
            Scene.Config.Set("_sellMultiplier", 0.5f);
            Assert.That(Trade.GetSellValuesModifier(), Is.EqualTo(0.5f));
            Trade.OnGetBuyValuesModifier += () => 0.5f;
            Trade.OnGetSellValuesModifier += () => 0.2f;
            Run("talk Greta");

            var traderSword = List(false).GetItemStack(Scene.Items["Sword"]).Item;
            var playerIron = List(true).GetItemStack(Scene.Items["Iron"]).Item;
            // The expected values fit base × multiplier × (1 + sum of handlers). Sword: 60 × 1.5 ×
            // 1.5 = 135. Iron: 10 × 0.5 × 1.2 = 6.
            Assert.That(traderSword.GetValue(), Is.EqualTo(135));
            Assert.That(playerIron.GetValue(), Is.EqualTo(6));
            // Silver is worth 1 on both lists whatever the modifiers.
            Assert.That(List(false).GetItemStack(Scene.Items["Silver"]).Item.GetValue(), Is.EqualTo(1));
            Assert.That(List(true).GetItemStack(Scene.Items["Silver"]).Item.GetValue(), Is.EqualTo(1));
        }

        [Test]
        public void BuyValuesModifierSumsItsMembers()
        {
            // With no handlers the modifier is 1.5.
            Assert.That(Trade.GetBuyValuesModifier(), Is.EqualTo(1.5f));

            Trade.OnGetBuyValuesModifier += () => 0.25f;
            Trade.OnGetBuyValuesModifier += () => 0.25f;
            // 2.25 fits 1.5 × (1 + 0.25 + 0.25). A plain sum would give 2.0.
            Assert.That(Trade.GetBuyValuesModifier(), Is.EqualTo(2.25f));
        }

        [Test]
        public void Job17_TheSceneInstallBindsTheTradeManagerAndTheObjectsManagers()
        {
            Assert.That(Scene.Scene.GetElement<ITradeSceneManager>(), Is.SameAs(Trade));
            Assert.That(Trade.Config, Is.SameAs(Scene.Config));
            Assert.That(Trade.Traders, Has.Member(Scene.Greta.GetElement<TraderObjectManager>()));
            Assert.That(Scene.Player.GetElement<ITradeObjectManager>(), Is.InstanceOf<TradeObjectManager>());
            Assert.That(Scene.Port.GetElement<IPortBuildingManager>(), Is.Not.Null);
        }

        [Test]
        public void RepeatableItemsDrawWithinTheirTierFollowingTheCurve()
        {
            // Grain with a flat probability curve and one tier 0 entry.
            RepeatableAssortmentItem Repeatable(bool p_enabled, int p_min, int p_max, float p_probability) =>
                new RepeatableAssortmentItem(Scene.Items["Grain"])
                    .Set("_probabilityCurve", new AnimationCurve(new Keyframe(0f, p_probability), new Keyframe(1f, p_probability)))
                    .Set("_tiersData", new List<RepeatableAssortmentItem.TierData> { new() { Tier = 0, Enabled = p_enabled, MinRange = p_min, MaxRange = p_max } });

            // A disabled tier gives zero, and so does a tier with no entry (tier 1 on the next
            // line).
            Assert.That(Repeatable(false, 3, 6, 1f).GetRandomAmount(0), Is.Zero);
            Assert.That(Repeatable(true, 3, 6, 1f).GetRandomAmount(1), Is.Zero);
            Assert.That(Repeatable(true, 4, 4, 1f).GetRandomAmount(0), Is.EqualTo(4));
            // Probability 1 draws the maximum and probability 0 the minimum. In between, draws
            // stay inside the range.
            Assert.That(Repeatable(true, 3, 6, 1f).GetRandomAmount(0), Is.EqualTo(6));
            Assert.That(Repeatable(true, 3, 6, 0f).GetRandomAmount(0), Is.EqualTo(3));
            Assert.That(Enumerable.Range(0, 50).Select(_ => Repeatable(true, 3, 6, 0.5f).GetRandomAmount(0)), Is.All.InRange(3, 6));
        }

        [Test]
        public void LimitedAndRepeatableListsLeaveOutDisabledEmptyAndLockedGoods()
        {
            var limited = new LimitedAssortmentItem(Scene.Items["Amber"]).Set("_tiersData", new List<LimitedAssortmentItem.TierData>
                { new() { Tier = 0, Enabled = false, Amount = 4 }, new() { Tier = 1, Enabled = true, Amount = 3 } });
            // Tier 0 is disabled, so its Amount of 4 counts for nothing. Tier 2 has no entry.
            Assert.That(new[] { 0, 1, 2 }.Select(limited.GetAmountForTier), Is.EqualTo(new[] { 0, 3, 0 }));

            Assert.That(Scene.VillageAssortment.GetLimited(0).Select(item => (item.p_item.name, item.p_amount)), Is.EqualTo(new[] { ("Sword", 2) }));
            // Only the set passed in counts as locked. Grain is left out here while Spice is
            // drawn.
            var drawn = Scene.VillageAssortment.DrawRepeatableItems(0, new HashSet<ItemSchemeSO> { Scene.Items["Grain"] }).Select(item => item.p_item.name);
            Assert.That(drawn, Is.EquivalentTo(new[] { "Silver", "Iron", "Spice" }));
        }
    }
}
