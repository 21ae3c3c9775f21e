/*
 * Runs the sea trader's visit through four stages: WAITING, ENTERING, TRADING and EXITING. On each
 * Tick the current hour is compared with the sea trade hours. Within them, a waiting trader sets
 * the boat off along the income trail. At or past the finish hour, a trading trader is sent off
 * along the outcome trail. When the boat controller raises OnTraversed, the trader goes ashore and
 * the arrival notification shows, or the boat is hidden after leaving. SetTraderAshore moves the
 * trader object and switches it on or off. Save and Load keep the stage, the assortment ID and the
 * boat's state, so a loaded visit resumes on the right trail and position.
 */
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Notification.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.Terrain.Waypoints.Logic;
using ElleLia.VF.Trade.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    public class SeaTraderController
    {
        private enum Stage
        {
            WAITING,
            ENTERING,
            TRADING,
            EXITING
        }

        private readonly INotificationSceneManager _notificationManager;
        private readonly IDateTimeSceneManager _dateTimeManager;
        private readonly SeaTradeData _seaTradeData;
        private readonly BoatTrail _incomeTrail;
        private readonly BoatTrail _outcomeTrail;
        private readonly WaypointDefinitionSO _seaTraderWaypoint;
        private readonly TraderObjectManager _traderManager;
        private readonly TraderBoatController _boatController;
        /// <summary>
        /// Starts at WAITING, and the constructor also puts the trader aboard.
        /// </summary>
        private Stage _stage = Stage.WAITING;

        public event Action OnEntered;
        public event Action OnExited;

        internal SeaTraderController(INotificationSceneManager p_notificationManager, IDateTimeSceneManager p_dateTimeManager, TradeSceneConfigSO p_config,
            BoatTrail p_incomeTrail, BoatTrail p_outcomeTrail, WaypointDefinitionSO p_seaTraderWaypoint, TraderObjectManager p_traderManager)
        {
            _notificationManager = p_notificationManager;
            _dateTimeManager = p_dateTimeManager;
            _seaTradeData = p_config.SeaTradeData;
            _incomeTrail = p_incomeTrail;
            _outcomeTrail = p_outcomeTrail;
            _seaTraderWaypoint = p_seaTraderWaypoint;
            _traderManager = p_traderManager;
            // This controller owns the boat controller and disposes of it in Dispose.
            _boatController = new TraderBoatController(_seaTradeData.BoatPre, p_dateTimeManager);

            // The trader starts hidden at the boat's trader waypoint.
            SetTraderAshore(false);
        }

        public void Dispose()
        {
            _boatController.Dispose();
        }

        public void TraverseEnter()
        {
            // Ignored unless the stage is WAITING, so repeated calls during trade hours start the
            // boat only once.
            if (_stage != Stage.WAITING)
                return;

            _stage = Stage.ENTERING;
            _boatController.Traverse(_incomeTrail);
            _boatController.OnTraversed += EnteredHandler;
        }

        public void Tick()
        {
            // Whole hours since midnight. For example, 545 minutes gives hour 9, which falls
            // within 9 to 17 in the example data.
            int hour = _dateTimeManager.Day.Time.GetTotalMinutes() / 60;

            // WAITING starts entering only within the hours, and TRADING leaves once the hour
            // reaches the finish hour. ENTERING and EXITING move on only through OnTraversed.
            if (_stage == Stage.WAITING && hour >= _seaTradeData.BeginTradeHour && hour < _seaTradeData.FinishTradeHour)
                TraverseEnter();
            else if (_stage == Stage.TRADING && hour >= _seaTradeData.FinishTradeHour)
                TraverseExit();

            // The boat advances on every tick, whatever the stage.
            _boatController.Tick();
        }

        private void EnteredHandler()
        {
            _stage = Stage.TRADING;
            SetTraderAshore(true);

            // The enter sound is posted on the boat object when one is set.
            _seaTradeData.TradeEnterEvent?.Post(_boatController.BoatObject);
            _notificationManager.Show(_seaTradeData.TraderEnterIcon);
            OnEntered?.Invoke();
        }

        private void TraverseExit()
        {
            _stage = Stage.EXITING;
            // The trader is put aboard and hidden before the boat leaves.
            SetTraderAshore(false);

            _notificationManager.Show(_seaTradeData.TraderExitIcon);
            _boatController.Traverse(_outcomeTrail);
            _boatController.OnTraversed += ExitedHandler;
        }

        private void ExitedHandler()
        {
            // The boat is hidden and the stage stays EXITING.
            _boatController.BoatObject.SetActive(false);
            OnExited?.Invoke();
        }

        // The trader stands at the sea trader waypoint, or is aboard (inactive) at the boat's trader waypoint.
        private void SetTraderAshore(bool p_ashore)
        {
            GameObject trader = _traderManager.Container.GameObject;

            // Ashore, the position comes from the waypoints manager for the sea trader waypoint.
            // Aboard, it is the boat's trader waypoint.
            trader.transform.position = p_ashore
                ? _traderManager.Container.Scene.GetElement<IWaypointsSceneManager>(true).GetPosition(_seaTraderWaypoint)
                : _boatController.WaypointTransform.position;
            trader.SetActive(p_ashore);
        }

        public void Save(ISaveRegisterController p_register)
        {
            // The stage is stored as an int, and Load casts it back.
            p_register.SetValue((uint) SaveKeyTrade.SEA_TRADER_STAGE, (int) _stage, true);
            p_register.SetValue((uint) SaveKeyTrade.SEA_TRADER_ASSORTMENT, _traderManager.AssortmentConfig.ElementID, true);
            _boatController.Save(p_register);
        }

        public void Load(ILoadRegisterController p_register)
        {
            // The assortment is restored first. Its ID is looked up in the project databases and
            // set together with the limited items data that the trade manager shares.
            UintID assortmentID = p_register.GetValue<UintID>((uint) SaveKeyTrade.SEA_TRADER_ASSORTMENT, true);
            TraderAssortmentConfigSO assortment = _traderManager.Container.Scene.Project.Databases.GetDatabaseElement<TraderAssortmentConfigSO>(assortmentID);
            _traderManager.SetAssortmentConfig(assortment, _traderManager.Container.Scene.GetElement<TradeSceneManager>(true).GetSharedLimitedItemsData(assortment));

            _stage = (Stage) p_register.GetValue<int>((uint) SaveKeyTrade.SEA_TRADER_STAGE, true);

            // A waiting trader keeps the constructor's state: aboard and hidden.
            if (_stage == Stage.WAITING)
                return;

            // Restarts the matching trail, the outcome trail for EXITING and the income trail
            // otherwise, TRADING included. WarpTraverse then moves the boat to the saved values.
            _boatController.Traverse(_stage == Stage.EXITING ? _outcomeTrail : _incomeTrail);

            // Hooks the same handlers as a live run. TRADING gets none, because its arrival has
            // already happened.
            if (_stage == Stage.ENTERING)
                _boatController.OnTraversed += EnteredHandler;
            else if (_stage == Stage.EXITING)
                _boatController.OnTraversed += ExitedHandler;

            _boatController.WarpTraverse(p_register.GetValue<int>(9u, true), p_register.GetValue<byte>(10u, true));
            // The trader is ashore only when the stage is TRADING.
            SetTraderAshore(_stage == Stage.TRADING);
        }
    }
}
