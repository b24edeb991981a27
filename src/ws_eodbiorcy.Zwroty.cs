/*
 * Builds SQL Server query text for three web methods and hands it to pb1 helpers, which run it and
 * return the result as one string. mk_Zwroty_Lista_pozycje lists the products of one store, found
 * through zmi.Get_KONH_ID. Each row carries a one-day quantity from dok_dz and dok_pw, and a net
 * figure over a window of dok_rw, dok_pw, dok_dd and dok_dz; the window lengths and the sort order
 * depend on pb1.NIP. Wypisz_Produkty_skrot_na_sklepie_odp returns labelled figures for one product
 * in one store, summing dok_par from other databases when a setup entry lists them.
 * Wypisz_Produkty_skrot_na_sklepie2_odp turns a "name/short/" key into a short product name and
 * passes it to Wypisz_Produkty_skrot_na_sklepie_odp_go.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace solmevel
{
    public partial class ws_eodbiorcy  : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns the product rows for one store and one reference day, which is Today plus dniz.
        /// For example, a dniz of -1 looks at yesterday. If tryb is "całość" (compared after
        /// ToLower), products with a positive windowed balance are also listed. Any other tryb
        /// keeps only products with a positive quantity on the reference day. A null tryb or
        /// grupaPr throws inside the try and ends as "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            // wynik2 is set on every path: "Błąd" when the token check fails or an exception is
            // thrown, otherwise the string from pb1.SQL_SelectStr_pusta.
            string wynik2;
            string sql = "";
            int dniz = 0;
            string kondath;
            string grps;
            string iloscfilter;
            try
            {
                // The method name is passed to pb1.IsTokenOkIU along with the credentials. A
                // failed check returns "Błąd" before any SQL is built.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje"))
                {
                    wynik2 = "Błąd";
                    return wynik2;
                }

                sql = "";
                dniz = 0;
                // dniz is the day offset used in every zmr.Dat range below. For example, with dniz
                // = -2 on the 10th, the reference day is the 8th.
                dniz = zmr.varlong(dni);
                // kondath is formatted straight into every "dz.konh_id=" condition, so all
                // document sums below are limited to the contractor id returned for sklep_skrot.
                kondath = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);



                grps = "";
                // An empty grupaPr leaves grps empty, so no production-group condition is added.
                if (!grupaPr.Equals(""))
                {
                    // The subquery takes the first matching id_grprod. When no group has this
                    // Grupa_w_Zam, isnull turns it into 0, so only products with ID_GRPROD = 0
                    // remain, not all products.
                    grps = string.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }



                iloscfilter = "";
                // For these two NIP values the windows differ from the default. rw and pw are
                // summed over the 24 days up to the reference day, and dd and dz from the first of
                // the current month, limited to rows with zbiorczy_id=0 and id_korfak=0.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) //wyksztalcenie
                {
                    // iloscfilter is a SQL expression, not a WHERE condition; it becomes the
                    // iloscmax column of the main query. Here {1} is the 24-day range, {5} the
                    // month-to-date range, {6} the contractor id, and {4} an empty string.
                    // Example: on the 15th with dniz = 0, {1} runs from 24 days ago to today, and
                    // {5} starts at Today.AddDays(-15 + 1), the 1st.
                    iloscfilter = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {1}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id  and zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    ",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz - 24),
                        "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        "",
                        "",
                        "",
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-System.DateTime.Today.Day + 1),
                        "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        kondath);

                }
                else
                {
                    // Default window: rw is added, pw subtracted, dd added and dz subtracted, all
                    // over the 14 days ending on the reference day. There is no zbiorczy_id or
                    // id_korfak restriction, and {5} is the contractor id here.
                    iloscfilter = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz - 14),
                        "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        "",
                        "",
                        "",
                        kondath);
                }


                // ilosc is the dz net quantity (zddout_ilosc minus zddout_ilosc_braki) plus the pw
                // net quantity on the single reference day; {1} is a range from Today+dniz to
                // Today+dniz. iloscmax is the iloscfilter expression pasted unquoted at {5}. Only
                // products with non-zero prod_on and act_sale are kept, and "where 1=1" lets every
                // later fragment begin with "and".
                sql = string.Format(@"SELECT 
                p.prod_id as prod_id
                ,p.prod_naz_skrot
                ,p.prod_nazwa_id
                ,isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={6}
                                and {1}
                                {4}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={6}
                                and {1}
                                {4}
                    ),0)
                    as ilosc
                    ,{5} as iloscmax
                from produkty as p where 1=1
                    and prod_on <> 0 and act_sale <> 0",
                zmr.ReplaceAmrykany(sklep_skrot),
                zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniz),
                     "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        "",
                        "",
                        "", 
                        iloscfilter,
                        kondath);
                // The fragment appended here decides which products appear. It must follow the
                // act_sale condition and come before grps and the ORDER BY, so keep this order of
                // appends.
                if (tryb.ToLower().Equals("całość"))
                {
                    // For these NIPs the filter below sums rw and pw over 14 days, while iloscmax
                    // above uses 24 days. A listed product's iloscmax and the test that admitted
                    // it can therefore cover different periods.
                    if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) //wyksztalcenie
                    {
                        // Here {1} is the reference day, {5} the 14-day window, {6} month-to-date
                        // and {7} the contractor id. A product is kept if either test is above
                        // zero. The first test is rw (14 days) + dd (month-to-date, zbiorczy_id=0,
                        // id_korfak=0) - dz (same) - pw (14 days). The second is the one-day dz
                        // plus pw net quantity, the same as ilosc.
                        sql += string.Format(@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={7}
                                    and {5}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={7}
                                    and {6}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={7}
                                    and {6}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={7}
                                    and {5}
                                    {4}
                        ),0)
                        >0
                or isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={7}
                                and {1}
                                {4}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={7}
                                and {1}
                                {4}
                    ),0)
                    >0)
                        ",
                zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia,
                    System.DateTime.Today.AddDays(dniz),
                    "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        "",
                        "",
                        "",
                        zmr.Dat(user, g, idurzadzenia,
                    System.DateTime.Today.AddDays(dniz - 14),
                    "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        zmr.Dat(user, g, idurzadzenia,
                    System.DateTime.Today.AddDays(-System.DateTime.Today.Day + 1),
                    "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        kondath);
                    }
                    else
                    {
                        // Default "całość" filter: rw + dd - dz - pw over the 14-day window ({5})
                        // must be above zero, and {6} is the contractor id. There is no
                        // alternative test on the one-day quantity, so a product with movement
                        // that day but a non-positive balance is left out.
                        sql += string.Format(@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                        ),0)
                        >0)
                        ",
                zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia,
                    System.DateTime.Today.AddDays(dniz),
                    "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        "",
                        "",
                        "",
                        zmr.Dat(user, g, idurzadzenia,
                    System.DateTime.Today.AddDays(dniz - 14),
                    "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        kondath);
                    }
                }
                else
                {
                    // Any other tryb keeps only products whose one-day dz plus pw net quantity,
                    // the same sum as ilosc, is above zero. Example: zddout_ilosc 3 with
                    // zddout_ilosc_braki 1 in dok_dz and nothing in dok_pw gives 2, so the product
                    // is listed. All zeros drop it. {5} is the contractor id.
                    sql += string.Format(@"
                        and (
                        isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={5}
                                        and {1}
                                        {4}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={5}
                                        and {1}
                                        {4}
                         ),0)
                         >0
                        )",
                zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia,
                    System.DateTime.Today.AddDays(dniz),
                    "Dz.ddout_data_wyst",
                        System.DateTime.Today.AddDays(dniz)),
                        "",
                        "",
                        "",
                        kondath);
                }
                // grps begins with "and", so it must come after the tryb fragment and before the
                // ORDER BY.
                sql += grps;


                // The same NIP test picks the sort column: prod_numer_id for the two listed
                // values, prod_nazwa_id otherwise.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) //wyksztalcenie
                {
                    sql += string.Format(@" order by p.prod_numer_id ");
                }
                else
                {
                    sql += string.Format(@" order by p.prod_nazwa_id ");
                }

                // lpole does not follow the SELECT order: ilosc comes before prod_nazwa_id. It is
                // passed to pb1.SQL_SelectStr_pusta with "#" and "!@$!", so keep its names
                // matching the column aliases in the SELECT.
                string[] lpole = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "iloscmax" };
                wynik2 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, lpole, "#", "!@$!");
            }
            catch (Exception e)
            {
                // The full exception text goes to pb1.dologuIU, prefixed with the method name. The
                // caller sees only "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + e.ToString());
                wynik2 = "Błąd";
            }
            return wynik2;
        }





        /// <summary>
        /// Returns labelled figures for one product, matched by prod_naz_skrot, in one store. They
        /// are yesterday's and today's dok_zam sums of ilosc1 to ilosc8, yesterday's and today's
        /// dok_par quantities, today's latest zdata_operacji, yesterday's dok_pw net quantity and
        /// the store's STANY_MAGAZYNOWE total. Each value is a Polish label plus text, with '-'
        /// where the local queries find nothing.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            try
            {
                // A failed token check returns "Błąd" before the setup entry is read or any SQL is
                // built.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp"))
                {
                    return "Błąd";
                }

                // psumie1, psumie2 and god hold SQL expressions, not values. They are pasted
                // unquoted into the final SELECT as {2}, {3} and {4}.
                string psumie1 = "";
                string psumie2 = "";
                string god = "";


                // The setup entry "sklepywosobnejbazie" picks the mode. An empty value uses only
                // the local dok_par tables. Any other value is read as a ";"-separated list of
                // database names whose dok_par tables are summed.
                string bslista = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
                if (!bslista.Equals(""))
                {
                    // Each entry becomes the [{1}].dbo prefix in the three fragments below. For
                    // "A;B" the loop runs twice and appends two terms to each expression.
                    string[] bazy = bslista.Split(new string[] { ";" }, StringSplitOptions.None);
                    int i = 0;
                    // psumie1 and psumie2 open an arithmetic sum starting at 0, and god opens with
                    // the literal ''. Each pass appends "+isnull(...)", and the text after the
                    // loop closes the cast and replace.
                    psumie1 = "replace(cast((0";
                    psumie2 = "replace(cast((0";
                    god = "''";
                    for (i = 0; i < bazy.Count(); i++)
                    {
                        // This is yesterday's quantity in database {1}: rows whose ddout_data_wyst
                        // plus one day falls on today's date, since SQL Server datetime + 1 adds a
                        // day. The store is matched by joining the remote kontrahenci to the local
                        // one on konh_kod. The product is matched on prod_naz_skrot against the
                        // outer p, not on prod_id.
                        psumie1 += string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            bazy[i]);
                        // Same sum as psumie1, but for rows dated today.
                        psumie2 += string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            bazy[i]);
                        // Gives the latest zdata_operacji among today's rows in database {1}, cast
                        // to nvarchar, or '-' when there is none. With several databases these
                        // strings are joined by "+", so two databases give two values run
                        // together.
                        god += string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            bazy[i]);


                    }
                    // For two databases the result reads
                    // replace(cast((0+isnull(...,0)+isnull(...,0)) as nvarchar), '.000000', ''). A
                    // database with no matching rows adds 0 here instead of giving '-' as in the
                    // local branch.
                    psumie1 += ")  as nvarchar), '.000000', '')";
                    psumie2 += ")  as nvarchar), '.000000', '')";
                    god += "+''";
                }
                else
                {
                    // Local mode reads the dok_par rows for the store (by id_sklepu) and product
                    // (by prod_id) dated yesterday. With no rows, the inner replace gets NULL and
                    // isnull returns '-'.
                    psumie1 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')",
                            zmr.ReplaceAmrykany(sklep_skrot));
                    // Same local sum, but for rows dated today.
                    psumie2 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')",
                            zmr.ReplaceAmrykany(sklep_skrot));
                    // Gives the most recent zdata_operacji among today's local rows, or '-' when
                    // there is none.
                    god = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                }

                // {0} and {1} are the store and product short names placed inside quotes. {2}, {3}
                // and {4} are the expressions built above. Dates are compared by year, month and
                // day separately, so the time part of data and ddout_data_wyst does not matter.
                // Pole5 is only a label with no value.
                string sql = string.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(dzz.zddout_ilosc-zddout_ilosc_braki),3) as nvarchar),'.000000','')
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.ddout_data_wyst+1)=year(getdate()) and month(dz.ddout_data_wyst+1)=month(getdate())  and day(dz.ddout_data_wyst+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole4
                        ,'Stan początkowy:'  as Pole5
                        ,'Zamówiono na dziś:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data)=year(getdate()) and month(dz.data)=month(getdate())  and day(dz.data)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole6
                        ,'Sprzedano dziś:'  +{3} as Pole7
                        ,'Godzina aktualizacji sprzedaży:'  +{4} as Pole8
                        ,'Stan na sklepie:'+isnull((select replace(cast(round(sum(SM.ILOSC_RAZEM),3) as nvarchar) ,'.000000','')
                                    from  [STANY_MAGAZYNOWE] as SM  
                                    inner join kontrahenci as s on sm.id_sklepu = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and sm.prod_id=p.prod_id) ,'-') as Pole9
                        FROM produkty as p 
                        where P.[PROD_naz_skrot] = '{1}'
                 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot), psumie1, psumie2, god);
                // Pole5 is not listed in lpole. The result of pb1.SQL_Select_ciag_PZ_pusta is
                // returned unchanged.
                string[] lpole = { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7", "Pole8", "Pole9" }; return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, lpole);
            }
            catch (Exception e)
            {
                // Any exception, from the setup read or the SQL alike, is logged with the method
                // name and returned as "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie_odp:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Finds the product whose prod_Nazwa_id + "/" + prod_naz_skrot + "/" equals prod_skrot2.
        /// Example: prod_Nazwa_id "X" with prod_naz_skrot "Y" matches only "X/Y/", trailing slash
        /// included. This method has no try/catch, so exceptions reach the caller instead of
        /// becoming "Błąd".
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2)
        {
            string sql = "";
            sql = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ", zmr.ReplaceAmrykany(prod_skrot2)); string[] lpole = { "prod_Naz_skrot" }; string[] zprod_skrot = pb1.SQL_Select(user, g, idurzadzenia, sql, lpole);
            // Only zprod_skrot[0] is passed on, together with the same user, g, idurzadzenia and
            // sklep_skrot.
            return Wypisz_Produkty_skrot_na_sklepie_odp_go(user, g, idurzadzenia, sklep_skrot, zprod_skrot[0]);
        }

    }
}
