/*
 * Hands a boat path, authored as a spline on this GameObject, to the TradeSceneManager at install
 * time. BoatTrail bundles the spline with a travel duration in game minutes, a direction tag and a
 * curve. TraderBoatController uses that curve to map elapsed time to a point on the spline.
 */
using System;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Utils;
using ElleLia.VF.Terrain.Waypoints.Data;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Splines;

namespace ElleLia.VF.Trade.Logic
{
    [RequireComponent(typeof(SplineContainer))]
    class TradeBoatTrailInjector : ObjectContainerInstaller
    {
        public override void Install()
        {
            // Unity calls OnValidate only in the editor, so it is called here as well to set the
            // spline reference at runtime. RequireComponent keeps the SplineContainer present.
            OnValidate();

            Container.Scene.GetElement<TradeSceneManager>(true).AddBoatTrail(_boatTrail);
        }

        private void OnValidate()
        {
            _boatTrail.SplineContainer = GetComponent<SplineContainer>();
        }

        [SerializeField] private BoatTrail _boatTrail = new();
    }

    [Serializable]
    class BoatTrail
    {
        [SerializeField, Range(1, 120), Tooltip("In game time minutes")]
        private int _swimMinutes;
        [SerializeField]
        private TrailType _type;
        [SerializeField]
        private AnimationCurve _animationCurve;
        [SerializeField, HideInInspector]
        private SplineContainer _splineContainer;

        public SplineContainer SplineContainer
        {
            set => _splineContainer = value;
        }

        public Spline Spline => _splineContainer.Spline;
        public float SwimMinutes => _swimMinutes;
        public TrailType Type => _type;
        public AnimationCurve AnimationCurve => _animationCurve;

        public enum TrailType
        {
            INCOME,
            OUTCOME
        }
    }
}
