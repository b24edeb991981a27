/*
 * Serves point-of-sale tills over ASMX. It looks up products, prices and customers, records
 * receipt and invoice lines, proposes invoice numbers and reports daily totals and orders. Each
 * web method builds SQL text, runs it through pb1 and logs with dologuIU or dologuBłądIU, then
 * returns plain strings in which "Błąd" marks failure. Writes follow one chain: the device id
 * leads to its contractor in s_wagi, whose konh_platnik_kto leads to the shop; today's header is
 * found or created, the line is inserted and net and VAT totals are recomputed from all lines.
 * Invoice numbers come from POS_NrFaktury and go back unchanged to POS_ZapiszFakture for every
 * position.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Xml;
using System.Security.Cryptography;
using System.Globalization;

namespace solmevel
{
    /// <summary>
    /// Web service class behind the POS endpoints. ASMX builds a new instance for each request, so
    /// the fields below start fresh on every call and carry nothing between calls.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_pos : System.Web.Services.WebService
    {
        /// <summary>
        /// Gateway for every query, insert, update, token check and log line in this class,
        /// constructed once per instance from three fixed strings.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "epos");
        /// <summary>
        /// Supplies ReplaceAmrykany, which each text value passes through before it is spliced into
        /// SQL, the number parser varlong and the date-condition builders Dat and Dat2.
        /// </summary>
        Proste zmr = new Proste();
        getID zmi = new getID();
        /// <summary>
        /// Receives the calls that are forwarded: device type, user list, login check, and the
        /// program settings that POS_ListaTowaryZmienione reads and saves.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// When set, many methods and every private helper that checks it replace the incoming
        /// device id with "30" before token checks and lookups, so all tills act as that one
        /// device.
        /// </summary>
        bool pati2=false;
        /// <summary>
        /// When set, ID_KASY_Z_S_WAGI looks up device id "11" in s_wagi instead of the one
        /// received. This replacement runs after the pati2 one, so it wins when both flags are set.
        /// </summary>
        bool mich2=false;
        /// <summary>
        /// When set, POS_NrFaktury ends every invoice number with "/FA/B" instead of the shop
        /// abbreviation.
        /// </summary>
        bool mich=false;

        /// <summary>
        /// Forwards the device-type query to zms with all three arguments unchanged.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        

        /// <summary>
        /// Creates a customer record from the till's form and returns its konh_id. The record is
        /// numbered one past the highest konh_numer, inserted, and its id is then read back by kod.
        /// Any failure comes back as text starting with "Błąd".
        /// </summary>
        [WebMethod]
        public string DodajKontrahenta(string user, string g, string idurzadzenia, string kod, string skrot, string nip, string pesel, string platnik, string nazwa, string nazwa2, string nazwa3, string MiejsceOdbioru, string kodpocztowy, string miejscowosc, string ulica, string tel, string mail)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
            {
                return "Błąd";
            }
            int lid = 0;
            try
            {
                // Reads the current highest konh_numer so that the new record can take the next
                // number.
                string sqlZapytanie = "select top 1 konh_numer from KONTRAHENCI order by konh_numer desc";
                string[] Wyrazenia_zwracane = { "konh_numer" };
                string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "", "");
                pb1.dologuIU(user, g, idurzadzenia, "DodajKontrahenta:konh_numer:" + wynik);
                lid = zmr.varlong(wynik);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DodajKontrahenta:konh_numer:" + ex.ToString());
                return "Błąd:" + ex.ToString();
            }
            // Next number: a highest konh_numer of 118 gives the new record 119.
            lid = lid + 1;
            // Besides the form fields, the row is stored active (-1), in the 'Odbiorcy Sklepowi'
            // group and the 'KOS' file, with an empty LCEN_NAZWA_ID. GetCenaB later reads that
            // column as the customer's price list name.
            string zapytanie = string.Format("Insert into KONTRAHENCI(" +
            "  konh_nip,pesel" +
            "  ,konh_platnik_kto" +
            "  ,konh_tel,eMAIL1" +
            "  ,KONH_NAZWA,KONH_NAZWA2,KONH_NAZWA3,MiejsceOdbioru" +
            "  ,KONH_NAZ_SKROT,KONH_kod" +

            "  ,konh_kodpocztowy,KONH_miejscowosc,KONH_ulica" +
            "  ,konh_activ,RKONH_NAZWA_ID,KARTOTEKAKH" +
            ",LCEN_NAZWA_ID,konh_numer) " +
            " VALUES('" + zmr.ReplaceAmrykany(nip) + "','" + zmr.ReplaceAmrykany(pesel) + "','" + zmr.ReplaceAmrykany(platnik) + "','" + zmr.ReplaceAmrykany(tel) + "','" + zmr.ReplaceAmrykany(mail) + "','" + zmr.ReplaceAmrykany(nazwa) + "','" + zmr.ReplaceAmrykany(nazwa2) + "','" + zmr.ReplaceAmrykany(nazwa3) + "','" + zmr.ReplaceAmrykany(MiejsceOdbioru) + "','" + zmr.ReplaceAmrykany(skrot) + "','" + zmr.ReplaceAmrykany(kod) + "','" + zmr.ReplaceAmrykany(kodpocztowy) + "','" + zmr.ReplaceAmrykany(miejscowosc) + "','" + zmr.ReplaceAmrykany(ulica) + "',-1,'Odbiorcy Sklepowi','KOS',''," + lid.ToString() + ")");

            // WykonajIIN reports success with the literal "wykonano". Any other text is passed
            // back to the caller after "Błąd:".
            string iinwynik = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie);
            if (iinwynik.Equals("wykonano"))
            {
                try
                {
                    // The new id is read back by kod, not by konh_numer. If several customers
                    // share the kod, the row returned is whichever one the server yields first.
                    string sqlZapytanie = "select top 1 konh_id as wynik from KONTRAHENCI where konh_kod='" + zmr.ReplaceAmrykany(kod) + "'";
                    string[] Wyrazenia_zwracane = { "wynik" };
                    string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "", ";");

                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DodajKontrahenta" + ex.ToString());
                    return "Błąd:" + ex.ToString();
                }

            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DodajKontrahenta");
                return "Błąd:" + iinwynik;
            }
        }

        /// <summary>
        /// Returns the till's product card for a PLU: name, till name, VAT id, fiscal letter,
        /// group, primary till code, unit, gross price and EAN. A failed token check returns a card
        /// named "Błąd", and a failed query returns one named "Brak". In both cases every other
        /// field is empty.
        /// </summary>
        [WebMethod]
        public POSTowar POS_TowarpoKodzie(string user, string g, string plu, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_TowarpoKodzie") == false)
            {
                POSTowar t1 = new POSTowar { Nazwa = "Błąd", Nazwa_w_kasie = "", STVAT_ID = "", LiteraVAT = "", grupa = "", PLU = "", jednostkaceny = "", cenaB = "", ean = "" };
                return t1;
            }

            pb1.dologuIU(user, g, idurzadzenia, "POS_TowarpoKodzie:plu=" + plu);
            string cena = "";
            string idkontr = "";
            // The price is fetched first, through GetCenaB_plu with an empty customer id. GetCenaB
            // then uses the contractor tied to this device in s_wagi and that contractor's price
            // list.
            cena = GetCenaB_plu(user, g, idurzadzenia, idkontr, plu);

            string sqlZapytanie = ""; 
            // The price is spliced in as an SQL literal with its decimal comma turned into a dot,
            // so "12,50" becomes 12.50. The fiscal letter comes from S_VAT_STAWKI.w_drukarcefisk,
            // the reverse of Vat_Z_Litery. A PLU that matches no primary code (NR_KODU=0) maps to
            // prod_id -1, so no product row is selected. A non-numeric price, such as an error
            // text from GetCenaB, breaks the query and ends in the "Brak" card.
            sqlZapytanie = string.Format(@"Select Prod_nazwa_id as nazwa,naz_w_kasie,STVAT_ID,(select top 1 w_drukarcefisk from S_VAT_STAWKI where S_VAT_STAWKI.stvat_id=produkty.STVAT_ID) as LiteraVAT,grupa2 as grupa,isnull((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0),0) as PLU, jednostkaceny," + cena.Replace(",", ".") + @" as cenaB ,prod_kod_ean as ean from produkty  where prod_id=isnull((select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='" + zmr.ReplaceAmrykany(plu) + "' and PRODUKTY_KODY_KAS.NR_KODU=0),-1)");
            try
            {
                string[] Wyrazenia_zwracane = { "nazwa", "naz_w_kasie", "STVAT_ID", "LiteraVAT", "grupa", "PLU", "jednostkaceny", "cenaB", "ean" };
                // The array from SQL_Select is read by position in the order of
                // Wyrazenia_zwracane. That list and the indices below must stay aligned.
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane);

                POSTowar t1 = new POSTowar { Nazwa = dane[0], Nazwa_w_kasie = dane[1], STVAT_ID = dane[2], LiteraVAT = dane[3], grupa = dane[4], PLU = dane[5], jednostkaceny = dane[6], cenaB = dane[7], ean = dane[8] };
                pb1.dologuIU(user, g, idurzadzenia, "POS_TowarpoKodzie:" + dane[0] + "#" + dane[1] + "#"+ dane[2] + "#" + dane[3] + "#" + dane[4] + "#" + dane[5] + "#" + dane[6] + "#" + dane[7] + "#" + dane[8]);
                return t1;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_TowarpoKodzie" + ex.ToString());
                // Any exception, including a short array or a broken query, gives the "Brak" card
                // instead of an error text.
                POSTowar t1 = new POSTowar { Nazwa = "Brak", Nazwa_w_kasie = "", STVAT_ID = "", LiteraVAT = "", grupa = "", PLU = "", jednostkaceny = "", cenaB = "", ean = "" };
                return t1;
            }
        }

        /// <summary>
        /// Returns the primary till codes of products active for shop sale, joined with ';'. The
        /// time of the last check is kept per device in the program settings. The first call
        /// returns every such product; later calls return only those whose data_operacji falls
        /// after the saved minute. The time is saved only after a successful query, so a failed
        /// call leaves the same window for the next one.
        /// </summary>
        [WebMethod]
        public string POS_ListaTowaryZmienione(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione") == false)
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione");

            // The settings key embeds the device id in parentheses, so each till keeps its own
            // last-check time. An empty value means this device has never asked before.
            string dobranyczasserwera = zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów idurzadzenia:(" + idurzadzenia + ")"); 
            pb1.dologuIU(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów stanowiska:" + dobranyczasserwera);


            // With no saved time, every product active for shop sale and enabled is listed.
            if (dobranyczasserwera.Equals(""))//pierwszy raz
            {
                string sqlZapytanie = string.Format(@"Select (select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as PLU from produkty where ACT_SALE_SKLEP<>0 and prod_on <>0");
                try
                {
                    string[] Wyrazenia_zwracane = { "PLU" };
                    string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "", ";");
                    // Saves the current minute without zero padding and with seconds set to zero.
                    // For example, month 4, day 3 at 9:05 is stored as "<year>-4-3 9:5:00.0".
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów idurzadzenia:(" + idurzadzenia + ")", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":00.0");
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione");
                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_ListaTowaryZmienione" + ex.ToString());
                    return "Błąd";
                }
            }
            else
            {
                // DATEDIFF in minutes counts the minute boundaries crossed. Only products whose
                // data_operacji falls in a later minute than the saved one are listed; a change
                // within the saved minute counts as already seen.
                string sqlZapytanie = string.Format(@"Select (select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as PLU from produkty where ACT_SALE_SKLEP<>0 and prod_on <>0 and DATEDIFF ( minute , '" + dobranyczasserwera + "', data_operacji) >0");
                try
                {
                    string[] Wyrazenia_zwracane = { "PLU" };
                    string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "", ";");
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "ostatnio sprawdzana lista towarów idurzadzenia:(" + idurzadzenia + ")", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":00.0");
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowaryZmienione");
                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_ListaTOwarow" + ex.ToString());
                    return "Błąd";
                }
            }
        }

        /// <summary>
        /// Returns customer data for a NIP, either from the local KONTRAHENCI table (czy_z_bazy,
        /// checked first) or from the registry service behind ServiceReference1 (czy_z_gus). Both
        /// paths give ten fields in the same order: short name, code, full name, postcode with
        /// town, street line, postcode, town, street, house number and flat number. The database
        /// path passes "!23;123;" to SQL_SelectStr, and the registry path puts the same text
        /// between its fields.
        /// </summary>
        [WebMethod]
        public string POS_DajKontrahenta(string user, string g, string idurzadzenia, bool czy_z_bazy, bool czy_z_gus, string NIP)
    {
        if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_DajKontrahenta") == false)
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_DajKontrahenta"+user+","+idurzadzenia+"." + NIP+"czy_z_bazy:"+czy_z_bazy.ToString()+".czy_z_gus:"+czy_z_gus.ToString());


            pb1.dologuIU(user, g, idurzadzenia, "POS_DajKontrahenta");
            // posun records how far the registry branch got and goes into the error log and reply.
            // For example, "Błąd:4g:..." means p.Nip was set and the failure came in DaneSzukaj.
            string posun = "1";
            if (czy_z_bazy)
            {
                // Spaces and dashes are stripped from the NIP first, so "12-34 56" is searched as
                // "123456". Among active matches, the most recently added record (highest konh_id)
                // wins.
                string sqlZapytanie = string.Format( @"Select TOP 1 konh_naz_skrot,konh_kod,konh_nazwa+' '+Konh_nazwa2 as nazwa,konh_kodpocztowy+' '+KONH_miejscowosc as kodmiasto,KONH_ulica as ulicaznumerem,konh_kodpocztowy,KONH_miejscowosc ,KONH_ulica ,'' AS NUMER,'' AS LOKAL from kontrahenci where konh_nip='{0}'  and konh_activ<>0 order by konh_id desc", zmr.ReplaceAmrykany(NIP.Replace(" ","").Replace("-","").Trim()));
                try
                {
                    
                    string[] Wyrazenia_zwracane = { "konh_naz_skrot", "konh_kod", "nazwa", "kodmiasto", "ulicaznumerem", "konh_kodpocztowy", "KONH_miejscowosc", "KONH_ulica", "NUMER", "LOKAL" };
                    string wynik = pb1.SQL_SelectStr(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "!23;123;", "");

                    pb1.dologuIU(user, g, idurzadzenia, "POS_DajKontrahenta");
                    // An empty result means no active customer has this NIP and is reported as
                    // "Brak" rather than as an empty string.
                    if (wynik.Equals(""))
                    {
                        wynik = "Brak";
                    }
                    return wynik;
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:BAZA:POS_DajKontrahenta" + ex.Message);
                    return "Błąd" + ex.Message; ;
                }
            }
            else if (czy_z_gus)
            {
                try
                {
                    posun = "2";
                    // The registry client is created per call, and every later step in this branch
                    // runs on it.
                    ServiceReference1.UslugaBIRzewnPublClient ibir = new ServiceReference1.UslugaBIRzewnPublClient();
                    posun = "3";
                    // Zaloguj returns a session id that must accompany every later registry call.
                    // The session is released with Wyloguj before each normal return of this
                    // branch.
                    string sid = ibir.Zaloguj(@"YOUR_GUS_API_KEY");
                    posun = "4";

                    // Opening an OperationContextScope on the client channel makes
                    // OperationContext.Current refer to that channel. The HTTP property added next
                    // then travels with the calls that follow.
                    new System.ServiceModel.OperationContextScope(ibir.InnerChannel);
                    posun = "4a";
                    System.ServiceModel.Channels.HttpRequestMessageProperty requestMessage = new System.ServiceModel.Channels.HttpRequestMessageProperty();
                    posun = "4b";
                    System.ServiceModel.OperationContext.Current.OutgoingMessageProperties[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] = requestMessage;
                    posun = "4c";
                    // Puts the session id into an HTTP header named "sid" on outgoing messages.
                    requestMessage.Headers.Add(@"sid", sid);
                    posun = "4d";
                    posun = "4e";

                    //wyszukiwanie
                    ServiceReference1.ParametryWyszukiwania p= new ServiceReference1.ParametryWyszukiwania();
                    posun = "4f";
                        p.Nip = NIP;
                    posun = "4g";
                    // Searches with the NIP exactly as received, without the space and dash
                    // stripping used in the database branch.
                    string raport = ibir.DaneSzukaj(p);
                    posun = "4h";

                    // An empty search result logs out and returns "Brak danych:" followed by the
                    // NIP.
                    if (raport.Equals(""))
                    {
                        ibir.Wyloguj(sid);
                        return "Brak danych:" + NIP;
                    }
                    posun = "5";
                    // With XmlResolver set to null, the parser fetches no external resource named
                    // in the returned XML. The same setting is repeated for every full report
                    // below.
                    XmlDocument xmldokument = new XmlDocument { XmlResolver = null };
                    xmldokument.LoadXml(raport);
                    posun = "6";

                    // Each loop here takes only the first element with the tag (via break) and
                    // leaves the variable empty when the tag is absent. Regon, Typ and SilosID
                    // then decide which full report is fetched.
                    string Regon = "";
                    XmlNodeList xmllist1 = xmldokument.GetElementsByTagName("Regon");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        Regon = xmllist1[i].InnerText;
                        break;
                    }
                    string Typ = "";
                    xmllist1 = xmldokument.GetElementsByTagName("Typ");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        Typ = xmllist1[i].InnerText;
                        break;
                    }
                    string SilosId = "";
                    xmllist1 = xmldokument.GetElementsByTagName("SilosID");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        SilosId = xmllist1[i].InnerText;
                        break;
                    }
                    string Nazwa = "";
                    xmllist1 = xmldokument.GetElementsByTagName("Nazwa");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        Nazwa = xmllist1[i].InnerText;
                        break;
                    }
                    string Miejscowosc = "";
                    xmllist1 = xmldokument.GetElementsByTagName("Miejscowosc");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        Miejscowosc = xmllist1[i].InnerText;
                        break;
                    }
                    string KodPocztowy = "";
                    xmllist1 = xmldokument.GetElementsByTagName("KodPocztowy");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        KodPocztowy = xmllist1[i].InnerText;
                        break;
                    }
                    string Ulica = "";
                    xmllist1 = xmldokument.GetElementsByTagName("Ulica");
                    for (int i = 0; i < xmllist1.Count; i++)
                    {
                        Ulica = xmllist1[i].InnerText;
                        break;
                    }
                    string NrNieruchomości = "";
                    string NrLokalu = "";
                    string NazwaOsoby = "";

                    // Typ P and LP read praw_ fields from the legal-person reports, while F and LF
                    // read fiz_ fields. Any other Typ fetches no full report, so the short name
                    // and the house and flat numbers stay empty.
                    if (Typ == "P")
                    {
                        string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportPrawna");
                        xmldokument = new XmlDocument { XmlResolver = null };
                        xmldokument.LoadXml(raport2);

                        xmllist1 = xmldokument.GetElementsByTagName("praw_nazwaSkrocona");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NazwaOsoby = xmllist1[i].InnerText;
                            break;
                        }
                        xmllist1 = xmldokument.GetElementsByTagName("praw_adSiedzNumerNieruchomosci");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NrNieruchomości = xmllist1[i].InnerText;
                            break;
                        }
                        xmllist1 = xmldokument.GetElementsByTagName("praw_adSiedzNumerLokalu");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NrLokalu = xmllist1[i].InnerText;
                            break;
                        }
                    }
                    else if (Typ == "F")
                    {
                        // For Typ F, the SilosID string picks one of four report names, for "1" to
                        // "4". Any other value fetches nothing, and the short name and numbers
                        // stay empty.
                        if (SilosId == "1")
                        {
                            string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportDzialalnoscFizycznejCeidg");
                            xmldokument = new XmlDocument { XmlResolver = null };
                            xmldokument.LoadXml(raport2);

                            xmllist1 = xmldokument.GetElementsByTagName("fiz_nazwaSkrocona");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NazwaOsoby = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrNieruchomości = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrLokalu = xmllist1[i].InnerText;
                                break;
                            }
                        }
                        if (SilosId == "2")
                        {
                            string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportDzialalnoscFizycznejRolnicza");
                            xmldokument = new XmlDocument { XmlResolver = null };
                            xmldokument.LoadXml(raport2);

                            xmllist1 = xmldokument.GetElementsByTagName("fiz_nazwaSkrocona");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NazwaOsoby = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrNieruchomości = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrLokalu = xmllist1[i].InnerText;
                                break;
                            }

                        }
                        if (SilosId == "3")
                        {
                            string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportDzialalnoscFizycznejPozostala");
                            xmldokument = new XmlDocument { XmlResolver = null };
                            xmldokument.LoadXml(raport2);

                            xmllist1 = xmldokument.GetElementsByTagName("fiz_nazwaSkrocona");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NazwaOsoby = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrNieruchomości = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrLokalu = xmllist1[i].InnerText;
                                break;
                            }
                        }
                        if (SilosId == "4")
                        {
                            string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportDzialalnoscFizycznejWKrupgn");
                            xmldokument = new XmlDocument { XmlResolver = null };
                            xmldokument.LoadXml(raport2);

                            xmllist1 = xmldokument.GetElementsByTagName("fiz_nazwaSkrocona");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NazwaOsoby = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrNieruchomości = xmllist1[i].InnerText;
                                break;
                            }
                            xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                            for (int i = 0; i < xmllist1.Count; i++)
                            {
                                NrLokalu = xmllist1[i].InnerText;
                                break;
                            }
                        }
                    }
                    else if (Typ == "LP")
                    {
                        // Local units of legal persons use the same praw_ tag names as Typ P, read
                        // from their own report.
                        string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportLokalnaPrawnej");
                        xmldokument = new XmlDocument { XmlResolver = null };
                        xmldokument.LoadXml(raport2);

                        xmllist1 = xmldokument.GetElementsByTagName("praw_nazwaSkrocona");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NazwaOsoby = xmllist1[i].InnerText;
                            break;
                        }
                        xmllist1 = xmldokument.GetElementsByTagName("praw_adSiedzNumerNieruchomosci");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NrNieruchomości = xmllist1[i].InnerText;
                            break;
                        }
                        xmllist1 = xmldokument.GetElementsByTagName("praw_adSiedzNumerLokalu");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NrLokalu = xmllist1[i].InnerText;
                            break;
                        }
                    }
                    else if (Typ == "LF")
                    {
                        // Local units of natural persons use the fiz_ tag names, read from their
                        // own report.
                        string raport2 = ibir.DanePobierzPelnyRaport(Regon, @"PublDaneRaportLokalnaFizycznej");
                        xmldokument = new XmlDocument { XmlResolver = null };
                        xmldokument.LoadXml(raport2);

                        xmllist1 = xmldokument.GetElementsByTagName("fiz_nazwaSkrocona");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NazwaOsoby = xmllist1[i].InnerText;
                            break;
                        }
                        xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerNieruchomosci");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NrNieruchomości = xmllist1[i].InnerText;
                            break;
                        }
                        xmllist1 = xmldokument.GetElementsByTagName("fiz_adSiedzNumerLokalu");
                        for (int i = 0; i < xmllist1.Count; i++)
                        {
                            NrLokalu = xmllist1[i].InnerText;
                            break;
                        }
                    }
                    ibir.Wyloguj(sid);

                    // The short name fills both the first and second fields, where the database
                    // branch has short name and code. Trim applies to the whole joined text, so
                    // only spaces at its very start and end go, not those inside the combined
                    // street field.
                    return (NazwaOsoby + "!23;123;" + NazwaOsoby + "!23;123;" + Nazwa + "!23;123;" + KodPocztowy + " " + Miejscowosc + "!23;123;" + Ulica + " " + NrNieruchomości + " " + NrLokalu + "!23;123;" + KodPocztowy + "!23;123;" + Miejscowosc + "!23;123;" + Ulica + "!23;123;" + NrNieruchomości + "!23;123;" + NrLokalu).Trim();
                }
                catch (Exception ex)
                {
                    // Registry failures are logged and returned with the posun step, so the
                    // failing call can be located.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GUS:POS_DajKontrahenta" + posun + ":" + ex.ToString());

                    return "Błąd:" + posun + ":"+ ex.ToString();
                }
            }
            else
            {
                // Reached when both flags are false.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GUS:POS_DajKontrahenta:Błąd:brak par");
                return "Błąd:brak par";
            }
    }



    /// <summary>
    /// Creates today's receipt header in DOK_PAR for the device's contractor and shop, with the
    /// given payment form. It returns the newest DDOUT_ID as the header's id. It returns "Błąd"
    /// when the shop is not found, the insert is not confirmed or the id cannot be read.
    /// </summary>
    private string DODAJ_DOK_PAR2(string user, string g, string idurzadzenia, string Formaplatnosci)
    {
            if (pati2) { idurzadzenia = "30"; }
            try
        {
            
            // Same lookup chain as the public methods: from the device to its contractor in
            // s_wagi, then from that contractor to its shop through konh_platnik_kto.
            string idkontr = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            string ids = ID_SKLEPU(user, g, idurzadzenia, idkontr);
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2");
            if (ids.Equals("Błąd")) { return "Błąd"; }


            // The document number continues from the highest num_ndok among headers with smz_id 0.
            // With a maximum of 57 in month 6, the header gets num_ndok 58 and DDOUT_NUMER
            // "58/6/<year>". Status is stored as 1 and warehouse as 0, and KONH_ID holds the
            // till's contractor rather than a customer.
            string zapytanie = string.Format(@"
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
                                        )", zmr.ReplaceAmrykany(idkontr), zmr.ReplaceAmrykany(ids), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Formaplatnosci));

            pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:" + zapytanie);
            string iinwynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytanie);
            if (iinwynik.Equals("wykonano"))
            {
                // Reads back the highest DDOUT_ID in the whole table and takes it as the id of the
                // inserted header.
                string zapytanie2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_PAR] order by DDOUT_ID desc");

                string[] Wyrazenia_zwracane = { "DDOUT_ID" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:ID:" + dane[0]);
                    return dane[0];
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
        catch (Exception ex)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_PAR2:Błąd:" + ex.ToString());
                return "Błąd";
        }
    }



        /// <summary>
        /// Counts the lines on the newest receipt header issued today for this device's contractor
        /// and shop. It returns "0" when no such header exists, and "Błąd" when the token check or
        /// shop lookup fails or a query throws.
        /// </summary>
        [WebMethod]
        public string POS_ilepozucjijest(string user, string g, string idurzadzenia)//paragon
        {
            if (pati2) { idurzadzenia = "30"; }
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ilepozucjijest") == false)
                {
                    return "Błąd";
                }
                string idkontr = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string ids = ID_SKLEPU(user, g, idurzadzenia, idkontr);

                if (ids.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestPAR:brakidsklepu:" + ids);
                    return "Błąd";
                }
                string id_dokumentu = "";
                try
                {
                    // Today is matched by year, month and day of ddout_data_wyst separately.
                    // Unlike POS_ZapiszSprzedarz2, the payment form is ignored, so the lines
                    // counted belong to whichever of today's headers was created last.
                    string zapytanie2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_PAR] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + idkontr + " and id_sklepu=" + ids + " order by DDOUT_ID desc");
                    string[] Wyrazenia_zwracane = { "DDOUT_ID" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);

                    pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestPAR:NagłówkaDokumentu:" + dane[0]);
                    id_dokumentu = dane[0];
                }

                catch
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestPAR:brak dok_par");
                    // A missing header counts as zero positions, not as an error.
                    return "0";
                }

                if (id_dokumentu.Equals("Błąd") || id_dokumentu.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestPAR:BrakNagłówkaDokumentu:" + id_dokumentu);
                    return "0";
                }
                try
                {
                    // count(*) without grouping returns one row, so dane2[0] holds the count, for
                    // example "3" for a receipt with three lines.
                    string zapytanie3 = string.Format(@"SELECT count(*) as id_poz  FROM [dok_par_zawart] where ddout_id=" + id_dokumentu + "");
                    string[] Wyrazenia_zwracane2 = { "id_poz" };
                    string[] dane2 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie3, Wyrazenia_zwracane2);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestPAR:id_poz:" + dane2[0]);
                        return dane2[0];
                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu pozycji:POS_ilepozucjijestPAR=0");
                        return "0";
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestPAR" + ex.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestPAR" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Counts the lines on the newest invoice header issued today by this device's shop, with
        /// the same return codes as POS_ilepozucjijest.
        /// </summary>
        [WebMethod]
        public string POS_ilepozucjijestFAK(string user, string g, string idurzadzenia)//faktura
        {
            if (pati2) { idurzadzenia = "30"; }
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ilepozucjijestFAK") == false)
                {
                    return "Błąd";
                }
                string idkontr = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string ids = ID_SKLEPU(user, g, idurzadzenia, idkontr);

                if (ids.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestFAK:brakidsklepu:" + ids);
                    return "Błąd";
                }
                string id_dokumentu = "";
                try
                {
                    // There is no konh_id filter here. Invoice headers hold the customer in
                    // KONH_ID (see DODAJ_DOK_FAK), so only the shop ties them to the till, and the
                    // count comes from whichever invoice of the shop was created last today.
                    string zapytanie2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_FAK] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and id_sklepu=" + ids + " order by DDOUT_ID desc");
                    string[] Wyrazenia_zwracane = { "DDOUT_ID" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);

                    pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestFAK:" + dane[0]);
                    id_dokumentu = dane[0];
                }

                catch
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestFAK:brak dok_par");
                    return "0";
                }

                if (id_dokumentu.Equals("Błąd") || id_dokumentu.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ilepozucjijestFAK:BrakNagłówkaDokumentu:" + id_dokumentu);
                    return "0";
                }
                try
                {
                    string zapytanie3 = string.Format(@"SELECT count(*) as id_poz  FROM [dok_fak_zawart] where ddout_id=" + id_dokumentu + "");
                    string[] Wyrazenia_zwracane2 = { "id_poz" };
                    string[] dane2 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie3, Wyrazenia_zwracane2);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ilepozucjijestFAK:id_poz:" + dane2[0]);
                        return dane2[0];
                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu pozycji:POS_ilepozucjijestFAK=0");
                        return "0";
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestFAK" + ex.ToString());
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ilepozucjijestFAK" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Only logs the receipt number and the XML sent by the till, then answers "OK". Nothing is
        /// stored.
        /// </summary>
        [WebMethod]
        public string POS_podajstan_dopos(string user, string g, string idurzadzenia, string NrPargonu, string xml)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_podajstan_dopos") == false)
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_podajstan_dopos:" + NrPargonu + ":" + xml);
            return "OK";
        }

        /// <summary>
        /// Stores one receipt line sent by the till and keeps the header's net and VAT totals in
        /// step. It finds today's header for this device, shop and payment form, or creates one. It
        /// skips a line already stored under the same receipt text and product, inserts the new
        /// line and recomputes the net figures from the gross ones. The summary arguments are only
        /// logged.
        /// </summary>
        [WebMethod]
        public string POS_ZapiszSprzedarz2(string user, string g, string idurzadzenia,
            string NrPargonu, string NrPozycji, string PLU, decimal Ilosc, decimal WartoscBrutto, string StawkaVat, string Formaplatnosci,
            decimal SumaNettoParagonu, decimal SumaVatParagonu, decimal SumaBruttoParagonu, int IloscpozycjiParagonu)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2") == false)
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:NrPargonu=" + NrPargonu + ":NrPozycji=" + NrPozycji + ":PLU=" + PLU
                    + ":Ilosc=" + Ilosc + ":WartoscBrutto= " + WartoscBrutto + ":StawkaVat= " + StawkaVat
                    + ":Formaplatnosci= " + Formaplatnosci + ":SumaNettoParagonu= " + SumaNettoParagonu + ":SumaVatParagonu= " + SumaVatParagonu + ":SumaBruttoParagonu= " + SumaBruttoParagonu
                    + ":IloscpozycjiParagonu= " + IloscpozycjiParagonu);


                // ID_KASY_Z_S_WAGI answers "0" rather than "Błąd" when s_wagi has no row. That
                // case passes this check and reaches the shop lookup with contractor 0.
                string idkontr = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                if (idkontr.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszSprzedarz2:brakurządzeniawswagi:" + idkontr);
                    return "Błąd";
                }
                string ids = ID_SKLEPU(user, g, idurzadzenia, idkontr);
                if (ids.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszSprzedarz2:brakidsklepu:" + ids);
                    return "Błąd";
                }
                string id_dokumentu = "";
                try
                {
                    // There is one header per device, shop, payment form and day, so two payment
                    // forms on one day give two headers. A failed read is swallowed by the empty
                    // catch below and treated like a missing header.
                    string zapytanie2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_PAR] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + idkontr + " and id_sklepu=" + ids + " and fplat_nazwa_id='" + zmr.ReplaceAmrykany(Formaplatnosci) + "' order by DDOUT_ID desc");
                    string[] Wyrazenia_zwracane = { "DDOUT_ID" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:NagłówkaDokumentu:" + dane[0]);
                    id_dokumentu = dane[0];
                }

                catch
                {
                }
                // Creates the header when none exists yet. If that also fails, the line is
                // rejected with "Błąd w" and the receipt number.
                if (id_dokumentu.Equals("Błąd") || id_dokumentu.Equals(""))
                {
                    id_dokumentu = DODAJ_DOK_PAR2(user, g, idurzadzenia, Formaplatnosci);
                }
                if (id_dokumentu.Equals("Błąd") || id_dokumentu.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszSprzedarz2:BrakNagłówkaDokumentu:" + id_dokumentu);
                    return "Błąd w "+NrPargonu;
                }


                try
                {
                    // When the PLU matches nothing, PROD_ID_Z_PLU gives "0", and the line is
                    // spliced in as product 0.
                    string prod_id = PROD_ID_Z_PLU(user, g, idurzadzenia, PLU);


                    // Reads the highest id_poz on this header. If the read fails, the catch keeps
                    // id_poz at 0, so the line gets 1.
                    string zapytanie2 = string.Format(@"SELECT top 1 id_poz FROM [dok_par_zawart] where ddout_id=" + id_dokumentu + " order by id_poz desc");
                    string[] Wyrazenia_zwracane3 = { "id_poz" };
                    string[] dane3 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane3);
                    int id_poz = 0;
                    try
                    {
                        id_poz = zmr.varlong(dane3[0]);
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:id_poz:" + id_poz.ToString());
                    }
                    catch
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Bład odczytu id_poz");
                    }


                    // Duplicate guard for resent lines. The stored receipt text is NrPargonu and
                    // NrPozycji joined by a space, such as "145 3", checked together with the
                    // header and product. A match returns the success reply without inserting, so
                    // resending a line does not add it twice.
                    string zapytanie3 = string.Format(@"SELECT top 1 '1' as id_poz FROM [dok_par_zawart] where nr_paragonu='{0}' and ddout_id={1} and prod_id={2}", zmr.ReplaceAmrykany(NrPargonu + " " + NrPozycji), zmr.ReplaceAmrykany(id_dokumentu), zmr.ReplaceAmrykany(prod_id));
                    string[] Wyrazenia_zwracane4 = { "id_poz" };
                    string[] dane4 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie3, Wyrazenia_zwracane4);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + dane4[0]);
                        if (dane4[0] == "1")
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + zmr.ReplaceAmrykany(NrPargonu + " " + NrPozycji) + " już zapisana");
                            return "Zapisano do:"+NrPargonu; ;
                        }
                    }
                    catch
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Bład odczytu id_poz");
                    }

                    // The new line number is one past the highest, so existing lines up to 4 give
                    // id_poz 5.
                    id_poz = id_poz + 1;
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Dodaję nową pozycję");
                    try
                    {
                        // Net price and value are inserted as 0 and filled by the updates below.
                        // The gross unit price is WartoscBrutto / Ilosc with decimal commas turned
                        // into dots: 24.60 for 2 pieces gives 12.30. An Ilosc of 0 throws
                        // DivideByZeroException, which the catch turns into "Błąd w". The VAT
                        // column gets the stvat_id found for the fiscal letter, and the device id
                        // goes into ZAW_FAKOUT_WYST.
                        zapytanie2 = string.Format(@"Insert into [DOK_PAR_ZAWART] 
                                  (DDOUT_ID,PROD_ID,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,ilosc_na_magazyn,nr_paragonu,ZAW_FAKOUT_WYST,zddout_vat,id_poz)
                            Values({0}     ,{1}    ,'{2}'          ,'{3}'          ,'{4}'          ,'{5}'          ,'{6}'   ,'{7}'          ,'{8}'       ,'{9}'         ,'{10}'   ,'{11}')", zmr.ReplaceAmrykany(id_dokumentu), zmr.ReplaceAmrykany(prod_id), 0, 0, (WartoscBrutto / Ilosc).ToString().Replace(",", "."), WartoscBrutto.ToString().Replace(",", "."), (Ilosc).ToString().Replace(",", "."), (Ilosc).ToString().Replace(",", "."), zmr.ReplaceAmrykany(NrPargonu + " " + NrPozycji), zmr.ReplaceAmrykany(idurzadzenia), zmr.ReplaceAmrykany(Vat_Z_Litery(user, g, idurzadzenia, StawkaVat)), id_poz.ToString());
                        string iinwynik = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie2);
                        if (iinwynik.Equals("wykonano"))
                        {
                            // Computes the net unit price of every line on the header from its
                            // gross price and VAT rate. For example, 12.30 at rate 23 gives
                            // round(12.30 / 1.23, 2) = 10.00. The update covers all lines, so
                            // earlier lines are recomputed as well.
                            zapytanie2 = string.Format(@"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zddout_vat)/100),2) from dok_par_zawart as t where t.ddout_id=" + id_dokumentu + "");
                            pb1.WykonajUPD(user, g, idurzadzenia, zapytanie2);
                            // The net line value is the rounded net unit price times the quantity,
                            // for example 10.00 × 2 = 20.00. It must run after the unit-price
                            // update above.
                            zapytanie2 = string.Format(@"Update t set ZDDOUT_WART_N=round(ZDDOUT_CENA_N*Zddout_ilosc,2) from dok_par_zawart as t where t.ddout_id=" + id_dokumentu + "");
                            pb1.WykonajUPD(user, g, idurzadzenia, zapytanie2);

                            // Header totals come from the gross line values, not from
                            // ZDDOUT_WART_N. Net is the rounded sum of gross/(1+rate/100), and VAT
                            // is the gross sum minus the unrounded net sum, then rounded. One line
                            // of 24.60 at rate 23 gives net 20.00 and VAT 4.60.
                            zapytanie2 = string.Format(@"Update t set 
                                     ddout_wart_vat  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2)
                                    ,ddout_wart_n=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                                    from dok_par as t Where ddout_id=" + id_dokumentu + "");
                            pb1.WykonajUPD(user, g, idurzadzenia, zapytanie2);

                            // Per-rate totals go into the vat23/n23, vat8/n8 and vat5/n5 columns.
                            // A line counts only when its zddout_vat text equals "23", "8" or "5"
                            // exactly, and a rate with no lines gets 0.
                            string[] vats = { "23", "8", "5" };
                            for (int hq = 0; hq < vats.Length; hq++)
                            {
                                zapytanie2 = string.Format(@"Update t set 
                                     vat{0}=round(isnull((select sum( ZDDOUT_WART_B ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2)
                                    ,n{0}=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_par_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                    from dok_par as t Where ddout_id=" + id_dokumentu + "", vats[hq].ToString());

                                pb1.WykonajUPD(user, g, idurzadzenia, zapytanie2);
                            }
                            return "Zapisano do:" + NrPargonu;
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Bład dodano");
                            return "Błąd w:" + NrPargonu;
                        }
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Bład zapisu:" + ex.ToString());
                        return "Błąd w "+NrPargonu;
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszSprzedarz2" + ex.ToString());
                    return "Błąd w "+NrPargonu;
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszSprzedarz2" + ex.ToString());
                return "Błąd w "+NrPargonu;
            }
        }


        /// <summary>
        /// Inserts an invoice header into DOK_FAK for customer idkontr and shop ids, with the given
        /// payment form and NrFaktury as DDOUT_NUMER. It returns the newest DDOUT_ID as the new
        /// header's id, or "Błąd".
        /// </summary>
        private string DODAJ_DOK_FAK(string user, string g, string idurzadzenia, string Formaplatnosci, string TerminPlatnosciYYYYMMDD, string NrFaktury, string idkontr, string ids)
        {
            if (pati2) { idurzadzenia = "30"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_FAK");
                if (ids.Equals("Błąd")) { return "Błąd"; }
                // The part of NrFaktury before the first '/' becomes num_ndok, so "42/3/<year>/AB"
                // gives 42, which POS_NrFaktury later reads as the month's highest. A number
                // without '/' is used whole.
                string[] TerminPlatnosciYYYYMMDD2= NrFaktury.Split('/');

                string zapytanie = string.Format(@"Insert into [DOK_FAK](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,ID_SKLEPU,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,fplat_nazwa_id)
                            Values(
                                getdate()
                                ,getdate()
                                ,'{0}'
                                ,'{1}'
                                ,'1'
                                ,'0'
                                ,'{2}'
                                ,{3}
                                ,'{4}'
                    )", zmr.ReplaceAmrykany(idkontr), zmr.ReplaceAmrykany(ids), zmr.ReplaceAmrykany(NrFaktury), "'" + zmr.ReplaceAmrykany(TerminPlatnosciYYYYMMDD2[0]) + "'", zmr.ReplaceAmrykany(Formaplatnosci));
                string iinwynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytanie);
                if (iinwynik.Equals("wykonano"))
                {
                    // Takes the highest DDOUT_ID in DOK_FAK as the id of the row just inserted.
                    string zapytanie2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_FAK] order by DDOUT_ID desc");
                    string[] Wyrazenia_zwracane = { "DDOUT_ID" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_FAK:ID:" + dane[0]);
                        return dane[0];
                    }
                    catch
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "DODAJ_DOK_FAK:Bład odczytu numeru dodanego pz (1029g)");
                        return "Błąd";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "DODAJ_DOK_FAK:Bład iin numeru dodanego pz (1029h)");
                    return "Błąd";
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:DODAJ_DOK_FAK:" + ex.Message);
                return "Błąd";
            }
        }

        /// <summary>
        /// Stores one invoice line. It finds or creates the customer from the NIP and address
        /// fields, then finds today's header with this number for that customer and shop or creates
        /// it. It skips a position already stored, inserts the line and recomputes net and VAT
        /// totals as POS_ZapiszSprzedarz2 does. Replies start with "Zapisano do:" on success and
        /// with "Błąd" on failure.
        /// </summary>
        [WebMethod]
        public string POS_ZapiszFakture(string user, string g, string idurzadzenia,
    string NrFaktury, string NrPozycji, string PLU, string Prod_nazwa_na_wysruku, decimal Ilosc, decimal WartoscBrutto, string StawkaVat, string Formaplatnosci, string TerminPlatnosciYYYYMMDD,
        string Kontr_NIP, string Kontr_Nazwa, string Kontr_Kodpocztowy, string Kontr_Miasto, string Kontr_UlicaDom, string Kontr_skrot,
    decimal SumaNettoFaktury, decimal SumaVatFaktury, decimal SumaBruttoFaktury, int IloscpozycjiFaktury)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ZapiszFakture") == false)
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:NrFaktury=" + NrFaktury + ":NrPozycji=" + NrPozycji + ":PLU=" + PLU
                    + ":Ilosc=" + Ilosc + ":WartoscBrutto= " + WartoscBrutto
                                + ":SumaNettoFaktury= " + SumaNettoFaktury + ":SumaVatFaktury= " + SumaVatFaktury + ":SumaBruttoFaktury= " + SumaBruttoFaktury
                    + ":IloscpozycjiFaktury= " + IloscpozycjiFaktury);

                string sqlZapytanie = "";
                string idkontr = "0";
                try
                {
                    // A customer matches only when all of these agree: NIP (spaces and dashes
                    // ignored on both sides), town, postcode and street line. The short name, cut
                    // to 16 characters, must also equal both konh_naz_skrot and konh_kod. Padding
                    // with spaces before Substring(0, 16) keeps short names from throwing, so
                    // "ABC" stays "ABC".
                    sqlZapytanie = string.Format(@"SELECT top 1 konh_id FROM [kontrahenci] where replace(replace(konh_nip,'-',''),' ','')='" + zmr.ReplaceAmrykany(Kontr_NIP.Replace("-", "").Replace(" ", "")) + "' and konh_miejscowosc='" + zmr.ReplaceAmrykany(Kontr_Miasto) + "' and konh_kodpocztowy='" + zmr.ReplaceAmrykany(Kontr_Kodpocztowy) + "' and konh_ulica='" + zmr.ReplaceAmrykany(Kontr_UlicaDom) + "' and konh_naz_skrot='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "' and konh_kod='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "'");
                    string[] Wyrazenia_zwracane = { "Konh_id" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane);
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:kid:" + dane[0]);
                    idkontr = dane[0];
                }
                catch(Exception ex)
                {
                    idkontr = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:kid:" + ex.ToString());
                }

                // No match, or a failed read, leads to a new customer record.
                if (idkontr.Equals("0") || idkontr.Equals(""))
                {

                    int maxid = 0;
                    try
                    {
                        // konh_numer continues from the table maximum, so 310 gives 311. If the
                        // read fails, numbering starts at 1.
                        string zapytanie = string.Format(@"select max(konh_numer) as num from KONTRAHENCI");
                        string[] Wyrazenia_zwracane = { "num" };
                        string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, Wyrazenia_zwracane);
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:num:" + dane[0]);
                        maxid = zmr.varlong(dane[0]);
                    }
                    catch
                    {
                        maxid = 0;
                    }

                    maxid++;
                    // The short name doubles as konh_kod, so the new record satisfies the lookup
                    // filter above. It is stored active, in file 'KOS' and group 'OS', with the
                    // NIP as received.
                    sqlZapytanie = string.Format(@"Insert into KONTRAHENCI
                                (Konh_kod,Konh_naz_skrot,konh_nazwa,konh_nazwa2,konh_miejscowosc,konh_kodpocztowy,konh_ulica,KARTOTEKAKH,RKONH_NAZWA_ID,konh_activ,KONH_NIP,konh_numer) 
                                VALUES('{0}'   ,'{0}'         ,'{1}'     ,''         ,'{2}'           ,'{3}'           ,'{4}',    'KOS'       ,'OS'        ,-1         ,'{5}',{6})", zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()), zmr.ReplaceAmrykany(Kontr_Nazwa), zmr.ReplaceAmrykany(Kontr_Miasto), zmr.ReplaceAmrykany(Kontr_Kodpocztowy), zmr.ReplaceAmrykany(Kontr_UlicaDom), zmr.ReplaceAmrykany(Kontr_NIP), maxid.ToString());

                    string iinwynik = pb1.WykonajIIN(user, g, idurzadzenia, sqlZapytanie);
                    if (iinwynik.Equals("wykonano"))
                    {
                        try
                        {
                            // Repeats the lookup to get the new konh_id. The filter strips spaces
                            // and dashes from the stored NIP as well, so a NIP saved with dashes
                            // still matches.
                            string zapytanie1 = string.Format(@"SELECT top 1 konh_id FROM [kontrahenci] where replace(replace(konh_nip,'-',''),' ','')='" + zmr.ReplaceAmrykany(Kontr_NIP.Replace("-", "").Replace(" ", "")) + "' and konh_miejscowosc='" + zmr.ReplaceAmrykany(Kontr_Miasto) + "' and konh_kodpocztowy='" + zmr.ReplaceAmrykany(Kontr_Kodpocztowy) + "' and konh_ulica='" + zmr.ReplaceAmrykany(Kontr_UlicaDom) + "' and konh_naz_skrot='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "' and konh_kod='" + zmr.ReplaceAmrykany((Kontr_skrot + "                 ").Substring(0, 16).Trim()) + "'");
                            string[] Wyrazenia_zwracane = { "Konh_id" };
                            string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie1, Wyrazenia_zwracane);
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:2kid:" + dane[0]);
                            idkontr = dane[0];
                        }
                        catch
                        {
                            idkontr = "0";
                        }
                    }
                }
                // A customer id of "0" here means the lookup found nothing and the new record
                // could not be read back.
                if (idkontr.Equals("0"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:problemzdodaniemkontahenta");
                    return "Błąd";
                }

                // Device and shop lookups work as in POS_ZapiszSprzedarz2. Here the till's
                // contractor only leads to the shop, while the customer found above goes into the
                // header.
                string idkasy = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                if (idkasy.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:brakurządzeniawswagi:" + idkasy);
                    return "Błąd";
                }
                string ids = ID_SKLEPU(user, g, idurzadzenia, idkasy);
                if (ids.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:brakidsklepu:" + ids);
                    return "Błąd";
                }
                string id_dokumentu = "";
                try
                {
                    // An invoice header is reused only when it was issued today for this customer
                    // and shop under exactly this number. The same number on another day or for
                    // another customer gets a new header.
                    string zapytanie2 = string.Format(@"SELECT top 1 DDOUT_ID FROM [DOK_FAK] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and day(ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + idkontr + " and id_sklepu=" + ids + " and ddout_numer='" + zmr.ReplaceAmrykany(NrFaktury) + "' order by DDOUT_ID desc");
                    string[] Wyrazenia_zwracane = { "DDOUT_ID" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:iddok:" + dane[0]);
                    id_dokumentu = dane[0];
                }
                catch
                {
                    id_dokumentu = "";
                }
                if (id_dokumentu.Equals("Błąd") || id_dokumentu.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:DodajeFakture:" + NrFaktury);
                    // Creates the header under the number the till sent.
                    id_dokumentu = DODAJ_DOK_FAK(user, g, idurzadzenia, Formaplatnosci, TerminPlatnosciYYYYMMDD, NrFaktury, idkontr, ids);
                }
                if (id_dokumentu.Equals("Błąd") || id_dokumentu.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_ZapiszFakture:BrakNagłówkaDokumentu:" + id_dokumentu);
                    return "Błąd w "+ NrFaktury;
                }


                try
                {
                    string prod_id = PROD_ID_Z_PLU(user, g, idurzadzenia, PLU);


                    int id_poz = 0;
                    try
                    {
                        // Reads the highest position number on the header. A failed read leaves 0,
                        // so the first position gets id_poz 1.
                        string zapytanie2 = string.Format(@"SELECT top 1 id_poz FROM [dok_fak_zawart] where ddout_id=" + id_dokumentu + " order by id_poz desc");
                        string[] Wyrazenia_zwracane3 = { "id_poz" };
                        string[] dane3 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane3);
                        id_poz = zmr.varlong(dane3[0]);
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:id_poz:" + id_poz.ToString());
                    }
                    catch
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:Bład odczytu id_poz");
                    }

                    id_poz = id_poz + 1;
                    pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:Dodaję nową pozycję");
                    try
                    {
                        // A zero quantity is treated as 1, which avoids a division by zero in the
                        // unit price below.
                        if (Ilosc == 0) { Ilosc = 1; }
                        // Duplicate guard keyed on nr_pozycji, built as NrFaktury followed by
                        // NrPozycji in double parentheses, such as "42/3/<year>((2))", together
                        // with the header and product. A match returns the success reply without
                        // inserting.
                        string zapytanie3 = string.Format(@"SELECT top 1 '1' as id_poz FROM [DOK_fak_ZAWART] where nr_pozycji='{0}' and ddout_id={1} and prod_id={2}", zmr.ReplaceAmrykany(NrFaktury + "((" + NrPozycji + "))"), zmr.ReplaceAmrykany(id_dokumentu), zmr.ReplaceAmrykany(prod_id));
                        string[] Wyrazenia_zwracane4 = { "id_poz" };
                        string[] dane4 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie3, Wyrazenia_zwracane4);
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + dane4[0]);
                            if (dane4[0] == "1")
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:powt:" + zmr.ReplaceAmrykany(NrFaktury + "((" + NrPozycji + "))") + " już zapisana");
                                return "Zapisano do:" + NrFaktury + "((" + NrPozycji + "))"; ;
                            }
                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszSprzedarz2:Bład odczytu id_poz");
                        }



                        // Same line layout as for receipts, with nr_pozycji in place of the
                        // receipt text and the printed product name stored in NAZWA_ASORT.
                        string zapytanie2 = @"Insert into [DOK_fak_ZAWART](DDOUT_ID,PROD_ID,ZDDOUT_CENA_N,ZDDOUT_WART_N,zddout_cena_B,ZDDOUT_WART_B,Zddout_ilosc,ilosc_na_magazyn,nr_pozycji,zddout_vat,id_poz,NAZWA_ASORT)
                                                                                        Values({0}     ,{1}    ,'{2}'          ,'{3}'          ,'{4}'     ,'{5}'       ,'{6}'   ,'{7}'               ,'{8}'     ,'{10}'   ,'{11}' ,'{12}')";

                        string zapytanie = string.Format(zapytanie2, zmr.ReplaceAmrykany(id_dokumentu), zmr.ReplaceAmrykany(prod_id), 0, 0, (WartoscBrutto / Ilosc).ToString().Replace(",", "."), WartoscBrutto.ToString().Replace(",", "."), (Ilosc).ToString().Replace(",", "."), (Ilosc).ToString().Replace(",", "."), zmr.ReplaceAmrykany(NrFaktury + "((" + NrPozycji + "))"), zmr.ReplaceAmrykany(idurzadzenia), zmr.ReplaceAmrykany(Vat_Z_Litery(user, g, idurzadzenia, StawkaVat)), id_poz.ToString(), zmr.ReplaceAmrykany(Prod_nazwa_na_wysruku));
                        string iinwynik = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie);
                        
                        if (iinwynik.Equals("wykonano"))
                        {
                            // Recomputes net price and value for every line of the invoice, then
                            // the header totals, in the same order and with the same formulas as
                            // for receipts, but against dok_fak_zawart and dok_fak.
                            string z9 = string.Format(@"Update t set ZDDOUT_CENA_N  =round(zddout_cena_B/(1+dbo.val(zddout_vat)/100),2) from dok_fak_zawart as t where t.ddout_id=" + id_dokumentu + "");
                            pb1.WykonajUPD(user, g, idurzadzenia, z9);
                            
                            z9 = string.Format(@"Update t set ZDDOUT_WART_N=round(ZDDOUT_CENA_N*Zddout_ilosc,2) from dok_fak_zawart as t where t.ddout_id=" + id_dokumentu + "");
                            pb1.WykonajUPD(user, g, idurzadzenia, z9);
                            
                            z9 = string.Format(@"Update t set 
                                     ddout_wart_vat  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id),0) ,2)
                                                            ,ddout_wart_n=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                                                                                from dok_fak as t Where ddout_id=" + id_dokumentu + "");
                            pb1.WykonajUPD(user, g, idurzadzenia, z9);
                            
                            // Per-rate columns are filled only for the rate strings 23, 8 and 5.
                            string[] vats = { "23", "8", "5" };
                            for (int q = 0; q < vats.Length; q++)
                            {
                                z9 = string.Format(@"Update t set 
                                                             vat{0}  =round(isnull((select sum( ZDDOUT_WART_B ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                                         -isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0) ,2)
                                                            ,n{0}=round(isnull((select sum( ZDDOUT_WART_B/(1+dbo.val(zddout_vat)/100) ) from dok_fak_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                                from dok_fak as t Where ddout_id=" + id_dokumentu + "", vats[q].ToString());

                                pb1.WykonajUPD(user, g, idurzadzenia, z9);
                            }

                            return "Zapisano do:" + NrFaktury + "((" + NrPozycji + "))";
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "POS_ZapiszFakture:Bład dodano");
                            return "Błąd w:" + NrFaktury;
                        }
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "POS_ZapiszFakture:Bład zapisu:" + ex.ToString());
                        return "Błąd w "+ NrFaktury;
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszFakture" + ex.ToString());
                    return "Błąd w " + NrFaktury;
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_ZapiszFakture" + ex.Message);
                return "Błąd w "+NrFaktury;
            }
        }

        /// <summary>
        /// Tells whether an invoice number already exists in DOK_FAK. It answers "OK" when a header
        /// carries it, "BRAK" when the read comes back empty and "Błąd" when the read throws.
        /// </summary>
        [WebMethod]
        public string POS_NrFaktury_czyjuzjest(string user, string g, string idurzadzenia, string nrFaktury)
        {
            try
            {
                string zapytanie2 = "SELECT top 1 ddout_id FROM [DOK_FAK] where ddout_numer='"+ zmr.ReplaceAmrykany(nrFaktury) + "'";
                string[] Wyrazenia_zwracane = { "ddout_id" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane);

                pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury_czyjuzjest:ddout_numer:" + dane[0]);
                if (dane[0].Equals("")) { return "BRAK"; }
                return "OK";
            }
            catch
            {
                return "Błąd";
            }
        }


        /// <summary>
        /// Proposes the next invoice number for the device's shop: one past the highest num_ndok of
        /// this month, then the month and year, then a suffix. It returns "Błąd" when the device or
        /// shop lookup reports it.
        /// </summary>
        [WebMethod]
        public string POS_NrFaktury(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury");
            string idkasy = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            if (idkasy.Equals("Błąd"))
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_NrFaktury:brakurządzeniawswagi:" + idkasy);
                return "Błąd";
            }
            string ids = ID_SKLEPU(user, g, idurzadzenia, idkasy);
            if (ids.Equals("Błąd"))
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_NrFaktury:brakidsklepu:" + ids);
                return "Błąd";
            }

            int maxnum_dok = 0;
            try
            {
                // Only this month's invoices of this shop are considered. If the read throws,
                // numbering starts from 1.
                string zapytanie = string.Format(@"SELECT top 1 max(num_ndok) as id FROM [DOK_FAK] where year(ddout_data_wyst)=" + DateTime.Today.Year + " and month(ddout_data_wyst)=" + DateTime.Today.Month + " and id_sklepu=" + ids + "");
                string[] Wyrazenia_zwracane = { "id" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, Wyrazenia_zwracane);
                pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury:maxnumdok:" + dane[0]);
                maxnum_dok = zmr.varlong(dane[0]);
            }
            catch
            {
                maxnum_dok = 0;
            }

            string skrot_sklepu = skrot_SKLEPU(user, g, idurzadzenia, idkasy);
            pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury:skrot_sklepu:" + skrot_sklepu);
            // With a maximum of 41 in month 3, the number starts "42/3/" followed by the year,
            // without zero padding.
            string NrFaktury = (maxnum_dok + 1).ToString() + "/" + DateTime.Today.Month.ToString() + "/" + DateTime.Today.Year.ToString();
            // The "/FA/B" suffix is used when pb1.NIP equals the compared literal or mich is set.
            // Otherwise a non-empty shop abbreviation is appended, such as "/AB", and an empty one
            // adds nothing.
            if (pb1.NIP == "0000000000" || mich)
            {
                NrFaktury += "/FA/B";
            }else
            {
                if (skrot_sklepu != "")
                {
                    NrFaktury += "/" + skrot_sklepu;
                }
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_NrFaktury:numer:" + NrFaktury);
            return NrFaktury;
        }

        /// <summary>
        /// Returns the short name of the shop that the device's contractor points to through
        /// konh_platnik_kto, or an empty string on error.
        /// </summary>
        string skrot_SKLEPU(string user, string g, string idurzadzenia, string id_kasy)
        {
            if (pati2) { idurzadzenia = "30"; }
            string sqlZapytanie = string.Format(@"Select top 1 konh_naz_skrot from kontrahenci where konh_naz_skrot=(select top 1 konh_platnik_kto from kontrahenci where konh_id=" + zmr.ReplaceAmrykany(id_kasy) + ")");
            try
            {
                string[] Wyrazenia_zwracane = { "konh_naz_skrot" };
                string wynik = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane)[0];
                pb1.dologuIU(user, g, idurzadzenia, "skrot_SKLEPU:" + wynik);
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:skrot_SKLEPU:" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Sums today's receipt lines of this device and shop per product: till name, total
        /// quantity and total gross value. It passes "#" and "!nowyrekord!" as the separator
        /// arguments.
        /// </summary>
        [WebMethod]
        public string POS_RaportIlosciowy(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_RaportIlosciowy") == false)
            {
                return "Błąd";
            }
            try
            {
                string idkontr = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
                string ids = ID_SKLEPU(user, g, idurzadzenia, idkontr);
                if (ids.Equals("Błąd"))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "BłądPOS_RaportIlosciowy:brakidsklepu:" + ids);
                    return "Błąd";
                }
                try
                {
                    // Groups by prod_id and looks up the till name per group, so two products
                    // sharing a till name still appear as separate rows.
                    string zapytanie2 = string.Format(@"SELECT (select top 1 p.naz_w_kasie from produkty as p where p.prod_id=dz.prod_id) as produkt,sum(dz.Zddout_ilosc) as ilosc,sum(dz.ZDDOUT_WART_B) as wartosc FROM [DOK_PAR_zawart] as dz inner join DOK_PAR as d on dz.ddout_id=d.ddout_id where year(d.ddout_data_wyst)=" + DateTime.Today.Year + " and month(d.ddout_data_wyst)=" + DateTime.Today.Month + " and day(d.ddout_data_wyst)=" + DateTime.Today.Day + " and konh_id=" + idkontr + " and id_sklepu=" + ids + " group by dz.prod_id");
                    string[] Wyrazenia_zwracane = { "produkt", "ilosc", "wartosc" };

                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane, "#", "!nowyrekord!");
                }

                catch
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_RaportIlosciowy:brak dok_par");
                    return "Błąd";
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_RaportIlosciowy" + ex.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Logs the version number the till reports; the token check does not stop the logging, and
        /// nothing is returned.
        /// </summary>
        [WebMethod]
        public void POS_Wersja(string user, string g, string idurzadzenia, string numer)
        {
            if (pati2) { idurzadzenia = "30"; }
            pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_Wersja");
            pb1.dologuIU(user, g, idurzadzenia, "POS_Wersja:" + numer);
            try
            {


            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_Wersja" + ex.ToString());
            }
        }


        /// <summary>
        /// Lists the names of active locations from S_Lokalizacje in name order, with ";" passed as
        /// the separator.
        /// </summary>
        [WebMethod]
        public string POS_ListaLokalizacji(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaLokalizacji") == false)
            {
                return "Błąd";
            }
            string sqlZapytanie = string.Format(@"Select Nazwa FROM [S_Lokalizacje] where Active<>0 order by Nazwa ");
            try
            {
                string[] Wyrazenia_zwracane = { "Nazwa" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "", ";");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_ListaLokalizacji" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the active tables of the named location in name order, joining the strings from
        /// SQL_Select with ';'.
        /// </summary>
        [WebMethod]
        public string POS_ListaSotlikowNazwy(string user, string g, string Lokalizacja, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaSotlikowNazwy") == false)
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_ListaSotlikowNazwy:Lokalizacja:" + Lokalizacja);
            string sqlZapytanie = string.Format(@"Select Nazwa FROM [S_Stoliki] where Lokalizacja='" + zmr.ReplaceAmrykany(Lokalizacja) + "' and Active<>0 order by Nazwa ");
            try
            {
                string[] Wyrazenia_zwracane = { "Nazwa" };
                return string.Join(";", pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane));
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_ListaSotlikowNazwy" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the primary till codes of products active for shop sale and enabled, leaving out
        /// products whose code is missing or 0. On error it answers "0" instead of "Błąd".
        /// </summary>
        [WebMethod]
        public string POS_ListaTowarow(string user, string g, string idurzadzenia)
        {
            if (pati2) { idurzadzenia = "30"; }
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_ListaTowarow") == false)
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "POS_ListaTowarow");
            string sqlZapytanie = string.Format(@"Select (select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0) as PLU from produkty where ACT_SALE_SKLEP<>0 and prod_on <>0 and isnull((select top 1 Nr_w_kasie from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.prod_id=produkty.prod_id and PRODUKTY_KODY_KAS.NR_KODU=0),0)<>0");
            try
            {
                string[] Wyrazenia_zwracane = { "PLU" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane, "", ";");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_ListaTowarow" + ex.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Maps a device id to the contractor recorded for it in s_wagi. A missing row, an empty
        /// value and any error all come back as "0", never as "Błąd", so callers that test for
        /// "Błąd" let this case through.
        /// </summary>
        private string ID_KASY_Z_S_WAGI(string user, string g, string idurzadzenia)
        {

            if (pati2) { idurzadzenia = "30"; }
            if (mich2) { idurzadzenia = "11"; }
            string id = "";
            // Runs after the pati2 and mich2 replacements, so the query and its log lines use the
            // replaced device id.
            string sqlZapytanie = string.Format(@"Select top 1 konh_id from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
            try
            {
                string[] Wyrazenia_zwracane = { "konh_id" };
                id = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane)[0];
                if (id.Equals(""))
                {
                    id = "0";
                }
                pb1.dologuIU(user, g, idurzadzenia, "ID_KASY_Z_S_WAGI:" + id);
                return id;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ID_KASY_Z_S_WAGI:" + ex.ToString());
                return "0";
            }
        }

        /// <summary>
        /// Finds the shop: the contractor whose short name equals the konh_platnik_kto of the
        /// till's contractor. An empty result or an error gives "Błąd", which each caller checks
        /// before building a document.
        /// </summary>
        private string ID_SKLEPU(string user, string g, string idurzadzenia, string id_kasy)
        {
            if (pati2) { idurzadzenia = "30"; }
            string id = "";
            string sqlZapytanie = string.Format(@"Select top 1 konh_id from kontrahenci where konh_naz_skrot=(select top 1 konh_platnik_kto from kontrahenci where konh_id=" + zmr.ReplaceAmrykany(id_kasy) + ")");
            try
            {
                string[] Wyrazenia_zwracane = { "konh_id" };
                id = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane)[0];
                if (id.Equals("")) { id = "Błąd"; }
                pb1.dologuIU(user, g, idurzadzenia, "ID_SKLEPU:" + id);
                return id;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ID_SKLEPU:" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Turns a fiscal printer letter into the VAT id stored on lines, via
        /// S_VAT_STAWKI.w_drukarcefisk. An error returns "Błąd".
        /// </summary>
        private string Vat_Z_Litery(string user, string g, string idurzadzenia, string litera)
        {
            if (pati2) { idurzadzenia = "30"; }
            string vat = "";
            string sqlZapytanie = string.Format(@"select top 1 stvat_id from S_VAT_STAWKI where S_VAT_STAWKI.w_drukarcefisk='" + zmr.ReplaceAmrykany(litera)+"'");
            try
            {
                string[] Wyrazenia_zwracane = { "stvat_id" };
                vat = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane)[0];
                pb1.dologuIU(user, g, idurzadzenia, "Vat_Z_Litery:" + vat);
                return vat;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Vat_Z_Litery:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Maps a PLU to its prod_id through the primary till code (NR_KODU=0). No match gives "0"
        /// and an error gives "Błąd".
        /// </summary>
        private string PROD_ID_Z_PLU(string user, string g, string idurzadzenia, string plu)
        {
            string pid = "";
            string sqlZapytanie = string.Format(@"select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='" + zmr.ReplaceAmrykany(plu) + "' and PRODUKTY_KODY_KAS.NR_KODU=0");
            try
            {
                string[] Wyrazenia_zwracane = { "prod_id" };
                pid = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane)[0];
                if (pid.Equals("")) { pid = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "PROD_ID_Z_PLU:" + pid);
                return pid;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:PROD_ID_Z_PLU:" + ex.ToString());
                return "Błąd";
            }
        }



        /// <summary>
        /// Returns "ok" when the shop with code sklep_kod has an order on the given day with a
        /// non-zero quantity in the column for the chosen run.
        /// </summary>
        [WebMethod]
        public string POS_czyjestzamowienie(string user, string g, string idurzadzenia, string sklep_kod, string dzienYYYYMMDD,string nrKursu)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_czyjestzamowienie") == false)
            {
                return "Błąd";
            }

            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie");
            // The run number picks the quantity column, so nrKursu "3" gives dzz.ilosc3. It passes
            // through varlong first, so only a number reaches the column name.
            string zapytanie1 = @"Select top 1 'ok' as wynik from dok_zam as dz where (select top 1 1 from dok_zam_zawart as dzz where dzz.zam_id=dz.zam_id and dzz.ilosc"+zmr.varlong(nrKursu).ToString()+@"<>0) =1 ";

            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:1:" + zapytanie1);
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:d:" + dzienYYYYMMDD);

            // Dashes are removed and the digits rearranged for ParseExact with MM/dd/yyyy, so both
            // "YYYYMMDD" and "YYYY-MM-DD" are accepted. Fewer than eight remaining characters make
            // Substring throw here, outside the try block.
            dzienYYYYMMDD = dzienYYYYMMDD.Replace("-", "");
            string data = dzienYYYYMMDD.Substring(4, 2) + "/" + dzienYYYYMMDD.Substring(6, 2) + "/" + dzienYYYYMMDD.Substring(0, 4);
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:d:" + data);
            DateTime Data = DateTime.ParseExact(data, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // Adds the date condition on Dz.DATA, passing the parsed day as both date arguments.
            zapytanie1 = zapytanie1 + " and " + zmr.Dat(user, g, idurzadzenia, Data.Date, "Dz.DATA", Data.Date);
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:2:" + zapytanie1);

            // The shop is matched by the konh_kod of the order's contractor.
            zapytanie1 = zapytanie1 + " and (select top 1 1 from kontrahenci as k where k.konh_id=dz.konh_id and k.konh_kod='" + zmr.ReplaceAmrykany(sklep_kod) + "')=1";
            pb1.dologuIU(user, g, idurzadzenia, "POS_czyjestzamowienie:3:" + zapytanie1);
            try
            {
                string[] Wyrazenia_zwracane1 = { "wynik" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie1, Wyrazenia_zwracane1, "", ";");
                
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:POS_czyjestzamowienie" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Forwards the user-list request to zms, adding "ActEPos" as the last argument.
        /// </summary>
        [WebMethod]
        public string POS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEPos");
        }

        /// <summary>
        /// Logs a user out by clearing ActEPos_z, but only on the row whose value equals the token
        /// sent. A token that no longer matches changes nothing and still answers "OK".
        /// </summary>
        [WebMethod]
        public string POS_Wyloguj(string user, string g, string idurzadzenia, string token)
        {
            try
            {
                string zapytanie10 = string.Format(@"update t set ActEPos_z=''  from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}' and ActEPos_z='{1}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(token));
                pb1.WykonajUPD(user, g, idurzadzenia, zapytanie10);

                return "OK";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_Wyloguj" + ex.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Forwards the login check to zms. stanowisko is passed where other forwards pass the
        /// device id, and idurzadzenia is not passed on.
        /// </summary>
        [WebMethod]
        public string POS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko,Password, "ActEPos");
        }


        /// <summary>
        /// Finds the product for a PLU and returns its gross price from GetCenaB for customer idk.
        /// It returns "Błąd" when the token check or the lookup fails.
        /// </summary>
        [WebMethod]
        public string GetCenaB_plu(string user, string g, string idurzadzenia, string idk, string prod_plu)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "GetCenaB_plu") == false)
            {
                return "Błąd";
            }
            string cena = "-1";
            // A PLU with no primary code maps to prod_id -1, which selects no product. An empty
            // result is then priced as product "0".
            string sqlZapytanie = string.Format(@"Select top 1 prod_id from produkty where prod_id=isnull((select top 1 PRODUKTY_KODY_KAS.prod_id from PRODUKTY_KODY_KAS where PRODUKTY_KODY_KAS.Nr_w_kasie='" + zmr.ReplaceAmrykany(prod_plu) + "' and PRODUKTY_KODY_KAS.NR_KODU=0),-1)");
            try
            {
                string[] Wyrazenia_zwracane = { "prod_id" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie, Wyrazenia_zwracane);
                if (dane[0].Equals("")) { dane[0] = "0"; }
                pb1.dologuIU(user, g, idurzadzenia, "prod_id:GetCenaB_plu:" + dane[0]);
                cena = dane[0];
                return GetCenaB(user, g, idurzadzenia, idk, cena);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB_plu:" + ex.ToString());
                cena = "-2";
                return "Błąd";
            }
        }

        /// <summary>
        /// Gross price of a product for a customer. After reading the customer's price list name,
        /// it tries the list's promotional list, then the list itself, then its parent list, each
        /// resolved to the version valid today. It returns the first non-empty cen_brutto, or "0"
        /// when none is found. A read error at any step returns "Błąd"; a customer that cannot be
        /// read returns "Błąd-odczyt kontrahenta".
        /// </summary>
        private string GetCenaB(string user, string g, string idurzadzenia, string idk, string prod_id)
        {
            string cena = "";
            string cennik = "";
            // An empty customer id means the device's own contractor from s_wagi, so that
            // contractor's price list applies.
            if (idk.Equals(""))
            {
                idk = ID_KASY_Z_S_WAGI(user, g, idurzadzenia);
            }
            string sqlZapytanie1 = string.Format(@"Select top 1 lcen_nazwa_id from kontrahenci where konh_id='{0}'", zmr.ReplaceAmrykany(idk));
            try
            {
                string[] Wyrazenia_zwracane = { "lcen_nazwa_id" };
                cennik = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie1, Wyrazenia_zwracane)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + idk + "):" + cennik);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:nazwa:" + ex.ToString());

                return "Błąd-odczyt kontrahenta";
            }

            Int32 Grupynaklienta = 0;
            bool Opcja2 = false;

            bool f3 = false;
            string WARuneknacountt = "";
            string wrunek = "";
            string dod = "";
            if (Grupynaklienta != 0)
            {
                wrunek = "";
                if (Opcja2)
                {
                    wrunek = "(krc.id_grprod<>0 and krc.id_grprod=(select top 1 produkty0.id_grprod from produkty as produkty0  with (nolock) where produkty0.prod_id=" + prod_id + "))";
                    for (int d2 = 1; d2 <= 1; d2++)
                    {
                        wrunek = wrunek + " or (rtrim(krc.grupaaso" + d2.ToString() + ")<>'' and krc.grupaaso" + d2.ToString() + "=(select top 1 produkty" + d2.ToString() + ".grupa from produkty as produkty" + d2.ToString() + "  with (nolock) where produkty" + d2.ToString() + ".prod_id=" + prod_id + "))";
                    }
                    for (int d2 = 2; d2 <= 5; d2++)
                    {
                        wrunek = wrunek + " or (rtrim(krc.grupaaso" + d2.ToString() + ")<>'' and krc.grupaaso" + d2.ToString() + "=(select top 1 produkty" + d2.ToString() + ".grupa" + d2.ToString() + " from produkty as produkty" + d2.ToString() + "  with (nolock) where produkty" + d2.ToString() + ".prod_id=" + prod_id + "))";
                    }

                }
                else
                {
                    wrunek = "1=0";
                }
                dod = "";
                string s = "top 1 prod_id,rabat,ZLRABAT_B,CENA_PO_RABACIE_B AS CEN_BRUTTO,ZLRABAT,CENA_PO_RABACIE,ILOSC_GROD,ILOSC_GRDO,DataOD,DataDO,WARTOSC_GROD,WARTOSC_GRDO,krc.id_grprod,krc.grupaaso1,krc.grupaaso2,krc.grupaaso3,krc.grupaaso4,krc.grupaaso5,krc.grupaaso6,krc.grupaaso7,CENA_PO_RABACIE_n2,CENA_PO_RABACIE_b2,krc.id_gr_konh,krc.id_gr_konh2,krc.nazwaCennika,krc.DzienTygodnia,krc.ZablokujPrzyjZwr,krc.zeznazamnp,krc.ProcentPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien1,krc.IloscPodwyzszeniazamowien2,krc.IloscPodwyzszeniazamowien3,krc.IloscPodwyzszeniazamowien4,krc.IloscPodwyzszeniazamowien5,krc.IloscPodwyzszeniazamowien6,krc.IloscPodwyzszeniazamowien7,krc.konh_id,krc.odgodziny,krc.dogodziny,CENA_PO_RABACIE_P1_B,CENA_PO_RABACIE_P2_B,CENA_PO_RABACIE_P1,CENA_PO_RABACIE_P2 ";
                s = s + " from " + GetKrcTable_KONTRAHENCI4(user, g, idurzadzenia, idk, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, 0, f3, WARuneknacountt) + " as krc  ";
                s = s + " where 1=1 ";

                if (f3 == false)
                {
                    s = s + " and " + zmr.Dat2(user, g, idurzadzenia, DateTime.Now, "DataOD", "DataDO");
                    if (0 > 0)
                    {
                        s = s + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + 0 + " and dogodziny>=" + 0 + "))";
                    }
                    s = s + " and (DzienTygodnia='' or DzienTygodnia='" + DateTime.Now.ToString("dddd").ToUpper() + "') ";
                }
                s = s + dod;
                s = s + " and ((prod_id=0 and id_grprod=0 and grupaaso1='' and grupaaso2='' and grupaaso3='' and grupaaso4='' and grupaaso5='' and grupaaso6='' and grupaaso7='') or prod_id=" + prod_id + " or (" + wrunek + "))";
                s = s + @" order by krc.prod_id desc,krc.konh_id desc,krc.id_grprod, krc.grupaaso1 desc,krc.grupaaso2 desc,krc.grupaaso3 desc,krc.grupaaso4 desc,krc.grupaaso5 desc,krc.grupaaso6 desc,krc.grupaaso7 desc,krc.id_gr_konh desc,krc.id_gr_konh2 desc,KRC.ID_GRKO_INSTR DESC,krc.nazwaCennika desc,krc.DzienTygodnia desc,krc.DataOD desc,krc.DataDO desc";
                try
                {
                    string[] Wyrazenia_zwracane = { "cen_brutto" };
                    cena = pb1.SQL_Select(user, g, idurzadzenia, s, Wyrazenia_zwracane)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:CenaRabatyCen:" + cena);
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:CenaRabatyCen:" + ex.ToString());
                    return "Błąd";
                }
                if (cena != "")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam2:" + cena);
                    return cena;
                }
            }
            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:00:" + cena);

            string cennik0 = "";
            string cennik1 = "";

            // T_CENNIKI_IDC yields an SQL expression, not a value, so today's version of the list
            // is resolved inside this query. The two columns read here are then used as further
            // list names.
            string sqlZapytanie2 = string.Format(@"Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, DateTime.Now.Date, cennik));
            try
            {
                string[] Wyrazenia_zwracane = { "CennikNadrzedny", "CennikPromocyjny" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie2, Wyrazenia_zwracane);
                cennik0 = dane[0];
                cennik1 = dane[1];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nad:" + cennik0 + ".prom:" + cennik1);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:nadprom:" + ex.ToString());
                return "Błąd";
            }
            // A promotional list name is tried first. An empty price there falls through to the
            // customer's own list.
            if (cennik1 != "")
            {

                sqlZapytanie2 = string.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, DateTime.Now.Date, cennik1), prod_id);
                try
                {
                    string[] Wyrazenia_zwracane = { "cen_brutto" };
                    cena = pb1.SQL_Select(user,g,idurzadzenia,sqlZapytanie2, Wyrazenia_zwracane)[0];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenaprom:" + cena);
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenaprom:" + ex.ToString());
                    return "Błąd";
                }
                if (cena != "")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam3:" + cena);
                    return cena;
                }
            }

            // The customer's own list, in the version valid today, is the second source.
            sqlZapytanie2 = string.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, DateTime.Now.Date, cennik), prod_id);
            try
            {
                string[] Wyrazenia_zwracane = { "cen_brutto" };
                cena = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie2, Wyrazenia_zwracane)[0];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenacenn:" + cena);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenacenn:" + ex.ToString());
                return "Błąd";
            }
            if (cena != "")
            {
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam4:" + cena);
                return cena;
            }


            // The parent list is the last source and is tried only while no price has been found.
            if (cennik0 != "")
            {
                if (cena.Equals(""))
                {

                    sqlZapytanie2 = string.Format(@"Select top 1 cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, DateTime.Now.Date, cennik0), prod_id);
                    try
                    {
                        string[] Wyrazenia_zwracane = { "cen_brutto" };
                        cena = pb1.SQL_Select(user, g, idurzadzenia, sqlZapytanie2, Wyrazenia_zwracane)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenanad:" + cena);
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenanad:" + ex.ToString());
                        return "Błąd";
                    }
                    if (cena != "")
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam5:" + cena);
                        return cena;
                    }
                }
            }
            // When no list has a price, the result is "0", which POS_TowarpoKodzie passes on as a
            // price of 0.
            return "0";
        }

        /// <summary>
        /// Builds SQL text for a derived table of discount rules from KONTRAHENCI_RABATY_CEN for
        /// customer kid. It assembles a rule query, reads one COUNTT value from it with SQL_Select
        /// and returns a select over rows whose countt is IN that value. On error it returns "Błąd"
        /// instead of table text.
        /// </summary>
        private string GetKrcTable_KONTRAHENCI4(string user, string g, string idurzadzenia, string kid, DateTime nadzień, DateTime nadzień1, DateTime nadzień2, DateTime nadzień3, int Godzina, bool f3, string WARuneknacountt)
        {
            string rkonh_naz = "";
            string wrunek = "";
            if (f3)
            {
                // With f3, rules are chosen by countT and the condition text in WARuneknacountt,
                // not by customer.
                rkonh_naz = "(";
                rkonh_naz = rkonh_naz + " tkrc.countT " + WARuneknacountt;
                rkonh_naz = rkonh_naz + " )";


                wrunek = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + rkonh_naz + ")";
                wrunek = wrunek + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                wrunek = wrunek + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,TKRC.ID_GRKO_INSTR DESC,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            else
            {
                // A rule is eligible when it names this customer, or when it targets one of the
                // customer's groups (id_gr_konh or id_gr_konh2) without a list name. It is also
                // eligible when it carries the customer's price list name, or when it is global,
                // with no customer, group or list.
                rkonh_naz = "(";
                rkonh_naz = rkonh_naz + "(Tkrc.konh_id=" + kid + " )";
                rkonh_naz = rkonh_naz + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh    =Tkrc.id_gr_konh    and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh<>0  AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                rkonh_naz = rkonh_naz + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh2   =Tkrc.id_gr_konh2   and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh2<>0 AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                rkonh_naz = rkonh_naz + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.LCEN_NAZWA_ID=Tkrc.nazwaCennika and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh=0  and Tkrc.id_gr_konh2=0  AND (nazwaCennika<>'' AND NOT nazwaCennika IS NULL))";
                rkonh_naz = rkonh_naz + " or (Tkrc.konh_id=0 and Tkrc.id_gr_konh=0 AND Tkrc.id_gr_konh2=0 and (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                rkonh_naz = rkonh_naz + " )";

                wrunek = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + rkonh_naz + ")";

                // When the dates differ, a rule passes if its DataOD–DataDO window covers any of
                // them. With a single date, the window is checked only for years after 2000, so a
                // default DateTime skips the check.
                if (nadzień.Date != nadzień1.Date)
                {
                    wrunek = wrunek + " and (";
                    wrunek = wrunek + " " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    if (nadzień.Date != nadzień1.Date)
                    {
                        wrunek = wrunek + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień1.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    if (nadzień.Date != nadzień2.Date)
                    {
                        wrunek = wrunek + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień2.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    if (nadzień.Date != nadzień3.Date)
                    {
                        wrunek = wrunek + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień3.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                    wrunek = wrunek + ")";
                }
                else
                {
                    if (nadzień.Year > 2000)
                    {
                        wrunek = wrunek + " and " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO");
                    }
                }

                // A positive hour keeps rules with no hour window (both 0) or a window containing
                // the hour; for example, hour 14 passes a window from 10 to 16.
                if (Godzina > 0)
                {
                    wrunek = wrunek + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina.ToString() + " and dogodziny>=" + Godzina.ToString() + "))";
                }

                // Weekday filter: an empty DzienTygodnia matches every day. Otherwise it must
                // equal the upper-cased day name from ToString("dddd"), which follows the server's
                // current culture.
                if (nadzień.Date != nadzień1.Date)
                {
                    wrunek = wrunek + " and (";
                    wrunek = wrunek + " tkrc.DzienTygodnia='' ";
                    wrunek = wrunek + " or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "' ";
                    if (nadzień.Date != nadzień1.Date)
                    {
                        wrunek = wrunek + " or tkrc.DzienTygodnia='" + nadzień1.ToString("dddd").ToUpper() + "' ";
                    }
                    if (nadzień.Date != nadzień2.Date)
                    {
                        wrunek = wrunek + " or tkrc.DzienTygodnia='" + nadzień2.ToString("dddd").ToUpper() + "' ";
                    }
                    if (nadzień.Date != nadzień3.Date)
                    {
                        wrunek = wrunek + " or tkrc.DzienTygodnia='" + nadzień3.ToString("dddd").ToUpper() + "' ";
                    }
                    wrunek = wrunek + " )";
                }
                else
                {
                    if (nadzień.Year > 2000)
                    {
                        wrunek = wrunek + " and (tkrc.DzienTygodnia='' or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "') ";
                    }
                }

                // Only rules without quantity or value thresholds are eligible. The ordering puts
                // product-specific and customer-specific rules first.
                wrunek = wrunek + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                wrunek = wrunek + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,Tkrc.ID_GRKO_INSTR,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            string WHEREidotoCOUNTT = "";
            try
            {
                string[] Wyrazenia_zwracane = { "COUNTT" };
                // Runs the rule query and turns the COUNTT value into an IN filter, so 17 gives "
                // IN (17)".
                WHEREidotoCOUNTT = pb1.SQL_Select(user, g, idurzadzenia, wrunek, Wyrazenia_zwracane)[0];
                if (WHEREidotoCOUNTT != "") { WHEREidotoCOUNTT = " IN (" + WHEREidotoCOUNTT + ")"; }

                pb1.dologuIU(user, g, idurzadzenia, "WARuneknacountt3:" + WHEREidotoCOUNTT);
            }
            catch (Exception ex)
            {
                WHEREidotoCOUNTT = " IN (-1)";
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ID_CENNIKA_2:" + ex.ToString());
                return "Błąd";
            }
            return "(select top 9999999 Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where  countt " + WHEREidotoCOUNTT + ")";
        }

        /// <summary>
        /// Returns SQL text that evaluates to the id of the version of the named price list valid
        /// on the given day, or 0 when none is. Callers embed the text in their own queries.
        /// </summary>
        private string T_CENNIKI_IDC(string user, string g, string idurzadzenia, DateTime Dzień, string cennik)
        {
            try
            {
                string wyniek1 = "";

                wyniek1 = "isnull((select top 1 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
                wyniek1 = wyniek1 + cennik;
                wyniek1 = wyniek1 + "' and ";
                wyniek1 = wyniek1 + zmr.Dat2(user, g, idurzadzenia, Dzień, "p1r.lcen_data", "p1r.lcen_dataDO");
                // Among valid versions, the latest start date wins; with equal starts, the one
                // ending soonest wins.
                wyniek1 = wyniek1 + " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC),0)";
                pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:" + wyniek1);
                return wyniek1;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:T_CENNIKI_IDC:" + ex.ToString());
                return "Błąd";
            }
        }

            /// <summary>
            /// Lists, per product code, the ordered quantities summed into columns ilosc1 to ilosc8
            /// for the shop with code sklep_kod on one day. The position, name and note columns
            /// come back empty.
            /// </summary>
            [WebMethod]
        public string POS_Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_kod, string dzienYYYYMMDD, string nrKursu)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "POS_Zamowienia_Lista_pozycje") == false)
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "POS_Zamowienia_Lista_pozycje:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // The day is parsed by zmr.ToDateTimeYYYYMMDD inside the try block, so any
                // exception it raises ends in "Błąd".
                DateTime Data = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "POS_Zamowienia_Lista_pozycje:DOdnia:" + Data.ToString());

                // Quantities are rounded to three places, cast to text and stripped of a trailing
                // ".000000", so "5.000000" becomes "5" while "2.500000" stays. An unknown
                // sklep_kod maps to konh_id 0.
                string zapytanie2 = string.Format(@"SELECT 
                        p.prod_kod
                        ,0 as id_poz
                        ,'' AS nazwa
                        ,replace(cast(sum(round((dzz.ilosc1),3)) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(sum(round((dzz.ilosc2),3)) as nvarchar),'.000000','') as ilosc2
                        ,replace(cast(sum(round((dzz.ilosc3),3)) as nvarchar),'.000000','') as ilosc3
                        ,replace(cast(sum(round((dzz.ilosc4),3)) as nvarchar),'.000000','') as ilosc4
                        ,replace(cast(sum(round((dzz.ilosc5),3)) as nvarchar),'.000000','') as ilosc5
                        ,replace(cast(sum(round((dzz.ilosc6),3)) as nvarchar),'.000000','') as ilosc6
                        ,replace(cast(sum(round((dzz.ilosc7),3)) as nvarchar),'.000000','') as ilosc7
                        ,replace(cast(sum(round((dzz.ilosc8),3)) as nvarchar),'.000000','') as ilosc8
                        ,'' as sys_op
                        ,'' as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE konh_kod = '{1}'),0)
                        and dzz.prod_id=p.prod_id
                        and {2}                            
                        group by p.prod_kod
                        order by p.prod_kod", "", zmr.ReplaceAmrykany(sklep_kod), zmr.Dat(user, g, idurzadzenia, Data, "Dz.DATA", Data) );

                string[] Wyrazenia_zwracane1 = { "prod_kod", "id_poz", "nazwa", "ilosc1", "ilosc2", "ilosc3",
                "ilosc4","ilosc5","ilosc6","ilosc7","ilosc8","opis","sys_op" };
                // Passes "#" and "!@$!" as the separator arguments of SQL_SelectStr_pusta.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie2, Wyrazenia_zwracane1, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:POS_Zamowienia_Lista_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
