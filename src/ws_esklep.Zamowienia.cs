/*
 * Serves order-related web methods of ws_esklep that a device client calls with user, g and
 * idurzadzenia. The methods look up a customer's record, list orders by date, list order lines,
 * check for templates or existing orders, and create new order headers. Each method first passes
 * those three values and its own name to pb1.IsTokenOkIU, and returns "Błąd" when that check
 * fails. SQL text is built with string.Format: customer and group text goes through
 * zmr.ReplaceAmrykany, and zmr.Dat builds the date conditions. The query runs through pb1, and the
 * result comes back as a string; errors are logged through pb1.dologuBłądIU and mapped to "Błąd",
 * or to "!pusta!" in the jest_ methods, so callers must treat these words as status values.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.Data.SqlClient;


namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        





        /// <summary>
        /// Returns the KartotekaKH value of a KONTRAHENCI row whose KONH_NAZ_SKROT equals
        /// konh_skrot; the trailing two arguments to pb1.SQL_SelectStr_pusta are empty strings
        /// here, where the list methods below pass "#" and "!@$!".
        /// </summary>
        [WebMethod]
        public string SYS_katoteka_kontrahenta(string user, string g, string idurzadzenia, string konh_skrot)
        {
            try
            {
                // The check happens inside the try, so an exception thrown by the token check
                // itself is logged and answered with "Błąd" like any query failure.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "SYS_katoteka_kontrahenta")) return "Błąd";
                // konh_skrot goes through zmr.ReplaceAmrykany before being placed between the
                // quotes; TOP 1 without ORDER BY means that when several rows share the shortcut,
                // only one of them is returned.
                string syntax1 = string.Format(@"SELECT TOP 1 KartotekaKH from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'",
                                                        zmr.ReplaceAmrykany(konh_skrot));

                // The single entry names the one column the SELECT produces.
                string[] zap1 = { "KartotekaKH" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, syntax1, zap1, "", "");
            }
            catch (Exception ex)
            {
                // Any exception while building or running the query is logged with its full text
                // and turned into the reply "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Passes straight through to zms.SYS_rodzaj_z_ID_urzadzenia; this method adds no token
        /// check or try block of its own.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        /// <summary>
        /// Passes straight through to zms.SYS_Wersja with no token check or error handling added
        /// here.
        /// </summary>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }





        /// <summary>
        /// Returns up to 20 orders (zam_id and data) of the customer named by sklep_skrot within
        /// the range oddnia to dodnia, newest first; both bounds arrive as text and are read by
        /// zmr.ToDateTimeMMDDYYYY.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta")) return "Błąd";

                // The raw text and the parsed value of each date are both logged, so the log shows
                // how each string sent by the device was read.
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                // '/', ':' and ',' are the separator characters given to the parser; the same set
                // is used for dodnia below and for dzien in Zamowienia_Lista_pozycje_dta.
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + ODdnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + DOdnia.ToString());


                // isnull turns an unknown shortcut into konh_id 0, so a missing customer raises no
                // error and the query matches only orders stored with konh_id 0. Slot {1} receives
                // the whole date condition from zmr.Dat over D.DATA, and TOP 20 with order by
                // d.data desc keeps the twenty newest orders in range.
                string syntax1 = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
                                        zmr.ReplaceAmrykany(sklep_skrot),
                                        zmr.Dat(user, g, idurzadzenia, ODdnia, "D.DATA", DOdnia));

                // Both column names match the SELECT list and the order in which the columns are
                // requested.
                string[] zap1 = { "zam_id", "data" };
                // "#" and "!@$!" are passed together with the column list; all four list methods
                // in this file use the same pair.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, syntax1, zap1, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Runs the same query as Zamowienia_Lista_Dta, but over a fixed window that ends at
        /// DateTime.Today on the server and starts 250 days earlier. No dates are read from the
        /// client, so there is no date text that could fail to parse.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista")) return "Błąd";
                string syntax1 = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
                                        zmr.ReplaceAmrykany(sklep_skrot),
                                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "D.DATA", DateTime.Today));

                // Same columns and the same "#" and "!@$!" arguments as Zamowienia_Lista_Dta.
                string[] zap1 = { "zam_id", "data" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, syntax1, zap1, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns one row per product that has prod_on and ACT_mobile_sklep non-zero and whose
        /// zmi.CzyProdukujemyStrSW expression for the day evaluates to 0, together with what the
        /// named shop ordered of it on that one day.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia, string sklep_skrot, string dzien)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta")) return "Błąd";

                // dzien is read with the same MMDDYYYY parser and separators as the list methods,
                // and both its raw and parsed forms are logged.
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + ODdnia.ToString());

                // Slot {0} is the shop shortcut and slot {1} is the zmi.CzyProdukujemyStrSW
                // expression built for alias p. Slot {2} is the zmr.Dat condition on Dz.DATA with
                // ODdnia as both bounds, so the sums cover a single day. ilosc1 and ilosc2 add up
                // every order line of that shop and product; with no lines the sum is NULL and the
                // column stays empty rather than 0. Removing '.000000' makes whole values print
                // bare, so 4.000000 becomes 4 while 4.500000 is left as is.
                string syntax1 = string.Format(@"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,(select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         inner join produkty as p2 on dzz.prod_id=p2.prod_id
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}) as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 
                         from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                         inner join [dok_zam_komentarze] as dzk on dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_Poz=dzz.id_Poz 
                         inner join kontrahenci as s on dz.konh_id = s.konh_id 
                         inner join produkty as p2 on dzz.prod_id=p2.prod_id
                         where s.[konh_naz_skrot] = '{0}'  and dzz.prod_id=p.prod_id
                         and {2}) as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, ODdnia, "p"),
                            zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.DATA", ODdnia));

                // id_poz is the constant 0 and sys_op an empty string, so these rows share their
                // column names with Zamowienia_Lista_pozycje. zap1 is identical in both methods
                // and lists opis before sys_op, the reverse of the SELECT order.
                string[] zap1 = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, syntax1, zap1, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the lines of one order zam_id, sorted by product short name, but only when that
        /// order belongs to the customer named by sklep_skrot.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string zam_id)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje")) return "Błąd";

                long zamId;
                // A zam_id that is not a number leaves zamId at 0, so the condition becomes
                // dz.zam_id=0; only the parsed number, not the raw text, is placed in the query.
                long.TryParse(zam_id, out zamId);

                // Unlike the _dta variant, quantities are per line with no sum, and id_poz is the
                // real line number. opis is the first comment matching that order, product and
                // line, or NULL when there is none.
                string syntax1 = string.Format(@"SELECT 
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
                        and dz.zam_id={1}
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot",
                                        zmr.ReplaceAmrykany(sklep_skrot),
                                        zamId);

                string[] zap1 = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, syntax1, zap1, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }







        /// <summary>
        /// Reports whether an active template exists in dok_zam_szablony for the customer, the
        /// holiday flag and the day that lies dniZam days after today. It returns "ok" when one
        /// exists, and "!pusta!" when none does or on any error. The token check sits before the
        /// try, so an exception from it is not turned into "!pusta!".
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon")) return "Błąd";
            try
            {
                int dzien = 0;

                // dniZam is a day offset read by zmr.varlong; "2", for example, targets the day
                // after tomorrow. That day is converted by zmi.Conver_Szablony with "0", and the
                // result is compared with dz.dzien as quoted text.
                dzien = zmr.varlong(dniZam);

                int swiateczne;
                // If czyswiateczne is not an integer, TryParse leaves swiateczne at 0, so the
                // query then looks for templates with czyswiateczne = 0.
                int.TryParse(czyswiateczne, out swiateczne);

                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
                // zms.SYS_WAR_grpr turns GrupaProd into a condition on dz.ID_GRPROD, which is
                // inserted unchanged at {4} after the fixed conditions.
                string syntax_grprod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // The template type must equal the id_rodzaju_szablonu from the customer's first
                // kontrahenci_parametry row; a customer with no such row, or an unknown shortcut
                // through the outer isnull, is compared with 0.
                string syntax = String.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ", zmr.ReplaceAmrykany(Sklep_skr),
                    "",
                     zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dzien), "0"),
                    "",
                    syntax_grprod,
                    swiateczne);



                string[] testy = { "ok" };

                string[] rezultat = pb1.SQL_Select(user, g, idurzadzenia, syntax, testy);

                // rezultat[0] is read inside its own try, so an empty result array, which throws
                // on indexing, gets its own log text; both handlers still answer "!pusta!".
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + rezultat[0]);
                    // An empty first value means no template matched.
                    if (!rezultat[0].Equals(""))
                        return rezultat[0];

                    return "!pusta!";
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_Szablon:" + ex.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + ex.ToString());
                return "!pusta!";
            }
        }



        /// <summary>
        /// Looks for an existing order of the customer on the day given as YYYYMMDD text, limited
        /// by product group and by the SYS_WAR_swia condition built from rodzajzam. It returns that
        /// order's zam_id or "!pusta!".
        /// </summary>
        [WebMethod]
        public string jest_zam_wg_daty(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string rodzajzam, string ZRODLO_IMPORTU)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam_wg_daty")) return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam_wg_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // zmr.ToDateTimeYYYYMMDD reads the day; only its Date part is used in the
                // condition below.
                DateTime dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                pb1.dologuIU(user, g, idurzadzenia, "jest_zam_wg_daty:" + Sklep_skr);
                string syntax_grprod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                // The holiday condition is appended to the group condition, so both go in together
                // at {1}, after the zmr.Dat condition at {2}, which has the same day as both
                // bounds.
                syntax_grprod = syntax_grprod + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));


                string syntax = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ", zmr.ReplaceAmrykany(Sklep_skr),
                        syntax_grprod,
                        zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date),
                        "");


                // When the setup value read for "psp2000!" is "1", the order must also have the
                // given ZRODLO_IMPORTU; otherwise orders from any source match. The clause is
                // appended after the formatted text, so it ends the WHERE list.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!").Equals("1"))
                    syntax = syntax + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";

                string[] testy = { "zam_id" };

                string[] rezultat = pb1.SQL_Select(user, g, idurzadzenia, syntax, testy);

                try
                {
                    // An empty result array throws on indexing and is answered with "!pusta!" by
                    // the inner handler.
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam_wg_daty:" + rezultat[0]);
                    if (!rezultat[0].Equals(""))
                        return rezultat[0];

                    return "!pusta!";
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_zam_wg_daty:" + ex.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam_wg_daty:" + ex.ToString());
                return "!pusta!";
            }
        }



        /// <summary>
        /// Runs the same check as jest_zam_wg_daty, but the day is today plus dniZam days on the
        /// server clock rather than a date sent by the client; "0" checks today and "1" tomorrow.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string rodzajzam, string ZRODLO_IMPORTU)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam")) return "Błąd";
            try
            {
                int dzien = 0;

                dzien = zmr.varlong(dniZam);
                
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
                string syntax_grprod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                syntax_grprod = syntax_grprod + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));


                string syntax = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ", zmr.ReplaceAmrykany(Sklep_skr),
                        syntax_grprod,
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzien), "Dz.data", DateTime.Today.AddDays(dzien)),
                        "");


                // The same optional import-source filter as in jest_zam_wg_daty, under the same
                // setup key.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!").Equals("1"))
                    syntax = syntax + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";

                string[] testy = { "zam_id" };

                string[] rezultat = pb1.SQL_Select(user, g, idurzadzenia, syntax, testy);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + rezultat[0]);
                    if (!rezultat[0].Equals(""))
                        return rezultat[0];

                    return "!pusta!";
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_zam:" + ex.ToString());
                    return "!pusta!";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + ex.ToString());
                return "!pusta!";
            }
        }




        /// <summary>
        /// Creates an order header for the customer on today plus dniZam days unless a matching one
        /// already exists, then adds a driver row and returns the order id. It matches orders the
        /// same way jest_zam does, so a second call for the same day, group and kind returns the
        /// existing zam_id instead of inserting again.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string rodzajzam, string ZRODLO_IMPORTU)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam")) return "Błąd";
            try
            {
                int dzien = 0;
                dzien = zmr.varlong(dniZam);

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                string syntax_grprod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                syntax_grprod = syntax_grprod + zms.SYS_WAR_swia(user, g, idurzadzenia,"dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));

                // rodzajZam is what zms.SYS_RodZamID returns for rodzajzam, written unquoted into
                // czyswiateczne of the new row. The duplicate check above instead uses the
                // SYS_WAR_swia condition built from the same input.
                string rodzajZam = zms.SYS_RodZamID(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));

                string syntax = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        ", zmr.ReplaceAmrykany(Sklep_skr),
                        syntax_grprod,
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzien), "Dz.data", DateTime.Today.AddDays(dzien)),
                        "");


                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!").Equals("1"))
                    syntax = syntax + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";

                string[] testy = { "zam_id" };

                string[] rezultat = pb1.SQL_Select(user, g, idurzadzenia, syntax, testy);
                try
                {
                    // When the lookup throws or returns an empty value, execution goes on to the
                    // driver lookup and the insert.
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + rezultat[0]);
                    if (!rezultat[0].Equals("")) return rezultat[0];
                }
                catch (Exception ex)
                { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString()); }


                string kod_kierowcy = "";

                // The driver is the first kier_id1 in kontrahenci_kierowcy for this customer with
                // an empty SZABLON and wyjazd 0. syntax_grprod is reused here, so its dz.ID_GRPROD
                // and dz.czyswiateczne conditions apply to kontrahenci_kierowcy through the alias
                // dz.
                string syntax_kierowca = String.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr),
                                        syntax_grprod
                                        );

                string[] zap2 = { "kier_id1" };
                string[] kierowcy = pb1.SQL_Select(user, g, idurzadzenia, syntax_kierowca, zap2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kod_kierowcy);
                    // When no driver row exists, indexing either throws or yields an empty string;
                    // in both cases kod_kierowcy ends up empty.
                    kod_kierowcy = kierowcy[0];
                }
                catch (Exception ex)
                { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString()); }


                string Inserty = "";
                // The new header gets the server's current date and time shifted by dzien days;
                // dniZam "2", for example, gives DATEADD(day, 2, getdate()). It also gets
                // STATUS_ID 1, the ID_GRPROD whose Grupa_w_Zam equals GrupaProd (0 if none) and
                // the quoted import source. tryb is 3 when the customer has DOKRODZ_ID 4, and 1
                // otherwise.
                Inserty = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )",
                    zmr.ReplaceAmrykany(Sklep_skr),
                    zmr.ReplaceAmrykany(Status),
                    dzien,
                    zmr.ReplaceAmrykany(GrupaProd),
                    rodzajZam,
                    "'" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'");

                // Only the reply "wykonano" counts as success; any other reply from
                // pb1.WykonajIIN_pusta is returned to the client unchanged, and no driver row is
                // written.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, Inserty);
                if (wynik.Equals("wykonano"))
                {
                    // The new id is read back by import source, customer and the group and holiday
                    // conditions, and the highest matching ZAM_ID is taken as the order just
                    // inserted.
                    string syntax4 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'" + " and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(Sklep_skr) + "'),0)");
                    syntax4 = syntax4 + syntax_grprod;
                    syntax4 = syntax4 + string.Format("order by ZAM_ID desc");
                    string[] zap4 = { "ZAM_ID" };
                    string[] zap5 = pb1.SQL_Select(user, g, idurzadzenia, syntax4, zap4);
                    try
                    {
                        string ZAM_ID = zap5[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + ZAM_ID);

                        // An empty code becomes 0 so the unquoted value below still forms a number
                        // in the insert.
                        if (kod_kierowcy.Equals("")) kod_kierowcy = "0";

                        // All eight driver columns receive the same code, with wyjazd 0.
                        string syntax5 = string.Format(@"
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
                                        )",
                            ZAM_ID,
                            zmr.ReplaceAmrykany(kod_kierowcy));
                        // The reply of this insert is not inspected; the order id is returned
                        // either way.
                        pb1.WykonajIIN_pusta(user, g, idurzadzenia, syntax5);

                        return ZAM_ID;
                    }
                    catch (Exception ex)
                    {
                        // An empty read-back array throws on indexing and ends here with "Błąd",
                        // even though the header insert itself succeeded.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }

                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + ex.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// Like mk_Dodaj_zam, but for an explicit day in YYYYMMDD form and a numeric czyswiateczne
        /// flag. It writes no driver row, and returns "!pusta!" when the new id is read back as an
        /// empty value.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne, string ZRODLO_IMPORTU)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw")) return "Błąd";

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                int swiateczne;
                // A non-numeric czyswiateczne leaves swiateczne at 0, and that 0 is used both in
                // the duplicate check and in the inserted row.
                int.TryParse(czyswiateczne, out swiateczne);
         
                string syntax_grprod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // The duplicate check compares czyswiateczne directly with the number at {3}
                // instead of using a SYS_WAR_swia condition.
                string syntax = String.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ", zmr.ReplaceAmrykany(Sklep_skr),
                        syntax_grprod,
                        zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date),
                        swiateczne);


                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!").Equals("1"))
                    syntax = syntax + " and ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";

                string[] testy = { "zam_id" };

                string[] rezultat = pb1.SQL_Select(user, g, idurzadzenia, syntax, testy);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + rezultat[0]);
                    // A matching order stops here and its id is returned; otherwise the insert
                    // follows.
                    if (!rezultat[0].Equals("")) return rezultat[0];
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }

                string Inserty = "";
                // The date is written as the full "yyyy-MM-dd HH:mm:ss" text of the parsed day, so
                // the stored time is whatever time part the parser returned, not the server clock
                // as in mk_Dodaj_zam. czyswiateczne gets swiateczne directly.
                Inserty = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )",
                    zmr.ReplaceAmrykany(Sklep_skr),
                    zmr.ReplaceAmrykany(Status),
                    dzien.ToString("yyyy-MM-dd HH:mm:ss"),
                    zmr.ReplaceAmrykany(GrupaProd),
                    swiateczne,
                    "'" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'");
                
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, Inserty);
                if (wynik.Equals("wykonano"))
                {
                    // The read-back filters by source, customer and group condition only;
                    // czyswiateczne is not part of it, so the highest ZAM_ID for those filters is
                    // taken whatever its flag.
                    string syntax4 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where  ZRODLO_IMPORTU='" + zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'" + " and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(Sklep_skr) + "'),0)");
                    syntax4 = syntax4 + syntax_grprod;
                    syntax4 = syntax4 + string.Format("order by ZAM_ID desc");
                    string[] zap4 = { "ZAM_ID" };
                    string[] zap5 = pb1.SQL_Select(user, g, idurzadzenia, syntax4, zap4);
                    try
                    {
                        string ZAM_ID = zap5[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_sq:" + ZAM_ID);

                        // An empty id is reported as "!pusta!" rather than as an empty string.
                        if (ZAM_ID.Equals(""))
                            ZAM_ID = "!pusta!";

                        return ZAM_ID;
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                    return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_sw:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
