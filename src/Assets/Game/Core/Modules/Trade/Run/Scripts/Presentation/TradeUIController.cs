/*
 * Drives the trade panel between the player and one trader. The player's trade manager raises
 * OnTradeStarted, which records the trader and opens the panel. Activation then hides the HUD and
 * wires the two inventory lists, the two carts, the summary, the footer and the input actions.
 * Items move from a list into its cart, through an amount box for stacks larger than one, and back
 * again, and each move recomputes the buy and sell values. Equalize adds currency to balance the
 * carts, Confirm hands a TradeTransaction to the trade scene manager, and Exit ends the trade and
 * hides the panel.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.UI.Logic;
using ElleLia.Core.UI.Presentation;
using ElleLia.Helpers;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Presentation;
using ElleLia.VF.Trade.Logic;
using ElleLia.VF.UI.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
    public partial class TradeUIController : PanelController
    {
        /// <summary>
        /// Panel elements are fetched by fixed index: 3 and 4 are the player and trader carts, 5
        /// the footer, 6 the summary, 7 the amount box and 8 the message box. The panel's element
        /// order must stay in step with these indices.
        /// </summary>
        internal TradeUIController(ref PanelControllerBaseData p_baseData, LocalizeTextData p_localizeTextData, TradeAudioData p_audio) : base(ref p_baseData)
        {
            _localizeTextData = p_localizeTextData;
            _audioData = p_audio;

            _currentCamera = Camera.main;

            _playerCart = new(PanelReferences.PanelElements[3]);
            _traderCart = new(PanelReferences.PanelElements[4]);
            _footer = new(PanelReferences.PanelElements[5], _audioData);
            _summary = new(PanelReferences.PanelElements[6]);

            _amountBoxElement = PanelReferences.PanelElements[7];
            _amountBoxBackground = PanelReferences.PanelElements[7].GetReference<Image>("Background");
            _messageBoxElement = PanelReferences.PanelElements[8];

            _amountBox = new(_amountBoxElement, new(p_audio.ChangeValueButtonSFX, p_audio.SelectButtonSFX, p_audio.CancelButtonSFX, p_audio.ConfirmButtonSFX));
            _messageBox = new(_messageBoxElement);

            // Both managers are resolved once here with extended search, and every later call
            // reuses these references.
            _inputSceneManager = SceneContainer.GetElement<IInputSceneManager>(extentedSearch: true);
            _tradeManager = SceneContainer.GetElement<ITradeSceneManager>(extentedSearch: true);
            // Subscribes a handler that answers EnableUiInput with this panel's IsActive value.
            _inputSceneManager.EnableUiInput += () => IsActive;
        }

        public override void OnStart()
        {
            // Sub-panels are looked up by exact name and cast with as, so a renamed or retyped
            // sub-panel leaves the field null.
            _playerInventory = SubPanels["Trade Player Inventory (SubPanel)"] as TradePresentation.TradeItemListUiController;
            _traderAssortment = SubPanels["Trade Trader Inventory (SubPanel)"] as TradePresentation.TradeItemListUiController;

            // The trade manager is taken from the project's player rather than the scene, and its
            // OnTradeStarted event is what opens this panel.
            _playerManager = SceneContainer.Project.Player.GetElement<ITradeObjectManager>(extentedSearch: true);
            _hudController = SceneContainer.GetElement<IUiSceneManager>(extentedSearch: true).GetPanel<HUDPanelController>();

            _playerManager.OnTradeStarted += TradeStartedHandler;
        }

        public override void OnDispose()
        {
            _playerManager.OnTradeStarted -= TradeStartedHandler;
        }

        public override void PreActivationLogic()
        {
            SetCursorAvailability(true);
        }

        public override void PreDeactivationLogic()
        {
            SetCursorAvailability(false);
        }

        public override void ActivationLogic()
        {
            base.ActivationLogic();

            // The HUD is hidden without being recorded as an opened page, and deactivation shows
            // it again the same way.
            _hudController?.ShowHidePanel(false, 0f, addToOpenedPages: false);

            // The shared dim background and both popups start hidden; the amount box and message
            // boxes turn the background on while they are open.
            _amountBoxBackground.transform.gameObject.SetActive(false);
            DeactivatePopups();
            ActivateFooter();
            ActivateInventories();
            ActivateCarts();
            ActivateSummary();
            ActivateInputs();
        }

        public override void DeactivationLogic()
        {
            base.DeactivationLogic();

            _hudController?.ShowHidePanel(true, 0f, addToOpenedPages: false);

            DeactivateFooter();
            DeactivateInventories();
            DeactivateCarts();
            DeactivateSummary();
            DeactivateInputs();
        }

        #region Footer

        private void ActivateFooter()
        {
            _footer.Initialize();
            _footer.OnExit += Exit;
            _footer.OnEqualize += Equalize;
        }

        private void DeactivateFooter()
        {
            _footer.Dispose();
        }

        #endregion Footer

        #region Popups

        private void DeactivatePopups()
        {
            _amountBoxElement.Transform.gameObject.SetActive(false);
            _messageBoxElement.Transform.gameObject.SetActive(false);
        }

        #endregion Popups

        #region Inventories

        private void ActivateInventories()
        {
            _playerInventory.ShowHidePanel(true);
            _playerInventory.Setup(_playerManager);
            // Returning false cancels the direct move. A stack of more than one item opens the
            // amount box instead, and the chosen amount is moved when that box is confirmed. A
            // single item moves at once, with a sound.
            _playerInventory.OnStartMoveItem += p_itemStack =>
            {
                if (p_itemStack.Amount > 1)
                {
                    OpenAmountBox(p_itemStack, _playerInventory);
                    return false;
                }

                _audioData.MoveButtonSFX?.Post(_currentCamera.gameObject);
                return true;
            };
            // When the list finishes a move, the moved stack goes into the matching cart and the
            // summary is recomputed.
            _playerInventory.OnEndMoveItem += p_itemStack =>
            {
                _playerCart.AddItem(p_itemStack);
                UpdateSummary();
            };
            // A move is allowed only while the player's cart has room for the stack.
            _playerInventory.CanMoveItem += p_itemStack =>
            {
                return _playerCart.CheckCapacity(p_itemStack);
            };

            _traderAssortment.ShowHidePanel(true);
            // The trader's display name comes from its interlocutor component, found by extended
            // search in the trader's container.
            IInterlocutorInteractableManager l_interactableInterlocutor = _traderManager.Container.GetElement<IInterlocutorInteractableManager>(extentedSearch: true);
            _traderAssortment.Setup(_traderManager, l_interactableInterlocutor.InteractableName);
            _traderAssortment.OnStartMoveItem += p_itemStack =>
            {
                if (p_itemStack.Amount > 1)
                {
                    OpenAmountBox(p_itemStack, _traderAssortment);
                    return false;
                }

                _audioData.MoveButtonSFX?.Post(_currentCamera.gameObject);
                return true;
            };
            _traderAssortment.OnEndMoveItem += p_itemStack =>
            {
                _traderCart.AddItem(p_itemStack);
                UpdateSummary();
            };
            _traderAssortment.CanMoveItem += p_itemStack =>
            {
                return _traderCart.CheckCapacity(p_itemStack);
            };
        }

        private void DeactivateInventories()
        {
            _playerInventory.ShowHidePanel(false);
            _traderAssortment.ShowHidePanel(false);
        }

        #endregion Inventories

        #region Carts

        private void ActivateCarts()
        {
            _playerCart.Initialize();
            // Clicking an item in a cart sends it back to its list. Items returned to the player
            // list skip buy modifiers, while items returned to the trader list use AddItem's
            // default.
            _playerCart.OnMoveItem += p_itemStack =>
            {
                _audioData.MoveButtonSFX?.Post(_currentCamera.gameObject);
                _playerInventory.AddItem(p_itemStack, p_useBuyModifiers: false);
                UpdateSummary();
            };
            _traderCart.Initialize();
            _traderCart.OnMoveItem += p_itemStack =>
            {
                _audioData.MoveButtonSFX?.Post(_currentCamera.gameObject);
                _traderAssortment.AddItem(p_itemStack);
                UpdateSummary();
            };
        }

        private void DeactivateCarts()
        {
            _playerCart.Dispose();
            _traderCart.Dispose();
        }

        #endregion Carts

        #region Summary

        private void ActivateSummary()
        {
            _summary.Initialize();
            _summary.OnConfirm += Confirm;
        }

        private void DeactivateSummary()
        {
            _summary.Dispose();
        }

        #endregion Summary

        #region Inputs

        private void ActivateInputs()
        {
            _inputSceneManager.UiInputLayout.ClosePanel.OnPerformed += InputExitHandler;
            _inputSceneManager.UiInputLayout.TradeSubmit.OnPerformed += InputConfirmHandler;
            _inputSceneManager.UiInputLayout.TradeEqualize.OnPerformed += InputEqualizeHandler;
        }

        private void DeactivateInputs()
        {
            _inputSceneManager.UiInputLayout.ClosePanel.OnPerformed -= InputExitHandler;
            _inputSceneManager.UiInputLayout.TradeSubmit.OnPerformed -= InputConfirmHandler;
            _inputSceneManager.UiInputLayout.TradeEqualize.OnPerformed -= InputEqualizeHandler;

            // Closing both popups here ensures neither stays open after the panel is deactivated.
            _messageBox.Close();
            _amountBox.Close();
        }

        #endregion Inputs

        private void UpdateSummary()
        {
            // The trader cart holds what the player buys and the player cart holds what the player
            // sells. Both float totals are rounded to whole numbers before the summary shows them;
            // for example, 12.4 becomes 12.
            int l_buyValue = Mathf.RoundToInt(_traderCart.CalculateValue());
            int l_sellValue = Mathf.RoundToInt(_playerCart.CalculateValue());

            _summary.Update(l_buyValue, l_sellValue);
        }

        private void OpenAmountBox(ItemStack p_itemStack, TradePresentation.TradeItemListUiController p_inventoryListUiController)
        {
            _audioData.SelectButtonSFX?.Post(_currentCamera.gameObject);

            // The handlers capture this stack and its source list, so the confirmed amount is
            // moved from the right list.
            _amountBox.OnConfirm += () => AmountBoxConfirmHandler(p_itemStack, p_inventoryListUiController);
            _amountBox.OnCancel += () => AmountBoxCancelHandler();
            _amountBoxBackground.transform.gameObject.SetActive(true);
            _amountBox.Open(p_itemStack, int.MaxValue);
        }

        private void AmountBoxConfirmHandler(ItemStack p_itemStack, TradePresentation.TradeItemListUiController p_inventoryListUiController)
        {
            int l_value = _amountBox.Value;
            // The amount picked in the box is passed to the list's MoveItem, then the box and its
            // background close.
            p_inventoryListUiController.MoveItem(p_itemStack, l_value);

            _amountBoxBackground.transform.gameObject.SetActive(false);
            _amountBox.Close();
        }

        private void AmountBoxCancelHandler()
        {
            _amountBoxBackground.transform.gameObject.SetActive(false);
            _amountBox.Close();
        }

        private void InputEqualizeHandler()
        {
            Equalize();
        }

        private void InputConfirmHandler()
        {
            Confirm();
        }

        private void InputExitHandler()
        {
            Exit();
        }

        private void Equalize()
        {
            // Equalizing is ignored while a message box is open.
            if (_messageBox.IsActive)
            {
                return;
            }

            // A positive delta means the player is selling more than buying, so the trader pays
            // the difference; a negative delta means the player owes it.
            int l_valueDelta = _summary.SellValue - _summary.BuyValue;
            if (l_valueDelta > 0)
            {
                EqualizeTraderCart(l_valueDelta);
            }
            else if (l_valueDelta < 0)
            {
                EqualizePlayerCart(Mathf.Abs(l_valueDelta));
            }
            // Else, do nothing

            _audioData.BuySfx?.Post(_currentCamera.gameObject);
        }

        /// <summary>
        /// Moves trader currency into the trader cart, rounding down so the buy side does not
        /// exceed the sell side. With a delta of 25 and a coin value of 10, the integer division
        /// gives two coins, worth 20. If the trader has no currency stack, or its total value is
        /// below the delta, a message box reports it instead.
        /// </summary>
        private void EqualizeTraderCart(int p_valueDelta)
        {
            ItemStack l_currencyItemStack = _traderAssortment.GetItemStack(GetCurrencyScheme());
            if (l_currencyItemStack is null)
            {
                OpenEqualizeMoneyMessageBox();
                return;
            }

            int l_itemValue = l_currencyItemStack.Item.GetValue();
            if (l_itemValue * l_currencyItemStack.Amount >= p_valueDelta)
            {
                int l_itemAmountNeeded = Mathf.FloorToInt(p_valueDelta / l_itemValue);
                _traderAssortment.MoveItem(l_currencyItemStack, l_itemAmountNeeded);
            }
            else
            {
                OpenEqualizeMoneyMessageBox();
            }
        }

        /// <summary>
        /// Moves player currency into the player cart, rounding up so the sell side covers the buy
        /// side. A delta of 25 with a coin value of 10 gives ceil(2.5) = 3 coins, worth 30. When
        /// the player has no currency or not enough of it, nothing is moved and no message is
        /// shown.
        /// </summary>
        private void EqualizePlayerCart(int p_valueDelta)
        {
            ItemStack l_currencyItemStack = _playerInventory.GetItemStack(GetCurrencyScheme());
            if (l_currencyItemStack is null)
            {
                return;
            }

            int l_itemValue = l_currencyItemStack.Item.GetValue();
            if (l_itemValue * l_currencyItemStack.Amount < p_valueDelta)
            {
                return;
            }

            int l_itemAmountNeeded = Mathf.CeilToInt((float)p_valueDelta / l_itemValue);
            _playerInventory.MoveItem(l_currencyItemStack, l_itemAmountNeeded);
        }

        /// <summary>
        /// A trade can be confirmed only when at least one cart holds items and the buy value is
        /// not above the sell value. Equal values finalize at once. If the player gives more than
        /// they receive, a message box asks first, and only its first option finalizes.
        /// </summary>
        private void Confirm()
        {
            if (!CheckCartsValues())
            {
                return;
            }

            if (_summary.SellValue > _summary.BuyValue)
            {
                OpenTransactionMoneyMessageBox();
                return;
            }

            FinalizeTransaction();
        }

        private void FinalizeTransaction()
        {
            ItemStack[] l_traderItemStacks = _traderCart.GetItemStacks();
            ItemStack[] l_playerItemStacks = _playerCart.GetItemStacks();

            TradeTransaction l_transaction = new()
            {
                TradeManager = _playerManager,
                TraderManager = _traderManager,
                BuyItems = l_traderItemStacks,
                BuyItemsValue = _summary.BuyValue,
                SellItems = l_playerItemStacks,
                SellItemsValue = _summary.SellValue
            };

            // If the trade manager rejects the transaction, the panel stays open and no sound
            // plays.
            if (!_tradeManager.MakeTransaction(l_transaction))
            {
                return;
            }

            _audioData.SellSfx?.Post(_currentCamera.gameObject);
            Exit();
        }

        private bool CheckCartsValues()
        {
            return (_playerCart.Count > 0 || _traderCart.Count > 0) && !(_summary.BuyValue > _summary.SellValue);
        }

        private void OpenEqualizeMoneyMessageBox()
        {
            // The amount box's background also serves as the dimmer behind message boxes, and both
            // options of this box only close it.
            _amountBoxBackground.transform.gameObject.SetActive(true);
            _messageBox.Open(_localizeTextData.TraderDontHaveEnoughMoneyText.GetLocalizedString(), new string[]
            {
                _localizeTextData.OkText.GetLocalizedString(),
                _localizeTextData.CancelText.GetLocalizedString(),
            });

            _messageBox.OnOptionSelect += p_optionIndex =>
            {
                _amountBoxBackground.transform.gameObject.SetActive(false);
                _messageBox.Close();
            };
        }

        private void OpenTransactionMoneyMessageBox()
        {
            _amountBoxBackground.transform.gameObject.SetActive(true);
            _messageBox.Open(_localizeTextData.TraderConfirmNotEqualCartsText.GetLocalizedString(), new string[]
            {
                _localizeTextData.OkText.GetLocalizedString(),
                _localizeTextData.CancelText.GetLocalizedString(),
            });

            _messageBox.OnOptionSelect += p_optionIndex =>
            {
                _amountBoxBackground.transform.gameObject.SetActive(false);
                _messageBox.Close();

                // Option 0 is the first button, OK; any other option just closes the box.
                if (p_optionIndex == 0)
                {
                    FinalizeTransaction();
                }
            };
        }

        private void Exit()
        {
            // Ends the trade on the player's manager with the current trader before hiding the
            // panel.
            _playerManager.EndTrade(_traderManager);
            ShowHidePanel(false, false);
        }

        private ItemSchemeSO GetCurrencyScheme()
        {
            // The currency scheme is read from the inventory scene manager's config on every call.
            return SceneContainer.GetElement<IInventorySceneManager>(extentedSearch: true).Config.CurrencyItemDefinition;
        }

        private void TradeStartedHandler(ITraderObjectManager p_traderManager)
        {
            // The trader must be stored before the panel is shown, because activation sets up the
            // trader list from it.
            _traderManager = p_traderManager;
            ShowHidePanel(true, changePageAlone: true);
        }
    }
}
