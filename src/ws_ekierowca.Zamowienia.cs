/*
 * Exposes web methods that a mobile client calls to list a shop's orders and their lines, to check
 * whether an order or an order template exists for a day, and to create a new order. Most methods
 * first pass user, g and the device id to pb1.IsTokenOkIU and answer "Błąd" when it returns false.
 * They then build a SQL string with string.Format, applying zmr.ReplaceAmrykany to the client
 * texts they format in. Reads go through pb1.SQL_SelectStr_pusta, which returns one string, or
 * pb1.SQL_Select, whose array is read at index 0; writes go through pb1.WykonajIIN_pusta, and its
 * answer "wykonano" is taken as success. Exceptions inside each method's try block are logged and
 * turned into "Błąd" or an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web.Services;


namespace solmevel
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {

        #region tabele pomocnicze liczebnosci


        /// <summary>
        /// Hands the three identifying values straight to zms.SYS_rodzaj_z_ID_urzadzenia and
        /// returns its answer unchanged; this method runs no check of its own before the call.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            string a = zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
            return a;
        }

        /// <summary>
        /// Same pass-through as the method above, this time to zms.SYS_Wersja, with no check made
        /// here first.
        /// </summary>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            string a = zms.SYS_Wersja(user, g, idurzadzenia);
            return a;
        }

        /// <summary>
        /// Returns up to 20 orders (zam_id and data) of the shop named by sklep_skrot within a
        /// client-given date range, newest first. Both dates arrive as text and are parsed by
        /// zmr.ToDateTimeMMDDYYYY, with '/', ':' and ',' passed as separators. The raw and the
        /// parsed value of each date are written through dologuBłądIU. The range filter on D.DATA
        /// comes from zmr.Dat and is formatted in as {1}.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia
            , string sklep_skrot
            , string oddnia
            , string dodnia)
        {
            try
            {
                // A failed check ends the call before anything is logged or parsed.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta") == false) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
                var oddniadta = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + oddniadta.ToString());
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
                var dodniadta = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + dodniadta.ToString());
                // If no contractor has this short name, the subquery yields NULL and isnull turns
                // it into 0, so the filter then matches only orders whose konh_id is 0.
                string sql = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, oddniadta, "D.DATA", dodniadta));
                string[] ilekol = { "zam_id", "data" };
                // The column names tell the select which fields to put into the result, and the
                // two separator strings are passed along unchanged; the returned string goes to
                // the client as is.
                var d = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, ilekol, "#", "!@$!");
                return d;
            }
            catch (Exception e)
            {
                // Parse failures and database errors both end here: the exception text is logged
                // and the client gets "Błąd", the same answer as a failed check.
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_Dta:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Runs the same query as Zamowienia_Lista_Dta, but the range is fixed on the server, from
        /// 250 days before DateTime.Today up to DateTime.Today, so the client sends only the shop.
        /// Unlike the dated variant, it writes no entry log line.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista(string user, string g, string idurzadzenia
            , string sklep_skrot)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista") == false) { return "Błąd"; }
                string sql = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "D.DATA", DateTime.Today));
                string[] ilekol = { "zam_id", "data" };
                var d = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, ilekol, "#", "!@$!");
                return d;
            }
            catch (Exception e)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Builds a blank order form with one row per product whose prod_on and ACT_mobile_sklep
        /// are both non-zero and for which the expression from zmi.CzyProdukujemyStrSW for the
        /// parsed day equals 0. Each row has id_poz 0 and empty strings for ilosc1, ilosc2, sys_op
        /// and opis. The result therefore has the same column set as Zamowienia_Lista_pozycje,
        /// which returns the filled lines of an existing order. Rows are ordered by prod_numer_id.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia
            , string sklep_skrot
            , string dzien
            , string dodnia)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta") == false) { return "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                // dzien is parsed with the same separators as in Zamowienia_Lista_Dta; the
                // resulting date and the alias "p" of the produkty table are what
                // CzyProdukujemyStrSW receives.
                var oddniadta = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + dzien.ToString());
                //List rozwijana produktow
                string sql = string.Format(@"SELECT 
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
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, oddniadta, "p"));
                string[] ilekol = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                var d = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, ilekol, "#", "!@$!");
                return d;
            }
            catch (Exception e)
            {
                // Any failure while parsing, building or running the query is logged under the
                // Zamowienia_Lista_pozycje label and answered with "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the lines of one order, chosen by zam_id. Each line has the product label built
        /// from prod_naz_skrot and prod_nazwa_id, both quantities and a comment. Because of the
        /// join on kontrahenci and the konh_naz_skrot filter, an order id that belongs to another
        /// shop returns no rows. zam_id goes through zmr.varlong before it is formatted into the
        /// query as a number.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia
            , string sklep_skrot
            , string zam_id)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje") == false) { return "Błąd"; }
                // Each quantity is rounded to 3 places, cast to nvarchar and stripped of the text
                // '.000000', so a value that prints as 2.000000 comes back as 2, while 2.500000 is
                // left unchanged. opis is the first TEKST1 from dok_zam_komentarze that matches
                // the order, product and line number.
                string sql = string.Format(@"SELECT 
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
                        and dz.zam_id={1}
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot"
                , zmr.ReplaceAmrykany(sklep_skrot), zmr.varlong(zmr.ReplaceAmrykany(zam_id)));
                string[] ilekol = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                var d = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, ilekol, "#", "!@$!");
                return d;
            }
            catch (Exception e)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        #region funkcje ekierowcy
        /// <summary>
        /// Answers "ok" when an active template exists for the shop, for the holiday flag
        /// czyswiateczne, for the group GrupaProd and for the day dniZam days after today;
        /// otherwise it answers an empty string. zmi.Conver_Szablony turns that day into the value
        /// compared with dz.dzien. The template's id_rodzaju_szablonu must match the one in the
        /// shop's kontrahenci_parametry row, or 0 when there is none. A failed check returns
        /// "Błąd", but an exception later on returns "", the same as not found.
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia
            , string Sklep_skr
            , string GrupaProd
            , string Status
            , string dniZam
            , string czyswiateczne)
        {


            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon") == false) { return "Błąd"; }
            try
            {
                int intdniZam = 0;
                // dniZam is a day offset from DateTime.Today, so 0 means today and 1 tomorrow;
                // jest_zam and mk_Dodaj_zam read it the same way.
                intdniZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);
                // The group condition from zms.SYS_WAR_grpr is built against dz.ID_GRPROD and
                // inserted verbatim as {4} after the last condition of the query.
                var warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                var sql = string.Format(@"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    "
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , ""
                    , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(intdniZam), "0")
                    , ""
                    , warunek_grpr
                    , zmr.varlong(zmr.ReplaceAmrykany(czyswiateczne))
                    );
                string[] ilekol = { "ok" };
                string[] d = pb1.SQL_Select(user, g, idurzadzenia, sql, ilekol);
                // Reading d[0] has its own guard, so a result with no element is logged and
                // answered with "" rather than reaching the outer handler.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + d[0]);
                    if (!d[0].Equals(""))
                    {
                        return d[0];
                    }
                    else
                    {
                        return "";
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_Szablon:" + e.ToString());
                    return "";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + e.ToString());
                return "";
            }
        }
        /// <summary>
        /// Looks for an existing order of the shop on the day dniZam days after today, with the
        /// given holiday flag and product group, and returns its zam_id or "". zmr.Dat receives the
        /// same date as both start and end, so the filter on Dz.data covers that single day.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia
            , string Sklep_skr
            , string GrupaProd
            , string Status
            , string dniZam
            , string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam") == false) { return "Błąd"; }
            try
            {
                int intdniZam = 0;
                intdniZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);
                var warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));
                var sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , warunek_grpr
                    , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(intdniZam), "Dz.data", DateTime.Today.AddDays(intdniZam))
                    , zmr.varlong(zmr.ReplaceAmrykany(czyswiateczne))
                    );
                string[] ilekol = { "zam_id" };
                string[] d = pb1.SQL_Select(user, g, idurzadzenia, sql, ilekol);
                // As in jest_Szablon, a missing d[0] is logged and answered with "", so the caller
                // sees it as no order.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + d[0]);
                    if (!d[0].Equals(""))
                    {
                        return d[0];
                    }
                    else
                    {
                        return "";
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_zam:" + e.ToString());
                    return "";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Creates an order for the shop on today plus dniZam days unless one already exists, then
        /// attaches a driver row. The steps run in order: the jest_zam lookup, which returns an
        /// existing zam_id when one is found; a read of kier_id1 from kontrahenci_kierowcy; the
        /// dok_zam insert; a read of the newest ZAM_ID; and a dok_zam_kierowcy insert for that id.
        /// The caller receives an order id, "Błąd", or the text WykonajIIN_pusta gave when it did
        /// not report "wykonano".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia
            , string Sklep_skr
            , string GrupaProd
            , string Status
            , string dniZam
            , string czyswiateczne)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam") == false) { return "Błąd"; }
            try
            {
                int intdniZam = 0;
                intdniZam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                var warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                var sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , warunek_grpr
                    , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(intdniZam), "Dz.data", DateTime.Today.AddDays(intdniZam))
                    , zmr.varlong(zmr.ReplaceAmrykany(czyswiateczne))
                    );
                string[] ilekol = { "zam_id" };
                string[] d = pb1.SQL_Select(user, g, idurzadzenia, sql, ilekol);
                // Only a non-empty d[0] ends the method here; an empty or unreadable result is
                // logged and the method goes on to create the order.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + d[0]);
                    if (!d[0].Equals(""))
                    {
                        return d[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                #region szablon do sumowania

                // kier_id stays "" when dsz[0] cannot be read; whatever it holds is passed through
                // zmr.varlong before it is written to the driver columns.
                var kier_id = "";
                // The driver is taken from the shop's kontrahenci_kierowcy row that has an empty
                // SZABLON and wyjazd 0 and matches the same group condition as the order lookup.
                var sql_kier = string.Format(@"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ", zmr.ReplaceAmrykany(Sklep_skr)
                                    , warunek_grpr
                                    );
                string[] ilekolsz = { "kier_id1" };
                string[] dsz = pb1.SQL_Select(user, g, idurzadzenia, sql_kier, ilekolsz);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + kier_id);
                    kier_id = dsz[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                #endregion

                //tworzymy zamowienie

                string zdm = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )"
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , zmr.ReplaceAmrykany(Status)
                    , intdniZam
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.varlong(zmr.ReplaceAmrykany(czyswiateczne))
                    , "'DZ1:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'"
                    );
                // The insert above dates the order with getdate() shifted by intdniZam days, so it
                // keeps the current time of day. It sets STATUS_ID to 1 and looks up ID_GRPROD in
                // s_grupy_produkcyjne by Grupa_w_Zam, using 0 if nothing matches. ZRODLO_IMPORTU
                // gets a "DZ1:" tag with the user and device. tryb is 3 when the shop's
                // Kontrahenci row has DOKRODZ_ID 4, and 1 otherwise.
                var xczy = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zdm);
                if (xczy.Equals("wykonano"))
                {
                    // The new order's id is taken as the highest ZAM_ID of this shop that matches
                    // the group condition, which is appended to the query text right after the
                    // shop filter and before the order by.
                    string sql_zam_id = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    sql_zam_id += warunek_grpr;
                    sql_zam_id += string.Format(@"order by ZAM_ID desc");
                    string[] ilekolpr = { "ZAM_ID" };
                    string[] dp = pb1.SQL_Select(user, g, idurzadzenia, sql_zam_id, ilekolpr);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + dp[0]);
                        // Writes one dok_zam_kierowcy row for the new order, with wyjazd 0 and the
                        // same driver id in all eight kier_id columns.
                        string zdmpx = string.Format(@"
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
                                        )"
                            , dp[0]
                            , zmr.varlong(kier_id));
                        // The value this insert returns is not read; once the statement has been
                        // issued, the order id is returned.
                        pb1.WykonajIIN_pusta(user, g, idurzadzenia, zdmpx);
                        return dp[0];
                    }
                    catch (Exception e)
                    {
                        // Reaching this point means the dok_zam row was already inserted, yet the
                        // client receives "Błąd" instead of its id.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // Any answer other than "wykonano" goes back to the client unchanged, so the
                    // caller then sees that text in place of an order id.
                    return xczy;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }
        }

        //sw wersja
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia
            , string Sklep_skr
            , string GrupaProd
            , string Status
            , string dzienYYYYMMDD
            , string czyswiateczne)
        {
            // Follows the same steps as mk_Dodaj_zam, but the day is an explicit date and no
            // driver lookup or driver row is made. It returns the id of an existing order on that
            // date, or inserts one and returns the newest ZAM_ID for the shop and group.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw") == false) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // dzienYYYYMMDD must match "yyyy-MM-dd" exactly under the invariant culture; any
                // other form throws FormatException, which the outer catch turns into "Błąd". The
                // parsed value has a time of 00:00:00.
                var oddniadta = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                var warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(GrupaProd));

                var sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        "
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , warunek_grpr
                    , zmr.Dat(user, g, idurzadzenia, oddniadta.Date, "Dz.data", oddniadta.Date)
                    , zmr.varlong(zmr.ReplaceAmrykany(czyswiateczne))
                    );
                string[] ilekol = { "zam_id" };
                string[] d = pb1.SQL_Select(user, g, idurzadzenia, sql, ilekol);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + d[0]);
                    if (!d[0].Equals(""))
                    {
                        return d[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }


                //tworzymy zamowienie

                string zdm = string.Format(@"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )"
                    , zmr.ReplaceAmrykany(Sklep_skr)
                    , zmr.ReplaceAmrykany(Status)
                    , oddniadta.ToString("yyyy-MM-dd HH:mm:ss")
                    , zmr.ReplaceAmrykany(GrupaProd)
                    , zmr.varlong(zmr.ReplaceAmrykany(czyswiateczne))
                    , "'DZ_sw:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'"
                    );
                // In the insert above, data is the parsed date written as "yyyy-MM-dd HH:mm:ss",
                // so the order's time part is 00:00:00. ZRODLO_IMPORTU is tagged "DZ_sw:" instead
                // of "DZ1:", and the other columns are filled as in mk_Dodaj_zam.
                var xczy = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zdm);
                if (xczy.Equals("wykonano"))
                {
                    // The new id is found the same way as in mk_Dodaj_zam: the highest ZAM_ID of
                    // the shop that matches the group condition.
                    string sql_zam_id = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    sql_zam_id += warunek_grpr;
                    sql_zam_id += string.Format(@"order by ZAM_ID desc");
                    string[] ilekolpr = { "ZAM_ID" };
                    string[] dp = pb1.SQL_Select(user, g, idurzadzenia, sql_zam_id, ilekolpr);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + dp[0]);
                        // This variant returns the id as soon as it is read, with no
                        // dok_zam_kierowcy row written.
                        return dp[0];
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // As in mk_Dodaj_zam, a non-"wykonano" answer from the insert is returned to
                    // the client as is.
                    return xczy;
                }
               }
            catch (Exception e)
            {
                // A bad date string or a database error is logged under the mk_Dodaj_zam label and
                // answered with "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }
        }
        //sw wersja
        #endregion
        #endregion
    }
}
