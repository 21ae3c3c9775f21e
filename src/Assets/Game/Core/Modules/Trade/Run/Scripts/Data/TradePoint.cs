/*
 * Serializable pairing of a terrain waypoint with the trader type found there, exposed to code as
 * read-only properties.
 */
using ElleLia.VF.Terrain.Waypoints.Data;
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    [System.Serializable]
    public class TradePoint
    {
        public WaypointDefinitionSO Waypoint => _waypoint;
        public TraderTypeConfigSO TraderType => _traderType;

        [SerializeField]
        private WaypointDefinitionSO _waypoint;
        [SerializeField]
        private TraderTypeConfigSO _traderType;
    }
}
