/*
 * Builds and runs the SQL behind a mobile order screen through three web methods, each gated by
 * pb1.IsTokenOkIU. Every method answers the text "Błąd" when the token is refused or anything
 * throws. mk_Zamowienia_Lista_pozycje assembles one long SELECT over produkty, whose correlated
 * subqueries sum ordered, template, week-earlier and sales quantities per product for one customer
 * and one target day. The result goes back as the text pb1.SQL_SelectStr_pusta makes of it.
 * mk_Zamowienia_DajStatus reads a status_id from dok_zam, and mk_Zamowienia_UstawStatus writes one
 * to matching dok_zam rows. Both filter by the same customer short name, day offset from today and
 * group condition inputs that the list uses.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Data;
using System.Runtime.Serialization.Json;

namespace solmevel
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        #region Sklep

        #region Zamówienia
        /// <summary>
        /// Returns a delimited text table of active products for customer sklep_skrot on day
        /// today+dni. Each row carries ordered quantities, template quantity, the quantity ordered
        /// seven days earlier, recent sales and an entered flag. grupaPr and grAso narrow the
        /// products, any tryb other than "całość" keeps only products ordered or templated that
        /// day, and kurs picks which ilosc column is summed.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot,
                    string grupaPr, string dni, string tryb, string grAso, string kurs)
        {
            // Everything from the token check to the final query runs inside this try, so any
            // exception, including one caused by a null argument, is logged and answered with
            // "Błąd".
            try
            {
                // The token check runs before anything is logged or queried. Its false result
                // gives the same "Błąd" text as the catch block, so the caller cannot tell a
                // refused token from a failed query.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje") == false) { return "Błąd"; }

                // Each filter argument goes to pb1.dologuIU as its own "method:name:value" message
                // before the SQL is built, so these messages are sent even if a later step throws.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grupaPr:" + grupaPr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:dni:" + dni);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:grAso:" + grAso);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_Lista_pozycje:kurs:" + kurs);

                // sql receives one of three SELECT texts below. Every subquery there finds the
                // customer by konh_naz_skrot inside isnull(..., 0), so an unknown short name
                // matches konh_id 0 instead of failing. iloscsz sums active, non-holiday
                // dok_zam_szablony rows for the template day and the customer's template kind from
                // kontrahenci_parametry, which is 0 when it has none. iloscm7 sums orders from
                // seven days before the target day.
                string sql = "";
                // dniP is the day offset used by every date condition below: the day columns use
                // today+dniP and the previous-week columns use today+dniP−7, so dni "2" compares
                // today+2 with today−5.
                int dniP = 0;
                dniP = zmr.varlong(dni);

                // kurs becomes part of a column name, so only letters and digits are allowed
                string kursKol = new string((zmr.ReplaceAmrykany(kurs) ?? "").Where(char.IsLetterOrDigit).ToArray());

                // The group condition is built against p.ID_GRPROD, the outer produkty row, and is
                // placed into each subquery as {4} right after another condition with no joining
                // keyword. It must therefore be empty or begin with its own "and"; the grAso
                // clause added below follows that rule.
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // An empty grAso adds nothing, while a null grAso throws here and the catch turns
                // that into "Błąd". A non-empty value must equal p.grupa2 exactly.
                if(grAso.Equals("") == false)
                {
                    warunek_grpr += String.Format(@"
                        and p.grupa2 = '{0}'", zmr.ReplaceAmrykany(grAso));
                }

                // userID is placed unquoted into login_id={n} in the wpisano1 subquery, so its
                // text has to read as a SQL number for the query to parse.
                string userID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // The SQL variant depends on the exact text of pb1.NIP. One value gets
                // default-style columns, but its sprzedarzm7a adds dok_par receipts from four
                // further databases, matching products by prod_kod and shops whose konh_kod equals
                // the local customer's. Two other values get a numeric variant filtered by
                // act_sale, and any other value gets the default query. All three produce the
                // thirteen aliases listed in kolumny.
                if (pb1.NIP.Equals("6412035347"))
                {
                    // Placeholders: {0} customer short name, {1} the Dat condition on Dz.DATA for
                    // the target day, {2} template day from zmi.Conver_Szablony, {3} Dz.DATA a
                    // week earlier, {4} group condition, {5} receipt date a week earlier, {6}
                    // deletion date, {7}-{9} login, user and device, {10} the week-earlier receipt
                    // date for the other databases, {11} CzyProdukujemy, {12} kurs suffix. ilosc1
                    // and ilosc2 skip positions with a non-empty OdbiorcaStr1 comment; iloscS sums
                    // exactly those.
                    sql = String.Format(@"SELECT 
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
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_filia1-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_filia1-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_filia1-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_filia1-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_filia2-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_filia2-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_filia2-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_filia2-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                         +isnull((select round(sum(dzz.zddout_ilosc),3)  from [fendavan_filia3-mdb].dbo.dok_par_zawart as dzz inner join [fendavan_filia3-mdb].dbo.dok_par as dz on dzz.ddout_id=dz.ddout_id  inner join [fendavan_filia3-mdb].dbo.produkty as pp on pp.prod_id=dzz.prod_id  
                                    where pp.prod_kod=p.prod_kod 
                                    and dz.id_sklepu in (Select sk.KONH_ID from [fendavan_filia3-mdb].dbo.KONTRAHENCI as sk inner join KONTRAHENCI as skg on sk.konh_kod=skg.konh_kod where skg.KONH_NAZ_SKROT = '{0}')
                                    and {10}
                                    {4}
                                ) ,0) 
                        as sprzedarzm7a
                        ,{11} as CzyProdukujemy
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "Dz.DATA", DateTime.Today.AddDays(dniP))
                        , zmi.Conver_Szablony(user,g,idurzadzenia,DateTime.Today.AddDays(dniP), "0")
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.DATA", DateTime.Today.AddDays(dniP - 7))
                        , warunek_grpr
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniP - 7))
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dniP))
                        , userID, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniP - 7))
                        , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "p")
                        , kursKol
                        );
                }
                else if(pb1.NIP == "!9441860268" || pb1.NIP == "!9442182089")
                {
                    // This variant orders its arguments differently: {5} is the deletion date,
                    // {6}-{8} are login, user and device, {9} is the week-earlier receipt date,
                    // {10} is CzyProdukujemy and {12} is still the kurs suffix. Its ilosc1, ilosc2
                    // and iloscS stay numeric and fall back to 0 through isnull. iloscs7 is a
                    // constant 0, sprzedarzm7a sums only local receipts, and products are filtered
                    // by act_sale instead of ACT_mobile_sklep.
                    sql = String.Format(@"SELECT 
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
                        zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "Dz.DATA", DateTime.Today.AddDays(dniP))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "0")
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.DATA", DateTime.Today.AddDays(dniP - 7))
                        , warunek_grpr
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dniP))
                        , userID, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniP - 7))
                        , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "p")
                        , ""
                        , kursKol
                        );
                }
                else
                {
                    // Default variant, with the same placeholder order as the first one. ilosc1,
                    // ilosc2 and iloscS have no isnull, so a product with no matching positions
                    // yields NULL there. Otherwise the rounded sum is cast to text and ".000000"
                    // is removed, so a sum printed as 5.000000 becomes 5. wpisano1 is '1' if any
                    // order line exists that day, else '1' if a matching 'zamowienia' deletion
                    // record exists for this login, user, device, product, customer and day, else
                    // ''.
                    sql = String.Format(@"SELECT 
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
                        ,isnull((select round(sum(dzz.zddout_ilosc),3)  from dok_par_zawart as dzz inner join dok_par as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {10}
                                        {4}
                                ) ,0) as sprzedarzm7a
                            ,{11} as CzyProdukujemy
                    from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                        zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "Dz.DATA", DateTime.Today.AddDays(dniP))
                        , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "0")
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.DATA", DateTime.Today.AddDays(dniP - 7))
                        , warunek_grpr
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniP - 7))
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dniP))
                        , userID, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniP - 7))
                        , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "p")
                        , kursKol
                        );
                }

                // Any tryb other than "całość", compared after ToLower so letter case is ignored,
                // appends a filter. It keeps only products whose order sum for the target day, or
                // whose template sum, is non-zero. A null tryb throws and ends in "Błąd".
                if (tryb.ToLower().Equals("całość") == false)
                {
                    // The appended text starts with "and" and continues the WHERE of whichever
                    // variant was chosen. {5} is the kurs suffix, so the same ilosc column is
                    // tested as is summed above. Unlike ilosc1, the order sum here neither applies
                    // the group condition nor skips commented positions, so a product ordered only
                    // in such positions still passes.
                    sql += string.Format(@"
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
                            zmr.ReplaceAmrykany(sklep_skrot)
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "Dz.DATA", DateTime.Today.AddDays(dniP))
                            , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "0")
                            , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP - 7), "Dz.DATA", DateTime.Today.AddDays(dniP - 7))
                            , warunek_grpr
                            , kursKol);
                }

                // The group condition is added once more to the outer WHERE, with any "dz." alias
                // rewritten to "p." so it filters the produkty rows themselves. This is what
                // removes products outside grupaPr and grAso from the list; inside the subqueries
                // it only limits what is summed.
                sql += warunek_grpr.Replace("dz.","p.");

                // Rows come back in p.prod_numer_id order; this clause has to stay last, after
                // every WHERE addition above.
                sql += String.Format(@"
                        order by p.prod_numer_id"
                        );

                // These names must match the SELECT aliases, and their order, not the SELECT
                // order, is what is handed to pb1.SQL_SelectStr_pusta. A new column must be added
                // to all three variants and here.
                string[] kolumny = new string[] { "prod_id", "prod_naz_skrot", "ilosc1", "ilosc2", "iloscm7", "iloscsz", "prod_nazwa_id", "iloscs7", "wpisano1", "sprzedarzm7a", "CzyProdukujemy", "iloscS", "grupa2" };
                // The text pb1.SQL_SelectStr_pusta builds with the "#" and "!@$!" separator
                // arguments is returned to the caller unchanged.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
            }
            catch (Exception er)
            {
                // The full exception text goes to pb1.dologuBłądIU, while the client only ever
                // sees "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_Lista_pozycje:" + er.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns status_id of a dok_zam row for customer sklep_skrot on day today+dni within the
        /// group condition. It answers "Błąd" when the token fails, no value can be taken from the
        /// result, or anything throws.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_DajStatus(string user, string g, string idurzadzenia, string sklep_skrot,
                    string grupaPr, string dni, string tryb, string kurs)
        {
            try
            {
                // Same gate as in the list method: nothing is queried for a refused token.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus") == false) { return "Błąd"; }

                
                string sql = "";
                int dniP = 0;
                // dni gives the same day offset as in mk_Zamowienia_Lista_pozycje, so the status
                // is read for the same day the list shows.
                dniP = zmr.varlong(dni);

                // Here the group condition is built against dz.ID_GRPROD on the dok_zam header,
                // not against products as in the list.
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // This uses top 1 without ORDER BY, so when several dok_zam rows match the
                // customer, day and group, the query does not fix whose status comes back. An
                // unknown short name resolves to konh_id 0 through isnull.
                sql += String.Format(@"
                        select top 1 dz.status_id from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        "
                        , zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "Dz.DATA", DateTime.Today.AddDays(dniP))
                        , warunek_grpr
                        );
                string[] kolumny1 = new string[] { "status_id" };
                // pb1.SQL_Select receives a single column name, and the status is then read from
                // index 0 of the array it returns.
                string[] tab1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny1);

                // The inner try catches a failing tab1[0] access, for example when tab1 has no
                // element, and turns it into a logged "Błąd" answer, the same text the outer
                // handler gives.
                try
                {
                    // The value goes to pb1.dologuIU before being returned, so each successful
                    // read leaves one message with the status.
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Zamowienia_DajStatus:" + tab1[0] + ":");
                    return tab1[0];
                }
                catch (Exception er)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + er.ToString());
                    return "Błąd";
                }
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_DajStatus:" + er.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Sets status_id to the given number on every dok_zam row for customer sklep_skrot on day
        /// today+dni that meets the group condition. It returns the text pb1.WykonajUPD gives back,
        /// or "Błąd" for a refused token, a non-integer status_id or any exception.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_UstawStatus(string user, string g, string idurzadzenia, string sklep_skrot,
                    string grupaPr, string dni, string tryb, string status_id)
        {
            try
            {
                // The token check comes first, so a refused caller causes no message and no
                // update.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_UstawStatus") == false) { return "Błąd"; }

                // The shop and requested status are sent through pb1.dologuBłądIU, tagged "Błąd:",
                // before the status is validated, so every request that passes the token check
                // leaves a message there, valid or not.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + sklep_skrot + ":" + status_id);

                int statusIdP;
                // status_id must parse as an int after zmr.ReplaceAmrykany: "3" passes, while "3a"
                // or "" returns "Błąd" before any SQL is built. The parsed int, not the raw text,
                // goes into the statement.
                if (int.TryParse(zmr.ReplaceAmrykany(status_id), out statusIdP) == false) { return "Błąd"; }

                string sql = "";
                int dniP = 0;
                dniP = zmr.varlong(dni);

                // This is built on dz.ID_GRPROD like in mk_Zamowienia_DajStatus, so with the same
                // inputs the update covers the rows among which that method picks its status.
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // update ... from dok_zam as dz changes every matching row, not just one. An
                // unknown short name makes the isnull lookup yield konh_id 0, so only rows stored
                // with konh_id 0 would change. {3} is the parsed int, written as a plain number.
                sql += string.Format(@"
                        update dz set dz.status_id={3} from dok_zam as dz where dz.konh_id= isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                        and {1}
                        {2}
                        ",
                        zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniP), "Dz.DATA", DateTime.Today.AddDays(dniP)),
                        warunek_grpr,
                        statusIdP
                        );

                try
                {
                    // Whatever pb1.WykonajUPD returns is passed through unchanged; only an
                    // exception thrown by it is turned into "Błąd" here.
                    string zwroc=pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    return zwroc;
                }
                catch (Exception er)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + er.ToString());
                    return "Błąd";
                }
            }
            catch (Exception er)
            {
                // The outer handler covers failures before the update call, such as in the token
                // check, the group condition or the date condition.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Zamowienia_UstawStatus:" + er.ToString());
                return "Błąd";
            }
        }
        #endregion
        #endregion
    }
}
