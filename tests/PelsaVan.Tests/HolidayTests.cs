/*
 * Checks the Japanese holiday calendar extensions: ToHolidayType classifies one date,
 * JapaneseHolidayChecker lists a year's holiday types, and GetOriginalDate maps a type back to its
 * date. Small DateTime helpers for leap years and weekday positions are checked too.
 */
using System;
using System.Linq;
using ITS;
using Xunit;

namespace PelsaVan.Tests
{
    public class HolidayTests
    {
        /// <summary>
        /// The Saturday rows show that HoliSaturday depends on the year and on which Saturday of
        /// the month it is.
        /// </summary>
        [Theory]
        [InlineData(2024, 1, 1, JapaneseHolidayType.NewYearsDay)]
        [InlineData(2024, 1, 8, JapaneseHolidayType.ComingOfAgeDay)]         // 第2月曜
        [InlineData(1999, 1, 15, JapaneseHolidayType.OldComingOfAgeDay)]
        [InlineData(2024, 3, 20, JapaneseHolidayType.VernalEquinoxDay)]
        [InlineData(2009, 9, 23, JapaneseHolidayType.AutumnalEquinoxDay)]
        [InlineData(2009, 9, 22, JapaneseHolidayType.NationalHoliday)]       // 敬老の日と秋分の日の間
        [InlineData(2008, 11, 24, JapaneseHolidayType.CompensatoryHoliday)]  // 日曜の勤労感謝の日の翌日
        [InlineData(2009, 5, 4, JapaneseHolidayType.GreeneryDay)]            // 日曜の祝日の翌日でも祝日そのもの
        [InlineData(2009, 5, 6, JapaneseHolidayType.CompensatoryHoliday)]   // 日曜の憲法記念日に続く祝日の翌日
        [InlineData(2024, 1, 7, JapaneseHolidayType.Sunday)]
        [InlineData(2024, 1, 6, JapaneseHolidayType.HoliSaturday)]
        [InlineData(1996, 1, 13, JapaneseHolidayType.HoliSaturday)]          // 第2土曜
        [InlineData(1996, 1, 20, JapaneseHolidayType.Weekday)]               // 第3土曜
        [InlineData(1993, 1, 23, JapaneseHolidayType.Weekday)]               // 第4土曜 (1995年以前)
        [InlineData(2024, 1, 9, JapaneseHolidayType.Weekday)]
        public void HolidayTypeOfADate(int year, int month, int day, JapaneseHolidayType expected)
        {
            Assert.Equal(expected, new DateTime(year, month, day).ToHolidayType());
        }

        [Fact]
        public void HolidaysOfAYearAndTheirDates()
        {
            // The year's list holds only holiday types: Sunday is absent, and 2024 has MarineDay
            // but not OldMarineDay.
            var types = JapaneseHolidayChecker.GetOriginalHolidayTypes(2024);
            Assert.Contains(JapaneseHolidayType.MarineDay, types);
            Assert.DoesNotContain(JapaneseHolidayType.OldMarineDay, types);
            Assert.DoesNotContain(JapaneseHolidayType.Sunday, types);
            Assert.Equal(new DateTime(2024, 7, 15), JapaneseHolidayType.MarineDay.GetOriginalDate(2024));
            Assert.Equal(new DateTime(2024, 11, 3), JapaneseHolidayType.NationalCultureDay.GetOriginalDate(2024));
            // Sunday has no date of its own, so default(DateTime) comes back.
            Assert.Equal(default(DateTime), JapaneseHolidayType.Sunday.GetOriginalDate(2024));

            // 1989年の大喪の礼は、その年だけの休日
            var funeral = (JapaneseHolidayType)(2 * 32 + 24);
            // The cast value is listed for 1989 only and round-trips: its date is 24 February
            // 1989, and that date classifies back to it.
            Assert.Contains(funeral, JapaneseHolidayChecker.GetOriginalHolidayTypes(1989));
            Assert.DoesNotContain(funeral, JapaneseHolidayChecker.GetOriginalHolidayTypes(1988));
            Assert.Equal(new DateTime(1989, 2, 24), funeral.GetOriginalDate(1989));
            Assert.Equal(funeral, new DateTime(1989, 2, 24).ToHolidayType());
        }

        [Fact]
        public void CalendarHelpers()
        {
            // 2000 divides by 400 and is a leap year; 1900 divides by 100 but not by 400, so it is
            // not.
            Assert.True(new DateTime(2000, 1, 1).IsLeapYear());
            Assert.False(new DateTime(1900, 1, 1).IsLeapYear());
            // September 2024 starts on a Sunday, so the first Monday is the 2nd, whatever day is
            // passed in.
            Assert.Equal(new DateTime(2024, 9, 2), new DateTime(2024, 9, 20).First(DayOfWeek.Monday));
            Assert.Equal(new DateTime(2024, 9, 1), new DateTime(2024, 9, 20).First(DayOfWeek.Sunday));
            // Both results match (day - 1) / 7 + 1: 14 / 7 + 1 = 3 and 6 / 7 + 1 = 1.
            Assert.Equal(3, new DateTime(2024, 1, 15).WeekIndex());
            Assert.Equal(1, new DateTime(2024, 1, 7).WeekIndex());
        }
    }
}
