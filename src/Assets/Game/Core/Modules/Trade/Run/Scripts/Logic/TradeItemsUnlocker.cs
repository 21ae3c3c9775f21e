/*
 * Zenject installer that locks the configured items in the scene trade manager when bindings are
 * installed. It unlocks them the first time an object tagged Player enters its box trigger.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.VF.Items.Data;
using UnityEngine;
using Zenject;

namespace ElleLia.VF.Trade.Logic
{
	[RequireComponent(typeof(BoxCollider))]
	public class   TradeItemsUnlocker : MonoInstaller
	{
		[SerializeField] private ItemSchemeSO[] _itemsToLockAndUnlock = default;

		BoxCollider _collider = null;
		TradeSceneManager _tradeManager = null;
		
		public override void InstallBindings()
		{
			// The scene container is skipped during Zenject's validation pass, so _tradeManager
			// stays null then.
			if (!Container.IsValidating)
			{ 
				_tradeManager = Container.Resolve<ISceneContainer>().GetElement<TradeSceneManager>();
				_tradeManager.LockTradeItems(_itemsToLockAndUnlock);
			}
			
			Debug.Log("Locking items for trade");

		}

		public override void Start()
		{
			base.Start();
			_collider = GetComponent<BoxCollider>(); 
			// The trigger is switched on in Start, so unlocking can only happen after that.
			_collider.enabled = true;
		}

		private void OnTriggerEnter(Collider p_other)
		{
			if (p_other.gameObject.tag == "Player")
			{
				// The collider is disabled first, so the unlock runs once per scene.
				_collider.enabled = false;
				_tradeManager.UnlockTradeItems(_itemsToLockAndUnlock); 
				Debug.Log("Unlocking items for trade ^^");
			}
		}
	}
}
