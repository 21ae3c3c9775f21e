/*
 * Component on the trader boat prefab that exposes the transform TraderBoatController returns as
 * its WaypointTransform.
 */
using UnityEngine;

namespace ElleLia.VF.Trade.Data
{
    public class TraderBoatReferences : MonoBehaviour
    {
        [SerializeField]
        private Transform _traderWaypoint;

        public Transform TraderWaypoint => _traderWaypoint;
    }
}
