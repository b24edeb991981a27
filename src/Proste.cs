/*
 * Builds pieces of SQL text and turns strings into dates and numbers. The date helpers write ODBC
 * escape literals ({d ...} and {ts ...}): Dat and Dat2 build on DatS and DatK, and DatDokładnie
 * formats its own timestamps. ReplaceAmrykany and Magazyn2 prepare the names that numer_numndok
 * and numer_str place into document-number subqueries. varlong, varduble and vardecimal return
 * zero instead of throwing. The date parsers rely on varlong, so a bad part becomes zero and most
 * often ends in a default DateTime. The class has no fields, so calls do not affect each other.
 */
using System;
using System.Linq;
using System.Linq;
namespace solmevel
{
public class Proste
{

    /// <summary>
    /// Returns "" when s, ignoring case, is "0" or "główny", and otherwise s with a leading slash,
    /// so "B" gives "/B". numer_str appends this as the warehouse part of a number. A null s throws
    /// at ToLower.
    /// </summary>
    public string Magazyn2(string s)
    {
        if (s.ToLower().Equals("0") || s.ToLower().Equals("główny")) return "";
        return "/" + s;
    }

    /// <summary>
    /// Doubles every single quote so the text can sit inside a single-quoted SQL literal, so O'Neil
    /// becomes O''Neil. A null input comes back as "" and never as null.
    /// </summary>
    public string ReplaceAmrykany(string s)
    {
        if (s == null) return "";
        if (s.Equals("")) return s;
        s = s.Replace("'", "''");
        return s;
    }

    /// <summary>
    /// Writes the ODBC date literal {d 'yyyy-MM-dd'} for the day of Dzień. The time of day is
    /// dropped, so every moment of one day gives the same literal.
    /// </summary>
    public string DatS(
        string user, string g, string idurzadzenia, 
        DateTime Dzień)
    {   try
        {
            return "{d '"+Dzień.ToString("yyyy-MM-dd")+"'}" +"";
        }
        catch (Exception e)
        { return "Błąd"; }
    }
    /// <summary>
    /// Writes an ODBC timestamp at 23:59:59 on the day of Dzień. A comparison with &lt;= then
    /// includes a value stored at any whole second of that day.
    /// </summary>
    public string DatK(
        string user, string g, string idurzadzenia, 
        DateTime Dzień)
    {   try
        {
            return "{ts '" + Dzień.ToString("yyyy-MM-dd 23:59:59") + "'}" + "";
        }
        catch (Exception e)
        { return "Błąd"; }
    }
    /// <summary>
    /// Builds a condition that is true when the day Dzień falls within poleOD..poleDO, where a null
    /// bound means the range is open on that side. The start bound is compared with the end of the
    /// day (DatK) and the end bound with its start (DatS), so a range that begins or ends at any
    /// time within that day still matches.
    /// </summary>
    public string Dat2(
        string user, string g, string idurzadzenia,
        DateTime Dzień,
        string poleOD,string poleDO)
    {   try
        {
            return "((" + poleOD + "<="+DatK(user, g, idurzadzenia, Dzień)+" or " + poleOD + " is null)   and (" + poleDO + ">="+DatS(user, g, idurzadzenia, Dzień)+" or " + poleDO + " is null))";
        }
        catch (Exception e)
        { return "Błąd"; }
    }
    /// <summary>
    /// Builds a half-open range of days: pole from the start of the day of ood up to, but not
    /// including, the start of the day after doo. When ood and doo fall on the same day, the range
    /// covers that whole day.
    /// </summary>
    public string Dat(
        string user, string g, string idurzadzenia, 
        DateTime ood,
        string pole,
        DateTime doo)
    {   try
        {
            // Bounds in the wrong order give the condition 0=1, which matches no row. The check
            // compares full timestamps, so a doo earlier in the same day than ood also ends up
            // here.
            if (doo<ood) return " (0=1) ";
            // Adding one day and comparing with < keeps late times on the day of doo inside the
            // range. A doo equal to DateTime.MaxValue makes AddDays throw, and the catch then
            // returns "Błąd".
            return "("+pole+">="+DatS(user, g, idurzadzenia, ood)+
                     " and "+pole+"<"+DatS(user, g, idurzadzenia, doo.AddDays(1)) + ") ";
        }
        catch (Exception e)
        { return "Błąd"; }
    }

    /// <summary>
    /// Works like Dat but keeps the time to the second and includes both ends. Fractions of a
    /// second are not written into the literals.
    /// </summary>
    public string DatDokładnie(
        string user, string g, string idurzadzenia,
        DateTime ood,
        string pole,
        DateTime doo)
    {   try
        {
            if (doo < ood) return " (0=1) ";


            string o = "{ts '" + ood.ToString("yyyy-MM-dd HH:mm:ss") + "'}" + "";
            string d = "{ts '" + doo.ToString("yyyy-MM-dd HH:mm:ss") + "'}" + "";

            return  "(" + pole + ">=" + o +
                     " and " + pole + "<=" + d + ") ";
        }
        catch (Exception e)
        { return "Błąd"; }
    }

    /// <summary>
    /// Reads a yyyyMMdd string by position once all spaces are removed: characters 0-3 are the
    /// year, 4-5 the month and 6-7 the day, and anything after the eighth character is ignored.
    /// Fewer than eight characters, or a part that varlong turns into 0 and the DateTime
    /// constructor then rejects, lead to the catch and a default DateTime, which is
    /// DateTime.MinValue.
    /// </summary>
    public DateTime ToDateTimeYYYYMMDD(string str)
    {
        try
        {
            str = str.Trim();
            str = str.Replace("  ", " ");
            str=str.Replace(" ", "");

            int intYear = varlong(str.Substring(0, 4));
            int intMonth = varlong(str.Substring(4, 2));
            int intDay = varlong(str.Substring(6, 2));
            return new DateTime(intYear, intMonth, intDay, 0, 0, 0, 0);
        }
        catch
        {
            return new DateTime();
        }
    }
    /// <summary>
    /// Parses month, day and year separated by dateSpliter. After one space it can also read hours
    /// and minutes (both required), seconds (optional) and milliseconds after millisecondSpliter.
    /// Any failure returns a default DateTime.
    /// </summary>
    public DateTime ToDateTimeMMDDYYYY(string str, char dateSpliter = '/', char timeSpliter = ':', char millisecondSpliter = ',')
    {
        try
        {
            str = str.Trim();
            str = str.Replace("  ", " ");
            String[] DateTimeArray = str.Split(new Char[] { ' ' });

            String[] DateList = DateTimeArray[0].Split(dateSpliter);
            int intMonth = varlong(DateList[0]);
            int intDay = varlong(DateList[1]);
            // A two-digit year is read as 20yy, so 99 becomes 2099. A year of any other length is
            // used as written.
            if (DateList[2].Length == 2)
                DateList[2] = "20" + DateList[2];
            int intYear = varlong(DateList[2]);

            int intHour = 0;
            int intMinute = 0;
            int intSecond = 0;
            int intMillisecond = 0;
            // The time is read only when the string splits into exactly two parts. With no time
            // part, or with a third part, the result is midnight.
            if (DateTimeArray.Length == 2)
            {
                // Milliseconds are split off first so that the seconds field holds no separator:
                // 13:45:10,250 gives 13 h, 45 min, 10 s and 250 ms.
                String[] MillisecondList = DateTimeArray[1].Split(millisecondSpliter);
                String[] TimeList = MillisecondList[0].Split(timeSpliter);

                intHour = varlong(TimeList[0]);
                intMinute = varlong(TimeList[1]);

                if (TimeList.Length == 3)
                    intSecond = varlong(TimeList[2]);

                if (MillisecondList.Length == 2)
                    intMillisecond = varlong(MillisecondList[1]);
            }


            return new DateTime(intYear, intMonth, intDay, intHour, intMinute, intSecond, intMillisecond);
        }
        catch
        {
            return new DateTime();
        }
    }

    /// <summary>
    /// Builds a condition that is true when ilosc lies between poleOD and poleDO, where a bound of
    /// 0 counts as no bound. ToString follows the current culture, so a comma decimal separator is
    /// replaced by the dot SQL needs, and 2,5 becomes 2.5.
    /// </summary>
    public string WARUNEK_OD_DO_DOUBLE(double ilosc, string poleOD, string poleDO)
    {
        //Jezeli ilosc jest z przedzialu</po zmene w tabeli Od Do>
        string ani = "((" + ilosc.ToString().Replace(",", ".") + ">=" + poleOD + " or " + poleOD + " =0) " +
                    " and (" + ilosc.ToString().Replace(",", ".") + "<=" + poleDO + " or " + poleDO + " =0))";
        return ani;
    }

    /// <summary>
    /// Puts an H or H:mm time onto the date of dzien, with seconds set to 0. Parts after the
    /// minutes are ignored, and a part that does not parse counts as 0. An hour above 23 or a
    /// minute above 59 makes the DateTime constructor throw, and nothing here catches it.
    /// </summary>
    public DateTime str2time(DateTime dzien, string godzmin)
    {
        String[] DateList = godzmin.Split(new string[] { ":" }, StringSplitOptions.None);
        if (DateList.Count() > 1)
        {
            int Hour = varlong(DateList[0]);
            int Minute = varlong(DateList[1]);
            return new DateTime(
                dzien.Year,
                dzien.Month,
                dzien.Day,
                Hour,
                Minute,
                0);
        }
        else
        {
            int Hour = varlong(DateList[0]);
            return new DateTime(
                dzien.Year,
                dzien.Month,
                dzien.Day,
                Hour,
                0,
                0);
        }
    }
    /// <summary>
    /// Maps the weekday to a short code, with "n" for Sunday. The final "" is reached only for a
    /// value outside the DayOfWeek members.
    /// </summary>
    public string dzieńTyg(DateTime dt)
    {
        switch (dt.DayOfWeek)
        {
            case DayOfWeek.Monday: return "pn";
            case DayOfWeek.Tuesday: return "wt";
            case DayOfWeek.Wednesday: return "śr";
            case DayOfWeek.Thursday: return "cz";
            case DayOfWeek.Friday: return "pt";
            case DayOfWeek.Saturday: return "so";
            case DayOfWeek.Sunday: return "n";
        }
        return "";
    }

    /// <summary>
    /// Returns SQL text, not a number: an expression for the next document number in table Tablica.
    /// That number is one above the highest num_ndok for the current year, the warehouse named
    /// Magazyn and the production group GrupaProd, or 1 when no row matches. The year and month
    /// come from DateTime.Now on this machine at the moment the text is built.
    /// </summary>
    public string numer_numndok(
        string kon_naz_skrot,
        string Tablica,
        string Magazyn,
        string GrupaProd,
        bool miesieczna)
    {
        string res;
        // The template leaves the subquery and the isnull open so that the month filter can be
        // added before they are closed. An unknown warehouse or group name falls back to id 0
        // through isnull.
        res = string.Format(@"isnull((select max(num_ndok) from {3} where 
                                year(ddout_data_wyst)={2} 
                            and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) 
                            and id_grprod =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{8}'), 0)
                            and smz_id=0
                            ",
            kon_naz_skrot,
            DateTime.Now.Month.ToString(),
            DateTime.Now.Year.ToString(),
            Tablica,
            Magazyn2(ReplaceAmrykany(Magazyn)),
            "",
            "",
            ReplaceAmrykany(Magazyn),
            ReplaceAmrykany(GrupaProd));
        // With miesieczna the count starts again each month, because the filter then also matches
        // month(ddout_data_wyst).
        if (miesieczna)
        {
            res += String.Format(@"and month(ddout_data_wyst)={0}",
            DateTime.Now.Month.ToString());
        }
        // Closes the subquery and the isnull and adds one, so a highest number of 41 gives 42 and
        // no rows give 0+1 = 1.
        res+=String.Format(@"),0)+1");
        return res;
    }

    /// <summary>
    /// Builds the same next-number expression as numer_numndok, converts it to varchar and appends
    /// month, year, warehouse and group prefix through SQL string concatenation.
    /// </summary>
    public string numer_str(
        string kon_naz_skrot,
        string Tablica,
        string Magazyn,
        string GrupaProd,
        bool miesieczna)
    {
        String strNumer;
        strNumer = String.Format(
            @"CONVERT(varchar(30),
                            (isnull((select max(num_ndok) from {3} where 
                                    year(ddout_data_wyst)={2} 
                                and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) 
                                and id_grprod =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{8}'), 0)
                                and smz_id=0
                                ",
            kon_naz_skrot,
            DateTime.Now.Month.ToString(), 
            DateTime.Now.Year.ToString(), 
            Tablica,
            Magazyn2(ReplaceAmrykany(Magazyn)),
            "",
            "",
            ReplaceAmrykany(Magazyn),
            ReplaceAmrykany(GrupaProd));
        if (miesieczna)
        {
            strNumer += String.Format(@"and month(ddout_data_wyst)={0}",
            DateTime.Now.Month.ToString());
        }
        // For a counter of 42, month 3, warehouse B and PrefixNum P the result is 42/3/year/B/P.
        // The month is not zero-padded, a warehouse of 0 or główny adds nothing, and an empty or
        // missing PrefixNum adds no final segment.
        strNumer+=String.Format(
            @"),0)+1)) 
                                +'/'+'{1}'
                                +'/'+'{2}'
                                +'{4}'
                                +(case when isnull((select top 1 PrefixNum from s_grupy_produkcyjne where Grupa_w_Zam = '{8}'),'') ='' then '' else '/'+isnull((select top 1 PrefixNum from s_grupy_produkcyjne where Grupa_w_Zam = '{8}'),'') end)
                                ",
            kon_naz_skrot,
            DateTime.Now.Month.ToString(), 
            DateTime.Now.Year.ToString(), 
            Tablica,
            Magazyn2(ReplaceAmrykany(Magazyn)),
            "",
            "",
            ReplaceAmrykany(Magazyn),
            ReplaceAmrykany(GrupaProd));
        return strNumer;
    }

    #region var


   
    /// <summary>
    /// Parses with Int32.Parse and returns 0 for null, empty, non-numeric or out-of-range text. A
    /// result of 0 therefore cannot be told apart from a failure.
    /// </summary>
    public Int32 varlong(string s)
    {
        try
        {
            return Int32.Parse(s);
        }
        catch
        {
            return 0;
        }
    }
    /// <summary>
    /// Turns a comma into a dot before parsing, and returns 0 when parsing fails, null input
    /// included.
    /// </summary>
    public double varduble(string s)
    {
        try
        {
            return double.Parse(s.Replace(",", "."));
        }
        catch
        {
            return 0;
        }
    }
    /// <summary>
    /// Follows the same steps as varduble but returns a decimal, with 0 on any failure.
    /// </summary>
    public decimal vardecimal(string s)
    {
        try
        {
            return decimal.Parse(s.Replace(",", "."));
        }
        catch
        {
            return 0;
        }
    }
    #endregion var




}
}
