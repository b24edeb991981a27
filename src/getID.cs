/*
 * Builds SQL text for a database reached through Polaczenie_Baza and turns the string results into
 * document IDs, next numbers, contractor lists, package-size checks and reusable SQL fragments.
 * Every method receives user, g and idurzadzenia and forwards them to its Polaczenie_Baza calls
 * and to helpers such as zmr.Dat and zms.SYS_WAR_grpr; several run IsTokenOkIU first and return
 * "Błąd" when it fails. Results are strings throughout, with literals such as "", "0", "1", "Błąd"
 * and "Brak" marking not-found or failure, so callers compare against them. Conver_Szablony
 * supplies the day label Get_kid_id_kier embeds, and the CzyProdukujemyStr methods return
 * expressions for other queries.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Web;

namespace solmevel
{
    public class getID
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "GetId");
        Proste zmr = new Proste();
        ws_sys_procs zms = new ws_sys_procs();

        /// <summary>
        /// Returns the largest DDOUT_ID in table Tablica issued on the calendar day of ps whose
        /// warehouse, group and shop IDs equal those looked up from Magazyn, GrupaProd and Sklep,
        /// with optional contractor, zam_id, zmiany_nr and drukowano filters. Returns "" when
        /// reading the first result throws, for example on an empty result; a "Błąd" element from
        /// SQL_Select is returned as is.
        /// </summary>
        public string Get_DDOUT_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, DateTime ps,
                string Tablica, string kon_naz_skrot, string Sklep, string Magazyn, string GrupaProd, string zamid, string kurs, bool niedrukowano)
        {
            string zwrot = "";

            // Year, month and day are compared separately, so any time of day on ps's date
            // matches. Each name lookup is wrapped in isnull(...,0), so an unknown name resolves
            // to ID 0 and the filter then matches only rows storing 0 instead of being dropped;
            // for example GrupaProd "" never matches because blank Grupa_w_Zam rows are excluded,
            // giving id_grprod = 0.
            string zapytanie = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} 
              where year(DDOUT_DATA_WYST)={1} and month(ddout_data_wyst)={2} and day(ddout_data_wyst)={3} 
              and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0)
              and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{6}'),0)
              and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{7}'),0)
              ", zmr.ReplaceAmrykany(Tablica),
                                ps.Year.ToString(), ps.Month.ToString(), ps.Day.ToString(),
                               zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep));
            // The contractor filter is skipped only when Tablica is exactly "DOK_REI",
            // case-sensitive; the format call passes the whole argument list again, but its text
            // uses only {4}, kon_naz_skrot.
            if (!Tablica.Equals("DOK_REI"))
            {
                zapytanie = zapytanie + String.Format(@" and KONH_ID    =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{4}'),0)
              ", zmr.ReplaceAmrykany(Tablica),
                                ps.Year.ToString(), ps.Month.ToString(), ps.Day.ToString(),
                               zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep));
            }
            // An empty zamid leaves out the zam_id filter.
            if (!zamid.Equals(""))
            {
                zapytanie = zapytanie + " and zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
            }
            // This test lowercases Tablica, so any casing of dok_rei drops the zmiany_nr filter,
            // while the contractor filter above is dropped only for upper-case DOK_REI; an empty
            // kurs also drops it.
            if (!Tablica.ToLower().Equals("dok_rei") && (!kurs.Equals("")))
            {
                zapytanie = zapytanie + " and zmiany_nr='" + zmr.ReplaceAmrykany(kurs) + "'";
            }
            if (niedrukowano)
            {
                zapytanie += " and drukowano=0";
            }
            // With top 1, descending order makes the query return the largest matching DDOUT_ID.
            zapytanie += " order by DDOUT_ID desc";
            string[] kolumny = { "DDOUT_ID" };
            string[] stan = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
            // stan[0] throws on an empty or null result; the catch turns that into "" and the log
            // call is skipped.
            try
            {
                zwrot = stan[0];
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:" + zwrot);
            }
            catch
            {
                zwrot = "";
            }
            return zwrot;
        }

        /// <summary>
        /// Same lookup as Get_DDOUT_ID with three further filters on na_id_Magazynu, na_id_grprod
        /// and na_id_sklepu, each resolved by name from NaMagazyn, NaGrupaProd and NaSklep to an ID
        /// or 0; the other filters, the ordering and the result handling are the same.
        /// </summary>
        public string Get_DDOUT_IDNa(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, DateTime ps,
               string Tablica, string kon_naz_skrot, string Sklep, string NaSklep, string Magazyn, string NaMagazyn, string GrupaProd, string NaGrupaProd, string zamid, string kurs, bool niedrukowano)
        {
            string zwrot = "";

             // Placeholders {8}, {9} and {10} take NaMagazyn, NaGrupaProd and NaSklep, so these
             // arguments must stay after Sklep in this order.
             string zapytanie = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} 
              where year(DDOUT_DATA_WYST)={1} and month(ddout_data_wyst)={2} and day(ddout_data_wyst)={3} 
              and MAGAZYN_ID =isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0)
              and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{6}'),0)
              and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{7}'),0)
              and na_id_Magazynu =isnull((select top 1 mag_id from s_magazyny where nazwa='{8}'),0)
              and na_id_grprod   =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{9}'),0)
              and na_id_sklepu   =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{10}'),0)
              ", zmr.ReplaceAmrykany(Tablica),
                             ps.Year.ToString(), ps.Month.ToString(), ps.Day.ToString(),
                            zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep)
                            , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(NaGrupaProd), zmr.ReplaceAmrykany(NaSklep));
            if (!Tablica.Equals("DOK_REI")) 
            {
                zapytanie = zapytanie + String.Format(@" and KONH_ID    =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{4}'),0)
              ", zmr.ReplaceAmrykany(Tablica),
                                ps.Year.ToString(), ps.Month.ToString(), ps.Day.ToString(),
                               zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep));
            }
            if (!zamid.Equals(""))
            {
                zapytanie = zapytanie + " and zam_id='" + zmr.ReplaceAmrykany(zamid) + "'";
            }
            if (!Tablica.ToLower().Equals("dok_rei") && (!kurs.Equals("")))
            {
                zapytanie = zapytanie + " and zmiany_nr='" + zmr.ReplaceAmrykany(kurs) + "'";
            }
            if (niedrukowano) 
            {
                zapytanie += " and drukowano=0";
            }
            zapytanie += " order by DDOUT_ID desc";
            string[] kolumny = {"DDOUT_ID"} ;
            string[] stan = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
            try
            {
                zwrot = stan[0];
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:" + zwrot);
            }
            catch 
            {
                zwrot = "";
            }
            return zwrot;
        }

        /// <summary>
        /// Returns the next num_ndok as text: the largest existing num_ndok in Tablica for the
        /// looked-up warehouse, group, shop and smz_id, plus 1. For example, with Typ "M" and March
        /// numbers 7 and 12 the result is "13"; with no matching row isnull(...,0)+1 gives "1".
        /// </summary>
        public string Get_maxndok_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, DateTime ps,
            string Typ,  string Tablica, 
                string kon_naz_skrot,  string Sklep, string Magazyn, string GrupaProd)
        {
            // In the text {0} is kon_naz_skrot, whose contractor's sm_id must equal smz_id, {3} is
            // Tablica, {7} Magazyn, {12} GrupaProd and {13} Sklep. The max subquery is left open
            // so the Typ clauses land inside it; the closing text is appended after them.
            string zapytanie = String.Format(@"select isnull((select max(num_ndok) 
                from {3} 
                where magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) 
                and id_grprod  =isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{12}'),0)
                and id_sklepu  =isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{13}'),0)
                and smz_id=isnull((Select top 1 sm_id from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{0}'),0)
                ", zmr.ReplaceAmrykany(kon_naz_skrot), 
                    ps.Month.ToString(),ps.Year.ToString(), 
                    zmr.ReplaceAmrykany(Tablica), "", "",
                    "", zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), "","", zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Sklep));
            // Period clauses are cumulative: "Y" adds the year, "M" the year and month, "D" the
            // year, month and day of ps; any other Typ counts numbers across all dates.
            if (Typ.Equals("M") || Typ.Equals("Y") || Typ.Equals("D")) 
            {
                zapytanie += String.Format(@" and year(ddout_data_wyst)={0} 
                ", ps.Year.ToString());
            }
            if (Typ.Equals("M") || Typ.Equals("D")) 
            {
                zapytanie += String.Format(@" and month(ddout_data_wyst)={0} 
                ", ps.Month.ToString());
            }
            if (Typ.Equals("D")) 
            {
                zapytanie += String.Format(@" and day(ddout_data_wyst)={0} 
                ", ps.Day.ToString());
            }
            zapytanie = zapytanie + "),0)+1 as maxndok";
            string[] kolumny = { "maxndok" };
            string[] stan = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
            // The default "1" stands when SQL_Select returns "Błąd", an empty value, or a result
            // whose first element cannot be read, so failures yield the first number rather than
            // an error.
            string zwrot = "1";
            try
            {
                if (!stan[0].Equals("Błąd")) 
                {
                    zwrot = stan[0];
                    if (zwrot.Equals(""))
                    {
                        zwrot = "1";
                    }
                }
            }
            catch (Exception) { }
            return zwrot;
        }
      
        /// <summary>
        /// Reads the kier_id column chosen by kurs from the newest trasy_dni row, by data, with
        /// ID_GRPROD 0 for the route named trasa. For example kurs "2" reads column kier_id2, and a
        /// null or empty kurs reads kier_id. Returns "0" for an empty trasa, a "Błąd" result, an
        /// exception while reading the result, or an empty value.
        /// </summary>
        public string Get_KIER_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string trasa, string kurs) 
        {
            string zwrot = "0";
            if (!trasa.Equals("")) 
            {
                // kurs goes inside a bracketed identifier with ] doubled and trasa inside a string
                // literal with ' doubled; a route name missing from s_trasyzam resolves to
                // id_trasy 0.
                string zapytanie = String.Format(@" select top 1 [kier_id" + (kurs ?? "").Replace("]", "]]") + "] as kier FROM "+
                    "[trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from ["+
                    "s_trasyzam] WHERE nazwa_trasy = '" + trasa.Replace("'", "''") +
                    "'),0) and  ID_GRPROD=0 order by data desc");
                string[] kolumny = { "kier" };
                string[] dlw = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
                try
                {
                    // A "Błąd" result is only logged, and zwrot keeps its "0" default.
                    if (dlw[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Get_KIER_ID - Bład w zapytaniu odczyt kier_id");
                    }
                    else
                    {
                        zwrot = dlw[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Get_KIER_ID - Bład w zapytaniu odczyt kier_id:" + e.ToString());
                }
            }
            // An empty value from a successful read is normalised to "0" too.
            if (zwrot.Equals(""))
            {
                zwrot = "0";
            }
            return zwrot;
        }

        /// <summary>
        /// Resolves a contractor short name to konh_id. Returns "Błąd" when the token check fails,
        /// the ID text when the query returns something, and "Brak" both for an empty result and
        /// after a logged exception.
        /// </summary>
        public string Get_KONH_ID(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string sklep_skrot) 
        {
            try 
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_KONH_ID")) 
                {
                    return "Błąd";
                }
                // A null sklep_skrot becomes empty, and single quotes are doubled so the name
                // stays inside the SQL literal.
                string zapytanie = String.Format(@"select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'", (sklep_skrot ?? "").Replace("'", "''"));
                string[] kolumny = { "konh_id" };
                string wynik = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, zapytanie, kolumny);
                pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + wynik);
                if (wynik != "") 
                {
                    return wynik ;
                }
            }
            catch (Exception e) 
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_KONH_ID:" + e.ToString());
            }
            return "Brak";
        }

        /// <summary>
        /// Lists the short names of contractors with non-zero konh_activ whose kier_id1 is the
        /// contractor named kier_skrot, ordered by konh_nazwa, as the single string
        /// SQL_Select_ciag_PZ returns. Returns "Błąd" on a failed token check or after any
        /// exception, which is logged.
        /// </summary>
        public string Get_kid_id_kier(string user, string g, string idurzadzenia, Polaczenie_Baza pb1,
            string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb, bool TylkoSzablon)
        {
            try 
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_kid_id_kier")) 
                {
                    return "Błąd";
                }
                int dni_Zam = 0;
                // dniZam is a day offset from today, turned into a number by zmr.varlong; for
                // example "1" makes both the order and template checks use tomorrow.
                dni_Zam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia,"Get_kid_id_kier:dniZam:" + dniZam);
                int dni_Zwr = 0;
                dni_Zwr = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "Get_kid_id_kier:dniZwr:" + dniZwr);
                // The group condition from SYS_WAR_grpr refers to alias dz, which each of the two
                // subqueries below defines, so the same text is appended to both.
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string zapytanie = String.Format(@"SELECT 
                        k.konh_naz_skrot ");
                zapytanie = zapytanie + String.Format(@"
                    from kontrahenci as k
                        where 
                            konh_activ<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));
                // Unless tryb is "całość" in any casing, a contractor is kept only if its dok_zam
                // row for the target date and group (top 1, unordered) has status_id 1, or if it
                // has no such row, since isnull(...,1)=1 counts a missing order as status 1.
                if (!tryb.ToLower().Equals("całość"))
                {
                    zapytanie = zapytanie + String.Format( @"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_Zam), "Dz.DATA", DateTime.Today.AddDays(dni_Zam)));
                    zapytanie = zapytanie + warunek_grpr;
                    zapytanie = zapytanie + String.Format( @"),1)=1");
                }
                // With TylkoSzablon, a contractor also needs a dok_zam_szablony row with non-zero
                // ACTIVE, czyswiateczne 0, dzien equal to the Conver_Szablony label for the target
                // date (called with KONH_ID "0"), at least one non-zero ilosc1 to ilosc8, and a
                // template kind equal to its kontrahenci_parametry value, or 0 when it has none.
                if (TylkoSzablon)
                {
                    zapytanie = zapytanie + String.Format( @"
                         and isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and (dz.ilosc1<>0 or dz.ilosc2<>0 or dz.ilosc3<>0 or dz.ilosc4<>0 or dz.ilosc5<>0 or dz.ilosc6<>0 or dz.ilosc7<>0 or dz.ilosc8<>0)
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')='SZABLON'",Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dni_Zam),"0"), warunek_grpr);
                }
                zapytanie = zapytanie + String.Format(@"
                        order by k.konh_nazwa");
                string[] kolumny = { "konh_naz_skrot" };
                string zwrot = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, zapytanie, kolumny);
                return zwrot;
            }
            catch (Exception e) 
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądGet_kid_id_kier:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the template day label for Dzień. It starts as the full pl-PL weekday name;
        /// TRYB_t_w_1 modes 1 to 3 replace it Monday to Friday (mode 3 also Saturday) and
        /// TRYB_t_w_2 modes 1 to 3 on Saturday and Sunday, an empty setting counting as 0. For
        /// example with TRYB_t_w_1 = 2 and TRYB_t_w_2 = 1, a Thursday gives "Wt/Cz" and a Sunday
        /// "weekend".
        /// </summary>
        public string Conver_Szablony(string user, string g, string idurzadzenia, DateTime Dzień, string KONH_ID) 
        {
            string zwrot = "";
            int szablon = 0;
            int szablonSW = 0;
            string wynik = "";
            zwrot = new System.Globalization.CultureInfo("pl-PL").DateTimeFormat.GetDayName(Dzień.DayOfWeek).ToString();
            // Both branches read the same two settings the same way, so KONH_ID does not change
            // the result.
            if (KONH_ID.Equals("") || KONH_ID.Equals("0"))
            {
                wynik = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_2");
                if (wynik.Equals("")) 
                {
                    wynik = "0";
                }
                szablonSW = zmr.varlong(wynik);
                wynik = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_1");
                if (wynik.Equals(""))
                {
                    wynik = "0";
                }
                szablon   = zmr.varlong(wynik);
            }
            else 
            {
                wynik = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_2");
                if (wynik.Equals(""))
                {
                    wynik = "0";
                }
                szablonSW = zmr.varlong(wynik);
                wynik = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "TRYB_t_w_1");
                if (wynik.Equals(""))
                {
                    wynik = "0";
                }
                szablon = zmr.varlong(wynik);
            }
            // Days a mode does not list, and non-zero values other than 1 to 3, keep the weekday
            // name.
            if (szablon != 0) 
            {
                if (szablon == 1)
                {
                switch (Dzień.DayOfWeek)  
                    {
                        case DayOfWeek.Monday:
                            zwrot = "tydzień";
                            break;
                        case DayOfWeek.Tuesday:
                            zwrot = "tydzień";
                            break;
                        case DayOfWeek.Wednesday:
                            zwrot = "tydzień";
                            break;
                        case DayOfWeek.Thursday:
                            zwrot = "tydzień";
                            break;
                        case DayOfWeek.Friday:
                            zwrot = "tydzień";
                            break;
                    }
                }
                else if (szablon == 2)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            zwrot = "Po/Śr/Pi";
                            break;
                        case DayOfWeek.Tuesday:
                            zwrot = "Wt/Cz";
                            break;
                        case DayOfWeek.Wednesday:
                            zwrot = "Po/Śr/Pi";
                            break;
                        case DayOfWeek.Thursday:
                            zwrot = "Wt/Cz";
                            break;
                        case DayOfWeek.Friday:
                            zwrot = "Po/Śr/Pi";
                            break;
                    }
                } 
                else if (szablon == 3)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            zwrot = "po-so"; break;
                        case DayOfWeek.Tuesday:
                            zwrot = "po-so"; break;
                        case DayOfWeek.Wednesday:
                            zwrot = "po-so"; break;
                        case DayOfWeek.Thursday:
                            zwrot = "po-so"; break;
                        case DayOfWeek.Friday:
                            zwrot = "po-so"; break;
                        case DayOfWeek.Saturday:
                            zwrot = "po-so"; break;
                    }
                }
            }
            // The weekend setting is applied after the weekday one, so it wins on Saturday:
            // TRYB_t_w_1 = 3 gives "po-so", but with TRYB_t_w_2 = 1 the Saturday label becomes
            // "weekend". Mode 2 writes "Tydzień" with a capital T, unlike weekday mode 1.
            if (szablonSW != 0) 
            {
                if (szablonSW == 1)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            zwrot = "weekend";
                            break;
                        case DayOfWeek.Sunday:
                            zwrot = "weekend";
                            break;
                    }
                }
                else if (szablonSW == 2)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            zwrot = "Tydzień";
                            break;
                        case DayOfWeek.Sunday:
                            zwrot = "Tydzień";
                            break;
                    }
                }
                else if (szablonSW == 3)
                {
                    switch (Dzień.DayOfWeek)
                    {
                        case DayOfWeek.Saturday:
                            zwrot = "po-so";
                            break;
                        case DayOfWeek.Sunday:
                            zwrot = "po-so";
                            break;
                    }
                }
            }
            return zwrot;
        }

        /// <summary>
        /// Checks that ilosc is a whole multiple of the wielkoscopak value stored for product ID
        /// pid. Returns "OK" for a zero or empty size or an exact multiple, the "ZŁA WARTOŚĆ"
        /// message with the size otherwise, "Błąd" on a failed token check or outer exception, and
        /// "Wielkosc_opak_pid:Błąd:" with the exception text when reading the result fails.
        /// </summary>
        public string Wielkosc_opak_pid(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string pid, string ilosc) 
        {
            // Comma decimals become dots before zmr.varduble parses the quantity.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wielkosc_opak_pid"))
            {
                return "Błąd";
            }
            try 
            {
                string zapytanie = "";
                zapytanie = String.Format(@"SELECT top 1 wielkoscopak FROM produkty_parametry as pp  where pp.prod_id='{0}'",
                    zmr.ReplaceAmrykany(pid));
                string[] kolumny = { "wielkoscopak" };
                string[] stan = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
                try 
                {
                    // Catches a zero size in its six-decimal text form, with either separator,
                    // before any parsing.
                    if (stan[0].Replace(",", ".").Equals("0.000000"))
                    {
                        return "OK";
                    }
                    if (stan[0].Equals(""))
                    {
                        return "OK";
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak_pid:wielkoscopak:" + stan[0]);
                    double d_wielkosc_opak_pid = zmr.varduble(stan[0]);
                    if (d_wielkosc_opak_pid == 0.0)
                    {
                        return "OK";
                    }
                    else 
                    {
                        //posprawdzam czy jest wielokrotnoscia
                        double d_ilosc = zmr.varduble(ilosc);
                        // Both values are cast to decimal before the remainder; for example ilosc
                        // 1.5 with size 0.5 gives remainder 0 and "OK", while 1.4 gives 0.4 and
                        // the rejection message.
                        if ((decimal)d_ilosc % (decimal)d_wielkosc_opak_pid == 0m)
                        {
                            return "OK";
                        }
                        else
                        {
                            return "ZŁA WARTOŚĆ:Podaj wielokrotność:" + stan[0];
                        }

                    } 
                }
                catch(Exception e)
                {
                    // Read errors are logged through dologuIU, and the exception text is returned
                    // to the caller.
                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak_pid:Bład odczytu:"+e.ToString());
                    return "Wielkosc_opak_pid:Błąd:" + e.ToString();
                }
            }
            catch (Exception e) 
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wielkosc_opak_pid:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same multiple check as Wielkosc_opak_pid, but the product is matched by prod_skrot
        /// against the produkty column whose name pb1.Pskr() returns, and an empty size is turned
        /// into "0" so it also ends in "OK".
        /// </summary>
        public string Wielkosc_opak(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string prod_skrot, string ilosc) 
        {
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wielkosc_opak")) 
            {
                return "Błąd";
            }
            try
            {
                string zapytanie = "";
                // The Pskr() column name is concatenated into the SQL text; only prod_skrot goes
                // through {0}.
                zapytanie = String.Format(@"SELECT top 1 wielkoscopak FROM produkty_parametry as pp  inner join produkty as p on pp.prod_id=p.prod_id
                        where p." + pb1.Pskr() + "='{0}'\r\n                        ",
                    zmr.ReplaceAmrykany(prod_skrot));
                string[] kolumny = { "wielkoscopak" };
                string[] stan = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, kolumny);
                try
                {
                    if (stan[0].Replace(",", ".").Equals("0.000000"))
                    {
                        return "OK";
                    }
                    if (stan[0].Equals(""))
                    {
                        stan[0] = "0";
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak:wielkoscopak:" + stan[0]);
                    double d_wielkosc_opak = zmr.varduble(stan[0]);
                    double d_ilosc = zmr.varduble(ilosc);
                    if (d_wielkosc_opak == 0.0)
                    {
                        return "OK";
                    }
                    else
                    {
                        //posprawdzam czy jest wielokrotnoscia
                        if ((decimal)d_ilosc % (decimal)d_wielkosc_opak == 0m)
                        {
                            return "OK";
                        }
                        else
                        {
                            return "ZŁA WARTOŚĆ:Podaj wielokrotność:" + stan[0];
                        }
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Wielkosc_opak:Bład odczytu:" + e.ToString());
                    return "Wielkosc_opak:Błąd:" + e.ToString();
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wielkosc_opak:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns a SQL expression, evaluated per row of alias pref: 0 when a
        /// produkty_zezwolenie_czasowe row with rodzaj_id 4 covers dzień2 in its oddnia/dodnia
        /// range, otherwise 1 when that weekday's czyNIEprodSW_ flag is non-zero, else 0. With no
        /// such row the subquery is NULL, NULL = 1 is not true, and the flag decides.
        /// </summary>
        public string CzyProdukujemyStrSW(string user, string g, string idurzadzenia, DateTime dzień2, string pref)
        {
            string zwrot = "0";
            string dzien_tygodnia = "";
            // zmr.dzieńTyg codes map to column suffixes n→0, pn→1 through so→6; for example code
            // śr selects czyNIEprodSW_3. An unrecognised code leaves the suffix empty, and the
            // result is then the constant "0  ".
            if (zmr.dzieńTyg(dzień2).Equals("n"))
            {
                dzien_tygodnia = "0";
            }
            else if (zmr.dzieńTyg(dzień2) == "pn")
            {
                dzien_tygodnia = "1";
            }
            else if (zmr.dzieńTyg(dzień2) == "wt")
            {
                dzien_tygodnia = "2";
            }
            else if (zmr.dzieńTyg(dzień2) == "śr")
            {
                dzien_tygodnia = "3";
            }
            else if (zmr.dzieńTyg(dzień2) == "cz")
            {
                dzien_tygodnia = "4";
            }
            else if (zmr.dzieńTyg(dzień2) == "pt")
            {
                dzien_tygodnia = "5";
            }
            else if (zmr.dzieńTyg(dzień2).Equals("so"))
            {
                dzien_tygodnia = "6";
            }
            if (dzien_tygodnia.Equals(""))
            {
                zwrot = "0  ";
            }
            else
            {
                // pref must name an outer-query alias with prod_id; the date condition is the text
                // zmr.Dat2 builds for dzień2 over oddnia and dodnia.
                zwrot = "(case when (select top 1 1 FROM produkty_zezwolenie_czasowe where prod_id=" + pref + ".prod_id and (rodzaj_id=" + 4 + ") and " + zmr.Dat2(user, g, idurzadzenia, dzień2.Date, "oddnia", "dodnia") + ") =1 then 0 else ";
                zwrot = zwrot + "isnull((select top 1 1 from produkty_parametry where produkty_parametry.prod_id=" + pref + ".prod_id and produkty_parametry.czyNIEprodSW_" + dzien_tygodnia + "<>0),0)  ";
                zwrot += " end)";
            }
            return zwrot;
        }

        /// <summary>
        /// Identical to CzyProdukujemyStrSW except that the weekday flag comes from the czyNIEprod_
        /// columns.
        /// </summary>
        public string CzyProdukujemyStrZew(string user, string g, string idurzadzenia, DateTime dzień2, string pref)
        {
            string zwrot = "0";
            string dzien_tygodnia = "";
            if (zmr.dzieńTyg(dzień2).Equals("n"))
            {
                dzien_tygodnia = "0";
            }
            else if (zmr.dzieńTyg(dzień2) == "pn")
            {
                dzien_tygodnia = "1";
            }
            else if (zmr.dzieńTyg(dzień2) == "wt")
            {
                dzien_tygodnia = "2";
            }
            else if (zmr.dzieńTyg(dzień2) == "śr")
            {
                dzien_tygodnia = "3";
            }
            else if (zmr.dzieńTyg(dzień2) == "cz")
            {
                dzien_tygodnia = "4";
            }
            else if (zmr.dzieńTyg(dzień2) == "pt")
            {
                dzien_tygodnia = "5";
            }
            else if (zmr.dzieńTyg(dzień2).Equals("so"))
            {
                dzien_tygodnia = "6";
            }
            if (dzien_tygodnia.Equals(""))
            {
                zwrot = "0  ";
            }
            else
            {
                zwrot = "(case when (select top 1 1 FROM produkty_zezwolenie_czasowe where prod_id=" + pref + ".prod_id and (rodzaj_id=" + 4 + ") and " + zmr.Dat2(user, g, idurzadzenia, dzień2.Date, "oddnia", "dodnia") + ") =1 then 0 else ";
                zwrot = zwrot + "isnull((select top 1 1 from produkty_parametry where produkty_parametry.prod_id=" + pref + ".prod_id and produkty_parametry.czyNIEprod_" + dzien_tygodnia + "<>0),0)  ";
                zwrot += " end)";
            }
            return zwrot;
        }

        /// <summary>
        /// Returns the id_receptury values for product pid, highest first, as the single string
        /// SQL_Select_ciag_PZ returns; "Błąd" on a failed token check and "Brak" for an empty
        /// result or after a logged exception.
        /// </summary>
        public string Get_ID_RECEPTURY(string user, string g, string idurzadzenia, Polaczenie_Baza pb1, string dzienYYYYMMDD, string sklep_skrot, string pid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_KONH_ID"))
                {
                    return "Błąd";
                }
                string zapytanie = String.Format(@"Select id_receptury from [produkty_receptury] as d  where prod_id='{0}' order by id_receptury desc", zmr.ReplaceAmrykany(pid));
                string[] kolumny = { "id_receptury" };
                string wynik = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, zapytanie, kolumny);
                pb1.dologuIU(user, g, idurzadzenia, "id_receptury:" + wynik);
                if (wynik != "")
                {
                    return wynik;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Get_KONH_ID:" + e.ToString());
            }
            return "Brak";
        }
    }
}
