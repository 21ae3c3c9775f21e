/*
 * Runs a quantity picker for a trade. Open caps the count by the stack amount and a limit, resets
 * it to 1, hooks the four buttons and shows the box. Plus and minus step Value inside that range,
 * while OK and Cancel raise OnConfirm or OnCancel. Close removes the listeners, clears both events
 * and hides the box. Handlers must therefore be attached again for each opening, and Open and
 * Close go in pairs, since each Open adds the listeners again.
 */
using System;

using ElleLia.Core.UI.Data;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Trade.Presentation
{
	internal partial class TradePresentation
	{
		internal class AmountBox
		{
			// Events
			public event Action OnConfirm = null;
			public event Action OnCancel = null;

			// Properties
			public int Value { get; private set; } = 1;

			// Fields
			private readonly UiElement _container = default;
			private readonly TextMeshProUGUI _valueText = default;
			private readonly Button _btnDecrease = default;
			private readonly Button _btnIncrease = default;
			private readonly Button _btnConfirm = default;
			private readonly Button _btnCancel = default;
			private readonly AudioData _audioData = default;
			private readonly Camera _currentCamera = default;
			private int _maxValue = 1;

			public AmountBox(UiElement p_uiElement, AudioData p_audioData)
			{
				_container = p_uiElement;
				_valueText = p_uiElement.GetReference<TextMeshProUGUI>("Value");
				_btnDecrease = p_uiElement.GetReference<Button>("Btn_Decrease");
				_btnIncrease = p_uiElement.GetReference<Button>("Btn_Increase");
				_btnConfirm = p_uiElement.GetReference<Button>("Btn_Ok");
				_btnCancel = p_uiElement.GetReference<Button>("Btn_Cancel");
				_audioData = p_audioData;
				// Read once, so every sound is posted on the camera that was main when the box was
				// built.
				_currentCamera = Camera.main;
			}

			public void Open(VF.Items.Data.ItemStack p_itemStack, int p_maxValue)
			{
				// Never below 1: a cap of 5 with 12 in the stack gives 5, and a cap of 0 or an
				// empty stack gives 1.
				_maxValue = Math.Max(1, Math.Min(p_maxValue, p_itemStack.Amount));
				SetValue(1);

				_btnDecrease.onClick.AddListener(DecreaseButtonClicked);
				_btnIncrease.onClick.AddListener(IncreaseButtonClicked);
				_btnConfirm.onClick.AddListener(ConfirmButtonClicked);
				_btnCancel.onClick.AddListener(CancelButtonClicked);

				_audioData.SelectSfx?.Post(_currentCamera.gameObject);
				_container.Transform.gameObject.SetActive(true);
			}

			public void Close()
			{
				OnConfirm = null;
				OnCancel = null;

				_btnDecrease.onClick.RemoveListener(DecreaseButtonClicked);
				_btnIncrease.onClick.RemoveListener(IncreaseButtonClicked);
				_btnConfirm.onClick.RemoveListener(ConfirmButtonClicked);
				_btnCancel.onClick.RemoveListener(CancelButtonClicked);

				_container.Transform.gameObject.SetActive(false);
			}

			private void SetValue(int p_value)
			{
				// Clamping makes minus at 1 and plus at the limit no-ops, though the step sound
				// still plays; with Value 3 and limit 5 the label reads "3 / 5".
				Value = Math.Clamp(p_value, 1, _maxValue);
				_valueText.text = $"{Value} / {_maxValue}";
			}

			private void DecreaseButtonClicked()
			{
				_audioData.ChangeValueSfx?.Post(_currentCamera.gameObject);
				SetValue(Value - 1);
			}

			private void IncreaseButtonClicked()
			{
				_audioData.ChangeValueSfx?.Post(_currentCamera.gameObject);
				SetValue(Value + 1);
			}

			private void ConfirmButtonClicked()
			{
				_audioData.ConfirmSfx?.Post(_currentCamera.gameObject);
				// The box stays open; it hides only when Close is called.
				OnConfirm?.Invoke();
			}

			private void CancelButtonClicked()
			{
				_audioData.CancelSfx?.Post(_currentCamera.gameObject);
				OnCancel?.Invoke();
			}

			internal class AudioData
			{
				public AK.Wwise.Event ChangeValueSfx { get; }
				public AK.Wwise.Event SelectSfx { get; }
				public AK.Wwise.Event CancelSfx { get; }
				public AK.Wwise.Event ConfirmSfx { get; }

				public AudioData(AK.Wwise.Event p_changeValueSfx, AK.Wwise.Event p_selectSfx, AK.Wwise.Event p_cancelSfx, AK.Wwise.Event p_confirmSfx)
				{
					ChangeValueSfx = p_changeValueSfx;
					SelectSfx = p_selectSfx;
					CancelSfx = p_cancelSfx;
					ConfirmSfx = p_confirmSfx;
				}
			}
		}
	}
}
