/*
 * Turns date keywords such as "today", "this month" or "3 days ago" into DateTime values.
 * TranlateDateConstant classifies the text with GetDateConstantTypeFromString, which tries exact
 * matches against the key strings first and substring tests for the counted forms after, then
 * dispatches to one private helper per kind. For the counted forms, GetNumberOfDateConstant pulls
 * the number out of the same text. The calendar anchors (today, yesterday, this week, month and
 * year) return midnight of a local date, while the "ago" forms subtract from DateTime.Now and so
 * keep the current time of day. IsDateConstant uses the same classification, so callers can test
 * text before translating it.
 */
using System;
using System.Globalization;

namespace Codice.CM.Common
{
    public static class DateConstants
    {
        /// <summary>
        /// Kinds of date keyword recognised; nodateconstant is the result when the text matches
        /// none of them.
        /// </summary>
        public enum DateConstantType : byte
        {
            today = 0,
            yesterday,
            thisweek,
            thismonth,
            thisyear,
            onedayago,
            oneweekago,
            onemonthago,
            daysago,
            weeksago,
            monthsago,
            yearsago,
            nodateconstant
        }

        /// <summary>
        /// Key strings compared against the input: the plain forms have no spaces and each 2
        /// variant is the spaced spelling of the same keyword. The exact-match keys are compared
        /// with string equality, so they are case-sensitive and must equal the whole text.
        /// </summary>
        public static string TODAY_KEY = "today";
        public static string YESTERDAY_KEY = "yesterday";
        public static string THISWEEK_KEY = "thisweek";
        public static string THISWEEK_KEY2 = "this week";
        public static string THISMONTH_KEY = "thismonth";
        public static string THISMONTH_KEY2 = "this month";
        public static string THISYEAR_KEY = "thisyear";
        public static string THISYEAR_KEY2 = "this year";
        public static string ONEDAYAGO_KEY = "onedayago";
        public static string ONEDAYAGO_KEY2 = "one day ago";
        public static string ONEWEEKAGO_KEY = "oneweekago";
        public static string ONEWEEKAGO_KEY2 = "one week ago";
        public static string ONEMONTHAGO_KEY = "onemonthago";
        public static string ONEMONTHAGO_KEY2 = "one month ago";
        /// <summary>
        /// The counted keys are only searched for as substrings, since the text also carries a
        /// number, as in "3 days ago" or "daysago(3)".
        /// </summary>
        public static string DAYSAGO_KEY = "daysago";
        public static string DAYSAGO_KEY2 = "days ago";
        public static string WEEKSAGO_KEY = "weeksago";
        public static string WEEKSAGO_KEY2 = "weeks ago";
        public static string MONTHSAGO_KEY = "monthsago";
        public static string MONTHSAGO_KEY2 = "months ago";
        public static string YEARSAGO_KEY = "yearsago";
        public static string YEARSAGO_KEY2 = "years ago";

        /// <summary>
        /// Text that is no date keyword falls to the default branch and yields today at midnight
        /// rather than an error, so callers that must reject such text need IsDateConstant first.
        /// </summary>
        public static DateTime
            TranlateDateConstant(String value)
        {
            switch (GetDateConstantTypeFromString(value))
            {
                case DateConstantType.today:
                    return GetTodayDate();
                case DateConstantType.yesterday:
                    return GetYesterdayDate();
                case DateConstantType.thisweek:
                    return GetFirstDayOfWeek();
                case DateConstantType.thismonth:
                    return GetFirstDayOfMonth();
                case DateConstantType.thisyear:
                    return GetFirstDayOfYear();
                case DateConstantType.onedayago:
                    return GetOneDayAgoDate();
                case DateConstantType.oneweekago:
                    return GetOneWeekAgoDate();
                case DateConstantType.onemonthago:
                    return GetOneMonthAgoDate();
                case DateConstantType.daysago:
                    // The count is read again from the original text; when no number is found
                    // GetNumberOfDateConstant returns 0, and subtracting zero days, weeks, months
                    // or years gives the current moment.
                    return GetNDaysAgoDate(GetNumberOfDateConstant(value));
                case DateConstantType.weeksago:
                    return GetNWeeksAgoDate(GetNumberOfDateConstant(value));
                case DateConstantType.monthsago:
                    return GetNMonthsAgoDate(GetNumberOfDateConstant(value));
                case DateConstantType.yearsago:
                    return GetNYearsAgoDate(GetNumberOfDateConstant(value));
                default:
                    return GetTodayDate();
            }
        }

        public static Boolean
            IsDateConstant(String value)
        {
            return (GetDateConstantTypeFromString(value) != DateConstantType.nodateconstant);
        }

        /// <summary>
        /// Extracts the count in one of two layouts: the new style puts the number first with a
        /// space after it, the old style wraps it in parentheses. Returns 0 when neither layout
        /// applies, and Convert.ToInt32 throws FormatException when the extracted text is not an
        /// integer.
        /// </summary>
        public static int GetNumberOfDateConstant(
            string line)
        {
            if (line.IndexOf(DateConstants.DAYSAGO_KEY2) > -1 ||
                line.IndexOf(DateConstants.WEEKSAGO_KEY2) > -1 ||
                line.IndexOf(DateConstants.MONTHSAGO_KEY2) > -1 ||
                line.IndexOf(DateConstants.YEARSAGO_KEY2) > -1)
            { // New constants style
                // Worked example: for "12 days ago" the first space is at index 2, so Substring(0,
                // 3) yields "12 ", and the integer parse accepts the trailing space, giving 12.
                int index = line.IndexOf(" ");
                return System.Convert.ToInt32(line.Substring(0, index + 1));
            }
            else
            { // Old constants style
                // Worked example: for "weeksago(2)" the parentheses sit at 8 and 10, so the
                // substring starts at 9 with length 1 and yields "2".
                int startPos = line.IndexOf("(");
                int endPos = line.IndexOf(")");
                if (startPos != -1 && endPos != -1)
                    return System.Convert.ToInt32(line.Substring(startPos + 1, endPos - startPos - 1));
            }

            return 0;
        }

        /// <summary>
        /// Matches either spelling anywhere in the text, so a counted form with a number around it
        /// is still recognised; the three checks below work the same way.
        /// </summary>
        public static bool IsDaysAgoDateConstant(
            string line)
        {
            return (line.IndexOf(DateConstants.DAYSAGO_KEY) > -1 ||
                    line.IndexOf(DateConstants.DAYSAGO_KEY2) > -1);
        }

        public static bool IsWeeksAgoDateConstant(
            string line)
        {
            return (line.IndexOf(DateConstants.WEEKSAGO_KEY) > -1 ||
                    line.IndexOf(DateConstants.WEEKSAGO_KEY2) > -1);
        }

        public static bool IsMonthsAgoDateConstant(
            string line)
        {
            return (line.IndexOf(DateConstants.MONTHSAGO_KEY) > -1 ||
                    line.IndexOf(DateConstants.MONTHSAGO_KEY2) > -1);
        }

        public static bool IsYearsAgoDateConstant(
            string line)
        {
            return (line.IndexOf(DateConstants.YEARSAGO_KEY) > -1 ||
                    line.IndexOf(DateConstants.YEARSAGO_KEY2) > -1);
        }

        /// <summary>
        /// Order matters: exact keywords are tested before the substring checks, and among counted
        /// forms days wins over weeks, months and years if the text holds more than one. Null input
        /// passes the == tests but throws NullReferenceException at the first IndexOf call.
        /// </summary>
        static private
            DateConstantType GetDateConstantTypeFromString(String line)
        {
            if (line == DateConstants.TODAY_KEY)
                return DateConstantType.today;
            else if (line == DateConstants.YESTERDAY_KEY)
                return DateConstantType.yesterday;
            else if (line == DateConstants.THISWEEK_KEY ||
                    line == DateConstants.THISWEEK_KEY2)
                return DateConstantType.thisweek;
            else if (line == DateConstants.THISMONTH_KEY ||
                    line == DateConstants.THISMONTH_KEY2)
                return DateConstantType.thismonth;
            else if (line == DateConstants.THISYEAR_KEY ||
                     line == DateConstants.THISYEAR_KEY2)
                return DateConstantType.thisyear;
            else if (line == DateConstants.ONEDAYAGO_KEY |
                     line == DateConstants.ONEDAYAGO_KEY2)
                return DateConstantType.onedayago;
            else if (line == DateConstants.ONEWEEKAGO_KEY ||
                     line == DateConstants.ONEWEEKAGO_KEY2)
                return DateConstantType.oneweekago;
            else if (line == DateConstants.ONEMONTHAGO_KEY ||
                     line == DateConstants.ONEMONTHAGO_KEY2)
                return DateConstantType.onemonthago;
            else if (DateConstants.IsDaysAgoDateConstant(line))
                return DateConstantType.daysago;
            else if (DateConstants.IsWeeksAgoDateConstant(line))
                return DateConstantType.weeksago;
            else if (DateConstants.IsMonthsAgoDateConstant(line))
                return DateConstantType.monthsago;
            else if (DateConstants.IsYearsAgoDateConstant(line))
                return DateConstantType.yearsago;
            else
                return DateConstantType.nodateconstant;
        }

        static private DateTime GetTodayDate()
        {
            return DateTime.Today;
        }

        static private DateTime GetYesterdayDate()
        {
            return DateTime.Today.AddDays(-1);
        }

        /// <summary>
        /// Walks back one day at a time from today until it reaches the current culture's first day
        /// of the week, at most six steps. For example, on a Thursday with Monday as the first day
        /// it steps back three days; if today is already that day it is returned unchanged.
        /// </summary>
        static private DateTime GetFirstDayOfWeek()
        {
            DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            DateTime firstDay = DateTime.Today;
            while (firstDay.DayOfWeek != firstDayOfWeek)
                firstDay = firstDay.AddDays(-1);
            return firstDay;
        }

        static private DateTime GetFirstDayOfMonth()
        {
            DateTime today = DateTime.Today;
            // Keeps year and month but sets day 1 at midnight, so any date in May gives 1 May of
            // the same year.
            return new DateTime(today.Year, today.Month, 1);
        }

        static private DateTime GetFirstDayOfYear()
        {
            return new DateTime(DateTime.Today.Year, 1, 1);
        }

        static private DateTime GetOneDayAgoDate()
        {
            // Unlike yesterday, this keeps the current time of day, so the two keywords differ by
            // the hours elapsed since midnight.
            return DateTime.Now.AddDays(-1);
        }

        static private DateTime GetNDaysAgoDate(int n)
        {
            return DateTime.Now.AddDays(-n);
        }

        static private DateTime GetOneWeekAgoDate()
        {
            return DateTime.Now.AddDays(-7);
        }

        static private DateTime GetNWeeksAgoDate(int n)
        {
            // Weeks count as seven days each, so n = 3 goes back 21 days.
            return DateTime.Now.AddDays(-(7 * n));
        }

        static private DateTime GetOneMonthAgoDate()
        {
            // AddMonths clamps to the last valid day, so one month back from 31 March gives the
            // end of February.
            return DateTime.Now.AddMonths(-1);
        }

        static private DateTime GetNMonthsAgoDate(int n)
        {
            return DateTime.Now.AddMonths(-n);
        }

        static private DateTime GetNYearsAgoDate(int n)
        {
            return DateTime.Now.AddYears(-n);
        }
    }
}
