/*
 * Exposes three authenticated web methods that build SQL text for one shop, identified by its
 * short name, run it through pb1.SQL_SelectStr_pusta and return the rows as one string using '#'
 * and '!@$!' as separators. Two methods read holiday orders (czyswiateczne=1) for a day given as
 * YYYYMMDD. The first returns per-product totals, split by whether a recipient name is attached.
 * The second lists the individual lines that carry such a name. The third reads deliveries and
 * their returns from table names the caller supplies, either for a day offset from today or for
 * one delivery number. Each method checks the token first, builds a product-group condition that
 * is used inside the subqueries and again on the outer product query, and returns "Błąd" on a
 * failed check or on any exception.
 */
namespace solmevel
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Services;

    using System.Data.SqlClient;

    /// <summary>
    /// Serwis odpowiedzialny za synchronizację danych Agent &lt;-&gt; BAZA
    /// </summary>
    public partial class ws_esklep : System.Web.Services.WebService
    {
        //--------------mk_Zamowienia-----------------------------
        /// <summary>
        /// Zamowienia, w  tym szablony..
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string tryb,string rodzajzam)
        {
            string retAG;
            try
            {
                // The token check runs before any parsing or logging. A failed check returns the
                // same "Błąd" text as an exception, so a caller cannot tell the two cases apart
                // from the result alone.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW") == false)
                {
                    return "Błąd";
                }
                retAG = "";
                // sqlxAG receives a select over produkty that returns one row per product with
                // prod_on and actSwietaMob both nonzero. Every subquery finds the shop's konh_id
                // by matching konh_naz_skrot with top 1 and falls back to 0 when no contractor has
                // that short name. It also restricts order headers to the day through zmr.Dat on
                // Dz.DATA ({1}) and to the group and order-kind condition ({4}).
                string sqlxAG = "";
                string warunek_grpr;
                // The raw day text is logged before it is parsed, so it appears in the log even
                // when a later step throws and the catch returns "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // Only dzien2.Date is used below, so every date condition in the query is built
                // from this one calendar day.
                DateTime dzien2 = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                // warunek_grpr is SQL text that goes into each order subquery as placeholder {4}
                // and is later appended to the outer query as well. grupaPr passes through
                // zmr.ReplaceAmrykany before it is used.
                warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The order-kind condition built from rodzajzam is concatenated onto the group
                // condition, so it reaches every place where warunek_grpr is inserted, including
                // the outer filter.
                warunek_grpr += zms.SYS_WAR_swiąASO(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                // In the query below, ilosc1 sums holiday order lines that have no comment row
                // with a non-empty OdbiorcaStr1. ilosc2 sums lines whose header odbiorcastr is
                // non-empty or that have such a comment row. Both sums are rounded to 3 places,
                // cast to nvarchar and stripped of a trailing '.000000', so a whole amount
                // rendered as '5.000000' is sent as '5' while '2.500000' stays as it is. The empty
                // and zero columns keep the row layout that the column list expects.
                string userID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                //----------------------------------------------------
                sqlxAG = string.Format(@"SELECT 
                    p.prod_id as prod_id
                    ,p.prod_naz_skrot
                    ,p.prod_nazwa_id
                    ,(select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
								and czyswiateczne=1
								and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ) as ilosc1
					, (select replace(cast(round(sum(dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                    and {1}
                                    {4}
								and czyswiateczne=1
								and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                        ) as ilosc2
                    ,'' as iloscsz
                    ,'' as iloscm7
                    ,'' as iloscs7
                    ,'' as wpisano1
                    ,'' as sprzedarzm7a
                    ,0 as CzyProdukujemy
                    from produkty as p where 1=1
                        and prod_on <> 0 and actSwietaMob <> 0",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.DATA", dzien2.Date),
                        zmi.Conver_Szablony(user, g, idurzadzenia, dzien2.Date,  "0"),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.DATA", dzien2.Date),
                        warunek_grpr,
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.ddout_data_wyst", dzien2.Date),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "usunieto.DATA_DOKUMENTU", dzien2.Date),
                        userID,
                        user,
                        idurzadzenia,
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.ddout_data_wyst", dzien2.Date),
                        zmi.CzyProdukujemyStrSW(user,g,idurzadzenia, dzien2.Date, "p")
                        );
                // tryb is compared after ToLower, so "CAŁOŚĆ" also selects the full list. A null
                // tryb throws and ends in the catch. Without "całość", a product stays only when
                // its order quantity for the day or its active holiday template quantity is
                // nonzero. With "całość", every active holiday product is listed, and the subquery
                // sums are null where nothing was ordered.
                if ((tryb.ToLower().Equals("całość")) == false)
                {
                    // The template sum matches dzien against the text from zmi.Conver_Szablony. It
                    // takes the template kind from the shop's kontrahenci_parametry row, falling
                    // back to 0. Both sums are wrapped in isnull(...,0), so a product with no rows
                    // counts as zero and the <>0 test excludes it instead of yielding an unknown
                    // result.
                    sqlxAG +=string.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc1),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc1),3)  from dok_zam_szablony as dz  
                                where dz.czyswiateczne=1 
                                        and dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.DATA", dzien2.Date),
                        zmi.Conver_Szablony(user, g, idurzadzenia, dzien2.Date, "0"),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.DATA", dzien2.Date),
                        warunek_grpr
                        );
                }
                //-------------------------------------- grupy...

                sqlxAG += warunek_grpr.Replace("dz.", "p.");

                //------------------------------------
                sqlxAG += string.Format(@"
                        order by p.prod_numer_id");
                //-------------------------------------------
                string[] vs = { "prod_id", "prod_naz_skrot" 
                                             , "ilosc1", "ilosc2", "iloscm7", "iloscsz","prod_nazwa_id","iloscs7"
                                             ,"wpisano1","sprzedarzm7a"
                                             ,"CzyProdukujemy"};
                // Before this call the group condition was appended once more with "dz." rewritten
                // to "p.", so it filters the outer product rows, and the rows were ordered by
                // prod_numer_id. vs names the eleven columns handed to the helper together with
                // the field and row separators.
                retAG = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlxAG, vs, "#", "!@$!");
                return retAG;
            }
            catch (Exception e)
            {
                // Any exception, from a null argument, a helper or the database, is logged with
                // its full text, and the client only receives "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        //------------------mk_Zamowienia_Lista_pozycje_detal_SW-----------------------
        /// <summary>
        /// Zamowienia DETAL, w tym szablony..
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user, string g, string idurzadzenia, 
            string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string prod_skrot)
        {
            string retAG;
            try
            {
                // As in the list method, the token is checked before the day is parsed, and a
                // failure gives the same "Błąd" result as an exception.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW") == false)
                {
                    return "Błąd";
                }
                retAG = "";
                // The query joins each dok_zam_komentarze row to its order line on zam_id,
                // prod_id, id_poz and wyjazd, and to the header and the product. One row is
                // produced per commented holiday line, not per product, and ilosc is that line's
                // own quantity, rounded and trimmed like the totals in the list method. A line is
                // included when either the comment's OdbiorcaStr1 or the header's odbiorcastr is
                // non-empty, which matches the lines counted in ilosc2 there.
                string sqlxAG = "";
                string warunek_grpr;
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien2 = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                // Only the group condition is built here, with no order-kind condition, so
                // rodzajzam-style filtering does not apply to these detail rows. The group
                // condition fills {4} and is appended again at the end with "dz." rewritten to
                // "p.".
                warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The shop name goes through zmr.ReplaceAmrykany before it is used for the
                // contractor lookup in {0}.
                string userID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                //----------------------------------------------------
                sqlxAG = string.Format(@"SELECT 
                    dzk.OdbiorcaStr1                    
                    ,dzk.prod_id
                    ,dzk.id_poz
                    ,p.prod_naz_skrot
                    ,p.prod_nazwa_id
                    ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','')  as ilosc
                    ,0 as cena
					from dok_zam_komentarze as dzk inner join dok_zam_zawart as dzz on dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd
                        inner join dok_zam as dz on dzk.zam_id=dz.zam_id 
                        inner join produkty as p on dzk.prod_id=p.prod_id
                    where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                    and {1}
                    {4}
					and dz.czyswiateczne=1
					and (dzk.OdbiorcaStr1<>'' or dz.odbiorcastr<>'') 
                    and p.actSwietaMob <> 0",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.DATA", dzien2.Date),
                        zmi.Conver_Szablony(user, g, idurzadzenia, dzien2.Date, "0"),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.DATA", dzien2.Date),
                        warunek_grpr,
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.ddout_data_wyst", dzien2.Date),
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "usunieto.DATA_DOKUMENTU", dzien2.Date),
                        userID,
                        user,
                        idurzadzenia,
                        zmr.Dat(user, g, idurzadzenia, dzien2.Date, "Dz.ddout_data_wyst", dzien2.Date),
                        zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzien2.Date, "p")
                        );
                //-------------------------------------- grupy...

                sqlxAG += warunek_grpr.Replace("dz.", "p.");

                //------------------------------------
                sqlxAG += string.Format(@"
                        order by p.prod_numer_id");
                //-------------------------------------------
                string[] vs = { "OdbiorcaStr1", "prod_id", "id_poz", "prod_naz_skrot"
                                             , "prod_nazwa_id","ilosc"
                                             , "cena"};
                // The seven names in vs follow the select list. The result uses the same '#' and
                // '!@$!' separators as the summary method, so a client can pair detail rows with
                // the summary rows by prod_id.
                retAG = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlxAG, vs, "#", "!@$!");
                return retAG;
            }
            catch (Exception e)
            {
                // Errors are logged and turned into "Błąd" just as in the summary method.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        //--------------mk_dost_Lista_pozycje-----------------------------
        /// <summary>
        /// DOSTAWY
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id, string TablDST, string TablZWR)
        {
            try
            {
                // This method does not log the request itself. Only the token check precedes the
                // table-name validation.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje") == false)
                {
                    return "Błąd";
                }
                // TablDST and TablZWR are concatenated directly into the SQL as table names, with
                // "_zawart" added for the line tables. Each must therefore consist only of
                // letters, digits, underscore, dot or square brackets. A null or empty name fails
                // the + quantifier and the method returns "Błąd".
                if (!System.Text.RegularExpressions.Regex.IsMatch(TablDST ?? "", @"^[A-Za-z0-9_\.\[\]]+$")
                    || !System.Text.RegularExpressions.Regex.IsMatch(TablZWR ?? "", @"^[A-Za-z0-9_\.\[\]]+$"))
                {
                    return "Błąd";
                }
                string retAG;
                retAG = "";
                string sqlxAG;
                int dzienIl;
                // dni is turned into a day offset from today that drives every date condition on
                // ddout_data_wyst. For example, "-1" selects yesterday and "0" selects today.
                dzienIl = zmr.varlong(dni);
                //----------------------------------------------------
                string warunek_grpr;
                // The group condition fills {4} in the date-based subqueries and is appended to
                // the outer query at the end with "dz." rewritten to "p.".
                warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // An empty ddout_id selects deliveries by shop and offset day. Any other value
                // selects one delivery by its number. A null ddout_id throws here and ends in the
                // catch.
                if (ddout_id.Equals(""))
                {
                    // ilosc is the delivered sum from TablDST lines for the shop and day. przyjeto
                    // subtracts the sum of braki plus wybraki from TablZWR lines. nadwyzki negates
                    // the negative braki, braki sums the positive ones, and every sum defaults to
                    // 0 through isnull. For example, 10 delivered with one return line of braki -2
                    // and wybraki 1 gives przyjeto 10-(-2+1)=11, nadwyzki 2 and braki 0.
                    sqlxAG = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from  " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        ,isnull((select -sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_braki< 0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as nadwyzki
                        ,isnull((select sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_braki> 0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as braki
                        ,isnull((select sum(dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.zddout_ilosc_wybraki<>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as wybraki
                        ,'' as wybrakiopis
                        ,0 as degustacja
                        from produkty as p where 1=1 ",
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dzienIl), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dzienIl)),
                                "",
                                "",
                                warunek_grpr
                                );
                    // In "całość" mode, checked case-insensitively, only products with prod_on and
                    // ACT_mobile_sklep both nonzero are offered.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        sqlxAG += " and prod_on <> 0 and ACT_mobile_sklep <> 0";
                    }
                    //-------------2013-07-04--------------------------------------------------------
                    if (tryb.ToLower().Equals("całość"))
                    {
                        //-----------------------
                        string nazwacen = "";
                        // In "całość" mode the products are further limited to those with a
                        // nonzero CENA_PO_RABACIE_B for this shop in KONTRAHENCI_RABATY_CEN, or
                        // with a nonzero price from the shop's price list on the offset day. This
                        // lookup supplies the price-list name passed to zmw.T_CENNIKI_CenaStr.
                        string sql_cennik = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                        try
                        {
                            nazwacen = pb1.SQL_Select(user, g, idurzadzenia, sql_cennik, new string[] { "lcen_nazwa_id" })[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + nazwacen);
                        }
                        catch (Exception e)
                        {
                            // If the price-list lookup throws, a fixed marker string is used as
                            // the name and the error is logged. The query is still built, and the
                            // discount-table condition can still admit products.
                            nazwacen = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:" + e.ToString());
                        }
                        //--------------------
                        sqlxAG += " " +
                                      @"and (" 
+ @"    
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1"
+ @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, System.DateTime.Today.AddDays(dzienIl), nazwacen, "p.") + @"<>0";
                        //--------------------
                        sqlxAG += @" " +
                                      @")" 
+ @"";
                    }
                    //-------------------------------------------------------------
                    else
                    {
                        // Outside "całość" mode, a product is listed only when its delivered sum
                        // or its braki-plus-wybraki return sum for the shop and day is nonzero.
                        // Both sides use isnull(...,0), so a product with no rows is dropped.
                        sqlxAG += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))",
                zmr.ReplaceAmrykany(sklep_skrot),
                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dzienIl), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dzienIl)),
                "",
                "",
                warunek_grpr
                );
                    }

                    //------------------
                }
                else
                {
                    long ddoutNr;
                    // The delivery number is inserted into the SQL as {2} without quotes, so it
                    // must parse as a long. Otherwise the method returns "Błąd" before any query
                    // is built.
                    if (!long.TryParse(ddout_id, out ddoutNr))
                    {
                        return "Błąd";
                    }
                    //--------------
                    string wybrakd = "";
                    // In this branch ilosc counts only the delivery header whose ddout_id equals
                    // the given number, with no shop or date test. Returns are still matched by
                    // shop, offset day, group condition and the document-number condition wybr
                    // ({3}). Unlike the date branch, wybraki is negated here.
                    string wybr = "";
                    if ("B".Equals(""))
                    {
                        wybrakd = "Z";
                    }
                    else
                    {
                        wybrakd = "B";
                    }
                    // A number of "0" restricts returns to documents whose numer_dok_wis starts
                    // with the prefix letter. Any other number requires an exact match of prefix
                    // plus number, so prefix B with number 123 requires numer_dok_wis = 'B123'.
                    if (ddout_id.Equals("") || ddout_id.Equals("0"))
                    {
                        wybr = " and substring(numer_dok_wis,1,1) = '" + wybrakd + "'";
                    }
                    else
                    {
                        wybrakd += ddout_id;
                        wybr = " and numer_dok_wis = '" + wybrakd + "'";
                    }
                    //------------------2014-02-03 dostawa po numerze------------
                    sqlxAG = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as przyjeto
                        ,isnull((select -sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_braki<0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as nadwyzki
                        ,isnull((select sum(dzz.zddout_ilosc_braki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_braki>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as braki
                        ,isnull((select -sum(dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.zddout_ilosc_wybraki<>0 and dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as wybraki
                        ,'' as wybrakiopis
                        ,0 as degustacja
                        from produkty as p where 1=1 ",
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dzienIl), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dzienIl)),
                                zmr.ReplaceAmrykany(ddout_id),
                                wybr,
                                warunek_grpr
                                );
                    // The same "całość" handling as in the date branch applies: the active flags
                    // first, then the discount or price-list condition.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        sqlxAG += " and prod_on <> 0 and ACT_mobile_sklep <> 0";
                    }
                    //-------------2013-07-04--------------------------------------------------------
                    if (tryb.ToLower().Equals("całość"))
                    {
                        //-----------------------
                        string nazwacen = "";
                        // This lookup is the same as in the date branch, with the same logging and
                        // the same fallback marker when it throws.
                        string sql_cennik = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                        try
                        {
                            nazwacen = pb1.SQL_Select(user, g, idurzadzenia, sql_cennik, new string[] { "lcen_nazwa_id" })[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + nazwacen);
                        }
                        catch (Exception e)
                        {
                            nazwacen = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:" + e.ToString());
                        }
                        //--------------------
                        sqlxAG += @" 
                                      and (" 
+ @"    
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1"
+ @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, System.DateTime.Today.AddDays(dzienIl), nazwacen, "p.") + @"<>0";
                        //--------------------
                        sqlxAG += @" )";
                    }
                    //------------------2014-02-03 dostawa po numerze-konec------------
                    else
                    {
                        // Outside "całość" mode, a product is kept when the numbered delivery
                        // contains it with a nonzero quantity, or when its return sum for the
                        // shop, day and document-number condition is nonzero.
                        sqlxAG += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki+dzz.zddout_ilosc_wybraki) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) <>0
                        ))",
                zmr.ReplaceAmrykany(sklep_skrot),
                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dzienIl), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dzienIl)),
                zmr.ReplaceAmrykany(ddout_id),
                wybr,
                warunek_grpr
                );
                    }
                }

                //-------------------------------------- grupy...
                sqlxAG += warunek_grpr.Replace("dz.", "p.");
                //------------------------------------
                sqlxAG += string.Format(@"
                        order by p.prod_numer_id");
                //-------------------------------------------
                string[] vs = { "prod_id", "prod_naz_skrot"
                                                    ,"ilosc"
                                                ,"prod_nazwa_id","przyjeto"
                                                ,"nadwyzki","braki"
                };

                // vs lists seven columns. The computed wybraki, wybrakiopis and degustacja columns
                // are not among them. The result string uses the same separators as the order
                // methods.
                retAG = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlxAG, vs, "#", "!@$!");
                return retAG;
            }
            catch (Exception e)
            {
                // Every exception in either branch, including a null tryb or ddout_id, is logged
                // with its full text and reported to the client as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
    }
}
