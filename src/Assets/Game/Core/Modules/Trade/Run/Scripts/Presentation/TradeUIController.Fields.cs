/*
 * Fields of the trade screen controller: data for localized text and audio, the camera, the two
 * carts, the footer, the summary, the amount and message boxes with their UI elements, and the
 * input, trade, HUD and object managers. The readonly fields can be assigned only in an
 * initializer or a constructor. The two item list controllers, the player and trader managers and
 * the HUD controller are not readonly, so they may be assigned later.
 */
using ElleLia.Core.Input.Logic;
using ElleLia.Core.UI.Data;
using ElleLia.VF.Trade.Logic;
using ElleLia.VF.UI.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
    public partial class TradeUIController
    {
        // Data
        private readonly LocalizeTextData _localizeTextData = default;
        private readonly TradeAudioData _audioData = default;
        private readonly Camera _currentCamera = default;

        // Elements
        private readonly TradePresentation.Cart _playerCart = default;
        private readonly TradePresentation.Cart _traderCart = default;
        private readonly TradePresentation.Footer _footer = default;
        private readonly TradePresentation.Summary _summary = default;
        private readonly UiElement _amountBoxElement = default;
        private readonly Image _amountBoxBackground = default;
        private readonly UiElement _messageBoxElement = default;
        private readonly TradePresentation.AmountBox _amountBox = default;
        private readonly TradePresentation.MessageBox _messageBox = default;

        // Dependencies
        private readonly IInputSceneManager _inputSceneManager = default;
        private readonly ITradeSceneManager _tradeManager = default;
        private TradePresentation.TradeItemListUiController _playerInventory = default;
        private TradePresentation.TradeItemListUiController _traderAssortment = default;
        private ITradeObjectManager _playerManager = default;
        private HUDPanelController _hudController = default;

        // Fields
        private ITraderObjectManager _traderManager = null;
    }
}
