/*
 * Serves a shop's orders (dok_zam rows for a contractor found by its short name). It can list
 * recent orders, list the lines of one order, list a blank product sheet for a day, check whether
 * a template or an order exists for a day, create an order header for a day, and run a stock-take
 * check. All endpoints except the two SYS_ pass-throughs first call pb1.IsTokenOkIU with the user,
 * g and device values and return "Błąd" when it gives false. Most of them then build SQL text with
 * String.Format, pass each caller value through zmr.ReplaceAmrykany first, and let pb1 run it. The
 * create methods first look for an order with the same shop, day, group filter and czyswiateczne
 * value and return its ZAM_ID instead of inserting another. After inserting, they read back the
 * highest ZAM_ID for that shop.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    /// <summary>
    /// Summary description for ws_esklepy
    /// </summary>
    public partial class ws_esklepy : System.Web.Services.WebService
    {




        /// <summary>
        /// Forwards the three arguments to zms.SYS_rodzaj_z_ID_urzadzenia and returns its string as
        /// is; no token check or try/catch wraps this call here.
        /// </summary>
        [WebMethod]
        public String SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        /// <summary>
        /// Plain pass-through to zms.SYS_Wersja with the same three arguments; the result goes back
        /// to the caller unchanged.
        /// </summary>
        [WebMethod]
        public String SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }

        /// <summary>
        /// Returns at most 20 orders (zam_id, data) of one shop whose date falls in the range built
        /// from oddnia and dodnia, newest first. Any exception, including a date text that fails to
        /// parse, is logged and turns into "Błąd".
        /// </summary>
        [WebMethod]
        public String Zamowienia_Lista_Dta(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            try
            {
                // The token check runs before any logging or parsing, so a rejected caller leaves
                // no trace from this method beyond what IsTokenOkIU itself does.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta") == false) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                // Od dnia
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                // The text is parsed with '/', ':' and ',' as the separators handed to
                // zmr.ToDateTimeMMDDYYYY; the raw and parsed values are both logged so the two can
                // be compared.
                DateTime oddniaDta = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + oddniaDta.ToString());
                // do dnia
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                DateTime dodniaDta = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + dodniaDta.ToString());

                // The KONTRAHENCI subquery is wrapped in isnull(...,0), so an unknown short name
                // does not raise an error: it becomes konh_id 0 and the query matches only orders
                // stored with konh_id 0. {1} is the date condition zmr.Dat builds on D.DATA; TOP
                // 20 with "order by d.data desc" keeps the 20 newest.
                string sql = String.Format(
                   @"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc"
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, oddniaDta, "D.DATA", dodniaDta));

               // These names must match the SELECT aliases; pb1.SQL_SelectStr_pusta takes the
               // columns in this array's order when it builds each row.
               String[] kolumny = { "zam_id", "data" };


                // Rows are joined with the "#" and "!@$!" separators passed here; every list
                // method in this class uses the same pair, so clients can read them the same way.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e1.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Same query as Zamowienia_Lista_Dta, but the window is fixed at 250 days back from
        /// DateTime.Today up to today. No success logging is done here.
        /// </summary>
        [WebMethod]
        public String Zamowienia_Lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista") == false) { return "Błąd"; }
                string sql = String.Format(
                   @"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc"
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "D.DATA", DateTime.Today));

                String[] kolumny = { "zam_id", "data" };


                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista:" + e1.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Despite the name, this reads no order. It lists every product with prod_on and
        /// ACT_mobile_sklep both non-zero for which the zmi.CzyProdukujemyStrSW expression for the
        /// parsed day is 0. Each row carries id_poz 0 and empty quantity, sys_op and opis columns,
        /// so the client gets a blank sheet to fill in.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia, string sklep_skrot, string dzien)
        {
            try
            {
                // Rejected tokens return "Błąd" before the day text is parsed.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta") == false) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta");
                // Od dnia
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                DateTime oddniaDta = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + dzien.ToString());

                // {1} is replaced by the SQL expression zmi.CzyProdukujemyStrSW returns for the
                // day and alias "p"; "{1}=0" keeps only products for which that expression
                // evaluates to 0. Rows are ordered by prod_numer_id.
                string sql = String.Format(
                  @"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,'' as ilosc1
                        ,'' as ilosc2
                        ,'' as sys_op
                        ,'' as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id"
                  , zmr.ReplaceAmrykany(sklep_skrot), zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, oddniaDta, "p"));

                // Output order follows this array, not the SELECT list, so opis comes before
                // sys_op in every row. Zamowienia_Lista_pozycje uses the same seven-column order,
                // so a blank sheet and a saved order have the same shape.
                String[] kolumny = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + e1.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists the lines of one order, given by zam_id, together with each product's name,
        /// rounded quantities and its first comment. The inner join to kontrahenci means a zam_id
        /// that belongs to a different shop yields no rows.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string zam_id)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje") == false) { return "Błąd"; }
                // Quantities are rounded to 3 places and cast to text. When that text ends in
                // '.000000', e.g. '5.000000', the replace leaves '5'; a fractional value such as
                // '2.500000' keeps all its digits. opis takes the first comment row matching
                // zam_id, prod_id and id_poz, or NULL when there is none.
                string sql = String.Format(
                  @"SELECT 
                        dzz.prod_id
                        ,dzz.id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(round((dzz.ilosc2),3) as nvarchar),'.000000','') as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 from [dok_zam_komentarze] as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id  and dzk.id_Poz=dzz.id_Poz ) as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join kontrahenci as s on dz.konh_id = s.konh_id 
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where s.[konh_naz_skrot] = '{0}' 
                        and dz.zam_id='{1}'
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot"
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(zam_id));

                // Same column order as the blank sheet from Zamowienia_Lista_pozycje_dta.
                String[] kolumny = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + e1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns "ok" when an active template (dok_zam_szablony) exists for the shop on today
        /// plus dniZam days. The template must also match the czyswiateczne value, the shop's
        /// template kind and the group filter. Any failure after the token check returns "" rather
        /// than "Błąd".
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            // The token check sits outside the try, so it is the only path here that returns
            // "Błąd".
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon") == false) { return "Błąd"; }
            try
            {
                // dniZam is an offset in days from DateTime.Today; it is converted through
                // zmr.varlong before any date arithmetic.
                int dZam = 0; dZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
                czyswiateczne = zmr.varlong(czyswiateczne).ToString();


                // dod is the group filter text zms.SYS_WAR_grpr builds for column dz.ID_GRPROD. It
                // is placed in the SQL with no connector of its own, so it has to be empty or
                // start with one for the WHERE clause to stay valid.
                string dod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";


                // dz.dzien is compared as quoted text with what zmi.Conver_Szablony returns for
                // the target day. The template kind comes from the shop's first
                // kontrahenci_parametry row, or 0 when it has none. czyswiateczne was rewritten
                // through zmr.varlong before this, so it goes into the SQL as a number.
                sql = String.Format(
                    @"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ", zmr.ReplaceAmrykany(Sklep_skr), "", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dZam), "0"), "", dod, zmr.ReplaceAmrykany(czyswiateczne));


                string[] kolumny1 = { "ok" };
                // Only element 0 of the returned array is read. If reading it throws, the inner
                // catch logs the exception and the method returns "".
                String[] aa1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + aa1[0]);

                    // A non-empty first value, here always "ok" from the query, is returned; an
                    // empty one gives "".
                    if (!aa1[0].Equals("")) { return aa1[0]; }
                    return "";
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_Szablon:" + e.ToString());
                    return "";
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + e1.ToString());
                return "";
            }
        }

        /// <summary>
        /// Looks up the ZAM_ID of an order for the shop dated on today plus dniZam days, with the
        /// same group filter and czyswiateczne value. It returns "" when there is none and on any
        /// error after the token check.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam") == false) { return "Błąd"; }

            try
            {
                int dZam = 0; dZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
                czyswiateczne = zmr.varlong(czyswiateczne).ToString();

                string dod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";

                // {2} is a date condition whose start and end are both the target day, and {1}
                // appends the group filter. This is the same lookup the create methods run before
                // inserting, so jest_zam tells a client whether mk_Dodaj_zam would return an
                // existing order.
                sql = String.Format(
                    @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                        , zmr.ReplaceAmrykany(Sklep_skr), dod, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dZam), "Dz.data", DateTime.Today.AddDays(dZam)), zmr.ReplaceAmrykany(czyswiateczne)
                        );


                string[] kolumny1 = { "zam_id" };
                String[] aa1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + aa1[0]);

                    // Returns the found id, or "" when the first value is empty.
                    if (!aa1[0].Equals("")) { return aa1[0]; }
                    return "";
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_zam:" + e.ToString());
                    return "";
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + e1.ToString());
                return "";
            }
        }

        /// <summary>
        /// Get-or-create for an order header on today plus dniZam days. If a matching order exists,
        /// its ZAM_ID is returned. Otherwise a driver id is read, the header is inserted, the new
        /// ZAM_ID is read back and a dok_zam_kierowcy row is added before the id is returned. When
        /// the insert does not report "wykonano", that text is returned instead.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam") == false) { return "Błąd"; }
            try
            {
                // The same dZam offset drives both the existence check and DATEADD in the insert,
                // so both refer to the same day.
                int dZam = 0; dZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:" + Sklep_skr);
                czyswiateczne = zmr.varlong(czyswiateczne).ToString();

                string dod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";

                sql = String.Format(
                    @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                        , zmr.ReplaceAmrykany(Sklep_skr), dod, zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dZam), "Dz.data", DateTime.Today.AddDays(dZam)), zmr.ReplaceAmrykany(czyswiateczne)
                        );


                string[] kolumny1 = { "zam_id" };
                String[] aa1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny1);
                try
                {
                    // If reading aa1[0] throws, the exception is only logged and execution goes on
                    // to create a new order, so a failed read counts as "no order yet".
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + aa1[0]);

                    if (!aa1[0].Equals("")) { return aa1[0]; }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());

                }
                // The single column name here feeds both the SELECT list ({3}) and the column
                // array given to pb1.SQL_Select.
                string[] NazwaKol2 = { "kier_id1" };
                string sql1 = "";

                string SZABLON = "";

                // Picks kier_id1 from the shop's first kontrahenci_kierowcy row with an empty
                // SZABLON and wyjazd 0. The alias is dz, so the group filter built for
                // "dz.ID_GRPROD" applies to this table's column here.
                sql1 = String.Format(
                    @"SELECT top 1 {3} 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr), dod, NazwaKol2, NazwaKol2[0]);


                // If element 0 cannot be read, SZABLON keeps its empty initial value and the later
                // driver insert uses zmr.varlong of that empty text.
                String[] aa11 = pb1.SQL_Select(user, g, idurzadzenia, sql1, NazwaKol2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:" + SZABLON);
                    SZABLON = aa11[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                string sql2 = "";

                // The date is DATEADD(day, dZam, getdate()), so it keeps the current time of day;
                // dZam = 1 gives tomorrow at the present clock time. STATUS_ID is always 1.
                // "select top 1 3 ... DOKRODZ_ID=4" yields 3 when the shop has that kind, and
                // isnull turns no row into 1. ZRODLO_IMPORTU is the quoted text 'DZ1:user:' + user
                // + 'urz:' + device.
                sql2 = String.Format(
                    @"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dZam, zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ1:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");

                string aa2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql2);
                // "wykonano" is the exact success text compared here; any other result of
                // WykonajIIN_pusta goes back to the caller verbatim.
                if (aa2.Equals("wykonano"))
                {

                    // The new header is taken to be the shop's order with the highest ZAM_ID under
                    // the same group filter.
                    string sql3 = String.Format(
                      @"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr)
                   );

                    // dod and then "order by" are concatenated with no added spaces, so the query
                    // depends on how dod's text starts and ends.
                    sql3 = sql3 + dod;

                    sql3 = sql3 + String.Format(
                        @"order by ZAM_ID desc"
                     );

                    String[] kolumny3 = { "ZAM_ID" };
                    string[] aa3 = pb1.SQL_Select(user, g, idurzadzenia, sql3, kolumny3);
                    try
                    {
                        string ZAM_ID = aa3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:" + ZAM_ID);

                        // ZAM_ID is inserted unquoted, and zmr.varlong(SZABLON) fills all eight
                        // kier_id columns with the same driver id, with wyjazd 0. The header id is
                        // returned after this insert runs.
                        string sql4 = String.Format(
                            @"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )", ZAM_ID, zmr.varlong(SZABLON)
                            );
                        string sql44 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql4);

                        return ZAM_ID;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }

                }
                else { return aa2; }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Same get-or-create as mk_Dodaj_zam, but for a day given as text in the MMDDYYYY form
        /// that zmr.ToDateTimeMMDDYYYY parses. Here no driver lookup is made and no
        /// dok_zam_kierowcy row is inserted; the header id alone is returned.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzien, string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta") == false) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_dta");
                // Od dnia
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_dta:oddnia:" + dzien);
                // A text that fails to parse throws and reaches the outer catch, which returns
                // "Błąd".
                DateTime oddniaDta = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_dta:ODdnia:" + dzien.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_dta:" + Sklep_skr);
                czyswiateczne = zmr.varlong(czyswiateczne).ToString();
                

                // The group filter is built the same way as in mk_Dodaj_zam, so the existence
                // check and the read-back use identical conditions.
                string dod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";

                // Both bounds of the date condition are the parsed day, matching what jest_zam
                // does for an offset day.
                sql = String.Format(
                    @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                        , zmr.ReplaceAmrykany(Sklep_skr), dod, zmr.Dat(user, g, idurzadzenia, oddniaDta, "Dz.data", oddniaDta), zmr.ReplaceAmrykany(czyswiateczne)
                        );


                string[] kolumny1 = { "zam_id" };
                String[] aa1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + aa1[0]);

                    // As in mk_Dodaj_zam, an exception while reading the result is only logged,
                    // and the method goes on to insert.
                    if (!aa1[0].Equals("")) { return aa1[0]; }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());

                }


                string sql2 = "";

                // The date goes in as a quoted 'yyyy-MM-dd HH:mm:ss' literal of the parsed value,
                // so any time part the parser kept is stored as well. The other columns follow
                // mk_Dodaj_zam, with the source text starting 'DZ2:user:'.
                sql2 = String.Format(
                    @"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                {2}
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), "'"+oddniaDta.ToString("yyyy-MM-dd HH:mm:ss")+"'", zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ2:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");

                // Only the exact text "wykonano" leads to the read-back; any other result of the
                // insert is returned as is.
                string aa2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql2);
                if (aa2.Equals("wykonano"))
                {
                    // Read-back by highest ZAM_ID for the shop with dod appended, the same as in
                    // mk_Dodaj_zam.
                    string sql3 = String.Format(
                      @"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr)
                  );

                    sql3 = sql3 + dod;

                    sql3 = sql3 + String.Format(
                        @"order by ZAM_ID desc"
                     );

                    String[] kolumny3 = { "ZAM_ID" };
                    string[] aa3 = pb1.SQL_Select(user, g, idurzadzenia, sql3, kolumny3);
                    try
                    {
                        // A failure reading the new id is logged and answered with "Błąd", even
                        // though the header row was already inserted.
                        string ZAM_ID = aa3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_dta:" + ZAM_ID);
                        return ZAM_ID;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else { return aa2; }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + e1.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Get-or-create for a day given strictly as yyyy-MM-dd text. The date is parsed with
        /// DateTime.ParseExact, so the stored header date falls at midnight. No driver row is
        /// added, and the source text starts 'DZ_sw:user:'.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia, string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw") == false) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:" + Sklep_skr);
                // Od dnia
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // czyswiateczne is normalised to a number string first; it is used both in the
                // lookup and in the insert.
                czyswiateczne = zmr.varlong(czyswiateczne).ToString();
                string format = "yyyy-MM-dd";
                // ParseExact with the invariant culture accepts only four-digit year, two-digit
                // month and two-digit day joined by hyphens. Any other shape, such as a
                // slash-separated or time-bearing text, throws FormatException, and the outer
                // catch turns that into "Błąd".
                var dzien = DateTime.ParseExact(dzienYYYYMMDD, format, System.Globalization.CultureInfo.InvariantCulture);
                

                // dod is built once and reused for the existence check and for the read-back
                // query.
                string dod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";

                // dzien.Date is passed for both bounds, so the lookup covers exactly that calendar
                // day.
                sql = String.Format(
                    @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                        , zmr.ReplaceAmrykany(Sklep_skr), dod, zmr.Dat(user, g, idurzadzenia, dzien.Date, "Dz.data", dzien.Date), zmr.ReplaceAmrykany(czyswiateczne)
                        );


                string[] kolumny1 = { "zam_id" };
                String[] aa1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + aa1[0]);

                    if (!aa1[0].Equals("")) { return aa1[0]; }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());

                }


                string sql2 = "";

                // The parsed date has a zero time part, so the inserted literal always ends in
                // 00:00:00.
                sql2 = String.Format(
                    @"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )", zmr.ReplaceAmrykany(Sklep_skr), zmr.ReplaceAmrykany(Status), dzien.ToString("yyyy-MM-dd HH:mm:ss"), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(czyswiateczne), "'DZ_sw:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");

                string aa2 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql2);
                // A result other than "wykonano" goes back to the caller unchanged, without a
                // read-back.
                if (aa2.Equals("wykonano"))
                {
                    
                    // The read-back takes the shop's highest ZAM_ID with the group filter
                    // appended, as in the other create methods.
                    string sql3 = String.Format(
                      @"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr)
                  );

                    sql3 = sql3 + dod;

                    sql3 = sql3 + String.Format(
                        @"order by ZAM_ID desc"
                     );

                    String[] kolumny3 = { "ZAM_ID" };
                    string[] aa3 = pb1.SQL_Select(user, g, idurzadzenia, sql3, kolumny3);
                    try
                    {
                        string ZAM_ID = aa3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam:" + ZAM_ID);
                        return ZAM_ID;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }

                }
                else { return aa2; }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e1.ToString());
                return "Błąd";
            }
        }

        #region Inwentaryzacja
        /// <summary>
        /// Stock-take check. It yields "" unless pb1.NIP equals the fixed literal below. Otherwise
        /// it returns at most one row with jest = 1 when some active product (prod_on and act_sale
        /// non-zero, group filter applied) meets two conditions. The product has no line in the
        /// shop's order for today plus dni days. The product also has no 'zamowienia' deletion
        /// record for that day by this login id, user name and 'ANDR:'+device.
        /// </summary>
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr,string dni, string tryb)
        {
            try
            {
                // Here the token check is inside the try, so an exception thrown by it is logged
                // and also gives "Błąd".
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje") == false) { return "Błąd"; }
                string sql = "";

                // For any other pb1.NIP value the method returns an empty string before any query
                // runs, so the client sees the same answer as when nothing was found.
                if (!pb1.NIP.Equals("1234567890"))
                {
                    return "";
                }
                // dni works as the day offset from DateTime.Today, as dniZam does in the order
                // methods.
                int dZam = 0; dZam = zmr.varlong(dni);

                string dod = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The login id from zms.SYS_userID goes into the SQL unquoted as login_id={6},
                // next to the quoted user name and device text.
                string userID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // Each "(select top 1 1 ...) is null" acts as a NOT EXISTS test: a product
                // qualifies only when neither subquery finds a row. The order subquery uses the
                // zmr.Dat condition on Dz.DATA, and the deletion subquery uses one on
                // usunieto.DATA_DOKUMENTU, both for the same target day.
                sql = String.Format(
                    @"SELECT 
                        top 1 1 as jest
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0
                            and (select top 1 1   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id = dz.zam_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        ) is null 
                            and
                                (SELECT top 1 1 FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                ) is null"
                    , zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dZam), "Dz.DATA", DateTime.Today.AddDays(dZam)), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dZam), "0"), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dZam- 7), "Dz.DATA", DateTime.Today.AddDays(dZam - 7)), "", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dZam), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(dZam)), userID, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia))
                   ;

                // The group filter was built for alias dz. Replacing "dz." with "p." points it at
                // the products table, so every "dz." inside the filter text changes.
                sql = sql + dod.Replace("dz.", "p.");
                sql = sql + String.Format(
                    @"
                        order by p.prod_numer_id"
                  );


                // The single column "jest" is 1 when a product qualifies; with no qualifying
                // product, whatever SQL_SelectStr_pusta returns for an empty result comes back.
                String[] kolumny = { "jest" };

                // Uses the same "#" and "!@$!" separators as the other list methods in this class.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kolumny, "#", "!@$!");
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + e1.ToString());
                return "Błąd";
            }
        }

        #endregion
    }
}
