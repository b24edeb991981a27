/*
 * Three web methods let a device, after a token check, create a return document header and add or
 * change its lines by building SQL text from the request. mk_Dodaj_zwr finds or inserts a header
 * row in the table named by Tablica and returns its DDOUT_ID. The two line methods take that id as
 * ZwrotId and write into the matching "<Tablica>_zawart" table. They reuse an existing line for
 * the same product or append one numbered as the highest id_poz plus one. mk_Dodaj_zwr_pozycje
 * also copies prices from earlier documents of the same contractor, and it calls zmm helpers
 * before and after each write to book, withdraw and recount warehouse quantities. Every result,
 * including errors, comes back as a string: an id or a prefixed id on success, and "Błąd" or a
 * message otherwise.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    /// <summary>
    /// Summary description for ws_ekierowca
    /// </summary>
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the id of a header that matches warehouse, production group, contractor, issue
        /// date and document kind, and inserts one first if none exists. The same lookup query runs
        /// before and after the insert, so a repeated call with the same arguments returns the
        /// existing id and does not add a second header.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string GrupaProd, string BrakiNadwyzki, string dnizwr, string kier_skrot)
        {
            // When the token check fails, the method returns "Błąd" before it logs or queries
            // anything.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr") == false)
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr(kon_naz_skrot):" + kon_naz_skrot);
            try
            {
                // dnizwr is a day offset from today, used for both the lookup date and the
                // inserted dates; for example "-1" dates the header yesterday and "0" dates it
                // today.
                int dnizwr_ = 0;
                dnizwr_ = zmr.varlong(dnizwr);
                string broki_brak = "";
                string sql = "";
                string dod_b_w_nrdok = "";
                // The kind letter marks the document: an empty BrakiNadwyzki gives "Z" and any
                // other value gives "B". The letter is stored in numer_dok_wis and matched again
                // by the lookup below.
                if (BrakiNadwyzki.Equals(""))
                {
                    broki_brak = "Z";
                }
                else
                {
                    broki_brak = "B";
                }
                // With no suffix, the lookup compares only the first character of numer_dok_wis,
                // as in "substring(numer_dok_wis,1,1) = 'Z'". With a suffix such as "3", it would
                // require the exact value "Z3".
                if (dod_b_w_nrdok.Equals("") || dod_b_w_nrdok.Equals("0"))
                {
                    sql = " and substring(numer_dok_wis,1,1) = '" + broki_brak + "'";
                }
                else
                {
                    broki_brak = broki_brak + dod_b_w_nrdok;
                    sql = " and numer_dok_wis = '" + broki_brak + "'";
                }

                // Each name is turned into its id by a subquery that falls back to 0. An unknown
                // warehouse, group or contractor therefore matches only rows stored with id 0 and
                // does not raise an error. The table name has "]" doubled so it stays inside the
                // brackets. The date condition at {4} comes from zmr.Dat for the offset day on
                // t.ddout_data_wyst.
                string sql2 = String.Format(@"SELECT top 1 DDOUT_ID FROM [{0}]  as t
                    where 
                        magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    and {4}
                    {5}
                    ",
                    Tablica.Replace("]", "]]"),
                    zmr.ReplaceAmrykany(Magazyn),
                    zmr.ReplaceAmrykany(GrupaProd),
                    zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dnizwr_), "t.ddout_data_wyst", DateTime.Today.AddDays(dnizwr_)),
                    sql);
                string[] naglowki2 = new[] { "DDOUT_ID" };
                // sql2 is kept unchanged because it runs again after the insert to read back the
                // new id.
                string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, naglowki2);
                // Reading wynik2[0] can throw if the select returned nothing usable. The error is
                // only logged, and execution goes on to create a new header.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + wynik2[0]);
                    // A non-empty first value means a matching header already exists, and its id
                    // is returned as is.
                    if (!wynik2[0].Equals(""))
                    {
                        return wynik2[0];
                    }
                }
                catch (Exception ewd)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + ewd.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                //numer
                string numer_wew = zmr.numer_numndok(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")));
                // Both numbers come from zmr helpers that receive the same cleaned names plus a
                // flag. The flag is true only for the two listed NIP values. numer_wew2 later
                // fills DDOUT_NUMER and numer_wew fills num_ndok.
                string numer_wew2 = zmr.numer_str(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")));
                // STATUS_ID is written as "1", or as "0" when pb1.NIP equals one of the two listed
                // values.
                string do_rozliczonydokument = "1";
                if ((pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")))
                {
                    do_rozliczonydokument = "0";
                }
                string SQL4 = "";
                // Placeholders map by index: {0} contractor, {3} table, {5} status, {7} warehouse,
                // {8} user into FAKOUT_WYST, {9} group, {10} day offset, {11} driver, {12} and
                // {13} the two numbers written without quotes, and {14} the kind letter. Both
                // dates use the database's getdate() shifted by the offset, while the lookup date
                // uses DateTime.Today on the web server.
                string pole = @"
                            Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod,kier_id,numer_dok_wis) 
                            Values( 
                            DATEADD(day, {10}, getdate())
                            ,DATEADD(day, {10}, getdate())
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{13}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{9}'), 0)
                            ,isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{11}'),0)
                            ,'{14}'
                            )";
                SQL4 = String.Format(pole,
                    zmr.ReplaceAmrykany(kon_naz_skrot),
                    DateTime.Today.AddDays(dnizwr_).Month.ToString(),
                    DateTime.Today.AddDays(dnizwr_).Year.ToString(),
                    zmr.ReplaceAmrykany(Tablica),
                    "",//4 DDOUT_NUMER_WEW
                    do_rozliczonydokument, //5 rozliczony dokument
                    "",//6 kierowca mag_wyst
                    zmr.ReplaceAmrykany(Magazyn),
                    user,
                    zmr.ReplaceAmrykany(GrupaProd),
                    dnizwr_,
                    zmr.ReplaceAmrykany(kier_skrot),
                    numer_wew2,
                    numer_wew, broki_brak);
                // Only the exact reply "wykonano" counts as success. Any other reply goes back to
                // the caller as "Błąd:" followed by that reply.
                string dod = pb1.WykonajIIN_pusta(user, g, idurzadzenia, SQL4);
                if (dod.Equals("wykonano"))
                {
                    string[] naglowki22 = new[] { "DDOUT_ID" };
                    // The header lookup runs again now that the row exists, so the returned id is
                    // whichever row the same filters find. If this read fails, the method returns
                    // "Błąd" even though the insert has already run.
                    string[] wynik22 = pb1.SQL_Select(user, g, idurzadzenia, sql2, naglowki22);
                    try
                    {
                        string id_dok = wynik22[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:dodano:" + id_dok);
                        return id_dok;
                    }
                    catch (Exception ewd)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + ewd.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:nie dodano:" + dod);
                    return "Błąd:" + dod + "";
                }
            }
            catch (Exception e)
            {
                // Any exception in the body, for example from zmr.varlong or from string
                // formatting, is logged and reduced to "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sets the counted quantity ilosc_stanfaktyczny for one product on an inventory document.
        /// An existing line for the product is overwritten; otherwise a new line is appended with
        /// price 0 and zid_parti 0. On success it returns "mk_Dodaj_inw_pozycje:" plus the document
        /// id; otherwise it returns the raw reply of the write or "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // Commas become dots before parsing, so "2,5" and "2.5" are treated the same.
            Ilosc = Ilosc.Replace(",", ".");
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje") == false)
            {
                return "Błąd";
            }
            try
            {
                // Parsing ZwrotId as long sends non-numeric input into the outer catch, which
                // returns "Błąd". Reformatting also drops leading zeros, so "007" becomes "7".
                ZwrotId = long.Parse(ZwrotId).ToString();
                // Parsing with the invariant culture and Float style, then formatting back,
                // normalises the text; for example " 1e3 " becomes "1000". Input such as "abc"
                // throws into the outer catch.
                Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(ILOSC):" + Ilosc);

                // An empty product code is rejected before any query runs.
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";

                }

                string zapytanie = String.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] naglowki = new[] { "PROD_ID" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, naglowki);
                try
                {
                    // A select error comes back as the text "Błąd" in the first cell and is passed
                    // on as is. An empty result makes wynik[0] throw, which is logged and turned
                    // into "Błąd".
                    if (wynik[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot);
                        return wynik[0];
                    }
                }
                catch (Exception ew)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + ew.ToString());
                    return "Błąd";
                }
                // The product id goes into later SQL without quotes, so any comma is changed to a
                // dot first.
                string pid = wynik[0].Replace(",", ".");
                int id_poz = 0;
                // Finds the highest-numbered existing line for this product on this document; line
                // numbers count within one document.
                string SQL3 = String.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id='" + zmr.ReplaceAmrykany(ZwrotId) + "' and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"));
                string[] naglowki3 = new[] { "id_poz" };
                string[] wynik3 = pb1.SQL_Select(user, g, idurzadzenia, SQL3, naglowki3);
                // If the read fails, id_poz stays 0 and the product is treated as new to the
                // document.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik3[0]);
                    id_poz = zmr.varlong(wynik3[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }

                string dod = "";
                // id_poz 0 means the product has no line yet, so a new one is appended; otherwise
                // that line's quantity is overwritten.
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string SQL33 = "";
                    SQL33 = String.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"));

                    string[] naglowki33 = new[] { "id_poz" };
                    string[] wynik33 = pb1.SQL_Select(user, g, idurzadzenia, SQL33, naglowki33);
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik33[0]);
                        id_poz = zmr.varlong(wynik33[0]);
                    }
                    catch
                    {
                        id_poz = 0;
                    }
                    id_poz++;
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz);

                    string cena = "0";

                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(pid):" + pid);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(Cena):" + cena.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(id_poz):" + id_poz);
                    // Columns receive the document id, the product id, the fixed price 0 in
                    // CENAMAG, the counted quantity, zid_parti 0 and the new line number.
                    string komenda = string.Format("Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})",
                            zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"),
                            zmr.ReplaceAmrykany(ZwrotId),
                            zmr.ReplaceAmrykany(pid),
                            zmr.ReplaceAmrykany(cena.Replace(",", ".")),
                            zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),
                            0,
                            id_poz
                            );
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                    dod = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                }
                else
                {
                    string SQL4 = "";
                    // Overwrites only the counted quantity of the found line and leaves price and
                    // zid_parti as they were. Here the quantity is written in quotes, while the
                    // insert writes it without quotes.
                    SQL4 = String.Format(@"update t set ilosc_stanfaktyczny='{1}' from [{0}_ZAWART] as t where ddout_id='" + zmr.ReplaceAmrykany(ZwrotId) + "' and id_poz=" + id_poz + "", zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    dod = pb1.WykonajUPD_pusta(user, g, idurzadzenia, SQL4);
                }

                // A "wykonano" reply is replaced by the method prefix and document id; any other
                // reply is returned unchanged.
                if (dod.Equals("wykonano"))
                {
                    dod = "mk_Dodaj_inw_pozycje:" + ZwrotId;
                }
                return dod;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds or corrects one product line on a return document and keeps warehouse stock in step
        /// through zmm calls. For the two listed NIP values it first enforces an entry window. Only
        /// production group "10" is accepted, and only when today is the weekday right after the
        /// document's issue weekday. Entry must also happen before 9:00, except for a Saturday
        /// document entered on Sunday. New lines get prices copied from the contractor's latest
        /// earlier document for the same product.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje") == false)
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(BrakiNadwyzki):" + BrakiNadwyzki);

                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                // A non-numeric ZwrotId throws here, and the outer catch returns "Błąd".
                ZwrotId = long.Parse(ZwrotId).ToString();
                // Tablica goes inside brackets and in front of "_zawart" or "_ZAWART", so only
                // letters, digits and underscores are accepted. For example, "DOK_DZ" passes while
                // "DOK DZ" returns "Błąd".
                if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_')) { return "Błąd"; }

                if ((pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")))
                {
                    // Reads the header's issue date and production group for the window checks
                    // below.
                    string SQL_1s = string.Format(@"Select top 1 ddout_data_wyst,id_grprod FROM [" + zmr.ReplaceAmrykany(Tablica) + "] where ddout_id={0}", zmr.ReplaceAmrykany(ZwrotId));
                    string[] naglowki1s = new[] { "ddout_data_wyst", "id_grprod" };
                    string[] wynik1s = pb1.SQL_Select(user, g, idurzadzenia, SQL_1s, naglowki1s);
                    // The first ten characters are expected in "yyyy-MM-dd" form. A shorter value
                    // throws here, outside the inner try, and the outer catch returns "Błąd".
                    string SSSSS = wynik1s[0].Substring(0, 10);
                    DateTime data_wyst_dok = DateTime.Now;
                    string id_grprod = "";
                    try
                    {
                        data_wyst_dok = System.DateTime.ParseExact(SSSSS, "yyyy-MM-dd",
                                            System.Globalization.CultureInfo.InvariantCulture);
                        id_grprod = wynik1s[1];
                        pb1.dologuIU(user, g, idurzadzenia, "data:" + data_wyst_dok.ToString() + "");
                    }
                    catch (Exception eeee)
                    {
                        // An unparseable date returns a message with the text that was read and
                        // the exception, without logging it.
                        return "mk_Dodaj_zwr_pozycje-Błąd odczytu daty:" + SSSSS + ":" + eeee.ToString();
                    }
                    // zmr.dzieńTyg yields weekday codes. The chain accepts only these
                    // issue-day/today pairs: so–n, so–pn, pn–wt, wt–śr, śr–cz, cz–pt and pt–so.
                    // Only weekday codes are compared, not full dates.
                    if (id_grprod.Equals("10"))//opakowania
                    {
                        // A Saturday document entered on Sunday is accepted at any hour.
                        if (zmr.dzieńTyg(data_wyst_dok).Equals("so") && zmr.dzieńTyg(System.DateTime.Today).Equals("n")) //sobota i dzisiejsza to niedziela
                        {

                        }
                        else if (zmr.dzieńTyg(data_wyst_dok).Equals("so") && zmr.dzieńTyg(System.DateTime.Today) == "pn") //sobota i dzisiejsza to poniedziałek
                        {
                            // DateTime.Now.Hour is the server's local hour, so 8:59 (hour 8)
                            // passes and 9:00 (hour 9) is refused.
                            if (System.DateTime.Now.Hour >= 9)//wprowadzam maksymalnie do 9:00 rano
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9");
                                return "Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9";
                            }

                        }
                        else if (zmr.dzieńTyg(data_wyst_dok) == "pn" && zmr.dzieńTyg(System.DateTime.Today) == "wt")
                        {
                            if (System.DateTime.Now.Hour >= 9)//wprowadzam maksymalnie do 9:00 rano
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9");
                                return "Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9";
                            }

                        }
                        else if (zmr.dzieńTyg(data_wyst_dok) == "wt" && zmr.dzieńTyg(System.DateTime.Today) == "śr")
                        {
                            if (System.DateTime.Now.Hour >= 9)//wprowadzam maksymalnie do 9:00 rano
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9");
                                return "Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9";
                            }

                        }
                        else if (zmr.dzieńTyg(data_wyst_dok) == "śr" && zmr.dzieńTyg(System.DateTime.Today) == "cz")
                        {
                            if (System.DateTime.Now.Hour >= 9)//wprowadzam maksymalnie do 9:00 rano
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9");
                                return "Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9";
                            }

                        }
                        else if (zmr.dzieńTyg(data_wyst_dok) == "cz" && zmr.dzieńTyg(System.DateTime.Today) == "pt")
                        {
                            if (System.DateTime.Now.Hour >= 9)//wprowadzam maksymalnie do 9:00 rano
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9");
                                return "Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9";
                            }

                        }
                        else if (zmr.dzieńTyg(data_wyst_dok) == "pt" && zmr.dzieńTyg(System.DateTime.Today).Equals("so"))
                        {
                            if (System.DateTime.Now.Hour >= 9)//wprowadzam maksymalnie do 9:00 rano
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9");
                                return "Zakaz wprowadzania zwrotów - za późna godzina:" + System.DateTime.Now.Hour.ToString() + "<9";
                            }

                        }
                        else
                        {
                            // Every other pairing is refused, including a Sunday document, an
                            // entry on the issue day itself, or a gap of more than one weekday.
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów na dzień:" + data_wyst_dok + "<=" + DateTime.Today);
                            {
                                return "Zakaz wprowadzania zwrotów na dzień:" + data_wyst_dok + "<=" + DateTime.Today;
                            }
                        }
                    }
                    else //zakaz wprowadzania zwrotów na produkty produkcyjne
                    {
                        // For these NIP values, any group other than "10" is refused outright.
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje.Zakaz wprowadzania zwrotów na tą grupę produkcyjną:" + id_grprod);
                        {
                            return "Zakaz wprowadzania zwrotów na tą grupę produkcyjną:" + id_grprod;
                        }
                    }
                }

                // The product lookup runs only after the window checks, so a refused call never
                // queries the product table.
                string zapytanie = String.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] naglowki = new[] { "PROD_ID" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, naglowki);
                try
                {
                    // A select error is passed on as "Błąd", and an empty result is caught and
                    // turned into "Błąd", the same as in the inventory method.
                    if (wynik[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot);
                        return wynik[0];
                    }
                }
                catch (Exception ew)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + ew.ToString());
                    return "Błąd";
                }
                // The product id goes into later SQL without quotes, so commas are converted to
                // dots.
                string pid = wynik[0].Replace(",", ".");
                int id_poz = 0;
                // The header's contractor id is read into id_poz. From here on, that variable
                // holds konh_id and is used only to pick earlier prices for the same contractor;
                // line numbers live in id_poz_do_aktual.
                string SQL_1 = String.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ", zmr.ReplaceAmrykany(Tablica));
                string[] naglowki1 = new[] { "konh_id" };
                string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, SQL_1, naglowki1);
                // If the read fails, the contractor id stays 0, and the price subqueries then look
                // for documents with konh_id 0.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + wynik1[0]);
                    id_poz = zmr.varlong(wynik1[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id");
                }

                int id_poz_do_aktual = 0;
                // Looks for the latest line of this product on the document; a result of 0, or a
                // failed read, means the product is not on it yet.
                string SQL3 = String.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                string[] naglowki3 = new[] { "id_poz" };
                string[] wynik3 = pb1.SQL_Select(user, g, idurzadzenia, SQL3, naglowki3);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik3[0]);
                    id_poz_do_aktual = zmr.varlong(wynik3[0]);
                }
                catch
                {
                    id_poz_do_aktual = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }

                string dod = "";
                if (id_poz_do_aktual == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string SQL33 = "";
                    SQL33 = String.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));

                    string[] naglowki33 = new[] { "id_poz" };
                    string[] wynik33 = pb1.SQL_Select(user, g, idurzadzenia, SQL33, naglowki33);
                    id_poz_do_aktual = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik33[0]);
                        id_poz_do_aktual = zmr.varlong(wynik33[0]);
                    }
                    catch
                    {
                        id_poz_do_aktual = 0;
                    }
                    id_poz_do_aktual++;

                    string cena = "0";

                    string gdzie_losaj_poprzednie = "";
                    // For Tablica "DOK_DZ" in any letter case, earlier prices come from DOK_DD
                    // documents; for any other table they come from DOK_RW.
                    if (Tablica.ToUpper().Equals("DOK_DZ"))//jak mam zwrot to bieże poprzednie cwny dd
                    {
                        gdzie_losaj_poprzednie = "DOK_DD";
                    }
                    else//jak mam dd to bieże poprzednie cwny RW (cwna razie nie)
                    {
                        gdzie_losaj_poprzednie = "DOK_RW";
                    }
                    // Each of the eight subqueries is embedded into the insert and evaluated by
                    // the database. Each takes its value from the newest matching row of the same
                    // contractor and product, ordered by highest ddout_id and then highest id_poz,
                    // or 0 when none exists.
                    string SQL_CENY_1 = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_2 = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_3 = string.Format(@"isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_4 = string.Format(@"isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_5 = string.Format(@"isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_6 = string.Format(@"isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_7 = string.Format(@"isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL_CENY_8 = string.Format(@"isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", gdzie_losaj_poprzednie, id_poz, pid);
                    string SQL4 = "";
                    // With an empty BrakiNadwyzki, Ilosc goes to Zddout_ilosc and ilosc_na_magazyn
                    // and the shortage column gets 0. Otherwise BrakiNadwyzki fills Zddout_ilosc,
                    // Zddout_ilosc_braki and ilosc_na_magazyn; for example, Ilosc "3" with
                    // BrakiNadwyzki "2" stores 2 in all three. CENAMAG and zid_parti are 0 in both
                    // cases.
                    if (BrakiNadwyzki.Equals(""))
                    {
                        SQL4 = String.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0
                                , zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz_do_aktual
                                , SQL_CENY_1, SQL_CENY_2, SQL_CENY_3, SQL_CENY_4, SQL_CENY_5, SQL_CENY_6, SQL_CENY_7, SQL_CENY_8);

                    }
                    else
                    {
                        SQL4 = String.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), "0", zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), id_poz_do_aktual
                                , SQL_CENY_1, SQL_CENY_2, SQL_CENY_3, SQL_CENY_4, SQL_CENY_5, SQL_CENY_6, SQL_CENY_7, SQL_CENY_8);

                    }
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + SQL4);
                    // The insert reply is stored, and zmm.setmagazynDOK_ is then called for the
                    // new line number whatever the reply was.
                    dod = pb1.WykonajIIN(user, g, idurzadzenia, SQL4);

                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_do_aktual);
                }
                else
                {
                    // For an existing line, its previous quantities are withdrawn from stock
                    // before the update, and the new quantity is booked afterwards, so these three
                    // calls must stay in this order.
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:Poprawiam pozycję id_poz:" + id_poz_do_aktual + "");
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_do_aktual);//wycofanie najpierw na magazynie z poprzednich wartości

                    string SQL4 = "";
                    if (BrakiNadwyzki.Equals(""))
                    {
                        // Uses the same column split as the insert: normal lines reset the
                        // shortage to 0, while shortage lines write BrakiNadwyzki into all three
                        // columns. Prices stay untouched.
                        SQL4 = String.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI=0   from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz_do_aktual + "", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    }
                    else
                    {
                        SQL4 = String.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={1} from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz_do_aktual + "", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")));
                    }
                    dod = pb1.WykonajUPD_pusta(user, g, idurzadzenia, SQL4);
                    // Rebooks stock for the line with Ilosc, which is the value passed here in
                    // both branches.
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_do_aktual, Ilosc);
                }

                // On "wykonano", the document is passed to zmm.Licznag_ and then
                // "mk_Dodaj_zwr_pozycje:" plus the id is returned. On any other reply, Licznag_ is
                // skipped and the reply is returned as is.
                if (dod.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                    dod = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
                }
                return dod;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + e.ToString());
                return "Błąd";
            }
        }
    }
}
