/*
 * These web methods serve a device client: a per-customer sales summary over a date range, a list
 * of a customer's documents with paid and outstanding amounts, a payment added to one document,
 * and a check of whether an order date is allowed. Each method first passes user, g, idurzadzenia
 * and its own name to pb1.IsTokenOkIU and stops on failure. It then builds SQL text with
 * string.Format, with values shaped by the zmr and zms helpers, and runs it through pb1.
 * Exceptions are caught, logged through pb1 and returned as an error string, so the client always
 * gets a string back.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Shared connection object for every method here: token checks, logging, selects, updates
        /// and the NIP value read by the date check.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eodb");
        private Proste zmr = new Proste();
        private getID zmi = new getID();
        private ws_sys_procs zms = new ws_sys_procs();
        private ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// Returns each active customer with kartotekakh 'KS', with the gross total of its dok_par
        /// documents in the date range, the row count of those documents joined to dok_par_zawart,
        /// and koszyk as total divided by count; for example sprzedaz 150.00 with 3 rows gives
        /// koszyk 50.00.
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW"))
                    return ("Błąd");

                // The raw date text is logged before parsing, so an unparsable value still shows
                // in the log when ToDateTimeMMDDYYYY throws and control jumps to the outer catch.
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                DateTime oddnia1 = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + oddnia1.ToString());

                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime dodnia1 = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + dodnia1.ToString());

                // {2} is the date-range condition from zmr.Dat on Dz.ddout_data_wyst, repeated in
                // all four correlated subqueries; {0} is filled with an empty string. In koszyk,
                // nullif turns a zero count into null and isnull then turns it into 1, so a
                // customer with no rows gets 0/1 = 0 instead of a division by zero.
                var query = string.Format(@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0)  / 
                            isnull(nullif((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {2}),0),1)  
                         as koszyk

                        from kontrahenci as k where kartotekakh='KS' and konh_activ<>0 {0}"
                    ,""
                    ,""
                    , zmr.Dat(user, g, idurzadzenia, oddnia1, "Dz.ddout_data_wyst"
                    , dodnia1));

                //dowołanka od odbiorcy
                if (!grupa.Equals(""))
                {
                    // Adds a filter on przedstawiciel only when grupa is non-empty. It is appended
                    // after the outer where clause, so it narrows the customer list and not the
                    // subqueries.
                    query += string.Format(" and przedstawiciel='{0}'", zmr.ReplaceAmrykany(grupa));
                }
                // Appended last so the ordering applies to the finished query after any
                // przedstawiciel filter.
                query += string.Format(" order by nazwa");

                // Column names read from the result, in the order they are passed to
                // SQL_SelectStr_pusta along with the "#" and "!@$!" strings.
                string[] fieldsIU = { "nazwa", "sprzedaz", "iloscpar", "koszyk" , "konh_id"};
                try
                {
                    // An exception in the select is caught here and returns "Błąd" without the
                    // logging done by the outer catch.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, fieldsIU, "#", "!@$!");
                }
                catch
                {
                    return ("Błąd");
                }
            }
            catch (Exception ts)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ZEST_BOSW" + ts.ToString());
                return ("Błąd");
            }
        }

        /// <summary>
        /// Lists one customer's documents from three tables, tagged SV (dok_fak), KS (dok_kfa) and
        /// PA (dok_par) and joined with union all. Each row gives brutto, zaplacono and dozaplaty =
        /// brutto - zaplacono. For SV, zaplacono is wart_kp+wart_dd, so brutto 100, wart_kp 40 and
        /// wart_dd 10 give zaplacono 50 and dozaplaty 50. For KS and PA it is wart_kp alone.
        /// </summary>
        [WebMethod]
        public string mk_zadluzenie_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_zadluzenie_Lista_pozycje"))
                    return "Błąd";

                string query="";
                int dni1 = 0;
                // The date window runs from 365 days before today up to today, and the same window
                // is used in all three branches.
                dni1 = 365;

                // Product-group condition on dz.ID_GRPROD, built once and inserted at {4} in each
                // branch right after the customer match.
                string zmReturn = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));


                    // The customer is found by konh_naz_skrot with top 1. When no customer has
                    // that short name, isnull falls back to konh_id 0, so the branch matches only
                    // documents with konh_id 0. Placeholders {2} and {3} get empty strings and do
                    // not appear in the text.
                    query = string.Format(@"SELECT 
                        'SV' as rodzaj
                        ,ddout_id as id
                        ,'SV:'+ddout_numer as numer
                        ,ddout_data_wyst as data
                        ,ddout_wart_n+ddout_wart_vat as brutto
                        ,wart_kp+wart_dd as zaplacono
                        ,ddout_wart_n+ddout_wart_vat -(wart_kp+wart_dd) as dozaplaty
                        from dok_fak as dz
                        where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        {4}
                        and {1}
                        "

                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-dni1), "Dz.ddout_data_wyst"
                        , System.DateTime.Today.AddDays(0))
                        , ""
                        , ""
                        ,zmReturn);
                    // Unless tryb is "całość" (compared after ToLower, so "CAŁOŚĆ" also matches),
                    // only documents whose gross value differs from the paid amount are kept. This
                    // text must be appended before the next "union all" so that it belongs to this
                    // branch's where clause.
                    if (!tryb.ToLower().Equals("całość"))
                    {
                        query += string.Format(@"
                        and ddout_wart_n+ddout_wart_vat <>wart_kp+wart_dd 
                        ");
                    }
                    // KS branch: same window, customer and group condition as SV, but paid counts
                    // wart_kp only.
                    query += string.Format(@" union all SELECT 
                        'KS' as rodzaj
                        ,ddout_id as id
                        ,'KS:'+ddout_numer as numer
                        ,ddout_data_wyst as data
                        ,ddout_wart_n+ddout_wart_vat as brutto
                        ,wart_kp as zaplacono
                        ,ddout_wart_n+ddout_wart_vat -(wart_kp) as dozaplaty
                        from dok_kfa as dz
                        where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        {4}
                        and {1}
                        "

                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-dni1), "Dz.ddout_data_wyst"
                        , System.DateTime.Today.AddDays(0))
                        , ""
                        , ""
                        , zmReturn);
                    // Open-amount filter for the KS branch, comparing against wart_kp alone to
                    // match its zaplacono column.
                    if (!tryb.ToLower().Equals("całość"))
                    {
                        query += string.Format(@"
                        and ddout_wart_n+ddout_wart_vat <>wart_kp 
                        ");
                    }

                    // PA branch: same shape as KS, with paid taken from wart_kp only.
                    query += string.Format(@" union all SELECT 
                        'PA' as rodzaj
                        ,ddout_id as id
                        ,'PA:'+ddout_numer as numer
                        ,ddout_data_wyst as data
                        ,ddout_wart_n+ddout_wart_vat as brutto
                        ,wart_kp as zaplacono
                        ,ddout_wart_n+ddout_wart_vat -(wart_kp) as dozaplaty
                        from dok_par as dz
                        where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        {4}
                        and {1}
                        "

                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-dni1), "Dz.ddout_data_wyst"
                        , System.DateTime.Today.AddDays(0))
                        , ""
                        , ""
                        , zmReturn);
                    if (!tryb.ToLower().Equals("całość"))
                    {
                        query += string.Format(@"
                        and ddout_wart_n+ddout_wart_vat <>wart_kp
                        ");
                    }

                // An order by after the last union member sorts the whole combined result by the
                // data column, mixing SV, KS and PA rows by issue date.
                query += string.Format(@"
                        order by data");
                    string[] fieldsIU = { "rodzaj", "id", "numer", "data", "brutto", "zaplacono", "dozaplaty"};
                    // Select failures are not caught here; they reach the outer catch, which logs
                    // through dologuIU and returns "Błąd".
                    var s = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, fieldsIU, "#", "!@$!");
                    return (s);
            }
            catch (Exception ts)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_zadluzenie_Lista_pozycje:" + ts.ToString());
                return "Błąd";
            }
        }    
        
        /// <summary>
        /// Adds a paid amount to wart_kp of one document in the table chosen by rodzaj, and returns
        /// "mk_zadluzenie_zaplac-OK" only when WykonajUPD reports "wykonano". For SV documents
        /// wart_dd is not changed, so their outstanding amount in the list falls only by the amount
        /// added here.
        /// </summary>
        [WebMethod]
        public string mk_zadluzenie_zaplac(string user, string g, string idurzadzenia, string rodzaj, string id, string zaplacono)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_zadluzenie_zaplac"))
                    return ("Błąd");

                // The raw request is logged before rodzaj and the amount are validated, so
                // rejected calls also leave a trace.
                pb1.dologuIU(user, g, idurzadzenia, "mk_zadluzenie_zaplac:" + rodzaj + ":" + id + ":" + zaplacono);
                string tabela = "";
                // Matching is exact and case-sensitive, so "sv" or any other code leaves tabela
                // empty and the method returns "Błąd".
                if (rodzaj.Equals("SV")) tabela = "dok_fak";
                if (rodzaj.Equals("KS")) tabela = "dok_kfa";
                if (rodzaj.Equals("PA")) tabela = "dok_par";
                if (tabela.Equals(""))
                    return ("Błąd");

                // A comma in the amount becomes a dot, and the value is parsed and printed with
                // the invariant culture, so "12,50" becomes 12.50 in the SQL. Input such as
                // "1,234.5" becomes "1.234.5", fails to parse, and ends in the outer catch. A
                // negative value such as "-5" parses and lowers wart_kp.
                var query = string.Format(@"update t set wart_kp=wart_kp+{2} from {0} as t where t.ddout_id={1}"
                    , tabela
                    , zmr.varlong(id)
                    , decimal.Parse(zmr.ReplaceAmrykany(zaplacono).Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (pb1.WykonajUPD(user, g, idurzadzenia, query).Equals("wykonano"))
                    return ("mk_zadluzenie_zaplac-OK");
                return ("Błąd");
            }
            catch (Exception ts)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zadluzenie_zaplac:" + ts.ToString());
                return ("Błąd");
            }
        }

        /// <summary>
        /// Returns "mk_Dodaj_zam_weryfikacja_daty-OK" when an order for dzienYYYYMMDD may be
        /// entered, or a numbered rejection message. The date rules run only when pb1.NIP equals
        /// one of two fixed values. Every other value is accepted without a check.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string odbiorca, string trybppd, string kurs, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty"))
                    return ("mk_Dodaj_zam_weryfikacja_daty-Błąd(1):");

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + kurs);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + trybppd);
                    DateTime dzień2;
                    try
                    {
                        // A date parse failure is caught on its own and returned as a message that
                        // includes the input text and the exception, so it never reaches the outer
                        // catch.
                        dzień2 = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dzień2.ToString());
                    }
                catch (Exception ts) { return ("mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + dzienYYYYMMDD + ":" + ts.ToString()); }

                // topdni is the group value for grupaPr. An empty result becomes "0", so only an
                // exact "10" selects the stricter branch below.
                string topdni=zms.SYS_GrProdID(user,g,idurzadzenia,zmr.ReplaceAmrykany(grupaPr));
                if (topdni.Equals(""))
                        topdni ="0";

                //logika weryfikacji sprawdzenia daty
                if (pb1.NIP.Equals("9441860268")|| pb1.NIP.Equals("9442182089"))
                {
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + System.DateTime.Now.Hour);
                        // The Saturday test uses the requested date, not today. Any Saturday order
                        // needs a date from tomorrow on, and an order for tomorrow is refused once
                        // the server's local hour reaches 10.
                        if (zmr.dzieńTyg(dzień2).Equals("so"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzień2.ToString() + "<?>" + System.DateTime.Today.Date.AddDays(2).ToString());
                            if (dzień2 < (System.DateTime.Today.Date.AddDays(1)))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString());
                                return ("1.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString());
                            }
                            if ((dzień2 == (System.DateTime.Today.Date.AddDays(1))) && (System.DateTime.Now.Hour >= 10))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString() + ", po 10.");
                                return ("2.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString() + ", po 10.");
                            }
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");

                            // Groups with topdni "10" may order for tomorrow, but only before
                            // 12:00 local time. Any earlier date is rejected with message 3.
                            if (topdni.Equals("10"))
                            { 
                                pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                                pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzień2.ToString() + "<?>" + System.DateTime.Today.Date.AddDays(1).ToString());
                                if (dzień2 < (System.DateTime.Today.Date.AddDays(1)))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString());
                                    return ("3.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString());
                                }
                                if ((dzień2 == (System.DateTime.Today.Date.AddDays(1))) && (System.DateTime.Now.Hour >= 12))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString() + ", po 12.");
                                    return ("4.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString() + ", po 12.");
                                }
                            }
                            else
                            { 
                                pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                                pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzień2.ToString() + "<?>" + System.DateTime.Today.Date.AddDays(2).ToString());
                                // For other groups the earliest date is the day after tomorrow.
                                // For example, at 15:00 an order for today+2 passes because 15 <
                                // 17, at 17:30 it gets message 6, and today+3 passes at any hour.
                                if (dzień2 < (System.DateTime.Today.Date.AddDays(2)))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString());
                                    return ("5.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString());
                                }
                                if ((dzień2 == (System.DateTime.Today.Date.AddDays(2))) && (System.DateTime.Now.Hour >= 17))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString() + ", po 17.");
                                    return ("6.Zakaz wprowadzania zamówień na dzień:" + dzień2.ToString() + ", po 17.");
                                }
                            }                              
                        }
                        // Reached only when no rejection above applied on the checked branch.
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return ("mk_Dodaj_zam_weryfikacja_daty-OK");
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                    return ("mk_Dodaj_zam_weryfikacja_daty-OK");
                }
            }
            catch (Exception ts)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + ts.ToString());
                // Unexpected failures return the exception text after the Błąd(2) prefix instead
                // of a bare "Błąd", unlike the other methods here.
                return ("mk_Dodaj_zam_weryfikacja_daty-Błąd(2):"+ts.ToString());
            }
        }
        
    }
}
