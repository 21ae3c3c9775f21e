/*
 * Coordinates trading for a scene. It keeps the registered traders, one pool of limited items per
 * trade assortment that grows as the trade level rises, and a set of item schemes locked from
 * trade that is pushed to every trader on each refresh. InitializeElement connects it to the save,
 * calendar, construction and dialogue managers, registers the Lua start_trade function and spawns
 * the sea trader settler. After a port is built, each configured weekday creates a
 * SeaTraderController for that settler with a random assortment, and the controller is disposed
 * when the trader exits. Save writes each pool to its own runtime register, and Load restores the
 * pools and rebuilds the controller if a sea trade day was active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Extensions;
using ElleLia.Core.Save.Logic;
using ElleLia.Helpers;
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.DateTime.Data;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Notification.Logic;
using ElleLia.VF.Save.Logic;
using ElleLia.VF.Settlement.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.Trade.Data;
using PixelCrushers.DialogueSystem;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ElleLia.VF.Trade.Logic
{
    public class TradeSceneManager : LogicManager<ISceneContainer>, ITradeSceneManager
    {
        public TradeSceneConfigSO Config            => _config;
        public IReadOnlyList<TraderObjectManager> Traders => _traders;
        public SeaTraderController SeaTradeController => _seaTraderController;

        public event Action RefreshTradersAssortments;
        public event Action OnSeaTraderDay;
        public event Action<TradeTransaction> OnTransactionMade;
        public event Action<IPortBuildingManager> OnPortBuilt;
        public event FloatDelegate OnGetBuyValuesModifier;
        public event FloatDelegate OnGetSellValuesModifier;

        private readonly TradeSceneConfigSO _config;
        private readonly Dictionary<BoatTrail.TrailType, BoatTrail> _boatTrails;
        private readonly List<TradeLimitedItemsData> _sharedLimitedItemsData;
        private readonly List<TraderObjectManager> _traders;
        private readonly HashSet<ItemSchemeSO> _itemsLockedForTrade;
        private readonly WaypointDefinitionSO _seaTraderWaypoint;
        private IDateTimeSceneManager _dateTimeManager;
        private INotificationSceneManager _notificationManager;
        private IDialoguesSceneManager _dialoguesManager;
        private ISaveSceneManager _saveSceneManager;
        private IConstructionSceneManager _constructionsManager;
        private SeaTraderController _seaTraderController;
        private TraderObjectManager _seaTraderManager;
        /// <summary>
        /// Starts at -1 so that the constructor's SetTradeLevel(0) gets past the equality guard and
        /// seeds the level-0 limited items.
        /// </summary>
        private int _currentTradingLevel = -1;
        /// <summary>
        /// Interaction captured when start_trade runs from Lua; it is read only after the dialogue
        /// ends, to find the trader to trade with.
        /// </summary>
        private Interaction.Logic.Interaction _cacheInteraction;
        /// <summary>
        /// Gates sea trader days; it is set when a port is built, restored from save, or forced
        /// briefly by the cheat.
        /// </summary>
        private bool _isPortBuilt;
        
        public TradeSceneManager(ISceneContainer p_container, TradeSceneConfigSO p_config, WaypointDefinitionSO p_seaTraderWaypoint) : base(p_container)
        {
            _config = p_config;
            _seaTraderWaypoint = p_seaTraderWaypoint;
            _boatTrails = new Dictionary<BoatTrail.TrailType, BoatTrail>();
            _traders = new List<TraderObjectManager>();
            _sharedLimitedItemsData = new List<TradeLimitedItemsData>();
            _itemsLockedForTrade = new HashSet<ItemSchemeSO>();
            
            // Creates one limited-items entry for each assortment in the database;
            // GetSharedLimitedItemsData later looks these entries up by assortment reference.
            foreach (TraderAssortmentConfigSO assortment in Container.Project.Databases.GetElement<TradeAssortmentsDatabaseSO>().Elements)
            {
                _sharedLimitedItemsData.Add(new TradeLimitedItemsData{Assortment = assortment});
            }
            
            SetTradeLevel(0);
        }
        
        public void InitializeElement()
        {
            _dialoguesManager = Container.GetElement<IDialoguesSceneManager>();
            _saveSceneManager = Container.GetElement<ISaveSceneManager>();
            // The same Save/Load pair must be passed to UnsubscribeRegister in DisposeElement.
            _saveSceneManager.SubscribeRegister(_config.SaveRef, Save, Load);

            _dateTimeManager = Container.GetElement<IDateTimeSceneManager>();
            // A season change refreshes every trader's assortment, and each new day checks whether
            // the sea trader should come.
            _dateTimeManager.Calendar.OnSeasonChanged += RefreshAllTradersAssortments;
            _dateTimeManager.Calendar.OnNextDay += CheckIsSeaTraderDay;
            
            _constructionsManager = Container.GetElement<IConstructionSceneManager>();
            _constructionsManager.OnConstructionBuilt += ConstructionBuiltHandler;
            
            _notificationManager = Container.GetElement<INotificationSceneManager>();

            // StartTrade does not open trade itself; it caches the interaction and waits for the
            // current dialogue to end.
            Lua.RegisterFunction("start_trade", this, SymbolExtensions.GetMethodInfo(() => StartTrade()));
            
            // Spawns the sea trader settler up front so StartSeaTraderDay can reuse the same
            // trader every visit.
            CreateSettler();
        }

        public void DisposeElement()
        {
            OnPortBuilt = null;
            OnGetBuyValuesModifier = null;
            OnGetSellValuesModifier = null;
            
            _saveSceneManager.UnsubscribeRegister(_config.SaveRef, Save, Load);
            Lua.UnregisterFunction("start_trade");
        }

        public void TickElement()
        {
            // Null outside an active sea trader visit, so ticking does nothing then.
            _seaTraderController?.Tick();
        }

        public void SetTradeLevel(int p_newLevel)
        {
            // Setting the current level again is a no-op, so that level's limited items are not
            // added a second time.
            if (_currentTradingLevel == p_newLevel)
            {
                return;
            }

            Debug.Log($"(Trade) Changed trade level {_currentTradingLevel} -> {p_newLevel}");
            _currentTradingLevel = p_newLevel;
            
            // Add limited items when level up.
            foreach (TradeLimitedItemsData data in _sharedLimitedItemsData)
            {
                // Worked example: if an assortment lists (scheme A, 5) for the new level and its
                // pool already holds 3 of A, the pool ends with 8; if A is absent, a new stack of
                // 5 is added. Matching compares the item's ID.Uint1 to the scheme's ElementID
                // value.
                foreach ((ItemSchemeSO, int) limitedItem in data.Assortment.GetLimited(p_newLevel))
                {
                    ItemStack item = data.Items.FirstOrDefault(item => item.Item.ID.Uint1 == limitedItem.Item1.ElementID.Value);
                    if (item is null)
                    {
                        Item newItem = limitedItem.Item1.CreateEntityInstance(Container, 0U, "");
                        data.Items.Add(new ItemStack(Container, newItem, limitedItem.Item2));
                    }
                    else
                    {
                        item.Amount += limitedItem.Item2;
                    }
                }
            }

            foreach (TraderObjectManager trader in _traders)
            {
                // Every registered trader gets the new level; the sea trader also receives it when
                // its controller is created.
                trader.SetTradingLevel(p_newLevel);
            }
        }

        public float GetBuyValuesModifier()
        {
            // With no subscribers the bonus is 0 and the result is just BuyMultiplier; for
            // example, a bonus of 0.2 with BuyMultiplier 1.5 gives (1 + 0.2) * 1.5 = 1.8.
            float buyValuesModifier = OnGetBuyValuesModifier?.InvokeAllMembers() ?? 0f;
            return (1f + buyValuesModifier) * _config.BuyMultiplier;
        }
        
        public float GetSellValuesModifier()
        {
            // Same formula with SellMultiplier; for example, a bonus of -0.1 with multiplier 0.5
            // gives 0.9 * 0.5 = 0.45.
            float sellValuesModifier = OnGetSellValuesModifier?.InvokeAllMembers() ?? 0f;
            return (1f + sellValuesModifier) * _config.SellMultiplier;
        }
        
        public void AddTrader(TraderObjectManager p_trader)
        {
            // A trader that is added twice is kept only once.
            if (_traders.Contains(p_trader))
            {
                return;
            }
            
            _traders.Add(p_trader);
            
            Debug.Log("(Trade) Added trader");
        }

        public void RemoveTrader(TraderObjectManager p_trader)
        {
            // Removing a trader that was never added does nothing and logs nothing.
            if (!_traders.Remove(p_trader))
            {
                return;
            }
            
            Debug.Log("(Trade) Removed trader");
        }
        
        internal TradeLimitedItemsData GetSharedLimitedItemsData(TraderAssortmentConfigSO p_assortmentConfig)
        {
            // Returns null for an assortment that was not in the database at construction and was
            // not added by Load.
            return _sharedLimitedItemsData.FirstOrDefault(data => data.Assortment == p_assortmentConfig);
        }

        public bool MakeTransaction(TradeTransaction p_transaction)
        {
            // Buy items move from the trader's inventory into the trade manager's inventory, and
            // sell items move the other way; each item is added before it is removed, and the
            // result is always true.
            IInventoryObjectManager tradeInventory = p_transaction.TradeManager.Inventory;
            IInventoryObjectManager traderInventory = p_transaction.TraderManager.Inventory;

            // For each buy item
            foreach (ItemStack item in p_transaction.BuyItems)
            {
                // Trade adding, trader remove.
                tradeInventory.Add(item);
                traderInventory.Remove(item);
            }
            
            // For each sell item
            foreach (ItemStack item in p_transaction.SellItems)
            {
                // Trade remove, trader adding.
                traderInventory.Add(item);
                tradeInventory.Remove(item);
            }

            // Raised only after both inventories have been updated.
            OnTransactionMade?.Invoke(p_transaction);

            return true;
        }

        private void StartTrade()
        {
            _cacheInteraction = GetTradeInteraction();
            _dialoguesManager.OnEndDialogue += DialogueEndedHandler;
        }

        private void DialogueEndedHandler()
        {
            // Handler unsubscribes itself so each start_trade call opens trade once, at the end of
            // the next dialogue.
            _dialoguesManager.OnEndDialogue -= DialogueEndedHandler;
            ITradeObjectManager tradeObjectManager = Container.Project.Player.GetElement<ITradeObjectManager>();
            ITraderObjectManager traderObjectManager = GetTraderFromInteractable(_cacheInteraction.Interactable);
            tradeObjectManager.StartTrade(traderObjectManager);
        }
        
        private Interaction.Logic.Interaction GetTradeInteraction()
        {
            IInteractionPlayerManager interaction = Container.Project.Player.GetElement<IInteractionPlayerManager>();
            return interaction.CurrentInteraction;
        }
        
        private ITraderObjectManager GetTraderFromInteractable(IInteractableObjectManager p_interactableManager)
        {
            return p_interactableManager.Container.GetElement<ITraderObjectManager>(false);
        }

        public void LockTradeItem(ItemSchemeSO p_item)
        {
            // The HashSet ignores duplicate schemes, but every call still refreshes all traders.
            _itemsLockedForTrade.Add(p_item);
            RefreshAllTradersAssortments();
        }

        public void UnlockTradeItem(ItemSchemeSO p_item)
        {
            _itemsLockedForTrade.Remove(p_item);
            RefreshAllTradersAssortments();
        }

        public void LockTradeItems(ICollection<ItemSchemeSO> p_items)
        {
            foreach (ItemSchemeSO itemScheme in p_items)
            {
                if (!_itemsLockedForTrade.Contains(itemScheme))
                {
                    _itemsLockedForTrade.Add(itemScheme);
                }
            }
            // The batch triggers a single refresh instead of one refresh per item.
            RefreshAllTradersAssortments();
        }

        public void UnlockTradeItems(ICollection<ItemSchemeSO> p_items)
        {
            foreach (ItemSchemeSO itemScheme in p_items)
            {
                _itemsLockedForTrade.Remove(itemScheme);
            }
            RefreshAllTradersAssortments();
        }

        private void ConstructionBuiltHandler(IConstruction p_construction)
        {
            // If sea trader wasn't available before, activate his.
            if (p_construction.Implementer is IPortBuildingManager portBuildingManager)
            {
                // Only port buildings count; building one also enables the settlers' appearing
                // controller.
                _isPortBuilt = true;
                Container.GetElement<ISettlersSceneManager>().AppearingController.Enabled = true;
                OnPortBuilt?.Invoke(portBuildingManager);
            }
        }
        
        private void RefreshAllTradersAssortments()
        {
            foreach (TraderObjectManager trader in _traders)
            {
                // The locked set is pushed before RefreshAssortment so the rebuilt assortment uses
                // the current locks; the event is raised after all traders are refreshed.
                trader.UpdateLockedItems(_itemsLockedForTrade);
                trader.RefreshAssortment();
            }

            RefreshTradersAssortments?.Invoke();
        }

        internal void AddBoatTrail(BoatTrail p_boatTrail)
        {
            // Keeps one trail per type, so a later trail replaces an earlier one; both INCOME and
            // OUTCOME must be present before a controller is built, or the indexer throws
            // KeyNotFoundException.
            _boatTrails[p_boatTrail.Type] = p_boatTrail;
        }

        private void CheckIsSeaTraderDay()
        {
            WeekDay weekDay = _dateTimeManager.Calendar.Date.WeekDay;
                
            // Checked on every next-day event against the weekdays listed in the config.
            if ( _config.SeaTradeData.TradeDays.Contains(weekDay) )
            {
                Debug.Log($"(Trade) Today [{weekDay}] is trade day!");
                StartSeaTraderDay();
            }
        }

        private void StartSeaTraderDay()
        {
            // A day is skipped if a visit is already active or no port exists.
            if (_seaTraderController is not null || !_isPortBuilt)
            {
                return;
            }

            _seaTraderManager.UpdateLockedItems(_itemsLockedForTrade);
            
            CreateSeaTradeController(_seaTraderManager);
            
            OnSeaTraderDay?.Invoke();
        }
        
        public void SpawnTraderAsFastAsPossible()
        {
            StartSeaTraderDay();
            // Runs only if a controller exists, either one created just now or one already active.
            _seaTraderController?.TraverseEnter();
        }
        
        private void OnTraderLeaveVillage()
        {
            _seaTraderController.OnExited -= OnTraderLeaveVillage;
            // Clearing the field lets the next trade day create a fresh controller.
            _seaTraderController.Dispose();
            _seaTraderController = null;
        }

        public void SetTraderDayTodayCheat()
        {
            // Forces the port flag only for this spawn and then restores it; a controller created
            // here stays active.
            bool isPortBuiltCache = _isPortBuilt;
            
            _isPortBuilt = true;
            SpawnTraderAsFastAsPossible();
            
            _isPortBuilt = isPortBuiltCache;
        }

        private void CreateSettler()
        {
            // Created at the origin with isMainScene set to false.
            ISettlerAiManager seaTraderManager = Container.GetElement<ISettlersSceneManager>().CreateSettler(Config.TraderScheme, true, Vector3.zero, isMainScene: false);
            
            // Make all traders root objects.
            seaTraderManager.Container.GameObject.transform.parent = null;
            
            // This trader manager is reused for every sea trade day until Load replaces it.
            _seaTraderManager = seaTraderManager.Container.GetElement<TraderObjectManager>();
        }
        
        private void CreateSeaTradeController(TraderObjectManager p_traderManager)
        {
            // Picks a random configured sea assortment and attaches its shared limited pool, then
            // applies the locks and current level before refreshing.
            TraderAssortmentConfigSO randomAssortment = Config.SeaTradeData.SeaTradersAssortments.GetRandom();
            
            // Create sea trader controller.
            TradeLimitedItemsData limitedItemsData = GetSharedLimitedItemsData(randomAssortment);

            p_traderManager.SetAssortmentConfig(randomAssortment, limitedItemsData);
            
            p_traderManager.UpdateLockedItems(_itemsLockedForTrade);
            p_traderManager.SetTradingLevel(_currentTradingLevel);
            p_traderManager.RefreshAssortment();
            
            _seaTraderController = new SeaTraderController(_notificationManager, _dateTimeManager, Config,
                _boatTrails[BoatTrail.TrailType.INCOME], _boatTrails[BoatTrail.TrailType.OUTCOME], _seaTraderWaypoint, p_traderManager);
            
            _seaTraderController.OnExited += OnTraderLeaveVillage;
        }

        private void Save(ISaveRegisterController p_register)
        {
            // Each pool goes into its own runtime register; the map from assortment ElementID to
            // register Guid is what Load uses to reattach them.
            Dictionary<UintID, Guid> assortmentIDToGuid = new Dictionary<UintID, Guid>();
            
            foreach (TradeLimitedItemsData data in _sharedLimitedItemsData)
            {
                Guid register = p_register.CreateRuntimeRegister(TradeLimitedItemsData.SAVE_REGISTER_ID);
                assortmentIDToGuid[data.Assortment.ElementID] = register;
                // The foreach variable is fresh on each iteration, so each callback saves its own
                // pool.
                p_register.SubscribeRuntimeRegisterSaveCallback(register, register => data.Save(register, Container));
            }
            
            p_register.SetValue((uint) SaveKeyTrade.IS_PORT_BUILD, _isPortBuilt, true);
            p_register.SetValue((uint) SaveKeyTrade.ASSORTMENT_ID_TO_GUID, assortmentIDToGuid, true);
            // Stores only whether a visit is active; the controller saves its own state just
            // after.
            p_register.SetValue((uint) SaveKeyTrade.IS_SEA_TRADE_DAY, _seaTraderController is not null, true);
            _seaTraderController?.Save(p_register);
        }

        private void Load(ILoadRegisterController p_register)
        {
            _isPortBuilt = p_register.GetValue<bool>((uint) SaveKeyTrade.IS_PORT_BUILD, true);
            Dictionary<UintID, Guid> assortmentIDToGuid = p_register.GetValue<Dictionary<UintID, Guid>>((uint) SaveKeyTrade.ASSORTMENT_ID_TO_GUID, true);
            
            bool isSeaTraderDay = p_register.GetValue<bool>((uint) SaveKeyTrade.IS_SEA_TRADE_DAY, true);

            foreach (var guidToID in assortmentIDToGuid)
            {
                Guid guid = guidToID.Value;
                // If no pool matches the saved assortment ID, a new entry is created with the
                // assortment fetched from the database by that ID.
                TradeLimitedItemsData data = _sharedLimitedItemsData.FirstOrDefault(limitedData => limitedData.Assortment.ElementID == guidToID.Key);

                if (data is null)
                {
                    data = new TradeLimitedItemsData();
                    data.Assortment = Container.Project.Databases.GetDatabaseElement<TraderAssortmentConfigSO>(guidToID.Key);
                    _sharedLimitedItemsData.Add(data);
                }
                
                p_register.SubscribeRuntimeRegisterLoadCallback(guid, register =>
                {
                    data.Load(register, Container);
                    // Refreshes after the whole load finishes, so traders see the restored pools.
                    register.SubscribePostLoadedCallback(RefreshAllTradersAssortments);
                });
            }

            // Reinit trader manager.
            if (_seaTraderManager != null)
            {
                // Destroys the settler spawned in InitializeElement and adopts the last registered
                // trader instead; this relies on the loaded sea trader being added last, and an
                // empty list throws ArgumentOutOfRangeException.
                UnityEngine.Object.Destroy(_seaTraderManager.Container.GameObject);
                
                _seaTraderManager = _traders[_traders.Count - 1];
            }
            
            if (isSeaTraderDay)
            {
                // A rebuilt controller keeps the trader's current assortment and gets its state
                // from the save rather than a random pick.
                if (_seaTraderController is null)
                {
                    // Reinit sea trader controller.
                    _seaTraderController = new SeaTraderController(_notificationManager, _dateTimeManager, Config,
                        _boatTrails[BoatTrail.TrailType.INCOME], _boatTrails[BoatTrail.TrailType.OUTCOME], _seaTraderWaypoint, _seaTraderManager);
                }

                // Load controller state.
                _seaTraderController.Load(p_register);
                
                // Subscribe to events.
                _seaTraderController.OnExited -= OnTraderLeaveVillage;
                // Removing the handler before adding it leaves exactly one subscription, even when
                // the controller already existed.
                _seaTraderController.OnExited += OnTraderLeaveVillage;
            }
        }
    }
}
