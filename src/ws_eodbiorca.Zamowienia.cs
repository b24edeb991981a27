/*
 * Exposes web methods that let a caller list a customer's orders, list order lines, check whether
 * an order or order template exists for a day, and create an order header. Each order method first
 * answers "Brak init" while the dokdok field is an empty string. It then asks pb1.IsTokenOkIU
 * about the caller under its own method name and answers "Błąd" on a false result. Queries are
 * built as text with string.Format, with client strings passed through zmr.ReplaceAmrykany and the
 * customer found by KONH_NAZ_SKROT; each method returns one string. The three create methods first
 * run the same lookup as jest_zam and return any existing order id; otherwise they insert into
 * dok_zam and read back the highest ZAM_ID for the customer and group.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Services.Description;


namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Forwards to zms.SYS_rodzaj_z_ID_urzadzenia with no dokdok or token check in this method,
        /// so whatever the callee returns goes straight back to the caller.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        /// <summary>
        /// Same pass-through shape as the method above: no init or token check here, and the zms
        /// result is returned as is.
        /// </summary>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }

        /// <summary>
        /// Lists up to 20 orders of one customer within a caller-given date range, newest first.
        /// Both dates arrive as text and are parsed by zmr.ToDateTimeMMDDYYYY with '/', ':' and ','
        /// as arguments. A parse failure throws inside the try and ends in the catch below, which
        /// answers "Błąd".
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            // The init guard runs before the token check, so while dokdok is an empty string no
            // database work happens and the caller gets "Brak init". Every order method in this
            // file opens with this same guard.
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                // A false answer returns "Błąd" without any log entry from this method.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                // Both the raw text and the parsed value of each date are logged. A wrong
                // month/day order then shows up as a mismatch between the two log lines.
                DateTime oddnia_data = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + oddnia_data.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                DateTime dodnia_data = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + dodnia_data.ToString());

                // isnull turns an unknown short name into konh_id 0, so such a name matches only
                // orders stored with konh_id 0 rather than raising an error. {1} is the date
                // condition that zmr.Dat builds for column D.DATA from the two parsed dates.
                string query = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc"
                                                        , zmr.ReplaceAmrykany(sklep_skrot)
                                                        , zmr.Dat(user, g, idurzadzenia, oddnia_data, "D.DATA", dodnia_data));
                // Lists the same two aliases as the SELECT above; the same two marker strings are
                // passed by every list method in this file.
                string[] ColumnNames = { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, ColumnNames, "#", "!@$!");
            }
            catch (Exception exx)
            {
                // Any exception, such as a date parse failure or a query error, is logged with its
                // full text and answered with "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + exx.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same query as Zamowienia_Lista_Dta, but the window is fixed on the server: from 250 days
        /// before today up to today, still capped at 20 rows. A call made today therefore covers
        /// the current day and the 250 days before it.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista"))
                {
                    return "Błąd";
                }
                // Only the date condition differs from the ranged variant. Both bounds come from
                // DateTime.Today, so the server's clock and time zone decide the window.
                string query = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc"
                                                       , zmr.ReplaceAmrykany(sklep_skrot)
                                                       , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "D.DATA", DateTime.Today));
                string[] ColumnNames = { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, ColumnNames, "#", "!@$!");
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista:" + exx.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns a blank line list for one day. It includes each product with prod_on and
        /// ACT_mobile_sklep both non-zero whose SQL expression from zmi.CzyProdukujemyStrSW, built
        /// for that day and alias p, evaluates to 0. Quantities, sys_op and opis come back as empty
        /// strings and id_poz as 0. The rows carry the same column names as
        /// Zamowienia_Lista_pozycje.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia, string sklep_skrot, string dzien)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta");
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                // dzien is parsed as MM/DD/YYYY text, as in Zamowienia_Lista_Dta. Only the parsed
                // date reaches the query, through the expression in the last string.Format
                // argument.
                DateTime data = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + dzien.ToString());

                // The product label is the short name and prod_nazwa_id joined by a space. Rows
                // come out in prod_numer_id order, not by name as in the stored-lines query.
                string query = string.Format(@"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,'' as ilosc1
                        ,'' as ilosc2
                        ,'' as sys_op
                        ,'' as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id"
                                                       , zmr.ReplaceAmrykany(sklep_skrot)
                                                       , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, data, "p"));
                // Uses the same column list as Zamowienia_Lista_pozycje, so both methods produce
                // the same column set.
                string[] ColumnNames = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, ColumnNames, "#", "!@$!");
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + exx.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the stored lines of one order. The order id and the customer short name must
        /// both match, so an id that belongs to another customer gives no rows.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string zam_id)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje"))
                {
                    return "Błąd";
                }
                // Quantities are rounded to 3 places, cast to nvarchar and stripped of a trailing
                // '.000000', so text '5.000000' is sent as '5' while '2.500000' keeps its
                // decimals. opis is the TEKST1 of the first comment row that matches order,
                // product and line id, and it is NULL when there is none.
                string query = string.Format(@"SELECT 
                        dzz.prod_id
                        ,dzz.id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(round((dzz.ilosc2),3) as nvarchar),'.000000','') as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 from [dok_zam_komentarze] as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id  and dzk.id_Poz=dzz.id_Poz ) as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join kontrahenci as s on dz.konh_id = s.konh_id 
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where s.[konh_naz_skrot] = '{0}' 
                        and dz.zam_id='{1}'
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(zam_id));
                string[] ColumnNames = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, query, ColumnNames, "#", "!@$!");
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + exx.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Answers "ok" when an active order template exists for the customer, the czyswiateczne
        /// value, the product group and the day reached by adding dniZam days to today; otherwise
        /// it answers "!pusta!". The template kind must equal the customer's id_rodzaju_szablonu
        /// from kontrahenci_parametry, or 0 when the customer has no such row.
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // Here the token check sits outside the try, so an exception thrown by IsTokenOkIU is
            // not turned into "!pusta!" by this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon"))
            {
                return "Błąd";
            }
            try
            {
                // dniZam is a day offset converted by zmr.varlong. For example, if it yields 1,
                // the template day is computed from tomorrow's date.
                int dnizam = 0;
                dnizam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
                // grup is the product-group condition that zms.SYS_WAR_grpr builds for column
                // dz.ID_GRPROD. It is placed after the other conditions with no connecting
                // keyword, so whatever joins it to them must come from the text SYS_WAR_grpr
                // returns.
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, @"dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                // dz.dzien is compared with the value zmi.Conver_Szablony makes from the target
                // date. The match therefore uses that converted form rather than the date itself.
                string query = string.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = '{5}'
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ", zmr.ReplaceAmrykany(Sklep_skr), "", zmi.Conver_Szablony(user, g, idurzadzenia, (System.DateTime.Today.AddDays(dnizam)), "0"), "", grup, zmr.ReplaceAmrykany(czyswiateczne));
                string[] ColumnNames = new string[] { "ok" };
                // Element 0 is read inside its own try. If the returned array has no element, the
                // index throws and the inner catch answers "!pusta!".
                string[] WynikQuery = pb1.SQL_Select(user, g, idurzadzenia, query, ColumnNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + WynikQuery[0]);
                    // An empty first value and every failure both end in "!pusta!". The answer
                    // alone therefore cannot tell a missing template from a query error.
                    if (WynikQuery[0] != "")
                    {
                        return WynikQuery[0];
                    }
                    else
                    {
                        return "!pusta!";
                    }
                }
                catch (Exception ex)
                {

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_Szablon:" + ex.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + exx.ToString());
                return "!pusta!";
            }
        }

        /// <summary>
        /// Looks up an existing order for the customer, product group and czyswiateczne value on
        /// the single day today plus dniZam. It returns that zam_id, or "!pusta!" when there is
        /// none. The same lookup opens all three mk_Dodaj_zam methods.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam"))
            {
                return "Błąd";
            }
            try
            {
                int dnizam = 0;
                dnizam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, @"dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string query = "";
                // zmr.Dat gets the same date as both bounds, so the condition covers one day on
                // Dz.data. {1} is the group condition, placed right after it.
                query = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        ", zmr.ReplaceAmrykany(Sklep_skr), grup, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnizam), "Dz.data", System.DateTime.Today.AddDays(dnizam)), zmr.ReplaceAmrykany(czyswiateczne));

                string[] ColumnNames = new string[] { "zam_id" };
                string[] WynikQuery = pb1.SQL_Select(user, g, idurzadzenia, query, ColumnNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + WynikQuery[0]);
                    // An empty first value means no order matched. Failures in either try also
                    // give "!pusta!"; after the token check this method never answers "Błąd".
                    if (WynikQuery[0] != "")
                    {
                        return WynikQuery[0];
                    }
                    else
                    {
                        return "!pusta!";
                    }
                }
                catch (Exception ex)
                {

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_zam:" + ex.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + exx.ToString());
                return "!pusta!";
            }
        }
        /// <summary>
        /// Creates an order header for today plus dniZam days unless one already exists, then
        /// attaches a driver row. The steps run in this order: existence check, driver lookup,
        /// insert into dok_zam, read-back of the new id, insert into dok_zam_kierowcy, and return
        /// of the id.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam"))
            {
                return "Błąd";
            }
            try
            {
                int dnizam = 0;
                dnizam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, @"dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string query = "";
                // Same lookup as jest_zam. A found id is returned at once, so repeating the call
                // for the same customer, group, day and czyswiateczne value does not add a second
                // order.
                query = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        ", zmr.ReplaceAmrykany(Sklep_skr), grup, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnizam), "Dz.data", System.DateTime.Today.AddDays(dnizam)), zmr.ReplaceAmrykany(czyswiateczne));

                string[] ColumnNames = new string[] { "zam_id" };
                string[] WynikQuery = pb1.SQL_Select(user, g, idurzadzenia, query, ColumnNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + WynikQuery[0]);
                    if (WynikQuery[0] != "")
                    {
                        return WynikQuery[0];
                    }
                }
                catch (Exception ex)
                {
                    // A failed read of the lookup result is only logged, and control falls through
                    // to creating a new order.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                string kier = "";


                // Picks the first kier_id1 from kontrahenci_kierowcy for the customer where
                // SZABLON is empty and wyjazd is 0, narrowed by the same group condition. With no
                // such row, kier stays empty, and any index failure is logged by the catch below.
                string query1 = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr), grup);

                string[] ColumnNames1 = new string[] { "kier_id1" };
                string[] WynikQuery1 = pb1.SQL_Select(user, g, idurzadzenia, query1, ColumnNames1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kier);
                    kier = WynikQuery1[0];
                }
                catch (Exception fgh)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + fgh.ToString());
                }
                string query3 = "";
                // The date is DATEADD on the database server's getdate(), so it carries the
                // server's current time of day; the existence check above uses only the day.
                // STATUS_ID is fixed at 1. ID_GRPROD is the group whose Grupa_w_Zam equals
                // GrupaProd, or 0. tryb is 3 when the customer row has DOKRODZ_ID 4 and 1
                // otherwise, via isnull over "select top 1 3". For user u1 on device D7,
                // ZRODLO_IMPORTU is 'DZ1:user:u1urz:D7'.
                query3 = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,'{4}'
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dnizam, zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ1:user:" + zmr.ReplaceAmrykany(user) + @"urz:" + zmr.ReplaceAmrykany(idurzadzenia) + @"'");

                // Only the answer "wykonano" leads on to the read-back. Any other answer from
                // WykonajIIN_pusta is returned to the caller, with empty text replaced by
                // "!pusta!".
                string WynikQuery3 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, query3);
                if (WynikQuery3.Equals("wykonano"))
                {

                    string query2 = "";
                    // The new order is taken to be the highest ZAM_ID for this customer under the
                    // appended group condition. The three pieces of query2 are joined with no
                    // added spaces.
                    query2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    query2 += grup;
                    query2 += string.Format(@"order by ZAM_ID desc");
                    string[] ColumnNames2 = new string[] { "ZAM_ID" };
                    string[] WynikQuery2 = pb1.SQL_Select(user, g, idurzadzenia, query2, ColumnNames2);
                    try
                    {
                        string zam = WynikQuery2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + zam);

                        string wynikQuery4;
                        // The one driver id found earlier, converted by zmr.varlong, fills all
                        // eight kier_id slots. wyjazd is 0, the same value the driver lookup
                        // filtered on.
                        string query4 = string.Format(@"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )", zam, zmr.varlong(kier));
                        wynikQuery4 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, query4);
                        // An empty id read back is sent as "!pusta!", so this path never returns
                        // an empty string.
                        if (zam.Equals(""))
                        {
                            zam = "!pusta!";
                        }
                        return zam;

                    }
                    catch (Exception e22)
                    {
                        // If the read-back or the driver insert throws, the header already
                        // inserted stays in dok_zam and the caller gets "Błąd".
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Bład odczytu numeru dodanego dokumentu (1029a):" + e22.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (WynikQuery3 == "")
                    {
                        WynikQuery3 = "!pusta!";
                    }
                    return WynikQuery3;
                }
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + exx.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same create flow as mk_Dodaj_zam, but for a caller-given day in MM/DD/YYYY text instead
        /// of an offset. It has no driver lookup and writes no dok_zam_kierowcy row.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzien, string czyswiateczne)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzien);
                // The parsed date bounds both sides of the existence check and is also written
                // into the insert. A parse failure throws inside the try and is answered with
                // "Błąd".
                DateTime dzienn = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + dzien.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, @"dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string query = "";
                query = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        ", zmr.ReplaceAmrykany(Sklep_skr), grup, zmr.Dat(user, g, idurzadzenia, dzienn, "Dz.data", dzienn), zmr.ReplaceAmrykany(czyswiateczne));

                string[] ColumnNames = new string[] { "zam_id" };
                string[] WynikQuery = pb1.SQL_Select(user, g, idurzadzenia, query, ColumnNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + WynikQuery[0]);
                    if (WynikQuery[0] != "")
                    {
                        return WynikQuery[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                string query3 = "";
                // data is written as a 'yyyy-MM-dd HH:mm:ss' literal from the parsed value, so the
                // stored time is whatever time the parse produced rather than the server clock.
                // ZRODLO_IMPORTU starts with 'DZ2' instead of 'DZ1'. STATUS_ID, ID_GRPROD and tryb
                // follow the same rules as in mk_Dodaj_zam.
                query3 = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,'{4}'
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzienn.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ2:user:" + zmr.ReplaceAmrykany(user) + @"urz:" + zmr.ReplaceAmrykany(idurzadzenia) + @"'");

                string WynikQuery3 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, query3);
                if (WynikQuery3.Equals("wykonano"))
                {

                    string query2 = "";
                    // Read-back is the same highest-ZAM_ID query as in mk_Dodaj_zam, and it has
                    // the same reliance on the group condition text.
                    query2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    query2 += grup;
                    query2 += string.Format(@"order by ZAM_ID desc");
                    string[] ColumnNames2 = new string[] { "ZAM_ID" };
                    string[] WynikQuery2 = pb1.SQL_Select(user, g, idurzadzenia, query2, ColumnNames2);
                    try
                    {
                        string zam = WynikQuery2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + zam);
                        if (zam.Equals(""))
                        {
                            zam = "!pusta!";
                        }
                        return zam;
                    }
                    catch (Exception e22)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e22.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // A failed insert returns the text from WykonajIIN_pusta as is, or "!pusta!"
                    // when that text is empty.
                    if (WynikQuery3 == "")
                    {
                        WynikQuery3 = "!pusta!";
                    }
                    return WynikQuery3;
                }
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + exx.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Third create variant: the day comes as YYYYMMDD text parsed by zmr.ToDateTimeYYYYMMDD.
        /// The existence check uses only its Date part, while the insert writes the full parsed
        /// value, and ZRODLO_IMPORTU starts with 'DZ_sw'. Like mk_Dodaj_zam_dta, it adds no driver
        /// row. Its log lines use the "mk_Dodaj_zam:" prefix, so they mix in the log with entries
        /// from mk_Dodaj_zam.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne)
        {
            if (dokdok == "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // Any exception from this parse is caught by the outer catch and answered with
                // "Błąd".
                DateTime dzienn = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, @"dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string query = "";
                query = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        ", zmr.ReplaceAmrykany(Sklep_skr), grup, zmr.Dat(user, g, idurzadzenia, dzienn.Date, "Dz.data", dzienn.Date), zmr.ReplaceAmrykany(czyswiateczne));

                string[] ColumnNames = new string[] { "zam_id" };
                string[] WynikQuery = pb1.SQL_Select(user, g, idurzadzenia, query, ColumnNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + WynikQuery[0]);
                    if (WynikQuery[0] != "")
                    {
                        return WynikQuery[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                string query3 = "";
                query3 = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,'{4}'
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzienn.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ_sw:user:" + zmr.ReplaceAmrykany(user) + @"urz:" + zmr.ReplaceAmrykany(idurzadzenia) + @"'");

                // From here on the flow matches mk_Dodaj_zam_dta. "wykonano" leads to reading back
                // the highest ZAM_ID, and any other answer is returned, with empty text replaced
                // by "!pusta!".
                string WynikQuery3 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, query3);
                if (WynikQuery3.Equals("wykonano"))
                {

                    string query2 = "";
                    query2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    query2 += grup;
                    query2 += string.Format(@"order by ZAM_ID desc");
                    string[] ColumnNames2 = new string[] { "ZAM_ID" };
                    string[] WynikQuery2 = pb1.SQL_Select(user, g, idurzadzenia, query2, ColumnNames2);
                    try
                    {
                        // An empty id read back becomes "!pusta!". A missing first element throws
                        // and is answered with "Błąd", even though the header insert has already
                        // succeeded.
                        string zam = WynikQuery2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + zam);
                        if (zam.Equals(""))
                        {
                            zam = "!pusta!";
                        }
                        return zam;
                    }
                    catch (Exception e22)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e22.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (WynikQuery3 == "")
                    {
                        WynikQuery3 = "!pusta!";
                    }
                    return WynikQuery3;
                }
            }
            catch (Exception exx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + exx.ToString());
                return "Błąd";
            }
        }
    }
}
