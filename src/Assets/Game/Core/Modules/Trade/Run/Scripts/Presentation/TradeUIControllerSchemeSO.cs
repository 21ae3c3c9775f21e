/*
 * Asset that builds the main trade UI controller with its localized texts and audio events.
 */
using ElleLia.Core.UI.Logic;
using ElleLia.VF.UI.Presentation;
using UnityEngine;

namespace ElleLia.VF.Trade.Presentation
{
	[CreateAssetMenu(menuName = "UI/Gameplay/Trade/Trade Controller Scheme")]
	public class TradeUIControllerSchemeSO : SubpanelUIControllerSchemeSO
	{
		// Editor Fields
		[SerializeField] private LocalizeTextData _localizeTextData = default;
		[SerializeField] private TradeAudioData _audioData = default;

		public override PanelController CreatePanelController(ref PanelControllerBaseData p_baseData)
		{
			// A new controller is created on each call and gets the same text and audio data.
			return new TradeUIController(ref p_baseData, _localizeTextData, _audioData);
		}

	}
}
