/*
 * Turns a Gregorian date into a DateTime whose year, month and day are that date's Chinese
 * lunisolar year, month and day.
 */
using static BrariTia.Base.Utils;
using System;
using System.Globalization;

namespace BrariTia.Manage.Import
{
    public class ChineseCalendarInfo
    {
        public DateTime GetYdataBydata(DateTime m_yData)
        {
            var lunarDay = "";

            //获取系统历

            ChineseLunisolarCalendar l = new System.Globalization.ChineseLunisolarCalendar();

            int year = l.GetYear(m_yData);
            int month = l.GetMonth(m_yData);
            int day = l.GetDayOfMonth(m_yData);

            bool flag = l.IsLeapYear(year);
            int leapMonth = l.GetLeapMonth(year);

            // GetMonth counts a leap month as a separate month, so from the leap month onward the
            // number is lowered by one. With leapMonth 5, month 5 (the repeated fourth month)
            // becomes 4 and month 6 becomes 5.
            if (leapMonth > 0)
            {
                if (leapMonth == month) //这个月是闰月，要在农历的这个月上减去1
                {
                    month--;
                }
                else if (month > leapMonth)
                {
                    month--; //这个月已经超过了闰月，所以也要减1
                }
            }

            var days_month = Date.HowMonthDay(m_yData.Year, 2);

            // A lunar day number can exceed the length of February, so it is clamped. For example,
            // day 30 with a 28-day February gives 30 - (30 - 28) = 28.
            if (month == 2 && day > days_month)
            {
                day = day - (day - days_month);
            }

            lunarDay = string.Format("{0}-{1}-{2}", year, month, day);

            try
            {
                return Convert.ToDateTime(lunarDay);
            }
            catch (Exception)
            {
                return l.ToDateTime(year, month, day, 0, 0, 0, 0);
            }
        }
    }
}
