/*
 * Exposes a script-enabled ASMX web service for warehouse terminals, and every method takes user,
 * g and idurzadzenia as its first three parameters. Many methods first pass these to
 * pb1.IsTokenOkIU, then reuse them for logging and for each query. SQL text is built by
 * concatenation and string.Format, with user values passed through zmr.ReplaceAmrykany, and is run
 * through pb1. Its write helpers report success as the literal "wykonano", and its select helpers
 * return strings or string arrays. The document-creating methods insert a header row and then read
 * back the highest DDOUT_ID. Several listing methods move the work day to tomorrow from hour
 * hourgraniczna on, and caught failures are mostly logged and returned as text starting with
 * "Błąd".
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using solmevel;

namespace solmevel
{
    /// <summary>
    /// Summary description for ws_emagwyrobow
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class ws_emagwyrobow : System.Web.Services.WebService
    {
        /// <summary>
        /// Database helper used for token checks, for logging (dologuIU on normal paths,
        /// dologuBłądIU on error paths and some progress markers) and for running every SQL text
        /// built here. It is an instance field, constructed with three fixed strings whenever the
        /// service object is created.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eMagWyrobow");
        /// <summary>
        /// Helper whose ReplaceAmrykany wraps user values before they go into SQL text. Dat returns
        /// a condition on a named date column for the dates passed, Magazyn2 supplies the warehouse
        /// part of document numbers, and varlong turns a select result into a number.
        /// </summary>
        Proste zmr = new Proste();
        /// <summary>
        /// Delegate for login, logout and lookups. The results of its SYS_KID, SYS_MagID and
        /// SYS_GrProdID are pasted unquoted after '=' in SQL conditions, so they must come back as
        /// plain values.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// Used only by Dodaj_Pozycje_naz_skrot, which hands it the whole work of adding a
        /// position.
        /// </summary>
        ws_emag_procs zmm = new ws_emag_procs();
        /// <summary>
        /// Hour from which the work day becomes tomorrow. With 20, a call at 19:59 uses today's
        /// date and a call at 20:00 or later uses the next day. It is read by
        /// Dodaj_Pozycje_naz_skrot, Wypisz_kierowcy_konh_skrot, Wypisz_odbiorcy_konh_skrot and
        /// WydaiaPrzyjeciaMWMP.
        /// </summary>
        int hourgraniczna = 20;

        /// <summary>
        /// Passes the three values straight to zms and returns its answer unchanged. No token check
        /// or exception handling happens at this level.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        

        //22-12-2024
        //Drukowanie
        [WebMethod]
        public string Drukuj(string user, string g, string idurzadzenia, string wydruk, string Magazyn, string trasa, string GrupaProd, string kurs, string mwp_id, string konh_naz_skrot)
        {

            // Queues print jobs. For the one supported print kind it finds today's dok_mw
            // documents that match route, warehouse, product group, shift, mwp_id and optionally a
            // contractor, and inserts one Wydruki_Kolejka row per document id. A failed token
            // check returns before anything is logged or queried.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Drukuj"))
            {
                return "Błąd";
            }
            // The requested print kind goes through dologuBłądIU, the same logger used for the
            // error paths below, even on a normal call.
            pb1.dologuBłądIU(user, g, idurzadzenia, "Drukuj:wydruk" + wydruk);
            // Only this exact, case-sensitive value leads to queueing. Any other value falls to
            // the else branch, which returns "Drukuj-BrakWydruku" with the value in quotes and
            // touches no table.
            if (wydruk.Equals("EMAG:KIER:WYDRUK"))
            {
                try
                {
                    // An empty shift defaults to 1, so the filter below then reads zmiany_nr='1'.
                    if (kurs.Equals("")) { kurs = "1"; }

                    // The store filter below looks up a contractor by this fixed short name. When
                    // no contractor has it, isnull turns the id into 0, and only documents with
                    // id_sklepu 0 pass.
                    string katalog = "!!!!!!";
                    string adczytu = "";
                    // Each name lookup is wrapped in isnull(...,0). A route, warehouse or group
                    // name that matches nothing therefore filters on id 0, and the condition is
                    // never dropped.
                    adczytu = adczytu + " and id_trasy=isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='" + zmr.ReplaceAmrykany(trasa) + "'),0)";
                    // Restricts the search to documents issued on the server's current calendar
                    // day. This uses getdate(), so the hourgraniczna roll-over does not apply to
                    // printing.
                    adczytu = adczytu + " and Year(ddout_data_wyst) = Year(getdate()) And Month(ddout_data_wyst) = Month(getdate()) And Day(ddout_data_wyst) = Day(getdate())";
                    adczytu = adczytu + " and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='" + zmr.ReplaceAmrykany(Magazyn) + "'),0)";
                    adczytu = adczytu + " and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(katalog) + "'),0)";
                    adczytu = adczytu + " and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(GrupaProd) + "'),0)";
                    adczytu = adczytu + " and zmiany_nr='" + zmr.ReplaceAmrykany(kurs) + "'";
                    // An empty mwp_id means 0. A non-numeric or out-of-range value makes
                    // long.Parse throw, and the outer catch logs it and answers "Błąd". Parsing
                    // also guarantees that only a number reaches the unquoted condition.
                    if (mwp_id.Equals("")) { mwp_id = "0"; }
                    adczytu = adczytu + " and mwp_id=" + long.Parse(mwp_id);

                    // The contractor condition is added only when a short name is given. Otherwise
                    // documents of every contractor match the other filters.
                    if (!konh_naz_skrot.Equals("") )
                    {
                        adczytu = adczytu + " and konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'),0)";
                    }


                    string[] odp1 = null;
                    string odczytane = "";

                    string adzapytaniaodczytu = "select ddout_id from dok_mw where 1=1 " + adczytu; 
                    string[] odczytaj = { "ddout_id" };
                    try
                    {
                        adzapytaniaodczytu = adzapytaniaodczytu ?? "";
                        // Failures here return the full exception text under "Błąd zapisu wydruku
                        // (3b)". The result is split on '#' below, so it is read as ids separated
                        // by that character.
                        odczytane = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, adzapytaniaodczytu, odczytaj);
                    }
                    catch (Exception e)
                    {
                        return $"Błąd zapisu wydruku (3b) {e.ToString()}";
                    }
                    // RemoveEmptyEntries drops trailing and doubled separators. For example,
                    // "101#102#" yields the two ids 101 and 102, and an empty result yields no
                    // ids.
                    odp1 = odczytane.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                    // Holds the answer of the most recent insert. It stays empty when no document
                    // was found, and the final check then returns "Błąd:" with nothing after it.
                    var xxx = "";

                    // One queue row is written per found document. With no ids the body never runs
                    // and nothing is inserted.
                    for (int i = 0; i < odp1.Count(); i++)
                    {
                        //**zapisanie wydruk w tabelalii drukowania
                        try
                        {
                            // mac and ip are written as empty strings. idurzadzenia must parse as
                            // a long, or the bare catch below returns "Błąd zapisu wydruku (1)".
                            // The document id goes in unquoted, exactly as the select returned it.
                            string zapytanie2 = String.Format("Insert into [Wydruki_Kolejka]  (user_name,mac,ip,idwagi,wydruk,ddout_id) values('{0}','{1}','{2}',{3},'{4}',{5} )", zmr.ReplaceAmrykany(user), "", "", long.Parse(idurzadzenia), zmr.ReplaceAmrykany(wydruk) ,  odp1[i]);


                            //**wykonanie dodania do tabeli drukowania
                            xxx = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie2);
                            // Stops at the first insert that does not answer "wykonano". Rows
                            // already queued for earlier ids remain in Wydruki_Kolejka.
                            if (!xxx.Equals("wykonano"))
                            {
#pragma warning disable CS8603 // Possible null reference return.
                                return "Błąd:" + xxx;
#pragma warning restore CS8603 // Possible null reference return.
                            }
                        }
                        catch
                        {
#pragma warning disable CS8603 // Possible null reference return.
                            return "Błąd zapisu wydruku (1)";
#pragma warning restore CS8603 // Possible null reference return.
                        }

                    }


                    // Checking only the last insert is enough, because every earlier failure has
                    // already returned. With ids 101 and 102 both queued, the answer is
                    // "Drukuj-OK:" followed by the print kind in single quotes.
                    if (xxx.Equals("wykonano"))
                    {
                        return "Drukuj-OK:'" + wydruk + "'";
                    }
                    else
                    {
                        return "Błąd:" + xxx;
                    }

                }
                catch (Exception e)
                {
                    // Any other exception, such as a long.Parse failure on mwp_id, is logged with
                    // its full text, and the caller receives only "Błąd".
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Drukuj" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                    return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                }
            }
            else
            {

#pragma warning disable CS8603 // Possible null reference return.
                return "Drukuj-BrakWydruku:'" + wydruk + "'";
#pragma warning restore CS8603 // Possible null reference return.
            }

        }


        //22-12-2024
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // Gives the client a fixed list of document kinds once the token check has passed.
                // No query is run.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))
                {
                    return "Błąd";
                }

                // Three entries separated by '#' with no trailing separator, unlike the list
                // returned by Magazyn_Wypisz_Kursy.
                String koszyk = "WYDANIA/ZWROTY PRODUKTÓW#WYDANIA/PRZYJĘCIA KOSZY#WYDRUK";


                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + koszyk);
#pragma warning disable CS8603 // Possible null reference return.
                return koszyk;
#pragma warning restore CS8603 // Possible null reference return.
            }
            catch (Exception e)
            {
                // Only a failure in the token check or the logging call can reach this catch,
                // since the list itself is a constant.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }


        //22-12-2024
        //dodaj dokument
        [WebMethod]
        public string Dodaj_DOK(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny)
        {
            // Inserts one document header into the table named by Tablica and returns its
            // DDOUT_ID. The column set depends on the table, and every branch numbers the document
            // as the next num_ndok for that table, year and warehouse among rows with smz_id 0.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK"))
            {
                return "Błąd";
            }
            // Tablica is pasted into the SQL as a table name, so only letters, digits and
            // underscores are accepted. An empty name also fails this pattern.
            if (!System.Text.RegularExpressions.Regex.IsMatch(Tablica, @"^\w+$"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK:" + kon_naz_skrot);

                if (Status.Equals(""))
                {
                    Status = "1";
                }
                Status = "0";
                // maggg becomes the tail of DDOUT_NUMER. A line name adds "/" and the line, so if
                // Magazyn2 gives "M" and LiniaNazwa is "L1", the tail is "M/L1".
                string maggg = zmr.Magazyn2(Magazyn);
                if (LiniaNazwa != "")
                {
                    maggg = maggg + "/" + LiniaNazwa;
                }
                pb1.dologuIU(user, g, idurzadzenia, maggg);

                string dodajdok = "";
                // The branch is chosen case-insensitively, but the table name written into the SQL
                // keeps the caller's spelling.
                if (Tablica.ToUpper() == "DOK_PZ" || Tablica.ToUpper() == "DOK_ZAK")
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1");
                    // Placeholders: {0} is the contractor matched with LIKE against KONH_NAZWA (0
                    // when none), {1} month, {2} year, {3} table, {4} maggg, {5} Status, {7}
                    // warehouse, {8} the user written to FAKOUT_WYST. Example: if max(num_ndok) is
                    // 41 for this table, year and warehouse, the row gets num_ndok 42 and
                    // DDOUT_NUMER "42/3/<year>M/L1" in March. The month comes from
                    // Month.ToString(), so it is not zero-padded. Only this branch fills data_mag.
                    dodajdok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                         getdate()
                                        ,getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(maggg), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user));
                }
                else if (Tablica.ToUpper() == "DOK_MMZ")
                {
                    // Transfer variant: same numbering as above, without data_mag, plus
                    // na_id_Magazynu looked up from the NaMagazyn name in {6}. That id is 0 when
                    // the name is unknown.
                    pb1.dologuIU(user, g, idurzadzenia, "1a");
                    dodajdok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(maggg), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user));
                }
                else if (Tablica.ToUpper() == "DOK_PRS")
                {
                    //DOK_PRS
                    pb1.dologuIU(user, g, idurzadzenia, "1b");
                    // An empty linked-document id becomes 0. Any other value must parse as a long,
                    // or the outer catch returns "Błąd". Only the parsed number reaches the
                    // unquoted {9} slot.
                    if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                    // Besides the target warehouse, this branch stores the production line looked
                    // up by LiniaNazwa in {8} (0 when unknown) and the linked document id in
                    // id_dok_pzs.
                    dodajdok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(maggg), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa), long.Parse(id_dok_zalezny).ToString(), zmr.ReplaceAmrykany(user));
                }
                else if (Tablica.ToUpper() == "DOK_PZS")
                {
                    //DOK_PZS
                    pb1.dologuIU(user, g, idurzadzenia, "1c");
                    // Same handling of the linked id as in the DOK_PRS branch.
                    if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                    // Mirror of the DOK_PRS insert, except that the linked document id lands in
                    // id_dok_prs.
                    dodajdok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        , getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(maggg), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa), long.Parse(id_dok_zalezny).ToString(), zmr.ReplaceAmrykany(user));
                }
                else
                {
                    // Every other table gets the basic header: contractor, status, warehouse,
                    // number and user, without data_mag, target warehouse or line.
                    pb1.dologuIU(user, g, idurzadzenia, "1d");
                    dodajdok = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(maggg), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user));
                }

                pb1.dologuIU(user, g, idurzadzenia, "2");
                // WykonajIIN_pusta reports success as "wykonano". Any other answer is passed back
                // to the caller unchanged.
                string wyniktwworz = pb1.WykonajIIN_pusta(user, g, idurzadzenia, dodajdok);
                if (wyniktwworz.Equals("wykonano"))
                {
                    // The new id is taken as the highest DDOUT_ID in the table after the insert.
                    // Doubling ']' keeps the bracketed table name well-formed.
                    string zaptodaj = string.Format("SELECT top 1 DDOUT_ID FROM [{0}] order by DDOUT_ID desc", Tablica.Replace("]", "]]"));
                    var odczytaj = new[] { "DDOUT_ID" };
                    var odp = pb1.SQL_Select(user, g, idurzadzenia, zaptodaj, odczytaj);
                    try
                    {
                        // If SQL_Select returns no element, odp[0] throws, the exception is logged
                        // under "(1029c)", and the caller gets "Błąd".
                        pb1.dologuIU(user, g, idurzadzenia, odp[0]);
#pragma warning disable CS8603 // Possible null reference return.
                        return odp[0];
#pragma warning restore CS8603 // Possible null reference return.
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029c):" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                        return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                    }

                }
                else
                {

                    return wyniktwworz;
                }


            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }


        //22-12-2024
        //dodaj pozycję
        [WebMethod]
        public String Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc,
                                              string GrupaProd,  string konh_naz_skrot, string konh_naz_skrot_pozycji, string tryb)
        {
            // Forwards one position to zmm after fixing the work day and resolving the
            // pseudo-table ZWROTY. The work day is today, or tomorrow from hour hourgraniczna on;
            // a call at 21:05 therefore books under the next day's date.
            DateTime dzienpracy;
            dzienpracy = DateTime.Today.Date;

            if (DateTime.Now.Hour >= hourgraniczna)
            {
                dzienpracy = DateTime.Today.Date.AddDays(1);
            }

            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(DDOUT_ID):" + ZwrotId);
            // The label in this log line is whatever pb1.Pskr() returns, not a fixed text.
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(" + pb1.Pskr() + "):" + naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(ILOSC):" + Ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(konh_naz_skrot):" + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(konh_naz_skrot_pozycji):" + konh_naz_skrot_pozycji);
            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(Tablica):" + Tablica);

            // ZWROTY is resolved only when a contractor short name is given: the answer "KS"
            // selects DOK_PW and any other answer DOK_DZ. Without a contractor, Tablica reaches
            // zmm still as "ZWROTY".
            if (Tablica.Equals("ZWROTY"))
            {
                if (!konh_naz_skrot.Equals(""))
                {
                    if (zms.SYS_katoteka_kontrahenta(user, g, idurzadzenia, konh_naz_skrot).Equals("KS"))
                    {
                        Tablica = "DOK_PW";
                    }
                    else
                    {
                        Tablica = "DOK_DZ";
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_naz_skrot(Tablica):" + Tablica);
                }
            } 



            // Ilosc is passed twice, once in its own slot and again after GrupaProd, and five
            // empty strings fill the slots between it and konh_naz_skrot. zmm's answer is returned
            // as it stands.
            return zmm.wew_Dodaj_Pozycje_naz_skrot_bezilzważona( user, g, idurzadzenia,  Tablica,  ZwrotId,  naz_skrot,  Ilosc,  "","","","","", konh_naz_skrot , dzienpracy, GrupaProd, Ilosc, konh_naz_skrot_pozycji, tryb);
        }

        /// <summary>
        /// Checks a login by passing user, g, stanowisko and Password to zms with the fixed literal
        /// "ActEMpMw" last. idurzadzenia is not forwarded. SYS_CzyLogowanieOk makes exactly the
        /// same call.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOkaxMag(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMpMw");
        }



        /// <summary>
        /// Lists the names of routes with ID_KierTr below 0 and active = -1 that have a positive
        /// ordered quantity on the work day. Only the shift column chosen by kurs counts, and only
        /// orders whose driver column for that shift points at the route.
        /// </summary>
        [WebMethod]
        public string Wypisz_kierowcy_konh_skrot(string user, string g, string idurzadzenia,  string kurs)
        {
            DateTime dzienpracy;
            string sqlcmd;
            string[] odczytaj;
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }


                dzienpracy = DateTime.Today.Date;

                if (DateTime.Now.Hour >= hourgraniczna)
                {
                    dzienpracy = DateTime.Today.Date.AddDays(1);
                }

                // Only the digits of kurs are kept and appended to column names. So "2" reads
                // ilosc2 and kier_id2, "k2a" also gives "2", and an empty or null kurs reads the
                // plain ilosc and kier_id columns.
                string kursKolumna = new string((kurs ?? "").Where(c => c >= '0' && c <= '9').ToArray());

                sqlcmd = @"Select t.[nazwa_trasy] from S_trasyzam as t WHERE t.ID_KierTr<0 and t.active=-1 ";


                // The correlated sum is wrapped in isnull(...,0) and compared with 0 when the
                // clause is closed below. A route with no matching order lines sums to NULL,
                // becomes 0 and is left out.
                sqlcmd = sqlcmd  + $" and  isnull((select sum(dzz.ilosc{kursKolumna})"
                                 + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id"

                                 + " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id"
                                 + $" where dzk.kier_id{kursKolumna}= t.ID_KierTr"
                                 + $" and dzz.ilosc{kursKolumna}>0"
                                 + " and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, @"Dz.DATA", dzienpracy.Date);


            // Closes the isnull wrapper and requires the total to be above zero, so zero or
            // negative totals also drop the route.
            sqlcmd = sqlcmd + " ),0)>0";
                
                odczytaj = new[] { "nazwa_trasy" };

#pragma warning disable CS8603 // Possible null reference return.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sqlcmd, odczytaj);
#pragma warning restore CS8603 // Possible null reference return.
            }
            catch (Exception e)
            {
                // Failures, including those from Dat or the select, are logged with the full
                // exception text and answered with "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_kierowcy_konh_skrot:" + e.ToString());

#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }

        /// <summary>
        /// Lists contractors that have ordered quantity in the kurs column on the work day and
        /// whose order's driver column for that shift is the given route. Each entry is the short
        /// name followed by two '0'/'1' flags, joined with ' ~~ '.
        /// </summary>
        [WebMethod]
        public string Wypisz_odbiorcy_konh_skrot(string user, string g, string idurzadzenia, string kurs, string trasa, string Sklep, string Magazyn, string GrupaProd)
        {
            DateTime dzienpracy;
            string selkto;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }

                dzienpracy = DateTime.Today.Date;

                if (DateTime.Now.Hour >= hourgraniczna)
                {
                    dzienpracy = DateTime.Today.Date.AddDays(1);
                }

                // Same digit filtering as in Wypisz_kierowcy_konh_skrot: "2" reads ilosc2 and
                // kier_id2, and an empty kurs reads ilosc and kier_id.
                string kursKolumna = new string((kurs ?? "").Where(c => c >= '0' && c <= '9').ToArray());

                string warunki;
                // warunki narrows dok_mp rows by route name, shift, store, product group and
                // warehouse. The group id comes from the fixed literal "P2", not from GrupaProd.
                warunki = string.Format(@"and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(trasa) + "' and dd.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'");
                warunki = warunki + " and dd.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                warunki = warunki + " and dd.ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany("P2"));
                warunki = warunki + " and dd.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));



                selkto = "Select DISTINCT t.konh_naz_skrot ";
                selkto = selkto + "+' ~~ '+" + System.Environment.NewLine;
                // First flag: '1' when any dok_mp line for this contractor matches warunki on the
                // work day, otherwise '0' through isnull.
                selkto = selkto + "isnull((select top 1 '1' FROM [dok_mp_zawart] as ddz inner join dok_mp as dd on dd.ddout_id=ddz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=dd.id_trasy where 1=1 ";
                selkto = selkto + warunki;
                selkto = selkto + " and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "dD.ddout_data_wyst", dzienpracy.Date);
                selkto = selkto + " and dd.konh_id=dz.konh_id";
                selkto = selkto + " ),'0')" + System.Environment.NewLine;
                selkto = selkto + "+' ~~ '+" ;
                // Second flag: '1' when such a line also has zdata_operacji different from
                // zdata_utworzenia. A contractor with only unchanged lines reads "ABC ~~ 1 ~~ 0",
                // and one with no lines "ABC ~~ 0 ~~ 0".
                selkto = selkto + "isnull((select top 1 '1' FROM [dok_mp_zawart] as ddz inner join dok_mp as dd on dd.ddout_id=ddz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=dd.id_trasy where 1=1 ";
                selkto = selkto + warunki;
                selkto = selkto + " and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "dD.ddout_data_wyst", dzienpracy.Date);
                selkto = selkto + " and ddz.zdata_operacji<>ddz.zdata_utworzenia";
                selkto = selkto + " and dd.konh_id=dz.konh_id";
                selkto = selkto + " ),'0')";
                selkto = selkto + " as opis" + System.Environment.NewLine;



                // Both flag subqueries refer to this row through dd.konh_id=dz.konh_id, so each
                // flag belongs to the contractor of the order being listed.
                selkto = selkto + " from [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id = dzz.zam_id inner join kontrahenci as  t on dz.konh_id=t.konh_id";

                selkto = selkto + " left join [dok_zam_kierowcy] as dzk on dz.zam_id = dzk.zam_id" + System.Environment.NewLine;
                selkto = selkto + " where dzz.ilosc"+kursKolumna+ ">0";
                // The route must exist with ID_KierTr below 0 and be the driver id stored in the
                // order's column for the chosen shift. With no such route, the top 1 subquery is
                // NULL, the comparison with 1 is not true, and the row is dropped.
                selkto = selkto + " and (Select top 1 1 from S_trasyzam as t WHERE t.ID_KierTr<0 and t.ID_KierTr=dzk.kier_id" + kursKolumna + " and t.[nazwa_trasy]='" + zmr.ReplaceAmrykany(trasa) + "')" + "=1";
                selkto = selkto + " and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "Dz.DATA", dzienpracy.Date) + System.Environment.NewLine;
                // DISTINCT removes duplicates from several order lines of the same contractor, and
                // sorting by opis orders the list by short name first.
                selkto = selkto + " order by opis";
                var odczytaj = new[] {"opis" };

#pragma warning disable CS8603 // Possible null reference return.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, selkto, odczytaj);
#pragma warning restore CS8603 // Possible null reference return.
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_odbiorcy_konh_skrot:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }


        /// <summary>
        /// Builds one line per product of the given Rodzaj for the work day. Each line shows
        /// quantities issued (wyd), received (prz), returned net of shortages (kie), the product
        /// group, and whether any receipt line was modified. tryb decides which products are
        /// listed.
        /// </summary>
        [WebMethod]
        public string WydaiaPrzyjeciaMWMP(string user, string g, string idurzadzenia, string kier_skrot, string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs, string tryb, string GrupaProdDZ, string Konh_naz_skrot, string konh_naz_skrot_pozycji)
        {
            DateTime dzienpracy;
            DateTime dzienpracyS;
            string warunki;
            string warunkibb1;
            string warunkibb3;
            var odczytaj = new[] { "opis" };
            string warunkip;
            string warunkid;
            string warunkit;
            string selprod;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP"))
                {
                    return "Błąd";
                }

                pb1.dologuIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP:tryb" + tryb);

                // Work day: today, or tomorrow from hour hourgraniczna on. Every Dat call below
                // uses it as its date.
                dzienpracy = DateTime.Today.Date;

                if (DateTime.Now.Hour >= hourgraniczna)
                {
                    dzienpracy = DateTime.Today.Date.AddDays(1);
                }

                // Start of the 60-day window used only by tryb "P2". It counts back from today,
                // not from the work day, so after hourgraniczna the window runs from 60 days
                // before today up to tomorrow.
                dzienpracyS = DateTime.Today.Date.AddDays(-60);




                // Condition sets built once and pasted into many subqueries. warunki has route,
                // shift, store, group and warehouse; warunkip drops the group; warunkid keeps only
                // store and warehouse; warunkit has route, store and warehouse, without the shift.
                warunki = string.Format(@" and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "' and d.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'");
                warunki = warunki + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                warunki = warunki + " and d.ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProd));
                warunki = warunki + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));

               
                warunkip = string.Format(@" and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "' and d.zmiany_nr ='" + zmr.ReplaceAmrykany(kurs) + "'");
                warunkip = warunkip + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                warunkip = warunkip + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));


                warunkid = " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));

                warunkid = warunkid + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));


                warunkit = " and k.nazwa_trasy= '" + zmr.ReplaceAmrykany(kier_skrot) + "'";
                warunkit = warunkit + " and d.id_sklepu=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Sklep));
                warunkit = warunkit + " and d.MAGAZYN_ID=" + zms.SYS_MagID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Magazyn));



                // The contractor name and the numbered progress markers below go through
                // dologuBłądIU even when nothing failed.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" + Konh_naz_skrot);
                // warunkibb1 always ties documents to the contractor Konh_naz_skrot. It is used
                // only in the dok_dz and dok_pw subqueries.
                warunkibb1 = "d.konh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Konh_naz_skrot));
                warunkibb3 = "";
                // warunkibb3 filters the remaining subqueries. Without a position contractor it
                // matches the document contractor d.konh_id; otherwise it matches dz.zkonh_id on
                // each position line.
                if (konh_naz_skrot_pozycji.Equals(""))
                {

                    warunkibb3 = "d.konh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(Konh_naz_skrot));
                }
                else
                {

                    warunkibb3 = "dz.zkonh_id=" + zms.SYS_KID(user, g, idurzadzenia, zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                }

                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" + warunkibb3);
                // In the query that follows, prz is the dok_mp total under warunki and warunkibb3,
                // or '' when there is none. przmod becomes 1 when any such line has zdata_operacji
                // unlike zdata_utworzenia, and the outer case turns it into '0' or '1' for the
                // text.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:3");


                // wyd adds dok_dd and dok_rw quantities and subtracts the shortages
                // (zddout_ilosc_braki) booked on dok_dz and dok_pw. kie sums quantity minus
                // shortage on dok_dz and dok_pw. Example: dd 10, rw 2, a dz shortage of 1 and no
                // pw give wyd 11.000, and a dz line of 4 with shortage 1 gives kie 3.000. Each
                // isnull makes missing sums count as 0, and the cast to decimal(19,3) always shows
                // three decimals.
                selprod = @"
                    Select prod_naz_skrot +' ~~ ' +prod_nazwa_id + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz + '~~kier:~~ ' + kie + '~~grupa:~~ ' + grupa + '~~modyfikowano:~~ ' + (case when przmod=0 then '0' else '1' end)   as opis                      
                From
                (Select top 99999 
                p.prod_naz_skrot 
                ,p.prod_nazwa_id
                ,p.prod_numer_id
                ,replace(CAST(isnull(
                (select sum(dz.zddout_ilosc)  as Ilosc FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                  " + warunkip + @"
                  and " + warunkibb3 + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                ),0)
                +isnull(
                (select sum(dz.zddout_ilosc)  as Ilosc FROM [dok_rw_zawart] as dz inner join dok_rw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                  " + warunkip + @"
                  and " + warunkibb3 + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                ),0) 
                -isnull(
                (select sum(dz.zddout_ilosc_braki) as Ilosc FROM [dok_dz_zawart] as dz inner join dok_dz as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + warunkip + @"
                and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                and " + warunkibb1 + @"
                )
                ,0)
                -isnull(
                (select sum(dz.zddout_ilosc_braki) as Ilosc FROM [dok_pw_zawart] as dz inner join dok_pw as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + warunkip + @"
                and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                and " + warunkibb1 + @"
                )
                ,0)
                 AS decimal(19,3)),'.','.') 
                as wyd
                ,isnull(
                (select replace(CAST(sum(dz.zddout_ilosc) AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id  
                  " + warunki + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                  and " + warunkibb3 + @"
                  )
                ,'') as prz
                ,isnull(
                (select top 1 '1' FROM [dok_mp_zawart] as dz inner join dok_mp as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + warunki + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                    and dz.zdata_operacji<>dz.zdata_utworzenia
                    and " + warunkibb3 + @"
                 )
                ,0) as przmod
                ,replace(CAST(
                    isnull(
                    (select sum(dz.zddout_ilosc-dz.zddout_ilosc_braki) as Ilosc FROM [dok_dz_zawart] as dz inner join dok_dz as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + warunkip + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                    and " + warunkibb1 + @"
                    )
                   ,0)
                    +isnull(
                    (select sum(dz.zddout_ilosc-dz.zddout_ilosc_braki)  as Ilosc FROM [dok_pw_zawart] as dz inner join dok_pw as d on d.ddout_id=dz.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                    " + warunkip + @"
                    and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, "D.ddout_data_wyst", dzienpracy.Date) + @"
                    and " + warunkibb1 + @"
                    )
                    ,0)
                AS decimal(19,3)),'.','.')
                as kie 
                ,p.grupa
                from Produkty as P ";


                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:4");
                // Lists only active products (prod_on not 0) of the requested Rodzaj. Of the six
                // format arguments, only {1} (rodzaj) appears in the text.
                selprod = selprod + string.Format(@" Where p.prod_on<>0 
                            and p.Rodzaj='{1}'",
                            zmr.ReplaceAmrykany(kier_skrot),
                            zmr.ReplaceAmrykany(rodzaj),
                            zmr.ReplaceAmrykany(Magazyn), 
                            zmr.ReplaceAmrykany(Sklep),
                            zmr.ReplaceAmrykany(GrupaProd),
                            zmr.ReplaceAmrykany(kurs));
                
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:4a");
                // tryb "1": keep only products with a nonzero dok_mp total under warunki and
                // warunkibb3 on the work day.
                if (tryb.Equals("1"))
                {
                    selprod = selprod + " AND (";
                    selprod = selprod + @"isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + warunki + @"
                and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, @"D.ddout_data_wyst", dzienpracy.Date) + @"
                and " + warunkibb3 + @"
                ),0)<>0";

                    selprod = selprod + " )";
                }
                else if (tryb.Equals("2"))
                {
                    // tryb "2" widens the list to any of: a nonzero dok_mp total, a nonzero dok_dd
                    // or dok_rw quantity, or a nonzero dok_dd ilosc_na_magazyn. The last three use
                    // warunkit, so movements from any shift of the route count.
                    selprod = selprod + " AND (";
                    selprod = selprod + @"isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + warunki + @"
                and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, @"D.ddout_data_wyst", dzienpracy.Date) + @"
                and " + warunkibb3 + @"
                ),0)<>0";


                    selprod = selprod + @" or isnull((select sum(dz.zddout_ilosc) FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where 
                                dz.prod_id=p.Prod_id  
                " + warunkit + @"
                and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, @"D.ddout_data_wyst", dzienpracy.Date) + @"
                and " + warunkibb3 + @"
                  ),0)<>0";


                    selprod = selprod + @" or isnull((select sum(dz.zddout_ilosc) FROM [dok_rw_zawart] as dz inner join dok_rw as d on dz.ddout_id=d.ddout_id inner join          s_trasyzam as K on K.ID_KierTr=d.id_trasy where
                                dz.prod_id=p.Prod_id  
                " + warunkit + @"
                and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, @"D.ddout_data_wyst", dzienpracy.Date) + @"
                and " + warunkibb3 + @"
                  ),0)<>0";


                    selprod = selprod + @" or isnull((select sum(dz.ilosc_na_magazyn) FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join      s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id 
                " + warunkit + @"
                  and " + zmr.Dat(user, g, idurzadzenia, dzienpracy.Date, @"D.ddout_data_wyst", dzienpracy.Date) + @"
                  and " + warunkibb3 + @"
                  ),0)<>0";
                    selprod = selprod + " )";


                }
                else if (tryb.Equals(""))
                {
                    // Empty tryb: list products whose own ID_GRPROD equals the id returned for
                    // GrupaProd, whether or not they moved.
                    selprod = selprod + " and ID_GRPROD=" + zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(GrupaProd));
                }
                else if (tryb.Equals("P2"))
                {

                    // tryb "P2": products with a nonzero dok_dd or dok_rw quantity for this store
                    // and warehouse, on any route or shift, dated from dzienpracyS to the work
                    // day. Any tryb value not handled here adds no condition, so every active
                    // product of the Rodzaj is listed.
                    selprod = selprod + " and (";
                    selprod = selprod + " isnull((select sum(dz.zddout_ilosc) FROM [dok_dd_zawart] as dz inner join dok_dd as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id ";
                    selprod = selprod + warunkid;
                    selprod = selprod + " and " + zmr.Dat(user, g, idurzadzenia, dzienpracyS.Date, @"D.ddout_data_wyst", dzienpracy.Date);
                    selprod = selprod + " and " + warunkibb3;
                    selprod = selprod + " ),0)<>0";

                    selprod = selprod + " or ";
                    selprod = selprod + " isnull((select sum(dz.zddout_ilosc) FROM [dok_rw_zawart] as dz inner join dok_rw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id ";
                    selprod = selprod + warunkid;
                    selprod = selprod + " and " + zmr.Dat(user, g, idurzadzenia, dzienpracyS.Date, @"D.ddout_data_wyst", dzienpracy.Date);
                    selprod = selprod + " and " + warunkibb3;
                    selprod = selprod + " ),0)<>0";



                    selprod = selprod + " )";
                }

                pb1.dologuIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP:5");

                // Closes the derived table ttt. Its top 99999 caps it at that many products, and
                // the outer query sorts the lines by prod_numer_id. The format arguments are not
                // referenced in this text.
                selprod = selprod + String.Format(@" group by p.prod_numer_id,p.prod_naz_skrot,p.prod_id,p.prod_nazwa_id,p.grupa) as ttt
                        order by prod_numer_id",
                            zmr.ReplaceAmrykany(kier_skrot),
                            zmr.ReplaceAmrykany(rodzaj),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(Sklep),
                            zmr.ReplaceAmrykany(GrupaProd),
                            zmr.ReplaceAmrykany(kurs));



                var odczytajs = odczytaj;

                try
                {
#pragma warning disable CS8603 // Possible null reference return.
                    // A failure of the final query is answered with "Błąd" without logging.
                    // Failures while building the text reach the outer catch, which logs them.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, selprod, odczytajs);
#pragma warning restore CS8603 // Possible null reference return.
                }
                catch
                {
#pragma warning disable CS8603 // Possible null reference return.
                    return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }


        /// <summary>
        /// Lists products of the given Rodzaj with basket figures for a route, warehouse and store.
        /// stan is this year's dok_mw total minus the dok_mp total over all shifts; wyd and prz are
        /// today's dok_mw and dok_mp totals for the shift. The token is checked under the name of
        /// WydaiaPrzyjeciaMWMP, and dates come from getdate(), so hourgraniczna has no effect here.
        /// </summary>
        [WebMethod]
        public string WydaiaPrzyjeciaMWMPKosze(string user, string g, string idurzadzenia, string kier_skrot, string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs, string tryb)
        {   
            string warunki;
            string selprod;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP"))
                {
                    return "Błąd";
                }

                // Ties each document's product group to the product's own group. The condition
                // fills {4} in every subquery below.
                warunki = " and d.id_grprod=p.id_grprod";
                


                // Placeholders: {0} route, {2} warehouse, {3} store, {4} warunki, {5} shift.
                // Example: 50 issued and 35 received this year give stan 15.000, and stan reads
                // 0.000 when neither exists. wyd and prz are '' when nothing moved today for the
                // shift.
                selprod = string.Format(@"Select prod_naz_skrot +' ~~ ' +prod_nazwa_id + '~~stan:~~ ' + stan + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz  as opis 
                        From
                        (Select top 99999 p.prod_naz_skrot ,p.prod_nazwa_id,p.prod_numer_id
                        ,replace(CAST(   (isnull((select sum(dz.zddout_ilosc)  FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                         and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                         {4} 
                         and year(ddout_data_wyst)=year(getdate())),0)
                                         -isnull((select sum(dz.zddout_ilosc)  FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                                         {4} 
                                         and year(ddout_data_wyst)=year(getdate())),0)) AS decimal(19,3)),'.','.') as stan
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                        {4} 
                        and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())),'') as wyd
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                         {4}
                         and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())),'') as prz
                        from Produkty as P ",
                            zmr.ReplaceAmrykany(kier_skrot),
                            zmr.ReplaceAmrykany(rodzaj),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(Sklep),
                            warunki,
                            zmr.ReplaceAmrykany(kurs));

                // Only active products (prod_on not 0) of the requested Rodzaj are considered; of
                // the arguments, only {1} is referenced.
                selprod = selprod + string.Format(@"Where p.prod_on<>0 
                            and p.Rodzaj='{1}' 
                            ",
                            zmr.ReplaceAmrykany(kier_skrot),
                            zmr.ReplaceAmrykany(rodzaj),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(Sklep),
                            zmr.ReplaceAmrykany(GrupaProd),
                            zmr.ReplaceAmrykany(kurs));


                

                // With empty tryb, only products with a nonzero dok_mw or dok_mp total this year
                // for the shift are kept. Every other tryb value lists all active products of the
                // Rodzaj.
                if (tryb.Equals(""))
                {
                    selprod = selprod + string.Format(@" and (
                                 isnull((select sum(dz.zddout_ilosc) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                                  {4} and year(ddout_data_wyst)=year(getdate()) ),0)<>0
                                 or isnull((select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join s_trasyzam as K on K.ID_KierTr=d.id_trasy where dz.prod_id=p.Prod_id and k.nazwa_trasy= '{0}' and zmiany_nr='{5}' and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  {4} and year(ddout_data_wyst)=year(getdate()) ),0)<>0
                                )",
                            zmr.ReplaceAmrykany(kier_skrot),
                            zmr.ReplaceAmrykany(rodzaj),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(Sklep),
                            warunki,
                            zmr.ReplaceAmrykany(kurs));
                }



                // p.id_grprod has to be in the group by because warunki refers to it inside the
                // correlated subqueries, just as p.prod_id is needed for the product match.
                selprod = selprod + string.Format(@"group by p.prod_numer_id,p.prod_naz_skrot,p.prod_id,p.prod_nazwa_id,p.id_grprod) as ttt
                        order by ttt.prod_numer_id",
                            zmr.ReplaceAmrykany(kier_skrot),
                            zmr.ReplaceAmrykany(rodzaj),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(Sklep),
                            zmr.ReplaceAmrykany(GrupaProd),
                            zmr.ReplaceAmrykany(kurs));

               
                var odczytaj = new[] { "opis" };

                try
                {
#pragma warning disable CS8603 // Possible null reference return.
                    // As in WydaiaPrzyjeciaMWMP, a failing final query answers "Błąd" without a
                    // log entry.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, selprod, odczytaj);
#pragma warning restore CS8603 // Possible null reference return.
                }
                catch
                {
#pragma warning disable CS8603 // Possible null reference return.
                    return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMPKosze:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }


        //22-12-2024
        //dodaj dokument
        [WebMethod]
        public string Dodaj_DOK_trasa(string user, string g, string idurzadzenia, string Tablica, string trasa, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs, string mwp_id, string konh_naz_skrot)
        {
            // Same as Dodaj_DOK_trasa2 with an empty product short name, so GrupaProd is used
            // exactly as passed.
            return Dodaj_DOK_trasa2(user, g, idurzadzenia, Tablica, trasa, Magazyn, Sklep, GrupaProd, Status, kurs, mwp_id, konh_naz_skrot, "");
        }


        //22-12-2024
        //dodaj dokument 2
        [WebMethod]
        public string Dodaj_DOK_trasa2(string user, string g, string idurzadzenia, string Tablica, string trasa, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs, string mwp_id, string konh_naz_skrot, string prod_naz_skrot)
        {
            // Returns the DDOUT_ID of today's matching route document in Tablica, and creates the
            // header first when none exists. The token is checked under the name "Dodaj_DOK_trasa"
            // for both entry points.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_trasa"))
            {
                return "Błąd";
            }
            // Tablica is used as a table name in the SQL, so only letters, digits and underscores
            // pass, and an empty name is refused.
            if (!System.Text.RegularExpressions.Regex.IsMatch(Tablica, @"^\w+$"))
            {
                return "Błąd";
            }

            pb1.dologuIU(user, g, idurzadzenia, "kurs:" + kurs);
            pb1.dologuIU(user, g, idurzadzenia, "Status:" + Status);
            pb1.dologuIU(user, g, idurzadzenia, "GrupaProd:" + GrupaProd);
            pb1.dologuIU(user, g, idurzadzenia, "Sklep:" + Sklep);
            pb1.dologuIU(user, g, idurzadzenia, "Tablica:" + Tablica);
            pb1.dologuIU(user, g, idurzadzenia, "konh_naz_skrot:" + konh_naz_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "prod_naz_skrot:" + prod_naz_skrot);


            string prod_id;
            string bambus_id;




            // A product short name overrides GrupaProd: zms maps it to a product id, that id to a
            // group id, and the group id to the group name used in every lookup below.
            if (!prod_naz_skrot.Equals("") )
            {
                prod_id = zms.SYS_PID(user, g, idurzadzenia, prod_naz_skrot);
                bambus_id = zms.SYS_ProdGrProdID(user, g, idurzadzenia, prod_id);
                GrupaProd = zms.SYS_IDGrProd(user, g, idurzadzenia, bambus_id);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_trasa_pid(GrupaProd-pid):" + GrupaProd);
            }


            // ZWROTY becomes DOK_PW for contractors whose check answers "KS" and DOK_DZ otherwise.
            // Without a contractor, the literal "ZWROTY" stays and is used as the table name.
            if (Tablica.Equals("ZWROTY"))
            {
                if (!konh_naz_skrot.Equals(""))
                {


                    if (zms.SYS_katoteka_kontrahenta(user, g, idurzadzenia, konh_naz_skrot).Equals("KS"))
                    {
                        Tablica = "DOK_PW";
                    }
                    else
                    {
                        Tablica = "DOK_DZ";
                    }

                }



            }

            pb1.dologuIU(user, g, idurzadzenia, "Tablica:" + Tablica);

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "trasa:" + trasa);
                // Empty Status becomes 1. It is stored quoted in STATUS_ID.
                if (Status.Equals(""))
                {
                    Status = "1";
                }


                pb1.dologuIU(user, g, idurzadzenia, "Magazyn:" + Magazyn);

                string[] odczytaj;

                //kier_id
                string filtrkier = "0";
                
                // filtrkier holds the driver id for the new header and stays "0" without a route.
                // With a route, the newest trasy_dni row for that route and product group is read
                // from the kier_id column for the shift digits, so kurs "3" reads kier_id3.
                if (!trasa.Equals("")){
                    string sqlcmdkier;

                    sqlcmdkier = string.Format(@" select top 1 [kier_id{2}] as kier FROM [trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0) and  ID_GRPROD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{1}'),0) ", zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(GrupaProd), new string((kurs ?? "").Where(c => c >= '0' && c <= '9').ToArray()));
                    sqlcmdkier = sqlcmdkier + "order by data desc";
                    odczytaj = new[] { "kier" };
                    string[] odp =  pb1.SQL_Select(user, g, idurzadzenia, sqlcmdkier, odczytaj);

                    try
                    {
                        // A "Błąd" answer from the query aborts the call, and an empty value
                        // counts as 0.
                        if (odp[0].Equals("Błąd"))
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id");
                            return "Błąd";
                        }
                        else
                        {

                            filtrkier = odp[0];
                            if (filtrkier.Equals("")) { filtrkier = "0"; }
                            // When the group-specific row gives 0 or nothing, the newest trasy_dni
                            // row stored with ID_GRPROD 0 for the route is tried. Its value, or 0
                            // when empty, becomes filtrkier.
                            if (filtrkier.Equals("0"))
                            {
                                string sqlcmdkiers;
                                string[] odczytajs;
                                string[] odps;
                                string filtrkiers;

                                sqlcmdkiers = string.Format(@" select top 1 [kier_id{2}] as kier FROM [trasy_dni]  where id_trasy=isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{0}'),0) and  ID_GRPROD=0 order by data desc", zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(GrupaProd), new string((kurs ?? "").Where(c => c >= '0' && c <= '9').ToArray()));
                                odczytajs = new[] { "kier" };
                                odps = pb1.SQL_Select(user, g, idurzadzenia, sqlcmdkiers, odczytajs);
                                try
                                {
                                    if (odps[0].Equals("Błąd"))
                                    {
                                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id");
#pragma warning disable CS8603 // Possible null reference return.
                                        return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                                    }
                                    else
                                    {

                                        filtrkiers = odps[0];
                                        if (filtrkiers.Equals("")) { filtrkiers = "0"; }
                                        filtrkier = filtrkiers;
                                    }
                                }
                                catch (Exception e)
                                {
                                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id:"+e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                                    return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // If reading an element throws, for example because the select returned
                        // none, the exception is logged and the caller gets "Błąd".
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_Dodaj_DOK_konh_naz_skrot - Bład w zapytaniu odczyt kier_id:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                        return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
                    }


                }


                //znajdz dokument
                string sqlcmd = @"SELECT top 1 DDOUT_ID FROM {3} 
                            where id_trasy=isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='{0}'),0) 
                            and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                            and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                            and  zmiany_nr='{9}'
                            ";

                // Looks for a header already created today (server date) in Tablica for the same
                // route, warehouse, store, group and shift. Only {0}, {3}, {6}, {7}, {9} and {10}
                // appear in the template; string.Format ignores the other arguments.
                string sqlcmd1 = string.Format(sqlcmd, zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(DateTime.Now.Month.ToString()), zmr.ReplaceAmrykany(DateTime.Now.Year.ToString()), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(mwp_id));

                // mwp_id and the contractor narrow the search only when given. An unparsable
                // mwp_id throws, and the outer catch returns "Błąd".
                if (!mwp_id.Equals(""))
                {
                    sqlcmd1 = sqlcmd1 + string.Format(" and mwp_id={0} ", long.Parse(mwp_id));
                }

                if (!konh_naz_skrot.Equals(""))
                {
                    sqlcmd1 = sqlcmd1 + string.Format("and konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(konh_naz_skrot));
                }

                sqlcmd1 = sqlcmd1 + "order by DDOUT_ID desc";
                odczytaj = new[] { "DDOUT_ID" };
                string[] sln = pb1.SQL_Select(user, g, idurzadzenia, sqlcmd1, odczytaj);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, sln[0]);
                    // An existing document is returned instead of inserting a new one. A value
                    // that varlong does not turn into a positive number, or a missing element,
                    // falls through to creating a new header.
                    if (zmr.varlong(sln[0]) > 0) { 
#pragma warning disable CS8603 // Possible null reference return.
                        return sln[0]; 
#pragma warning restore CS8603 // Possible null reference return.
                    }
                }
                catch
                {
                }

                



                string zapytdodaj = "";
                // By default konh_id receives the driver id found above. A contractor short name
                // replaces it with a subquery on KONTRAHENCI, which gives 0 when no contractor
                // matches.
                string konh_id = filtrkier;

                if (!konh_naz_skrot.Equals(""))
                {
                    konh_id = string.Format("isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(konh_naz_skrot));
                }

                // The column list and the values are built in matching order: fourteen columns,
                // plus mwp_id when mwp_id is given. The two optional mwp_id additions must stay
                // paired, or the column and value counts differ.
                zapytdodaj = @"
                                    Insert into [{3}](konh_id,DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_trasy,Kier_ID,STATUS_ID,MAGAZYN_ID,ID_GRPROD,DDOUT_NUMER,num_ndok,FAKOUT_WYST,zmiany_nr,id_sklepu,smz_id
                                    ";


                zapytdodaj = string.Format(zapytdodaj, zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(DateTime.Now.Month.ToString()), zmr.ReplaceAmrykany(DateTime.Now.Year.ToString()), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(mwp_id),konh_id);

                //mwp_id
                if (!mwp_id.Equals(""))
                {
                    zapytdodaj = zapytdodaj + string.Format(@",mwp_id");
                }

                zapytdodaj = zapytdodaj + string.Format(@")");


                // num_ndok is one more than the year's highest for this table, warehouse, group
                // and smz_id; smz_id comes from S_RODZAJ_MWP by mwp_id (0 if none). DDOUT_NUMER
                // adds month, year, the Magazyn2 part, "/" plus the group when given, and "/" plus
                // nag_mp when a numbering scheme is linked. Example: max 6, month 5, Magazyn2 "M",
                // group "P1" and no scheme give "7/5/<year>M/P1".
                string zapytwartosci = @"
                                    Values(
                                    {12}
                                    ,getdate()
                                    ,getdate()
                                    ,isnull((select top 1 ID_KierTr from [S_trasyzam] as kie where [NAZWA_TRASY]='{0}'),0) 
                                    ,{13}
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                    ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                                    ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0) and  smz_id=isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0)),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'+(case when '{6}'='' then '' else '/'+'{6}' end)+isnull((select top 1 '/'+nag_mp from S_SPOSOB_NUMERACJI as sm inner join S_RODZAJ_MWP as rm on sm.sm_id=rm.sm_id and rm.ID_MWP='{11}'),'')
                                    ,isnull((select max(num_ndok) from {3} as d where year(d.ddout_data_wyst)={2} and d.magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)  and d.id_grprod=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0) and  d.smz_id=isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0)),0)+1
                                    ,'{8}'
                                    ,'{9}'
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0) 
                                    ,isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0) 
                                    ";


                 // {12} is konh_id and {13} filtrkier, both inserted unquoted. Slots {0} to {11}
                 // take the same arguments in the same order as the search query.
                 zapytdodaj = zapytdodaj + string.Format(zapytwartosci, zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(DateTime.Now.Month.ToString()), zmr.ReplaceAmrykany(DateTime.Now.Year.ToString()), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(mwp_id),konh_id,filtrkier);

                //mwp_id
                if (!mwp_id.Equals(""))
                {
                    // The parsed number closes the value list in the same position as the mwp_id
                    // column added to the column list.
                    zapytdodaj = zapytdodaj + string.Format(",{0}" , long.Parse(mwp_id));
                }

                zapytdodaj = zapytdodaj + string.Format(")");


                string wyniktwworz = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytdodaj);
                if (wyniktwworz.Equals("wykonano"))
                {
                    // As in Dodaj_DOK, the new id is read back as the table's highest DDOUT_ID
                    // after the insert.
                    string zaptodaj = string.Format("SELECT top 1 DDOUT_ID FROM [{0}] order by DDOUT_ID desc", Tablica.Replace("]", "]]"));
                    var odczytajs = new[] { "DDOUT_ID" };
                    var odps = pb1.SQL_Select(user, g, idurzadzenia, zaptodaj, odczytajs);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, odps[0]);
#pragma warning disable CS8603 // Possible null reference return.
                        return odps[0];
#pragma warning restore CS8603 // Possible null reference return.
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029j):" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                        return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.

                    }

                }
                else
                {
#pragma warning disable CS8603 // Possible null reference return.
                    // When the insert does not answer "wykonano", that answer is returned to the
                    // caller unchanged.
                    return wyniktwworz;
#pragma warning restore CS8603 // Possible null reference return.
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }

        /// <summary>
        /// After the token check, answers with the fixed shift list "1#2#3#". Unlike
        /// Wypisz_rodzaje_dokumentow, it ends with a separator, which a split that removes empty
        /// entries ignores.
        /// </summary>
        [WebMethod]
        public string Magazyn_Wypisz_Kursy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Magazyn_Wypisz_Kursy"))
                {
                    return "Błąd";
                }

#pragma warning disable CS8603 // Possible null reference return.
                return "1#2#3#";
#pragma warning restore CS8603 // Possible null reference return.
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądMagazyn_Wypisz_Kursy:" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }

        /// <summary>
        /// Same call as SYS_CzyLogowanieOkaxMag: zms checks the login with the fixed literal
        /// "ActEMpMw", and idurzadzenia is not forwarded.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMpMw");
        }

        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                string nazwisko = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEMpMw");
                // An empty answer from zms is replaced with "!pusta!", so a logout that does not
                // throw never returns an empty string.
                if (nazwisko.Equals("")) { nazwisko = "!pusta!"; }
                return nazwisko;

            }
            catch (Exception e)
            {
                // A failing logout is logged with the exception text, and the caller gets "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" + e.ToString());
#pragma warning disable CS8603 // Possible null reference return.
                return "Błąd";
#pragma warning restore CS8603 // Possible null reference return.
            }
        }

        /// <summary>
        /// Delegates to zms with the fixed literal "ActEMpMw" in the last position, and returns its
        /// answer with no token check or exception handling here.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string token)
        {
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEMpMw");
        }
    }
}
