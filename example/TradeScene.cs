// The trade scene, loaded the way the engine would: its assets, prefabs, objects and installers, then the
// containers' start; a save, when given, is loaded into the new scene instead of starting a new game.
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Quests.Logic;
using ElleLia.Core.Save.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Core.UI.Logic;
using ElleLia.VF.Achievements.Logic;
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.DateTime.Data;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Presentation;
using ElleLia.VF.Notification.Logic;
using ElleLia.VF.Save.Logic;
using ElleLia.VF.Settlement.Data;
using ElleLia.VF.Settlement.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.Terrain.Waypoints.Logic;
using ElleLia.VF.Trade.Data;
using ElleLia.VF.Trade.Logic;
using ElleLia.VF.Trade.Logic.Quest;
using ElleLia.VF.Trade.Presentation;
using ElleLia.VF.UI.Presentation;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.Splines;
using Zenject;
using Object = UnityEngine.Object;

namespace ElleLia.VF.Trade.Example
{
    /// <summary>
    /// Builds a whole trade scene in memory. CreateAssets makes the items, assortments, settlers
    /// and trade config as ScriptableObjects whose private fields are filled through Set. The
    /// constructor then creates the project and scene containers with their managers, CreateObjects
    /// adds the player, Greta, boat trails, harbour, port and market gate as roots, and the
    /// installers run into a Zenject container. The order matters: the objects must exist before
    /// the harbour waypoint is read, scene elements initialize before the containers install and
    /// initialize, and project.Player is set between those two container steps. After the Start
    /// messages the HUD shows and two quests start, and last of all the clock starts a new game or
    /// the save manager loads the given registers.
    /// </summary>
    internal class TradeScene
    {
        /// <summary>
        /// The statistic ID under which Trader stores each object's maximum carry weight.
        /// </summary>
        public const uint MAX_WEIGHT_STATISTIC = 196614u;

        public SceneContainer Scene { get; }
        /// <summary>
        /// Item schemes keyed by display name, filled by CreateAssets. Later lookups, the host's
        /// included, throw KeyNotFoundException on an unknown name.
        /// </summary>
        public Dictionary<string, ItemSchemeSO> Items { get; } = new();
        public TradeSceneConfigSO Config { get; private set; }
        public TraderAssortmentConfigSO VillageAssortment { get; private set; }
        public TraderAssortmentConfigSO SeaAssortment { get; private set; }
        public ObjectContainer Player { get; private set; }
        public ObjectContainer Greta { get; private set; }
        public ObjectContainer Port { get; private set; }
        public BuyFromTraderQuestNode BuyQuest { get; private set; }
        public WaitForSeaTraderQuestNode WaitQuest { get; private set; }
        public SpawnSeaTrader SpawnNode { get; private set; }
        public TradeSceneManager TradeManager => Get<TradeSceneManager>();
        public TradeUIController TradePanel => Get<UiSceneManager>().GetPanel<TradeUIController>();

        /// <summary>
        /// The objects made through Root, in creation order. Installers, containers and Start
        /// messages are found through this list.
        /// </summary>
        private readonly List<GameObject> _roots = new();

        public TradeScene(Dictionary<string, SaveRegister> p_save = null)
        {
            // A new active scene comes first, because Root adds each object to the active scene's
            // roots.
            SceneManager.CreateScene();
            // The assets are made before the project container, which takes the three databases.
            CreateAssets(out ItemsDatabaseSO items, out TradeAssortmentsDatabaseSO assortments, out SettlersDatabaseSO settlers);

            var project = new ProjectContainer(new Databases(items, assortments, settlers));
            new SaveProjectManager(project);
            Scene = new SceneContainer(project);
            new SaveSceneManager(Scene);
            // The clock starts on Monday at 8 * 60 = 480 minutes, which is 08:00.
            new DateTimeSceneManager(Scene, WeekDay.MONDAY, 8 * 60);
            new SettlersSceneManager(Scene);
            // Silver is set as the currency item, so CreateAssets must already have put it in
            // Items.
            new InventorySceneManager(Scene, Asset<InventorySceneConfigSO>("Inventory Config").Set("_currencyItemDefinition", Items["Silver"]));
            new InputSceneManager(Scene);
            new DialoguesSceneManager(Scene);
            new ConstructionSceneManager(Scene);
            new NotificationSceneManager(Scene);
            new WaypointsSceneManager(Scene);

            // The objects come after the scene managers and before installation, which reads
            // components of these roots.
            CreateObjects();

            var diContainer = new DiContainer();
            diContainer.Bind<ISceneContainer>().FromInstance(Scene);
            // The harbour's waypoint definition goes to the trade installer as the sea trader's
            // waypoint. First throws if there is no root named Harbour.
            var seaTraderWaypoint = _roots.First(root => root.name == "Harbour").GetComponent<Waypoint>().Definition;
            // The trade scene installer gets the config and that waypoint before it installs into
            // the container.
            Asset<TradeSceneInstaller>("Trade Scene Installer").Set("_config", Config).Set("_seaTraderWaypoint", seaTraderWaypoint).Install(diContainer);
            // Every MonoInstaller on the roots and their children then installs into the same
            // container.
            foreach (var installer in _roots.SelectMany(root => root.GetComponentsInChildren<MonoInstaller>()))
                installer.Install(diContainer);

            new UiSceneManager(Scene, CreatePanelSchemes());
            new QuestsSceneManager(Scene);
            // The achievement is built with a required trade income of 100.
            new AchievementsSceneManager(Scene, Asset<ReachTradeIncomeAchievementsSchemeSO>("Reach Trade Income").Set("_requiredIncome", 100));

            // Scene elements initialize first. Then each container installs, the player is given
            // to the project, the containers initialize, and the scene elements start.
            Scene.InitializeElements();
            // Only roots that carry an ObjectContainer take part. Every Root made from a name has
            // one, while the Harbour and Market Gate roots are added without one.
            var containers = _roots.Select(root => root.GetComponent<ObjectContainer>()).Where(container => container != null).ToList();
            containers.ForEach(container => container.Install(Scene));
            // Set after every container has installed and before any initializes.
            project.Player = Player;
            containers.ForEach(container => container.Initialize());
            Scene.StartElements();
            // Start is sent as a message to every object under the roots, children included, after
            // the scene elements have started.
            foreach (var transform in _roots.SelectMany(root => root.GetComponentsInChildren<Transform>()))
                transform.gameObject.SendMessage("Start");

            // The HUD shows from the outset, and the host reports its state while no trade is
            // open.
            Get<UiSceneManager>().GetPanel<HUDPanelController>().ShowHidePanel(true);
            // The buy quest asks for 5 Iron. Both quests start before a save is loaded.
            Get<QuestsSceneManager>().StartNode(BuyQuest = Asset<BuyFromTraderQuestNode>("Buy Iron").Set("_itemScheme", Items["Iron"]).Set("_amount", 5));
            Get<QuestsSceneManager>().StartNode(WaitQuest = Asset<WaitForSeaTraderQuestNode>("Wait For Sea Trader"));
            // The spawn node is only created here, and the host's spawn command runs it.
            SpawnNode = Asset<SpawnSeaTrader>("Spawn Sea Trader");

            // With no save a new game starts. Otherwise the save manager loads the registers into
            // the scene that has just been built.
            if (p_save == null)
                Get<DateTimeSceneManager>().StartNewGame();
            else
                Get<SaveSceneManager>().Load(p_save);
        }

        public T Get<T>() => Scene.GetElement<T>(true);

        /// <summary>
        /// Works on the active scene's roots rather than _roots, so objects added during play are
        /// destroyed too. ToList copies the roots before the loop destroys them, and the scene's
        /// elements are disposed afterwards.
        /// </summary>
        public void Unload()
        {
            foreach (var root in SceneManager.ActiveScene.Roots.ToList())
                Object.Destroy(root);
            Scene.DisposeElements();
        }

        private void CreateAssets(out ItemsDatabaseSO p_items, out TradeAssortmentsDatabaseSO p_assortments, out SettlersDatabaseSO p_settlers)
        {
            // name, ID, stackable, value, weight, bound
            var items = new (string, uint, bool, int, float, bool)[]
            {
                ("Silver", TradePresentation.TradeItemListUiController.SILVER_GUID, true, 1, 0.01f, false), ("Grain", 2, true, 4, 1f, false),
                ("Iron", 3, true, 10, 2f, false), ("Sword", 4, false, 60, 3f, false), ("Family Ring", 5, false, 30, 0.1f, true),
                ("Spice", 6, true, 15, 0.5f, false), ("Cloak", 7, false, 20, 1f, false), ("Amber", 8, true, 25, 0.2f, false), ("Silk", 9, true, 40, 0.5f, false)
            };
            // Each tuple becomes an ItemSchemeSO with its ID and ItemData set, and a Sprite named
            // after the item serves as its icon. Silver takes the trade list's SILVER_GUID as its
            // ID, while the other items take 2 to 9.
            foreach (var (name, id, stackable, value, weight, bound) in items)
            {
                Items[name] = Asset<ItemSchemeSO>(name).Set("_elementID", id).Set("_data", new ItemData
                    { Name = name, CanBeStacked = stackable, Value = value, Weight = weight, Bounded = bound, Icon = new Sprite { name = name } });
            }
            p_items = Asset<ItemsDatabaseSO>("Items Database");
            // The items database holds every scheme in Items.
            p_items.Elements = Items.Values.ToArray();

            // Village assortment, ID 1. Each repeatable item has a min and max for tier 0 and for
            // tier 1, for example Grain 5 to 10 at tier 0 and 10 to 20 at tier 1. Each limited
            // item has one amount at one tier, for example Sword 2 at tier 0.
            VillageAssortment = Assortment("Village_Trader_SO", 1,
                new[] { Repeatable("Silver", 150, 150, 300, 300), Repeatable("Grain", 5, 10, 10, 20), Repeatable("Iron", 3, 6, 6, 10), Repeatable("Spice", 2, 4, 4, 8) },
                new[] { Limited("Sword", 0, 2), Limited("Amber", 1, 3) });
            // Sea assortment, ID 2. Here Iron is limited, 10 at tier 0, while Silk appears only in
            // this assortment.
            SeaAssortment = Assortment("Sea_Trader_SO", 2,
                new[] { Repeatable("Silver", 200, 200, 400, 400), Repeatable("Silk", 2, 5, 4, 8), Repeatable("Spice", 3, 6, 6, 12) },
                new[] { Limited("Iron", 0, 10), Limited("Amber", 1, 5) });
            p_assortments = Asset<TradeAssortmentsDatabaseSO>("Trade Assortments Database");
            p_assortments.Elements = new[] { VillageAssortment, SeaAssortment };

            // The one settler scheme, ID 1, has the sea trader object as its prefab.
            var seaTraderScheme = Asset<SettlerSchemeSO>("Sea Trader Scheme").Set("_elementID", 1u).Set("_prefab", CreateSeaTraderPrefab());
            p_settlers = Asset<SettlersDatabaseSO>("Settlers Database");
            p_settlers.Elements = new[] { seaTraderScheme };

            // Boat prefab with a child Trader Waypoint. SeaTraderController places the trader at
            // that transform while the trader is aboard.
            var boat = new GameObject("Trader Boat", typeof(TraderBoatReferences));
            var boatWaypoint = new GameObject("Trader Waypoint");
            boatWaypoint.transform.SetParent(boat.transform);
            boat.GetComponent<TraderBoatReferences>().Set("_traderWaypoint", boatWaypoint.transform);

            // Sea trade days are Wednesday and Saturday, with hour 9 as the begin hour and 17 as
            // the finish hour, the bounds that SeaTraderController.Tick compares with.
            var seaTradeData = new SeaTradeData()
                .Set("_tradeDays", new[] { WeekDay.WEDNESDAY, WeekDay.SATURDAY }).Set("_beginTradeHour", 9).Set("_finishTradeHour", 17)
                .Set("_boatPre", boat).Set("_seaTradersAssortments", new[] { SeaAssortment })
                .Set("_traderEnterIcon", new Sprite { name = "Sea Trader Arrived" }).Set("_traderExitIcon", new Sprite { name = "Sea Trader Left" })
                .Set("_traderEnterEvent", new AK.Wwise.Event("Play_Ship_Bell"));
            // Sets 2 trade levels, a sell multiplier of 1 and a buy multiplier of 1.5. Only the
            // village assortment is listed in _traderAssortments, while the sea assortment is
            // reached through the sea trade data.
            Config = Asset<TradeSceneConfigSO>("Trade Scene Config").Set("_tradeLevelsCount", 2).Set("_sellMultiplier", 1f).Set("_buyMultiplier", 1.5f)
                .Set("_seaTradeData", seaTradeData).Set("_traderScheme", seaTraderScheme).Set("_traderAssortments", new[] { VillageAssortment })
                .Set("_saveRef", new SaveContainerElementRef("trade"));
        }

        private void CreateObjects()
        {
            // The player root gets trade and interaction installers and a BoxCollider, the
            // collider the host passes to OnTriggerEnter.
            var playerObject = Root("Player", typeof(TradeObjectInstaller), typeof(InteractionInstaller), typeof(BoxCollider));
            playerObject.tag = "Player";
            // The player has a maximum weight of 120 and five starting stacks. Trader also marks
            // the Cloak as equipped.
            Player = Trader(playerObject, 120f, ("Silver", 200), ("Grain", 12), ("Iron", 3), ("Family Ring", 1), ("Cloak", 1));

            // Greta has a maximum weight of 300 and only a Cloak. Her goods come from the village
            // assortment, and her conversation is start_trade().
            Greta = Trader(Root("Greta", typeof(TraderObjectInstaller), typeof(InterlocutorInstaller)), 300f, ("Cloak", 1));
            Greta.GetComponent<TraderObjectInstaller>().Set("_assortmentConfig", VillageAssortment);
            Greta.GetComponent<InterlocutorInstaller>().Set("_name", "Greta").Set("_conversation", "start_trade()");

            // There are two trails. The income trail runs from (100,0,100) to (10,0,10) over 60
            // minutes, and the outcome trail runs from (10,0,10) to (100,0,-60) over 40 minutes.
            // Both use a straight 0-to-1 curve.
            foreach (var (type, minutes, knots) in new[]
            {
                (BoatTrail.TrailType.INCOME, 60, new[] { new Vector3(100f, 0f, 100f), new Vector3(50f, 0f, 40f), new Vector3(10f, 0f, 10f) }),
                (BoatTrail.TrailType.OUTCOME, 40, new[] { new Vector3(10f, 0f, 10f), new Vector3(100f, 0f, -60f) })
            })
            {
                var trail = Root($"Boat Trail {type}", typeof(TradeBoatTrailInjector));
                trail.GetComponent<SplineContainer>().Set("_spline", new Spline(knots));
                trail.GetComponent<TradeBoatTrailInjector>().Set("_boatTrail", new BoatTrail().Set("_swimMinutes", minutes).Set("_type", type)
                    .Set("_animationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))));
            }

            // The Harbour sits at (10,0,8) and carries the waypoint definition that the
            // constructor reads by name.
            var harbour = Root(new GameObject("Harbour", typeof(Waypoint)));
            harbour.transform.position = new Vector3(10f, 0f, 8f);
            harbour.GetComponent<Waypoint>().Set("_definition", Asset<WaypointDefinitionSO>("Sea Trader Waypoint"));

            // The Port is kept as a container so the host's build command can pass it to the
            // construction manager.
            Port = Root("Port", typeof(PortBuildingInstaller)).GetComponent<ObjectContainer>();
            Port.GetComponent<PortBuildingInstaller>().Set("_config", Asset<BuildingConfigSO>("Port Config"));

            // The market gate's items to lock and unlock are Spice only.
            var gate = Root(new GameObject("Market Gate", typeof(TradeItemsUnlocker)));
            gate.GetComponent<TradeItemsUnlocker>().Set("_itemsToLockAndUnlock", new[] { Items["Spice"] });
        }

        private GameObject CreateSeaTraderPrefab()
        {
            // The prefab is not added as a root. The settler scheme holds it.
            var prefab = new GameObject("Sea Trader", typeof(ObjectContainer), typeof(TraderObjectInstaller), typeof(InterlocutorInstaller));
            // The sea trader has a maximum weight of 500 and no starting items.
            Trader(prefab, 500f);
            prefab.GetComponent<InterlocutorInstaller>().Set("_name", "Sea Trader").Set("_conversation", "start_trade()");
            return prefab;
        }

        private PanelControllerSchemeSO[] CreatePanelSchemes()
        {
            // There is one item tab, labelled by the category_all string.
            var tab = new ItemTab().Set("_localizeStringEvent", new LocalizeStringEvent().Set("_stringReference", new LocalizedString("Trade", "category_all")));
            var listScheme = Asset<TradeItemListUiControllerSchemeSO>("Trade Item List Scheme").Set("_view", TradeViews.CreateItemListPanel())
                .Set("_data", new ItemListUIData().Set("_tabs", new[] { tab }));

            var texts = new LocalizeTextData().Set("_okText", new LocalizedString("Trade", "ok")).Set("_cancelText", new LocalizedString("Trade", "cancel"))
                .Set("_traderDontHaveEnoughMoneyText", new LocalizedString("Trade", "trader_dont_have_enough_money"))
                .Set("_traderConfirmNotEqualCartsText", new LocalizedString("Trade", "trader_confirm_not_equal_carts"));
            var audio = new TradeAudioData
            {
                SellSfx = new("Play_Sell"), BuySfx = new("Play_Buy"), ChangeValueButtonSFX = new("Play_Change_Value"), SelectButtonSFX = new("Play_Select"),
                ConfirmButtonSFX = new("Play_Confirm"), CancelButtonSFX = new("Play_Cancel"), MoveButtonSFX = new("Play_Move")
            };
            // Both sub-panels share the list scheme, so the host tells them apart by name.
            var tradeScheme = Asset<TradeUIControllerSchemeSO>("Trade Scheme").Set("_view", TradeViews.CreateTradePanel())
                .Set("_localizeTextData", texts).Set("_audioData", audio).Set("_subPanels", new[]
                {
                    new SubpanelUIControllerSchemeSO.SubPanel { Name = "Trade Player Inventory (SubPanel)", Scheme = listScheme },
                    new SubpanelUIControllerSchemeSO.SubPanel { Name = "Trade Trader Inventory (SubPanel)", Scheme = listScheme }
                });

            // The HUD view is an empty object carrying PanelReferences.
            var hudView = new GameObject("HUD", typeof(ElleLia.Core.UI.Presentation.PanelReferences));
            return new PanelControllerSchemeSO[] { Asset<HUDPanelControllerSchemeSO>("HUD Scheme").Set("_view", hudView), tradeScheme };
        }

        // An object of the scene with its container.
        private GameObject Root(string p_name, params Type[] p_components) => Root(new GameObject(p_name, p_components.Prepend(typeof(ObjectContainer)).ToArray()));

        /// <summary>
        /// Every object goes into both _roots and the active scene's roots.
        /// </summary>
        private GameObject Root(GameObject p_root)
        {
            _roots.Add(p_root);
            SceneManager.ActiveScene.Roots.Add(p_root);
            return p_root;
        }

        /// <summary>
        /// Adds inventory, equipment and statistics installers. The equipped list is always the
        /// Cloak, and p_maxWeight is stored under MAX_WEIGHT_STATISTIC.
        /// </summary>
        private ObjectContainer Trader(GameObject p_object, float p_maxWeight, params (string Item, int Amount)[] p_items)
        {
            p_object.AddComponent<InventoryInstaller>().Set("_items", p_items.Select(item => new StartingItem { Scheme = Items[item.Item], Amount = item.Amount }).ToArray());
            p_object.AddComponent<EquipmentInstaller>().Set("_equipped", new[] { Items["Cloak"] });
            p_object.AddComponent<StatisticsInstaller>().Set("_statistics", new[] { new Statistic { ID = MAX_WEIGHT_STATISTIC, Value = p_maxWeight } });
            return p_object.GetComponent<ObjectContainer>();
        }

        private TraderAssortmentConfigSO Assortment(string p_name, uint p_id, RepeatableAssortmentItem[] p_repeatable, LimitedAssortmentItem[] p_limited) =>
            Asset<TraderAssortmentConfigSO>(p_name).Set("_elementID", p_id).Set("_repeatableItems", p_repeatable.ToList()).Set("_limitedItems", p_limited.ToList());

        /// <summary>
        /// Two tiers, 0 and 1, both enabled, each with its own min and max range.
        /// </summary>
        private RepeatableAssortmentItem Repeatable(string p_item, int p_min0, int p_max0, int p_min1, int p_max1) =>
            new RepeatableAssortmentItem(Items[p_item]).Set("_tiersData", new List<RepeatableAssortmentItem.TierData>
            {
                new() { Tier = 0, Enabled = true, MinRange = p_min0, MaxRange = p_max0 },
                new() { Tier = 1, Enabled = true, MinRange = p_min1, MaxRange = p_max1 }
            });

        /// <summary>
        /// A single enabled tier with a fixed amount.
        /// </summary>
        private LimitedAssortmentItem Limited(string p_item, int p_tier, int p_amount) =>
            new LimitedAssortmentItem(Items[p_item]).Set("_tiersData", new List<LimitedAssortmentItem.TierData> { new() { Tier = p_tier, Enabled = true, Amount = p_amount } });

        private static T Asset<T>(string p_name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = p_name;
            return asset;
        }
    }
}
