/*
 * Serves the e-shop client over a web service: it returns lists of active contractors (buyers,
 * suppliers, shops), the users allowed to log in at a given shop, and it checks and records shop
 * logins and logouts. Nearly every method first asks pb1.IsTokenOkIU (or IsTokenOkIUbt) to accept
 * the user, g and idurzadzenia triple, then builds SQL text, runs it through a pb1 helper and
 * returns its string result. Failures are logged through pb1.dologuBłądIU and reported as "Błąd".
 * When pb1.NIP equals one fixed value, the cashier queries and updates also span four other
 * databases besides the local one. Login and logout share state through the ActESklep_z column:
 * SYS_CzyLogowanieOk writes g there, and SYS_Wyloguj clears only rows that still hold that same g.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization; //for json serializer

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns the full names of active contractors whose KartotekaKH is 'ko', sorted by name.
        /// A rejected token and a caught exception both return "Błąd", so the caller cannot tell
        /// them apart from the result alone; only the exception path writes a log entry.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy(String user, String g, String idurzadzenia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                // konh_activ<>0 counts any nonzero value as active, so both -1 and 1 pass.
                string sql = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZWA";
                string[] sqlselect = new string[]{ "KONH_NAZWA"};
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy:" + eSQL.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the full names of active contractors that count as suppliers. Here being a
        /// supplier is decided by the parameters table, not by KartotekaKH.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy(String user, String g, String idurzadzenia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }

                string sql = "";
                // The correlated subquery yields 1 when at least one KONTRAHENCI_parametry row for
                // the contractor has ActMagazyn<>0. With no such row it yields NULL, and NULL=1 is
                // not true, so the contractor is left out. Example: a contractor with parameter
                // rows ActMagazyn 0 and -1 is listed; one with only 0, or with no rows, is not.
                sql = "Select [KONH_NAZWA] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZWA";
                string[] sqlselect = new string[] { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy:" + eSQL.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Same supplier filter as Wypisz_Dostawcy, but it returns and sorts by the short name
        /// KONH_NAZ_skrot. The log tag written on failure differs from the method name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy_skrot(String user, String g, String idurzadzenia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string sql = "";
                // The WHERE clause is identical to Wypisz_Dostawcy, so both lists contain the same
                // contractors, shown under different names and possibly in a different order.
                sql = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] sqlselect = new string[] { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" + eSQL.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the short names of active contractors whose KartotekaKH is 'ks', sorted by short
        /// name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy_skrot(String user, String g, String idurzadzenia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string sql = "Select [KONH_naz_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_naz_skrot";
                string[] sqlselect = new string[] { "KONH_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy_KONH_naz_skrot:" + eSQL.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the full names of the same 'ks' contractors that Wypisz_Sklepy_skrot lists by
        /// short name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy(String user, String g, String idurzadzenia)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                string sql = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZWA";
                string[] sqlselect = new string[] { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy:" + eSQL.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the short names of own shops: active contractors that either have card 'KS' or are
        /// flagged as stationary shops. One shop can be excluded by its short name. The token check
        /// runs outside the try and also passes the method name, so a rejection is not caught or
        /// logged here.
        /// </summary>
        [WebMethod]

        public string Zwroc_List_SklepowWlasnych(String user, String g, String idurzadzenia, string bezsklepu_skrot)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_SklepowWlasnych"))
            {
                return "Błąd";
            }
            try
            {
                // The inner join drops any contractor that has no KONTRAHENCI_parametry row, even
                // if its card is 'KS'.
                string sql = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id ";
                // The OR lets a contractor of any card type in if its parameters mark it as a
                // stationary shop.
                sql = sql + @" where k.konh_activ<>0 and (k.kartotekakh='KS' or kp.jestsklepStacionarny<>0) ";
                // An empty bezsklepu_skrot adds no exclusion. A null value throws in Equals inside
                // the try, and the caught exception is logged and returned as "Błąd".
                if (!bezsklepu_skrot.Equals(""))
                {
                    // Example: bezsklepu_skrot "SK1" appends and k.Konh_naz_skrot!='SK1' after the
                    // value passes through zmr.ReplaceAmrykany, so every own shop except SK1 is
                    // returned.
                    sql = sql + " and k.Konh_naz_skrot!='" + zmr.ReplaceAmrykany(bezsklepu_skrot) + "'";
                }
                sql  = sql+   " ORDER BY k.Konh_naz_skrot";

                string[] sqlselect = new string[] { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_SklepowWlasnych:" + eSQL.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the short names of active 'KO' contractors whose parameters say they are not
        /// stationary shops. It needs a parameters row because of the inner join. The token check
        /// sits outside the try, as in Zwroc_List_SklepowWlasnych.
        /// </summary>
        [WebMethod]

        public string Zwroc_List_Kontrahentow(String user, String g, String idurzadzenia)  
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow"))
            {
                return "Błąd";
            }
            try
            {
                string sql = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kp.jestsklepStacionarny=0 ORDER BY k.Konh_naz_skrot";
                string[] sqlselect = new string[] { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, sqlselect);
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + eSQL.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the names that may log in at the shop whose short name is Lokalizacja. The
        /// stanowisko argument is not used in the query. Two checks run first and return messages
        /// that differ only by a trailing period: "brak autoryzacji" means the token check failed,
        /// and "brak autoryzacji." means pb1.NIPg did not match zms.SYS_NIP.
        /// </summary>
        [WebMethod]

        public string SYS_ListaUserow(String user, String g, String idurzadzenia, string stanowisko, string Lokalizacja)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }
            // This check compares pb1.NIPg with the value zms.SYS_NIP returns for the same user, g
            // and idurzadzenia triple. Both must match before any SQL is built.
            if (!pb1.NIPg.Equals(zms.SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }
            string sql = "";
            // The fixed NIP value selects the multi-database variant. Every other value uses only
            // local tables.
            if (pb1.NIP.Equals("6412035347"))
            {
                // Part one returns local users that are active (ACTIVE=-1), not locked, and either
                // e-shop enabled or named Administrator, excluding blank and 'Konwersja'. The
                // following parts add distinct cashier names from four other databases. There, a
                // cashier's contractor must be active and its payer (konh_platnik_kto) must be a
                // store whose konh_kod matches the local store with short name {0}. UNION ALL
                // keeps duplicates across parts.
                sql = string.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActESklep<>0 or nazwisko_uzytkownika='Administrator')  
                    and (CHARINDEX(','+isnull((select top 1 kontrahenci.konh_kod from kontrahenci where kontrahenci.konh_naz_skrot='{0}'),'-!!')+',',','+WidocznyNaSklepach+',')>0 or WidocznyNaSklepach='')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{0}')
                order by nazwisko_uzytkownika
                ", zmr.ReplaceAmrykany(Lokalizacja));
            }
            else
            {

                // Local users are filtered as in the other branch. Then come the active logins of
                // the store itself from Kontrahenci_loginy, and then cashiers whose active
                // contractor has the store as its payer. Visibility example: WidocznyNaSklepach
                // "S1,S2" and store code S2 gives CHARINDEX(',S2,', ',S1,S2,')>0, so the user is
                // listed. An empty list makes the user visible at every shop. An unknown short
                // name falls back to a placeholder code.
                sql = string.Format(@"
                Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 
                    and LOCKED=0 and (ActESklep<>0 or nazwisko_uzytkownika='Administrator')  
                    and (CHARINDEX(','+isnull((select top 1 kontrahenci.konh_kod from kontrahenci where kontrahenci.konh_naz_skrot='{0}'),'-!!')+',',','+WidocznyNaSklepach+',')>0 or WidocznyNaSklepach='')
                
                union all 
                select DISTINCT konh_login as nazwisko_uzytkownika FROM [Kontrahenci_loginy] where active<>0
                and konh_id in (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{0}')

                union all 
                select DISTINCT NazwiskoIImie as nazwisko_uzytkownika FROM [Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{0}')
                order by nazwisko_uzytkownika
                ", zmr.ReplaceAmrykany(Lokalizacja));

            }
            try
            {

                string[] sqlselect = new string[] { "nazwisko_uzytkownika" };
                // This uses SQL_Select_ciag_PZ, not the _pusta variant the list methods use, and
                // then handles an empty result itself below.
                string ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql,  sqlselect);
                // An empty result means no user matched the shop.
                if (ret.Equals(""))
                {
                    // Administrator is offered as the only name when nothing matched.
                    ret = "Administrator"; //na wszelki wypadek, jakby nie skonfigurowano tegio za pomoca WebAdmin
                }
                if (ret.Equals("")) { ret = "!pusta!"; }
                return ret;
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow" + eSQL.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Logs a name out of a shop by clearing ActESklep_z, but only on rows where it still
        /// equals the caller's g. A login recorded by another session is left untouched. This
        /// method performs no token check of its own before the updates.
        /// </summary>
        [WebMethod]


        public string SYS_Wyloguj(String user, String g, String idurzadzenia, string sklep_skrot)
        {
            try
            {

                string sql = "";
                // g2 is a copy of g that is used as the marker value in the updates below.
                string g2 = g;
                if (pb1.NIP.Equals("6412035347"))
                {
                    // Each statement clears the marker for cashier rows named user in one of the
                    // four databases. The row must belong to an active contractor whose payer
                    // store shares its konh_kod with the local shop sklep_skrot. The four
                    // statements run one after another, and an exception in one skips the rest.
                    sql = string.Format(@"update t set ActESklep_z=''  from [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')",
                                zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    sql = string.Format(@"update t set ActESklep_z=''  from [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')",
                            zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    sql = string.Format(@"update t set ActESklep_z=''  from [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')",
                            zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    sql = string.Format(@"update t set ActESklep_z=''  from [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')",
                        zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                }
                else
                {
                    // Local variant: it clears the cashier marker through the same payer-to-store
                    // code join, using local tables only.
                    sql = string.Format(@"update t set ActESklep_z=''  from [Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and ActESklep_z='{1}'  and konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')",
                        zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    // Local logins are matched on konh_login directly against the active store
                    // with short name sklep_skrot. There is no payer step here, unlike cashiers.
                    string sql2 = string.Format(@"update t set ActESklep_z=''  from [Kontrahenci_loginy] as t where konh_login='{0}' and ActESklep_z='{1}'  and konh_id in (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')",
                        zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql2);
                }


                // After the table updates, zms.SYS_Wyloguj_prv is called with "ActESklep". Its
                // string becomes the result, and an empty string is turned into "!pusta!".
                string ret = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActESklep");

                if (ret.Equals("")) { ret = "!pusta!"; }
                return ret;
            }
            catch (Exception eSQL)
            {
                // Any exception, including one from an update, is logged with the tag
                // "eSYS_Wyloguj" and reported as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + eSQL.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Checks a name and password for the shop sklep_skrot. It tries cashiers first, then,
        /// outside the fixed-NIP case, store logins, and finally delegates to
        /// zms.SYS_CzyLogowanieOk_prv2 for system users. On a cashier or login match it writes g
        /// into ActESklep_z so that SYS_Wyloguj can later clear it.
        /// </summary>
        [WebMethod]

        public string SYS_CzyLogowanieOk(String user, String g, String idurzadzenia, string sklep_skrot, string stanowisko, string Password)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "Błąd";
            }
            string sql = "";
            if (pb1.NIP.Equals("6412035347"))
            {
                // Four "top 1 'ok'" queries, one per other database, are joined by UNION ALL. Each
                // matches NazwiskoIImie and haslo for a cashier whose payer store has the same
                // code as the local shop. Only the first returned row is read later, so one match
                // in any database is enough.
                sql = string.Format(@"
                Select top 1 'ok' as ok FROM [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')
                and  NazwiskoIImie='{0}' 
                and haslo='{1}' 
                union all
                Select top 1 'ok' as ok FROM[fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] where
                konh_id in (Select kf.KONH_ID from[fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto = sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod = skg.konh_kod where kf.konh_activ <> 0 and skg.KONH_NAZ_SKROT = '{2}')
                and NazwiskoIImie = '{0}'
                and haslo = '{1}' 
                union all
                Select top 1 'ok' as ok FROM[fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] where
                konh_id in (Select kf.KONH_ID from[fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto = sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod = skg.konh_kod where kf.konh_activ <> 0 and skg.KONH_NAZ_SKROT = '{2}')
                and NazwiskoIImie = '{0}'
                and haslo = '{1}' 
                union all
                Select top 1 'ok' as ok FROM[fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] where
                konh_id in (Select kf.KONH_ID from[fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto = sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod = skg.konh_kod where kf.konh_activ <> 0 and skg.KONH_NAZ_SKROT = '{2}')
                and NazwiskoIImie = '{0}'
                and haslo = '{1}' 
                ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(sklep_skrot));
            }
            else            { 
                // Local cashier check. Unlike the cashier list in SYS_ListaUserow, it joins the
                // payer straight to the local store by short name.
                sql = string.Format(@"Select top 1 'ok' as ok FROM [Kontrahenci_kasyekspedientki] where 
                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{2}')
                and  NazwiskoIImie='{0}' 
                and haslo='{1}' "
                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(sklep_skrot));
                string[] sqlselect = new string[] { "ok" };
                // This runs the cashier check once. If it found nothing, sql is replaced by the
                // store-login check. Otherwise sql is kept, and the same cashier query runs again
                // below.
                if (pb1.SQL_Select(user, g, idurzadzenia, sql, sqlselect)[0].Equals(""))
                {
                    // Store logins are matched on konh_login and konh_haslo against the active
                    // store with short name sklep_skrot.
                    sql = string.Format(@"Select top 1 'ok' as ok FROM [Kontrahenci_loginy] where 
                    konh_id in  (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')
                    and  konh_login='{0}' 
                    and konh_haslo='{1}' "
                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(sklep_skrot));

                }
            }

            try
            {
                string[] sqlselect = new string[] { "ok" };
                // Only element 0 is read, which is the "ok" column. An empty string here is
                // treated as no cashier or login match.
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlselect)[0];
                string g2 = g;
                if (ret.Equals(""))
                {
                    // This only asks whether a row in UZYTKOWNICY has this name. The password is
                    // not part of the condition.
                    string sqlselect2 = string.Format(@"Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}'"
                        , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password));


                    try
                    {
                        string[] sqlselect3 = new string[] { "ok" };
                        string[] ret3 = pb1.SQL_Select(user, g, idurzadzenia, sqlselect2, sqlselect3);

                        // The existence result ("ok" or empty), the station, the password and the
                        // "ActESklep" tag go to zms.SYS_CzyLogowanieOk_prv2. Its answer is
                        // returned directly, with an empty answer turned into "!pusta!".
                        ret = zms.SYS_CzyLogowanieOk_prv2(user, g, idurzadzenia, stanowisko, Password, "ActESklep", ret3[0]);

                        if (ret.Equals("")) { ret = "!pusta!"; }
                        return ret;
                    }
                    catch (Exception eSQL3)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_CzyLogowanieOk" + eSQL3.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    try
                    {
                        // Only the literal "ok" leads to marking the login. Any other non-empty
                        // value is returned without updates.
                        if (ret.Equals("ok"))
                        {

                            if (pb1.NIP.Equals("6412035347"))
                            {
                                // Each of the four statements writes g into ActESklep_z for the
                                // matching cashier in one database. This is the value SYS_Wyloguj
                                // compares against when it clears.
                                string sql4 = string.Format(@"update t set ActESklep_z='{1}'  from [fendavan_sklepy-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, sql4);
                                sql4 = string.Format(@"update t set ActESklep_z='{1}'  from [fendavan_maria-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_maria-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_maria-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, sql4);
                                sql4 = string.Format(@"update t set ActESklep_z='{1}'  from [fendavan_kornelia-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_kornelia-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_kornelia-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, sql4);
                                sql4 = string.Format(@"update t set ActESklep_z='{1}'  from [fendavan_max-mdb].dbo.[Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}' and konh_id in (Select kf.KONH_ID from [fendavan_max-mdb].dbo.KONTRAHENCI as kf inner join [fendavan_max-mdb].dbo.KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, sql4);
                            }
                            else
                            {
                                // Local cashier marking. This join goes through the store code
                                // (skg), while the check at the top of the method joined by short
                                // name.
                                string sql4 = string.Format(@"update t set ActESklep_z='{1}'  from [Kontrahenci_kasyekspedientki] as t where NazwiskoIImie='{0}'and konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where kf.konh_activ<>0 and skg.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, sql4);
                                // Also marks the store login of the same name. Both updates run
                                // whichever table produced the match.
                                string sql5 = string.Format(@"update t set ActESklep_z='{1}'  from [Kontrahenci_loginy] as t where konh_login='{0}'and konh_id in  (Select sk.KONH_ID from KONTRAHENCI as sk where sk.konh_activ <> 0 and sk.KONH_NAZ_SKROT = '{2}')"
                                    , zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g2), zmr.ReplaceAmrykany(sklep_skrot));
                                pb1.WykonajUPD(user, g, idurzadzenia, sql5);
                            }
                        }
                    }
                    catch (Exception eSQL2)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2)" + eSQL2.ToString());
                        return "Błąd";
                    }
                }

                // Reached after marking, so a cashier or login success returns "ok".
                if (ret.Equals("")) { ret = "!pusta!"; }
                return ret;
            }
            catch(Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_CzyLogowanieOk" + eSQL.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Checks Login and Password against UZYTKOWNICY and returns the first matching USER_ID, or
        /// "!pusta!" when there is no match. Stanowisko is not used.
        /// </summary>
        [WebMethod]

        public string SYS_Zaloguj(String user, String g, String idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "Błąd";
            }
            // The query is built before the try, so only the select itself is covered by the
            // exception handler.
            string sql = (@"Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='" + zmr.ReplaceAmrykany(Login) + "' and haslo='" + zmr.ReplaceAmrykany(Password) + "' ");
            try
            {
                string[] sqlselect = new string[] { "USER_ID" };
                string ret = pb1.SQL_Select(user, g, idurzadzenia, sql, sqlselect)[0];
                if (ret.Equals("")) { ret = "!pusta!"; }
                return ret;
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj"+eSQL.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the pending notes for shop sklep_skrot and first stamps them as read. Unlike the
        /// other methods, an exception here is returned together with its text.
        /// </summary>
        [WebMethod]
        public string Notatki_Pobierz_liste(String user, String g, String idurzadzenia, String sklep_skrot)
        {
            try
            {
                // Every call writes a log entry naming the shop before the token is checked, so
                // rejected calls are logged as well.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:" + sklep_skrot);
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Notatki_Pobierz_liste-Błąd:";
                }

                // This stamps data_odczytu on the shop's notes with StatusID 0, wiadomosckrotka -2
                // and rodzajid 6. The '=' subquery fails with an error if more than one contractor
                // shares the short name, and that exception is caught below.
                string sql0 = string.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')", zmr.ReplaceAmrykany(sklep_skrot));

                // The update runs before the select and does not change StatusID. The same notes
                // are therefore still returned, with their read time now set.
                pb1.WykonajUPD(user, g, idurzadzenia, sql0);

                // Notes are ordered by date and then by id_sprawy, so notes with equal dates come
                // back in a stable order. A space is appended to sys_opis_operacji.
                string sql = string.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy", zmr.ReplaceAmrykany(sklep_skrot));
                string[] sqlselect = new string[] { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };
                // The four columns and the fixed strings "#" and "!@$!" are handed to
                // pb1.SQL_SelectStr_pusta, which builds the returned string.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, sqlselect, "#", "!@$!");
            }
            catch (Exception eSQL)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + eSQL.ToString());
                // The caller receives the prefix followed by the full exception text, not just
                // "Błąd".
                return "Notatki_Pobierz_liste-Błąd:"+eSQL.ToString();
            }
        }
    }

}
