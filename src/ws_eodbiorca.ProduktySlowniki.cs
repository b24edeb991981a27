/*
 * Web-service methods for a mobile client that return product, customer, supplier and menu lists,
 * each as one delimited string. Most methods follow the same sequence: stop with "Brak init" while
 * the dokdok field is empty, check the caller with pb1.IsTokenOkIU, build a SQL text, and hand it
 * to a pb1 select helper that formats the rows. Any exception is logged through pb1.dologuBłądIU
 * and turned into the reply "Błąd". The dokdok and dokzwr fields are table-name prefixes
 * concatenated into the SQL, so they must be set before any query here can run.
 * Wypisz_Produkty_skrot_na_sklepie2 produces "nazwa/skrot/" keys, which
 * Wypisz_Produkty_skrot_na_sklepie2_odp accepts and resolves back to a short name.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;


namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {

        /// <summary>
        /// Lists the products that can be returned for one store. Each row holds the quantity
        /// already returned on the chosen day ("ilosc") and a ceiling ("iloscmax"), which is the
        /// quantity delivered in a recent window minus the quantity returned in that window net of
        /// shortfalls. The window and some filters depend on pb1.NIP. The tryb and grupaPr
        /// arguments narrow the rows.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr,string dni,string tryb)
        {
            // Every query below concatenates dokdok and dokzwr into table names, so the method
            // cannot run until they are set. This guard logs the attempt and returns before any
            // SQL is built.
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                string pole1;
                // The method name is passed so the token check can be attributed to this call. A
                // failed check returns "Błąd" without logging anything here.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje"))
                {
                    return "Błąd";
                }

                pole1 = "";

                
                int d = 0;
                // The zmr.varlong result d is a day offset from today that shifts every date
                // window below. For example, d = 0 targets today and d = -1 targets yesterday.
                d = zmr.varlong(dni);

                string w = "";
                // The group is resolved by its Grupa_w_Zam name. If no group matches, isnull
                // yields 0, so only products with ID_GRPROD = 0 pass the filter instead of the
                // filter being dropped.
                if (!grupaPr.Equals(""))
                {
                    w = String.Format(@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }

                // The ceiling subqueries use this id obtained through zmi.Get_KONH_ID. The "ilosc"
                // subqueries instead look the store up by konh_naz_skrot inside the SQL.
                string konhid = zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);


                string zq = "";
                // For these two fixed NIP values the ceiling covers the period from the first day
                // of the current month to Today+d. Every other NIP gets a rolling 14-day window.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    string x = "";
                    // The comparison is case-insensitive through ToUpper. When the delivery table
                    // prefix is DOK_DD, rows with non-zero zbiorczy_id or id_korfak are excluded
                    // from both the delivered and the returned sums.
                    if (dokdok.ToUpper().Equals("DOK_DD"))
                    {
                        x = " and zbiorczy_id=0  and id_korfak=0";
                    }
                    // Placeholder {5} is the month-to-date window. Today.AddDays(-Today.Day + 1)
                    // is always the first day of the month: on the 15th it is AddDays(-14), which
                    // gives the 1st. {7} carries the DOK_DD filter. The ceiling is delivered minus
                    // (returned - braki), and each side falls back to 0 through isnull.
                    zq = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                                    {7}

                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={6}
                                    and {5}
                                    {4}
                                    {7}
                        ),0)
                    ",
                                zmr.ReplaceAmrykany(sklep_skrot)//0
                                , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(d - 24), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(d))//1
                                ,""//2
                                ,""//3
                                ,""//4
                                , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-System.DateTime.Today.Day + 1), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(d))//5
                                , konhid//6
                                , x//7
                                );
                    

                }
                else
                {
                    // This template uses {1} for its window, from Today+d-14 to Today+d. With d =
                    // 0 it spans the last 14 days up to today; with d = -2 it spans today-16 to
                    // today-2. The result is inserted into the main query as the iloscmax column.
                    zq = string.Format(@"
                     isnull((select sum(dzz.zddout_ilosc) from " + dokdok + @"_zawart as dzz inner join " + dokdok + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={5}
                                    and {1}
                                    {4}
                        ),0)
                    ",
                                zmr.ReplaceAmrykany(sklep_skrot)//0
                                , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(d - 14), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(d))//1
                                , ""//2
                                , ""//3
                                , ""//4
                                , konhid//5
                                );

                }
                               
                

                // Each active product flagged for the mobile store and for returns yields one row.
                // "ilosc" is the net quantity returned by this store on the single day Today+d.
                // The zq expression becomes "iloscmax" as raw SQL text through {5}.
                string sql = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) as ilosc
                        ,{5} as iloscmax
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep<> 0 and act_zwr<>0",
                                zmr.ReplaceAmrykany(sklep_skrot)//0
                                , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(d), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(d))//1
                                , ""//2
                                , ""//3
                                , ""//4
                                , zq//5
                                );
                 
                // The comparison lowercases tryb first. Any value other than "całość" keeps only
                // products that already have a non-zero return on day Today+d; "całość" lists all
                // eligible products.
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql = sql + string.Format(@"
                        and (
                        isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                         ),0) <>0
                        )"
                                    , zmr.ReplaceAmrykany(sklep_skrot)//0
                                    , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(d), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(d))//1
                                    );
                }



                // The group filter is appended after the WHERE conditions and before ORDER BY,
                // because ORDER BY must end the statement.
                sql = sql +  w;

                sql = sql + string.Format(@"
                        order by p.prod_numer_id");

                // These names are the result columns in the order the helper emits them. "ilosc"
                // comes before "prod_nazwa_id" here, unlike the column order in the SELECT.
                string[] nazwy = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "iloscmax" };

                // "#" and "!@$!" are passed as the two separator strings. The exact layout of the
                // reply is decided by SQL_SelectStr_pusta.
                pole1 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, nazwy, "#", "!@$!");


                return pole1;
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, goes to the log, and the
                // client receives only "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Accepts a key in the "prod_Nazwa_id/prod_naz_skrot/" form produced by
        /// Wypisz_Produkty_skrot_na_sklepie2. It resolves that key to the plain short name and then
        /// returns the same detail card as Wypisz_Produkty_skrot_na_sklepie_odp. This method has no
        /// init or token check of its own and no try/catch; both checks run inside the delegated
        /// call.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2)
        {
            



                // The SQL rebuilds the composite key for every product and compares it to the
                // argument. The caller must therefore include the trailing "/" exactly as the list
                // method produced it.
                string q = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                ", zmr.ReplaceAmrykany(prod_skrot2));
                string[] nazwy = { "prod_Naz_skrot" };
                string[] zm = pb1.SQL_Select(user, g, idurzadzenia,q ,nazwy);

                // Only the first returned value is used as the short name.
                string w = Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, zm[0]);

                // An empty reply is replaced by the "!pusta!" marker, the same marker other
                // methods here use for an empty result.
                if (w.Equals(""))
                {
                    w = "!pusta!";
                }
                return w;

           
        }



        /// <summary>
        /// Builds a labelled detail card for one product in one store. The card holds yesterday's
        /// and today's order totals, yesterday's return, yesterday's and today's sales, the time of
        /// the latest sale entry, and current stock. Sales can be summed across extra databases
        /// named in a program setting.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {




            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }


            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp"))
                {
                    return "Błąd";
                }

                



                string q22 = "";
                string q33 = "";
                string q44 = "";
                // The "sklepywosobnejbazie" setting is a ";"-separated list of database names.
                // When it is empty, sales are read only from the current database.
                string qq5 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
                if (!qq5.Equals(""))
                {
                    // StringSplitOptions.None keeps every segment, including empty ones, so each
                    // segment produces its own subquery term.
                    string[] baseIDs = qq5.Split(new string[] { ";" }, StringSplitOptions.None);
                    int n = 0;

                    // The three expressions start as "0" and "''" seeds so that every loop pass
                    // can simply append "+term". For databases A;B, q22 ends as
                    // replace(cast((0+isnull(A…,0)+isnull(B…,0)) as nvarchar),'.000000','').
                    q22 = "replace(cast((0";
                    q33 = "replace(cast((0";
                    q44 = "''";

                    n = 0;
                    for (n = 0; n < baseIDs.Count(); n++)
                    {

                        // Yesterday's sales from database {1}. Because product and store ids
                        // differ between databases, the store is matched on konh_kod and the
                        // product on prod_naz_skrot. Adding 1 day to ddout_data_wyst and comparing
                        // it with today selects yesterday's documents.
                        q22 = q22 + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), baseIDs[n]
                    );
                        // This is the same sum as above for documents dated today.
                        q33 = q33 + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), baseIDs[n]
                    );


                        // This term is the newest zdata_operacji of today's sales in database {1},
                        // with "-" when there is none. The terms are joined with + as strings, so
                        // with two databases the result is the two values concatenated.
                        q44 = q44 + string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot), baseIDs[n]
                    );
                    }
                    // The sum is cast to nvarchar, and a ".000000" suffix is stripped so whole
                    // quantities show without decimals. In this branch an empty result shows as
                    // "0", not "-".
                    q22 = q22 + ")  as nvarchar), '.000000', '')";
                    q33 = q33 + ")  as nvarchar), '.000000', '')";
                    q44 = q44 + "+''";
                }
                else
                {
                    // Single-database variant: it filters by store id and prod_id directly and
                    // returns "-" when there are no rows, because isnull wraps the already
                    // formatted text.
                    q22 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')"
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    );
                    q33 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')"
                     , zmr.ReplaceAmrykany(sklep_skrot)
                    );

                    // This is the newest sale entry time for today in the current database, or "-"
                    // when there is none.
                    q44 = string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot)
                    );
                }


                // The query selects one row per product with the given short name. Each field is a
                // Polish label concatenated with a value. q22, q33 and q44 enter as raw SQL
                // through {2}, {3} and {4}. Order totals add ilosc1 through ilosc8, returns
                // subtract zddout_ilosc_braki, and a missing value shows "-".
                string q = string.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(dzz.zddout_ilosc-zddout_ilosc_braki),3) as nvarchar),'.000000','')
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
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
                 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot), q22, q33, q44);


                


                

                // Pole5 is left out of this list, so the bare "Stan początkowy:" label computed by
                // the SQL never reaches the client.
                string[] nazwy = { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7", "Pole8", "Pole9" };
                

                // The pb1 helper turns the row into the reply string. Its behaviour on zero rows
                // is decided there.
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                

                return w;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie_odp:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the short names of active products flagged with act_sale_sklep, ordered by
        /// prod_numer_id. The store argument does not narrow the list, because the SQL text has no
        /// placeholder.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie"))
                {
                    return "Błąd";
                }
                
               

                string q = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] nazwy = { "prod_Naz_skrot" };
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                return w;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie:" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Returns, for active products flagged with act_sale, composite keys in the form
        /// "prod_Nazwa_id/prod_naz_skrot/". Wypisz_Produkty_skrot_na_sklepie2_odp expects exactly
        /// these keys.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2"))
                {
                    return "Błąd";
                }



                // The alias keeps the column named prod_naz_skrot, so the nazwy list below can
                // refer to it even though the value is the composite key.
                string q = string.Format(@"SELECT 
                        p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] nazwy = { "prod_Naz_skrot" };
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                return w;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie2:" + ex.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// Returns the constant list "1#2#" once dokdok is set. This method makes no token check
        /// and runs no query.
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia,string sklep_skrot)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                return "1#2#";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eWypisz_kursy:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Logs the call and returns the menu text. Because b is never filled, the client receives
        /// "!pusta!".
        /// </summary>
        [WebMethod]
        public string Wypisz_menu1(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
             

               if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_menu1"))
                {
                    return "Błąd";
                }
               
                string b = "";

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_menu1:" + b);
                if (b.Equals(""))
                {
                    b = "!pusta!";
                }
                return b;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_menu1:" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Builds the list of document and menu types shown to the client as one "#"-separated
        /// string. The entries depend on pb1.NIP, on an {ADM} marker in the user name, and on two
        /// holiday-order settings.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
             

               if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                {
                    return "Błąd";
                }

                string a = "";
                // For this NIP the list is fixed, with separate bakery and confectionery order
                // entries. The other NIP-specific additions in the else branch do not apply.
                if (pb1.NIP.Equals("5751893745"))
                {
                    a += "DOSTAWA";
                    a += "#ZAMÓWIENIA PIEKARNIA";
                    a += "#ZAMÓWIENIA CUKIERNIA";
                    a += "#ZAMÓWIENIA PIEKARNIA WG DATY";
                    a += "#ZAMÓWIENIA CUKIERNIA WG DATY";
                    a += "#ZWROTY#INWENTARYZACJA#HISTORIA ZAMÓWIEŃ#ASORTYMENT WG PRODUKCJI NA DNI";
                }
                else {
                    // The default list is built in a fixed order. Optional entries are inserted
                    // right after the base entry they extend, so positions shift by NIP: for
                    // example, "ZAMÓWIENIA KOD-ILOŚĆ" follows "ZAMÓWIENIA" directly.
                    a += "DOSTAWA";
                    if (pb1.NIP.Equals("6412035347"))
                    {
                        a += "#PRZERZUT NA INNY SKLEP";
                    }
                    a += "#ZAMÓWIENIA";
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        a += "#ZAMÓWIENIA KOD-ILOŚĆ";
                    }
                    a += "#ZWROTY";
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        a += "#ZWROTY KOD-ILOŚĆ";
                    }
                    a += "#INWENTARYZACJA";
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        a += "#INWENTARYZACJA KOD-ILOŚĆ";
                    }
                    a += "#HISTORIA ZAMÓWIEŃ";
                    a += "#ASORTYMENT WG PRODUKCJI NA DNI";
                    a += "#ROZLICZENIE DZIENNE UTARGU";
                }

                


                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + a);


                // The check is case-insensitive through ToUpper, so "{adm}" also matches. It runs
                // after the first log call, so that log entry never shows the update entry.
                if (user.ToUpper().Contains("{ADM}"))
                {
                    a += "#AKTUALIZACJA WERSJI";
                }



               


                // The setting comes back as "name=value", so the name and "=" are stripped to
                // leave the date text. An empty value skips the holiday entries entirely.
                string dataswiateczna = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD");
                dataswiateczna = dataswiateczna.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD=", "");
                if (dataswiateczna != "")
                {
                    try
                    {
                        // The date must be exactly yyyy-MM-dd. Any other form throws, is logged by
                        // the inner catch, and the menu is still returned without holiday entries
                        // instead of failing as a whole.
                        DateTime xxq = DateTime.ParseExact(dataswiateczna,"yyyy-MM-dd",System.Globalization.CultureInfo.InvariantCulture);
                        // The entry appears only while the holiday date is today or later; once
                        // the date has passed, it disappears. Each of the two day settings adds
                        // its entry only when its own value is non-empty.
                        if (xxq.Date >= DateTime.Now.Date)
                        {
                            string dziennaglowkiem = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1");
                            dziennaglowkiem = dziennaglowkiem.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1=", "");
                            if (dziennaglowkiem != "")
                            {
                                a = a +"#ZAMÓWIENIE ŚWIĄTECZNE "+ dziennaglowkiem;
                            }
                        }
                        // The same date condition governs the second day setting, so for a valid
                        // future date the list can gain zero, one or two holiday entries.
                        if (xxq.Date >= DateTime.Now.Date)
                        {
                            string dziennaglowkiem = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2");
                            dziennaglowkiem = dziennaglowkiem.Replace("Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2=", "");
                            if (dziennaglowkiem != "")
                            {
                                a = a + "#ZAMÓWIENIE ŚWIĄTECZNE " + dziennaglowkiem;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The logged text includes the raw date string, so a misformatted setting
                        // can be seen in the log.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DATA:Wypisz_rodzaje_dokumentow(" + dataswiateczna + "):" + ex.ToString());
                    }
                }




                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + a);
                // An empty list is replaced by "!pusta!". With the entries above, a is never empty
                // at this point.
                if (a.Equals(""))
                {
                    a = "!pusta!";
                }

                return a;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + ex.ToString());
                return "Błąd";
            }
        }





        /// <summary>
        /// Lists distinct s_grupy names that match the values of the produkty column named by Pole,
        /// for active products only. When Tryb is "ZAM", the list is further limited to products
        /// with DOZAM set.
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {



                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam"))
                {
                    return "Błąd";  
                }

                string q = "";
                // Pole is a column name and cannot be passed as a SQL parameter, so it is
                // bracket-quoted with every "]" doubled. For example, "a]b" becomes "[a]]b]", and
                // a null Pole becomes "[]".
                string kolumna = "[" + (Pole ?? "").Replace("]", "]]") + "]";

                // The comparison is exact and case-sensitive: "zam" falls to the broader query. A
                // null Tryb throws here, and the outer catch turns that into "Błąd".
                if (Tryb.Equals("ZAM"))
                {
                    q = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + kolumna + " WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
                }
                else {
                    q = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + kolumna + " WHERE p.prod_on<>0 order by g.nazwa";
                }

                
                string[] nazwy = { "nazwa" };
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                return w;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSklepy_ListaGrAsoZam:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the short names of active contractors whose KartotekaKH is 'ko', in alphabetical
        /// order. This call uses the IsTokenOkIU overload that takes no method name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy_skrot(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }


               
                string q = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZ_skrot";
                string[] nazwy = { "KONH_NAZ_skrot" };
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                return w;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the full names of the same contractors as Wypisz_Odbiorcy_skrot. This method has
        /// no dokdok guard before the token check.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }



             
                string q = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZWA";
                string[] nazwy = { "KONH_NAZWA" };
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                return w;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the full names of active contractors that have a KONTRAHENCI_parametry row with
        /// ActMagazyn set.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy(string user, string g, string idurzadzenia)
        {
            if (dokdok.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak init"); return "Brak init"; }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }



                
                string q = "";
                // The "(select top 1 1 …)=1" test works as an existence check. With no matching
                // parameter row the subquery yields NULL, which never equals 1, so that contractor
                // is left out.
                q = "Select [KONH_NAZWA] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZWA";
                string[] nazwy = { "KONH_NAZWA" };
                string w = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, q, nazwy);

                return w;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy:" + ex.ToString());
                return "Błąd";
            }
        }

    }
}
