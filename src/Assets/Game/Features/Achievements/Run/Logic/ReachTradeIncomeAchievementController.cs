/*
 * Achievement that adds up the sell value of every trade transaction and unlocks once the total
 * reaches the required income. The total is saved, reset by OnReset, and checked again on load.
 * Initialize must run before AttachEvents, because it fetches the trade scene manager.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.Achievements.Logic;
using ElleLia.VF.Progress.Logic;

namespace ElleLia.VF.Trade.Logic
{
    public class ReachTradeIncomeAchievementController : AchievementController
    {
        private const string SAVE_REGISTER_GUID = "a69d9214-ed5c-406c-a85a-ee4835ad4b6e";

        private readonly int _requiredIncome;

        private ITradeSceneManager _tradeSceneManager;

        private int _currentIncome;
        

        // Initialization
        public ReachTradeIncomeAchievementController(AchievementControllerArgs p_args, int p_requiredIncome)
            : base(p_args)
        {
            _requiredIncome = p_requiredIncome;
        }

        public override void Initialize()
        {
            _tradeSceneManager = Container.GetElement<ITradeSceneManager>();
        }

        public override void Dispose()
        {
        }


        // Event Subscriptions
        public override void AttachEvents()
        {
            // Removing the handler first means calling AttachEvents twice still leaves one
            // subscription, because removing a handler that is not attached does nothing.
            _tradeSceneManager.OnTransactionMade -= TransactionMadeHandler;
            _tradeSceneManager.OnTransactionMade += TransactionMadeHandler;
        }

        public override void DetachEvents()
        {
            _tradeSceneManager.OnTransactionMade -= TransactionMadeHandler;
        }

        protected override void OnReset()
        {
            _currentIncome = 0;
        }

        private void TransactionMadeHandler(TradeTransaction p_transaction)
        {
            // Only sold value counts. For example, with 500 required, sales worth 300 and then 250
            // give 550, and that triggers Unlock.
            _currentIncome += p_transaction.SellItemsValue;

            if (_currentIncome >= _requiredIncome)
            {
                Unlock();
            }
        }

        
        // Save/Load 

        public override string GetSaveRegisterID() => SAVE_REGISTER_GUID;

        public override void Save(ISaveRegisterController p_register)
        {
            p_register.SetValue(0u, _currentIncome, true);
        }

        public override void Load(ILoadRegisterController p_register)
        {
            _currentIncome = p_register.GetValue<int>();

            // Checking on load unlocks a saved total that already meets the threshold without
            // waiting for the next trade.
            if (_currentIncome >= _requiredIncome)
            {
                Unlock();
            }
        }
    }
}
