/*
 * Web service methods on one partial class, each opening with the same gate: an empty dokdok
 * returns "Brak init", and a failed pb1.IsTokenOkIU check returns an error string before any query
 * is built. Each method builds SQL text by interpolating its parameters, most passed through
 * zmr.ReplaceAmrykany, and hands it to a pb1 helper. It returns that helper's string or an error
 * string to the client instead of throwing. The RUD methods share the dok_RUD tables: mk_Dodaj_RUD
 * finds or creates today's header for the user and shop, mk_Dodaj_RUD_pozycje inserts or updates
 * one amount under that id, and mk_RUD_lista reads the active s_RUD entries with today's amounts.
 * The remaining methods report per-contractor sales, list stock-take quantities for one day, and
 * decide whether an order may be entered for a given day or hour.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Globalization;
using System.Data.SqlTypes;

namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the przedstawiciel values of active contractors as one string built by
        /// pb1.SQL_Select_ciag_PZ_pusta.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia,string sklep_skrot, string oddnia, string dodnia)
        {
            // An empty dokdok stops the call here with "Brak init", before the token check and
            // before any SQL is built; the same check opens every method below.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // On a failed token check the client gets only the error prefix, with nothing after
            // the colon, and nothing beyond the check itself is logged here.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia,"ListaGrup_ZEST_BOSW"))
            {
                return "ListaGrup_BOSW-Błąd:";
            }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");

            // The dates are parsed and written to the log; the query below has no date condition,
            // so it returns the same groups for any oddnia and dodnia.
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia); DateTime oddn = zmr.ToDateTimeMMDDYYYY(oddnia);
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + oddn.ToString());

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia); DateTime dod = zmr.ToDateTimeMMDDYYYY(dodnia);
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + dod.ToString());

            string zapytanie = "";

            zapytanie = $@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ>0";
            // GROUP BY collapses duplicates, so three active contractors with przedstawiciel 'A'
            // yield a single 'A' row.
            zapytanie += $@" group by p.przedstawiciel";

            try
            {
                // These names select result columns by alias, so each one must match an alias in
                // the query text above.
                string[] zwracane_dane_z_pytania = { "grupa7" };
                string zwrot = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, zwracane_dane_z_pytania);
                return zwrot;
            }
            catch (Exception ex)
            {
                // The full exception text is logged and also returned, so the client always
                // receives a string, never a fault.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + ex.ToString());
                return "ListaGrup_BOSW-Błąd:"+ex.ToString();
            }
        }

        /// <summary>
        /// For each active contractor with kartotekakh 'KS', optionally limited to one
        /// przedstawiciel, computes gross sales in the date range, the number of document lines,
        /// and the average value per line. It returns the rows as text, with "#" and "!@$!" passed
        /// to pb1.SQL_SelectStr_pusta as separators.
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW"))
                {
                    return "Błąd";
                }

                // Unlike ListaGrup_ZEST_BOSW, the date parsing sits inside the try, so a parse
                // exception is logged and ends as "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia); DateTime oddn = zmr.ToDateTimeMMDDYYYY(oddnia);
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + oddn.ToString());

                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia); DateTime dod = zmr.ToDateTimeMMDDYYYY(dodnia);
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + dod.ToString());

                // zmr.Dat builds the condition on Dz.ddout_data_wyst from oddn to dod, and each of
                // the four subqueries gets the same range. sprzedaz is net plus VAT rounded to 2
                // places, or 0 when there are no documents. In koszyk, nullif turns a zero line
                // count into null and isnull turns that into 1, so the division never divides by
                // zero. Example: 250.00 over 4 lines gives 62.5; with no lines the result is 0/1 =
                // 0.
                string zapytanie = $@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, oddn, "Dz.ddout_data_wyst", dod)}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, oddn, "Dz.ddout_data_wyst", dod)}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, oddn, "Dz.ddout_data_wyst", dod)}),0)  / 
                            isnull(nullif((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, oddn, "Dz.ddout_data_wyst", dod)}),0),1)  
                         as koszyk

                        from kontrahenci as k where kartotekakh='KS' and konh_activ<>0 ";
                // An empty grupa keeps every contractor. Otherwise the value goes through
                // zmr.ReplaceAmrykany and is compared as a quoted literal.
                if (!grupa.Equals(""))
                {
                    zapytanie += $@" and przedstawiciel='{zmr.ReplaceAmrykany(grupa)}'";
                }
                zapytanie += $@" order by nazwa";
                // This order sets the field order in the returned text and differs from the SELECT
                // list: konh_id comes last.
                string[] zwracane_dane_z_pytania = { "nazwa", "sprzedaz", "iloscpar", "koszyk", "konh_id" };
                try
                {
                    // This inner catch returns "Błąd" without logging; only exceptions raised
                    // outside it reach the logged outer catch.
                    string zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, zwracane_dane_z_pytania, "#", "!@$!");
                    return zwrot;
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ZEST_BOSW" + ex.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Finds the newest dok_RUD header made today by this user for the shop. It then lists
        /// every active s_RUD entry with that document's amount, a lock message and komunikat. The
        /// day matched is the server's current date; dzienYYYYMMDD is only logged.
        /// </summary>
        [WebMethod]
        public string mk_RUD_lista(string user, string g, string idurzadzenia, string sklep_skrot, string dzienYYYYMMDD)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                // This token check is called without the method-name argument that the other
                // methods pass.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "RUD_lista-Błąd:";
                }

                //uzyskuję nr dokumentu
                string zapytanie = "";
                // The header must match today's year, month and day on ddout_data_wyst, the shop
                // found by KONH_NAZ_SKROT (0 when no contractor has that short name), and
                // FAKOUT_WYST equal to user. DDOUT_ID desc picks the newest when several exist.
                // mk_Dodaj_RUD uses the same lookup.
                zapytanie = $@"SELECT top 1 DDOUT_ID,data_utworzenia FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{zmr.ReplaceAmrykany(sklep_skrot)}'),0)
                        and year(d.ddout_data_wyst)={DateTime.Now.Year.ToString()} and month(d.ddout_data_wyst)={DateTime.Now.Month.ToString()} and day(d.ddout_data_wyst)={DateTime.Now.Day.ToString()} 
                        and FAKOUT_WYST='{zmr.ReplaceAmrykany(user)}'
                        order by DDOUT_ID desc";
                string[] ZD = { "DDOUT_ID" };
                string[] tmp = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ZD);
                // DDOUT_ID stays "0" when the lookup returns an empty value or reading tmp[0]
                // throws (that case is logged below). The list query then still runs with ID 0,
                // and kwota comes back null for every entry.
                string DDOUT_ID = "0";
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + tmp[0]);
                    if (!tmp[0].Equals(""))
                    {
                        DDOUT_ID= tmp[0];
                    }
                }
                catch (Exception eez)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + eez.ToString());
                }
                //uzyskuję nr dokumentu

                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:"+sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + DDOUT_ID);

                // DDOUT_ID is interpolated unquoted; it is either a value read from the database
                // or "0". blokada holds 'Upłynął czas na modyfikację' when a line's zdata_operacji
                // is at least one hour after the header's data_utworzenia, and null otherwise.
                // Example: 3600 seconds gives 1.0 and locks; 3599 seconds gives 0.9997 and does
                // not. Rows follow s_RUD.id_lp.
                string zapytanie_o_dok = $@"Select id_RUD,Nazwa
                ,(select top 1 dok_RUD_zawart.kwota from dok_RUD_zawart where dok_RUD_zawart.DDOUT_ID={DDOUT_ID} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  ) as kwota
                ,{DDOUT_ID} as ID
                ,Rodzajpola
                ,(select top 1 'Upłynął czas na modyfikację' from dok_RUD_zawart inner join dok_RUD on dok_RUD_zawart.ddout_id=dok_RUD.ddout_id where dok_RUD.DDOUT_ID={DDOUT_ID} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  and DATEDIFF(second, dok_RUD.data_utworzenia, dok_RUD_zawart.zdata_operacji) / 3600.0>=1) as blokada
                ,komunikat
                from s_RUD 
                where s_RUD.active<>0 
                order by s_RUD.id_lp
                ";

                // ID, the header id, comes first in each returned row, so the client receives the
                // document number with every entry.
                string[] zwracane_dane_z_pytania_o_dok = { "ID", "id_RUD", "Nazwa", "kwota", "Rodzajpola", "blokada", "komunikat" };
                string zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie_o_dok, zwracane_dane_z_pytania_o_dok,"#","!@$!");
                return zwrot;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:RUD_lista:"+ex.ToString());
                return "RUD_lista-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Returns the DDOUT_ID of today's dok_RUD header for this user and shop, and inserts one
        /// when none exists. Repeated calls on the same day therefore return the same id.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD"))
            {
                return "Błąd";
            }



            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + sklep_skrot);

                //uzyskuję nr dokumentu
                string zapytanie = "";
                zapytanie = $@"SELECT top 1 DDOUT_ID FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{zmr.ReplaceAmrykany(sklep_skrot)}'),0)
                        and year(d.ddout_data_wyst)={DateTime.Now.Year.ToString()} and month(d.ddout_data_wyst)={DateTime.Now.Month.ToString()} and day(d.ddout_data_wyst)={DateTime.Now.Day.ToString()} 
                        and FAKOUT_WYST='{zmr.ReplaceAmrykany(user)}'
                        order by DDOUT_ID desc";
                string[] ZD = { "DDOUT_ID" };
                string[] tmp = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ZD);
                try
                {
                    // A non-empty tmp[0] returns the existing id at once. An empty value, or an
                    // exception that is logged below, falls through to the insert.
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + tmp[0]);
                    if (!tmp[0].Equals(""))
                    {
                        return tmp[0];
                    }
                }
                catch (Exception eez)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + eez.ToString());
                }
                //uzyskuję nr dokumentu

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                // nie ma dokumentu - dodaję go!
                string DDOUT_ID = "";
                // The variable named DDOUT_ID holds the INSERT statement, not an id. getdate()
                // sets ddout_data_wyst on the server, which is what the today-lookup above
                // matches; KONH_ID falls back to 0 when the short name is unknown.
                DDOUT_ID = $@"
                                Insert into [dok_RUD](DDOUT_DATA_WYST,KONH_ID,FAKOUT_WYST) 
                                Values(
                                getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{zmr.ReplaceAmrykany(sklep_skrot)}'),0)
                                ,'{zmr.ReplaceAmrykany(user)}'
                                )";
                string ret = pb1.WykonajIIN_pusta(user, g, idurzadzenia, DDOUT_ID);
                // Only the exact string "wykonano" counts as success. Any other result is returned
                // to the client as is, with an empty result replaced by "!pusta!".
                if (ret.Equals("wykonano"))
                {
                    //uzyskuję nr dokumentu
                    string zapytanie2 = $@"SELECT top 1 DDOUT_ID FROM dok_RUD 
                            where konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{zmr.ReplaceAmrykany(sklep_skrot)}'),0) 
                            and FAKOUT_WYST = '{zmr.ReplaceAmrykany(user)}'
                            order by DDOUT_ID desc";
                    string[] ZD2 = { "DDOUT_ID" };
                    string[] tmp2 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, ZD2);

                    try
                    {
                        string DDOUT_ID_str = tmp2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + DDOUT_ID_str);

                        // "!pusta!" stands in for an empty id so the client never receives an
                        // empty string.
                        if (DDOUT_ID_str.Equals(""))
                        {
                            DDOUT_ID_str = "!pusta!";
                        }
                        return DDOUT_ID_str;
                    }
                    catch (Exception eez)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + eez.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (ret.Equals(""))
                    {
                        ret = "!pusta!";
                    }
                    return ret;

                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_RUD:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Stores the amount for one s_RUD entry under document dokid. It inserts a dok_RUD_ZAWART
        /// row when the pair has none and otherwise updates kwota, returning
        /// "mk_Dodaj_RUD_pozycje:" plus dokid on success.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD_pozycje(string user, string g, string idurzadzenia, string dokid, string id_RUD, string kwota)
        {

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(id_RUD):" + id_RUD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(kwota):" + kwota);

                long dokid_num, id_RUD_num;
                decimal kwota_num;
                // These parses act as a gate: dokid and id_RUD must be whole numbers, and kwota a
                // decimal once commas become dots. Example: "12,50" becomes 12.50 and passes, "-5"
                // passes through AllowLeadingSign, while "1 000" and "1e3" fail and return "Błąd".
                // The SQL below is built from the original strings, not from the parsed values.
                if (!long.TryParse(dokid, out dokid_num) || !long.TryParse(id_RUD, out id_RUD_num)
                    || !decimal.TryParse(kwota.Replace(",", "."), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out kwota_num))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje:niepoprawne dane");
                    return "Błąd";
                }

                string id_RUD_p = "";
                // Looks for an existing line with this ddout_id and id_RUD; only the id_RUD column
                // is read back.
                string zapytanie = $@"SELECT top 1 id_RUD,kwota FROM [dok_RUD_zawart] where ddout_id="+zmr.ReplaceAmrykany(dokid) +" and id_RUD = "+zmr.ReplaceAmrykany(id_RUD)??"";
                string[] ZD = { "id_RUD" };
                string[] tmp = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ZD);
                // If reading tmp[0] throws, id_RUD_p stays empty and the pair is treated as new,
                // which leads to an insert.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_RUD:" + tmp[0]);
                    id_RUD_p = tmp[0];
                }
                catch
                {
                    id_RUD_p = "";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_RUD");
                }

                string ret = "";
                if (id_RUD_p.Equals("")){
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję RUD");
                    // kwota gets the same comma-to-dot replacement, so the numeric literal in the
                    // SQL uses a dot as its decimal point.
                    string komenda = $@"Insert into [dok_RUD_ZAWART](DDOUT_ID,id_RUD,kwota)
                        Values({zmr.ReplaceAmrykany(dokid)},{zmr.ReplaceAmrykany(id_RUD)},{zmr.ReplaceAmrykany(kwota.Replace(",","."))})";
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda"+komenda);
                    ret = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_RUD:" + id_RUD);
                    string komenda = $@"update t set kwota={zmr.ReplaceAmrykany(kwota.Replace(",", "."))} from dok_RUD_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(dokid) + " and id_RUD=" + zmr.ReplaceAmrykany(id_RUD);
                    // The update matches on ddout_id and id_RUD, so it rewrites every line with
                    // that pair.
                    ret = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda);
                }
                // Both the insert and update results are compared with "wykonano"; any other text
                // goes back to the client unchanged, and an empty one becomes "!pusta!".
                if(ret.Equals("wykonano"))
                {
                    ret = "mk_Dodaj_RUD_pozycje:"+dokid;
                }
                if (ret.Equals(""))
                {
                    ret = "!pusta!";
                }
                return ret;

            }catch(Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_RUD_pozycje:"+ex.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Decides whether an order may be entered for dzienYYYYMMDD. Cutoff rules apply only when
        /// pb1.NIP equals one of two fixed values; otherwise the answer is always the OK string.
        /// odbiorca, trybppd and kurs are only logged.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string odbiorca, string trybppd, string kurs,string grupaPr)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty"))
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + kurs);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + trybppd);

                // daa złożenia zamówienia
                DateTime dzien;
                try
                {
                    // A parse failure returns the raw input together with the exception text
                    // instead of reaching the outer catch.
                    dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dzien.ToString());
                }
                catch (Exception exx)
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:"+dzienYYYYMMDD+":"+exx.ToString();
                }

                // An empty group id becomes "0", so it never equals "10" and the two-day rule in
                // the else branch applies.
                string GrProdid = zms.SYS_GrProdID(user, g, idurzadzenia,zmr.ReplaceAmrykany(grupaPr));
                if (GrProdid.Equals(""))
                {
                    GrProdid = "0";
                }

                if (pb1.NIP.Equals("9441860268")|| pb1.NIP.Equals("9442182089"))
                {
                    pb1.dologuIU(user, g, idurzadzenia,"Godzina:"+DateTime.Now.Hour);
                    // When zmr.dzieńTyg gives "so" for the order date, dates before tomorrow are
                    // refused (message 1) and tomorrow is refused from 10:00 on (message 2).
                    // Example: on Friday at 9:30 an order for Saturday passes; at 10:05 it is
                    // refused. A Saturday further ahead always passes.
                    if (zmr.dzieńTyg(dzien).Equals("so"))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        //jest sobota
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzien.ToString()+"<?>"+DateTime.Today.Date.AddDays(2).ToString());
                        if (dzien < DateTime.Today.Date.AddDays(1))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString());
                            return "1.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString();
                        }
                        if (dzien == DateTime.Today.Date.AddDays(1) && DateTime.Now.Hour >= 10)
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 10.");
                            return "2.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 10.";
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";

                    }
                    else // jest inny dzień
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");
                        // For group "10", dates before tomorrow are refused and tomorrow is
                        // refused from 12:00. Any other group must be at least two days ahead, and
                        // exactly two days ahead is refused from 17:00. Example: on Monday at
                        // 16:00 Wednesday passes, at 17:00 it is refused, and Tuesday is always
                        // refused.
                        if (GrProdid.Equals("10"))
                        {
                            
                            //piekarnia
                            pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                            //do 12
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzien.ToString()+"<?>"+DateTime.Today.Date.AddDays(1).ToString());
                            if (dzien < DateTime.Today.Date.AddDays(1))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString());
                                return "3.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString();
                            }
                            if (dzien == DateTime.Today.Date.AddDays(1) && DateTime.Now.Hour >= 12)
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 12.");
                                return "4.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 12.";
                            }

                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + dzien.ToString()+"<?>"+DateTime.Today.Date.AddDays(2).ToString());
                            if (dzien < DateTime.Today.Date.AddDays(2))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString());
                                return "5.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString();
                            }
                            if (dzien == DateTime.Today.Date.AddDays(2) && DateTime.Now.Hour >= 17)
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 17.");
                                return "6.Zakaz wprowadzania zamówień na dzień:" + dzien.ToString() + ", po 17.";
                            }
                        }
                        
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                    return "mk_Dodaj_zam_weryfikacja_daty-OK";
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + ex.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + ex.ToString();
            }


        }

        /// <summary>
        /// Lists active, sellable products with the summed Ilosc_stanfaktyczny from the shop's
        /// dok_rei documents on a single day, today plus dni. The tryb "całość", compared in lower
        /// case, keeps every product, including those with zero; any other tryb keeps only non-zero
        /// sums.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje"))
                {
                    return "Błąd";
                }



                string zapytanie = "";
                int dni_int = 0;

                // dni is converted by zmr.varlong, so "-1" means yesterday. The same date is
                // passed as both bounds to zmr.Dat, so the range covers one day.
                dni_int = zmr.varlong(dni);
                // loadedgrp is a condition fragment for p.ID_GRPROD from zms.SYS_WAR_grpr. It is
                // appended inside each subquery and, after "dz." is mapped to "p.", to the outer
                // WHERE.
                string loadedgrp = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));


                zapytanie = $@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(isnull(
                         (select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{zmr.ReplaceAmrykany(sklep_skrot)}'),0)
                                        and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_int), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_int))}
                                        {loadedgrp}
                         )
                        ,0) as nvarchar),'.000000','') as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0";
                
                // This repeats the sum subquery from the SELECT as a filter, since the ilosc alias
                // cannot be used in WHERE.
                if (!tryb.ToLower().Equals("całość")) { zapytanie += $@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{zmr.ReplaceAmrykany(sklep_skrot)}'),0)
                                        and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dni_int), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dni_int))}
                                        {loadedgrp}
                         ),0) <>0
                        ";}
                zapytanie += loadedgrp.Replace("dz.", "p.");
                zapytanie += $@"
                        order by p.prod_numer_id";



                // prod_nazwa_id is listed last, unlike in the SELECT, which sets its place in the
                // returned text.
                string[] zwracane_dane_z_pytania = { "prod_id", "prod_naz_skrot", "ilosc","prod_nazwa_id" };
                string zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, zwracane_dane_z_pytania, "#", "!@$!");
                return zwrot;


            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Returns "ok", or a message with the earliest time an order may be entered. The time is
        /// the shop's closing hour for the day type minus a lead time read from the program setup
        /// key psp987.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_zam(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr, string dzienYYYYMMDD)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                //mk_czy_moge_wpr_zam:dzienYYYYMMDD:2022/07/29
                DateTime dzień;
                // An empty date means today. Slashes and dashes are removed first, so
                // "2022/07/29", the form shown in the comment above, becomes "20220729" before
                // parsing.
                if (dzienYYYYMMDD.Equals(""))
                {
                    dzień = DateTime.Today.Date;
                }
                else
                {
                    dzień = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD.Replace("/", "").Replace("-", ""));
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:dzień:" + dzień);
                string zapytanie = "select top 1 ";
                // The day type chooses the column: "n" reads otwarty_nie_do, "so" reads
                // otwarty_sob_do, and every other day reads otwarty_tyd_do.
                if (zmr.dzieńTyg(dzień).Equals("n"))
                {
                    zapytanie += $@"otwarty_nie_do";
                }else if (zmr.dzieńTyg(dzień).Equals("so"))
                {
                    zapytanie += $@"otwarty_sob_do";
                }
                else
                {
                    zapytanie += $@"otwarty_tyd_do";
                }
                zapytanie += $@" as godzdo FROM KONTRAHENCI_Parametry AS kpz ";
                zapytanie += @" where konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '" + zmr.ReplaceAmrykany(sklep_skrot) + @"'),0)";
                string[] ZD = { "godzdo" };
                string tmp = pb1.SQL_SelectStr(user, g, idurzadzenia, zapytanie, ZD, "", "");

                // When the shop has no parameters row, or an empty closing value, there is no
                // restriction and "ok" is returned.
                if (tmp.Equals(""))
                {
                    return "ok";
                }

                string psetupzd = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia,"psp987").ToString().Trim();
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:psp987:" + psetupzd);

                // zmr.str2time puts the closing time on DateTime.Now, so the cutoff is computed
                // for today even when dzień is another day; dzień only picks the column.
                DateTime zamknięcie = zmr.str2time(DateTime.Now,tmp);
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:zamknięcie:" + zamknięcie);

                //sprawdzam o która godzina, cze już można wprowadzać zamówienia.
                string[] arrtime = psetupzd.Split(new string[] { ":" }, StringSplitOptions.None);
                int godzina = zmr.varlong(arrtime[0]);
                DateTime mozliwe;
                if (arrtime.Count() > 1)
                {
                    int minuta = zmr.varlong(arrtime[1]);
                    mozliwe = zamknięcie.AddHours(-godzina).AddMinutes(-minuta);
                }
                else
                {
                    mozliwe = zamknięcie.AddHours(-godzina);
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr_zam:kiedy:" + mozliwe);


                if (DateTime.Now >= mozliwe)
                {
                    return "ok";
                }
                else
                {
                    // Hour and Minute are joined without padding, so 17:05 is shown as "17:5".
                    return "zamówienie można wprowadzać od godziny:" + mozliwe.Hour + ":" + mozliwe.Minute;
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr_zam:" + ex.ToString());
                return "Błąd:" + ex.ToString();
            }

        }

    }
}
