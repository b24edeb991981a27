/*
 * Serves a point-of-sale client over ASMX: it lists preparation stations, product groups and
 * products, keeps open orders, feeds the preparation-station panel, and settles orders into sales
 * documents. Each web method checks the caller's token through pb1.IsTokenOkIU, then builds SQL
 * text, runs it through pb1, and returns a plain string. Lists are joined with '#'. Failures come
 * back as strings containing "Błąd". Open orders live in DOK_PAR_POS with their lines in
 * DOK_PAR_POS_ZAWART, and settled documents live in DOK_PAR and DOK_PAR_ZAWART. The panel methods
 * return order ids from the open-order tables as negative numbers, and the sign later decides
 * which table kelner_wykonano_pozycje and kelner_wydano_pozycje update. kelner_zakoncz_pos finds
 * or creates a DOK_PAR document, copies the order lines into it, recalculates net and VAT totals,
 * and then deletes the open order.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ServiceModel;
using System.ServiceModel.Activation;

namespace solmevel
{
    /// <summary>
    /// Every public method below is a SOAP web method that takes the same first three arguments
    /// (user, g, idurzadzenia) and passes them on to pb1 for token checks, queries and log entries.
    /// The fields hold the helper objects shared by all methods of an instance.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_kelner : System.Web.Services.WebService
    {
        /// <summary>
        /// Every database read, write, token check and log entry in this class goes through this
        /// one object. The methods also read its NIP property to pick device overrides. It is built
        /// with three fixed strings.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ekelner");
        /// <summary>
        /// zmr provides ReplaceAmrykany, which is applied to most client strings before they are
        /// placed into SQL text. It also provides Dat2, which builds the date condition for price
        /// lists, and varlong, which converts the sequence number in
        /// kelner_zamowienie_dodaj_pozycje.
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// Used only by Kelner_KPK_krok, through Get_ID_RECEPTURY, to find the recipe id of a
        /// product.
        /// </summary>
        getID zmi = new getID();
        /// <summary>
        /// The SYS_ methods and ListaUserow hand their work to this object. This class adds nothing
        /// except the three station names appended in eKelner_ListaUserow.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();

        /// <summary>
        /// When pati2 is true, ID_KASY_Z_S_WAGI, ID_SKLEPU and DODAJ_DOK_PAR2 replace the caller's
        /// device id with "30" before their lookups. When mich2 is true, ID_KASY_Z_S_WAGI uses
        /// "11". Both default to false.
        /// </summary>
        bool pati2;
        bool mich2;

        /// <summary>
        /// Pass-through with no token check of its own. The result and any validation come entirely
        /// from zms.SYS_rodzaj_z_ID_urzadzenia.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);


        }
        /// <summary>
        /// Gets the user list for this station and location from zms, with the fixed "ActKelner"
        /// argument. It then makes sure the three station names are present, appending each missing
        /// one with a '#' separator. Example: "ANNA#BAR" becomes "ANNA#BAR#KUCHNIA#POZOSTAŁE".
        /// </summary>
        [WebMethod]
        public string eKelner_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            string li = zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActKelner");
            // The three checks are independent, so up to three entries can be appended, always in
            // the order KUCHNIA, BAR, POZOSTAŁE.
            if (!li.Contains("KUCHNIA"))
            {
                li = li + "#KUCHNIA";
            }
            if (!li.Contains("BAR"))
            {
                li = li + "#BAR";
            }
            if (!li.Contains("POZOSTAŁE"))
            {
                li = li + "#POZOSTAŁE";
            }
            return li;
        }
        /// <summary>
        /// Returns the active preparation places framed by two fixed entries, "LISTA ZAMÓWIEŃ"
        /// first and "POZOSTAŁE" last. The query and the helper both read s_miejsca_przygotowania
        /// rows with Active&lt;&gt;0, sorted by name.
        /// </summary>
        [WebMethod]
        public string eKelner_Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // A failed token check returns "Błąd" before any query runs or anything is logged.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eKelner_Wypisz_rodzaje_dokumentow")) { return "Błąd"; }
                string Wypisz = "";
                string[] kol = { "NAZWA" };
                string sql = "Select [nazwa] from s_miejsca_przygotowania WHERE Active<>0 order by nazwa";
                pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, kol);
                // Example: if the helper returns "BAR#KUCHNIA", the result is "LISTA
                // ZAMÓWIEŃ#BAR#KUCHNIA#POZOSTAŁE". If the helper itself fails, its "Błąd" text
                // ends up in the middle of the string instead of a list.
                Wypisz = "LISTA ZAMÓWIEŃ" + "#"
                                           + eKelner_Wypisz_rodzaje_dokumentow_go(user, g, idurzadzenia, mag) + "#"
                                           + "POZOSTAŁE";
                // The finished string is logged before it is returned, so the log shows exactly
                // what the client received.
                pb1.dologuIU(user, g, idurzadzenia, "eKelner_Wypisz_rodzaje_dokumentow:" + Wypisz);
                return Wypisz;

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eKelner_Wypisz_rodzaje_dokumentow:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Runs its own token check under its own method name. The public caller has already
        /// checked the token, so each request checks it twice. The result comes from
        /// SQL_Select_ciag_PZ_pusta, and any exception is logged and turned into "Błąd".
        /// </summary>
        private string eKelner_Wypisz_rodzaje_dokumentow_go(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eKelner_Wypisz_rodzaje_dokumentow_go")) { return "Błąd"; }

                string[] kol = { "NAZWA" };
                string sql = "Select [nazwa] from s_miejsca_przygotowania WHERE Active<>0 order by nazwa";
                string retStr = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, kol);
                return retStr;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eKelner_Wypisz_rodzaje_dokumentow_go:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Forwards the login check to zms with the user, g, station and password. idurzadzenia is
        /// not forwarded. The last argument is the same "ActKelner" used by eKelner_ListaUserow.
        /// </summary>
        [WebMethod]
        public string eKelner_SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActKelner");
        }
        /// <summary>
        /// Returns SQL text, not data: a parenthesised subquery meant to follow "in" in another
        /// query. It selects up to 100 ID_CENNIKA values of the price list named cennik whose
        /// validity columns lcen_data and lcen_dataDO satisfy the condition that zmr.Dat2 builds
        /// for the given day. GetCenaB uses it three times, once each for the base, promotional and
        /// parent lists.
        /// </summary>
        private string T_CENNIKI_IDC_IN(string user, string g, string idurzadzenia, DateTime Dzień, string cennik)
        {
            try
            {
                string ret = "";
                ret = "(select top 100 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
                // The name is pasted between quotes as given. The result looks like "(select top
                // 100 ... where p1r.LCEN_NAZWA_ID='NAME' and <Dat2 condition> order by ...)".
                ret += cennik;
                ret += "' and ";
                ret += zmr.Dat2(user, g, idurzadzenia, Dzień, "p1r.lcen_data", "p1r.lcen_dataDO");
                // Sorting by start date descending and end date ascending puts the most recently
                // started, soonest ending lists first, which is what the top 100 keeps.
                ret += " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC)";

                pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:" + ret);
                return ret;
            }
            catch (Exception e)
            {
                // On an exception the method returns "Błąd". Callers paste that text after "in"
                // without checking it.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:T_CENNIKI_IDC:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Only checks the token and answers "OK". No order state is read.
        /// </summary>
        [WebMethod]
        public string POS_podajstan_dokelnera_lista(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_podajstan_dokelnera_lista")) { return "Błąd"; }
            return "OK";
        }
        /// <summary>
        /// Only checks the token and answers "OK". NrPargonu is not used.
        /// </summary>
        [WebMethod]
        public string POS_podajstan_dokelnera_lista_zawartosc(string user, string g, string idurzadzenia, string NrPargonu)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_podajstan_dokelnera_lista_zawartosc")) { return "Błąd"; }
            return "OK";
        }

        /// <summary>
        /// Lists every open order, newest parid first, with its table description, total value and
        /// two flags about unfinished lines. No filter is applied (the where clause is 1=1).
        /// </summary>
        [WebMethod]
        public string kelner_lista_zamowien(string user, string g, string idurzadzenia)
        {
            try
            {
                // On a failed token check the client gets just the method prefix with "Błąd:" and
                // nothing after it.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien-Błąd:"; }

                string sql = "";
                string idurzadzenia1 = zmr.ReplaceAmrykany(idurzadzenia);
                // When pb1.NIP matches one of two fixed values, a fixed device number replaces the
                // caller's idurzadzenia1. kelner_zamowienie_dodaj applies the same override.
                if (pb1.NIP == "1111111111") { idurzadzenia1 = "26"; }
                if (pb1.NIP == "2222222222") { idurzadzenia1 = "71"; }
                // wartosc sums quantity times gross price over the order's lines, casts to
                // decimal(19,2), turns the dot into a comma and drops ",00": 12.50 gives "12,50"
                // and 12.00 gives "12". Each flag subquery yields 1 when a matching line exists.
                // The '' fallback converts to 0 in an integer ISNULL, so an order with no such
                // line shows 0. The first flag marks lines that are made but not issued, and the
                // second marks lines that are not issued.
                sql = String.Format(@"Select parid 
                        ,[Stolik_Opis]+ ' ' as opis
                        ,replace(replace(cast(isnull((select sum([ZDDOUT_ILOSC]*[ZDDOUT_CENA_B]) from [DOK_PAR_POS_ZAWART] as dz where dz.parid=d.parid),0) AS decimal(19,2)),'.',','),',00','') as wartosc
                        ,isnull((select top 1 1 from DOK_PAR_POS_zawart as dz where d.parid=dz.parid and dz.ZDDOUT_ILOSC<>0 and not data_wykonano is null and Data_wydania is null) ,'') as sawyprodukowaneniewydane
                        ,isnull((select top 1 1 from DOK_PAR_POS_zawart as dz where d.parid=dz.parid and dz.ZDDOUT_ILOSC<>0 and (Data_wydania is null)) ,'') as saniewydane
                        from [DOK_PAR_POS] as d 
                        where 1=1
                        order by parid desc", idurzadzenia1);
                string[] kol = { "parid", "opis", "wartosc", "sawyprodukowaneniewydane", "saniewydane" };

                // The same "#" and "!@$!" arguments are passed by every SQL_SelectStr_pusta call
                // in this class, so all row lists reach the client in one shared format.
                string zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
                return zwrot;
            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien:" + e.ToString());
                // The full exception text, stack trace included, is logged and also returned to
                // the client after the prefix.
                return "kelner_lista_zamowien-Błąd:" + e.ToString();
            }


        }
        /// <summary>
        /// Returns the lines of one open order with product name, quantity, price and value
        /// formatted with a decimal comma. Lines are sorted by serving round (zkolwydania) and then
        /// by newest id_Poz.
        /// </summary>
        [WebMethod]
        public string kelner_lista_zamowien_pozycje(string user, string g, string idurzadzenia, string parid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien_pozycje-Błąd:"; }
                string sql = "";
                // The inner join to produkty drops lines whose product no longer exists.
                // data_wykonano and Data_wydania show '-' while still null. color is taken from
                // the first s_grupy row whose name equals the product's grupa2. The ilosc cast
                // keeps one decimal, so 2 becomes "2,0", and the price and value keep two, so 7.5
                // becomes "7,50".
                sql = String.Format(@"Select dz.id_Poz
                        ,dz.[zprod_nazwa] 
                        ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                        ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                        ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                        ,dz.OPISPOZ+' ' as opis
                        ,(case when dz.data_wykonano is null then '-' else cast(dz.data_wykonano as nvarchar) end) as data_wykonano
                        ,(select top 1 g.color from s_grupy as g where p.grupa2=g.nazwa) as color
                        ,(case when dz.Data_wydania is null then '-' else cast(dz.Data_wydania as nvarchar) end) as Data_wydania
                        ,dz.drukowano
                        ,dz.zkolwydania
                        from [DOK_PAR_POS_ZAWART] as dz join produkty as p on dz.prod_id=p.prod_id
                        where dz.parid={0}
                        order by dz.zkolwydania,dz.id_Poz desc", zmr.ReplaceAmrykany(parid));
                string[] kol = {"id_Poz"
                        ,"zprod_nazwa" 
                        ,"ilosc"
                        ,"cena"
                        ,"wartosc"
                        ,"opis"
                        ,"data_wykonano"
                        ,"color"
                        ,"data_wydania"
                        ,"drukowano"
                        ,"zkolwydania"};

                string zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
                return zwrot;
            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + e.ToString());
                return "kelner_lista_zamowien_pozycje-Błąd:" + e.ToString();
            }


        }

        /// <summary>
        /// Builds the preparation-station panel: a '#' list of order ids that still have unfinished
        /// lines for the station named by miejsce. Lines from settled documents (DOK_PAR_ZAWART)
        /// come back as positive id_par values, and lines from open orders (DOK_PAR_POS_ZAWART)
        /// come back as negated parid values.
        /// </summary>
        [WebMethod]
        public string kelner_panel_lista_zamowien(string user, string g, string idurzadzenia, string miejsce)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien_pozycje-Błąd:"; }
                string ret = "";
                try
                {

                    string[] kolr = { "id_miejsca" };
                    // Looks up the id_miejsca of the named station. If the query throws, ret falls
                    // back to "2". That value is pasted into the KUCHNIA and BAR filters.
                    string sqlr = String.Format(@"Select top 1 id_miejsca from s_miejsca_przygotowania WHERE nazwa='{0}'", zmr.ReplaceAmrykany(miejsce));
                    ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlr, kolr);


                }
                catch (Exception e)
                {
                    ret = "2";
                }
                string sql = "";
                sql = "";
                // First half of the union: settled-document lines still waiting, meaning the
                // issued quantity zddout_ilosc_mag_wyd is still 0, with id_par>0 so the id stays
                // positive.
                sql = String.Format(@"Select DISTINCT dz.id_par as parid
                      from [DOK_PAR_ZAWART] as dz inner join produkty as p on dz.prod_id=p.prod_id
                          inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                      where dz.zddout_ilosc_mag_wyd=0 and dz.id_par>0");
                // Station filter. KUCHNIA keeps a line if its product's group is assigned to the
                // looked-up place or the product has a kitchen printer. BAR does the same with the
                // bar printer. POZOSTAŁE needs a group with any nonzero place and neither printer.
                // Example: for KUCHNIA with ret "3", the clause reads "g.id_miejsca_przygotowania
                // =3)= 1 or pp.id_drukarki_kuchennej<>0".
                if (miejsce.Equals("KUCHNIA"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_kuchennej<>0)", ret);
                }
                else if (miejsce.Equals("BAR"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_barowej<>0)", ret);
                }
                else if (miejsce.Equals("POZOSTAŁE"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 and pp.id_drukarki_barowej=0 and pp.id_drukarki_kuchennej=0)", ret);
                }
                else
                {
                    // Any other station name takes this clause. Because SQL's AND binds tighter
                    // than OR, it reads "group has a place, or (bar printer and kitchen printer)".
                    // ret is passed in but the text has no placeholder for it.
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 or pp.id_drukarki_barowej<>0 and pp.id_drukarki_kuchennej<>0)", ret);
                }

                // Second half: open-order lines not yet made (data_wykonano null). Negating parid
                // lets the client tell them apart from the first half. For example, open order 15
                // appears as -15.
                sql += String.Format(@" union all Select DISTINCT -dz.parid as parid
                      from [DOK_PAR_POS_ZAWART] as dz inner join produkty as p on dz.prod_id=p.prod_id
                          inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                      where dz.data_wykonano is null");
                // The same four-way filter is appended again, so both halves of the union select
                // lines for a station by the same rule.
                if (miejsce.Equals("KUCHNIA"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_kuchennej<>0)", ret);
                }
                else if (miejsce.Equals("BAR"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_barowej<>0)", ret);
                }
                else if (miejsce.Equals("POZOSTAŁE"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 and pp.id_drukarki_barowej=0 and pp.id_drukarki_kuchennej=0)", ret);
                }
                else
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 or pp.id_drukarki_barowej<>0 and pp.id_drukarki_kuchennej<>0)", ret);
                }


                string[] kol = { "parid" };
                // UNION ALL does not remove duplicates across the halves. A positive and a
                // negative id can both appear, and each is handled separately by
                // kelner_panel_lista_zamowien_pozycje.
                string zwrot = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, kol);
                return zwrot;
            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + e.ToString());
                return "kelner_lista_zamowien_pozycje-Błąd:" + e.ToString();
            }


        }

        /// <summary>
        /// Returns the waiting lines of one order for one station. parid has the sign from
        /// kelner_panel_lista_zamowien: negative reads DOK_PAR_POS_ZAWART, and positive reads
        /// DOK_PAR_ZAWART. The parid column in the result keeps that sign, so the client can pass
        /// it straight to kelner_wykonano_pozycje or kelner_wydano_pozycje.
        /// </summary>
        [WebMethod]
        public string kelner_panel_lista_zamowien_pozycje(string user, string g, string idurzadzenia, string parid, string miejsce)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_lista_zamowien_pozycje-Błąd:"; }

                // Starts at "2", and a failed station lookup also leaves "2", matching
                // kelner_panel_lista_zamowien.
                string ret = "2";
                try
                {

                    string[] kolr = { "id_miejsca" };
                    string sqlr = String.Format(@"Select top 1 id_miejsca from s_miejsca_przygotowania WHERE nazwa='{0}'", zmr.ReplaceAmrykany(miejsce));
                    ret = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlr, kolr);


                }
                catch (Exception e)
                {
                    ret = "2";
                }
                string sql = "";


                sql = "";
                // The "0" branch has the same columns as the open-order query, but "1=0" makes it
                // return no rows.
                if (parid.Equals("0"))
                {
                    sql = String.Format(@"Select -d.parid as parid,dz.id_Poz
                    ,p.[prod_nazwa_id] as zprod_nazwa 
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                    ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                    ,dz.OPISPOZ+' ' as opis,d.Stolik_Opis +' '  as Stolik_Opis
                    ,(select top 1 nr_opisu from PRODUKTY_RECEPTURY_OPISY as pro where pro.id_receptury=isnull((Select top 1 id_receptury from [produkty_receptury] as d where prod_id=p.prod_id order by id_receptury desc),0) order by pro.nr_opisu desc) as krokow
                    from [DOK_PAR_POS_ZAWART] as dz inner join dok_par_pos as d on d.parid=dz.parid
                            inner join produkty as p on dz.prod_id=p.prod_id
                           inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                    where d.parid={0} and 1=0 and dz.data_wykonano is null", zmr.ReplaceAmrykany(parid.Replace("-", "")));
                }
                else if (parid.Contains("-"))
                {
                    // Open-order branch: the minus sign is stripped for the lookup (-15 becomes
                    // 15) and added back in the output (-d.parid). Only lines not yet made are
                    // listed. krokow is the highest nr_opisu among the step descriptions of the
                    // product's newest recipe, which is the step range Kelner_KPK_krok can be
                    // asked for.
                    sql = String.Format(@"Select -d.parid as parid,dz.id_Poz
                    ,p.[prod_nazwa_id] as zprod_nazwa 
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                    ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                    ,dz.OPISPOZ+' ' as opis,d.Stolik_Opis +' '  as Stolik_Opis
                    ,(select top 1 nr_opisu from PRODUKTY_RECEPTURY_OPISY as pro where pro.id_receptury=isnull((Select top 1 id_receptury from [produkty_receptury] as d where prod_id=p.prod_id order by id_receptury desc),0) order by pro.nr_opisu desc) as krokow
                    from [DOK_PAR_POS_ZAWART] as dz inner join dok_par_pos as d on d.parid=dz.parid
                            inner join produkty as p on dz.prod_id=p.prod_id
                           inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                    where d.parid={0} and dz.data_wykonano is null", zmr.ReplaceAmrykany(parid.Replace("-", "")));
                }
                else
                {
                    // Settled-document branch: countt stands in for id_Poz. opis and Stolik_Opis
                    // are empty strings. Only lines whose issued quantity is still 0 are listed.
                    sql = String.Format(@"Select dz.id_par as parid,dz.countt as id_Poz
                    ,p.[prod_nazwa_id] as zprod_nazwa 
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]  AS decimal(19,1)),'.',','),'','') as ilosc
                    ,replace(replace(cast(dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as cena
                    ,replace(replace(cast(dz.[ZDDOUT_ILOSC]*dz.[ZDDOUT_CENA_B] AS decimal(19,2)),'.',','),'','') as wartosc
                    ,'' as opis,''  as Stolik_Opis
                    ,(select top 1 nr_opisu from PRODUKTY_RECEPTURY_OPISY as pro where pro.id_receptury=isnull((Select top 1 id_receptury from [produkty_receptury] as d where prod_id=p.prod_id order by id_receptury desc),0) order by pro.nr_opisu desc) as krokow
                    from [DOK_PAR_ZAWART] as dz inner join dok_par as d on d.ddout_id=dz.ddout_id
                            inner join produkty as p on dz.prod_id=p.prod_id
                           inner join produkty_parametry as pp on pp.prod_id=p.prod_id
                    where dz.id_par={0} and dz.zddout_ilosc_mag_wyd=0", zmr.ReplaceAmrykany(parid));

                }
                // The station filter is appended after whichever base query was chosen. Every
                // branch defines the aliases dz, p and pp, so the same clause text fits all three.
                if (miejsce.Equals("KUCHNIA"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_kuchennej<>0)", ret);
                }
                else if (miejsce.Equals("BAR"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania ={0})= 1 or pp.id_drukarki_barowej<>0)", ret);
                }
                else if (miejsce.Equals("POZOSTAŁE"))
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 and pp.id_drukarki_barowej=0 and pp.id_drukarki_kuchennej=0)", ret);
                }
                else
                {
                    sql += String.Format(@" and ((select top 1 1 from produkty as p inner join s_grupy as g on p.grupa2 = g.nazwa where p.prod_id=dz.prod_id and       g.id_miejsca_przygotowania <>0)= 1 or pp.id_drukarki_barowej<>0 and pp.id_drukarki_kuchennej<>0)", ret);
                }
                sql += String.Format(@" order by dz.id_Poz desc");

                string[] kol = {"id_Poz"
                        ,"zprod_nazwa" 
                        ,"ilosc"
                        ,"cena"
                        ,"wartosc"
                        ,"opis"
                        ,"parid"
                        ,"Stolik_Opis"
                        , "krokow"};

                string zwrot = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");
                return zwrot;
            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + e.ToString());
                return "kelner_lista_zamowien_pozycje-Błąd:" + e.ToString();
            }


        }
        /// <summary>
        /// Marks one line as made. A negative parid stamps data_wykonano with the server time in
        /// DOK_PAR_POS_ZAWART, which removes the line from the open-order half of the panel
        /// queries. A positive parid sets the issued quantity equal to the ordered quantity in
        /// DOK_PAR_ZAWART, which makes zddout_ilosc_mag_wyd nonzero so the panel queries no longer
        /// select it.
        /// </summary>
        [WebMethod]
        public string kelner_wykonano_pozycje(string user, string g, string idurzadzenia, string parid, string id_poz)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_wykonano_pozycje-Błąd:"; }

            string sql;
            if (parid.Contains("-"))
            {
                sql = String.Format(@"update t set data_wykonano=getdate() from dok_par_pos_zawart  as t where parid={0} and id_poz={1}", zmr.ReplaceAmrykany(parid.Replace("-", "")), zmr.ReplaceAmrykany(id_poz));
            }
            else
            {
                sql = String.Format(@"update t set zddout_ilosc_mag_wyd=zddout_ilosc from dok_par_zawart  as t where id_par={0} and countt={1}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(id_poz));
            }
            string retUPD = pb1.WykonajUPD(user, g, idurzadzenia, sql);
            // Only the exact "wykonano" answer from WykonajUPD counts as success. Any other answer
            // is returned after "Błąd:".
            if (retUPD.Equals("wykonano"))
            {
                return "Wykonano";
            }
            else
            {
                return "Błąd:" + retUPD;
            }
        }
        /// <summary>
        /// Marks one line as handed out. A negative parid stamps Data_wydania on the open-order
        /// line, which clears the "saniewydane" flag in kelner_lista_zamowien. A positive parid
        /// runs the same update as kelner_wykonano_pozycje.
        /// </summary>
        [WebMethod]
        public string kelner_wydano_pozycje(string user, string g, string idurzadzenia, string parid, string id_poz)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_wydano_pozycje-Błąd:"; }

            string sql;
            if (parid.Contains("-"))
            {
                sql = String.Format(@"update t set Data_wydania=getdate()  from dok_par_pos_zawart  as t where parid={0} and id_poz={1}", zmr.ReplaceAmrykany(parid.Replace("-", "")), zmr.ReplaceAmrykany(id_poz));
            }
            else
            {
                sql = String.Format(@"update t set zddout_ilosc_mag_wyd=zddout_ilosc from dok_par_zawart  as t where id_par={0} and countt={1}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(id_poz));
            }
            string retUPD = pb1.WykonajUPD(user, g, idurzadzenia, sql);
            if (retUPD.Equals("wykonano"))
            {
                return "Wykonano";
            }
            else
            {
                return "Błąd:" + retUPD;
            }
        }
        /// <summary>
        /// After the token check, returns a fixed '#'-terminated list of two operation labels. The
        /// token failure text uses the kelner_rozliczenie_platnosci prefix.
        /// </summary>
        [WebMethod]
        public string kelner_operacje_w_liscie(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_rozliczenie_platnosci-Błąd:"; }

            return "<SUMA>#<DRUKUJ NA KUCHNI>#";
        }
        /// <summary>
        /// Queues a print job only for wydruk "kelner_Drukuj_na_kuchni": one Wydruki_Kolejka row
        /// holding the user, the device id, the print name and parid in ddout_id, with mac and ip
        /// left empty. Any other wydruk answers "kelner_Drukuj-BrakWydruku:" followed by the name,
        /// and nothing is queued.
        /// </summary>
        [WebMethod]
        public string kelner_Drukuj(string user, string g, string idurzadzenia, string wydruk, string parid)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "kelner_Drukuj")) { return "Błąd"; }

            // Both arguments are written through the error logger even on a normal call.
            pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_Drukuj:wydruk" + wydruk);
            pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_Drukuj:parid" + parid);
            if (wydruk.Equals("kelner_Drukuj_na_kuchni"))
            {
                try
                {
                    // idurzadzenia and parid go through long.Parse. Non-numeric text such as "-"
                    // or "" throws FormatException, which the catch logs and turns into "Błąd".
                    string sql = String.Format(@"Insert into [Wydruki_Kolejka]  (user_name,mac,ip,idwagi,wydruk,ddout_id) values('{0}','{1}','{2}',{3},'{4}',{5} )"
                                        , zmr.ReplaceAmrykany(user)
                                        , ""
                                        , ""
                                        , long.Parse(idurzadzenia)
                                        , zmr.ReplaceAmrykany(wydruk)
                                        , long.Parse(parid));
                    string retSQL = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    if (retSQL.Equals("wykonano")) { return "kelner_Drukuj-OK:'" + wydruk + "'"; } else { return "Błąd"; }

                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:kelner_Drukuj" + e.ToString());
                    return "Błąd";
                }


            }
            else
            {
                return "kelner_Drukuj-BrakWydruku:'" + wydruk + "'";
            }
        }
        /// <summary>
        /// After the token check, returns the fixed menu of payment methods and order actions.
        /// Doubled '#' separators split it into groups: four payment names, rename, cancel, finish.
        /// </summary>
        [WebMethod]
        public string kelner_rozliczenie_platnosci(string user, string g, string idurzadzenia, string nazwa)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_rozliczenie_platnosci-Błąd:"; }
            return "GOTÓWKA#KARTA#BON#PRZELEW##ZMIEŃ NAZWĘ STOLIKA##ANULUJ PARAGON##ZAKOŃCZ PARAGON#";
        }

        /// <summary>
        /// Settles an open order. It finds or creates a DOK_PAR document, stores the payment
        /// amounts, copies the order lines, recalculates net and VAT totals, and finally deletes
        /// the open order. Each failure point returns a numbered "kelner_zakoncz_pos-Błąd(n):" with
        /// the order id, so the number shows which stage failed.
        /// </summary>
        [WebMethod]
        public string kelner_zakoncz_pos(string user, string g, string idurzadzenia, string parid, string opisplatnosci)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zakoncz_pos-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos");
            try
            {
                string dokID = "";
                try
                {

                    // The document is looked up by the cash register and shop resolved from the
                    // calling device.
                    string konhid = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                    string sklepid = ID_SKLEPU(user, g, idurzadzenia, konhid);

                    // Reuses today's newest DOK_PAR of that register and shop whose fplat_nazwa_id
                    // equals the whole payment description text. A call with different amounts
                    // therefore gets a new document.
                    string sqldokl = String.Format("SELECT top 1 DDOUT_ID FROM [DOK_PAR] where year(ddout_data_wyst)=" + DateTime.Today.Year +
                    " and month(ddout_data_wyst)=" + DateTime.Today.Month +
                    " and day(ddout_data_wyst)=" + DateTime.Today.Day +
                    " and konh_id=" + konhid +
                    " and id_sklepu=" + sklepid +
                    " and fplat_nazwa_id='" + zmr.ReplaceAmrykany(opisplatnosci) + "'" +
                    " order by DDOUT_ID desc");

                    string[] kold = { "DDOUT_ID" };

                    string[] retSelectArrdok = pb1.SQL_Select(user, g, idurzadzenia, sqldokl, kold);
                    // Any exception in this lookup, including an empty result array, is swallowed
                    // and leaves dokID as "", which leads to creating a document.
                    pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos:NagłówkaDokumentu:" + retSelectArrdok[0]);
                    dokID = retSelectArrdok[0];
                }
                catch
                {

                }
                if (dokID.Equals("Błąd") || dokID.Equals(""))
                {
                    dokID = DODAJ_DOK_PAR2(user, g, idurzadzenia, opisplatnosci);
                }

                // If creation also gives "Błąd" or "", the method stops with error 5 before
                // touching any amounts or lines.
                if (dokID.Equals("Błąd") || dokID.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(5):" + dokID);
                    return "kelner_zakoncz_pos-Błąd(5):" + zmr.ReplaceAmrykany(parid);
                }


                string G, B, K, P;
                G = "0"; B = "0"; K = "0"; P = "0";
                string[] splittoki;
                // Semicolons become colons, then the text is split into alternating name and
                // amount tokens. Example: "GOTÓWKA:50;KARTA:20,5" gives
                // ["GOTÓWKA","50","KARTA","20,5"], so G="50" and K="20,5", while B and P stay "0".
                splittoki = opisplatnosci.Replace(";", ":").Split(new Char[] { ':' });
                for (int i = 0; i < splittoki.Length; i++)
                {
                    // The amount is read from the token after a name. A payment name as the last
                    // token makes i+1 run past the array, and the outer catch returns error 4.
                    if (splittoki[i].Equals("GOTÓWKA")) { G = zmr.ReplaceAmrykany(splittoki[i + 1]).ToString(); }
                    if (splittoki[i].Equals("BON")) { B = zmr.ReplaceAmrykany(splittoki[i + 1]).ToString(); }
                    if (splittoki[i].Equals("KARTA")) { K = zmr.ReplaceAmrykany(splittoki[i + 1]).ToString(); }
                    if (splittoki[i].Equals("PRZELEW")) { P = zmr.ReplaceAmrykany(splittoki[i + 1]).ToString(); }
                }


                // Amounts are written with commas turned into dots, so "20,5" is stored as 20.5.
                // Kwota_kWL and Kwota_deg are set to 0. The update's result is not checked.
                string sqlup = String.Format(@"Update dok_par set Kwota_GOT={0},Kwota_BON={1},Kwota_kar={2},Kwota_prz={3},Kwota_kWL={4},Kwota_deg={5} Where ddout_ID={6}",
                            G.Replace(",", "."),
                            B.Replace(",", "."),
                            K.Replace(",", "."),
                            P.Replace(",", "."),
                            "0",
                            "0",
                            zmr.ReplaceAmrykany(dokID));
                pb1.WykonajUPD(user, g, idurzadzenia, sqlup);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos:Dodaję pozycje");

                    try
                    {
                        #region D

                        // Copies every line of the open order into the document. ZAW_WARTOSC goes
                        // into ZDDOUT_WART_N, zSTVAT_ID goes into zddout_vat, and the quantity
                        // fills both Zddout_ilosc and ilosc_na_magazyn. The recalculations below
                        // run only if this insert reports "wykonano".
                        string sqladdpoz = string.Format(@"Insert into [DOK_PAR_ZAWART] 
                                  (DDOUT_ID,PROD_ID ,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,ilosc_na_magazyn,nr_paragonu,ZAW_FAKOUT_WYST,zddout_vat,id_poz)
                                  select {0},PROD_ID,ZDDOUT_CENA_N,ZAW_WARTOSC,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,Zddout_ilosc    ,''         ,''            ,zSTVAT_ID,id_poz from dok_par_pos_zawart where parid={1}", zmr.ReplaceAmrykany(dokID), zmr.ReplaceAmrykany(parid));

                        if (pb1.WykonajIIN(user, g, idurzadzenia, sqladdpoz).Equals("wykonano"))
                        {

                            // The net price is derived from the gross price and the rate that
                            // dbo.val gives for zddout_vat. Example: gross 12.30 at a rate of 23
                            // gives round(12.30/1.23,2) = 10.00.
                            string sqlupd = String.Format(@"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zddout_vat)/100),2) from dok_par_zawart as t where t.ddout_id=" + dokID, "");
                            pb1.WykonajUPD(user, g, idurzadzenia, sqlupd);

                            // The net value must follow the net price update above. Example: 10.00
                            // × 2 = 20.00.
                            sqlupd = String.Format(@"Update t set ZDDOUT_WART_N=round(ZDDOUT_CENA_N*Zddout_ilosc,2) from dok_par_zawart as t where t.ddout_id=" + dokID, "");
                            pb1.WykonajUPD(user, g, idurzadzenia, sqlupd);

                            // Header totals are computed from the gross line values. Net is the
                            // sum of gross divided by (1+rate/100), and VAT is gross minus that
                            // net, both rounded to 2 places. Example: one line of 24.60 at 23
                            // gives net 20.00 and VAT 4.60.
                            sqlupd = String.Format(@"Update t set 
                                     ddout_wart_vat  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2)
                                    ,ddout_wart_n=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                                    from dok_par as t Where ddout_id=" + dokID, "");
                            pb1.WykonajUPD(user, g, idurzadzenia, sqlupd);


                            // Repeats the same calculation per rate for the three rate texts "23",
                            // "8" and "5", filling columns vatNN and nNN with only the lines whose
                            // zddout_vat equals that text. Lines at other rates count only in the
                            // overall totals.
                            string[] kol = { "23", "8", "5" };
                            for (int i = 0; i < kol.Length; i++)
                            {
                                sqlupd = String.Format(@"Update t set 
                                     vat{0}=round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2)
                                    ,n{0}=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                    from dok_par as t Where ddout_id=" + dokID, kol[i].ToString());
                                pb1.WykonajUPD(user, g, idurzadzenia, sqlupd);
                            }
                            #endregion


                            // The open order is deleted only after the copy and the
                            // recalculations, so a failed copy leaves it in place for another
                            // attempt.
                            kelner_usun_pos(user, g, idurzadzenia, parid);


                            return "kelner_zakoncz_pos-OK:" + zmr.ReplaceAmrykany(parid);
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(1)");
                            return "kelner_zakoncz_pos-Błąd(1):" + zmr.ReplaceAmrykany(parid);
                        }


                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(2):" + e.ToString());
                        return "kelner_zakoncz_pos-Błąd(2):" + zmr.ReplaceAmrykany(parid);
                    }


                }


                catch (Exception e)
                {


                    pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(3)" + e.ToString());
                    return "kelner_zakoncz_pos-Błąd(3):" + zmr.ReplaceAmrykany(parid);
                }

            }


            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "kelner_zakoncz_pos-Błąd(4)" + e.ToString());
                return "kelner_zakoncz_pos-Błąd(4):" + zmr.ReplaceAmrykany(parid);
            }


        }
        /// <summary>
        /// Deletes an open order, lines first and then the header. The WykonajDEL answers are not
        /// checked, so "kelner_usun_pos-OK" is returned whenever the token check passes.
        /// </summary>
        [WebMethod]
        public string kelner_usun_pos(string user, string g, string idurzadzenia, string parid)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_usun_pos-Błąd:"; }

            string sql = "";
            sql = String.Format(@"delete from dok_par_pos_zawart where parid={0}", zmr.ReplaceAmrykany(parid));
            pb1.WykonajDEL(user, g, idurzadzenia, sql);
            sql = String.Format(@"delete from dok_par_pos where parid={0}", zmr.ReplaceAmrykany(parid));
            pb1.WykonajDEL(user, g, idurzadzenia, sql);
            return "kelner_usun_pos-OK";
        }
        /// <summary>
        /// An empty parid creates a new open order named nazwa and returns its id. Any other parid
        /// renames that order and returns "Wykonano" or "Błąd:" followed by the update's answer.
        /// </summary>
        [WebMethod]
        public string kelner_zamowienie_dodaj(string user, string g, string idurzadzenia, string parid, string nazwa)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zamowienie_dodaj-Błąd:"; }

                // The register and shop ids are taken from the calling device and logged before
                // the order is written.
                string konhid = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                pb1.dologuIU(user, g, idurzadzenia, "kelner_zamowienie_dodaj:Kasa_id" + konhid);
                string sklepid = ID_SKLEPU(user, g, idurzadzenia, konhid);
                pb1.dologuIU(user, g, idurzadzenia, "kelner_zamowienie_dodaj:sklep_id" + sklepid);
                string idurzadzenia1 = zmr.ReplaceAmrykany(idurzadzenia);

                if (pb1.NIP == "1111111111") { idurzadzenia1 = "26"; }
                if (pb1.NIP == "2222222222") { idurzadzenia1 = "71"; }
                if (parid.Equals(""))
                {
                    string sql = "";

                    string cennik = "";
                    // The new header stores the register id as Kasa_id and in both Odbiorca
                    // columns, the shop id as Sklep_id, the (possibly overridden) device number as
                    // Stanowisko, a fixed trybrd of 21, an empty cennik, and as loginid the
                    // user_id of the first UZYTKOWNICY row whose nazwisko_uzytkownika equals user.
                    sql = String.Format(@"Insert into dok_par_pos 
                    ([Stolik_Opis],Kasa_id
                      ,[Sklep_id]
                      ,[Odbiorca_id],[Odbiorca_id_rab]
                      ,[Mag_id]
                      ,[id_gr_prod]
                      ,[stolik]
                      ,[Stanowisko]
                      ,[trybrd]
                      ,loginid,cennik
                    )values(
                    '{0}',{1},{4},{1},{1},0,0,0,{2},21,(Select top 1 user_id  FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{3}'),'{5}'
                    )"
                            , zmr.ReplaceAmrykany(nazwa)
                            , konhid
                            , idurzadzenia1
                            , zmr.ReplaceAmrykany(user), sklepid, cennik);
                    pb1.WykonajIIN(user, g, idurzadzenia, sql);

                    // The new id is read back as the highest parid whose Stolik_Opis equals nazwa.
                    // The insert's own result is not checked first.
                    string sqlret = String.Format("Select top 1 parid from [DOK_PAR_POS] as d where  Stolik_Opis ='{0}' order by parid desc", zmr.ReplaceAmrykany(nazwa));
                    string[] kol = { "parid" };
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sqlret, kol);


                }
                else
                {
                    string sql = String.Format(@"update t set Stolik_Opis ='{1}' from dok_par_pos  as t where parid={0}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(nazwa));
                    string retWyk = pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    if (retWyk.Equals("wykonano"))
                    {
                        return "Wykonano";
                    }
                    else
                    {
                        return "Błąd:" + retWyk;
                    }
                }


            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_zamowienie_dodaj:" + e.ToString());
                return "kelner_zamowienie_dodaj-Błąd:" + e.ToString();
            }


        }
        /// <summary>
        /// Lists the product groups that have at least one sellable, enabled product with a
        /// non-empty register name, in groups flagged act_grupa_pos_kelner=-1. Groups are sorted by
        /// their kol_ekran position and then by name.
        /// </summary>
        [WebMethod]
        public string Kelner_ListaGrup(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Kelner_ListaGrup")) { return "Kelner_ListaGrup-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "Kelner_ListaGrup");
            string sql = string.Format(@"
            Select 
                p.grupa2
                from produkty as p inner join s_grupy as g on p.grupa2=g.nazwa
                where p.ACT_SALE_SKLEP<>0 
                    and p.prod_on <>0 
                    and g.act_grupa_pos_kelner=-1
                    and p.naz_w_kasie<>''
                    group by p.grupa2,g.kol_ekran order by g.kol_ekran,p.grupa2");
            try
            {
                string[] kol = { "grupa2" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, kol);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Kelner_ListaGrup-Błąd:" + e.ToString());
                return "Kelner_ListaGrup-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Lists products as '#'-joined labels. An empty grupa lists all qualifying products, and
        /// otherwise only those of that group. The product conditions match Kelner_ListaGrup, so
        /// every listed group has products here.
        /// </summary>
        [WebMethod]
        public string Kelner_ListaTowarow(string user, string g, string idurzadzenia, string grupa)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Kelner_ListaTowarow")) { return "Kelner_ListaTowarow-Błąd:"; }
            string sql = "";
            if (grupa.Equals(""))
            {
                // Each label is "<register code> ~~ <name> ~~ " followed by "(K)" for a kitchen
                // printer and "(B)" for a bar printer. For example, code 105 with only a kitchen
                // printer gives "105 ~~ name ~~ (K)". The code is the Nr_w_kasie with NR_KODU=0.
                // Without such a code the concatenation is null under SQL Server's default null
                // handling.
                sql = string.Format(@"
                Select 
                    cast((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=p.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as nvarchar)
                    +' ~~ '
                    +p.prod_nazwa_id 
                    +' ~~ '
                    +(case when pp.id_drukarki_kuchennej<>0 then '(K)' else '' end)
                    +(case when pp.id_drukarki_barowej<>0   then '(B)' else '' end)
                    as PLU 
                    from produkty as p 
                        inner join s_grupy as g on p.grupa2=g.nazwa 
                        inner join produkty_parametry as pp on p.prod_id=pp.prod_id
                    where p.ACT_SALE_SKLEP<>0 
                        and p.prod_on <>0 
                        and g.act_grupa_pos_kelner=-1
                        and p.naz_w_kasie<>''");

            }

            else
            {
                sql = string.Format(@"
                Select 
                    cast((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=p.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as nvarchar)
                    +' ~~ '
                    +p.prod_nazwa_id
                    +' ~~ '
                    +(case when pp.id_drukarki_kuchennej<>0 then '(K)' else '' end)
                    +(case when pp.id_drukarki_barowej<>0 then '(B)' else '' end)
                    as PLU 
                    from produkty as p 
                        inner join s_grupy as g on p.grupa2=g.nazwa 
                        inner join produkty_parametry as pp on p.prod_id=pp.prod_id
                    where p.ACT_SALE_SKLEP<>0 
                        and p.prod_on <>0 
                        and g.act_grupa_pos_kelner=-1
                        and p.naz_w_kasie<>''
                        and p.grupa2 ='{0}'", zmr.ReplaceAmrykany(grupa));
            }
            try
            {
                string[] kol = { "PLU" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, kol);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Kelner_ListaTowarow-Błąd:" + e.ToString());
                return "Kelner_ListaTowarow-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Saves changes to an existing open-order line: quantity, description and serving round.
        /// Optionally it also saves a new gross price. It then recomputes the values of every line
        /// in the order. The individual update results are not checked.
        /// </summary>
        [WebMethod]
        public string kelner_zamowienie_zapisz(string user, string g, string idurzadzenia, string parid, string idpoz, string ilosc, string opis, string cenaB, string kolwydania)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zamowienie_zapisz-Błąd:"; }
                // An empty serving round defaults to "1" and is written to both the order header
                // and the line.
                if (kolwydania.Equals("")) { kolwydania = "1"; }
                string sql = String.Format(@"Update dok_par_pos set kolwydania={1}  Where parid={0}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(kolwydania));
                pb1.WykonajUPD(user, g, idurzadzenia, sql);

                // The quantity comma becomes a dot, so "1,5" is stored as 1.5.
                sql = String.Format(@"Update dok_par_pos_zawart set zddout_ilosc={0} ,OPISPOZ='{3}',zkolwydania={4}  Where parid={1} and id_poz={2}", zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(idpoz), zmr.ReplaceAmrykany(opis), zmr.ReplaceAmrykany(kolwydania));
                pb1.WykonajUPD(user, g, idurzadzenia, sql);

                // A price is changed only when cenaB is given. The net price is then recomputed
                // for all lines of the order, not just the edited one.
                if (!cenaB.Equals(""))
                {
                    sql = String.Format(@"Update dok_par_pos_zawart set zddout_cena_B={0} Where parid={1} and id_poz={2}", zmr.ReplaceAmrykany(cenaB.Replace(",", ".")), zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(idpoz), zmr.ReplaceAmrykany(opis));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    sql = String.Format(@"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zSTVAT_ID)/100),2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                }

                // Values are refreshed for every line. Example: net 10.00 and gross 12.30 at
                // quantity 2 give ZAW_WARTOSC 20.00 and ZDDOUT_WART_B 24.60.
                sql = String.Format(@"Update t set ZAW_WARTOSC=round(ZDDOUT_CENA_N*Zddout_ilosc,2),ZDDOUT_WART_B=round(ZDDOUT_CENA_B*Zddout_ilosc,2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "kelner_zamowienie_zapisz-OK:";
            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_lista_zamowien_pozycje:" + e.ToString());
                return "kelner_lista_zamowien_pozycje-Błąd:" + e.ToString();
            }


        }


        /// <summary>
        /// Adds one product line to an open order. It assigns the next ZAW_kolejnosc, resolves the
        /// product from its register code, takes the price from the client or from GetCenaB,
        /// inserts the line from the product's master data, and recomputes prices and values for
        /// the whole order.
        /// </summary>
        [WebMethod]
        public string kelner_zamowienie_dodaj_pozycje(string user, string g, string idurzadzenia, string parid, string prod_plu, string ilosc, string opis, string cenaB, string kolwydania)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_zamowienie_dodaj_pozycje-Błąd:"; }

                string sqldok = "";


                string zawassql = "0";
                try
                {
                    // The new sequence number is the order's current maximum plus one. If the read
                    // fails or comes back empty or "błąd", the maximum counts as 0. Example: an
                    // existing maximum of 4 gives 5, and an empty order gives 1.
                    sqldok = String.Format(@"SELECT top 1 ZAW_kolejnosc FROM [dok_par_pos_zawart] where parid={0} order by ZAW_kolejnosc desc", zmr.ReplaceAmrykany(parid));
                    string[] kold = { "ZAW_kolejnosc" };
                    string[] retSelectArrdok = pb1.SQL_Select(user, g, idurzadzenia, sqldok, kold);
                    pb1.dologuIU(user, g, idurzadzenia, "ZAW_kolejnosc:" + retSelectArrdok[0]);
                    zawassql = retSelectArrdok[0];
                }
                catch
                {
                    zawassql = "0";
                }
                if (zawassql.Equals("") || zawassql.Equals("błąd"))
                {
                    zawassql = "0";
                }
                zawassql = (zmr.varlong(zawassql) + 1).ToString();

                string ProdID;



                ProdID = "0";
                // The product is found by register code with NR_KODU=0, the same code that
                // Kelner_ListaTowarow shows. If it cannot be read, ProdID stays "0".
                string prodsql = String.Format(@"
                        select top 1 prod_id 
                        from PRODUKTY_KODY_KAS 
                        where PRODUKTY_KODY_KAS.Nr_w_kasie='{0}' 
                        and PRODUKTY_KODY_KAS.NR_KODU=0", zmr.ReplaceAmrykany(prod_plu));
                string[] kol2 = { "prod_id" };
                string[] retSelectArr1 = pb1.SQL_Select(user, g, idurzadzenia, prodsql, kol2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + retSelectArr1[0]);
                    ProdID = retSelectArr1[0];
                }
                catch
                {
                    ProdID = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
                }

                // Without a client price, the order's own Kasa_id is passed to GetCenaB, so the
                // price list of the register that opened the order is used.
                if (cenaB.Equals(""))
                {
                    string sqlk = String.Format("Select top 1 Kasa_id from [DOK_PAR_POS] as d where  parid={0}", zmr.ReplaceAmrykany(parid));
                    string[] kolk = { "Kasa_id" };
                    string kid;
                    kid = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sqlk, kolk);
                    pb1.dologuIU(user, g, idurzadzenia, "Kasa_id:" + kid);
                    cenaB = GetCenaB(user, g, idurzadzenia, kid, ProdID);
                }

                if (kolwydania.Equals("")) { kolwydania = "1"; }
                // Copies name, VAT id, codes, unit, weight and register name from produkty. The
                // price goes into both ZDDOUT_CENA_B_BEZR and ZDDOUT_CENA_B, and the net prices
                // and values start at 0 until the updates below. The insert selects from produkty
                // by ProdID, so an unknown product adds no line. Format argument {1} is not
                // referenced in the text.
                string sqlk2 = string.Format(@"Insert into dok_par_pos_zawart (
                    parid,[ZAW_kolejnosc]
                    ,[ZDDOUT_ILOSC]
                    ,[zprod_nazwa],[zPROD_RODZAJ],[zSTVAT_ID],[zprod_kod],[PROD_ID],[zprod_numer],[ZPROD_KOD_EAN],[Zprod_jed],[Jed_sprz],[ZPROD_WAGA],[ZOKRES_PRZYDATNOSCI]
                    ,[ZNazwaWKasie]
                    ,[Zwazone]
                    ,[ilosc_wds]
                    ,[OPISPOZ]
                    ,[Drukowano]
                    ,[Storno]
                    ,[ZDDOUT_CENA_N_BEZR],[ZDDOUT_CENA_B_BEZR]
                    ,[ZAW_RABAT]
                    ,[ZDDOUT_CENA_N],[ZDDOUT_CENA_B]
                    ,[ZAW_WARTOSC],[ZDDOUT_WART_B]
                    ,zkolwydania
                    ) select top 1 
                    {0},{6}
                    ,{2}
                    , prod_nazwa_id,rodzaj,[STVAT_ID],[prod_kod],[PROD_ID],[prod_numer_id],[PROD_KOD_EAN],[prod_jed],[jednostkaceny],WAG_PROD,OKRES_PRZYDATNOSCI
                    ,naz_w_kasie
                    ,wazone
                    ,ILOSC_WAGADLASPRZEDAZY
                    ,'{4}'
                    ,0
                    ,0
                    ,0,{5}
                    ,0
                    ,0,{5}
                    ,0,0,{7}
                    from produkty where prod_id={3}"
                    , zmr.ReplaceAmrykany(parid), 0, zmr.ReplaceAmrykany(ilosc.Replace(",", "."))
                    , ProdID
                    , zmr.ReplaceAmrykany(opis)
                    , zmr.ReplaceAmrykany(cenaB.Replace(",", "."))
                    , zawassql
                    , zmr.ReplaceAmrykany(kolwydania));
                pb1.WykonajIIN(user, g, idurzadzenia, sqlk2);

                // The order header takes the serving round of the newest added line.
                string sqlk3 = string.Format(@"Update t set kolwydania={1} from dok_par_pos as t where t.parid={0}", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(kolwydania));
                pb1.WykonajUPD(user, g, idurzadzenia, sqlk3);

                // The net price and values are recomputed for all lines of the order in this
                // order: the net price first, then the values that use it. Example: 12.30 at a
                // rate of 23 and quantity 2 gives net 10.00, ZAW_WARTOSC 20.00 and ZDDOUT_WART_B
                // 24.60.
                string sqlk4 = string.Format(@"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zSTVAT_ID)/100),2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                pb1.WykonajUPD(user, g, idurzadzenia, sqlk4);

                sqlk4 = string.Format(@"Update t set ZAW_WARTOSC=round(ZDDOUT_CENA_N*Zddout_ilosc,2),ZDDOUT_WART_B=round(ZDDOUT_CENA_B*Zddout_ilosc,2) from dok_par_pos_zawart as t where t.parid={0}", zmr.ReplaceAmrykany(parid));
                pb1.WykonajUPD(user, g, idurzadzenia, sqlk4);


                // Returns the order id after the method prefix. The insert and update answers are
                // not checked, so the text is the same whether or not a line was added.
                return "kelner_zamowienie_dodaj_pozycje:" + parid;

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:kelner_zamowienie_dodaj_pozycje:" + e.ToString());
                return "kelner_zamowienie_dodaj_pozycje-Błąd:" + e.ToString();
            }


        }
        /// <summary>
        /// Public price lookup by register code. It resolves the product id and hands off to
        /// GetCenaB with the given register id idk. An unknown code becomes id -1 inside the SQL,
        /// which usually matches no product. An empty result then becomes "0" before the price
        /// lookup.
        /// </summary>
        [WebMethod]
        public string GetCenaB_plu(string user, string g, string idurzadzenia, string idk, string prod_plu)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "GetCenaB_plu")) { return "Błąd"; }

            string prod_id = "-1";
            string prodsql = String.Format(@"Select top 1 prod_id from produkty where prod_id=isnull((select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='" + zmr.ReplaceAmrykany(prod_plu) + "' and PRODUKTY_KODY_KAS.NR_KODU=0),-1)", "");
            try
            {

                string[] kol2 = { "prod_id" };
                string[] retSelectArr1 = pb1.SQL_Select(user, g, idurzadzenia, prodsql, kol2);
                if (retSelectArr1[0].Equals("")) { retSelectArr1[0] = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "prod_id:GetCenaB_plu:" + retSelectArr1[0]);
                prod_id = retSelectArr1[0];
                return GetCenaB(user, g, idurzadzenia, idk, prod_id);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB_plu:" + e.ToString());
                prod_id = "-2";
                return "Błąd";
            }
        }

        /// <summary>
        /// Finds the gross price of a product for a register. The register's kontrahent gives the
        /// price list name. Then prices are tried in order: the promotional list, the base list,
        /// and the parent list. The first non-empty cen_brutto is returned, and "0" if none is
        /// found. Any failed query returns an error string instead.
        /// </summary>
        private string GetCenaB(string user, string g, string idurzadzenia, string idk, string prod_id)
        {
            string zwrot = "";
            string cennik = "";

            // With no register id, the register linked to the calling device is used.
            if (idk.Equals(""))
            {
                idk = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            }
            string sqlk = String.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_id='{0}'", zmr.ReplaceAmrykany(idk));
            try
            {
                string[] kol = { "lcen_nazwa_id" };
                cennik = pb1.SQL_Select(user, g, idurzadzenia, sqlk, kol)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + idk + "):" + cennik);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:nazwa:" + e.ToString());
                return "Błąd-odczyt kontrahenta";
            }




            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:00:" + zwrot);
            string cennik10 = ""; string cennikpromo = "";

            // The parent and promotional list names are read from one price list valid today,
            // found through the T_CENNIKI_IDC_IN subquery.
            string sqlk2 = String.Format(@"Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia, DateTime.Now.Date, cennik));
            try
            {
                string[] kol = { "CennikNadrzedny", "CennikPromocyjny" };
                string[] retSelectArr1 = pb1.SQL_Select(user, g, idurzadzenia, sqlk2, kol);
                cennik10 = retSelectArr1[0];
                cennikpromo = retSelectArr1[1];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nad:" + cennik10 + ".prom:" + cennikpromo);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:nadprom:" + e.ToString());
                return "Błąd";
            }



            // A promotional price wins when the promotional list has a row for this product. An
            // empty result falls through to the base list.
            if (cennikpromo != "")
            {
                sqlk2 = String.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia, DateTime.Now.Date, cennikpromo), prod_id);
                try
                {
                    string[] kol = { "cen_brutto" };
                    zwrot = pb1.SQL_Select(user, g, idurzadzenia, sqlk2, kol)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenaprom:" + zwrot);
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenaprom:" + e.ToString());
                    return "Błąd";
                }

                if (zwrot != "") { pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam3:" + zwrot); return zwrot; }
            }

            string sqlk3 = String.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia, DateTime.Now.Date, cennik), prod_id);
            try
            {
                string[] kol = { "cen_brutto" };
                zwrot = pb1.SQL_Select(user, g, idurzadzenia, sqlk3, kol)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenacenn:" + zwrot);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenacenn:" + e.ToString());
                return "Błąd";
            }

            if (zwrot != "") { pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam4:" + zwrot); return zwrot; }
            // The parent list is consulted only after both earlier lookups gave nothing. Example:
            // no promo row, no base row, and a parent price of 9.99 gives "9.99".
            if (cennik10 != "" && zwrot.Equals(""))
            {
                string sqlk4 = String.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika in {0}", T_CENNIKI_IDC_IN(user, g, idurzadzenia, DateTime.Now.Date, cennik10), prod_id);
                try
                {
                    string[] kol = { "cen_brutto" };
                    zwrot = pb1.SQL_Select(user, g, idurzadzenia, sqlk4, kol)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenanad:" + zwrot);
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenanad:" + e.ToString());
                    return "Błąd";
                }

                if (zwrot != "") { pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam5:" + zwrot); return zwrot; }
            }

            return "0";


        }



        /// <summary>
        /// Creates a DOK_PAR document for the calling device's register and shop with the given
        /// payment description, and returns its DDOUT_ID. If the shop is unknown or the insert
        /// fails, it returns "Błąd".
        /// </summary>
        private string DODAJ_DOK_PAR2(string user, string g, string idurzadzenia, string Formaplatnosci)
        {

            if (pati2) { idurzadzenia = "30"; }



            try
            {

                string konhid = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string sklepid = ID_SKLEPU(user, g, idurzadzenia, konhid);
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2");
                // ID_SKLEPU gives "0" both when no shop is found and when its query fails, so both
                // cases stop here before inserting.
                if (sklepid.Equals("Błąd") || sklepid.Equals("0"))
                {
                    return "Błąd";
                }
                // num_ndok is one more than the highest num_ndok among documents with smz_id=0,
                // and DDOUT_NUMER is "<num>/<month>/<year>". Example: a highest value of 41 gives
                // num_ndok 42 and a number starting "42/". STATUS_ID is '1' and MAGAZYN_ID is '0'.
                string sqlk1 = string.Format(@"
                                        Insert into [DOK_PAR](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,ID_SKLEPU,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,fplat_nazwa_id) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,'{0}'
                                        ,'{1}'
                                        ,'1'
                                        ,'0'
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from dok_par where smz_id=0),0)+1)) +'/'+'{2}'+'/'+'{3}'
                                        ,isnull((select max(num_ndok) from dok_par where smz_id=0),0)+1
                                        ,'{4}'
                                        )"
                                        , zmr.ReplaceAmrykany(konhid)
                                        , zmr.ReplaceAmrykany(sklepid)
                                        , DateTime.Now.Month.ToString()
                                        , DateTime.Now.Year.ToString()
                                        , zmr.ReplaceAmrykany(Formaplatnosci));
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:" + sqlk1);
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia, sqlk1).Equals("wykonano"))
                {
                    // The id returned is the newest DDOUT_ID in the whole table, not filtered by
                    // register.
                    string sqldok = String.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_PAR] order by DDOUT_ID desc", "");
                    string[] kol = { "DDOUT_ID" };
                    string[] retSelectArr1 = pb1.SQL_Select(user, g, idurzadzenia, sqldok, kol);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:ID:" + retSelectArr1[0]);
                        return retSelectArr1[0];
                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Bład odczytu numeru dodanego pz (1029e)");
                        return "Błąd";
                    }

                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Bład iin numeru dodanego pz (1029f)");
                    return "Błąd";
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd:" + e.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Maps the calling device to its register kontrahent via s_wagi.konh_id. A missing value
        /// or a failed query both give "0".
        /// </summary>
        private string ID_KASY_Z_S_WAGI(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (mich2) { idurzadzenia = "11"; }

            string kasaKontraID = "";
            string sqlk1 = string.Format(@"Select top 1 konh_id from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'" ?? "");
            try
            {
                string[] kol = { "konh_id" };
                kasaKontraID = pb1.SQL_Select(user, g, idurzadzenia, sqlk1, kol)[0];
                if (kasaKontraID.Equals("")) { kasaKontraID = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "ID_KASY_Z_S_WAGI:" + kasaKontraID);
                return kasaKontraID;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ID_KASY_Z_S_WAGI:" + e.ToString());
                return "0";
            }
        }
        /// <summary>
        /// Finds the shop for a register: the kontrahent whose short name equals the register's
        /// konh_platnik_kto. A missing value or a failed query both give "0".
        /// </summary>
        private string ID_SKLEPU(string user, string g, string idurzadzenia, string id_kasy)
        {
            if (pati2) { idurzadzenia = "30"; }

            string kasaKontraID = "";
            string sqlk1 = string.Format(@"Select top 1 konh_id from kontrahenci where konh_naz_skrot=(select top 1 konh_platnik_kto from kontrahenci where konh_id=" + zmr.ReplaceAmrykany(id_kasy) + ")");
            try
            {
                string[] kol = { "konh_id" };
                kasaKontraID = pb1.SQL_Select(user, g, idurzadzenia, sqlk1, kol)[0];
                if (kasaKontraID.Equals("")) { kasaKontraID = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "ID_SKLEPU:" + kasaKontraID);
                return kasaKontraID;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ID_SKLEPU:" + e.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Returns one step of a product's recipe description for an open-order line. The line's
        /// prod_id leads to the recipe id, and krok selects nr_opisu. The column read is "opis", or
        /// the imgd or imgm column when tryb names one of them, ignoring case.
        /// </summary>
        [WebMethod]
        public string Kelner_KPK_krok(string user, string g, string idurzadzenia, string parid, string id_poz, string krok, string tryb)
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "kelner_krok_po_kroku-Błąd:"; }


                string sql = string.Format(@"Select prod_id from [DOK_PAR_POS_ZAWART] as d  
                        where parid={0} and id_poz={1}
                        order by parid desc", zmr.ReplaceAmrykany(parid), zmr.ReplaceAmrykany(id_poz));


                string ProdID;



                ProdID = "0";

                string[] kol2 = { "prod_id" };
                string[] retSelectArr1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kol2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + retSelectArr1[0]);
                    ProdID = retSelectArr1[0];
                }
                catch
                {
                    ProdID = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
                    // A line that cannot be found ends the call here with a position error.
                    return "Kelner_KPK_krok_opis-Błąd:pozycji";
                }




                string Rejestr_Receptur_IDR;
                // Only the part before the first '#' of the helper's answer is used as the recipe
                // id. The exact text "Brak" means the product has no recipe.
                Rejestr_Receptur_IDR = zmi.Get_ID_RECEPTURY(user, g, idurzadzenia, pb1, "", "", ProdID).Split('#')[0];
                if (Rejestr_Receptur_IDR.Equals("Brak"))
                {
                    return "Kelner_KPK_krok_opis-Błąd:Brak receptury";
                }

                string sqloid = "opis";
                // Only these two tryb values change the column. The text is used as passed, so
                // "IMGD" becomes the column name IMGD.
                if (tryb.ToLower().Equals("imgd") || tryb.ToLower().Equals("imgm"))
                {
                    sqloid = tryb;
                }


                string sql2;
                // Step numbers range up to the krokow value that
                // kelner_panel_lista_zamowien_pozycje returns for the same product.
                sql2 = string.Format(@"Select {2} from [PRODUKTY_RECEPTURY_OPISY] as d   
                        where id_receptury={0} and nr_opisu={1}  
                        order by id_receptury desc", Rejestr_Receptur_IDR, zmr.ReplaceAmrykany(krok), sqloid);

                string[] kol = { sqloid };
                string[] retSelectArr = pb1.SQL_Select(user, g, idurzadzenia, sql2, kol);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "oid:" + retSelectArr[0]);
                    return retSelectArr[0];
                }
                catch
                {

                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu oid");
                    return "Kelner_KPK_krok_opis-Błąd:";
                }



            }
            catch (Exception e)
            {


                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Kelner_KPK_krok_opis:" + e.ToString());
                return "Kelner_KPK_krok_opis-Błąd:" + e.ToString();
            }


        }
    }
}
