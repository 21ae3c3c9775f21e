using System.IO;
using ElleLia.VF.Trade.Example;
using ElleLia.VF.Trade.Logic;
using NUnit.Framework;

namespace ElleLia.VF.Trade.Tests
{
    public class TradeScreenTests
    {
        private Host _host;
        private StringWriter _output;

        [SetUp]
        public void SetUp()
        {
            _output = new StringWriter();
            _host = new Host(_output);
        }

        [Test]
        public void TalkingToATraderOpensTheTradePanel()
        {
            _host.Execute("talk Greta");

            Assert.That(_host.Scene.TradePanel.IsActive, Is.True);
            Assert.That(_host.Scene.Player.GetElement<ITradeObjectManager>().CurrentTrader, Is.SameAs(_host.Scene.Greta.GetElement<ITraderObjectManager>()));
        }
    }
}
