/*
 * Validated time of day holding hours, minutes and seconds. It converts to and from minute or
 * second totals, parses "hh:mm" or "hh:mm:ss", compares with itself and with the time part of a
 * DateTime, and formats through DateTime format strings. Equality, hashing and ordering all go
 * through TotalSeconds. The default struct value is midnight.
 */
using System;

namespace QuasaDex.Misc.Core.TimeOfDay
{
    public struct TimeOfDay : IComparable<TimeOfDay>, IFormattable
    {
        private const int MinutesPerHour = 60;
        private const int SecondsPerHour = MinutesPerHour * 60;
        private const int SecondsPerMinute = 60;

        private int _hours;
        private int _minutes;
        private int _seconds;

        /// <summary>
        /// The fields are assigned first because a struct constructor must set every field before
        /// it can call property setters. The setters then check each range and throw
        /// ArgumentException, for example for new TimeOfDay(24, 0).
        /// </summary>
        public TimeOfDay(int hours, int minutes, int seconds = 0)
        {
            _hours = hours;
            _minutes = minutes;
            _seconds = seconds;

            Hours = _hours;
            Minutes = _minutes;
            Seconds = _seconds;
        }

        public int Hours
        {
            get { return _hours; }
            set
            {
                if (value >= 0 && value < 24) _hours = value;
                else throw new ArgumentException("Hours must be between 0 (inclusive) and 24 (exclusive)");
            }
        }

        public int Minutes
        {
            get { return _minutes; }
            set
            {
                if (value >= 0 && value < 60) _minutes = value;
                else throw new ArgumentException("Minutes must be between 0 (inclusive) and 60 (exclusive)");
            }
        }

        public int Seconds
        {
            get { return _seconds; }
            set
            {
                if (value >= 0 && value < 60) _seconds = value;
                else throw new ArgumentException("Seconds must be between 0 (inclusive) and 60 (exclusive)");
            }
        }

        public int TotalMinutes
        {
            get { return Hours * MinutesPerHour + Minutes; }
            // Leaves Seconds unchanged. For example, 135 gives Hours 2 and Minutes 15. A total of
            // 1440 or more fails the Hours check.
            set
            {
                Hours = value / MinutesPerHour;
                Minutes = value % MinutesPerHour;
            }
        }

        public int TotalSeconds
        {
            get { return Hours * SecondsPerHour + Minutes * SecondsPerMinute + Seconds; }
            set
            {
                // For example, 3725 gives Hours 1, a remainder of 125, Minutes 2 and Seconds 5. A
                // value of 86400 or more fails the Hours check.
                Hours = value / SecondsPerHour;
                var remainingSeconds = value % SecondsPerHour;
                Minutes = remainingSeconds / SecondsPerMinute;
                Seconds = remainingSeconds % SecondsPerMinute;
            }
        }

        public static TimeOfDay Parse(string timeOfDayString)
        {
            // Ranges are checked only by the constructor, and its ArgumentException propagates.
            // For example, "7:5" gives 07:05:00, while "25:00" throws. Other component counts or
            // non-numeric parts throw the format ArgumentException below.
            var components = timeOfDayString.Split(':');
            int hours, minutes, seconds;

            // Parse hh:mm
            if (components.Length == 2 && int.TryParse(components[0], out hours) && int.TryParse(components[1], out minutes))
            {
                return new TimeOfDay(hours, minutes);

                // Parse hh:mm:ss
            }
            else if (components.Length == 3 && int.TryParse(components[0], out hours) && int.TryParse(components[1], out minutes) && int.TryParse(components[2], out seconds))
            {
                return new TimeOfDay(hours, minutes, seconds);

            }
            else
            {
                throw new ArgumentException(string.Format("String must either be in hh:mm or hh:mm:ss format but was '{0}'", timeOfDayString));
            }
        }

        public static bool TryParse(string timeOfDayString, out TimeOfDay result)
        {
            try
            {
                result = Parse(timeOfDayString);
                return true;
            }
            catch (ArgumentException)
            {
                // On failure, result is left at the default value, midnight.
                result = new TimeOfDay();
                return false;
            }
        }

        /// <summary>
        /// Both totals lie between 0 and 86399, so the difference cannot overflow. A negative
        /// result means this time is earlier.
        /// </summary>
        public int CompareTo(TimeOfDay other)
        {
            return TotalSeconds - other.TotalSeconds;
        }

        public static bool operator ==(TimeOfDay firstTimeOfDay, TimeOfDay secondTimeOfDay)
        {
            return firstTimeOfDay.Equals(secondTimeOfDay);
        }

        public static bool operator !=(TimeOfDay firstTimeOfDay, TimeOfDay secondTimeOfDay)
        {
            return !firstTimeOfDay.Equals(secondTimeOfDay);
        }

        public static bool operator <(TimeOfDay firstTimeOfDay, TimeOfDay secondTimeOfDay)
        {
            return firstTimeOfDay.CompareTo(secondTimeOfDay) < 0;
        }

        public static bool operator >(TimeOfDay firstTimeOfDay, TimeOfDay secondTimeOfDay)
        {
            return firstTimeOfDay.CompareTo(secondTimeOfDay) > 0;
        }

        public static bool operator <=(TimeOfDay firstTimeOfDay, TimeOfDay secondTimeOfDay)
        {
            return firstTimeOfDay.CompareTo(secondTimeOfDay) <= 0;
        }

        public static bool operator >=(TimeOfDay firstTimeOfDay, TimeOfDay secondTimeOfDay)
        {
            return firstTimeOfDay.CompareTo(secondTimeOfDay) >= 0;
        }

        /// <summary>
        /// Uses only the hour, minute and second of the DateTime; its date and milliseconds are
        /// ignored.
        /// </summary>
        public static bool operator <(TimeOfDay timeOfDay, DateTime dateTime)
        {
            return timeOfDay < dateTime.GetTimeOfDay();
        }

        public static bool operator >(TimeOfDay timeOfDay, DateTime dateTime)
        {
            return timeOfDay > dateTime.GetTimeOfDay();
        }

        public static bool operator <=(TimeOfDay timeOfDay, DateTime dateTime)
        {
            return timeOfDay <= dateTime.GetTimeOfDay();
        }

        public static bool operator >=(TimeOfDay timeOfDay, DateTime dateTime)
        {
            return timeOfDay >= dateTime.GetTimeOfDay();
        }

        public override bool Equals(object obj)
        {
            if (obj is TimeOfDay)
            {
                return this.TotalSeconds == ((TimeOfDay)obj).TotalSeconds;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.TotalSeconds;
        }

        [Obsolete("Use ToString(\"t\") instead")]
        public string ToShortString()
        {
            return $"{this:t}";
        }

        public override string ToString()
        {
            return $"{this:T}";
        }

        public string ToString(string format)
        {
            // string.Format passes the format to the IFormattable overload below with a null
            // provider, so the current culture applies.
            return string.Format("{0:" + format + "}", this);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Year 1, January 1 is a placeholder date that lets DateTime format strings apply,
            // such as "t" for short time or "T" for long time. Any date specifiers would print
            // that placeholder.
            var dateTime = new DateTime(1, 1, 1, this.Hours, Minutes, Seconds, DateTimeKind.Unspecified);

            return dateTime.ToString(format, formatProvider);
        }
    }

    public static class TimeOfDayDateTimeExtensionMethods
    {
        public static TimeOfDay GetTimeOfDay(this DateTime dateTime)
        {
            return new TimeOfDay(dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
