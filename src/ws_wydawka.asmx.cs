/*
 * Exposes ASMX web methods that read and post issue documents for orders. Each caller passes user,
 * g and idurzadzenia. Every posting and listing method first checks pb1.IsTokenOkIU, then either
 * creates an issue document and its line through zmm, or builds one T-SQL text and returns the
 * rows as a '#'-separated string from pb1. The SYS_ region methods at the end skip this check and
 * only forward to zms. The listing methods share their inputs: a day string in yyyy-MM-dd, a
 * course number kurs used as a column suffix (ilosc<kurs>, kier_id<kurs>) and as zmiany_nr, a
 * route name, and a mode string tryb. The product filter built from settings and from the s_wagi
 * lookups SYS_GrupaAso_s_waga and SYS_RodzajAso_s_waga is rebuilt inside every query method.
 * Posting and query methods log failures through pb1 and answer 'Błąd' instead of throwing to the
 * client.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;


namespace solmevel
{
    /// <summary>
    /// Summary description for ws_wydawka
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_wydawka : System.Web.Services.WebService
    {
        /// <summary>
        /// One object that every method here goes through: each token check (IsTokenOkIU), each log
        /// entry (dologuIU, dologuBłądIU) and each built SQL text runs through it. Its constructor
        /// arguments are fixed literals, so all calls use the same settings.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ewydawka");
        /// <summary>
        /// Used for ReplaceAmrykany on every user value spliced into SQL text, for Dat, which
        /// builds the day conditions from a column name and a from/to pair, and for varlong, which
        /// turns setting text into a number.
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// Reads program settings by key through SYS_Setup_Progr_READ_bezzm, resolves a product
        /// group id with SYS_GrProdID, and backs the login and logout pass-throughs in the SYS_
        /// region.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// Creates the document headers and lines for the three posting methods; each header call
        /// returns the id that the matching line call needs.
        /// </summary>
        ws_emag_procs zmm = new ws_emag_procs();

        ///
        ///   to jest graniczna godzina w programie po ktorej uznaje sie dzisiaj jako jutro        
        ///  a do tej godziny dzisiaj jako DZIS
        ///  czyli np godz 12:01 juz oznacza ze w programie jest jutro 

        int hourgraniczna = 12;  


        /// <summary>
        /// Keeps only the characters '0' to '9', in their order. For example, 'kurs 3' gives '3'
        /// and '1a2' gives '12'. Null comes back as null, and text with no digits comes back as ''.
        /// It is applied to kurs, zamid and the device id before they are spliced into SQL text.
        /// Because kurs becomes a column suffix such as ilosc3, only digits may reach the query.
        /// </summary>
        private static string TylkoCyfry(string s)
        {
            if (s == null) { return s; }
            string r = "";
            foreach (char ch in s)
            {
                // The char range test drops every other character, including non-ASCII digits and
                // minus or decimal signs, so '-2' becomes '2' and '2.5' becomes '25'.
                if (ch >= '0' && ch <= '9') { r = r + ch; }
            }
            return r;
        }


        /// <summary>
        ///  wydanie  
        /// </summary>
        /// <param name="g"></param>
        /// <param name="idurzadzenia"></param>
        /// <param name="konh_naz_skrot"></param>
        /// <param name="prod_naz_skrot"></param>
        /// <param name="Ilosc"></param>
        /// <param name="kurs"></param>
        /// <param name="trasa"></param>
        /// <param name="dzienYYYYMMDD"></param>
        /// <param name="drukowano"></param>
        /// <returns></returns>
        [WebMethod]
        public string Dodaj_Pozycje_naz_skrot(
                    string user
                  , string g
                  , string idurzadzenia
                  , string konh_naz_skrot
                  , string prod_naz_skrot
                  , string Ilosc
                  , string kurs
                  , string trasa
                  , string dzienYYYYMMDD
                  , string IloscSzt
                  , string drukowano
            )
        {
            // Posts one issue of product prod_naz_skrot to contractor konh_naz_skrot on day
            // dzienYYYYMMDD. It picks the document table, creates a header with
            // zmm.Dodaj_DOK_konh_naz_skrot, then adds one line with Ilosc and IloscSzt under the
            // returned id. A failed token check answers 'Błąd' before any database work. Success
            // answers 'ok'.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot") == false)
            { return "Błąd"; }

            try
            {
                ///trza ustalic czy konh jest dostawca czy odbiorca czy ksiegowaniem  a moze inny              
                string dok = "dok_dd";
                string IDZwrot;
                DateTime dz;

                // The contractor's kartotekakh value decides the table. 'KS' in any letter case,
                // compared after ToUpper, sends the issue to dok_rw; every other value, including
                // '', keeps dok_dd. With top 1, a short name held by several rows uses whichever
                // row the server returns first.
                string sq = "Select top 1 kartotekakh from KOntrahenci where Konh_naz_skrot='"
                            + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                string kartoteka = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sq, new string[] { "kartotekakh" });

                if (kartoteka.ToUpper().Equals("KS"))
                {
                    dok = "dok_rw";
                }
                // ParseExact with the invariant culture accepts only the yyyy-MM-dd pattern. A
                // value with slashes, or a month without its leading zero, throws FormatException.
                // The catch below turns that into 'Błąd' before any header exists.
                dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                // The header has to come first because its returned id IDZwrot is what the line
                // call attaches to. drukowano counts as true only for the exact lower-case text
                // 'true'; 'True' or '1' gives false. The last argument is the slot where the zam_
                // variants pass zamid; here it is ''.
                IDZwrot = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, dok, konh_naz_skrot
                                                       , "główny", "", "", "", "", "", "", "", "", dz
                                                       , kurs, trasa, (drukowano.Equals("true")), "");
                zmr.varlong(IDZwrot);
                // The line is written with the same dok table and the header id from the call
                // above, so the header and its line always land in one table pair.
                zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia
                                                , dok, IDZwrot, prod_naz_skrot, Ilosc, "", "", "", "", "", konh_naz_skrot, dz, "", IloscSzt, "");

                return "ok";
            }
            catch (Exception e)
            {
                // Any exception is logged with its full text and reported to the device only as
                // 'Błąd'. This includes a lookup, parse or zmm failure.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_naz_skrot:"
                                + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        ///  to tylko wystawk z dokumentu zamowien bez palet
        /// </summary>
        /// <param name="g"></param>
        /// <param name="idurzadzenia"></param>
        /// <param name="konh_naz_skrot"></param>
        /// <param name="prod_naz_skrot"></param>
        /// <param name="Ilosc"></param>
        /// <param name="kurs"></param>
        /// <param name="trasa"></param>
        /// <param name="dzienYYYYMMDD"></param>
        /// <param name="drukowano"></param>
        /// <returns></returns>
        [WebMethod]
        public string zam_Dodaj_Pozycje_naz_skrot(
                    string user
                  , string g
                  , string idurzadzenia
                  , string konh_naz_skrot
                  , string prod_naz_skrot
                  , string Ilosc
                  , string kurs
                  , string trasa
                  , string dzienYYYYMMDD
                  , string zamid
                  , string dokum
                  , string IloscSzt
                  , string drukowano
            )
        {
            // Follows the same posting flow as Dodaj_Pozycje_naz_skrot, with two differences: the
            // caller may name the document type, and the header carries zamid. A non-empty dokum
            // is used directly as the table suffix and skips the contractor lookup; for example,
            // 'rw' gives 'dok_rw'. An empty dokum falls back to the kartotekakh rule.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot") == false)
            { return "Błąd"; }

            try
            {
                ///trza ustalic czy konh jest dostawca czy odbiorca czy ksiegowaniem  a moze inny              
                string dok = "";
                string IDZwrot;
                DateTime dz;

                // A null dokum makes this Equals call throw NullReferenceException, which the
                // catch turns into 'Błąd'.
                if (!dokum.Equals(""))
                {
                    dok = "dok_" + dokum;
                }
                else
                {
                    string sq = "Select top 1 kartotekakh from Kontrahenci where Konh_naz_skrot='"
                                + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string kartoteka = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sq, new string[] { "kartotekakh" });

                    dok = "dok_dd";
                    if (kartoteka.ToUpper().Equals("KS"))
                    {
                        dok = "dok_rw";
                    }
                }
                // These log entries appear in order: the chosen table, the raw day text, the
                // parsed DateTime and then the header id. A parse failure therefore shows as a
                // raw-day entry with no data entry after it.
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:tabl:" + dok);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:dzienYYYYMMDD:"
                            + dzienYYYYMMDD);

                dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:data:"
                            + dz.ToString());
                // zamid goes in as the last argument and ties the new header to the order the
                // device chose. The header id is logged before the line is added, so a failing
                // line call can still be matched to its header.
                IDZwrot = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, dok, konh_naz_skrot
                                                       , "główny", "", "", "", "", "", "", "", "", dz
                                                       , kurs, trasa, (drukowano.Equals("true")), zamid);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_naz_skrot:idZwrotId:"
                      + IDZwrot);

                zmr.varlong(IDZwrot);

                //IloscSzt

                zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia
                                                , dok, IDZwrot, prod_naz_skrot, Ilosc, "", "", ""
                                                        , "", "", konh_naz_skrot, dz, "", IloscSzt, "");

                // 'ok' is returned only after both the header and the line calls have completed
                // without throwing.
                return "ok";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_naz_skrot:"
                                + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        ///  zwrot 
        /// </summary>
        /// <param name="g"></param>
        /// <param name="idurzadzenia"></param>
        /// <param name="konh_naz_skrot"></param>
        /// <param name="prod_naz_skrot"></param>
        /// <param name="Ilosc"></param>
        /// <param name="kurs"></param>
        /// <param name="trasa"></param>
        /// <param name="dzienYYYYMMDD"></param>
        /// <param name="drukowano"></param>
        /// <returns></returns>
        [WebMethod]
        public string zam_Dodaj_Pozycje_ean(
                    string user
                  , string g
                  , string idurzadzenia
                  , string konh_naz_skrot
                  , string ean
                  , string kurs
                  , string trasa
                  , string dzienYYYYMMDD
                  , string iloscdowyd
                  , string zamid
                  , string dokum
                  , string IloscSzt
                  , string drukowano
            )
        {
            // Posts an issue line identified by an EAN code instead of a product short name. Every
            // parameter is logged first, before the token check and outside the try, so calls that
            // are later rejected still leave log entries. The header is created as in
            // zam_Dodaj_Pozycje_naz_skrot; then zmm.Dodaj_Pozycje_ean adds the line with
            // iloscdowyd, zamid and IloscSzt.
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(konh_naz_skrot):"
                                + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ean):"
                                + ean);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(kurs):"
                                + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(trasa):"
                                + trasa);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dzienYYYYMMDD):"
                                + dzienYYYYMMDD);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(iloscdowyd):"
                                + iloscdowyd);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(zamid):"
                                + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(dokum):"
                                + dokum);
            pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(IloscSzt):"
                                + IloscSzt);

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean") == false)
            { return "Błąd"; }

            try
            {
                ///trza ustalic czy konh jest dostawca czy odbiorca czy ksiegowaniem  a moze inny
                string dok = "";
                string IDZwrot;
                string EANWystaw;
                DateTime dz;

                // The document table is chosen exactly as in zam_Dodaj_Pozycje_naz_skrot: the
                // dokum suffix when given, otherwise dok_rw for a 'KS' contractor and dok_dd for
                // any other.
                if (!dokum.Equals(""))
                {
                    dok = "dok_" + dokum;
                }
                else
                {

                    string sq = "Select top 1 kartotekakh from KOntrahenci where Konh_naz_skrot='"
                                + zmr.ReplaceAmrykany(konh_naz_skrot) + "'";
                    string kartoteka = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sq, new string[] { "kartotekakh" });

                    dok = "dok_dd";
                    if (kartoteka.ToUpper().Equals("KS"))
                    {
                        dok = "dok_rw";
                    }
                }
                // The day must be in yyyy-MM-dd form; otherwise the catch answers 'Błąd' and no
                // header is created.
                dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                IDZwrot = zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, dok, konh_naz_skrot
                                                       , "główny", "", "", "", "", "", "", "", ""
                                                       , dz, kurs, trasa, (drukowano.Equals("true")), zamid);
                pb1.dologuIU(user, g, idurzadzenia, "zam_Dodaj_Pozycje_ean(ZwrotId):"
                            + IDZwrot);

                zmr.varlong(IDZwrot);

                //IloscSzt
                EANWystaw = zmm.Dodaj_Pozycje_ean(user, g, idurzadzenia, dok, IDZwrot, ean,
                                        konh_naz_skrot, dz, iloscdowyd, zamid, IloscSzt);
                // The line call reports success as 'wykonano', which becomes 'ok' so the device
                // gets the same success word as from the other posting methods. Any other text
                // from that call is passed back unchanged as the answer.
                if (EANWystaw.Equals("wykonano"))
                {
                    EANWystaw = "ok";
                }

                return EANWystaw;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:zam_Dodaj_Pozycje_ean:"
                                + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Returns the fixed list of issue modes joined by '#'. The token check sits inside the
        /// try, so a failure there is logged under the eMAG_Wypisz_rodzaje_dokumentow tag and
        /// answered with 'Błąd'.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow") == false)
                { return "Błąd"; }
                string rodzaje = "";
                rodzaje = "WYDANIANIE ODBIORCY/ASORTYMENT";
                // Only this second assignment reaches the caller: two entries separated by '#'.
                rodzaje = "WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:"
                            + rodzaje);
                return rodzaje;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_rodzaje_dokumentow:"
                                + e.ToString());
                return "Błąd";
            }
        }



        //polewydanie1
        string polewydanie1 =  "ilosc_zwazonaszt";



        /// <summary>
        /// For one product prod_skrot, one course and one day, lists each active contractor with a
        /// non-zero ordered amount. The columns are the ordered total (zam), what is still to issue
        /// (wyd), the order's document kind (dok) and how many issue tables already hold a line
        /// (bylowydanie). In 'historia' mode it adds the ordered totals of the four previous weeks.
        /// Issued amounts sum the column named by the field polewydanie1, so changing that field
        /// changes every issued figure in this class.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_szczegoly(
                        string user
                      , string g
                      , string idurzadzenia
                      , string kurs
                      , string kier_skrot
                      , string prod_skrot
                      , string tryb
                      , string dzienYYYYMMDD
                      , string tryb2
            )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_szczegoly") == false)
                { return "Błąd"; }
                // kurs is cut to digits because it becomes part of column names and is compared
                // with zmiany_nr. For example, '2' selects ilosc2 and kier_id2 and matches issue
                // headers with zmiany_nr '2'.
                kurs = TylkoCyfry(kurs);

                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                // Week windows for the history columns, counted back from the chosen day D. They
                // are passed to zmr.Dat as the pairs (D-7, D-1), (D-14, D-8), (D-21, D-15) and
                // (D-28, D-22), so none of them starts at D.
                DateTime day1 = dz.AddDays(-1);
                DateTime day7 = dz.AddDays(-7);
                DateTime day8 = dz.AddDays(-8);
                DateTime day14 = dz.AddDays(-14);
                DateTime day15 = dz.AddDays(-15);
                DateTime day21 = dz.AddDays(-21);
                DateTime day22 = dz.AddDays(-22);
                DateTime day28 = dz.AddDays(-28);

                // dodwdok1 is spliced into the subqueries over dok_zam (placeholder {5}) and
                // dodwdok2 into those over the issue tables ({6}). Both carry the same product
                // conditions. The route condition differs because orders hold the route per course
                // in dzk.kier_id<kurs>, while issue headers hold it in dz.id_trasy.
                string dodwdok1 = "";
                string dodwdok2 = "";

                // First product rule: when setting Pokażopcjęaktywnywydawkiandroidprzyasortymencie
                // is exactly '1', only products with a non-zero act_Ewydawka in Produkty_parametry
                // count, and the device-based rules in the else branch are skipped.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    dodwdok1 = dodwdok1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    dodwdok2 = dodwdok2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }
                else
                {
                    // Otherwise the device's s_wagi row decides. A non-empty Grupaaso limits
                    // grupa6, and a non-empty RodzajAso limits rodzaj. When RodzajAso comes back
                    // '' (including after a lookup error), rodzaj 'P' is required.
                    string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodwdok1 = dodwdok1 + " and p.grupa6='" + qq + "'";
                        dodwdok2 = dodwdok2 + " and p.grupa6='" + qq + "'";
                    }

                    qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodwdok1 = dodwdok1 + " and p.rodzaj='" + qq + "'";
                        dodwdok2 = dodwdok2 + " and p.rodzaj='" + qq + "'";
                    }
                    else
                    {
                        dodwdok1 = dodwdok1 + " and (p.rodzaj='P' )";
                        dodwdok2 = dodwdok2 + " and (p.rodzaj='P' )";
                    }
                }

                /// 17
                string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                // Settings pma176 and pma177 add a group rule on top of the filters above. A
                // non-empty pma176 is resolved by zms.SYS_GrProdID to an id that limits id_grprod.
                // pma177 equal to '1' also lets rodzaj 'T' through. Both rules join with 'and', so
                // when the default 'P' rule applies, a rodzaj 'T' product still fails that earlier
                // condition.
                string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                if (!yy1.Equals(""))
                {
                    string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                    if (yy2.Equals("1"))
                    {
                        dodwdok1 = dodwdok1 + " and (p.id_grprod=" + IDGRU1Prod + " or p.rodzaj='T')";
                        dodwdok2 = dodwdok2 + " and (p.id_grprod=" + IDGRU1Prod + " or p.rodzaj='T')";
                    }
                    else
                    {
                        dodwdok1 = dodwdok1 + " and (p.id_grprod=" + IDGRU1Prod + "   )";
                        dodwdok2 = dodwdok2 + " and (p.id_grprod=" + IDGRU1Prod + "   )";
                    }
                }

                // A route name narrows both filter strings. For orders, the course's driver column
                // dzk.kier_id<kurs> must match an S_trasyzam.ID_KierTr with that NAZWA_TRASY. For
                // issue documents, dz.id_trasy must match. With kier_skrot '' no route condition
                // is added.
                if (!kier_skrot.Equals(""))
                {
                    dodwdok1 = dodwdok1 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id"
                        + zmr.ReplaceAmrykany(kurs)
                        + "= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";

                    dodwdok2 = dodwdok2 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";
                }

                // Placeholders: {1} is the digit course, {2} the product short name, {3} and {4}
                // the day conditions on Dz.DATA for orders and Dz.ddout_data_wyst for issues, and
                // {5} and {6} the filter strings. zam is the rounded ordered sum as text, or '-'
                // when there are no rows. wyd is the ordered amount minus the amounts in dok_dd,
                // dok_rw, dok_dar and dok_fwe; for example, 10 ordered, 4 in dok_dd and 1 in
                // dok_rw give 5. In both figures, text such as '12.000000' is shortened to '12.0'.
                string sq = string.Format(@"Select 
                             konh_naz_skrot
                            ,konh_kod
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}'
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as wyd
                            ,(select  top 1 
                                (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) 
                                  from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                  left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  inner join Produkty as P on dzz.prod_id=p.prod_id
                                  where dz.konh_id=k.konh_id
                            {3}
                            {5}
                            )  as dok
                            ,0 as wagawydania
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}'
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                             as nvarchar),'.000000','.0') as bylowydanie
                        "
                       , zmr.ReplaceAmrykany(kier_skrot)
                       , zmr.ReplaceAmrykany(kurs)
                       , zmr.ReplaceAmrykany(prod_skrot)
                       , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                               "Dz.DATA", dz.Date)
                       , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                               "Dz.ddout_data_wyst", dz.Date)
                       , dodwdok1
                       , dodwdok2
                    );

                // tryb2 must equal 'historia' after ToLower. In that case zam1 to zam4 are
                // appended: the ordered totals of the four weekly windows, {7} to {10}. These
                // carry only the contractor and product conditions, without the filter strings,
                // and each shows '-' when there are no rows.
                if (tryb2.ToLower().Equals("historia"))
                {
                    string ssx = string.Format(@"
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {7}
                                      ),'-')  as zam1
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {8}
                                      ),'-')  as zam2
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {9}
                                      ),'-')  as zam3
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {10}
                                      ),'-')  as zam4
                        "
                                   , zmr.ReplaceAmrykany(kier_skrot)
                                   , zmr.ReplaceAmrykany(kurs)
                                   , zmr.ReplaceAmrykany(prod_skrot)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                           "Dz.DATA", dz.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                           "Dz.ddout_data_wyst", dz.Date)
                                   , dodwdok1
                                   , dodwdok2
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day7.Date,
                                                                              "Dz.DATA", day1.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day14.Date,
                                                                              "Dz.DATA", day8.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day21.Date,
                                                                              "Dz.DATA", day15.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day28.Date,
                                                                              "Dz.DATA", day22.Date)
                           );
                    sq = sq + ssx;
                }
                else
                {
                    // Any other tryb2 still appends zam1 to zam4 as empty text, so the column list
                    // in kolumny is the same in both modes.
                    string ssx = string.Format(@",'' as zam1,'' as zam2, '' as zam3,'' as zam4 ");
                    sq = sq + ssx;
                }

                // Only contractors with a non-zero konh_activ are listed, and only if their
                // ordered sum for this product, course and day, under the order filters, is
                // non-zero. A contractor that has issues but no order for that day never appears.
                sq = sq + string.Format(@" 
                        from Kontrahenci as k
                        Where k.konh_activ<>0 
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>0
                        "
                                          , zmr.ReplaceAmrykany(kier_skrot)
                                          , zmr.ReplaceAmrykany(kurs)
                                          , zmr.ReplaceAmrykany(prod_skrot)
                                          , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                  "Dz.DATA", dz.Date)
                                          , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                  "Dz.ddout_data_wyst", dz.Date)
                                          , dodwdok1
                                          , dodwdok2);

                // Every tryb except 'całość' (compared lower-case) also drops contractors whose
                // ordered amount equals the total issued in the four tables; for example, 5
                // ordered and 5 issued removes the row. 'całość' keeps fully issued contractors
                // too.
                if (!tryb.ToLower().Equals("całość"))
                {
                    string ssq = string.Format(/*dla wszystkich*/@"
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where dz.konh_id=k.konh_id
                                      and p.[prod_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>
                        isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)  
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Produkty as P on dzz.prod_id=p.prod_id
                                    where p.[prod_naz_skrot] = '{2}' 
                                      and dz.konh_id=k.konh_id
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        "
                                            , zmr.ReplaceAmrykany(kier_skrot)
                                            , zmr.ReplaceAmrykany(kurs)
                                            , zmr.ReplaceAmrykany(prod_skrot)
                                            , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                    "Dz.DATA", dz.Date)
                                            , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                    "Dz.ddout_data_wyst", dz.Date)
                                            , dodwdok1
                                            , dodwdok2
                        );
                    sq = sq + ssq;
                }
                // Rows come out in contractor number order, not by name.
                sq = sq + string.Format(@"
                        order by konh_numer");

                // The fields of each row follow this order. dok maps the order's tryb 0 to 5 to
                // 'fak', 'dd', 'par', 'rw', 'fwe', 'dar', and any other value to '???'; it is
                // taken from the top 1 order of that contractor for the day, with no product
                // condition. wagawydania is always 0 here. bylowydanie adds 1 for each of the four
                // issue tables that holds at least one matching line, so it runs from 0 to 4.
                string[] kolumny = new string[] { 
                               "konh_naz_skrot"
                              ,"konh_kod"   
                              ,"zam"
                              ,"wyd"
                              ,"dok"
                              ,"wagawydania"
                              ,"zam1"
                              ,"zam2"
                              ,"zam3"
                              ,"zam4"
                              ,"bylowydanie" };
                // A failing query is caught here and answered 'Błąd' without a log entry. The
                // outer catch logs only failures that happen while building the text.
                try
                {
                    return (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sq
                                        , kolumny, "#", "!@$!"));
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wypisz_Produkty_szczegoly"
                                    + e.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// For one contractor konh_skrot, one course and one day, lists the products with their
        /// ordered and issued amounts, optionally limited to one order zamid. It is the
        /// product-by-product counterpart of Wypisz_Produkty_szczegoly. It also returns each
        /// product's EAN and a weight value from Produkty_parametry2. A product is kept when it was
        /// ordered, or issued in any of the four issue tables.
        /// </summary>
        [WebMethod]
        public string Wypisz_Zam_Kontrahenci_szczegoly(
                        string user
                      , string g
                      , string idurzadzenia
                      , string kurs
                      , string kier_skrot
                      , string konh_skrot
                      , string tryb
                      , string dzienYYYYMMDD
                      , string zamid
                      , string tryb2
            )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Zam_Kontrahenci_szczegoly") == false)
                { return "Błąd"; }
                // Three log entries share one tag, and the raw day, contractor and zamid follow it
                // directly with no separator.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Kontrahenci_szczegoly"
                             + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Kontrahenci_szczegoly"
                             + konh_skrot);

                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Kontrahenci_szczegoly"
                             + zamid);

                kurs = TylkoCyfry(kurs);

                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                // The same four weekly windows as in Wypisz_Produkty_szczegoly, counted back from
                // the chosen day.
                DateTime day1 = dz.AddDays(-1);
                DateTime day7 = dz.AddDays(-7);
                DateTime day8 = dz.AddDays(-8);
                DateTime day14 = dz.AddDays(-14);
                DateTime day15 = dz.AddDays(-15);
                DateTime day21 = dz.AddDays(-21);
                DateTime day22 = dz.AddDays(-22);
                DateTime day28 = dz.AddDays(-28);

                string dodwdok1 = "";
                string dodwdok2 = "";

                // The product filter is built the same way as in Wypisz_Produkty_szczegoly. Here
                // the setting is compared with ==, which gives the same result for strings and
                // yields false rather than an exception when the setting value is null.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie") == "1")
                {
                    dodwdok1 = dodwdok1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    dodwdok2 = dodwdok2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }
                else
                {
                    string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodwdok1 = dodwdok1 + " and p.grupa6='" + qq + "'";
                        dodwdok2 = dodwdok2 + " and p.grupa6='" + qq + "'";
                    }

                    qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodwdok1 = dodwdok1 + " and p.rodzaj='" + qq + "'";
                        dodwdok2 = dodwdok2 + " and p.rodzaj='" + qq + "'";
                    }
                    else
                    {
                        dodwdok1 = dodwdok1 + " and (p.rodzaj='P' )";
                        dodwdok2 = dodwdok2 + " and (p.rodzaj='P' )";
                    }
                }

                // Route narrowing as in Wypisz_Produkty_szczegoly: the driver column of the course
                // for orders, and id_trasy for issue documents.
                if (!kier_skrot.Equals(""))
                {
                    dodwdok1 = dodwdok1 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id"
                        + zmr.ReplaceAmrykany(kurs)
                        + "= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";

                    dodwdok2 = dodwdok2 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";
                }

                // A non-empty zamid is cut to digits and added to both filter strings as a
                // dz.zam_id condition, so issued amounts count only issue headers that carry that
                // order id. For example, '123' adds ' and dz.zam_id=123' to both.
                if (!zamid.Equals(""))
                {
                    dodwdok1 = dodwdok1 + " and dz.zam_id=" + zmr.ReplaceAmrykany(TylkoCyfry(zamid));
                    dodwdok2 = dodwdok2 + " and dz.zam_id=" + zmr.ReplaceAmrykany(TylkoCyfry(zamid));
                }

                // Placeholders are as in Wypisz_Produkty_szczegoly, except that {2} is the
                // contractor short name and each subquery is tied to the outer product by
                // dzz.prod_id=p.prod_id. wyd and bylowydanie are computed the same way; no dok
                // column is selected here.
                string sq = string.Format(@"Select 
                             p.prod_naz_skrot
                            ,p.prod_nazwa_id
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ),'-')  as zam
                            ,replace(cast(
                            isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            -isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) as nvarchar),'.000000','.0') as wyd
                            ,replace(cast(
                            isnull((select top 1 1
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)
                            +isnull((select top 1 1
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)  
                            +isnull((select top 1 1
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0) as nvarchar),'.000000','.0') as bylowydanie
                        "
                       , zmr.ReplaceAmrykany(kier_skrot)
                       , zmr.ReplaceAmrykany(kurs)
                       , zmr.ReplaceAmrykany(konh_skrot)
                       , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                               "Dz.DATA", dz.Date)
                       , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                               "Dz.ddout_data_wyst", dz.Date)
                       , dodwdok1
                       , dodwdok2
                        );
                // prod_kod_ean is replaced by the fixed text '!!!!!!' when the product has a
                // non-zero wartoscl for parameter 26 in Produkty_parametry2. wagawydania returns
                // that value, or 0 when there is none.
                sq = sq + string.Format(@"
                            ,isnull((select top 1 '!!!!!!' from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),p.prod_kod_ean) as prod_kod_ean
                            ,isnull((select top 1 wartoscl from Produkty_parametry2 as pp where pp.prod_id=p.prod_id and pp.id_parametru=26 and wartoscl!=0),0) as wagawydania
                        "
                       , zmr.ReplaceAmrykany(kier_skrot)
                       , zmr.ReplaceAmrykany(kurs)
                       , zmr.ReplaceAmrykany(konh_skrot)
                       , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                               "Dz.DATA", dz.Date)
                       , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                               "Dz.ddout_data_wyst", dz.Date)
                       , dodwdok1
                       , dodwdok2
                    );




                // Here the test is Contains after ToLower, so any tryb2 holding 'historia', such
                // as 'historia2', turns on the history columns. Wypisz_Produkty_szczegoly needs an
                // exact match.
                if (tryb2.ToLower().Contains("historia"))
                {
                    string ssx = string.Format(@"
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {7}
                                      ),'-')  as zam1
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {8}
                                      ),'-')  as zam2
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {9}
                                      ),'-')  as zam3
                            ,isnull((select replace(cast(round(sum(dzz.ilosc{1}),3) as nvarchar),'.000000','.0')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {10}
                                      ),'-')  as zam4
                        "
                                   , zmr.ReplaceAmrykany(kier_skrot)
                                   , zmr.ReplaceAmrykany(kurs)
                                   , zmr.ReplaceAmrykany(konh_skrot)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                           "Dz.DATA", dz.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                           "Dz.ddout_data_wyst", dz.Date)
                                   , dodwdok1
                                   , dodwdok2
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day7.Date,
                                                                              "Dz.DATA", day1.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day14.Date,
                                                                              "Dz.DATA", day8.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day21.Date,
                                                                              "Dz.DATA", day15.Date)
                                   , " and " + zmr.Dat(user, g, idurzadzenia, day28.Date,
                                                                              "Dz.DATA", day22.Date)
                           );
                    sq = sq + ssx;
                }
                else
                {
                    // Non-history mode keeps zam1 to zam4 as empty text so the column set does not
                    // change.
                    string ssx = string.Format(@" ,'' as zam1,'' as zam2,'' as zam3,'' as zam4
                        ");
                    sq = sq + ssx;
                }

                // Products with a non-zero prod_on are kept when, for this contractor, course and
                // day, their ordered amount is non-zero, or their amount in any one of dok_dd,
                // dok_rw, dok_dar or dok_fwe is non-zero. An item issued without an order
                // therefore shows with a negative wyd; for example, 0 ordered and 2 issued gives
                // -2.
                sq = sq + string.Format(@"
                        from Produkty as p 
                        Where p.prod_on<>0 
                            and (
                                isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>0
                                    or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)<>0  
                                or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)<>0
                                or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)<>0  
                                or isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                    ) ,0)<>0  
                        "
                          , zmr.ReplaceAmrykany(kier_skrot)
                          , zmr.ReplaceAmrykany(kurs)
                          , zmr.ReplaceAmrykany(konh_skrot)
                          , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                  "Dz.DATA", dz.Date)
                          , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                  "Dz.ddout_data_wyst", dz.Date)
                          , dodwdok1
                          , dodwdok2
                        );
                // Closes the OR group opened after 'and ('. The filters appended next must come
                // after it so that they apply to the whole group.
                sq = sq + string.Format(@")");

                ////24/4/18
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    // The same product rules are applied again, directly to the outer product row
                    // p of this query. That covers products that qualify only through one of the
                    // OR branches.
                    sq = sq + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }
                else
                {
                    string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        sq = sq + " and p.grupa6='" + qq + "'";
                    }

                    qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        sq = sq + " and p.rodzaj='" + qq + "'";
                    }
                    else
                    {
                        sq = sq + " and (p.rodzaj='P' )";
                    }
                }

                // The group rule from pma176 and pma177 is added to the outer WHERE in the same
                // way as in the filter strings.
                string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                if (!yy1.Equals(""))
                {
                    string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                    if (yy2.Equals("1"))
                    {
                        sq = sq + " and (p.id_grprod=" + IDGRU1Prod + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        sq = sq + " and (p.id_grprod=" + IDGRU1Prod + "   )";
                    }
                }




                // Every tryb except 'całość' drops products whose ordered amount equals the total
                // issued in the four tables for this contractor.
                if (!tryb.ToLower().Equals("całość"))
                {
                    string ssq = string.Format(@"
                            and isnull((select round(sum(dzz.ilosc{1}),3)
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      {3}
                                      {5}
                                      ) ,0) <>
                        isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0)  
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 
                        +isnull((select round(sum(dzz." + polewydanie1 + @"),3)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join Kontrahenci as k on dz.konh_id=k.konh_id
                                    where dzz.prod_id=p.prod_id
                                      and k.[konh_naz_skrot] = '{2}' 
                                      and dz.zmiany_nr='{1}' 
                                      {4}
                                      {6}
                                      ) ,0) 

                        "
                                            , zmr.ReplaceAmrykany(kier_skrot)
                                            , zmr.ReplaceAmrykany(kurs)
                                            , zmr.ReplaceAmrykany(konh_skrot)
                                            , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                    "Dz.DATA", dz.Date)
                                            , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                    "Dz.ddout_data_wyst", dz.Date)
                                            , dodwdok1
                                            , dodwdok2
                        );
                    sq = sq + ssq;
                }
                // Products come out in prod_numer_id order.
                sq = sq + string.Format(@"
                        order by prod_numer_id");

                // Field order of each returned row. prod_kod_ean and wagawydania come from the
                // Produkty_parametry2 lookups appended after bylowydanie.
                string[] kolumny = new string[] { 
                               "prod_naz_skrot"
                               ,"prod_nazwa_id"
                               ,"zam"  
                               ,"wyd"
                              ,"prod_kod_ean"
                              ,"wagawydania"  
                              ,"zam1"
                              ,"zam2"
                              ,"zam3"
                              ,"zam4"
                              ,"bylowydanie" };
                // As in Wypisz_Produkty_szczegoly, a query failure answers 'Błąd' without logging.
                try
                {
                    return (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sq
                                        , kolumny, "#", "!@$!"));
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wypisz_Kontrahenci_szczegoly"
                                    + e.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists the course numbers joined by '#', in one of three ways chosen by tryb. 'całość'
        /// gives a fixed eight. 'dopisywania' gives the configured count. Any other value asks the
        /// database which courses have orders on the day, optionally only those not yet fully
        /// issued.
        /// </summary>
        [WebMethod]
        public string Wypisz_Kursy(
            string user
          , string g
          , string idurzadzenia
          , string dzienYYYYMMDD
          , string tryb
            )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Kursy") == false)
                { return "Błąd"; }
                // The day is parsed before tryb is examined, so a malformed date answers 'Błąd'
                // even in the fixed-list modes.
                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                string sq = "select ''";
                if (tryb.Equals("całość"))
                {
                    // Fixed eight courses with no trailing '#', independent of any setting.
                    return "1#2#3#4#5#6#7#8";
                }
                else
                {
                    if (tryb.Equals("dopisywania"))
                    {
                        // The count comes from setting Set_Ilość_Kursów through zmr.varlong, and
                        // values below 1 become 1. For example, '3' gives '1#2#3#'. Unlike the
                        // 'całość' answer, this one ends with '#'.
                        string Set_Ilość_Kursów = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                        int il = zmr.varlong(Set_Ilość_Kursów);
                        if (il < 1) { il = 1; }
                        string r = "";
                        for (int i = 1; i <= il; i++)
                        {
                            r = r + i.ToString() + "#";
                        }
                        return r;
                    }
                    else
                    {
                        // Builds one SELECT whose only column is the concatenation of one piece
                        // per course. Each piece is 'i#' when day dz has an order line with a
                        // non-zero ilosc<i> that passes the filters, and '' otherwise. For
                        // example, orders in courses 1 and 3 only give '1#3#'.
                        string Set_Ilość_Kursów = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Set_Ilość_Kursów");
                        int il = zmr.varlong(Set_Ilość_Kursów);
                        if (il < 1) { il = 1; }
                        for (int i = 1; i <= il; i++)
                        {
                            sq = sq + "+isnull(";
                            sq = sq + "(Select top 1 '" + i.ToString() + "#' ";
                            // The day, product and quantity conditions are appended with 'and' to
                            // this inner join's ON clause. For an inner join this narrows the rows
                            // the same way a WHERE would.
                            sq = sq + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                            sq = sq + " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                    "Dz.DATA", dz.Date);

                            // The settings are read again on every pass of the loop. There is no
                            // joined Produkty alias here, so each condition looks the product up
                            // by dzz.prod_id.
                            if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                            {
                                sq = sq + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                            }
                            else
                            {
                                string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                                if (!qq.Equals(""))
                                {
                                    sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.grupa6='" + qq + "')=1";
                                }

                                qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                                if (!qq.Equals(""))
                                {
                                    sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='" + qq + "')=1";
                                }
                                else
                                {
                                    sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";
                                }
                            }

                            string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                            string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                            if (!yy1.Equals(""))
                            {
                                string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                                if (yy2.Equals("1"))
                                {
                                    sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + IDGRU1Prod + "   or pp.rodzaj='T'))=1";
                                }
                                else
                                {
                                    sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    ))=1";
                                }
                            }

                            // Only order lines with a non-zero amount in this course's column
                            // count; for example, i=2 adds 'and ilosc2<>0'.
                            sq = sq + " and ilosc" + i.ToString() + "<>0";
                            // '!niewydane' keeps course i only when two counts differ for day dz:
                            // the number of order lines with a non-zero ilosc<i>, and the number
                            // of issue lines with zmiany_nr i across dok_dd, dok_rw, dok_dar,
                            // dok_fwe and dok_par. These counts carry no product filter.
                            if (tryb.Equals("!niewydane"))
                            {
                                sq = sq + string.Format(@"
                        and isnull((select sum(1)
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                      {4} and ilosc{1}<>0
                                    ) ,0)<>
                        isnull((select sum(1)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(1)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        +isnull((select sum(1)
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        +isnull((select sum(1)
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        +isnull((select sum(1)
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        "
                        , "", i.ToString()
                        , "", ""
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                    "Dz.data", dz.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.ddout_data_wyst", dz.Date)
                                    );
                            }
                            else if (tryb.Equals("niewydane_0"))
                            {
                                // 'niewydane_0' compares quantities instead of line counts: the
                                // ordered ilosc<i> sum against the polewydanie1 sums of the same
                                // five issue tables. For example, 6 ordered and 6 issued drops the
                                // course.
                                sq = sq + string.Format(@"
                       and isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where 1=1
                                      {4}
                                    ) ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where 1=1
                                      and dz.zmiany_nr='{1}' 
                                      {5}
                                        ) ,0)
                        "
                        , "", i.ToString()
                        , "", ""
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                    "Dz.data", dz.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.ddout_data_wyst", dz.Date)
                                    );
                            }
                            // Closes the isnull for this course. A course with no matching row
                            // then adds '' instead of turning the whole concatenated text into
                            // NULL.
                            sq = sq + "),'')";
                        }
                        sq = sq + " as polle";
                        string[] kolumny = new string[] {
                        "polle"};

                        // The answer is the single text from column polle.
                        return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sq, kolumny));
                    }
                }
            }

            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + e.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists the distinct days with orders, from the working day up to 30 days later. tryb
        /// selects all days, or only days whose orders are not yet fully issued.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dzien(
            string user
          , string g
          , string idurzadzenia
          , string tryb
            )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Dzien") == false)
                { return "Błąd"; }
                // From hour hourgraniczna onward the working day is tomorrow. With 12, a call at
                // 12:00 or 12:30 starts from tomorrow, and one at 11:59 starts from today.
                DateTime dz = DateTime.Today.Date;
                ////nowa godzina graniczna 15/12/15
                if (DateTime.Now.Hour >= hourgraniczna)
                {
                    dz = DateTime.Today.Date.AddDays(1);
                }


                string dodw = "";
                // Product filters are built only when tryb is not 'całość'; 'całość' lists order
                // days regardless of product kind.
                if (!tryb.Equals("całość"))
                {
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        dodw = dodw + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                    }
                    else
                    {
                        string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                        if (!qq.Equals(""))
                        {
                            dodw = dodw + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.grupa6='" + qq + "')=1";
                        }

                        qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (!qq.Equals(""))
                        {
                            dodw = dodw + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='" + qq + "')=1";
                        }
                        else
                        {
                            dodw = dodw + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";
                        }
                    }

                    string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                    if (!yy1.Equals(""))
                    {
                        string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                        if (yy2.Equals("1"))
                        {
                            dodw = dodw + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + IDGRU1Prod + "   or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            dodw = dodw + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    ))=1";
                        }
                    }
                }
               // Each day is taken as the first 10 characters of CONVERT style 120, which is
               // yyyy-mm-dd. A line counts when any of the eight columns ilosc1 to ilosc8 is
               // non-zero; these eight are checked whatever Set_Ilość_Kursów holds.
               string sq = "select " + ""
                    + " DISTINCT substring(convert(nvarchar,data,120),1,10) as dzien"
                    + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id"
                    + " and " + zmr.Dat(user, g, idurzadzenia, dz.Date, "Dz.DATA", dz.AddDays(30).Date)
                    + " and (ilosc1<>0 or ilosc2<>0 or ilosc3<>0 or ilosc4<>0 or ilosc5<>0 or ilosc6<>0 or ilosc7<>0 or ilosc8<>0)"
                    + dodw;
                // '!niewydane' adds a comparison between two counts taken for day dz with the
                // product filter {6}. The first is the count of order lines over the eight course
                // columns. The second is the count of issue lines over five tables.
                if (tryb.Equals("!niewydane"))
                {
                    sq = sq + string.Format(@"
                      and 
                      isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc1<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc2<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc3<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc4<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc5<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc6<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc7<>0) {6}
                                  ) ,0)
                      +isnull((select sum(1)
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4} and (ilosc8<>0) {6}
                                  ) ,0)
                      <>
                      isnull((select sum(1)
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5}  {6}
                                      ) ,0)  
                      +isnull((select sum(1)
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      +isnull((select sum(1)
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    {5} {6}
                                      ) ,0)
                      "
                                              , "", "", "", ""
                                              , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                      "Dz.data", dz.Date)
                                              , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                                       "Dz.ddout_data_wyst", dz.Date)
                                              , dodw
                                      );
                }
                else if (tryb.Equals("niewydane_0"))
                {
                    // 'niewydane_0' appends a quantity comparison between order and issue tables
                    // for day dz instead of a line count.
                    sq = sq + string.Format(@"
                      and isnull((select sum(dzz.ilosc{1})
                              from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                              left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                  where 1=1
                                    {4}
                                  ) ,0)<>
                      isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    and dz.zmiany_nr='{1}' 
                                    {5}
                                      ) ,0)  
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    and dz.zmiany_nr='{1}' 
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    and dz.zmiany_nr='{1}' 
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    and dz.zmiany_nr='{1}' 
                                    {5}
                                      ) ,0)
                      +isnull((select sum(dzz." + polewydanie1 + @")
                                  from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where 1=1
                                    and dz.zmiany_nr='{1}' 
                                    {5}
                                      ) ,0)
                      "
                    , "", "", "", ""
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.data", dz.Date)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                            "Dz.ddout_data_wyst", dz.Date)
                                );
                }
                // Sorting on the yyyy-mm-dd text gives chronological order because the year comes
                // first.
                sq = sq + " order by substring(convert(nvarchar,data,120),1,10)";
                string[] kolumny = new string[] {
                        "dzien"};

                return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sq, kolumny));
            }

            catch (Exception e)
            {
                // This method logs under the tag BłądWypisz_Kursy, so its failures appear under
                // that name in the log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Kursy:" + e.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Lists route names for one course and day, followed by a fixed 'Bez Trasy' entry. Outside
        /// 'całość', a route is listed only when it has ordered quantity for that course. The
        /// 'niewydane' modes further require that the route's orders and its issue documents do not
        /// match.
        /// </summary>
        [WebMethod]
        public string Wypisz_trasy_nazwa(
            string user
          , string g
          , string idurzadzenia
          , string kurs
          , string dzienYYYYMMDD
          , string tryb
            )
        {
            try
            {
                // This is the three-argument IsTokenOkIU, called without a method name.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                { return "Błąd"; }
                kurs = TylkoCyfry(kurs);
                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                // Only routes with an ID_KierTr below zero and active equal to -1 are candidates.
                string sq = "Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr<0 and t.active=-1 ";
                if (!tryb.Equals("całość"))
                {
                    // Outside 'całość', a route needs a non-zero ordered sum for this course on
                    // day dz, found through the course's driver column. For example, kurs '2'
                    // matches dzk.kier_id2 against t.ID_KierTr and sums dzz.ilosc2 over lines
                    // above zero.
                    sq = sq + " and  isnull((select sum(dzz.ilosc" + kurs + ")";
                    sq = sq + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id";
                    sq = sq + " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id";
                    sq = sq + " where dzk.kier_id" + kurs + "= t.ID_KierTr";
                    sq = sq + " and dzz.ilosc" + kurs + ">0";
                    sq = sq + " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                            "Dz.DATA", dz.Date);
                    if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                    {
                        sq = sq + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=dzz.prod_id and pp.act_Ewydawka<>0)=1";
                    }
                    else
                    {
                        string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                        if (!qq.Equals(""))
                        {
                            sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.grupa6='" + qq + "')=1";
                        }

                        qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                        if (!qq.Equals(""))
                        {
                            sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='" + qq + "')=1";
                        }
                        else
                        {
                            sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=DZZ.prod_id and pp.rodzaj='P')=1";
                        }
                    }

                    string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                    string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                    if (!yy1.Equals(""))
                    {
                        string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                        if (yy2.Equals("1"))
                        {
                            sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    or pp.rodzaj='T'))=1";
                        }
                        else
                        {
                            sq = sq + " and (select top 1 1 from Produkty as pp where pp.prod_id=dzz.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    ))=1";
                        }
                    }

                    sq = sq + " ),0)<> 0";
                    // 'niewydane' (without the '!' used by Wypisz_Kursy and Wypisz_Dzien) adds a
                    // line-count comparison; 'niewydane_0' adds a quantity comparison. Both
                    // compare the route's orders with issue documents whose id_trasy is the route,
                    // over five issue tables.
                    if (tryb.Equals("niewydane"))
                    {
                        sq = sq + string.Format(@"
                  and isnull((select sum(1)
                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                              where dzk.kier_id{1}= t.ID_KierTr
                                {4}
                              ) ,0)<>
                  isnull((select sum(1)
                              from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)  
                  +isnull((select sum(1)
                              from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(1)
                              from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(1)
                              from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(1)
                              from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  "
                            , "",zmr.ReplaceAmrykany(kurs), "", ""
                            , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                        "Dz.data", dz.Date)
                            , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                    "Dz.ddout_data_wyst", dz.Date)
                                    );
                    }
                    else if (tryb.Equals("niewydane_0"))
                    {
                        sq = sq + string.Format(@"
                  and isnull((select sum(dzz.ilosc{1})
                          from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                          left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                              where dzk.kier_id{1}= t.ID_KierTr
                                {4}
                              ) ,0)<>
                  isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)  
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  +isnull((select sum(dzz." + polewydanie1 + @")
                              from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                              where dz.id_trasy=t.ID_KierTr
                                and dz.zmiany_nr='{1}' 
                                {5}
                                  ) ,0)
                  "
                    , "", zmr.ReplaceAmrykany(kurs), "", ""
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.data", dz.Date)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                            "Dz.ddout_data_wyst", dz.Date)
                                );
                    }
                }
                sq = sq + " order by t.nazwa_trasy";

                string[] kolumny = new string[] {
                        "nazwa_trasy"};

                // Route names are joined by '#', then 'Bez Trasy' is always appended last. For
                // example, 'A#B' becomes 'A#B#Bez Trasy', and an empty list becomes just 'Bez
                // Trasy'.
                string ff = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sq, kolumny);
                if (!ff.Equals(""))
                {
                    ff = ff + "#";
                }
                ff = ff + "Bez Trasy";
                return ff;
            }
            catch (Exception e)
            {
                // Failures here are logged under the tag Wypisz_kierowcy_konh_skrot.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:"
                                    + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists product short names for one course, day and optional route. tryb 'zamówione' gives
        /// the ordered products, 'niewydane' the products whose ordered and issued amounts differ,
        /// and any other value every active product for sale. The same product rules are then
        /// appended to the outer query in all three modes.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_dla_kier(
                        string user
                      , string g
                      , string idurzadzenia
                      , string kurs
                      , string kier_skrot
                      , string tryb
                      , string dzienYYYYMMDD
                        )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier") == false)
                { return "Błąd"; }
                kurs = TylkoCyfry(kurs);
                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                // dodw1 is for order subqueries and dodw2 for issue subqueries, filled by the same
                // rules as in Wypisz_Produkty_szczegoly, including the route condition.
                string dodw1 = "";
                string dodw2 = "";


                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    dodw1 = dodw1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                    dodw2 = dodw2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }
                else
                {
                    string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodw1 = dodw1 + " and p.grupa6='" + qq + "'";
                        dodw2 = dodw2 + " and p.grupa6='" + qq + "'";
                    }

                    qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodw1 = dodw1 + " and p.rodzaj='" + qq + "'";
                        dodw2 = dodw2 + " and p.rodzaj='" + qq + "'";
                    }
                    else
                    {
                        dodw1 = dodw1 + " and (p.rodzaj='P' )";
                        dodw2 = dodw2 + " and (p.rodzaj='P' )";
                    }
                }

                /// 17
                string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                if (!yy1.Equals(""))
                {
                    string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                    if (yy2.Equals("1"))
                    {
                        dodw1 = dodw1 + " and (p.id_grprod=" + IDGRU1Prod + "   or p.rodzaj='T')";
                        dodw2 = dodw2 + " and (p.id_grprod=" + IDGRU1Prod + "   or p.rodzaj='T')";
                    }
                    else
                    {
                        dodw1 = dodw1 + " and (p.id_grprod=" + IDGRU1Prod + "   )";
                        dodw2 = dodw2 + " and (p.id_grprod=" + IDGRU1Prod + "   )";
                    }
                }

                if (!kier_skrot.Equals(""))
                {
                    dodw1 = dodw1 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id"
                        + zmr.ReplaceAmrykany(kurs)
                        + "= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";

                    dodw2 = dodw2 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";
                }

                // Logs tryb so that the chosen branch can be seen in the log.
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Produkty_dla_kier:tryb:"
                            + tryb);


                string ss = "";
                // 'zamówione' keeps products whose ordered ilosc<kurs> sum for the day, under
                // dodw1, is non-zero.
                if (tryb == "zamówione")
                {
                    ss = string.Format(@"SELECT 
                            p.prod_naz_skrot 
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                    {2} {3}
                                    ) ,0)<>0
                        "
                    /*dla zamówionych*/ , zmr.ReplaceAmrykany(kier_skrot)
                        , zmr.ReplaceAmrykany(kurs)
                        , dodw1
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.DATA", dz.Date)
                    );
                }
                else if (tryb == "niewydane")
                {
                    // 'niewydane' keeps products whose ordered sum differs from the total issued
                    // across dok_dd, dok_rw, dok_dar, dok_fwe and dok_par. For example, 8 ordered
                    // and 8 issued drops the product.
                    ss = string.Format(@"SELECT 
                            p.prod_naz_skrot 
                        FROM produkty as p  
                        where isnull((select sum(dzz.ilosc{1})
                                from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                left join [dok_zam_kierowcy] as dzk on dz.zam_id=dzk.zam_id  
                                    where dzz.prod_id=p.prod_id
                                      {2}
                                      {4}
                                    ) ,0)<>
                        isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)  
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        +isnull((select sum(dzz." + polewydanie1 + @")
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    where dzz.prod_id=p.prod_id
                                      and dz.zmiany_nr='{1}' 
                                      {3}
                                      {5}
                                        ) ,0)
                        ", zmr.ReplaceAmrykany(kier_skrot)
                        , zmr.ReplaceAmrykany(kurs)
                        , dodw1
                        , dodw2
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.data", dz.Date)
                        , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.ddout_data_wyst", dz.Date)
                    );
                }
                else
                {
                    // Any other tryb lists every product with non-zero prod_on and act_sale, with
                    // no day, course or route condition.
                    ss = string.Format(@"SELECT 
                            p.prod_naz_skrot FROM produkty as p  
                        where prod_on<>0 and act_sale<>0 
                     "
                                              , zmr.ReplaceAmrykany(kier_skrot));
                }

                // Each branch above already ends inside a WHERE, so the trailing product
                // conditions can all start with 'and'.
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie").Equals("1"))
                {
                    ss = ss + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=p.prod_id and pp.act_Ewydawka<>0)=1";
                }
                else
                {
                    string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        ss = ss + " and p.grupa6='" + qq + "'";
                    }

                    qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        ss = ss + " and p.rodzaj='" + qq + "'";
                    }
                    else
                    {
                        ss = ss + " and p.rodzaj='P'";
                    }
                }
                // Uses yy1 and yy2 as read earlier in this call; the group id is looked up again
                // through zms.SYS_GrProdID for this clause.
                if (!yy1.Equals(""))
                {
                    if (yy2.Equals("1"))
                    {
                        ss = ss + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, yy1) + " or pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        ss = ss + " and (select top 1 1 from Produkty as pp where pp.prod_id=p.prod_id and (pp.id_grprod=" + zms.SYS_GrProdID(user, g, idurzadzenia, yy1) + " ))=1";
                    }
                }

                // Products come out in prod_numer_id order.
                ss = ss + " order by p.prod_numer_id";

                string[] kolumny = new string[] { "prod_Naz_skrot" };

                return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, ss, kolumny));
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_dla_kier:"
                                + e.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists one row per order header for the course and day, optionally limited to a route:
        /// contractor short name, zam_id and document kind. A contractor with two orders that day
        /// appears twice. tryb 'niewydane' and 'niewydane_0' keep only orders whose issues do not
        /// yet match.
        /// </summary>
        [WebMethod]
        public string Wypisz_zam_Kontrahenci_dla_kier(
                        string user
                      , string g
                      , string idurzadzenia
                      , string kurs
                      , string kier_skrot
                      , string tryb
                      , string dzienYYYYMMDD
            )
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_zam_Kontrahenci_dla_kier") == false)
                { return "Błąd"; }
                kurs = TylkoCyfry(kurs);
                DateTime dz = DateTime.ParseExact(dzienYYYYMMDD, "yyyy-MM-dd",
                                    System.Globalization.CultureInfo.InvariantCulture);
                string dodw1 = "";
                string dodw2 = "";

                // k1 narrows the order header by the course's driver column and k2 narrows the
                // issue headers by id_trasy; both stay '' when kier_skrot is empty.
                string k1 = "";
                string k2 = "";
                if (!kier_skrot.Equals(""))
                {
                    k1 = k1 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dzk.kier_id"
                        + zmr.ReplaceAmrykany(kurs)
                        + "= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";

                    k2 = k2 +
                        " and (select top 1 1 from [S_trasyzam] as kie where dz.id_trasy= kie.ID_KierTr and [NAZWA_TRASY] = '"
                        + zmr.ReplaceAmrykany(kier_skrot)
                        + "')=1";
                }
                ////24/4/18
                if (zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "Pokażopcjęaktywnywydawkiandroidprzyasortymencie") == "1")
                {
                    // dodw1 uses the alias zDZZ because it goes into the subquery over
                    // dok_zam_zawart as zdzz; dodw2 uses DZZ for the issue-table subqueries.
                    // Unlike the other methods, an empty RodzajAso adds no rodzaj condition here,
                    // so every product kind passes.
                    dodw1 = dodw1 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id=zDZZ.prod_id and pp.act_Ewydawka<>0)=1";
                    dodw2 = dodw2 + " and (select top 1 1 from Produkty_parametry as pp where pp.prod_id= DZZ.prod_id and pp.act_Ewydawka<>0)=1";
                }
                else
                {
                    string qq = SYS_GrupaAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodw1 = dodw1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.grupa6='" + qq + "')=1";
                        dodw2 = dodw2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.grupa6='" + qq + "')=1";
                    }

                    qq = SYS_RodzajAso_s_waga(user, g, idurzadzenia);
                    if (!qq.Equals(""))
                    {
                        dodw1 = dodw1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and pp.rodzaj='" + qq + "')=1";
                        dodw2 = dodw2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and pp.rodzaj='" + qq + "')=1";
                    }
                }

                /// 17
                string yy1 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma176");
                string yy2 = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma177");

                if (!yy1.Equals(""))
                {
                    // Same pma176 and pma177 group rule, written as lookups in Produkty keyed by
                    // each alias's prod_id.
                    string IDGRU1Prod = zms.SYS_GrProdID(user, g, idurzadzenia, yy1);
                    if (yy2.Equals("1"))
                    {
                        dodw1 = dodw1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    or Pp.rodzaj='T'))=1";
                        dodw2 = dodw2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    or Pp.rodzaj='T'))=1";
                    }
                    else
                    {
                        dodw1 = dodw1 + " and (select top 1 1 from Produkty as pp where pp.prod_id=zDZZ.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    ))=1";
                        dodw2 = dodw2 + " and (select top 1 1 from Produkty as pp where pp.prod_id= DZZ.prod_id and (pp.id_grprod=" + IDGRU1Prod + "    ))=1";
                    }
                }

                // Rows come from Kontrahenci joined to each dok_zam header. The header's
                // ilosc<kurs> total over its own lines, under dodw1, must be non-zero, and k1 and
                // the day condition on zDz.DATA apply to the header. dok maps tryb 0 to 5 as in
                // Wypisz_Produkty_szczegoly.
                string ss = string.Format(@"SELECT 
                    k.konh_naz_skrot ,zdz.zam_id
                    , (case when tryb=0 then 'fak' else (case when tryb=1 then 'dd' else (case when tryb=2 then 'par' else (case when tryb=3 then 'rw' else (case when tryb=4 then 'fwe' else (case when tryb=5 then 'dar' else '???' end) end) end) end) end) end) as dok
                    FROM kontrahenci as k inner join [dok_zam] as zdz on zdz.konh_id=k.konh_id  
                    left join [dok_zam_kierowcy] as dzk on zdz.zam_id=dzk.zam_id  
                    where isnull((select sum(zdzz.ilosc{1}) from [dok_zam_zawart] as zdzz where zdz.zam_id=zdzz.zam_id {5}) ,0)<>0
                        {2} {4}"
               , zmr.ReplaceAmrykany(kier_skrot)
               , zmr.ReplaceAmrykany(kurs)
               , k1
               , k2
               , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                            "zDz.DATA", dz.Date)
               , dodw1
               , dodw2
               );

                ///tryb2

                if (tryb == "niewydane")
                {
                    // 'niewydane' counts the order's lines with a non-zero ilosc<kurs> against
                    // issue lines from headers of the same contractor that carry this zam_id, on
                    // the same zmiany_nr and day, across five tables. Unequal counts keep the
                    // order; for example, 3 ordered lines and 2 issued lines keep it.
                    ss = ss + string.Format(
                        @" 
                    and  isnull((select sum(1) from [dok_zam_zawart] as zdzz where  zdzz.ilosc{1}<>0 and zdz.zam_id=zdzz.zam_id {6}) ,0)<>
                    isnull((select sum(1) from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on          dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{1}' 
                        {3}
                        {5}
                        {7}
                    ) ,0)  
                    +isnull((select sum(1)
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{1}' 
                            {3}
                            {5}
                            {7}
                          ) ,0)
                    +isnull((select sum(1)
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(1)
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(1)
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    "
                    /*dla jednostki wybranej*/, zmr.ReplaceAmrykany(kier_skrot)
                    , zmr.ReplaceAmrykany(kurs)
                    //niewyd
                    , k1
                    , k2
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "zDz.DATA", dz.Date)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.ddout_data_wyst", dz.Date)
                    , dodw1
                    , dodw2
                        );
                }
                else if (tryb == "niewydane_0")
                {
                    // 'niewydane_0' compares the order's ilosc<kurs> sum with the polewydanie1
                    // sums of the linked issue lines. For example, 10 ordered and 10 issued drops
                    // the order, while 10 against 7 keeps it.
                    ss = ss + string.Format(
                        @" 
                    and  isnull((select sum(zdzz.ilosc{1}) from [dok_zam_zawart] as zdzz where       zdz.zam_id=zdzz.zam_id  {6}) ,0)<>
                    isnull((select sum(dzz." + polewydanie1 + @") from [dok_dd] as dz inner join [dok_dd_zawart] as dzz on          dz.ddout_id=dzz.ddout_id
                      where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                        and dz.zmiany_nr='{1}' 
                        {3}
                        {5}
                        {7}
                    ) ,0)  
                    +isnull((select sum(dzz." + polewydanie1 + @")
                          from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                          where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                            and dz.zmiany_nr='{1}' 
                            {3}
                            {5}
                            {7}
                          ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_dar] as dz inner join [dok_dar_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_fwe] as dz inner join [dok_fwe_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                  where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                  and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    +isnull((select sum(dzz." + polewydanie1 + @")
                                from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                where dz.konh_id=k.konh_id and dz.zam_id=zdz.zam_id
                                and dz.zmiany_nr='{1}' 
                                  {3}
                                  {5}
                                  {7}
                                ) ,0)
                    "
                    /*dla wszystkich*/, zmr.ReplaceAmrykany(kier_skrot)
                    , zmr.ReplaceAmrykany(kurs)
                    //niewyd
                    , k1
                    , k2
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "zDz.DATA", dz.Date)
                    , " and " + zmr.Dat(user, g, idurzadzenia, dz.Date,
                                                                "Dz.ddout_data_wyst", dz.Date)
                    , dodw1
                    , dodw2
                    );
                }

                // Rows come out in contractor number order.
                ss = ss + string.Format(@" order by k.konh_numer ");

                string[] kolumny = new string[] 
                        { "konh_naz_skrot" 
                        , "zam_id"
                        , "dok" };
                // Each row holds the contractor short name, the zam_id and the document kind, in
                // that order.
                return (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, ss, kolumny, "#","!@$!"));
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_zam_Kontrahenci_dla_kier:"
                                + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Reads Grupaaso from the s_wagi row whose IDwagi equals the digits of idurzadzenia. An
        /// empty id becomes '0' first; for example, '' queries IDwagi=0 and 'W12' queries
        /// IDwagi=12. Returns the first element of pb1.SQL_Select's result. If anything throws, it
        /// logs and returns '', which callers treat as no grupa6 condition.
        /// </summary>
        public string SYS_GrupaAso_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals("")) { idurzadzenia = "0"; }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_GrupaAso_s_waga:" +
               idurzadzenia);

            string sq = string.Format(@"Select top 1 Grupaaso from s_wagi where IDwagi="
                + zmr.ReplaceAmrykany(TylkoCyfry(idurzadzenia)));

            try
            {
                string[] kolumny = new string[] { 
                               "Grupaaso" };
                string zm = (pb1.SQL_Select(user, g, idurzadzenia, sq, kolumny))[0];
                pb1.dologuIU(user, g, idurzadzenia, "Grupaaso:" + zm);
                return zm;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_GrupaAso_s_waga:"
                                    + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Works like SYS_GrupaAso_s_waga but reads RodzajAso. A '' result, whether found or caused
        /// by an error, makes most callers require rodzaj 'P'; Wypisz_zam_Kontrahenci_dla_kier adds
        /// no rodzaj condition in that case.
        /// </summary>
        public string SYS_RodzajAso_s_waga(string user, string g, string idurzadzenia)
        {
            if (idurzadzenia.Equals("")) { idurzadzenia = "0"; }
            pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:" +
               idurzadzenia);

            string sq = string.Format(@"Select top 1 RodzajAso from s_wagi where IDwagi="
                + zmr.ReplaceAmrykany(TylkoCyfry(idurzadzenia)));

            try
            {
                string[] kolumny = new string[] { 
                               "RodzajAso" };
                string zm = (pb1.SQL_Select(user, g, idurzadzenia, sq, kolumny))[0];
                pb1.dologuIU(user, g, idurzadzenia, "SYS_RodzajAso_s_waga:" + zm);
                return zm;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_RodzajAso_s_waga:"
                                    + e.ToString());
                return "";
            }
        }

        #region sysy



        /////////////////////////////////////////////

        [WebMethod]
        public string SYS_ListaUserow(  
              string user
            , string g
            , string idurzadzenia
            , string stanowisko
            , string Lokalizacja)
        {
            // Forwards to zms with the fixed last argument 'ActEWydawka'; there is no token check
            // in this method.
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja,"ActEWydawka");
        }

        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(  
              string user
            , string g
            , string idurzadzenia)
        {
            // Forwards the three identifiers to zms unchanged, with no token check here.
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        [WebMethod]
        public string SYS_Wyloguj(  
            string user
          , string g
          , string idurzadzenia)
        {
            try
            {
                // An empty logout answer is replaced by '!pusta!', so the caller always receives
                // non-empty text; an exception is logged and answered with 'Błąd'.
                string ss = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEWydawka");
                if (ss.Equals("")) { ss = "!pusta!"; }
                return ss;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj"
                                    + e.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_CzyLogowanieOk(  
                      string user
                    , string g
                    , string idurzadzenia
                    , string stanowisko
                    , string Password)
        {
            // Forwards user, g, stanowisko and Password to zms with the fixed 'ActEWydawka'
            // argument; there is no token check or catch here.
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEWydawka");
        }

        #endregion sysy


    }
}
