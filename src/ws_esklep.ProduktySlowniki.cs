/*
 * Serves a mobile store client with text lists built from SQL queries: return and delivery
 * quantities per product, one product's sales and order summary for a store, product and group
 * name lists, course numbers and the menu of document kinds. Most web methods first check the
 * caller's token with pb1.IsTokenOkIU, then assemble SQL text with String.Format and pass it to a
 * pb1 select helper that turns the rows into one delimited string. Table or column names that
 * arrive as parameters must pass NazwaSqlOk before they are concatenated, while text values go
 * through zmr.ReplaceAmrykany. An exception is logged through pb1.dologuBłądIU and the caller
 * receives "Błąd", which is also the answer to a failed token check.
 * Wypisz_Produkty_skrot_na_sklepie2 emits "nazwa_id/skrot/" labels, which
 * Wypisz_Produkty_skrot_na_sklepie2_odp maps back to a short name before delegating to
 * Wypisz_Produkty_skrot_na_sklepie_odp.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Accepts a name only when it is non-empty and consists entirely of regex word characters
        /// (letters, digits, underscore), so "DOK_DD" passes while "dok dd", "dbo.dok" or "x]"
        /// fail. Callers use it on table and column names that are spliced directly into SQL text.
        /// </summary>
        private static bool NazwaSqlOk(string nazwa)
        {
            return !string.IsNullOrEmpty(nazwa) && Regex.IsMatch(nazwa, @"^\w+$");
        }

        /// <summary>
        /// Builds, for one store and one day, the list of products flagged for returns. Each row
        /// carries the quantity already recorded in the TablZWR table for that day (ilosc) and a
        /// ceiling (iloscmax): the TablDST quantities minus the TablZWR quantities over a recent
        /// window. Both tables need a companion table with the "_zawart" suffix, joined on
        /// ddout_id. dni shifts the day relative to today, so "-1" targets yesterday. Returns
        /// "Błąd" on a bad token, an invalid table name or an exception.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string TablDST, string TablZWR, string NazwaZadania)
        {
            var zz = "";
            var skladniki = "";
            var dz = 0;
            try
            {
                // The current method name from reflection is passed with the credentials. When the
                // check fails, zz becomes "Błąd" and the final return sends it.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                        MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    zz = "Błąd";
                }
                else
                {
                    // Both table names are concatenated into the SQL below, so a name failing the
                    // word-character check ends the call with "Błąd" before any query is built.
                    if (!NazwaSqlOk(TablDST) || !NazwaSqlOk(TablZWR))
                    {
                        return "Błąd";
                    }
                    // The summed column depends on the task. Four task names select a specific
                    // column or a signed split of Zddout_ilosc_braki, and any other name keeps
                    // pole_zwr. For NADWYŻKI W DOSTAWIE a row with braki -3 contributes 3 and a
                    // row with +2 contributes 0; BRAKI W DOSTAWIE does the reverse.
                    string pole_Zwr2 = pole_zwr;
                    switch (NazwaZadania)
                    {
                        case "DEGUSTACJE":
                            pole_Zwr2 = "Zddout_ilosc_degustacje" ;
                            break;
                        case "ZWROT JAKOŚCIOWY WYBRAKÓW":
                            pole_Zwr2 = "Zddout_ilosc_wybraki";
                            break;
                        case "NADWYŻKI W DOSTAWIE":
                            pole_Zwr2 = "(case when Zddout_ilosc_braki<0 then -Zddout_ilosc_braki else 0 end)";
                            break;
                        case "BRAKI W DOSTAWIE":
                            pole_Zwr2 = "(case when Zddout_ilosc_braki>0 then Zddout_ilosc_braki else 0 end)";
                            break;
                    }

                    skladniki = "";
                    dz = 0;
                    // dz is the day offset from today that every date range below is built on; 0
                    // means today.
                    dz = zmr.varlong(dni);
                    string gr_prod = "";
                    // An empty grupaPr adds no filter. Otherwise, products are limited to the
                    // production group whose Grupa_w_Zam matches, and an unknown name maps to
                    // id_grprod 0 through isnull.
                    if (grupaPr.Equals("") == false)
                    {
                        gr_prod = String.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                    }
                    // id_Komn goes directly into the konh_id conditions of the window sums. The
                    // ilosc column instead looks the contractor up by sklep_skrot inside the SQL.
                    string id_Komn = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);
                    string poleZwrot = "";
                    // For two fixed NIP values, the window runs from the first day of the current
                    // month to today plus dz. When TablDST is DOK_DD in any letter case, only rows
                    // with zbiorczy_id=0 and id_korfak=0 count in both subqueries.
                    if ((pb1.NIP.Equals("9441860268") == true) || (pb1.NIP.Equals("9442182089") == true))
                    {
                        string tablica = "";
                        if (TablDST.ToUpper().Equals("DOK_DD") == true)
                        {
                            tablica = " and zbiorczy_id=0  and id_korfak=0";
                        }
                        // The placeholders used here are {4} (empty), {5} (the month-to-date
                        // condition), {6} (the contractor id) and {7} (the DOK_DD filter). {5}
                        // starts at AddDays(-Day + 1), so on day 15 of a month it reaches back 14
                        // days to day 1.
                        poleZwrot = String.Format(@"
                       isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id 
                                  where dzz.prod_id=p.prod_id 
                                      and dz.konh_id={6}
                                      and {5}
                                      {4}
                                      {7}
                          ),0)
                      -isnull((select sum(dzz.zddout_ilosc) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                  where dzz.prod_id=p.prod_id 
                                      and dz.konh_id={6}
                                      and {5}
                                      {4}
                                      {7}
                          ),0)
                      ",  zmr.ReplaceAmrykany(sklep_skrot)
                           ,zmr.Dat(user, g, idurzadzenia
                                                ,DateTime.Today.AddDays(dz - 24)
                                                ,"Dz.ddout_data_wyst"
                                                ,DateTime.Today.AddDays(dz))
                           ,""
                           ,""
                           ,""
                           ,zmr.Dat(user, g, idurzadzenia
                                                ,DateTime.Today.AddDays(-DateTime.Today.Day + 1)
                                                ,"Dz.ddout_data_wyst"
                                                ,DateTime.Today.AddDays(dz))
                           , id_Komn
                           ,tablica
                           );
                    }
                    else
                    {
                        // Otherwise the window runs from 14 days before today plus dz through
                        // today plus dz, so dz = 0 covers today-14 to today. The result is the
                        // TablDST quantity sum minus the TablZWR quantity sum for that product and
                        // contractor, each defaulting to 0 when no rows exist.
                        poleZwrot = String.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from " + TablDST + @"_zawart as dzz inner join " + TablDST + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc) from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ", zmr.ReplaceAmrykany(sklep_skrot)
                                , zmr.Dat(user, g, idurzadzenia
                                                , DateTime.Today.AddDays(dz - 14)
                                                , "Dz.ddout_data_wyst"
                                                , DateTime.Today.AddDays(dz))
                                , ""
                                , ""
                                , ""
                                , id_Komn);
                    }
                    // Each active product flagged for mobile store use and for returns yields one
                    // row. ilosc sums the task's column in the return table for the single day
                    // today plus dz. iloscmax is the window expression from above, so a product
                    // with 10 on the TablDST side and 4 on the TablZWR side gets iloscmax 6.
                    skladniki = String.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(" + pole_Zwr2 + ") from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) as ilosc
                        ,{5} as iloscmax
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep<> 0 and act_zwr<>0",
                                zmr.ReplaceAmrykany(sklep_skrot)
                                , (zmr.Dat(user, g, idurzadzenia
                                                , DateTime.Today.AddDays(dz)
                                                , "Dz.ddout_data_wyst"
                                                , DateTime.Today.AddDays(dz)))
                                , ""
                                , ""
                                , ""
                                , poleZwrot);


                    // Any tryb other than "całość" (compared in lower case) keeps only products
                    // whose ilosc for that day is non-zero. The ilosc subquery is repeated because
                    // a SELECT alias cannot be referenced in WHERE.
                    if (tryb.ToLower().Equals("całość") == false)
                    {
                        skladniki = skladniki + String.Format(@"
                        and (
                        isnull((select sum(" + pole_Zwr2 + ") from " + TablZWR + @"_zawart as dzz inner join " + TablZWR + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) <>0
                        )", zmr.ReplaceAmrykany(sklep_skrot)
                               , zmr.Dat(user, g, idurzadzenia
                                                , DateTime.Today.AddDays(dz)
                                                , "Dz.ddout_data_wyst"
                                                , DateTime.Today.AddDays(dz)));
                    }
                    // The group filter and the ordering are appended last, so they follow the
                    // optional ilosc condition in the WHERE clause.
                    skladniki = skladniki + gr_prod;
                    skladniki = skladniki + String.Format(@"
                        order by p.prod_numer_id");

                    // dane lists the output columns in an order that differs from the SELECT:
                    // ilosc comes before prod_nazwa_id.
                    string[] dane = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "iloscmax" };
                    // SQL_SelectStr_pusta receives "#" and "!@$!" as the separator arguments for
                    // assembling the rows into one string.
                    zz = pb1.SQL_SelectStr_pusta(
                       user, g, idurzadzenia,
                      skladniki, dane, "#", "!@$!");
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged with the method name, while the caller sees
                // only "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:mk_Zwroty_Lista_pozycje:" + e.ToString());
                zz = "Błąd";
            }
            return zz;
        }




        /// <summary>
        /// Takes a label in the "prod_nazwa_id/prod_naz_skrot/" form produced by
        /// Wypisz_Produkty_skrot_na_sklepie2 and finds the product whose concatenation equals it.
        /// It forwards that product's short name to Wypisz_Produkty_skrot_na_sklepie_odp, where the
        /// token and table-name checks take place.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia
            , string sklep_skrot, string prod_skrot2
            , string TablZWR
            )
        {
            // The match uses the whole string including the trailing slash, so "123/BUŁKA/"
            // selects prod_nazwa_id 123 with prod_naz_skrot BUŁKA. Only the first returned value
            // is forwarded.
            string s = String.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ",  zmr.ReplaceAmrykany(prod_skrot2)
                  );
            string[] dane = {"prod_Naz_skrot" };
            var znaleziono = pb1.SQL_Select(user, g, idurzadzenia,
                s, dane);
            string zz = Wypisz_Produkty_skrot_na_sklepie_odp(user,
              g, idurzadzenia
            , sklep_skrot, znaleziono[0]
            , TablZWR
            );
            // An empty answer is sent as the "!pusta!" marker.
            if (zz.Equals(""))
            {
                zz = "!pusta!";
            }
            return zz;
        }

        /// <summary>
        /// Returns one product's summary for one store as labelled text fields. The fields are
        /// yesterday's and today's order totals, yesterday's and today's sales, yesterday's return,
        /// the latest sales time and the current stock. Sales come from dok_par, either in this
        /// database or summed across the databases listed in the sklepywosobnejbazie setting.
        /// Returns "Błąd" on a bad token, an invalid TablZWR or an exception.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia
            , string sklep_skrot, string prod_skrot
            , string TablZWR
            )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                        System.Reflection.MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    return "Błąd";
                }
                else
                {
                    // TablZWR is spliced into the yesterday-return subquery, so it must pass the
                    // word-character check.
                    if (!NazwaSqlOk(TablZWR))
                    {
                        return "Błąd";
                    }
                    string  stan_wczoraj = "", sprzet_wczoraj = "", godz_sprzedazy = "";
                    // sklepywosobnejbazie holds database names separated by ";". When the setting
                    // is empty, sales are read from the current database.
                    string sklepywosobnejbazie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia
                        , "sklepywosobnejbazie");
                    if (sklepywosobnejbazie.Equals("") == false)
                    {
                        string[] tablica = sklepywosobnejbazie.Split(
                           new string[] { ";" },
                           StringSplitOptions.None);
                        var i = 0;
                        // Each expression is opened here, extended by one term per database in the
                        // loop, and closed after it. With databases A and B, the yesterday-sales
                        // text becomes replace(cast((0+isnull(sumA,0)+isnull(sumB,0)) as
                        // nvarchar), '.000000', ''), so the figure reads "0" rather than "-" when
                        // nothing was sold.
                        stan_wczoraj = "replace(cast((0";
                        sprzet_wczoraj = "replace(cast((0";
                        godz_sprzedazy = "''";
                        for (i = 0; i < tablica.Count(); i++)
                        {
                            // Stores and products in the other database are matched to this one by
                            // konh_kod and prod_naz_skrot rather than by id. Adding one day to
                            // ddout_data_wyst and comparing year, month and day with getdate()
                            // selects documents dated yesterday.
                            stan_wczoraj = stan_wczoraj + String.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), tablica[i]);

                            // This is the same sum, but for documents dated today, and it feeds
                            // the "Sprzedano dziś" field.
                            sprzet_wczoraj = sprzet_wczoraj + String.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), tablica[i]);

                            // For each database, this takes the latest zdata_operacji of today's
                            // documents, or '-' when there is none. The parts are joined with + as
                            // text, so with two databases the result is the first database's time
                            // or '-' followed directly by the second's.
                            godz_sprzedazy = godz_sprzedazy + String.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot), tablica[i]);
                        }
                        // The closing text completes the cast opened before the loop, and the
                        // '.000000' replace strips a whole-number scale.
                        stan_wczoraj = stan_wczoraj + ")  as nvarchar), '.000000', '')";
                        sprzet_wczoraj = sprzet_wczoraj + ")  as nvarchar), '.000000', '')";
                        godz_sprzedazy = godz_sprzedazy + "+''";
                    }
                    else
                    {
                        // In the single-database case, products are matched by prod_id, each
                        // figure is rounded to three places, and '-' is shown when no document
                        // matches.
                        stan_wczoraj = String.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                        sprzet_wczoraj = String.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                        godz_sprzedazy = String.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                    }
                    // One row is returned for each product whose short name equals prod_skrot, and
                    // each PoleN is a label followed by a figure. Pole2 and Pole6 sum ilosc1
                    // through ilosc8 of dok_zam for yesterday and today. Pole4 sums pole_zwr from
                    // the return table for yesterday, and Pole9 sums ILOSC_RAZEM from
                    // STANY_MAGAZYNOWE. Replacing '.000000' turns the text 12.000000 into 12 but
                    // leaves 12.500000 unchanged.
                    string s = String.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(" + pole_zwr + @"),3) as nvarchar),'.000000','')
                                    from  [" + TablZWR+ @"] as dz inner join [" + TablZWR+ @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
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
                 ", zmr.ReplaceAmrykany(sklep_skrot)
                      , zmr.ReplaceAmrykany(prod_skrot)
                      , stan_wczoraj
                      , sprzet_wczoraj
                     , godz_sprzedazy);


                    // Pole5 is selected but left out of dane, so the "Stan początkowy:" label is
                    // not part of the output.
                    string[] dane = {"Pole1","Pole2","Pole3","Pole4"
           ,"Pole6","Pole7","Pole8","Pole9"};
                    // SQL_Select_ciag_PZ_pusta turns the listed columns of the result into the
                    // returned string.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                      s, dane);
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "BłądWypisz_Produkty_skrot_na_sklepie_odp:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the short names of products with prod_on and act_sale_sklep set, in prod_numer_id
        /// order, after the same token check and error handling as the other methods.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia
            , string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                        System.Reflection.MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    return "Błąd";
                }
                else
                {
                    string s = String.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id"
                     , zmr.ReplaceAmrykany(sklep_skrot));
                    string[] dane = { "prod_Naz_skrot" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                      s, dane);
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "BłądWypisz_Produkty_skrot_na_sklepie:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists active products flagged act_sale as "prod_Nazwa_id/prod_naz_skrot/" labels in
        /// prod_numer_id order. The label is aliased as prod_naz_skrot to match the name in dane.
        /// Wypisz_Produkty_skrot_na_sklepie2_odp expects exactly this format.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g
            , string idurzadzenia ,string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                        System.Reflection.MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    return "Błąd";
                }
                else
                {
                    string s = String.Format(@"SELECT 
                        p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale<>0 
                 order by p.prod_numer_id"
                     , zmr.ReplaceAmrykany(sklep_skrot));
                    string[] dane = { "prod_Naz_skrot" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                      s, dane);
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:Wypisz_Produkty_skrot_na_sklepie2:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the course numbers for the client. If the psp1027 setting is set, its text is
        /// returned as is; otherwise a "1#2#...#n#" list is built from the Set_Ilość_Kursów
        /// setting.
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                String s = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, 
              "psp1027");
                if (s.Equals(""))
                {
                    String s2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia,
              "Set_Ilość_Kursów");
                    int i = zmr.varlong(s2);
                    // At least one course is listed, so a count below 1 gives "1#", while "3"
                    // gives "1#2#3#".
                    if (i < 1)
                    {
                        i = 1;
                    }
                    s = "";
                    for (int j = 1; j <= i; j++)
                    {
                        s = s + j.ToString() + "#";
                    }
                }
                return (s);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:eWypisz_kursy:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Builds the "#"-separated menu of document kinds. A non-empty psp1037 setting replaces
        /// the default list; otherwise the defaults depend on two settings and on pb1.NIP. Whether
        /// or not psp1037 is set, some entries are appended afterwards: three return kinds for one
        /// NIP value, AKTUALIZACJA WERSJI for users marked {ADM}, and holiday-order entries while
        /// the configured holiday date has not passed.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g
            , string idurzadzenia, string mag)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                           System.Reflection.MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    return "Błąd";
                }
                else
                {
                    string s = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, 
                   "psp1037");
                    if (s.Equals(""))
                    {
                        s = s + "DOSTAWA";
                        s = s + "#PRZERZUT NA INNY SKLEP"; 
                        // When Importzamówieńzposwrozbiciunagrupyprodukcyjne is set, orders appear
                        // as the PIEKARNIA and CUKIERNIA entries instead of the plain and by-date
                        // ones. psp856 does the same for returns below.
                        if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia,
                   "Importzamówieńzposwrozbiciunagrupyprodukcyjne").Equals(""))
                        {
                            s = s + "#ZAMÓWIENIA";
                            s = s + "#ZAMÓWIENIA WG DATY";
                        }
                        else
                        {
                            s = s + "#ZAMÓWIENIA PIEKARNIA";
                            s = s + "#ZAMÓWIENIA CUKIERNIA";
                        }
                        if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia,
                   "psp856").Equals(""))
                        {
                            s = s + "#ZWROTY";
                        } else
                        {
                            s = s + "#ZWROTY PIEKARNIA";
                            s = s + "#ZWROTY CUKIERNIA";
                        }
                        s = s + "#INWENTARYZACJA";
                        s = s + "#HISTORIA ZAMÓWIEŃ";
                        s = s + "#ASORTYMENT WG PRODUKCJI NA DNI";
                        s = s + "#ROZLICZENIE DZIENNE UTARGU";
                        if(pb1.NIP.Equals("6412035347"))
                        {
                            s = s + "#ZAMÓWIENIA NA TORTY";
                        }
                    }
                    // These three names match NazwaZadania cases in mk_Zwroty_Lista_pozycje that
                    // select the wybraki and braki columns.
                    if (pb1.NIP.Equals("5751893745"))
                    {
                        s = s + "#ZWROT JAKOŚCIOWY WYBRAKÓW";
                        s = s + "#NADWYŻKI W DOSTAWIE";
                        s = s + "#BRAKI W DOSTAWIE";
                    }
                    // This log entry is written before the admin and holiday entries are added;
                    // the second log below records the final list.
                    pb1.dologuIU(user, g, idurzadzenia,
                  "Wypisz_rodzaje_dokumentow:" + s);

                    // The test is on the upper-cased user name, so "{adm}" also matches.
                    if (user.ToUpper().Contains("{ADM}"))
                    {
                        s = s + "#AKTUALIZACJA WERSJI";
                    }

                    // The read returns text that begins with the setting name followed by "=", and
                    // Replace strips it, leaving the yyyy-MM-dd value.
                    string s3 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia,"Data_zamówienia_świątecznego_YYYY_MM_DD");
                    s3 = s3.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD=", "");
                    if (s3 != "") {
                        try
                        {
                            // ParseExact with the invariant culture accepts only the yyyy-MM-dd
                            // form. Any other text throws, is logged by the inner catch, and
                            // leaves the list without holiday entries.
                            DateTime zd2 = DateTime.ParseExact(s3, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                            // Holiday entries appear up to and including the configured day. DNI1
                            // and DNI2 each add "ZAMÓWIENIE ŚWIĄTECZNE" followed by their own
                            // value when that value is non-empty.
                            if (zd2.Date >= DateTime.Now.Date)
                            {
                                string s4 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1");
                                s4 = s4.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1=", "");
                                if (s4 != "") {
                                    s = s + "#ZAMÓWIENIE ŚWIĄTECZNE " + s4;
                                }
                            }
                            if (zd2.Date >= DateTime.Now.Date)
                            {
                                string s5 = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2");
                                s5 = s5.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2=", "");
                                if (s5 != "")
                                {
                                    s = s + "#ZAMÓWIENIE ŚWIĄTECZNE " + s5;
                                }
                            }
                        }
                        catch (Exception e) {
                            pb1.dologuBłądIU(user, g, idurzadzenia,
                          "Błąd:DATA:Wypisz_rodzaje_dokumentow(" + s3 + "):" + e.ToString());
                        }
                    }
                    pb1.dologuIU(user, g, idurzadzenia,
                  "Wypisz_rodzaje_dokumentow:" + s);
                    // An empty list is sent as the "!pusta!" marker, as in
                    // Wypisz_Produkty_skrot_na_sklepie2_odp.
                    if (s.Equals(""))
                    {
                        s = "!pusta!";
                    }
                    return (s);
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:Wypisz_rodzaje_dokumentow:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists distinct group names from s_grupy that appear in the product column named by Pole,
        /// for active products. Tryb "ZAM" additionally requires DOZAM to be set.
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                        System.Reflection.MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    return "Błąd";
                }
                else
                {
                    // Pole becomes part of the join condition p.Pole, so it must be a plain
                    // word-character name.
                    if (!NazwaSqlOk(Pole))
                    {
                        return "Błąd";
                    }
                    string sa = "";
                    if (Tryb.Equals("ZAM")) {
                        sa = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
                    }
                    else
                    {
                        sa = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 order by g.nazwa";
                    }
                    string[] dane = { "nazwa" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                      sa, dane);
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:ListaGrAsoZam:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists production group names for active products and shows id_grprod 0 as "[Pozostałe]".
        /// With Tryb "ZAM", active order kinds flagged act_ezam are added with the prefix "RODZ:".
        /// "ZWR", "INW" and any other value return only the group names.
        /// </summary>
        [WebMethod]
        public string ListaGrProdZam(string user, string g, string idurzadzenia, string Tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia,
                        System.Reflection.MethodBase.GetCurrentMethod().Name.ToString()) == false)
                {
                    return "Błąd";
                }
                else
                {
                    string sa = "";
                    if (Tryb.Equals("ZAM"))
                    {
                        // The final order by nazwa applies to the whole union, so the "RODZ:"
                        // entries are placed among the group names by text order.
                        string a = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0" ;
                        a = a + " union all ";
                        a = a + "Select DISTINCT 'RODZ:'+nazwa from S_zamowienia_rodzaje WHERE ACTIVE!=0 and act_ezam!=0";
                        a = a + " order by nazwa";
                        sa = a;
                        string[] dane2 = { "nazwa" };
                        // sa holds the SQL text until this call and is then replaced by the
                        // delimited result, which is what the method returns.
                        sa = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                         sa, dane2);

                    } else if (Tryb.Equals("ZWR"))
                    {
                        string sb = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0 order by nazwa" ;
                        string[] dane2 = { "nazwa" };
                        sa = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                         sb, dane2);

                    }
                    else if (Tryb.Equals("INW"))
                    {
                        string c = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0" ;
                        c = c + " order by nazwa" ;
                        sa = c;
                        string[] dane2 = { "nazwa" };
                        sa = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                         sa, dane2);

                    }
                    else
                    {
                        string sd = "Select DISTINCT (case when g.id_grprod=0 then '[Pozostałe]' else g.Grupa_w_Zam end) as nazwa from s_grupy_produkcyjne as g inner join produkty as p on g.id_grprod=p.id_grprod WHERE p.prod_on<>0 order by nazwa";
                        string[] dane = { "nazwa" };
                        sa = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                          sd, dane);
                    }
                    return sa;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:ListaGrProdZam:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists the short names of active contractors whose KartotekaKH is 'ko', in alphabetical
        /// order.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                // This IsTokenOkIU call passes only the credentials, without the method name that
                // the other methods add.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "Błąd";
                }
                else
                {
                    string s = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZ_skrot";
                    string[] dane = { "KONH_NAZ_skrot" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia,
                      s, dane);
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia,
                   "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + e.ToString());
                return "Błąd";
            }
        }

    }
}
