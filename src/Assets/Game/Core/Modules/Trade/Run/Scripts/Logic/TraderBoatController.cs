/*
 * Moves one trader boat instance along a BoatTrail spline, driven by in-game time rather than
 * frame time. Traverse records the trail and the current day and minute as the start. Tick and
 * WarpTraverse turn the game minutes elapsed since that start into a spline position; at the end
 * of the spline they clear the trail and raise OnTraversed.
 */
using System;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Trade.Data;
using ElleLia.VF.Trade.Logic.Quest;
using UnityEngine;
using UnityEngine.Splines;
using Object = UnityEngine.Object;

namespace ElleLia.VF.Trade.Logic
{
    class TraderBoatController
    {
        private readonly TraderBoatReferences _references;
        private readonly GameObject _gameObject;
        private readonly IDateTimeSceneManager _dateTimeSceneManager;

        private BoatTrail _traverseTrail;
        private byte _traverseStartDay;
        private int _traverseStartTime;

        public GameObject BoatObject => _gameObject;
        public Transform WaypointTransform => _references.TraderWaypoint;
        public bool IsTraversing => _traverseTrail != null;

        public TraderBoatController(GameObject p_boatPrefab, IDateTimeSceneManager p_dateTimeSceneManager)
        {
            _dateTimeSceneManager = p_dateTimeSceneManager;
            _gameObject = Object.Instantiate(p_boatPrefab);
            _gameObject.SetActive(false);
            _references = _gameObject.GetComponent<TraderBoatReferences>();
        }

        public void Dispose()
        {
            Object.Destroy(_gameObject);
        }

        public void Traverse(BoatTrail p_trail)
        {
            // Drops handlers left from any earlier trail, so callers must subscribe to OnTraversed
            // after calling Traverse.
            OnTraversed = null;
            _traverseTrail = p_trail;
            _gameObject.SetActive(_traverseTrail != null);

            _traverseStartDay = _dateTimeSceneManager.Calendar.Date.DayOfMonthNumber;
            _traverseStartTime = _dateTimeSceneManager.Day.Time.GetTotalMinutes();
        }

        public void WarpTraverse(int p_traverseStartTime, byte p_traverseStartDay = 99)
        {
            // 99 means no day was given, so today's day of the month is used.
            if (p_traverseStartDay == 99)
                p_traverseStartDay = _dateTimeSceneManager.Calendar.Date.DayOfMonthNumber;

            _traverseStartDay = p_traverseStartDay;
            _traverseStartTime = p_traverseStartTime;

            UpdateMovement(GetTraverseDeltaTime());
        }

        public void Tick()
        {
            if (_traverseTrail == null)
                return;

            UpdateMovement(GetTraverseDeltaTime());
        }

        public void TimeLapse(ulong p_minutesPass)
        {
            Tick();
        }

        public event Action OnTraversed;

        private void UpdateMovement(float p_deltaTime)
        {
            // Fraction of the swim completed: with 60 swim minutes and 30 elapsed, t = 0.5. Past
            // the duration it stays at 1.
            var t = Mathf.Min(1f, p_deltaTime / _traverseTrail.SwimMinutes);
            var providedT = Mathf.Min(1f, _traverseTrail.AnimationCurve.Evaluate(t));
            var nextPosition = _traverseTrail.Spline.EvaluatePosition(providedT);
            var nextDirection = _traverseTrail.Spline.EvaluateTangent(providedT);

            _gameObject.transform.position = nextPosition;
            _gameObject.transform.rotation = Quaternion.LookRotation(nextDirection);

            // The clamp above makes 1 the final value, so this block runs once per trail. After
            // it, IsTraversing is false and Tick returns early.
            if (providedT >= 1F)
            {
                _traverseTrail = null;
                OnTraversed?.Invoke();
            }
        }

        private float GetTraverseDeltaTime()
        {
            float time = _dateTimeSceneManager.Day.Time.GetTotalMinutes() + _dateTimeSceneManager.Day.GetMinuteProgress();

            // Only one day change is counted. For example, if the trip started at minute 1380 and
            // it is now minute 30 of the next day, a 1440-minute day gives 30 + 1440 - 1380 = 90.
            if (_traverseStartDay != _dateTimeSceneManager.Calendar.Date.DayOfMonthNumber)
                time += _dateTimeSceneManager.Day.GetMaxMinutes();

            return time - _traverseStartTime;
        }

        public void Save(ISaveRegisterController p_register)
        {
            p_register.SetValue<float>(8u, GetTraverseDeltaTime(), true);
            p_register.SetValue<int>(9u, _traverseStartTime, true);
            p_register.SetValue<byte>(10u, _traverseStartDay, true);
        }
    }
}
