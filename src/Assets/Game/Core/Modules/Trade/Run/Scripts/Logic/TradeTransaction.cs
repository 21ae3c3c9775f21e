/*
 * One completed trade: the two managers involved, the stacks bought and sold, and their total
 * values.
 */
using ElleLia.VF.Items.Data;

namespace ElleLia.VF.Trade.Logic
{
	public class TradeTransaction
	{
		// Properties
		public ITradeObjectManager TradeManager { get; set; }
		public ITraderObjectManager TraderManager { get; set; }

		// Payment
		public ItemStack[] BuyItems { get; set; }
		public int BuyItemsValue { get; set; }

		// Selling
		public ItemStack[] SellItems { get; set; }
		public int SellItemsValue { get; set; }
	}
}
