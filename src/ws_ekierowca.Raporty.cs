/*
 * Each web method here checks the caller with pb1.IsTokenOkIU, logs and parses its date arguments,
 * builds one SQL statement with string.Format and hands it to a pb1 select or execute helper,
 * returning that helper's string. The report methods come in pairs. ListaGrup_AZSiZ returns the
 * grupa7 values that AZSiZ accepts as its grupa filter. ListaGrup_ZEST_BOSW returns the
 * przedstawiciel values that ZEST_BOSW filters on. mk_dodaj_zam_dta returns the id of a matching
 * dok_zam order, inserting one first when none is found. Caught failures come back as strings
 * containing "Błąd" instead of being rethrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
namespace solmevel
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// pb1 does the caller check, both kinds of logging and the SQL execution for every method
        /// here; as instance fields these helpers are created again for each instance of the
        /// service class.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ekier");
        /// <summary>
        /// Each caller-supplied string placed into SQL text passes through zmr.ReplaceAmrykany
        /// first, and zmr also parses the date arguments and builds the date-range condition with
        /// Dat.
        /// </summary>
        Proste zmr = new Proste();
        Wspolne zmw = new Wspolne();
        getID zmi = new getID();
        /// <summary>
        /// zms supplies SYS_WAR_grpr, which builds the product-group condition fragment used by
        /// mk_dodaj_zam_dta.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();
        #region AZSiZ
        /// <summary>
        /// Lists the grupa7 values of products with a nonzero net quantity for the store named by
        /// sklep_skrot in the date range. A rejected caller gets the bare prefix "ListaGrup-Błąd:",
        /// while a query failure gets the same prefix followed by the exception text.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            // The check comes first, so a rejected call never builds or runs a query.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ")) return "ListaGrup-Błąd:";
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:oddnia:" + oddnia);
            // The text is parsed with '/', ':' and ',' as separators. This parsing and the logging
            // sit outside the try block, so an exception raised here leaves the method instead of
            // becoming the error string below.
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:ODdnia:" + ODdnia.ToString());
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:DOdnia:" + DOdnia.ToString());

            String sql_b = "";


            // Keeps products with prod_on and act_sale nonzero whose net quantity is nonzero. That
            // quantity is dd zddout_ilosc minus dz and pw zddout_ilosc_braki plus rw zddout_ilosc,
            // with each sum rounded to 3 places and made 0 by isnull when no rows match. Example:
            // dd 10, dz braki 2, pw braki 1, rw 3 gives 10 − 2 − 1 + 3 = 10, so the product's
            // grupa7 is kept. {0} is the store short name matched on konh_naz_skrot, and {2} is
            // the Dat condition on Dz.ddout_data_wyst, repeated in every subquery.
            sql_b = string.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                +isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));
            // Grouping collapses the kept products to one row per grupa7, so each group appears
            // once however many of its products qualify.
            sql_b += string.Format(" group by grupa7");

            try
            {
                // The header array names the column the helper is given to read and matches the
                // grupa7 column selected above.
                String[] nag_selecta = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql_b, nag_selecta);
            }
            catch (Exception e)
            {
                // The full exception text is both logged and returned to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString());
                return "ListaGrup-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Per-product report for one store and date range. wyd is the same net quantity that
        /// ListaGrup_AZSiZ tests, zwr is the dz and pw zddout_ilosc minus zddout_ilosc_braki, and
        /// pc is zwr as a percentage of wyd. Every failure, including a rejected caller, returns
        /// the same "Błąd".
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {
            try
            {
                // Unlike ListaGrup_AZSiZ, the check and the date parsing sit inside the outer try,
                // so their exceptions are logged and turned into "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ")) return "Błąd";
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + ODdnia.ToString());
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + DOdnia.ToString());

                // Every value is built from correlated subqueries filtered by store short name
                // {0}, product and the Dat condition {2}. Example: dd 10, rw 0, dz ilosc 3 with
                // braki 1, no pw gives wyd = 10 − 1 = 9, zwr = 3 − 1 = 2 and pc = 100.0 × 2 / 9 ≈
                // 22.2. The case returns 0 when the denominator is 0, and 100.0 keeps the division
                // from being integer division. Rows pass when dd + rw + both zwr parts is nonzero,
                // a different test from ListaGrup_AZSiZ. With dd 5 and dz ilosc 5, braki 5, wyd is
                // 0 but the row still appears.
                String sql_b = "";
                //dodajemy warunki w case dla braków


                sql_b = string.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}) ,0) as wyd
                        ,isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                            ) 
                        else
                         0 
                        end) as pc
                        from Produkty as P 
                        where p.prod_on<>0 and p.act_sale<>0
                        and isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));






                // An empty grupa leaves every group in. A null grupa throws on Equals and ends in
                // the outer catch as "Błąd". The value is compared with grupa7, the column
                // ListaGrup_AZSiZ returns.
                if (!grupa.Equals("")) sql_b += string.Format(" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa));
                // Sorting uses the nazwa alias, which is prod_nazwa_id, and SQL Server accepts a
                // select alias in ORDER BY.
                sql_b += string.Format(" order by nazwa");
                // This header order puts nazwa first and prod_id last, unlike the select list. It
                // is handed to the helper together with the strings "#" and "!@$!".
                String[] nag_selecta = { "nazwa", "wyd", "zwr", "pc", "prod_id" };
                try
                {
                    // Any exception from the select helper lands in the inner catch, which returns
                    // "Błąd" without logging; only failures reaching the outer catch leave a log
                    // entry from this method.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql_b, nag_selecta, "#", "!@$!");
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception e)
            {
                // The logged text starts with "Bład:AZSiZ" followed directly by the exception
                // text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:AZSiZ" + e.ToString());
                return "Błąd";
            }
        }
        #endregion AZSiZ
        #region ZEST_BOSW
        /// <summary>
        /// Lists the przedstawiciel values of kontrahenci, aliased as grupa7 so the result has the
        /// same header as ListaGrup_AZSiZ. ZEST_BOSW filters on these same values through its grupa
        /// argument.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            // Rejected callers get "ListaGrup_BOSW-Błąd:" with nothing after it, and query
            // failures get the same prefix plus the exception text.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW")) return "ListaGrup_BOSW-Błąd:";
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia);
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + ODdnia.ToString());
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + DOdnia.ToString());

            String sql_b = "";


            // Here konh_activ must be above zero, whereas ZEST_BOSW accepts any nonzero
            // konh_activ.
            sql_b = string.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ>0");
            // Grouping yields one row per distinct przedstawiciel; rows with a null przedstawiciel
            // fall into a single group of their own.
            sql_b += string.Format(" group by p.przedstawiciel");

            try
            {
                String[] nag_selecta = { "grupa7" };
                // The same helper as ListaGrup_AZSiZ is used, so both group lists come back in one
                // format under the grupa7 header.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql_b, nag_selecta);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + e.ToString());
                return "ListaGrup_BOSW-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Per-customer sales report over dok_par documents in the date range, for kontrahenci with
        /// kartotekakh 'KS' and nonzero konh_activ. Like AZSiZ, every failure returns "Błąd".
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW")) return "Błąd";
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + ODdnia.ToString());
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + DOdnia.ToString());

                String sql_b = "";


                // Each value is a subquery correlated to the outer row k and limited by the Dat
                // condition {2} on Dz.ddout_data_wyst. sprzedaz sums ddout_wart_n + ddout_wart_vat
                // over dok_par alone, rounded to 2 places, so a document with many lines is
                // counted once. iloscpar counts joined dok_par_zawart rows with a non-null
                // zdata_operacji, so a document with three such lines adds 3. In koszyk, nullif
                // turns a zero count into null and isnull turns that into 1: no documents give 0 /
                // 1 = 0, and sprzedaz 150.00 over 4 lines gives 37.5.
                sql_b = string.Format(@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 1=1
                                    and dz.konh_id=k.konh_id
                                    and {2}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 1=1
                                    and dz.konh_id=k.konh_id
                                    and {2}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 1=1
                                    and dz.konh_id=k.konh_id
                                    and {2}),0)  / 
                            isnull(nullif((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 1=1
                                    and dz.konh_id=k.konh_id
                                    and {2}),0),1)  
                         as koszyk

                        from kontrahenci as k where kartotekakh='KS' and konh_activ<>0 ", "", "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));

                // grupa is matched against przedstawiciel, the values ListaGrup_ZEST_BOSW returns.
                // Being appended to the outer where clause, it narrows which customers are listed,
                // not which documents are summed.
                if (!grupa.Equals("")) sql_b += string.Format(" and przedstawiciel='{0}'", zmr.ReplaceAmrykany(grupa));
                // nazwa is the alias of konh_naz_skrot, so customers come back in short-name
                // order.
                sql_b += string.Format(" order by nazwa");
                // The headers put nazwa first and konh_id last, unlike the select list.
                String[] nag_selecta = { "nazwa", "sprzedaz", "iloscpar", "koszyk", "konh_id" };
                try
                {
                    // The same helper and the same two strings as in AZSiZ are used, so both
                    // reports come back in one format.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql_b, nag_selecta, "#", "!@$!");
                }
                catch
                {
                    // As in AZSiZ, this inner catch returns "Błąd" without writing a log entry.
                    return "Błąd";
                }
            }
            catch (Exception e)
            {
                // Only exceptions outside the inner try, such as a failed check, date parsing or a
                // null grupa, reach this logged branch.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ZEST_BOSW" + e.ToString());
                return "Błąd";
            }
        }
        #endregion ZEST_BOSW

        #region ZAMOWIENIA
        /// <summary>
        /// Returns the zam_id of a dok_zam order for the store, day, product group and
        /// czyswiateczne value. When the lookup finds none, it inserts an order and returns the id
        /// read back afterwards. Any text other than "wykonano" from the insert is returned as is.
        /// </summary>
        [WebMethod]
        public string mk_dodaj_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne)
        {

            // The check runs before the try, and a rejected caller gets "Błąd", the same text as
            // any other failure here.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Dodaj")) return "Błąd";
            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Dodaj");
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Dodaj:oddnia:" + dzienYYYYMMDD);
                // The parsed day serves as both ends of the Dat condition on Dz.data and,
                // formatted, as the data value of a new order.
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Dodaj:ODdnia:" + ODdnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Dodaj:" + Sklep_skr);

                // The returned fragment is later spliced in with nothing added around it. Here it
                // follows the date condition, and in the read-back query it follows the customer
                // condition.
                String war_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                // The store short name is turned into a KONH_ID with top 1, or 0 when no
                // kontrahenci row matches, so an unknown store is looked up as konh_id 0.
                string sSQL = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        ", zmr.ReplaceAmrykany(Sklep_skr), war_grpr, zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.data", ODdnia), zmr.ReplaceAmrykany(czyswiateczne));



                String[] nag_selecta = { "zam_id" };
                // The single header zam_id means the helper returns at most one value per row
                // read.
                String[] ciag_selecta = pb1.SQL_Select(user, g, idurzadzenia, sSQL, nag_selecta);
                try
                {
                    // The logging runs before the emptiness check. If the result has no first
                    // element, the access throws, the error is logged and execution falls through
                    // to the insert.
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + ciag_selecta[0]);
                    // An existing order's id is returned at once, so no second row is inserted for
                    // that match.
                    if (!ciag_selecta[0].Equals("")) return ciag_selecta[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                String sSQL1 = "";
                // STATUS_ID is written as 1 for every new order. ID_GRPROD comes from
                // s_grupy_produkcyjne where Grupa_w_Zam equals GrupaProd, or 0 when none matches.
                // tryb is 3 when the customer has DOKRODZ_ID 4, because "select top 1 3" yields
                // the constant 3; otherwise isnull gives 1. {5} arrives already quoted: user ab on
                // device 7 gives 'DZ2:user:aburz:7'.
                sSQL1 = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,'{4}'
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), ODdnia.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ2:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");

                // Only the exact text "wykonano" counts as success; anything else goes back to the
                // caller unchanged through the final return.
                String wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sSQL1);
                if (wynik.Equals("wykonano"))
                {
                    String emag_Selekt = "";
                    // The new id is taken as the highest ZAM_ID for the customer and the group
                    // fragment. The day and czyswiateczne are not part of this lookup.
                    emag_Selekt = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    emag_Selekt += war_grpr;
                    // "order by" is appended with no leading space directly after the group
                    // fragment.
                    emag_Selekt += string.Format(@"order by ZAM_ID desc");

                    String[] nag_selecta1 = { "ZAM_ID" };

                    String[] ciag_selecta1 = pb1.SQL_Select(user, g, idurzadzenia, emag_Selekt, nag_selecta1);

                    try
                    {
                        // If the read-back returns no element, this throws and the caller gets
                        // "Błąd" although the insert has already been run.
                        String OstIDNowyDok = ciag_selecta1[0];
                        pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Dodaj:" + OstIDNowyDok);

                        return OstIDNowyDok;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                // Reached only when the insert helper did not report "wykonano".
                return wynik;
            }
            catch (Exception e)
            {
                // Exceptions from parsing, building the fragment or the helpers end here with the
                // generic "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Dodaj:" + e.ToString());
                return "Błąd";
            }
        }
        #endregion ZAMOWIENIA
    }
}
