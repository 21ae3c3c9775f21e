/*
 * Opens the trade screen by talking to Greta, drives it through Run commands, then reads the
 * rendered lists, carts, amount box, totals and message box back as text. Slot strings take the
 * form "name xamount value". Carts are read by panel element index, with 3 for the player's cart
 * and 4 for the trader's. Element 6 holds the totals, 7 the amount box and 8 the message box. The
 * tests cover picking goods, amount box limits, cart capacity and merging, equalize, confirmation,
 * leaving, and the player's assortment and current trader.
 */
using System.Linq;
using ElleLia.Core.UI.Presentation;
using ElleLia.VF.Items.Inventory.Presentation;
using ElleLia.VF.Trade.Logic;
using ElleLia.VF.Trade.Presentation;
using ElleLia.VF.UI.Presentation;
using NUnit.Framework;

namespace ElleLia.VF.Trade.Tests
{
    public class TradeScreenTests : SceneTest
    {
        /// <summary>
        /// Flattens one side's list into strings such as "Grain x12 4"; p_player picks the player's
        /// list, otherwise the trader's.
        /// </summary>
        private string[] Slots(bool p_player) => List(p_player).Slots.Cast<InventorySlot>().Select(slot => $"{slot.ItemStack.Item.Name} {slot.AmountText} {slot.ValueText}").ToArray();

        [Test]
        public void Job1_TalkingToATraderOpensTheTradeWithBothListsAtTheirPrices()
        {
            Run("talk Greta");

            Assert.That(Scene.TradePanel.IsActive, Is.True);
            Assert.That(Scene.Get<ElleLia.Core.UI.Logic.UiSceneManager>().GetPanel<HUDPanelController>().IsActive, Is.False);
            Assert.That(Scene.Player.GetElement<ITradeObjectManager>().CurrentTrader, Is.SameAs(Scene.Greta.GetElement<ITraderObjectManager>()));
            // The player's list shows all five goods in name order with their unit values; silver
            // counts 1 each.
            Assert.That(Slots(true), Is.EqualTo(new[] { "Cloak x1 20", "Family Ring x1 30", "Grain x12 4", "Iron x3 10", "Silver x200 1" }));
            Assert.That(Slots(false), Does.Contain("Sword x2 90").And.Contain("Silver x150 1"));
            Assert.That(Text(List(false).PanelReferences.PanelElements[8], "Header"), Is.EqualTo("Greta"));
            Assert.That(Text(List(true).PanelReferences.PanelElements[8], "Category"), Is.EqualTo("All goods"));
            Assert.That(Text(List(true).PanelReferences.PanelElements[0], "Silver"), Is.EqualTo("200"));
            // Weight is shown as the current load over the limit, here 21.1 of 120.
            Assert.That(Text(List(true).PanelReferences.PanelElements[0], "Weight"), Is.EqualTo("21.1 / 120"));
        }

        [Test]
        public void Job2_PickedGoodsMoveToTheCartsAndBack()
        {
            // Family Ring stays in the list, Cloak moves straight over, and Grain opens the amount
            // box, which starts at 1 and is raised twice to 3.
            Run("talk Greta", "click player Family Ring", "click player Cloak", "click player Grain", "press Btn_Increase", "press Btn_Increase", "press Btn_Ok");

            Assert.That(Cart(3), Is.EqualTo(new[] { "Cloak x1", "Grain x3" }));
            Assert.That(Slots(true), Does.Contain("Grain x9 4").And.Contain("Family Ring x1 30").And.Not.Contain("Cloak x1 20"));
            // The player total of 32 is the Cloak at 20 plus three Grain at 4.
            Assert.That(Text(Element(6), "Player"), Is.EqualTo("32"));

            // Taking Grain out of the cart returns the whole cart stack and restores Grain x12,
            // and one Silver in the trader's cart makes the trader total 1.
            Run("click player Grain", "press Btn_Ok", "click player-cart Grain", "click trader Silver", "press Btn_Ok");

            Assert.That(Cart(3), Is.EqualTo(new[] { "Cloak x1" }));
            Assert.That(Slots(true), Does.Contain("Grain x12 4"));
            Assert.That(Text(Element(6), "Trader"), Is.EqualTo("1"));
        }

        [Test]
        public void AmountBoxKeepsItsValueWithinOneAndTheStackAndCancelMovesNothing()
        {
            // Decrease at 1 leaves the box at 1 of 3, and three increases stop at the stack size
            // of 3.
            Run("talk Greta", "click player Iron", "press Btn_Decrease");
            Assert.That(Text(Element(7), "Value"), Is.EqualTo("1 / 3"));

            Run("press Btn_Increase", "press Btn_Increase", "press Btn_Increase");
            Assert.That(Text(Element(7), "Value"), Is.EqualTo("3 / 3"));

            Run("press Btn_Cancel");
            Assert.That(Element(7).Transform.gameObject.activeSelf, Is.False);
            Assert.That(Cart(3), Is.Empty);
            Assert.That(Slots(true), Does.Contain("Iron x3 10"));
        }

        [Test]
        public void CartTakesTenEntriesButMergesAStackableAlreadyInIt()
        {
            // Builds a standalone cart from element 3 of a fresh panel, with no trade running.
            var cart = new TradePresentation.Cart(TradeViews.CreateTradePanel().GetComponent<PanelReferences>().PanelElements[3]);
            cart.AddItem(Stack("Grain", 2));
            for (int i = 0; i < 9; i++)
                cart.AddItem(Stack("Sword", 1));

            // Grain plus nine Swords fill all ten entries, so a new Sword is refused, while more
            // Grain still fits into its existing entry.
            Assert.That(cart.CheckCapacity(Stack("Sword", 1)), Is.False);
            Assert.That(cart.CheckCapacity(Stack("Grain", 1)), Is.True);

            cart.AddItem(Stack("Grain", 3));
            Assert.That(cart.Count, Is.EqualTo(10));
            // Merging keeps ten entries, and the value is 5 Grain at 4 plus 9 Swords at 60, which
            // is 560.
            Assert.That(cart.CalculateValue(), Is.EqualTo(5 * 4 + 9 * 60));
        }

        [Test]
        public void Job3_EqualizeFillsTheCartOfTheSideThatGivesLess()
        {
            // Three Grain are worth 12, so equalize puts 12 Silver in the trader's cart.
            Run("talk Greta", "click player Grain", "press Btn_Increase", "press Btn_Increase", "press Btn_Ok", "press Btn_Equalize");
            Assert.That(Cart(4), Is.EqualTo(new[] { "Silver x12" }));

            // With a Sword worth 90 on the trader's side, equalize adds 78 Silver to the player's
            // cart so that 12 + 78 matches 90.
            Run("click trader-cart Silver", "click trader Sword", "press Btn_Ok", "input equalize");
            Assert.That(Cart(3), Is.EqualTo(new[] { "Grain x3", "Silver x78" }));
            Assert.That(Text(Element(6), "Trader"), Is.EqualTo(Text(Element(6), "Player")));
        }

        [Test]
        public void EqualizeSaysSoWhenTheTraderLacksSilver()
        {
            MakeTrade(new[] { Stack("Silver", 140) }, new ElleLia.VF.Items.Data.ItemStack[0]);
            // The trader's silver cannot cover the balance here, so a message box appears and the
            // trader's cart stays empty.
            Run("talk Greta", "click player Grain", "press Btn_Increase", "press Btn_Increase", "press Btn_Ok", "press Btn_Equalize", "show trade");

            Assert.That(Output.ToString(), Does.Contain("Message box: The trader does not have enough silver. [OK] [Cancel]"));
            Assert.That(Cart(4), Is.Empty);

            Run("option Cancel");
            Assert.That(Element(8).Transform.gameObject.activeSelf, Is.False);
        }

        [Test]
        public void Job4_ConfirmTradesWhenThePlayerGivesEnoughAndAsksWhenMore()
        {
            // The trader gives 1 silver against nothing from the player, and submitting leaves the
            // panel open.
            Run("talk Greta", "press Btn_Confirm", "click trader Silver", "press Btn_Ok", "input submit");
            Assert.That(Scene.TradePanel.IsActive, Is.True);

            // Two Grain worth 8 against nothing means the player gives more, so confirm asks
            // first; Cancel keeps the panel open and moves no goods.
            Run("click trader-cart Silver", "click player Grain", "press Btn_Increase", "press Btn_Ok", "press Btn_Confirm", "option Cancel");
            Assert.That(Scene.TradePanel.IsActive, Is.True);
            Assert.That(Amount(Scene.Player, "Grain"), Is.EqualTo(12));

            int gretaGrain = Amount(Scene.Greta, "Grain");
            // Clearing the posted events makes the sell sound check apply to this trade only.
            AK.Wwise.Event.Posted.Clear();
            // Answering OK completes the trade: two Grain move from the player to Greta and the
            // panel closes.
            Run("press Btn_Confirm", "option OK");

            Assert.That(Scene.TradePanel.IsActive, Is.False);
            Assert.That(Amount(Scene.Player, "Grain"), Is.EqualTo(10));
            Assert.That(Amount(Scene.Greta, "Grain"), Is.EqualTo(gretaGrain + 2));
            Assert.That(Output.ToString(), Does.Contain("[event] Trade made: bought [] worth 0, sold [Grain x2] worth 8."));
            Assert.That(AK.Wwise.Event.Posted, Does.Contain("Play_Sell"));
        }

        [Test]
        public void Job5_LeavingEndsTheTradeAndChangesNothing()
        {
            // Closing with goods in the cart ends the trade, clears CurrentTrader and shows the
            // HUD again. It also returns the Cloak (1) and Iron (3), for a total of 4.
            Run("talk Greta", "click player Cloak", "click player Iron", "input close");

            Assert.That(Scene.TradePanel.IsActive, Is.False);
            Assert.That(Scene.Player.GetElement<ITradeObjectManager>().CurrentTrader, Is.Null);
            Assert.That(Output.ToString(), Does.Contain("[event] Trade ended with Greta."));
            Assert.That(Scene.Get<ElleLia.Core.UI.Logic.UiSceneManager>().GetPanel<HUDPanelController>().IsActive, Is.True);
            Assert.That(Amount(Scene.Player, "Cloak") + Amount(Scene.Player, "Iron"), Is.EqualTo(4));

            // Goods picked before a close are not kept in the cart when the trade is reopened.
            Run("talk Greta", "click player Grain", "press Btn_Ok", "click player Iron", "input close");
            Assert.That(Cart(3), Is.Empty);

            Run("talk Greta", "click player Grain", "press Btn_Ok");
            Assert.That(Cart(3), Is.EqualTo(new[] { "Grain x1" }));
            // The Cloak from the earlier session is back in the player's list, and only the one
            // new Grain has left it.
            Assert.That(Slots(true), Does.Contain("Cloak x1 20").And.Contain("Grain x11 4"));

            // The exit button closes the panel as well.
            Run("press Btn_Exit");
            Assert.That(Scene.TradePanel.IsActive, Is.False);
        }

        [Test]
        public void Job16_ThePlayerOffersAllItsGoodsAndTracksTheCurrentTrader()
        {
            var player = Scene.Player.GetElement<ITradeObjectManager>();
            var greta = Scene.Greta.GetElement<ITraderObjectManager>();

            // The assortment is compared without regard to order and holds every good the player
            // carries.
            Assert.That(player.GetAssortment().Select(stack => stack.Item.Name), Is.EquivalentTo(new[] { "Cloak", "Family Ring", "Grain", "Iron", "Silver" }));

            // StartTrade stores the trader, and EndTrade with the same trader clears it.
            player.StartTrade(greta);
            Assert.That(player.CurrentTrader, Is.SameAs(greta));
            player.EndTrade(greta);
            Assert.That(player.CurrentTrader, Is.Null);
        }
    }
}
