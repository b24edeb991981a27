/*
 * Serves store-side order and delivery data as web methods that build SQL text, run it and return
 * a single string. Each method first checks the shared dokdok field and returns "Brak init" while
 * it is empty. It then validates the caller's token with pb1.IsTokenOkIU, builds a query from the
 * store short name, a date and a product-group fragment from zms.SYS_WAR_grpr, and hands it to
 * pb1. Exceptions are logged with pb1.dologuBłądIU and answered with "Błąd". The dokdok and dokzwr
 * fields also supply the delivery and return table names used by mk_dost_Lista_pozycje.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Timers;

using System.Web.Services.Description;


namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the status_id of one dok_zam order for the store whose konh_naz_skrot matches
        /// sklep_skrot. The order must be dated today plus the dni offset and pass the
        /// product-group filter. "!pusta!" stands for an empty status and "Błąd" for any failure.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_DajStatus(string user, string g, string idurzadzenia,
        string sklep_skrot, string grupaPr, string dni, string tryb, string kurs)
        {
            // The dokdok check sits outside the try, so an uninitialised service always answers
            // "Brak init" and never reaches the token check or the database.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                // The token is checked before any SQL is built; a rejected token returns "Błąd"
                // without a log entry from this method.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus"))
                {
                    return "Błąd";
                }
                string x = "";
                int dnix = 0;
                // The number taken from dni is added to today's date, so an offset of 1 selects
                // tomorrow's orders and 0 today's.
                dnix = zmr.varlong(dni);
                // ii is spliced verbatim into the WHERE clause after the date condition and is
                // built against the dz alias, the alias the query gives dok_zam.
                string ii = @zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                x = "";
                // The store id is looked up by short name. isnull(...,0) makes an unknown store
                // resolve to konh_id 0 instead of NULL, and top 1 without ORDER BY picks an
                // arbitrary order when several match.
                x = x + @"
                        select top 1 dz.status_id from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '" + zmr.ReplaceAmrykany(sklep_skrot) + @"'), 0)
                        and " + zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.DATA", System.DateTime.Today.AddDays(dnix)) + @"
                        "+ ii + @"
                        ";
                string[] zx = { "status_id" };
                string[] zxx = pb1.SQL_Select(user, g, idurzadzenia, x, zx);
                // zxx[0] is read inside this inner try, so a null or empty result array ends in
                // the catch and returns "Błąd" instead of escaping.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus:" + zxx[0] + ":");
                    // An empty status becomes "!pusta!", so the caller can tell "no value" apart
                    // from an error.
                    if(zxx[0].Equals(""))
                    {
                        zxx[0] = "!pusta!";
                    }
                    return zxx[0];
                }
                catch (Exception exin)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + exin.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sets status_id on every dok_zam row of the store that matches the date offset and group
        /// filter, then returns the string from pb1.WykonajUPD. An empty result becomes "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_UstawStatus(string user, string g, string idurzadzenia,
        string sklep_skrot, string grupaPr, string dni, string tryb, string status_id)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_UstawStatus"))
                {
                    return "Błąd";
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + sklep_skrot + ":" + status_id);
                string x = "";
                int dnix = 0;
                dnix = zmr.varlong(dni);
                string ii = @zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // Status "0" takes its own branch. Besides resetting status_id it stamps
                // data_potwierdzenia_przez_sklep with the server's getdate(). This template has no
                // {3}, so status_id itself is not inserted.
                if (status_id.Equals("0"))
                {
                    x = x + string.Format(@"
                            update dz set dz.status_id=0,data_potwierdzenia_przez_sklep=getdate() from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                            and {1}
                            {2}
                            " , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.DATA", System.DateTime.Today.AddDays(dnix)),
                        ii, zmr.ReplaceAmrykany(status_id));
                }
                else
                {
                    long statusNr;
                    // Any other status must parse as a long, because it goes unquoted into the SET
                    // clause as {3}. "abc" returns "Błąd" before any SQL runs, while "-5" passes
                    // and is written as is.
                    if (!long.TryParse(status_id, out statusNr))
                    {
                        return "Błąd";
                    }
                    x = x + string.Format(@"
                        update dz set dz.status_id={3} from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.DATA", System.DateTime.Today.AddDays(dnix)),
                       ii, zmr.ReplaceAmrykany(status_id));
                }
                // Failures of the update and failures while building the query both end up logged
                // and returned as "Błąd", so the caller cannot tell them apart.
                try
                {
                    string xx = pb1.WykonajUPD(user, g, idurzadzenia, x);
                    if (xx.Equals(""))
                    {
                        xx = "!pusta!";
                    }
                    return xx;
                }
                catch (Exception exin)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + exin.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists active holiday products (prod_on and actSwietaMob non-zero) in prod_numer_id
        /// order. Each product carries two summed holiday-order quantities for the store on the
        /// given day, and the list is joined into one string by pb1.SQL_SelectStr_pusta.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje_SW(string user, string g, string idurzadzenia,
             string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW"))
                {
                    return "Błąd";
                }
                string x="";
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:"+ dzienYYYYMMDD);
                // The date is converted once, and its .Date feeds every date condition, so the
                // whole query refers to a single calendar day.
                DateTime dzienX = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string ii = @zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string userID = @zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
               // The template uses only {0} (store short name), {1} (condition on Dz.DATA) and {4}
               // (group filter). ilosc1 sums holiday lines (czyswiateczne=1) that have no
               // dok_zam_komentarze row with non-empty OdbiorcaStr1, and ilosc2 sums those that
               // have one, so a line counts in at most one of them. A rounded sum that renders as
               // 5.000000 comes back as "5", and a product with no lines gives NULL. The remaining
               // columns are fixed empty strings or 0.
               x = string.Format(@"SELECT 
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
                        , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.DATA", dzienX.Date),
                        zmi.Conver_Szablony(user, g, idurzadzenia, dzienX.Date, "0"), zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.DATA", dzienX.Date),
                        ii,
                        zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.ddout_data_wyst", dzienX.Date),
                        zmr.Dat(user, g, idurzadzenia, dzienX.Date, "usunieto.DATA_DOKUMENTU", dzienX.Date),
                        userID,
                        user,
                        idurzadzenia,
                        zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.ddout_data_wyst", dzienX.Date),
                        zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzienX.Date, "p"));
               // Any tryb other than "całość", compared in lower case, narrows the list to
               // products that have something ordered or templated for the store.
               if (!tryb.ToLower().Equals("całość"))
                {
                    // The first test sums all order lines of the product for the day, without the
                    // holiday or comment conditions. The second sums active holiday templates,
                    // where {2} is the day value from zmi.Conver_Szablony quoted as dz.dzien. The
                    // template kind must equal the store's id_rodzaju_szablonu from
                    // kontrahenci_parametry, with 0 as the default.
                    x = x + string.Format(@"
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
                        , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.DATA", dzienX.Date),
                        zmi.Conver_Szablony(user, g, idurzadzenia, dzienX.Date, "0"), zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.DATA", dzienX.Date),
                        ii);
                }
                // The group filter is also applied to the outer produkty rows, with any "dz."
                // prefix rewritten to "p." so it refers to the outer alias rather than a subquery
                // alias.
                x = x + ii.Replace("dz.", "p.");
                x = x + string.Format(@"
                        order by p.prod_numer_id"
                        );
                // zx names the columns in the order they are read for the result, which differs
                // from their order in the SELECT list.
                string[] zx = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id","iloscs7", "wpisano1","sprzedarzm7a","CzyProdukujemy" };

                // The "#" and "!@$!" arguments go straight to pb1.SQL_SelectStr_pusta along with
                // the query and column names.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, x, zx, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
             
        }

/// <summary>
/// Lists the individual holiday order lines of the store for one day that carry a comment with
/// non-empty OdbiorcaStr1. Each row holds the recipient text, product, line position and that
/// line's own quantity, not a sum.
/// </summary>
[WebMethod]
        public string mk_Zamowienia_Lista_pozycje_detal_SW(string user, string g, string idurzadzenia,
     string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string prod_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_detal_SW"))
                {
                    return "Błąd";
                }
                string x = "";
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje_SW:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzienX = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);

                string ii = @zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string userID = @zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // dok_zam_komentarze is matched to dok_zam_zawart on all four of zam_id, prod_id,
                // id_poz and wyjazd, so each comment pairs with exactly its own line. cena is a
                // constant 0, and the template again uses only {0}, {1} and {4}.
                x = string.Format(@"SELECT 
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
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.DATA", dzienX.Date),
                    zmi.Conver_Szablony(user, g, idurzadzenia, dzienX.Date, "0"), zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.DATA", dzienX.Date),
                    ii,
                    zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.ddout_data_wyst", dzienX.Date),
                    zmr.Dat(user, g, idurzadzenia, dzienX.Date, "usunieto.DATA_DOKUMENTU", dzienX.Date),
                    userID,
                    user,
                    idurzadzenia,
                    zmr.Dat(user, g, idurzadzenia, dzienX.Date, "Dz.ddout_data_wyst", dzienX.Date),
                    zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, dzienX.Date, "p"));
                
                // As in the summary list, the group filter is repeated on the outer p alias before
                // the ordering clause.
                x = x + ii.Replace("dz.", "p.");
                x = x + string.Format(@"
                        order by p.prod_numer_id"
                        );
                // These seven names fix the field order in the returned string.
                string[] zx = { "OdbiorcaStr1", "prod_id", "id_poz","prod_naz_skrot", "prod_nazwa_id","ilosc","cena" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, x, zx, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Lists products active for the mobile store (prod_on and ACT_mobile_sklep non-zero) with
        /// a delivered quantity from the table named by dokdok and an accepted quantity. The
        /// accepted quantity is the delivered quantity minus the shortages recorded in the table
        /// named by dokzwr. Their line tables are the same names plus "_zawart".
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista_pozycje(string user, string g, string idurzadzenia,
                             string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista_pozycje"))
                {
                    return "Błąd";
                }
                string x = "";
                int dnix = 0;
                dnix = zmr.varlong(dni);
                string ii = @zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string[] zx;

                // An empty ddout_id selects every delivery document of the store dated today plus
                // the dni offset, rather than one document.
                if (ddout_id.Equals(""))
                {
                    // ilosc and przyjeto use the same filter, and both sums default to 0 through
                    // isnull. For example, 10 delivered and 2 in zddout_ilosc_braki give ilosc 10
                    // and przyjeto 8. Placeholders {2} and {3} are passed as empty strings.
                    x = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from  " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as przyjeto
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                        , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dnix)),
                        "",
                        "",
                        ii);
                    // In "całość" mode the list is widened to every product the store has a price
                    // for, so the store's price list name lcen_nazwa_id is fetched first.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string nazwacen = "";
                        string xx = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                        try
                        {
                            string[] xxx = { "lcen_nazwa_id" };
                            nazwacen = pb1.SQL_Select(user, g, idurzadzenia, xx, xxx)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + nazwacen);
                        }
                        catch (Exception exin)
                        {
                            // If the lookup throws, a fixed placeholder name is used so the price
                            // expression from zmw.T_CENNIKI_CenaStr can still be built; the error
                            // is only logged.
                            nazwacen = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:" + exin.ToString());
                        }
                        // A product is kept when the store has a non-zero CENA_PO_RABACIE_B for
                        // it, or when the price expression for the offset date and that price list
                        // is non-zero. The bracket opened here is closed at the end of this block.
                        x = x + " \r\n                                      and (";

                        x = x + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";

                        x = x + @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), nazwacen, "p.") + "<>0";


                        x = x + " )";

                    }
                    else
                    {
                        // Outside "całość" mode, only products with a non-zero delivered sum or a
                        // non-zero shortage sum under the same store and date filter are kept.
                        x = x + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id = dz.ddout_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))"
                           , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dnix)),
                           "",
                           "",
                           ii);
                    }
                }
                else
                {
                    long ddoutNr;
                    // A given ddout_id must parse as a long, because it is inserted unquoted as
                    // dz.ddout_id={2}.
                    if (!long.TryParse(ddout_id, out ddoutNr))
                    {
                        return "Błąd";
                    }
                    string dostawa = "";
                    string wherek = "";
                    dostawa = "B";
                    // ddout_id is never empty in this branch, so only "0" takes the first path,
                    // where wherek accepts any return document whose numer_dok_wis starts with B.
                    // Any other number, e.g. 123, narrows it to numer_dok_wis = 'B123'.
                    if (ddout_id.Equals("") || ddout_id.Equals("0"))
                    {
                        wherek = " and substring(numer_dok_wis,1,1) = '" + dostawa + "'";
                    }
                    else
                    {
                        dostawa = dostawa + ddout_id;
                        wherek = " and numer_dok_wis = '" + dostawa + "'";
                    }

                    // Here ilosc counts only the delivery document with that ddout_id. The
                    // shortage subtraction still picks return documents by store, offset date,
                    // group filter and the wherek condition in {3}.
                    x = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        ,isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0)
                        -isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) as przyjeto
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0"
                        , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dnix)),
                                                zmr.ReplaceAmrykany(ddout_id),
                                                wherek,
                           ii);

                    // Same price-based widening as in the branch without a document number, using
                    // the offset date.
                    if (tryb.ToLower().Equals("całość"))
                    {
                        string nazwacen = "";
                        string xx = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                        try
                        {
                            string[] xxx = { "lcen_nazwa_id" };
                            nazwacen = pb1.SQL_Select(user, g, idurzadzenia, xx, xxx)[0];
                            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + nazwacen);
                        }
                        catch (Exception exin)
                        {
                            nazwacen = "!!!!@!@!@!@!@";
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:" + exin.ToString());
                        }
                        x = x + " \r\n                                      and (";

                        x = x + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";

                        x = x + @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), nazwacen, "p.") + "<>0";


                        x = x + " )";

                    }
                    else
                    {
                        // Delivered quantities are taken from the chosen document only, while
                        // shortages use the store, date and wherek filters, as in the query above.
                        x = x + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) <>0
                        ) or (
                         isnull((select sum(dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id = dz.ddout_id
                                        where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        {3}
                         ),0) <>0
                        ))"
                           , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnix), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(dnix)),
                           zmr.ReplaceAmrykany(ddout_id),
                           wherek,
                           ii);
                    }
                }

                // Both branches share this tail: the group filter is applied on the p alias, then
                // rows are ordered by prod_numer_id.
                x = x + ii.Replace("dz.", "p.");
                x = x + string.Format(@"
                        order by p.prod_numer_id"
                        );
                // The complete SQL text is written to the log before it is executed.
                pb1.dologuIU(user, g, idurzadzenia, x);
                // Five fields per product, in this order, make up each row of the returned string.
                zx = new string[] { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id","przyjeto"};

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, x, zx, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }



    }
}
