/*
 * Binds the trade scene manager in Zenject as one shared instance built from two
 * inspector-assigned assets.
 */
using ElleLia.VF.Terrain.Level;
using ElleLia.VF.Terrain.Waypoints.Data;
using UnityEngine;
using Zenject;

namespace ElleLia.VF.Trade.Logic
{
    [CreateAssetMenu(menuName = "Installers/Trade/Trade Scene Installer", fileName = "Trade_Scene_Installer")]
    public class TradeSceneInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private WaypointDefinitionSO _seaTraderWaypoint;
        
        [SerializeField]
        private TradeSceneConfigSO _config;

        public override void InstallBindings()
        {
            // AsSingle shares one TradeSceneManager per container, WithArguments feeds both assets
            // to its constructor, and NonLazy creates it at container start instead of on first
            // request.
            Container.Bind<ITradeSceneManager>().To<TradeSceneManager>().AsSingle().WithArguments(_config, _seaTraderWaypoint).NonLazy();
        }
    }
}
