// Stand-in for the game's clock and calendar (ElleLia.VF.DateTime): minutes pass one by one; at midnight the day
// rolls over (OnNextDay with the new weekday and day of the month); every 28 days, and when a new game starts,
// the season changes (OnSeasonChanged). The clock is saved in its own register.
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Save.Data;
using ElleLia.Core.Save.Logic;
using ElleLia.VF.DateTime.Data;

namespace ElleLia.VF.DateTime.Data
{
    public enum WeekDay
    {
        MONDAY,
        TUESDAY,
        WEDNESDAY,
        THURSDAY,
        FRIDAY,
        SATURDAY,
        SUNDAY
    }
}

namespace ElleLia.VF.DateTime.Logic
{
    public class Date
    {
        public WeekDay WeekDay { get; internal set; }
        public byte DayOfMonthNumber { get; internal set; } = 1;
    }

    public class Calendar
    {
        public const int DAYS_IN_SEASON = 28;

        public event Action OnSeasonChanged;
        public event Action OnNextDay;

        public Date Date { get; } = new();
        public int Season { get; private set; }

        internal void NextDay()
        {
            Date.WeekDay = (WeekDay)(((int)Date.WeekDay + 1) % 7);
            Date.DayOfMonthNumber = (byte)(Date.DayOfMonthNumber % DAYS_IN_SEASON + 1);
            OnNextDay?.Invoke();

            if (Date.DayOfMonthNumber == 1)
                NextSeason();
        }

        internal void NextSeason()
        {
            Season++;
            OnSeasonChanged?.Invoke();
        }

        internal void Set(int p_season, WeekDay p_weekDay, byte p_dayOfMonth)
        {
            Season = p_season;
            Date.WeekDay = p_weekDay;
            Date.DayOfMonthNumber = p_dayOfMonth;
        }
    }

    public class GameTime
    {
        internal int Minutes;

        public int GetTotalMinutes() => Minutes;
    }

    public class Day
    {
        public const int MINUTES_IN_DAY = 24 * 60;

        public GameTime Time { get; } = new();

        public float GetMinuteProgress() => 0f;

        public int GetMaxMinutes() => MINUTES_IN_DAY;
    }

    public interface IDateTimeSceneManager
    {
        Calendar Calendar { get; }
        Day Day { get; }
    }

    public class DateTimeSceneManager : LogicManager<ISceneContainer>, IDateTimeSceneManager
    {
        private static readonly SaveContainerElementRef _saveRef = new("date-time");

        public Calendar Calendar { get; } = new();
        public Day Day { get; } = new();

        public DateTimeSceneManager(ISceneContainer p_container, WeekDay p_weekDay, int p_minutes) : base(p_container)
        {
            Calendar.Set(0, p_weekDay, 1);
            Day.Time.Minutes = p_minutes;
        }

        public void InitializeElement() => Container.GetElement<ISaveSceneManager>().SubscribeRegister(_saveRef, Save, Load);

        public void StartNewGame() => Calendar.NextSeason();

        public void TurnSeason() => Calendar.NextSeason();

        public void PassMinute()
        {
            if (++Day.Time.Minutes < Day.MINUTES_IN_DAY)
                return;

            Day.Time.Minutes = 0;
            Calendar.NextDay();
        }

        private void Save(ISaveRegisterController p_register)
        {
            p_register.SetValue(0u, Day.Time.Minutes, true);
            p_register.SetValue(1u, Calendar.Season, true);
            p_register.SetValue(2u, Calendar.Date.WeekDay, true);
            p_register.SetValue(3u, Calendar.Date.DayOfMonthNumber, true);
        }

        private void Load(ILoadRegisterController p_register)
        {
            Day.Time.Minutes = p_register.GetValue<int>(0u);
            Calendar.Set(p_register.GetValue<int>(1u), p_register.GetValue<WeekDay>(2u), p_register.GetValue<byte>(3u));
        }
    }
}
