/*
 * Serves a store-side client with web methods over transfer documents kept in a header table whose
 * name the caller passes as TablDST, with lines in the matching TablDST + "_zawart" table. The
 * read methods build a T-SQL string from the request values and return the selected columns
 * through pb1.SQL_SelectStr_pusta. mk_Dodaj_MM finds or creates today's open header and returns
 * its ddout_id. That id is then passed as MMId to mk_Dodaj_MM_pozycje or mk_Dodaj_MM_pozycje_pid,
 * which both go through wew_mk_Dodaj_MM_pozycje_pid to insert or overwrite a line. Failures are
 * logged and reported as "Błąd" strings rather than thrown to the client.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;


namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Returns the numbers of documents in the TablDST table for one store that the store has
        /// not yet confirmed (data_potwierdzenia_przez_sklep is null), limited to one issue date
        /// and, optionally, to a production group, sorted by number. The result is a single string
        /// made by pb1.SQL_SelectStr_pusta.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_dokumenty_do_potwierdzenia(string user, string g, string idurzadzenia,
          string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string TablDST, string rodzajzam
            )
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_dokumenty_do_potwierdzenia")) { return "Błąd"; }

                // When setup entry psp1038 reads "1", the method skips the query and reports
                // "!pusta!", the same marker used elsewhere for an empty answer, so the client
                // sees no pending documents.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1038").Equals("1")) { return "!pusta!"; }


                string sel = "";

                DateTime datadzis;
                // An empty dzienYYYYMMDD means today. Any other value is parsed by
                // zmr.ToDateTimeMMDDYYYY with '/', ':' and ',' as its separator arguments, and the
                // time part is dropped afterwards through .Date.
                if (dzienYYYYMMDD.Equals(""))
                {
                    datadzis = DateTime.Today.Date;
                }
                else
                {
                    datadzis = (zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ','));
                }



                // Builds the production-group filter on dz.ID_GRPROD. It is appended after the
                // date condition at the end of the WHERE clause, so it must be text that can
                // follow directly on from that condition.
                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));


                // The store is matched by its short name through kontrahenci. If no contractor has
                // that name, isnull gives 0 and the query returns no rows instead of failing.
                // Placeholder {5} is filled with the condition from zmr.Dat on Dz.ddout_data_wyst,
                // using the same date as both the start and end argument.
                sel = string.Format(@"SELECT 
                    dz.ddout_numer
                    from " + NazwaTabl(TablDST) + @" as dz where 
                        data_potwierdzenia_przez_sklep is null
                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        and {5}
                    ",
                                    zmr.ReplaceAmrykany(sklep_skrot), "", "", "", "", zmr.Dat(user, g, idurzadzenia, datadzis.Date, "Dz.ddout_data_wyst", datadzis.Date)
                                    );

                // The group filter is concatenated after the date condition and before ORDER BY.
                // Placing it after ORDER BY would produce invalid SQL.
                sel = sel + warunek_grpr;

                sel = sel + string.Format(@"
                        order by dz.ddout_numer"
                                     );

                string[] zmienne =
{
        "ddout_numer"
        };
                // ddout_numer is the only column read back. The "#" and "!@$!" strings are passed
                // to the helper that builds the reply.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel, zmienne, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_dokumenty_do_potwierdzenia:" + e.ToString());
                // Unlike the other catch blocks in this method, this one sends the full exception
                // text back to the caller after logging it.
                return "Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Lists the active products flagged Czymusibycwprowadzone for which the store has entered
        /// no quantity today, so the client can tell which of them still need an entry. Only
        /// prod_nazwa_id is returned, ordered by prod_numer_id.
        /// </summary>
        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia,
         string sklep_skrot, string grupaPr
            )
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone")) { return "Błąd"; }



                string sel = "";

                DateTime datadzis = DateTime.Today.Date;

                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));


                // A product is listed when the sum of ilosc1 over today's dok_zam lines for this
                // store is 0 or missing. Lines that have a dok_zam_komentarze row with a non-empty
                // OdbiorcaStr1 are left out of that sum. Example: an order line of 5 that carries
                // such a comment still leaves the sum at 0, so the product is listed. The
                // expression from zmi.CzyProdukujemyStrSW for alias p fills placeholder {11} and
                // must equal 0. The group filter is applied inside the subquery through {4}.
                sel = string.Format(@"SELECT 
                    p.prod_nazwa_id
                    from produkty as p where 1=1
                        and prod_on <> 0 and Czymusibycwprowadzone <> 0
                        and isnull((select sum(dzz.ilosc1) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
									and (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') is null
                        ),0) =0
                     and {11}=0",
                                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, datadzis.Date, "Dz.DATA", datadzis.Date), "", "", warunek_grpr, "", "", "", "", "", "", zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, datadzis, "p")
                                    );

                // Appends the group filter again at the outer level, with any "dz." prefix
                // rewritten to "p.", so that it also restricts the product rows themselves.
                sel = sel + warunek_grpr.Replace("dz.", "p.");

                sel = sel + string.Format(@"
                        order by p.prod_numer_id"
                                     );

                string[] zmienne =
{
        "prod_nazwa_id"
        };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel, zmienne, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_musibycwprowadzone:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists the headers in the TablDST table addressed to one store, with status_id 0, issued
        /// on today plus dni days. For each header it returns the id, the number, the source store
        /// ('Centrala' when id_sklepu matches no contractor), the zmiany_nr value as kurs, and
        /// status_id 1 for unconfirmed or 0 for confirmed.
        /// </summary>
        [WebMethod]
        public string mk_dost_Lista(string user, string g, string idurzadzenia,
       string sklep_skrot, string grupaPr, string dni, string tryb, string TablDST
            )
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista")) { return "Błąd"; }


                string sel = "";
                int dniparts = 0;

                // dni is a day offset converted through zmr.varlong. Example: "-1" selects
                // yesterday's documents and "0" selects today's.
                dniparts = zmr.varlong(dni);


                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "d.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));


                // Only rows with status_id = 0 are listed, while mk_Dodaj_MM creates and reuses
                // headers with status 1. The store is matched through a correlated lookup of
                // d.konh_id's short name, so the comparison runs once per header row.
                sel = string.Format(@"SELECT 
                        d.ddout_id 
                        ,d.ddout_numer
                        ,isnull((select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.id_sklepu),'Centrala') as sklep
                        ,d.zmiany_nr as kurs
                        ,(case when d.data_potwierdzenia_przez_sklep is null then 1 else 0 end) as status_id
                        from " + NazwaTabl(TablDST) + @" as d where 1=1
                            and (select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.konh_id)='{0}'
                            and d.status_id=0
                            and {1}
                            {2}
                        ",
                                    zmr.ReplaceAmrykany(sklep_skrot)
                                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniparts), "d.ddout_data_wyst", DateTime.Today.AddDays(dniparts))
                                     , warunek_grpr
                                    );

                // tryb is compared in lower case. Any value other than "całość" adds the
                // unconfirmed-only filter, so "Całość" lists every header and any other text lists
                // only unconfirmed ones.
                if (!(tryb.ToLower().Equals("całość")))
                {
                    sel = sel + string.Format(@"
                            and d.data_potwierdzenia_przez_sklep is null"
                                     );
                }

                sel = sel + string.Format(@"
                        order by d.ddout_id"
                                     );

                string[] zmienne =
{
        "ddout_id"
        , "ddout_numer"
        , "sklep"
        , "kurs"
        , "status_id"
        };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel, zmienne, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista:" + e.ToString());
                return "Błąd:mk_dost_Lista:" + e.ToString();
            }
        }



        /// <summary>
        /// Returns every active product enabled for the mobile store, with a summed quantity taken
        /// from the line table. When ddout_id is empty, the sum covers all of the day's documents
        /// between two stores. When ddout_id is given, the sum covers that single document. Rows
        /// come back ordered by prod_numer_id.
        /// </summary>
        [WebMethod]
        public string mk_MM_Lista_pozycje(string user, string g, string idurzadzenia,
        string sklep_skrot, string grupaPr, string dni, string tryb, string ddout_id
        , string na_sklep_skrot, string TablDST
            )
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje")) { return "Błąd"; }


                string sel = "";
                int dniparts = 0;

                dniparts = zmr.varlong(dni);
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:1");


                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));


                // Without a document id, quantities are summed over the documents where konh_id is
                // na_sklep_skrot, id_sklepu is sklep_skrot, and the issue date is today plus dni.
                if (ddout_id.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:2");
                    // An empty na_sklep_skrot falls back to sklep_skrot, which makes the sum cover
                    // documents with the same store on both sides.
                    if (na_sklep_skrot.Equals("")) { na_sklep_skrot = sklep_skrot; }

                    sel = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + NazwaTabl(TablDST + "_zawart") + @" as dzz inner join " + NazwaTabl(TablDST) + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                                    zmr.ReplaceAmrykany(sklep_skrot)
                                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniparts), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniparts))
                                     , ""
                                     , ""
                                     , warunek_grpr
                                     , zmr.ReplaceAmrykany(na_sklep_skrot)
                                    );
                    // Outside "całość" mode, the same sum is repeated as a WHERE condition and
                    // must be non-zero. Products with nothing on the day's documents therefore
                    // drop out, while a net negative total is still shown.
                    if (!(tryb.ToLower().Equals("całość")))
                    {
                        sel = sel + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + NazwaTabl(TablDST + "_zawart") + @" as dzz inner join " + NazwaTabl(TablDST) + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))",
                                    zmr.ReplaceAmrykany(sklep_skrot)
                                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniparts), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniparts))
                                     , ""
                                     , ""
                                     , warunek_grpr
                                     , zmr.ReplaceAmrykany(na_sklep_skrot)
                                        );
                    }

                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:3");

                    string Kon_naz = "";

                    // With a document id, the sum is restricted to dz.ddout_id = {2}. The id is
                    // placed in the SQL without quotes, so it has to be the numeric header id. The
                    // date and store arguments are passed but are not used by this template.
                    sel = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + NazwaTabl(TablDST + "_zawart") + @" as dzz inner join " + NazwaTabl(TablDST) + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0",
                                    zmr.ReplaceAmrykany(sklep_skrot)
                                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniparts), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniparts))
                                     , zmr.ReplaceAmrykany(ddout_id)
                                     , Kon_naz
                                     , warunek_grpr
                                    );
                    if (!(tryb.ToLower().Equals("całość")))
                    {
                        sel = sel + string.Format(@"
                        and isnull((select sum(dzz.zddout_ilosc) from " + NazwaTabl(TablDST + "_zawart") + @" as dzz inner join " + NazwaTabl(TablDST) + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id and dz.ddout_id={2} 
                                   ),0) <>0
                            ",
                                    zmr.ReplaceAmrykany(sklep_skrot)
                                     , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniparts), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniparts))
                                    , zmr.ReplaceAmrykany(ddout_id)
                                     , Kon_naz
                                     , warunek_grpr
                                    );
                    }

                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:4");
                // The product-level group filter is appended in both branches, just before ORDER
                // BY.
                sel = sel + warunek_grpr.Replace("dz.", "p.");

                sel = sel + string.Format(@"
                        order by p.prod_numer_id"
                                     );

                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:5");
                string[] zmienne =
{
        "prod_id"
        , "prod_naz_skrot"
        , "ilosc"
        , "prod_nazwa_id"
        };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel, zmienne, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_MM_Lista_pozycje:" + e.ToString());
                return "Błąd:mk_MM_Lista_pozycje:" + e.ToString();
            }
        }


        /// <summary>
        /// Adds a quantity for a product identified by its short name. It looks up the first
        /// PRODUKTY row with that prod_naz_skrot and a non-empty prod_kod, then hands the resulting
        /// id to the shared insert or update routine.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje(string user, string g, string idurzadzenia,
                   string TablDST, string TablZWR, string MMId, string prod_skrot, string Ilosc, string znak)
        {
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid = "0";

            string sel4 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot)
                                    );
            string[] zmienne4 =
{
"prod_id"
};
            // If the lookup returns no element, indexing wynik4[0] throws. The catch turns that
            // into pid "0", which is then reported as a missing item rather than as an exception.
            string[] wynik4 = pb1.SQL_Select(user, g, idurzadzenia, sel4, zmienne4);

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik4[(0)]);
                pid = wynik4[(0)];
            }
            catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid"); }

            // Both "0" and an empty id are reported back with the product name the caller sent,
            // for example "Brak ASORTYMENTU :XYZ".
            if (pid.Equals("0") || pid.Equals("")) { return "Brak ASORTYMENTU :" + prod_skrot; }
            Ilosc = Ilosc.Replace(",", ".");
            // The access check runs inside the called routine, after the product lookup above has
            // already been made.
            string ret = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, TablDST, MMId, pid, (Ilosc.Replace(",", ".")), TablZWR, znak);
            if (ret.Equals("")) { ret = "!pusta!"; }

            return ret;

        }



        /// <summary>
        /// Same as mk_Dodaj_MM_pozycje, but the caller already knows the numeric prod_id, so no
        /// name lookup is made. An empty result from the shared routine is returned as "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia,
                   string TablDST, string MMId, string pid, string Ilosc, string TablZWR, string znak)
        {
            Ilosc = Ilosc.Replace(",", ".");
            string ret = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, TablDST, MMId, pid, Ilosc, TablZWR, znak);

            if (ret.Equals("")) { ret = "!pusta!"; }

            return ret;

        }
        /// <summary>
        /// Inserts or overwrites one product line of header MMId in the TablDST lines table, then
        /// runs the zmm stock helpers. The answer is "mk_Dodaj_MM_pozycje:" + MMId when the insert
        /// or update reports "wykonano". Otherwise the helper's own answer is passed back, or
        /// "Błąd" on an exception.
        /// </summary>
        private string wew_mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia,
                   string TablDST, string MMId, string pid, string Ilosc, string TablZWR, string znak)
        {
            Ilosc = Ilosc.Replace(",", ".");
            // znak becomes the prefix of the stored quantity. Only "-" is kept and every other
            // value becomes empty. Example: Ilosc "1,5" with znak "-" is stored as -1.5.
            znak = znak == "-" ? "-" : "";
            // When CzyNazwa rejects the table name or the access check fails, the method stops
            // before any SQL runs.
            if (!CzyNazwa(TablDST)) { return "Błąd"; }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid")) { return "Błąd"; }

            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(MMID):" + MMId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(ILOSC):" + Ilosc);
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }

                int konh_id = 0;

                // Reads the header's konh_id. It is only used to find earlier prices for the same
                // contractor, and it stays 0 when the header is not found.
                string sel52 = string.Format(@"SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " "
                                                , zmr.ReplaceAmrykany(TablDST)
                              );
                string[] zmienne52 =
{
"konh_id"
};
                string[] wynik52 = pb1.SQL_Select(user, g, idurzadzenia, sel52, zmienne52);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + wynik52[(0)]);
                    konh_id = zmr.varlong(wynik52[(0)]);
                }
                catch { konh_id = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id"); }


                int id_poz = 0;

                // Looks for an existing line of this product in the document and takes the highest
                // id_poz. A result of 0 (no line, or a read failure) means a new line is added;
                // otherwise that line is overwritten.
                string sel54 = string.Format(string.Concat("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=", zmr.ReplaceAmrykany(MMId), " and Prod_id = ", zmr.ReplaceAmrykany(pid), " order by id_poz desc")
                                                , zmr.ReplaceAmrykany(TablDST)
                              );
                string[] zmienne54 =
{
"id_poz"
};
                string[] wynik54 = pb1.SQL_Select(user, g, idurzadzenia, sel54, zmienne54);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik54[(0)]);
                    id_poz = zmr.varlong(wynik54[(0)]);
                }
                catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }
                string mpk = "";
                if (id_poz == 0)
                {// nowa pozycja
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string sel54a = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " order by id_poz desc"
                                                , zmr.ReplaceAmrykany(TablDST)
                              );
                    string[] zmienne54a =
        {
        "id_poz"
        };
                    string[] wynik54a = pb1.SQL_Select(user, g, idurzadzenia, sel54a, zmienne54a);

                    id_poz = 0;
                    try
                    {

                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik54a[(0)]);
                        id_poz = zmr.varlong(wynik54a[(0)]);
                    }
                    catch { id_poz = 0; }
                    id_poz = id_poz + 1;
                    string cennik = "0";

                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());


                    // TablZWR is the table from which earlier prices are copied. Its closing
                    // brackets are doubled so that it stays one identifier inside the [ ] quoting.
                    string rtz = TablZWR.Replace("]", "]]");
                    // Each price column is a subquery that takes the value from the newest line
                    // for this contractor and product in TablZWR, ordered by newest header and
                    // then highest id_poz. When no such line exists, the value defaults to 0. The
                    // subqueries are embedded in the INSERT, so they are evaluated at insert time.
                    string ZDDOUT_CENA_n_BEZR = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string ZDDOUT_CENA_B_BEZR = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string RABAT_CEN = string.Format(@"isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string zddout_vat = string.Format(@"isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string zddout_cena_n = string.Format(@"isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string zddout_cena_b = string.Format(@"isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string zddout_cena_n2 = string.Format(@"isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    string zddout_cena_b2 = string.Format(@"isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", rtz, konh_id, pid);
                    {

                        // Zddout_ilosc and ilosc_na_magazyn both get the signed quantity, while
                        // CENAMAG is fixed at "0" and zid_parti at "0". Arguments {4} and {7} are
                        // not referenced by the template. MMId and pid go in without quotes and
                        // must be numeric.
                        mpk = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz
                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                            Values({0},{1},{2},{3},{5},{6},{9}
                            ,{10},{11},{12},{13},{14},{15},{16},{17}
                            )"
                                        , zmr.ReplaceAmrykany(MMId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cennik.Replace(",", ".")), znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(TablDST), id_poz, ZDDOUT_CENA_n_BEZR, ZDDOUT_CENA_B_BEZR, RABAT_CEN, zddout_vat, zddout_cena_n, zddout_cena_b, zddout_cena_n2, zddout_cena_b2
                                        );
                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + mpk);
                        mpk = pb1.WykonajIIN(user, g, idurzadzenia, mpk);

                        // The zmm stock update for the new line runs after the insert, so it can
                        // see the new id_poz row.
                        zmm.setmagazynDOK_(user, g, idurzadzenia
                                    , TablDST
                                    , MMId, id_poz
                                    );
                    }



                }
                else
                {// istniejąca pozycja
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);

                    // For an existing line, zmm.setmagazynDOKwyc_ runs before the UPDATE, so any
                    // read it makes of the line still sees the old quantity.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia
                            , TablDST
                            , MMId, id_poz
                            );

                    string mpk2 = "";
                    // The new quantity replaces the old one rather than being added to it.
                    // Example: a line of 3 sent 2 becomes 2, not 5.
                    mpk2 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1}   from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " and id_poz=" + id_poz
                                    , zmr.ReplaceAmrykany(TablDST), znak + zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                                    );
                    mpk = pb1.WykonajUPD_pusta(user, g, idurzadzenia, mpk2);
                    // After the update, the quantity is passed on to zmm.setmagazynDOK_ilosc_ for
                    // the same line.
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia
                            , TablDST
                            , MMId, id_poz, Ilosc
                            );

                }

                // zmm.Licznag_ on the whole document runs only when the write reported "wykonano",
                // and the success answer then names the document id.
                if (mpk.Equals("wykonano"))
                {

                    zmm.Licznag_(user, g, idurzadzenia
                          , TablDST
                         , MMId);
                    mpk = "mk_Dodaj_MM_pozycje:" + MMId;
                }

                // Any other non-empty answer from the write helper is returned unchanged, and an
                // empty one becomes "!pusta!".
                if (mpk.Equals("")) { mpk = "!pusta!"; }
                return mpk;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM_pozycje:" + e.ToString());
                return "Błąd";
            }


        }
        /// <summary>
        /// Wraps a table name in square brackets and doubles each "]" inside it. Example: "a]b"
        /// becomes "[a]]b]", so the name cannot end the quoted identifier early.
        /// </summary>
        private static string NazwaTabl(string nazwa)
        {
            return "[" + nazwa.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns the ddout_id of a header with status 1 for the given warehouse, production group
        /// and pair of stores, issued today, whose numer_dok_wis starts with "M". When none exists,
        /// it numbers and inserts a new header and returns its id. Repeated calls on the same day
        /// therefore reuse one header.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_MM(string user, string g, string idurzadzenia,
                   string TablDST, string sklep_skrot, string Magazyn, string na_sklep_skrot, string GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_MM")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:na:" + na_sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                string ext = "";
                string wspolczesne = "";
                string MMID = "";

                ext = "M";
                // MMID is empty at this point, so the filter matches any numer_dok_wis whose first
                // character is "M", and the new header stores just "M".
                if (MMID.Equals("") || MMID.Equals("0"))
                {
                    wspolczesne = " and substring(numer_dok_wis,1,1) = '" + ext + "'";
                }
                else
                {
                    ext = ext + MMID;
                    wspolczesne = " and numer_dok_wis = '" + ext + "'";
                }




                string ex = "";

                // When no target store is named, the header is made between the store and itself,
                // for both the search and the insert.
                if (na_sklep_skrot.Equals("")) { na_sklep_skrot = sklep_skrot; }

                // The same query text is used twice: here to find an existing header, and after
                // the insert, with ORDER BY added, to read back the new id. Both uses must match
                // exactly the values that the INSERT writes.
                ex = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{6}'),0)
                        {5}
                        and {4} 
                        and status_id=1
                        "
                                , NazwaTabl(TablDST)
                                , zmr.ReplaceAmrykany(Magazyn)
                                , zmr.ReplaceAmrykany(GrupaProd)
                                , zmr.ReplaceAmrykany(na_sklep_skrot)
                                , zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "D.ddout_data_wyst", DateTime.Today)
                                , wspolczesne
                                , zmr.ReplaceAmrykany(sklep_skrot)
                                    );
                string[] zmienne =
        {
        "DDOUT_ID"
        };

                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, ex, zmienne);


                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynik[0]);
                    // An existing header is returned as soon as one is found. An empty result
                    // throws on wynik[0], which is logged before the method goes on to create a
                    // header.
                    if (!(wynik[0].Equals(""))) { return wynik[0]; }
                }
                catch (Exception e2a) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + e2a.ToString()); }
                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                // Both number values come from zmr from the store, table, warehouse and group.
                // They are placed in the INSERT without quotes.
                string mm63nd3 = zmr.numer_numndok(zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), true);

                string mm63num3 = zmr.numer_str(zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), true);

                string mm631 = "";
                // The dates come from the database's getdate(), and FAKOUT_WYST stores the user
                // value. rodzdok and PodTypDokumentu are fixed at 29 and 4, and STATUS_ID at '1'.
                // Arguments {1}, {2}, {4} and {6} are not referenced by the template.
                mm631 = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod,PodTypDokumentu) 
                                Values(
                                 getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,{12}
                                ,{13}
                                ,'{8}'
                                ,29
                                ,'{9}'
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                                ,4
                                )"
                                  , zmr.ReplaceAmrykany(na_sklep_skrot)
                                , DateTime.Now.Month.ToString()
                                , DateTime.Now.Year.ToString()
                                , zmr.ReplaceAmrykany(TablDST)
                                , zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                                , "1"
                                , ""
                                , zmr.ReplaceAmrykany(Magazyn)
                                , user
                                , ext
                                , zmr.ReplaceAmrykany(sklep_skrot)
                                , zmr.ReplaceAmrykany(GrupaProd)
                                , mm63num3
                                , mm63nd3
                                  );

                string mpk = pb1.WykonajIIN(user, g, idurzadzenia, mm631);

                if (mpk.Equals("wykonano"))
                {
                    // Re-running the search ordered by DDOUT_ID descending picks the highest
                    // matching id, which is taken to be the header that was just inserted.
                    string sel3 = ex + " order by DDOUT_ID desc";
                    string[] zmienne3 =
        {
        "DDOUT_ID"
        };

                    string[] wynik3 = pb1.SQL_Select(user, g, idurzadzenia, sel3, zmienne3);
                    try
                    {
                        string dodane_id = wynik3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:" + dodane_id);
                        // An empty id read back is answered as "!pusta!" rather than as an empty
                        // string.
                        if (dodane_id.Equals("")) { dodane_id = "!pusta!"; }
                        return dodane_id;
                    }
                    catch (Exception e2a) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" + e2a.ToString()); return "Błąd"; }
                }
                else
                {
                    if (mpk.Equals("")) { mpk = "!pusta!"; }
                    return mpk;
                }


            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_MM:" + e.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Lists the distinct dok_zam orders of one store that have a non-empty OdbiorcaStr, dated
        /// from today to 60 days ahead. It returns the id, the date and OdbiorcaStr of each, sorted
        /// by date and then id.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista(string user, string g, string idurzadzenia,
       string sklep_skrot, string grupaPr
            )
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista")) { return "Błąd"; }


                string sel = "";
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista:" + grupaPr);


                DateTime datadzis = DateTime.Today.Date;

                // The 60-day end date is passed to zmr.Dat as its second date, with today as the
                // first, for the condition on Dz.DATA.
                DateTime datadziswPrzyszlosc = DateTime.Today.Date.AddDays(60);

                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));


                sel = string.Format(@"SELECT DISTINCT 
                    dz.Zam_id
                    ,dz.data                    
                    ,dz.OdbiorcaStr
					          from dok_zam as dz 
                    where dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0) 
                    and {1}
                    {4}
					          and (dz.odbiorcastr<>'')",
                                    zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, datadzis.Date, "Dz.DATA", datadziswPrzyszlosc.Date), "", "", warunek_grpr
                                    );

                sel = sel + string.Format(@"
                        order by dz.data,dz.Zam_id"
                                     );

                string[] zmienne =
{
        "Zam_id"
        , "data"
        ,"OdbiorcaStr"
        };
                // The three columns are read in the order listed in zmienne.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sel, zmienne, "#", "!@$!");

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista:" + e.ToString());
                return "Błąd";
            }
        }




    }
}
