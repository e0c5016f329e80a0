/*
 * Classifies a date under the holiday rules defined here: a dated holiday, a bridging or
 * substitute holiday, a rest Saturday or Sunday, or a weekday. Fixed holidays are enum values that
 * pack a month and a day (or a count of Mondays), and each one applies only within its own span of
 * years. ToHolidayType builds the year's list through GetOriginalHolidayTypes and GetOriginalDate,
 * sorts it by date, and derives the computed holidays from the dates next to the one asked about.
 * The equinox days are instead projected from reference instants in 2000. All members are static
 * and keep no mutable state.
 */
using System;
using System.Linq;

namespace ITS
{
  public static class JapaneseHolidayChecker
  {
    /// <summary>
    /// Reference instants for the equinoxes of 2000. Other years add whole mean years to these
    /// instants, so the time of day drifts and can move the date part.
    /// </summary>
    readonly static DateTime __2000_vernal_equinox_point = new DateTime( 2000, 3, 20, 16, 35, 0 );
    readonly static DateTime __2000_autumnal_equinox_point = new DateTime( 2000, 9, 23, 2, 0, 0 );
    readonly static DateTime __base_date = new DateTime( __2000_vernal_equinox_point.Year, 1, 1 );
    /// <summary>
    /// Mean Gregorian year: the 400 years after 2000-01-01 span 146097 days, which gives 365.2425.
    /// </summary>
    readonly static double __anual_days_average = ( __base_date.AddYears( 400 ) - __base_date ).TotalDays / 400.0;
    const int __week_span = 7;
    /// <summary>
    /// Dated holidays are packed as month * 32 + day; 32 exceeds any day number, so the two fields
    /// never overlap.
    /// </summary>
    internal const int __ex_notation = 32;
    /// <summary>
    /// Flag added to a packed value when its day field counts Mondays in the month rather than
    /// naming a day of the month.
    /// </summary>
    internal const int __ex_Happy_Monday = 1024;
    const int __leaping_span = 400;

    /// <summary>
    /// Only the year of the argument is used; the result depends on whether February of that year
    /// has 29 days.
    /// </summary>
    public static bool IsLeapYear( this DateTime year )
    {
      return ( new DateTime( year.Year, 3, 1 ) - new DateTime( year.Year, 2, 1 ) ).Days == 29;
    }

    /// <summary>
    /// Returns the first day in the argument's month that falls on xDay. Example: a month starting
    /// on Wednesday (3), asked for Monday (1), gives addition -2, then (-2 + 7) % 7 + 1 = 6, the
    /// 6th.
    /// </summary>
    public static DateTime First( this DateTime month, DayOfWeek xDay )
    {
      int addition = (int)xDay - (int)( new DateTime( month.Year, month.Month, 1 ) ).DayOfWeek;
      var date = new DateTime( month.Year, month.Month, ( addition + 7 ) % 7 + 1 );
      return date;
    }
    /// <summary>
    /// Returns the occurrence number of the date's weekday within its month: days 1-7 give 1, days
    /// 8-14 give 2, and so on.
    /// </summary>
    public static int WeekIndex( this DateTime date )
    {
      int index = 1 + ( date.Day - 1 ) / 7;
      return index;
    }

    /// <summary>
    /// Lists the types whose span includes the year. For four single years an extra value, packed
    /// as month * 32 + day, is appended. GetOriginalDate decodes it like a named type, even though
    /// no enum member holds that value.
    /// </summary>
    public static JapaneseHolidayType[] GetOriginalHolidayTypes( int year )
    {
      var originals = from holy in (JapaneseHolidayType[])Enum.GetValues( typeof( JapaneseHolidayType ) )
                      where IsOriginalHolidayType( holy, year )
                      select holy;
      if( year == 1959 )
        originals = originals.Concat( new[] { (JapaneseHolidayType)( 4 * __ex_notation + 10 ) } );
      if( year == 1989 )
        originals = originals.Concat( new[] { (JapaneseHolidayType)( 2 * __ex_notation + 24 ) } );
      if( year == 1990 )
        originals = originals.Concat( new[] { (JapaneseHolidayType)( 11 * __ex_notation + 12 ) } );
      if( year == 1993 )
        originals = originals.Concat( new[] { (JapaneseHolidayType)( 6 * __ex_notation + 9 ) } );

      return originals.ToArray();
    }

    /// <summary>
    /// The five marker types are never listed. The other types apply from the first year to the
    /// last year given in their case, both inclusive. Any type not named here, including both
    /// equinox days, applies from 1948 on.
    /// </summary>
    public static bool IsOriginalHolidayType( this JapaneseHolidayType type, int year )
    {
      switch( type )
      {
        case JapaneseHolidayType.NationalHoliday:
        case JapaneseHolidayType.HoliSaturday:
        case JapaneseHolidayType.Sunday:
        case JapaneseHolidayType.CompensatoryHoliday:
        case JapaneseHolidayType.Weekday:
          return false;
        case JapaneseHolidayType.OldComingOfAgeDay:
          return 1948 <= year && year <= 1999;
        case JapaneseHolidayType.ComingOfAgeDay:
        case JapaneseHolidayType.HealthAndSportsDay:
          return 2000 <= year;
        case JapaneseHolidayType.OldMarineDay:
          return 1995 <= year && year <= 2002;
        case JapaneseHolidayType.MarineDay:
        case JapaneseHolidayType.RespectForTheAgedDay:
          return 2003 <= year;
        case JapaneseHolidayType.NationalFoundationDay:
          return 1966 <= year;
        case JapaneseHolidayType.OldHealthAndSportsDay:
          return 1966 <= year && year <= 1999;
        case JapaneseHolidayType.OldRespectForTheAgedDay:
          return 1966 <= year && year <= 2002;
        case JapaneseHolidayType.TheEmperorsBirthday:
          return 1989 <= year;
        case JapaneseHolidayType.GreeneryDay:
          return 2007 <= year;
        default:
          return 1948 <= year;
      }
    }
    /// <summary>
    /// Marker types return default(DateTime). Equinox results keep their time of day, so callers
    /// take .Date. Packed example: 1024 + 1 * 32 + 2 decodes to month 1 and day field 2 with the
    /// flag set, so the first Monday of January plus 7 days, which is the second Monday. Without
    /// the flag, an out-of-range month or day makes the DateTime constructor throw.
    /// </summary>
    public static DateTime GetOriginalDate( this JapaneseHolidayType originalHolidayType, int year )
    {
      switch( originalHolidayType )
      {
        case JapaneseHolidayType.Weekday:
        case JapaneseHolidayType.HoliSaturday:
        case JapaneseHolidayType.Sunday:
        case JapaneseHolidayType.CompensatoryHoliday:
        case JapaneseHolidayType.NationalHoliday:
          return default( DateTime );
        case JapaneseHolidayType.AutumnalEquinoxDay:
        case JapaneseHolidayType.VernalEquinoxDay:
          var equinox = originalHolidayType == JapaneseHolidayType.VernalEquinoxDay ? __2000_vernal_equinox_point : __2000_autumnal_equinox_point;
          // Example: for 2001, adding 365.2425 days to 2000-03-20 16:35 lands on 2001-03-20 near
          // 22:24, and only the date part, March 20, is used.
          return equinox.AddDays( __anual_days_average * ( year - __base_date.Year ) );
        default:
          int came = (int)originalHolidayType;
          int mounth = came / __ex_notation % __ex_notation;
          int day = came % __ex_notation;
          if( ( came & __ex_Happy_Monday ) != 0 )
          {
            var date = First( new DateTime( year, mounth, 1 ), DayOfWeek.Monday ).AddDays( ( day - 1 ) * 7 );
            return date;
          }
          else
          return new DateTime( year, mounth, day );
      }
    }

    /// <summary>
    /// The list is sorted by date because the bridging and substitute checks below look up
    /// neighbouring holidays by array index.
    /// </summary>
    public static JapaneseHolidayType ToHolidayType( this DateTime date )
    {
      var originals = ( from Type in GetOriginalHolidayTypes( date.Year )
                        select new
                          {
                            Type,
                            Date = GetOriginalDate( Type, date.Year ).Date,
                          } ).OrderBy( comp => comp.Date ).ToArray();

      // Each holiday is compared with the date itself and with the day before. If the day before
      // is a holiday, the date is a bridging national holiday when it falls after 1988-05-01 and
      // the next holiday in order is the day after. Otherwise it is a substitute holiday when it
      // falls after 1973-04-01 and the day before was a Sunday, or, from 2007, when a Sunday lies
      // in the run of holidays that ends the day before. A holiday on the date itself comes
      // first; otherwise the first non-Weekday result wins.
      var exact = originals.FirstOrDefault( original => original.Date == date.Date );
      if( exact != null )
        return exact.Type;
      var holiday = originals.Select( ( original, index ) =>
                             ( original.Date == date.Date ) ? original.Type :
                             ( original.Date == date.AddDays( -1 ).Date ) ? ( date > new DateTime( 1988, 5, 1 ) && originals[( index + 1 ) % originals.Length].Date == date.AddDays( 1 ).Date ) ? JapaneseHolidayType.NationalHoliday :
                                                                           ( date > new DateTime( 1973, 4, 1 ) && Enumerable.Range( 0, date >= new DateTime( 2007, 1, 1 ) ? index + 1 : 1 ).TakeWhile( back => originals[index - back].Date == date.AddDays( -1 - back ).Date ).Any( back => originals[index - back].Date.DayOfWeek == DayOfWeek.Sunday ) ) ? JapaneseHolidayType.CompensatoryHoliday :
                                                                           JapaneseHolidayType.Weekday :
                                                                           JapaneseHolidayType.Weekday ).
                      FirstOrDefault( holy => holy != JapaneseHolidayType.Weekday );

      // FirstOrDefault returns Weekday (value 0) when no holiday is found, so this test also
      // covers an empty holiday list.
      if( holiday != JapaneseHolidayType.Weekday )
        return holiday;

      switch( date.DayOfWeek )
      {
        case DayOfWeek.Sunday:
          return JapaneseHolidayType.Sunday;
        case DayOfWeek.Saturday:
          // Saturday rest days depend on the period. From 2002-04-01 every Saturday is a rest day,
          // from 1995-04-22 the second and fourth, and from 1992-09-12 only the second. Before
          // that no Saturday is.
          if( date >= new DateTime( 2002, 4, 1 ) )
            return JapaneseHolidayType.HoliSaturday;
          else if( date >= new DateTime( 1995, 4, 22 ) )
          {
            if( WeekIndex( date ) == 2 || WeekIndex( date ) == 4 )
              return JapaneseHolidayType.HoliSaturday;
          }
          else if( date >= new DateTime( 1992, 9, 12 ) && WeekIndex( date ) == 2 )
            return JapaneseHolidayType.HoliSaturday;

          return JapaneseHolidayType.Weekday;
        default:
          return JapaneseHolidayType.Weekday;
      }
    }
  }
  /// <summary>
  /// Zero and the negative values are markers, or equinox days that GetOriginalDate handles by
  /// name. Positive values hold the packed month * 32 + day, with 1024 added when the day field
  /// counts Mondays.
  /// </summary>
  public enum JapaneseHolidayType
  {
    /// <summary>祝日以外の日</summary>
    Weekday = 0,
    /// <summary>土曜の休日 (祝日の判断で用いる)</summary>
    HoliSaturday      = -3,
    /// <summary>日曜の休日 (祝日の判断で用いる)</summary>
    Sunday            = -2,
    /// <summary>振替休日 (祝日の判断で用いる)</summary>
    CompensatoryHoliday = -1,
    /// <summary>国民の休日 (祝日の判断で用いる)</summary>
    NationalHoliday   = -310,
    /// <summary>春分の日 (天文的に正式な日が存在する日)</summary>
    VernalEquinoxDay    = -117,
    /// <summary>秋分の日 (天文的に正式な日が存在する日)</summary>
    AutumnalEquinoxDay  = -311,

    /// <summary>元日</summary>
    NewYearsDay               = 0x21,
    /// <summary>成人の日 (2000年以降の日付)</summary>
    ComingOfAgeDay            = 0x422,
    /// <summary>旧成人の日 (~1999年の日付)</summary>
    OldComingOfAgeDay         = 0x2F,
    /// <summary>建国記念の日</summary>
    NationalFoundationDay     = 0x4B,
    /// <summary>昭和の日</summary>
    ShowaDay                  = 0x9D,
    /// <summary>憲法記念日</summary>
    ConstitutionMemorialDay   = 0xA3,
    /// <summary>みどりの日</summary>
    GreeneryDay               = 0xA4,
    /// <summary>こどもの日</summary>
    ChildrensDay              = 0xA5,
    /// <summary>海の日 (2003年以降の日付)</summary>
    MarineDay                 = 0x4E3,
    /// <summary>旧海の日 (~2002年の日付)</summary>
    OldMarineDay              = 0xF4,
    /// <summary>敬老の日 (2003年以降の日付)</summary>
    RespectForTheAgedDay      = 0x523,
    /// <summary>旧敬老の日 (~2002年の日付)</summary>
    OldRespectForTheAgedDay   = 0x12F,
    /// <summary>体育の日 (2000年以降の日付)</summary>
    HealthAndSportsDay        = 0x542,
    /// <summary>旧体育の日 (~1999年の日付)</summary>
    OldHealthAndSportsDay     = 0x14A,
    /// <summary>文化の日</summary>
    NationalCultureDay        = 0x163,
    /// <summary>勤労感謝の日</summary>
    LaborThanksGivingDay      = 0x177,
    /// <summary>天皇誕生日 (平成以降の日付)</summary>
    TheEmperorsBirthday       = 0x197,
  }
}
