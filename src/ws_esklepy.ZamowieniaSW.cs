/*
 * Builds T-SQL product lists for one shop, chosen by its short name, and runs them. The lists
 * cover holiday orders for a given day, the holiday comment lines behind them, deliveries,
 * inventory and products that still need an order. Every web method follows the same order of
 * steps: check the token, build condition fragments through the zms, zmr and zmi helpers, format
 * the main SELECT, and optionally narrow it when tryb is not "całość". It then appends the group
 * condition and ORDER BY and hands the SQL with a column-name list to pb1.SQL_SelectStr_pusta. Any
 * exception is logged, and the caller gets "Błąd", the same reply as for a rejected token.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// For one shop and day, returns active holiday-mobile products with two totals. ilosc1
        /// sums holiday order lines that have no comment row with a non-empty OdbiorcaStr1, and
        /// ilosc2 sums those that have one. The empty-string columns and the constant
        /// CzyProdukujemy fill the remaining names listed in kol.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr,
                                                            string dzienYYYYMMDD, string tryb)
        {
            // Everything, including date parsing, sits inside the try, so a bad date or a failed
            // query ends in the catch rather than escaping to the caller.
            try
            {
                // The token is checked before anything is logged or queried, under the same name
                // the method is published as.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW"))
                {
                    return "Błąd";
                }
                string sql = "";
                // Logging runs before parsing, so even a malformed date value reaches the log
                // before the exception is caught.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // Only the dashed form with a four-digit year and two-digit month and day is
                // accepted. A compact eight-digit string, which the parameter name might suggest,
                // throws FormatException and yields "Błąd".
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // This fragment is used twice: as placeholder {4} inside the correlated order
                // subqueries, where p.ID_GRPROD refers to the outer product, and again on the
                // outer WHERE further down.
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string warunek_id_grupyuzytkownika = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // In this text {0} receives the shop name, {1} the Dz.DATA condition for the day
                // and {4} the group condition. The shop is resolved through
                // kontrahenci.konh_naz_skrot, and an unknown name falls back to konh_id 0. The
                // "top 1 1" comment probe yields 1 or NULL, so each order line lands in exactly
                // one of ilosc1 or ilosc2. Sums are not wrapped in isnull, so a product with no
                // lines returns NULL. Text ending in six zero decimals, e.g. 5.000000, is
                // shortened to 5.
                sql = string.Format(@"SELECT 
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
					                and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
                        ) as ilosc2
                    ,'' as iloscsz
                    ,'' as iloscm7
                    ,'' as iloscs7
                    ,'' as wpisano1
                    ,'' as sprzedarzm7a
                    ,0 as CzyProdukujemy
                    from produkty as p where 1=1
                        and prod_on <> 0 and actSwietaMob <> 0"
                                                   , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dzien.Date, "0")
                                                    , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), warunek_grpr
                                                   , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zmr.Dat(user, g, idurzadzenia, dzien.Date, "usunieto.DATA_DOKUMENTU", dzien.Date), warunek_id_grupyuzytkownika
                                                    , user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zmi.CzyProdukujemyStrSW(user,g, idurzadzenia, dzien.Date,"p"));
                // Any tryb other than "całość", compared in lower case, narrows the list. A null
                // tryb throws here and the caller gets "Błąd".
                if (!tryb.ToLower().Equals("całość"))
                {
                    // A product stays if it has order lines for the shop on that day, or a nonzero
                    // active holiday template quantity. {2} supplies the Conver_Szablony value
                    // compared with dzien, and the template kind must equal the shop's
                    // kontrahenci_parametry kind, or 0 when none is set. The first branch has no
                    // czyswiateczne or group test, so a product can pass on non-holiday lines
                    // while both its ilosc columns are empty.
                    sql += string.Format(@"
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
                        )"
                                             , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dzien.Date, "0")
                                                   , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), warunek_grpr);
                }
                // Always appended. It keeps only products with a nonzero cen_narzut in the shop's
                // price list for the day. That list is chosen by newest lcen_data, then earliest
                // lcen_dataDO, among lists whose range satisfies Dat2. If no list matches, list id
                // 0 is used. Here the placeholder order is swapped: {0} is the date range and {1}
                // the shop.
                sql += string.Format(@"
                        and (SELECT top 1 1 FROM [cenniki_zawart]  as cz
                             where prod_id =p.prod_id
                             and cz.cen_narzut<>0
                             and cz.id_cennika = isnull((select top 1 precr.ID_CENNIKA from CENNIKI as precr inner join kontrahenci as k on  precr.LCEN_NAZWA_ID=k.LCEN_NAZWA_ID where k.konh_naz_skrot = '{1}' and {0} order by precr.lcen_data desc, precr.lcen_dataDO ASC),0))=1",
                                                   zmr.Dat2(user, g, idurzadzenia, dzien.Date, "precr.lcen_data", "precr.lcen_dataDO"), zmr.ReplaceAmrykany(sklep_skrot));
                // The group condition is concatenated straight onto the outer WHERE over produkty,
                // so it has to be empty or start with its own connector. Any dz. alias text is
                // rewritten to p., the only alias in the outer query.
                sql += warunek_grpr.Replace("dz.", "p.");
                sql += string.Format(@"
                        order by p.prod_numer_id"
                                                   );
                // These names have to match the SELECT aliases. Their order differs from the
                // SELECT list: iloscm7 comes before iloscsz, and prod_nazwa_id comes after ilosc2.
                string[] kol = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
            }
            catch (Exception e)
            {
                // This log label is shared with the detail method below, so the label alone does
                // not tell the two apart.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists each individual holiday order line for the shop and day that has a comment with a
        /// non-empty OdbiorcaStr1, which are the lines summed into ilosc2 above. The quantity is
        /// per line, and cena is a constant 0.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string prod_skrot)
        {
            // posiłkuje się mk_Zamowienia_Lista_pozycje_SW - ale wchodzą tylko prod_id, cena, ilosc i ogonki
            try
            {
                // As in the summary method, nothing runs before the token check passes.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW"))
                {
                    return "Błąd";
                }
                string sql = "";
                // The log entry carries the summary method's label, not this method's name.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string warunek_id_grupyuzytkownika = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // The inner joins require the comment, order line, order header and product to all
                // exist. Lines are not summed, so a product with several commented positions
                // returns several rows, told apart by id_poz and OdbiorcaStr1. Only actSwietaMob
                // is checked here, not prod_on.
                sql = string.Format(@"SELECT 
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
					and dzk.OdbiorcaStr1<>''
                    and p.actSwietaMob <> 0"
                                                   , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dzien.Date, "0")
                                                    , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), warunek_grpr
                                                   , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zmr.Dat(user, g, idurzadzenia, dzien.Date, "usunieto.DATA_DOKUMENTU", dzien.Date), warunek_id_grupyuzytkownika
                                                    , user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzien.Date, "p"));
                // Same group append as in the summary, applied to the product alias p.
                sql += warunek_grpr.Replace("dz.", "p.");
                sql += string.Format(@"
                        order by p.prod_numer_id"
                                                   );
                // The column order here matches the SELECT list.
                string[] kol = { "OdbiorcaStr1", "prod_id", "id_poz", "prod_naz_skrot", "prod_nazwa_id", "ilosc", "cena" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
            }
            catch (Exception e)
            {
                // Uses the same label as the summary method's error log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Delivery list for a day counted from today. ilosc adds dok_dd and dok_rw quantities.
        /// przyjeto takes the same total and subtracts the shortage quantities from dok_dz and
        /// dok_pw. For example, dd 10, rw 2, dz shortage 1 and pw shortage 0 give ilosc 12 and
        /// przyjeto 11.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje"))
                {
                    return "Błąd";
                }
                string sql = "";
                int d = 0;
                // d is an offset from today, so a parsed value of -1 selects yesterday and 0
                // selects today.
                d = zmr.varlong(dni);
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // {0} is the shop, {1} the Dz.ddout_data_wyst condition for today plus d, and {4}
                // the group condition. Every subquery is wrapped in isnull(…,0), so a missing
                // document type counts as zero and the additions never turn NULL. The results stay
                // numeric, with no text trimming.
                sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0"

                                                   , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d), "Dz.ddout_data_wyst", DateTime.Today.AddDays(d)), "", "", warunek_grpr
                        );
                // Outside "całość" mode, a product is kept when its dd+rw total or its shortage
                // total is nonzero. For example, dd 3 with rw -3 and no shortages gives 0, and the
                // product is dropped even though documents exist.
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql += string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0)
                         +isnull((select sum(dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))"
                                                , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d), "Dz.ddout_data_wyst", DateTime.Today.AddDays(d)), "", "", warunek_grpr);
                }
                // The group condition is appended to the outer query with dz. rewritten to p.
                sql += warunek_grpr.Replace("dz.", "p.");
                // This list is ordered by prod_nazwa_id. The other lists in this class are ordered
                // by prod_numer_id.
                sql += string.Format(@"
                        order by p.prod_nazwa_id");
                // The names have to match the SELECT aliases, including przyjeto for the net
                // quantity.
                string[] kol = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "przyjeto" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
            }
            catch (Exception e)
            {
                // The error is logged under this method's own name.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_dost_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Inventory list for a day counted from today. It sums Ilosc_stanfaktyczny from dok_rei
        /// documents and matches the shop on dz.id_sklepu rather than konh_id. isnull sits inside
        /// the cast, so a product without documents gets a zero rather than NULL.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje"))
                {
                    return "Błąd";
                }
                string sql = "";
                int d = 0;
                // As in the delivery list, d shifts the document day from today; for example, -1
                // means yesterday.
                d = zmr.varlong(dni);
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // Placeholders follow the delivery method: {0} is the shop, {1} the date condition
                // and {4} the group condition.
                sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(isnull(
                         (select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         )
                        ,0) as nvarchar),'.000000','') as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0"

                                                   , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d), "Dz.ddout_data_wyst", DateTime.Today.AddDays(d)), "", "", warunek_grpr
                        );
                // Outside "całość" mode, only products with a nonzero numeric inventory sum
                // remain. The sum is compared before any text conversion.
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql += string.Format(@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d), "Dz.ddout_data_wyst", DateTime.Today.AddDays(d)), "", "", warunek_grpr);
                }
                // The group condition is appended to the outer WHERE with the p. alias.
                sql += warunek_grpr.Replace("dz.", "p.");
                sql += string.Format(@"
                        order by p.prod_numer_id");
                // The column names follow the SELECT aliases in order.
                string[] kol = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
            }
            catch (Exception e)
            {
                // The error is logged under this method's own name.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns prod_nazwa_id for active products flagged Czymusibycwprowadzone that have no
        /// order quantity for the shop on the day from lines without a non-empty OdbiorcaStr1
        /// comment, and for which {11} equals 0. An empty result means no flagged product is
        /// missing. The subquery has no czyswiateczne test, so lines of any order kind count.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone"))
                {
                    return "Błąd";
                }
                string sql = "";
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // The same dashed date format is required as in the order methods; any other form
                // throws and the caller gets "Błąd".
                DateTime dzien = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string warunek_id_grupyuzytkownika = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // {11} is the twelfth format argument, the CzyProdukujemyStrSW text built for
                // alias p. It is inserted as a SQL expression and compared with 0, so it must be
                // valid inside the WHERE clause.
                sql = string.Format(@"SELECT 
                    p.prod_nazwa_id
                    from produkty as p where 1=1
                        and prod_on <> 0 and Czymusibycwprowadzone <> 0
                        and isnull((select sum(dzz.ilosc1) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
					                and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ),0) =0
                     and {11}=0"
                                                   , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), zmi.Conver_Szablony(user, g, idurzadzenia, dzien.Date, "0")
                                                    , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.DATA", dzien.Date), warunek_grpr
                                                   , zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zmr.Dat(user, g, idurzadzenia, dzien.Date, "usunieto.DATA_DOKUMENTU", dzien.Date), warunek_id_grupyuzytkownika
                                                    , user, idurzadzenia, zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.ddout_data_wyst", dzien.Date), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzien.Date, "p"));
                // The group condition is appended to the outer query, with dz. rewritten to p.
                sql += warunek_grpr.Replace("dz.", "p.");
                sql += string.Format(@"
                        order by p.prod_numer_id"
                                                   );
                // Only product names are returned, one value per row.
                string[] kol = { "prod_nazwa_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
            }
            catch (Exception e)
            {
                // The error is logged with this method's name, directly after "Błąd" with no
                // separator.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_musibycwprowadzone:" + e.ToString());
                return "Błąd";
            }
        }
    }
}
