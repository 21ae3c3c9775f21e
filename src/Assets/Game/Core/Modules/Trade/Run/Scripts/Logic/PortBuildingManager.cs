/*
 * Defines the port building manager type and its interface, both layered on the shared generic
 * building manager typed by BuildingConfigSO.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.Services;
using ElleLia.VF.Settlement.Data;
using ElleLia.VF.Settlement.Logic;
using ElleLia.VF.Terrain.Level;
using ElleLia.VF.UI;
using UnityEngine;

namespace ElleLia.VF.Trade.Logic
{
    /// <summary>
    /// Adds no members, so the port manager gets its own interface type while keeping the generic
    /// building manager contract.
    /// </summary>
    public interface IPortBuildingManager : IBuildingObjectManager<BuildingConfigSO>
    {
    }
    
    public class PortBuildingManager : BuildingObjectManager<BuildingConfigSO>, IPortBuildingManager
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor; all behaviour comes from
        /// BuildingObjectManager.
        /// </summary>
        public PortBuildingManager(IObjectContainer p_container,
            BuildingConfigSO p_config) : base(p_container, p_config)
        {
        }
    }
}
