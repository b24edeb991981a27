/*
 * Answers a device's request for the order lines of one store on a chosen day, as a single
 * delimited string. The web method checks the caller's token, logs every parameter, and turns the
 * day offset into a target date and a date one week earlier. It then builds one large SELECT over
 * `produkty`, picking one of three query shapes from the configured `pb1.NIP`. It narrows the rows
 * by price, by mode and by group filters, and hands the text to `pb1.SQL_SelectStr_pusta` for
 * serialising. `TSQ_0KF` is a separate helper that builds a SQL CASE expression for formatting a
 * quantity field.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Web.Configuration;

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        //---------------------------------------------------------
        //
        // METODY WEBOWE
        //
        //---------------------------------------------------------
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb, string grAso, string kurs, string rodzajzam, string rodzajaso)
        {
            // Returns "Błąd" before any logging or SQL when the token check fails. A failed token
            // and a failed query both return the same text, so the caller cannot tell them apart.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje"))
            { return "Błąd"; }
            // Each parameter is logged as its own entry, tagged with the method name, before any
            // SQL is built.
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:rodzajzam:" + rodzajzam);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:rodzajaso:" + rodzajaso);

            try
            {
                // Holds the SQL text, built up step by step. The same variable later gets the
                // price filter, the mode filter, the group filter and the ORDER BY appended.
                String t = "";
                int i_dz = 0;
                // Day offset from today, parsed from `dni`. For example, "1" makes the target date
                // tomorrow and the week-earlier date today minus 6. Every date argument below is
                // derived from `Today.AddDays(i_dz)` or `Today.AddDays(i_dz - 7)`.
                i_dz = zmr.varlong(dni);

                // Group and holiday filter written against `dz` columns. It is used as `{4}`
                // inside the subqueries only in the final else branch.
                String wagGr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                wagGr += zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:wagGr :" + wagGr);

                // Second filter variant, written against `p.ID_GRPROD`. It is used as `{4}` inside
                // the subqueries of the first two branches and in the mode filter. At the end it
                // is also appended to the outer WHERE in every branch.
                String wagGrAso = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                wagGrAso += zms.SYS_WAR_swiąASO(user, g, idurzadzenia, zmr.ReplaceAmrykany(rodzajzam));
                // With no order kind given, only products with `ACT_mobile_sklep` non-zero are
                // kept. A non-empty `rodzajaso` adds a `rodzaj` match, and a non-empty `grAso`
                // adds a `p.grupa2` match.
                if (zmr.ReplaceAmrykany(rodzajzam).Equals(""))
                { wagGrAso += " and ACT_mobile_sklep <> 0"; }
                if (!zmr.ReplaceAmrykany(rodzajaso).Equals(""))
                { wagGrAso = wagGrAso + " and rodzaj='" + zmr.ReplaceAmrykany(rodzajaso) + "'"; }
                if (!grAso.Equals(""))
                { wagGrAso += String.Format(@"
                        and p.grupa2 = '{0}'", zmr.ReplaceAmrykany( grAso)); }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:wagGrAso:" + wagGrAso);

                // Looked up for the store and placed into the deletion-log subquery as `login_id`,
                // which builds the `wpisano1` column.
                String userID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // Three query shapes exist. This one is used when `pb1.NIP` equals the listed
                // value. The next branch is used when it equals either of two other listed values,
                // and every other value falls to the else branch.
                if (pb1.NIP.Equals("6412035347"))
                {
                    // `{12}` is the digits of `kurs`, added as a column suffix: "k1" gives
                    // `dzz.ilosc1`, and a value with no digits gives plain `dzz.ilosc`. `ilosc1`
                    // and `ilosc2` sum order lines for the target date, excluding orders with a
                    // recipient (`odbiorcastr`) or a matching comment with `OdbiorcaStr1`;
                    // `iloscS` sums exactly those excluded lines. `iloscsz` comes from active
                    // non-holiday templates for the day and the contractor's template kind.
                    // `iloscm7` and `iloscs7` cover the date one week earlier. `wpisano1` is '1'
                    // if any order line or deletion record exists, else ''. `sprzedarzm7a` adds
                    // sales from four other databases, matched by `prod_kod` and contractor
                    // `konh_kod`.
                    t = String.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,p.grupa2
                        ,(select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and dz.odbiorcastr='' and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select round(sum(dzz.ilosc{12}+dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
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
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_sklep2-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep2-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep2-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep2-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_sklep3-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep3-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep3-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep3-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_sklep4-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_sklep4-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_sklep4-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_sklep4-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                        as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        from produkty as p where 1=1
                            and prod_on <> 0 ",

                       zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "Dz.DATA", System.DateTime.Today.AddDays(i_dz))
                       , zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "0")
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.DATA", System.DateTime.Today.AddDays(i_dz - 7))
                       , wagGrAso
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(i_dz - 7))
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(i_dz))
                       , userID//7
                       , zmr.ReplaceAmrykany(user)//8
                       , zmr.ReplaceAmrykany(idurzadzenia)//9
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(i_dz - 7))//10
                       , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "p")
                       , new String(zmr.ReplaceAmrykany(kurs).Where(char.IsDigit).ToArray()));
                }
                else if (pb1.NIP.Equals("!9441860268") || pb1.NIP.Equals("!9442182089"))
                {
                    // Differs from the first shape in several ways. `ilosc1`, `ilosc2` and
                    // `iloscS` are wrapped in `isnull`, so they give 0 rather than NULL when
                    // nothing matches. `ilosc1` and `ilosc2` do not require an empty
                    // `odbiorcastr`. `iloscs7` is a constant 0, `sprzedarzm7a` reads only the
                    // local `dok_par`, and products also need `act_sale<>0`. The argument indices
                    // shift here: `{5}` is the deletion date, `{6}` to `{8}` are user id, login
                    // and device, `{9}` is the sales date, `{10}` is the production flag, `{11}`
                    // is empty, and `{12}` is still the `kurs` digits.
                    t = String.Format(@"SELECT 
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
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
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
                        zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "Dz.DATA", System.DateTime.Today.AddDays(i_dz))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "0")
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.DATA", System.DateTime.Today.AddDays(i_dz - 7))
                        , wagGrAso
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(i_dz))
                        , userID
                        , zmr.ReplaceAmrykany(user)
                        , zmr.ReplaceAmrykany(idurzadzenia)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(i_dz - 7))//9
                        , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "p")
                        , ""
                        , new String(zmr.ReplaceAmrykany(kurs).Where(char.IsDigit).ToArray()));
                }
                else
                {
                    // The default shape is assembled in pieces so that the `prod_nazwa_id` column
                    // can vary. The remaining columns are then formatted with the same argument
                    // order as the first shape, except that `{4}` is `wagGr` (the `dz`-based
                    // filter) instead of `wagGrAso`.
                    t = String.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot");

                    // For this one `NIP` value, the product name column is returned as the product
                    // code, a space, and the name. It keeps the `prod_nazwa_id` alias, so the
                    // output column list does not change.
                    if (pb1.NIP.Equals("8220003453"))
                    {
                        t += String.Format(@"
                        ,p.prod_kod+' '+p.prod_nazwa_id  as prod_nazwa_id");
                    }
                    else
                    {
                        t += String.Format(@"
                        , p.prod_nazwa_id");
                    }
                    // These subqueries match the first shape's, except that `ilosc1` and `ilosc2`
                    // do not test `dz.odbiorcastr=''`, and `sprzedarzm7a` reads only the local
                    // `dok_par` for the store.
                    t += String.Format(@"
                        ,p.grupa2
                        ,(select round(sum(dzz.ilosc{12}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc1
                        ,(select round(sum(dzz.ilosc2),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                         ) as ilosc2
                        ,(select round(sum(dzz.ilosc{12}+dzz.ilosc2),3) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                                        and {1}
                                        {4}
                                        and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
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
                            and prod_on <> 0 ",
                       zmr.ReplaceAmrykany(sklep_skrot)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "Dz.DATA", System.DateTime.Today.AddDays(i_dz))
                       , zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "0")
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.DATA", System.DateTime.Today.AddDays(i_dz - 7))
                       , wagGr
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(i_dz - 7))
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "usunieto.DATA_DOKUMENTU", System.DateTime.Today.AddDays(i_dz))
                       , userID
                       , zmr.ReplaceAmrykany(user)
                       , zmr.ReplaceAmrykany(idurzadzenia)
                       , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(i_dz - 7))
                       , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "p")
                       , new String(zmr.ReplaceAmrykany(kurs).Where(char.IsDigit).ToArray()));
                }

                // The store's price list name is needed to build the price condition below. It is
                // read separately, before the price filter is appended.
                String cena = "";
                String sql2 = String.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", zmr.ReplaceAmrykany(sklep_skrot));
                try
                {
                    String[] zm_p = { "lcen_nazwa_id" };
                    // Only the first returned value is used. If no row or value is returned, the
                    // resulting exception is caught below.
                    cena = pb1.SQL_Select(user, g, idurzadzenia, sql2, zm_p)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + cena);
                }
                catch (Exception e)
                {
                    // On failure a fixed marker is stored instead, so the price expression can
                    // still be built; the error is logged, and the query continues.
                    cena = "!!!!@!@!@!@!@";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:" + e.ToString());
                }
                // Applied only when no order kind is given. It keeps products that have a non-zero
                // `CENA_PO_RABACIE_B` discount price for this store, or a non-zero price from the
                // store's price list on the target date.
                if (rodzajzam.Equals(""))
                {
                    // The parentheses keep the two price alternatives joined by OR from loosening
                    // the AND conditions that come before them.
                    t += " and (";
                    t = t + @"     
                                        (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                        inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                        where k.konh_naz_skrot='" + zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                            and rc.prod_id=p.prod_id 
                                                            and rc.[CENA_PO_RABACIE_B]<>0
                                        )=1";
                    t = t + " or " + zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), cena, "p.") + "<>0";
                    t += " )";
                }

                // Any `tryb` other than "całość" (compared in lower case) keeps only products with
                // a non-zero ordered quantity on the target date, or a non-zero template quantity
                // for the day. For example, "CAŁOŚĆ" also returns all products.
                if (!tryb.ToLower().Equals("całość"))
                {
                    // Unlike the `iloscsz` column, this template check has no `czyswiateczne=0`
                    // condition. The order-quantity check here does not apply the group filter.
                    // `{5}` again selects the `ilosc` column suffix from `kurs`.
                    t += String.Format(@"
                        and (
                        isnull((select round(sum(dzz.ilosc{5}),3)  from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}) ,0)<>0 
                        or      
                        isnull((select round(sum(dz.ilosc{5}),3)  from dok_zam_szablony as dz  
                                where       dz.dzien='{2}'
                                        and dz.ACTIVE<>0
                                        and dz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                        {4}
                        ),0) <>0
                        )", zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "Dz.DATA", System.DateTime.Today.AddDays(i_dz))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz), "0")
                        , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(i_dz - 7), "Dz.DATA", System.DateTime.Today.AddDays(i_dz - 7))
                        , wagGrAso
                        , new String(zmr.ReplaceAmrykany(kurs).Where(char.IsDigit).ToArray()));
                }
                // Appended after all other conditions, so the group, order-kind and `grupa2`
                // restrictions apply to the outer `produkty` rows in every branch, including the
                // else branch, whose subqueries used `wagGr`.
                t += wagGrAso;
                // Rows are ordered by `prod_numer_id`, which is not among the returned columns.
                t += String.Format(@"
                        order by p.prod_numer_id");
                // Sets the order of the values in the returned string, which differs from the
                // SELECT order. Every name must match a column alias of whichever shape was built.
                String[] p ={"prod_id"
                                        ,"prod_naz_skrot"    
                                        ,"ilosc1"            
                                        ,"ilosc2"            
                                        ,"iloscm7"        
                                        ,"iloscsz"              
                                        , "prod_nazwa_id"
                                        , "iloscs7"
                                        , "wpisano1"
                                        , "sprzedarzm7a"
                                        , "CzyProdukujemy"
                                        , "iloscS"
                                        , "grupa2"};
                // Passes the column list and the two separator strings, "#" and "!@$!", used to
                // build the returned text.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, t, p, "#", "!@$!");
            }
            catch (Exception e)
            {
                // Any exception while building or running the query is logged with its full text,
                // and the generic error string is returned.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:e  :" + e.ToString());
                return "Błąd";
            }
        }



        //---------------------------------------------------------
        //
        // METODY NIEWEBOWE
        //
        //---------------------------------------------------------


        //FUNKCJE
        //---------------------------------------------------------
        public String TSQ_0KF(String pole, int ile, String dod)
        {

            // Stays empty when `ile` is outside 1 to 4. In that case the non-integer case gets
            // `t_FT_N + pole` with no suffix.
            String red = "";

            // Picks the constant suffix used for values with a fractional part, by the number of
            // decimal places in `ile`.
            if (ile == 1)
            {
                red = TSQL_0K0;
            }
            else if (ile == 2)
            {
                red = TSQL_0K00;
            }
            else if (ile == 3)
            {
                red = TSQL_0K000;
            }
            else if (ile == 4)
            {
                red = TSQL_0K0000;
            }
            // Checks whether the value is whole at `ile` decimals. With `ile` 2, 3.00 rounds to 3
            // both ways and takes the `TSQL_0` form. 3.25 gives 3 against 3.25 and takes the `red`
            // form.
            String t1_ilosc = "(case when round(" + pole + ",0)=round(" + pole + "," + ile.ToString() + ") then " + t_FT_N + pole + TSQL_0 + " else " + t_FT_N + pole + red + " end)";
            // A zero value yields an empty string. `dod` is concatenated only in the non-zero
            // branch, so it never appears for zero.
            return "(case when " + pole + "=0 then '' else " + t1_ilosc + dod + " end)";
        }
    }


}
