/*
 * Runs sales and stock reports for a web service by building SQL text from request parameters and
 * returning the rows as a string produced by pb1 query helpers. Each method first checks the
 * caller with pb1.IsTokenOkIU, then logs and parses the date range with zmr.ToDateTimeMMDDYYYY. It
 * then turns the range into a date predicate with zmr.Dat, adds optional filters, and hands the
 * query plus a column-name array to a pb1 helper. The two ListaGrup methods return the distinct
 * przedstawiciel values of active contractors. These are the same values the grupa parameter of
 * ZEST_BOSW and ZEST_STAN_BIEZACY compares against. Failures come back as strings containing
 * "Błąd" rather than as exceptions, except where noted.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// Per-product report of wyd, zwr and pc over a date range, optionally narrowed by
        /// Przedstawiciel, store short name and product group. wyd is dd quantity minus dz
        /// shortages minus pw shortages plus rw quantity. zwr is dz net plus pw net, where net
        /// means quantity minus shortages. pc is 100*zwr divided by (dd + rw − dz net − pw net).
        /// Example: dd=100, rw=20, dz qty 30 with 5 short (net 25), pw qty 10 with 0 short (net
        /// 10). That gives wyd=100−5−0+20=115, zwr=35, divisor=120−25−10=85, so pc≈41.18.
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia,  string sklep_skrot, string grupa, string oddnia, string dodnia, string Przedstawiciel) 
        {
            // The outer try turns any unexpected exception, including a date that fails to parse,
            // into a logged error and the plain "Błąd" result.
            try
            {
                // A rejected token returns "Błąd" at once, before anything is logged or queried.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia,"AZSiZ")) { return "Błąd"; }

                // The raw string is logged before parsing and the parsed value after it, so a log
                // reader can compare the input with how it was interpreted.
                pb1.dologuIU(user, g, idurzadzenia,  "AZSiZ:oddnia:" + oddnia);
              
                                                      
                DateTime dot1 = zmr.ToDateTimeMMDDYYYY(oddnia);

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + dot1.ToString());
                pb1.dologuIU(user, g, idurzadzenia,  "AZSiZ:dodnia:" + dodnia);
                DateTime dot2 = zmr.ToDateTimeMMDDYYYY(dodnia);

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + dot2.ToString());

                // sc collects extra conditions on alias k and is inserted into every subquery, so
                // all the sums see exactly the same contractor filter. When both optional
                // parameters are empty it stays empty and no filter applies. A null parameter
                // would throw on Equals and land in the outer catch.
                string sc = "";

                if (!Przedstawiciel.Equals(""))
                {
                    // Each clause starts with " and " so it can be appended directly after the
                    // existing where conditions inside a subquery.
                    sc = $@" and k.Przedstawiciel='{zmr.ReplaceAmrykany(Przedstawiciel)}'";
                };


                if (!sklep_skrot.Equals(""))
                {
                    sc += $@" and k.konh_naz_skrot='{zmr.ReplaceAmrykany(sklep_skrot)}'";
                };

                string skrot = zmr.ReplaceAmrykany(sklep_skrot);
                // The date column is qualified with Dz, matching the dz alias that every subquery
                // below gives its document header. This lets one predicate string serve the dd,
                // dz, pw and rw tables alike.
                string dat = zmr.Dat(user, g, idurzadzenia, dot1, "Dz.ddout_data_wyst", dot2);

                // Each subquery is wrapped in isnull(...,0) so a product with no matching
                // documents contributes 0 instead of NULL, which would otherwise null the whole
                // arithmetic. Rounding to 3 decimals happens per subquery, before the terms are
                // combined. The case expression returns 0 when the pc divisor is zero, avoiding a
                // division error. The outer where keeps only active products (prod_on and act_sale
                // nonzero) with any dd, rw, dz net or pw net movement. With the example numbers
                // that check sums to 100+20+25+10=155, so the row stays.
                string selstr = $@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}) ,0) as wyd
                        ,isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3)
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3)
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0) 
                        )
                        /(1.0*(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id=k.konh_id
                                      and {dat}),0)
                            )) 
                        else
                         0 
                        end) as pc
                        from Produkty as P 
                        where p.prod_on<>0 and p.act_sale<>0
                        and isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id = k.konh_id
                                      and {dat}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id = k.konh_id
                                      and {dat}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id = k.konh_id
                                      and {dat}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where dzz.prod_id=p.prod_id  {sc}

                                      and dz.konh_id = k.konh_id
                                      and {dat}),0) 
                            <> 0";


               // The group condition is appended after the trailing "<> 0" of the outer where, so
               // it constrains Produkty's grupa7 column, not the subqueries.
               if (!grupa.Equals("")) 
                {
                    selstr+= $@" and grupa7='{zmr.ReplaceAmrykany(grupa) }'";
                };

                
                
                // The order by must be the last clause appended; any filter added after it would
                // produce invalid SQL.
                selstr += $@" order by nazwa";
                
                // These are the column names handed to the helper, listed in a different order
                // from the select list, with prod_id last.
                string[] tabela =
                {
                    "nazwa",
                    "wyd",
                    "zwr",
                    "pc",
                    "prod_id"

                };
              

                // A failure inside the query helper is caught here and returns "Błąd" without
                // logging, unlike the outer catch.
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia,  selstr, tabela, "#", "!@$!");

                }
                catch
                {
                    return "Błąd";

                };
            }
            catch (Exception ex9)
            {
                // Only this path writes the full exception text to the error log; the caller still
                // receives only "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia,  "Bład:AZSiZ" + ex9.ToString());
                return "Błąd";
            };
        }

        /// <summary>
        /// Lists the distinct przedstawiciel values of active contractors (konh_activ&gt;0),
        /// optionally restricted to one name. Only the dates are logged; they and sklep_skrot do
        /// not enter the query. There is no outer try here, so a date that fails to parse
        /// propagates out of the method instead of becoming an error string.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia,  string sklep_skrot, string oddnia, string dodnia, string Przedstawiciel)
        {
            // A rejected token returns the error prefix with no detail after the colon.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW")) { return "ListaGrup_BOSW-Błąd:"; }


            pb1.dologuIU(user, g, idurzadzenia,  "ListaGrup_BOSW:oddnia:" + oddnia);
           DateTime dot1 = zmr.ToDateTimeMMDDYYYY(oddnia);
           
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + dot1.ToString());
            pb1.dologuIU(user, g, idurzadzenia,  "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime dot2 = zmr.ToDateTimeMMDDYYYY(dodnia);
            
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + dot2.ToString());

                     string selstr = $@"
            Select 
                k.przedstawiciel
                from kontrahenci as k 
                where k.konh_activ>0";

            // With a name given, the list shrinks to at most that one value, or to nothing when no
            // active contractor carries it.
            if (!Przedstawiciel.Equals(""))
            {
                selstr+= $@" and k.Przedstawiciel='{zmr.ReplaceAmrykany(Przedstawiciel)}'";
            };

            // Grouping by the single selected column yields one row per distinct value. All NULL
            // przedstawiciel values collapse into one group.
            selstr += $@" group by k.przedstawiciel";

            string[] tabela =
            {

                    "przedstawiciel"

            };

            try
            {
                // This uses a different helper from the report methods and passes no separator
                // arguments.
                return  pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,  selstr, tabela);

            }
            catch (Exception ex23)
            {
                // The full exception text is both logged and returned to the caller after the
                // error prefix.
                pb1.dologuIU(user, g, idurzadzenia,  "ListaGrup_BOSW-Błąd:" + ex23.ToString());
                return "ListaGrup_BOSW-Błąd:" + ex23.ToString();
            };
        }
        /// <summary>
        /// Per-store sales report. sprzedaz is the gross total (net plus VAT) of dok_par headers
        /// for the store in the range. iloscpar counts non-null zdata_operacji values across the
        /// joined dok_par_zawart lines. koszyk is sprzedaz divided by that count, or 0 when the
        /// count is 0. Example: 250.00 in sales over 10 lines gives koszyk 25.00. dataodczytu is
        /// always an empty string here.
        /// </summary>
        [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia,  string sklep_skrot, string grupa, string oddnia, string dodnia, string Przedstawiciel) 
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia,"ZEST_BOSW")) { return "Błąd"; }


                pb1.dologuIU(user, g, idurzadzenia,  "ZEST_BOSW:oddnia:" + oddnia);
               DateTime dot1 = zmr.ToDateTimeMMDDYYYY(oddnia);
               
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + dot1.ToString());
                pb1.dologuIU(user, g, idurzadzenia,  "ZEST_BOSW:dodnia:" + dodnia);
                DateTime dot2 = zmr.ToDateTimeMMDDYYYY(dodnia);
                
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + dot2.ToString());

                // The same filter pattern as in AZSiZ is used here, but sc is appended once, after
                // the outer where, rather than inside the subqueries.
                string sc = "";
                if (!Przedstawiciel.Equals(""))
                {
                    sc = $@" and k.Przedstawiciel='{zmr.ReplaceAmrykany(Przedstawiciel)}'";
                };

                if (!sklep_skrot.Equals(""))
                {
                    sc += $@" and k.konh_naz_skrot='{zmr.ReplaceAmrykany(sklep_skrot)}'";
                };

                // The Dz-qualified date column matches the dz alias on dok_par in every subquery.
                string dat = zmr.Dat(user, g, idurzadzenia, dot1, "Dz.ddout_data_wyst", dot2);

                // A store is listed if it is an active KS-card contractor, or if it has nonzero
                // sales in the range whatever its card or activity. The closing double parenthesis
                // ends that OR group, so sc and grupa narrow both branches. Sales come from
                // headers only, while the count comes from the header-line join.
                string selstr = $@"Select 
                        k.konh_id as konhid
                        ,k.konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where dz.id_sklepu=k.konh_id
                                    and {dat}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where dz.id_sklepu=k.konh_id
                                    and {dat}),1)  
                         as iloscpar
                        ,case when isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where dz.id_sklepu=k.konh_id
                                    and {dat}),0) =0 
                                   then 0 
                                   else
                                    isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where dz.id_sklepu=k.konh_id
                                    and {dat}),0)  /  isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where dz.id_sklepu=k.konh_id
                                    and {dat}),0)
                                    end
                               
                         as koszyk
                        ,'' as dataodczytu 

                        from kontrahenci as k where(( (KARTOTEKAKH='KS'   and konh_activ<>0 )
                        or isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) from  [dok_par] as dz                                   where dz.id_sklepu=k.konh_id and {dat}),0)<>0))  {sc}
                        ";

                // grupa compares against the same przedstawiciel column that ListaGrup_ZEST_BOSW
                // lists and that the Przedstawiciel filter also uses.
                if (!grupa.Equals("")) 
                {
                    selstr+= $@" and przedstawiciel='{zmr.ReplaceAmrykany(grupa) }'";
                };

                
                
                // The order by is appended last so that every optional condition precedes it.
                selstr += $@" order by nazwa";
                
                // The names follow the select aliases; konhid carries the contractor id.
                string[] tabela =
                {
                    "nazwa",
                    "sprzedaz",
                    "iloscpar",
                    "koszyk",
                    "konhid",
                    "dataodczytu"

                };
                // Unlike AZSiZ, a query failure here returns the exception text to the caller
                // without logging it.
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia,  selstr, tabela, "#", "!@$!");

                }
                catch (Exception ex4)
                {
                    return "Błąd "+ex4.ToString();

                };
            }
            catch (Exception ex11)
            {
                // The outer catch logs the exception and also returns its text after "Błąd ".
                pb1.dologuBłądIU(user, g, idurzadzenia,  "Bład:ZEST_BOSW" + ex11.ToString());
                return "Błąd "+ex11.ToString();
            };
        }


        /// <summary>
        /// Lists distinct przedstawiciel values of active contractors under the alias grupa7. The
        /// query takes no filter, so every parameter after the token only reaches the logs. Its log
        /// entries and error prefix reuse the ListaGrup_BOSW text, so they cannot be told apart
        /// from ListaGrup_ZEST_BOSW entries by prefix. A date parse failure propagates, as there is
        /// no outer try.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_STAN_BIEZACY(string user, string g, string idurzadzenia,  string sklep_skrot, string oddnia, string dodnia)
        {
            // A rejected token returns the same prefix as ListaGrup_ZEST_BOSW, with nothing after
            // the colon.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_STAN_BIEZACY")) { return "ListaGrup_BOSW-Błąd:"; }


            pb1.dologuIU(user, g, idurzadzenia,  "ListaGrup_BOSW:oddnia:" + oddnia);
           DateTime dot1 = zmr.ToDateTimeMMDDYYYY(oddnia);
           
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + dot1.ToString());
            pb1.dologuIU(user, g, idurzadzenia,  "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime dot2 = zmr.ToDateTimeMMDDYYYY(dodnia);
            
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + dot2.ToString());

            string selstr = $@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ>0";
            
            // Grouping gives one row per distinct przedstawiciel, with all NULLs in one group.
            selstr += $@" group by p.przedstawiciel";

            string[] tabela =
            {

                    "grupa7"

            };

            try
            {
                // The helper call and its failure handling match ListaGrup_ZEST_BOSW.
                return  pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,  selstr, tabela);

            }
            catch (Exception ex23)
            {
                pb1.dologuIU(user, g, idurzadzenia,  "ListaGrup_BOSW-Błąd:" + ex23.ToString());
                return "ListaGrup_BOSW-Błąd:" + ex23.ToString();
            };
        }

        /// <summary>
        /// Per-store report like ZEST_BOSW, but without the Przedstawiciel or store-name filter.
        /// koszyk uses nullif(count,0) wrapped in isnull(...,1), so a zero count divides by 1 and
        /// koszyk equals sprzedaz. For example, 0 lines and 0.00 sales give 0.00. dataodczytu is
        /// the latest zdata_operacji in the range, or NULL when there is none. Log lines reuse the
        /// ZEST_BOSW prefix.
        /// </summary>
        [WebMethod]
        public string ZEST_STAN_BIEZACY(string user, string g, string idurzadzenia,  string sklep_skrot, string grupa, string oddnia, string dodnia) 
        {
            try
            {
                // A rejected token returns "Błąd" before any logging or parsing.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia,"ZEST_STAN_BIEZACY")) { return "Błąd"; }


                pb1.dologuIU(user, g, idurzadzenia,  "ZEST_BOSW:oddnia:" + oddnia);
               DateTime dot1 = zmr.ToDateTimeMMDDYYYY(oddnia);
               
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + dot1.ToString());
                pb1.dologuIU(user, g, idurzadzenia,  "ZEST_BOSW:dodnia:" + dodnia);
                DateTime dot2 = zmr.ToDateTimeMMDDYYYY(dodnia);
                
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + dot2.ToString());

                // The predicate targets Dz.ddout_data_wyst, matching the dz alias on dok_par in
                // each subquery, including the top-1 lookup for the latest operation date.
                string dat = zmr.Dat(user, g, idurzadzenia, dot1, "Dz.ddout_data_wyst", dot2);

                // Stores qualify as KS cards, or as KO cards with nonzero sales in the range.
                // Unlike ZEST_BOSW, konh_activ<>0 is required in both cases because it sits
                // outside the OR group. The "where 1=1" prefixes let each subquery condition start
                // with "and".
                string selstr = $@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 1=1
                                    and dz.id_sklepu=k.konh_id
                                    and {dat}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 1=1
                                    and dz.id_sklepu=k.konh_id
                                    and {dat}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 1=1
                                    and dz.id_sklepu=k.konh_id
                                    and {dat}),0)  / 
                            isnull(nullif((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 1=1
                                    and dz.id_sklepu=k.konh_id
                                    and {dat}),0),1)  
                         as koszyk
                        ,(select top 1 zdata_operacji
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 1=1
                                    and dz.id_sklepu=k.konh_id
                                    and {dat} order by zdata_operacji desc) 
                        as dataodczytu

                        from kontrahenci as k where (kartotekakh='KS'   
                        or (kartotekakh='KO' and isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 1=1
                                    and dz.id_sklepu=k.konh_id
                                    and {dat}),0)<>0))
                                    and konh_activ<>0
                        ";

                // The group filter is appended after konh_activ, so it narrows both the KS and the
                // KO branch; it compares against przedstawiciel.
                if (!grupa.Equals("")) 
                {
                    selstr+= $@" and przedstawiciel='{zmr.ReplaceAmrykany(grupa) }'";
                };

                
                
                // The order by comes last; the konh_id column is listed unaliased in tabela
                // because the select does not rename it.
                selstr += $@" order by nazwa";
                
                string[] tabela =
                {
                    "nazwa",
                    "sprzedaz",
                    "iloscpar",
                    "koszyk",
                    "konh_id",
                    "dataodczytu"

                };
                // A query failure returns "Błąd" without logging or exception text.
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia,  selstr, tabela, "#", "!@$!");

                }
                catch
                {
                    return "Błąd";

                };
            }
            catch (Exception ex22)
            {
                // Unexpected exceptions are logged with a ZEST_BOSW prefix, and only "Błąd" is
                // returned.
                pb1.dologuBłądIU(user, g, idurzadzenia,  "Bład:ZEST_BOSW" + ex22.ToString());
                return "Błąd";
            };
        }
    }
}
