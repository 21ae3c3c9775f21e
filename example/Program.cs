// The headless host: plays the engine's part for the trade scene. It reads one command a line, passes the player's
// input and the passing of time to the module, and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Quests.Logic;
using ElleLia.Core.Save.Logic;
using ElleLia.Core.UI.Data;
using ElleLia.VF.Achievements.Logic;
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Inventory.Presentation;
using ElleLia.VF.Notification.Logic;
using ElleLia.VF.Trade.Logic;
using ElleLia.VF.Trade.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Example
{
    /// <summary>
    /// Runs a trade scene with no engine loop, driven by text commands. Main reads standard input
    /// one line at a time and hands each line to Execute, which splits it into a command word and
    /// one argument and then calls a helper or a scene manager directly. Build creates a new
    /// TradeScene and hooks the trade, sea trader and player events so they print as "[event]"
    /// lines. It runs once in the constructor and again on "load" with the registers kept by the
    /// last "save". The click, press, option and show commands reach buttons and texts through the
    /// trade panel's element indices and sub-panel names, and they invoke a button's onClick as a
    /// click would. All host output goes through Print to the writer given at construction, while
    /// Main's own messages go straight to the console.
    /// </summary>
    internal class Host
    {
        /// <summary>
        /// Every Print writes here. Main passes Console.Out, but any TextWriter can be given, so
        /// the output can be captured.
        /// </summary>
        private readonly TextWriter _out;
        /// <summary>
        /// Holds the registers from the last "save". It stays null until then, and "load" passes it
        /// to Build. A load before any save therefore builds a scene that starts a new game,
        /// because TradeScene treats a null save that way.
        /// </summary>
        private Dictionary<string, SaveRegister> _save;

        /// <summary>
        /// The whole scene is replaced on every load. The helpers read this property each time
        /// rather than keeping a scene of their own, so they always act on the current one.
        /// </summary>
        public TradeScene Scene { get; private set; }

        public Host(TextWriter p_out)
        {
            _out = p_out;
            // The save is null, so the first scene starts a new game.
            Build(null);
        }

        public static void Main()
        {
            var host = new Host(Console.Out);
            Console.WriteLine("Trade scene loaded. Type 'help' for the commands.");
            // The loop ends at end of input, when ReadLine returns null.
            for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
            {
                try
                {
                    host.Execute(line);
                }
                catch (Exception exception) when (exception is FormatException || exception is KeyNotFoundException)
                {
                    // A bad number after wait or level makes int.Parse throw FormatException, and
                    // an unknown item after lock or unlock makes the Items dictionary throw
                    // KeyNotFoundException. Both end up as this message and the loop carries on,
                    // while any other exception ends the program.
                    Console.WriteLine($"Unknown command: {line.Trim()}");
                }
            }
        }

        public void Execute(string p_line)
        {
            // The line splits into at most two parts, so "click player Family Ring" gives "click"
            // and "player Family Ring". The argument keeps its inner spaces for Click and Option
            // to split or match.
            string[] words = p_line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            // A command with no argument gets an empty string, which Show reads as "show
            // everything" and int.Parse rejects.
            string argument = words.Length > 1 ? words[1].Trim() : "";
            // A blank or all-space line gives no words and is ignored.
            if (words.Length == 0)
                return;

            switch (words[0])
            {
                case "help": Print("talk <npc> | click <player|trader|player-cart|trader-cart> <item> | press <button> | option <text> | input <close|submit|equalize>"
                    + " | wait <minutes> | build port | enter <object> | level <n> | season | spawn | cheat | lock <item> | unlock <item> | save | load | show [trade|inventories|world]"); break;
                case "talk": Talk(argument); break;
                case "click": Click(argument); break;
                case "press": Press(argument); break;
                case "option": Option(argument); break;
                case "input": Input(argument); break;
                // The minutes must parse as an int. For example, "wait 60" advances the clock by
                // one hour in minute steps.
                case "wait": Wait(int.Parse(argument)); break;
                // Any argument is ignored, and the construction manager builds the scene's one
                // Port object.
                case "build": Scene.Get<ConstructionSceneManager>().Build(Scene.Port); break;
                case "enter": Enter(argument); break;
                // The level is set first and then echoed as typed.
                case "level": Scene.TradeManager.SetTradeLevel(int.Parse(argument)); Print($"Trade level {argument}."); break;
                case "season": Scene.Get<DateTimeSceneManager>().TurnSeason(); break;
                // Runs the SpawnSeaTrader node that TradeScene created but did not start.
                case "spawn": Scene.Get<QuestsSceneManager>().Execute(Scene.SpawnNode); break;
                case "cheat": Scene.TradeManager.SetTraderDayTodayCheat(); break;
                case "lock": Scene.TradeManager.LockTradeItem(Scene.Items[argument]); Print($"{argument} locked."); break;
                case "unlock": Scene.TradeManager.UnlockTradeItem(Scene.Items[argument]); Print($"{argument} unlocked."); break;
                // The registers are kept only in memory, so they last only as long as this
                // process.
                case "save": _save = Scene.Get<SaveSceneManager>().Save(); Print("Saved."); break;
                // The old scene's roots are destroyed and its elements disposed before Build makes
                // a new scene from the saved registers. Build hooks the new scene's events again.
                case "load": Scene.Unload(); Build(_save); Print("Loaded."); break;
                case "show": Show(argument); break;
                default: Print($"Unknown command: {p_line.Trim()}"); break;
            }
        }

        /// <summary>
        /// The subscriptions here are the only source of "[event]" lines. They are made afresh for
        /// every scene, so a new event to report belongs here to keep working after a load.
        /// </summary>
        private void Build(Dictionary<string, SaveRegister> p_save)
        {
            Scene = new TradeScene(p_save);
            var trade = Scene.TradeManager;
            trade.OnPortBuilt += port => Print("[event] Port built.");
            trade.RefreshTradersAssortments += () => Print("[event] Traders' goods refreshed.");
            // The transaction lists both sides, each as name xAmount, together with the value of
            // each side.
            trade.OnTransactionMade += transaction => Print($"[event] Trade made: bought [{Stacks(transaction.BuyItems)}] worth {transaction.BuyItemsValue}, sold [{Stacks(transaction.SellItems)}] worth {transaction.SellItemsValue}.");
            // On each sea trader day the sea trader's events are hooked on whatever controller
            // TradeManager holds at that moment.
            trade.OnSeaTraderDay += () =>
            {
                Print("[event] Sea trader day.");
                SubscribeSeaTrader();
            };
            // Hooks a controller that already exists once the scene has started or loaded.
            SubscribeSeaTrader();
            // Trade start and end are raised by the player's trade element and name the trader
            // through its interlocutor.
            var player = Scene.Player.GetElement<ITradeObjectManager>();
            player.OnTradeStarted += trader => Print($"[event] Trade started with {Name(trader)}.");
            player.OnTradeEnded += trader => Print($"[event] Trade ended with {Name(trader)}.");
        }

        private void SubscribeSeaTrader()
        {
            // When TradeManager has no sea trade controller, there is nothing to hook.
            if (Scene.TradeManager.SeaTradeController == null)
                return;

            Scene.TradeManager.SeaTradeController.OnEntered += () => Print("[event] The sea trader has arrived.");
            Scene.TradeManager.SeaTradeController.OnExited += () => Print("[event] The sea trader's boat is gone.");
        }

        private void Talk(string p_name)
        {
            // Looks up the object by name and then its interlocutor element. A missing object,
            // container or element all come out as null through the ?. chain.
            var interlocutor = GameObject.Find(p_name)?.GetComponent<ElleLia.Core.Architecture.Logic.ObjectContainer>()?.GetElement<IInterlocutorInteractableManager>();
            if (interlocutor == null)
            {
                Print($"Nobody called {p_name} is here.");
                return;
            }

            Print($"You talk to {p_name}.");
            // The talk goes through the player's interaction manager, as the game's own
            // interaction would, and the panel is not opened directly.
            Scene.Player.GetElement<InteractionPlayerManager>().Interact(interlocutor);
        }

        private void Click(string p_argument)
        {
            // Splits the argument into a side and an item name. Names with spaces, such as Family
            // Ring, stay whole in words[1].
            string[] words = p_argument.Split(' ', 2);
            Button button = null;
            // Item clicks only count while the trade panel is active, both words are given and no
            // popup is open. In every other case button stays null and the miss is printed.
            if (Scene.TradePanel.IsActive && words.Length == 2 && !IsPopupOpen())
            {
                // "player" and "trader" pick a slot from that side's item list, while
                // "player-cart" and "trader-cart" pick from panel elements 3 and 4. In each case
                // the first item whose name matches is clicked.
                button = words[0] switch
                {
                    "player" or "trader" => List(words[0] == "player").Slots.FirstOrDefault(slot => slot.ItemStack.Item.Name == words[1])?.GetComponent<Button>(),
                    "player-cart" or "trader-cart" => CartItems(words[0] == "player-cart" ? 3 : 4).FirstOrDefault(item => item.ItemStack.Item.Name == words[1])?.Button,
                    _ => null
                };
            }

            if (button == null)
                Print($"There is no {p_argument} to click.");
            else
                button.onClick.Invoke();
        }

        private void Press(string p_name)
        {
            // An open popup's background takes the clicks meant for the rest of the panel.
            var view = IsPopupOpen() ? Element(Element(7).Transform.gameObject.activeSelf ? 7 : 8).Transform.gameObject : Scene.TradePanel.PanelReferences.gameObject;
            // When several buttons share the name, LastOrDefault presses the last one in hierarchy
            // order. A closed panel finds none.
            var button = Scene.TradePanel.IsActive
                ? view.GetComponentsInChildren<Button>().LastOrDefault(candidate => candidate.gameObject.name == p_name)
                : null;
            if (button == null)
                Print($"There is no button {p_name}.");
            else
                button.onClick.Invoke();
        }

        private void Option(string p_text)
        {
            // Options are matched by their visible label and only among active elements, so hidden
            // option elements are skipped.
            var option = Element(8).RuntimeElements.FirstOrDefault(element => element.gameObject.activeInHierarchy && element.GetComponentInChildren<TextMeshProUGUI>().text == p_text);
            if (option == null)
                Print($"There is no option {p_text}.");
            else
                option.GetComponent<Button>().onClick.Invoke();
        }

        private void Input(string p_action)
        {
            var input = Scene.Get<InputSceneManager>();
            // Only these three UI actions can be reached. Any other word maps to null.
            InputAction action = p_action switch
            {
                "close" => input.UiInputLayout.ClosePanel,
                "submit" => input.UiInputLayout.TradeSubmit,
                "equalize" => input.UiInputLayout.TradeEqualize,
                _ => null
            };

            // An unknown word and an action that Perform rejects print the same message.
            if (action == null || !input.Perform(action))
                Print($"Input {p_action} does nothing now.");
        }

        private void Wait(int p_minutes)
        {
            var dateTime = Scene.Get<DateTimeSceneManager>();
            // Time moves one minute at a time with a scene tick after each, so logic checked on
            // ticks sees every minute. For example, "wait 90" runs 90 minute steps and 90 ticks,
            // and a negative count runs none but still prints.
            for (int i = 0; i < p_minutes; i++)
            {
                dateTime.PassMinute();
                Scene.Scene.Tick();
            }

            Print($"{p_minutes} minutes pass. {Clock()}");
        }

        private void Enter(string p_name)
        {
            // Only objects with an enabled Collider count as triggers.
            var trigger = GameObject.Find(p_name)?.GetComponent<Collider>();
            if (trigger == null || !trigger.enabled)
            {
                Print($"There is no trigger {p_name}.");
                return;
            }

            Print($"You walk into {p_name}.");
            // OnTriggerEnter is sent as a message with the player's collider, the BoxCollider that
            // TradeScene puts on the player.
            trigger.gameObject.SendMessage("OnTriggerEnter", Scene.Player.GetComponent<Collider>());
        }

        private void Show(string p_what)
        {
            // The empty argument from a bare "show" prints all three parts. An unknown word prints
            // nothing.
            if (p_what is "" or "trade")
                ShowTrade();
            if (p_what is "" or "inventories")
            {
                // Lists Player, Greta and every trader container. Distinct drops repeats, for
                // example Greta if she is also among the traders, so each inventory prints once.
                foreach (var container in new[] { Scene.Player, Scene.Greta }.Concat(Scene.TradeManager.Traders.Select(trader => (ElleLia.Core.Architecture.Logic.ObjectContainer)trader.Container)).Distinct())
                {
                    var equipment = container.GetElement<IEquipmentObjectManager>();
                    // Stacks are sorted by item name so the listing comes out in the same order
                    // each time.
                    var stacks = container.GetElement<IInventoryObjectManager>().GetAllStacks().OrderBy(stack => stack.Item.Name);
                    Print($"Inventory of {container.GameObject.name}: {string.Join(", ", stacks.Select(stack => $"{stack.Item.Name} x{stack.Amount}{(equipment.IsEquipped(stack) ? " (equipped)" : "")}"))}");
                }
            }
            if (p_what is "" or "world")
            {
                Print(Clock());
                // Looks for the trader object named "Sea Trader", the prefab name set in
                // TradeScene. An inactive one is reported as away.
                var seaTrader = Scene.TradeManager.Traders.Select(trader => trader.Container.GameObject).FirstOrDefault(trader => trader.name == "Sea Trader");
                // The boat is found by its instantiated name, since Unity adds "(Clone)" to an
                // instance's name.
                var boat = GameObject.Find("Trader Boat(Clone)");
                Print($"Sea trader: {(seaTrader != null && seaTrader.activeSelf ? $"at {seaTrader.transform.position}" : "away")}; boat: {(boat != null ? $"at {boat.transform.position}" : "none")}");
                // The notification icons shown so far are printed by name.
                Print($"Notifications: {string.Join(", ", Scene.Get<NotificationSceneManager>().Shown.Select(icon => icon.name))}");
                var quests = Scene.Get<QuestsSceneManager>();
                foreach (var node in quests.Nodes)
                    Print($"Quest: {node.GetObjectiveText()}{(quests.IsCompleted(node) ? " (completed)" : "")}");
                foreach (var achievement in Scene.Get<AchievementsSceneManager>().Controllers)
                    Print($"Achievement {achievement.Scheme.name}: {(achievement.IsUnlocked ? "unlocked" : "locked")}");
            }
        }

        private void ShowTrade()
        {
            // With no trade open, only the HUD's state is reported.
            if (!Scene.TradePanel.IsActive)
            {
                Print($"No trade is open; the HUD is {(Scene.Get<ElleLia.Core.UI.Logic.UiSceneManager>().GetPanel<ElleLia.VF.UI.Presentation.HUDPanelController>().IsActive ? "shown" : "hidden")}.");
                return;
            }

            // The player's list prints first, then the trader's.
            foreach (var player in new[] { true, false })
            {
                var list = List(player);
                // Element 8 of each list holds the header and category texts, and element 0 holds
                // the silver and weight totals.
                var info = list.PanelReferences.PanelElements[8];
                var items = list.PanelReferences.PanelElements[0];
                Print($"{Text(info, "Header")} [{Text(info, "Category")}] silver {Text(items, "Silver")}, weight {Text(items, "Weight")}");
                foreach (InventorySlot slot in list.Slots)
                    Print($"  {slot.ItemStack.Item.Name} {slot.AmountText} at {slot.ValueText}");
            }

            // Elements 3 and 4 of the trade panel are the player's and the trader's carts.
            Print($"Player cart: {string.Join(", ", CartItems(3).Select(item => $"{item.ItemStack.Item.Name} {item.Amount.text}"))}");
            Print($"Trader cart: {string.Join(", ", CartItems(4).Select(item => $"{item.ItemStack.Item.Name} {item.Amount.text}"))}");
            // Element 6 is the summary. Elements 7 and 8, the amount and message popups, print
            // only while their objects are active.
            Print($"Summary: trader {Text(Element(6), "Trader")}, player {Text(Element(6), "Player")}");
            if (Element(7).Transform.gameObject.activeSelf)
                Print($"Amount box: {Text(Element(7), "Value")}");
            if (Element(8).Transform.gameObject.activeSelf)
                Print($"Message box: {Text(Element(8), "Header")} {string.Join(" ", Element(8).RuntimeElements.Select(option => $"[{option.GetComponentInChildren<TextMeshProUGUI>().text}]"))}");
        }

        /// <summary>
        /// Sub-panels are looked up by the names TradeScene gives them. Both share one scheme, so
        /// the name is the only thing that tells them apart.
        /// </summary>
        private TradePresentation.TradeItemListUiController List(bool p_player) =>
            (TradePresentation.TradeItemListUiController)Scene.TradePanel.SubPanels[p_player ? "Trade Player Inventory (SubPanel)" : "Trade Trader Inventory (SubPanel)"];

        /// <summary>
        /// A popup counts as open while element 7's Background image is active. Press uses the same
        /// test before choosing between elements 7 and 8.
        /// </summary>
        private bool IsPopupOpen() => Element(7).GetReference<Image>("Background").gameObject.activeSelf;

        private UiElement Element(int p_index) => Scene.TradePanel.PanelReferences.PanelElements[p_index];

        /// <summary>
        /// Each runtime element of the cart element is mapped to its TradeCartPanelItem.
        /// </summary>
        private IEnumerable<TradeCartPanelItem> CartItems(int p_element) => Element(p_element).RuntimeElements.Select(element => element.GetComponent<TradeCartPanelItem>());

        private static string Text(UiElement p_element, string p_name) => p_element.GetReference<TextMeshProUGUI>(p_name).text;

        private static string Stacks(IEnumerable<ElleLia.VF.Items.Data.ItemStack> p_stacks) => string.Join(", ", p_stacks.Select(stack => $"{stack.Item.Name} x{stack.Amount}"));

        private static string Name(ITraderObjectManager p_trader) => p_trader.Container.GetElement<IInterlocutorInteractableManager>().InteractableName;

        /// <summary>
        /// Formats the weekday, day of month, season and a zero-padded time. For example, 545 total
        /// minutes gives 545 / 60 = 9 and 545 % 60 = 5, which prints 09:05.
        /// </summary>
        private string Clock()
        {
            var dateTime = Scene.Get<DateTimeSceneManager>();
            int minutes = dateTime.Day.Time.GetTotalMinutes();
            return $"{dateTime.Calendar.Date.WeekDay}, day {dateTime.Calendar.Date.DayOfMonthNumber} of season {dateTime.Calendar.Season}, {minutes / 60:00}:{minutes % 60:00}";
        }

        /// <summary>
        /// All host output goes through here to _out.
        /// </summary>
        private void Print(string p_line) => _out.WriteLine(p_line);
    }
}
