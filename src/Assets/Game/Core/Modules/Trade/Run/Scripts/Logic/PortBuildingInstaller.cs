/*
 * Creates the port building's manager from the installer's Container and the building config set
 * in the inspector.
 */
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.Settlement.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    public class PortBuildingInstaller : ConstructionDefaultImplementerInstaller
    {
        [SerializeField]
        private BuildingConfigSO _config;

        public override void Install()
        {
            // The new manager is not stored here; it gets only the Container and the config.
            new PortBuildingManager(Container, _config);
        }
    }
}
