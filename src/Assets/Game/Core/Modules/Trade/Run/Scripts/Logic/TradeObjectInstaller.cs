/*
 * Installer that creates the trade object manager for an object container.
 */
using ElleLia.Core.Architecture.Logic;

namespace ElleLia.VF.Trade.Logic
{
	public class TradeObjectInstaller : ObjectContainerInstaller
	{
		public override void Install()
		{
			new TradeObjectManager(Container);
		}
	}
}
