using System.IO;
using System.Linq;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.UI.Data;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Trade.Example;
using ElleLia.VF.Trade.Logic;
using ElleLia.VF.Trade.Presentation;
using NUnit.Framework;
using TMPro;

namespace ElleLia.VF.Trade.Tests
{
    // Each test starts the example's scene as a new game and drives it through the host's commands.
    public abstract class SceneTest
    {
        /// <summary>
        /// Collects everything the host writes, so tests assert on event and message text.
        /// </summary>
        private protected Host Host;
        private protected StringWriter Output;

        private protected TradeScene Scene => Host.Scene;
        private protected TradeSceneManager Trade => Scene.TradeManager;

        [SetUp]
        public void StartScene()
        {
            Output = new StringWriter();
            Host = new Host(Output);
        }

        private protected void Run(params string[] p_commands)
        {
            foreach (string command in p_commands)
                Host.Execute(command);
        }

        /// <summary>
        /// Sums every stack of the name, since one item can be split over several stacks. Zero when
        /// there are none.
        /// </summary>
        private protected static int Amount(ObjectContainer p_owner, string p_item) =>
            p_owner.GetElement<IInventoryObjectManager>().GetAllStacks().Where(stack => stack.Item.Name == p_item).Sum(stack => stack.Amount);

        /// <summary>
        /// Throws when no Sea Trader is registered. Only call it once one is expected.
        /// </summary>
        private protected ObjectContainer SeaTrader => (ObjectContainer)Trade.Traders.First(trader => trader.Container.GameObject.name == "Sea Trader").Container;

        private protected UiElement Element(int p_index) => Scene.TradePanel.PanelReferences.PanelElements[p_index];

        private protected static string Text(UiElement p_element, string p_name) => p_element.GetReference<TextMeshProUGUI>(p_name).text;

        /// <summary>
        /// Element 3 is the player's cart and element 4 the trader's.
        /// </summary>
        private protected string[] Cart(int p_element) =>
            Element(p_element).RuntimeElements.Select(element => element.GetComponent<TradeCartPanelItem>()).Select(item => $"{item.ItemStack.Item.Name} {item.Amount.text}").ToArray();

        private protected TradePresentation.TradeItemListUiController List(bool p_player) =>
            (TradePresentation.TradeItemListUiController)Scene.TradePanel.SubPanels[p_player ? "Trade Player Inventory (SubPanel)" : "Trade Trader Inventory (SubPanel)"];

        /// <summary>
        /// A new item of the scheme, not one taken from any inventory.
        /// </summary>
        private protected ItemStack Stack(string p_item, int p_amount) => new(new Item(Scene.Items[p_item], 0, ""), p_amount);

        // A trade as the trade screen makes it, with the player's goods at their values.
        private protected void MakeTrade(ItemStack[] p_buy, ItemStack[] p_sell) => Trade.MakeTransaction(new TradeTransaction
        {
            TradeManager = Scene.Player.GetElement<ITradeObjectManager>(),
            TraderManager = Scene.Greta.GetElement<ITraderObjectManager>(),
            BuyItems = p_buy,
            SellItems = p_sell,
            SellItemsValue = p_sell.Sum(stack => stack.Amount * stack.Item.GetValue())
        });
    }
}
