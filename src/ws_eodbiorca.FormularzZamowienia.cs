/*
 * Builds and runs one large SQL query that lists the products for a store's order form on a chosen
 * day, and returns per-product quantities as one delimited string. The web method first checks
 * that the service is initialised and that the caller's token is valid, logs its inputs, and turns
 * the day offset into a target date and the date a week earlier. One of three query variants is
 * picked by comparing pb1.NIP to literal values. Every variant then gets the same price filter,
 * optional mode filter, group filter and ordering. pb1 runs the query and writes the log, while
 * zmr, zms, zmi and zmw supply escaped values, date conditions and SQL fragments.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
namespace solmevel
{
    public partial class ws_eodbiorca : WebService
    {
        /// <summary>
        /// Web method returning the product list for the order form. sklep_skrot selects the store
        /// by its short name, and grupaPr and grAso narrow it by product group and grupa2. dni is a
        /// day offset from today, tryb picks between all products and only those already ordered or
        /// templated, and kurs is spliced into the quantity column name. On success it returns
        /// pb1's serialised result; on an uninitialised service, a bad token or any exception it
        /// returns a short status string instead.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, String grupaPr, String dni, String tryb, String grAso, String kurs)
        {
            // Nothing is queried while dokdok is still an empty string. The caller gets a readable
            // status instead of an exception from the database layer.
            if (dokdok.Equals(""))
            {
                // This is logged under the caller's identity so the failed call can be traced per
                // user and device.
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // Every call must pass pb1's token check for this user, g and device. The method name
            // is passed along with them, and any failure ends the call before logging or SQL work
            // starts.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje"))
            {
                // This is the same text the outer catch returns, so a caller cannot tell a token
                // failure from a query error by the return value alone.
                return "Błąd";
            }
            // Each raw input parameter is logged before any sanitising, so the log shows exactly
            // what the client sent.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);
            // kurs becomes a column-name suffix, as in dzz.ilosc{12}, so only letters, digits and
            // underscores are kept. For example "2 x" becomes "2x", and an empty result refers to
            // the plain ilosc column. A null kurs stays null here.
            if (kurs != null) kurs = new String(kurs.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
            // Everything from here to the final return is wrapped so that any exception is logged
            // and turned into "Błąd". This includes a null grAso or tryb, which throw on Equals or
            // ToLower.
            try
            {
                // wyk accumulates the full SQL text. The branch chosen below writes its SELECT
                // list, and later steps append WHERE conditions and ORDER BY.
                String wyk = "";
                int wdni = 0;
                // wdni is the day offset from today that every date condition uses. Today+wdni is
                // the target day, and Today+wdni-7 is the same weekday one week earlier. For
                // example, dni "1" gives tomorrow and six days ago.
                wdni = zmr.varlong(dni);
                // wsp1 is the product-group condition on p.ID_GRPROD built by zms. It is inserted
                // as {4} into most subqueries and appended again to the outer WHERE at the end.
                String wsp1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // An empty grAso adds no subgroup filter. A non-empty one further restricts wsp1
                // to products whose grupa2 equals it.
                if (!grAso.Equals(""))
                {
                    wsp1 = wsp1 +
                        String.Format(@"
                        and p.grupa2 = '{0}'",
                        zmr.ReplaceAmrykany(grAso)
                        );
                }

                // usr is the login id resolved for this store. It is placed unquoted into
                // login_id={n} in the deletion-log lookup, so it must already be a SQL-ready
                // value.
                String usr = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // user and device are placed inside quoted SQL literals (kto_usunol and komp).
                // Doubling apostrophes keeps them inside the quotes, e.g. a'b becomes a''b. A null
                // becomes an empty string.
                String userSql = (user ?? "").Replace("'", "''");
                // The device id is escaped the same way; the query prefixes it with 'ANDR:' when
                // it is compared to komp.
                String urzadzenieSql = (idurzadzenia ?? "").Replace("'", "''");

                // First variant, chosen when pb1.NIP equals this literal. Here sprzedarzm7a adds
                // the week-earlier sales from four other databases to the local data.
                if (pb1.NIP.Equals("6412035347"))
                {
                    // ilosc1, ilosc2 and iloscS are cast to text and have a ".000000" suffix
                    // stripped, e.g. "5.000000" becomes "5"; with no matching rows they are NULL.
                    // iloscsz is the active template quantity for the weekday from zmi. wpisano1
                    // is '1' if any order line exists on the target day, otherwise '1' if this
                    // login, user and device logged a deletion for the product that day, otherwise
                    // ''. sprzedarzm7a matches other databases' products by prod_kod and stores by
                    // konh_kod. Placeholders {0}..{12} follow the argument list below.
                    wyk = String.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}+dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
                         ) as iloscS
                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {3}
                                        {4}
                                 ) ,0) as iloscm7
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs7
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano1
                         ,isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_sklepy-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklepy-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id inner join [fendavan_sklepy-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklepy-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_punkt_b-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_punkt_b-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_punkt_b-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_punkt_b-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_punkt_c-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_punkt_c-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_punkt_c-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_punkt_c-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_punkt_d-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_punkt_d-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_punkt_d-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_punkt_d-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                        as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "Dz.DATA", DateTime.Today.AddDays(wdni)),
                    zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "0"),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.DATA", DateTime.Today.AddDays(wdni - 7)),
                    wsp1,
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(wdni - 7)),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(wdni)),
                    usr,
                    userSql,
                    urzadzenieSql,
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(wdni - 7)),
                    zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "p"),
                    zmr.ReplaceAmrykany(kurs)
                    );
                    
                }
                else if (pb1.NIP.Equals("!9441860268")  || pb1.NIP.Equals("!9442182089"))
                {
                    // Second variant, chosen when NIP equals either literal. Its quantities are
                    // numeric and default to 0 through isnull. iloscs7 is a constant 0,
                    // sprzedarzm7a comes only from local dok_par, and products must have
                    // act_sale<>0. Argument {11} is an empty string that the text does not
                    // reference, so the order of the remaining arguments differs from the other
                    // branches.
                    wyk = String.Format(@"SELECT 
                        p.prod_id 
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                         and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                               ),0) as ilosc1
                        ,isnull((select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                                ),0) as ilosc2
                        ,isnull((select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
                                ),0) as iloscS
                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {4}
                        ),0) as iloscsz
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {3}
                                        {4}
                                ) ,0) as iloscm7
                        ,0 as iloscs7
                        ,isnull(
                                (select top 1 '1'   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                )
                                ,isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano1
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {9}
                                        {4}
                                ) ,0) as sprzedarzm7a
                            ,{10} as CzyProdukujemy
                            from produkty as p where 1=1
                            and prod_on<>0 and act_sale<>0",
                            zmr.ReplaceAmrykany(sklep_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "Dz.DATA", DateTime.Today.AddDays(wdni)),
                            zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "0"),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.DATA", DateTime.Today.AddDays(wdni - 7)),
                            wsp1,
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(wdni)),
                            usr,
                            userSql,
                            urzadzenieSql,
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(wdni - 7)),
                            zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "p"),
                            "",
                            zmr.ReplaceAmrykany(kurs)
                            );
                }
                else
                { 
                // Third, default variant. Its SELECT list is built in pieces so that only the
                // prod_nazwa_id column varies by NIP.
                wyk = String.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot");
                    // For this NIP value the returned prod_nazwa_id is the product code, a space,
                    // and the name. The alias is kept so the column list passed to pb1 still finds
                    // it.
                    if (pb1.NIP.Equals("8220003453"))
                    {
                       // prod_kod and prod_nazwa_id are joined with SQL '+'. If either is NULL,
                       // the combined name is NULL.
                       wyk = wyk+ String.Format(@"
                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id");


                    }
                    else
                    {
                        // Every other NIP gets the plain product name column.
                        wyk = wyk + String.Format(@"
                        , p.prod_nazwa_id");
                    }
                    // The rest of the default SELECT matches the first variant, with the same
                    // text-formatted ilosc1, ilosc2 and iloscS and the same argument order. The
                    // difference is that sprzedarzm7a reads only the local dok_par tables.
                    wyk = wyk + String.Format(@"
                        ,p.grupa2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select replace(cast(round(sum(dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select replace(cast(round(sum(dzz.ilosc{12}+dzz.ilosc2),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1
                         ) as iloscS
                        ,isnull((select round(sum(dz.ilosc{12}),3)  from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{2}'
                                          and dz.ACTIVE<>0
                                          and dz.prod_id=p.prod_id 
                                          and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                         {4}
                        ),0) as iloscsz
                        ,isnull((select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {3}
                                        {4}
                                 ) ,0) as iloscm7
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {5}
                                        {4}
                                 ) ,0) as iloscs7
                        ,isnull(
                                (select top 1 '1'  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                ),isnull(
                                (SELECT top 1 '1' FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={7}   and kto_usunol='{8}' and komp='ANDR:'+'{9}' and usunieto_zawart.prod_id=p.prod_id and {6}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                )
                                ,'')
                                ) as wpisano1
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {10}
                                        {4}
                                ) ,0) as sprzedarzm7a
                            ,{11} as CzyProdukujemy
                    from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "Dz.DATA", DateTime.Today.AddDays(wdni)),
                    zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "0"),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.DATA", DateTime.Today.AddDays(wdni - 7)),
                    wsp1,
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(wdni - 7)),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(wdni)),
                    usr,
                    userSql,
                    urzadzenieSql,
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(wdni - 7)),
                    zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "p"),
                    zmr.ReplaceAmrykany(kurs)
                    );
                }

                // cendod holds the store's price-list name, which the price condition below needs.
                String cendod = "";
                // The store short name is escaped by zmr before it is quoted. "top 1" takes only
                // the first match if several stores share the short name.
                String sql = String.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                // A failed lookup is not fatal; the query still runs with a placeholder price-list
                // name.
                try
                {
                    // wynik2 names the single column pb1.SQL_Select should read, and element [0]
                    // of its result is taken as the name.
                    String[] wynik2 = { "lcen_nazwa_id" };
                    // An empty result array would throw IndexOutOfRange here, and the catch below
                    // would handle it.
                    cendod = pb1.SQL_Select(user, g, idurzadzenia, sql, wynik2)[0];
                    // The resolved price-list name is logged next to the store so pricing problems
                    // can be traced.
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + cendod);
                }
                catch (Exception cc)
                {
                    // Replaces the name with a fixed marker so T_CENNIKI_CenaStr still gets a
                    // string.
                    cendod = "!!!!@!@!@!@!@";
                    // The full exception text goes to pb1's error log.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:"+cc.ToString());
                }
                // Opens a parenthesised OR group appended to the outer WHERE. The closing bracket
                // is added a few lines later, so these three appends must stay together and in
                // order.
                wyk = wyk + " " +
                              @"
                                      and (";
                // First alternative: the store has a rabate-price row for this product with a
                // nonzero CENA_PO_RABACIE_B.
                wyk = wyk + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                // Second alternative: the price expression zmw builds for the target date, price
                // list cendod and alias prefix "p." is nonzero. Products with neither a discount
                // price nor a list price are dropped.
                wyk = wyk + @" or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia,DateTime.Today.AddDays(wdni), cendod, "p.") + @"<>0";
                // Closes the OR group opened above.
                wyk = wyk + " )";
                // Any tryb other than "całość", compared case-insensitively via ToLower, keeps
                // only products already ordered for the target day or present in an active
                // template for that weekday.
                if (!tryb.ToLower().Equals("całość"))
                {
                    // The order-sum subquery here has no group filter and no comment check, while
                    // the template subquery applies wsp1 as {4}. Argument {5} is the sanitised
                    // kurs suffix, and argument {3} is passed but not referenced.
                    wyk = wyk + String.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc{5}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc{5}),3)  from dok_zam_szablony as dz  
                                where dz.czyswiateczne=0 
                                        and dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "Dz.DATA", DateTime.Today.AddDays(wdni)),
                        zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(wdni), "0"),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(wdni - 7), "Dz.DATA", DateTime.Today.AddDays(wdni - 7)),
                        wsp1,
                        zmr.ReplaceAmrykany(kurs)
                        );
                }
                // The group filter is appended to the outer produkty query, with any "dz." alias
                // prefix rewritten to "p." so it refers to the outer table.
                wyk = wyk + wsp1.Replace("dz.", "p.");

                // Rows come back in p.prod_numer_id order, which is the order the client receives
                // them in.
                wyk = wyk + String.Format(@"
                        order by p.prod_numer_id");

                // The column names pb1 reads from each row, in this order. Every one must exist as
                // a column or alias in all three SELECT variants.
                String[] wynik = { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy", "iloscS", "grupa2" };

                // pb1 runs the assembled SQL and serialises every row into one string, using "#"
                // and "!@$!" as its two separator arguments.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, wyk, wynik, "#", "!@$!");

            }
            catch (Exception bb)
            {
                // The full exception, including a null grAso or tryb or a failed query, is written
                // to pb1's error log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + bb.ToString());
                // The caller only sees "Błąd", so the log is the only place the cause is recorded.
                return "Błąd";
            }
        }
    }
}
