/*
 * Gives times as seconds counted from DateTime's zero tick; CurrentTime adds Unity's scene time to
 * the wall-clock seconds captured when the class first initializes.
 */
using System;

namespace ObvaNex
{
    class TimerUtils
    {
        static readonly double s_startInSeconds;

        static TimerUtils()
        {
            s_startInSeconds = DateTimeToSeconds(DateTime.Now);
        }

        public static double StartTime { get { return s_startInSeconds; } }
        public static double CurrentTime { get { return StartTime + UnityEngine.Time.time; } }

        public static double DateTimeToSeconds(DateTime dateTime)
        {
            return TimeSpan.FromTicks(dateTime.Ticks).TotalSeconds;
        }

        public static DateTime SecondsToDateTime(double seconds)
        {
            // Inverse of DateTimeToSeconds: adds the seconds to DateTime's zero tick.
            return new DateTime().Add(TimeSpan.FromSeconds(seconds));
        }
    }

}
