/*
 * Creates stock documents and their lines for a device identified by user, g and idurzadzenia, and
 * reports each outcome as a string: a DDOUT_ID, a success marker, "Błąd" or an error text. The
 * header methods mk_Dodaj_zwr and mk_Dodaj_dost reuse a matching header created today or insert a
 * new one into the table named by Tablica, then return its DDOUT_ID. The line methods take that id
 * as ZwrotId and insert or overwrite rows in Tablica + "_ZAWART", so a caller must create the
 * header before adding lines. The header and line methods check the token through pb1.IsTokenOkIU
 * first and log through pb1.dologuIU. They build T-SQL as text and run it through pb1.SQL_Select
 * and the pb1.Wykonaj* calls, catching any exception and answering "Błąd".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;

namespace solmevel
{
    /// <summary>
    /// Podsumowanie opisu dla ws_eodbiorcy
    /// </summary>
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the DDOUT_ID of a document matching the contractor, warehouse, production group
        /// and a "Z" or "B" kind, creating the header first if none exists for today. It returns an
        /// error string when the insert fails.
        /// </summary>
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd,string BrakiNadwyzki)
        {
            // A rejected token ends the call with "Błąd" before any query runs.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
            try
            {

                string symbol_dokumentu = "";
                string nis = "";
                string polenis = "";
                // An empty BrakiNadwyzki selects "Z" and any other text selects "B". The letter
                // becomes the filter on the first character of numer_dok_wis.
                if (BrakiNadwyzki.Equals("")) { symbol_dokumentu = "Z"; }
                else { symbol_dokumentu = "B"; }

                if (polenis.Equals("") || polenis.Equals("0"))
                {
                    // substring(numer_dok_wis,1,1) compares only the first character, so with "Z"
                    // any numer_dok_wis starting with Z matches.
                    nis = " and substring(numer_dok_wis,1,1) = '" + symbol_dokumentu + "'";
                }
                else
                {
                    symbol_dokumentu = symbol_dokumentu + polenis;
                    nis = " and numer_dok_wis = '" + symbol_dokumentu + "'";
                }


                string sql_id_dok = "";
                // Each name is turned into an id by an isnull((select top 1 ...),0) subquery. An
                // unknown warehouse, group or contractor therefore compares against 0 instead of
                // failing. {4} is the date condition zmr.Dat builds for t.ddout_data_wyst and
                // today.
                sql_id_dok = String.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    and   {4}
                    {5}
                    ", Tablica
                , zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(kon_naz_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today)
                        , nis);
                string[] daneid_dok = { "DDOUT_ID" };
                // When the select yields no elements, reading wartosci[0] on the next lines
                // throws. The inner catch logs that and lets the code fall through to creating a
                // new header.
                string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, sql_id_dok, daneid_dok);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia,"mk_Dodaj_zwr:jest już dokument:" + wartosci[0]);
                    if (!wartosci[0].Equals(""))
                    {


                        // A matching header is returned as is, so repeated calls on the same day
                        // with the same contractor, warehouse, group and letter get the same
                        // document.
                        return wartosci[0];
                    }
                }
                catch (Exception ex)
                {

                    pb1.dologuBłądIU(user, g, idurzadzenia,"mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());

                }
                pb1.dologuIU(user, g, idurzadzenia,Magazyn);
                // Both number builders receive true when pb1.NIP equals either listed value. Their
                // results go into the insert unquoted as {9} and {10}, so each must already be
                // valid SQL value text.
                string sql_ndok = zmr.numer_numndok(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                string sql_nd_wew = zmr.numer_str(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                string pole_priorytet_str = "1";
                // STATUS_ID is '1' by default and '0' for the same two NIP values that switch the
                // numbering flag.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089")) { pole_priorytet_str = "0"; }
                string sql_zamowienie = "";
                // The insert uses {0} for the contractor, {3} for the table, {5} for the status,
                // {7} for the warehouse, {8} for the user, who is stored in FAKOUT_WYST, {9} for
                // num_ndok, {10} for DDOUT_NUMER and {11} for the group. Both dates come from the
                // server's getdate().
                sql_zamowienie = String.Format(@"
                            Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{10}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                            )", zmr.ReplaceAmrykany(kon_naz_skrot)
                , DateTime.Now.Month.ToString()
                , DateTime.Now.Year.ToString()
                , zmr.ReplaceAmrykany(Tablica)
                , zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                , pole_priorytet_str
                        , "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), sql_ndok, sql_nd_wew, zmr.ReplaceAmrykany(GrupaProd));


                // Only the exact reply "wykonano" counts as success. An empty reply and any other
                // text are handled after the block.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql_zamowienie);

                if (wynik.Equals("wykonano"))
                {
                    string wartosci2 = "";
                    // Reads the new id up to ten times and stops at the first non-empty value.
                    for (int i = 0; i < 10; i++)
                    {
                        // Unlike the first lookup, this query has no date or letter filter. It
                        // takes the highest DDOUT_ID for the contractor, warehouse and group.
                        string sql_id = String.Format
                       ("SELECT top 1 DDOUT_ID FROM {0} where konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0) and magazyn_id = isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{3}'), 0) order by DDOUT_ID desc"
                       , Tablica, zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd));
                        string[] dane = { "DDOUT_ID" };
                        string[] wartosci_id = pb1.SQL_Select(user, g, idurzadzenia, sql_id, dane);

                        try
                        {
                            wartosci2 = wartosci_id[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + i + ")" + wartosci2);
                            if (!wartosci2.Equals(""))
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {

                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):(" + i + ")" + ex.ToString());
                            // On an exception the error text replaces the id. It is the returned
                            // value only if no later attempt produces an id.
                            wartosci2 = "mk_Dodaj_zwr:Błąd:" + ex.ToString();
                        }
                    }
                    // The result is the id, or "" if all ten reads were empty, or the last error
                    // text.
                    return wartosci2;
                }

                // An empty reply from the insert is reported with its own message. Any other
                // non-success text is passed back unchanged.
                if (wynik.Equals(""))
                {
                    return "mk_Dodaj_zwr:Brak informacji";
                }
                return wynik;
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above is logged in full and reported to the
                // caller only as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + ex.ToString());

                return "Błąd";
            }

        }
        /// <summary>
        /// Sets the counted quantity (ilosc_stanfaktyczny) of one product on document ZwrotId in
        /// Tablica + "_ZAWART". If the product already has a line there, the line is overwritten;
        /// otherwise a new line is added with the next id_poz. On success it returns
        /// "mk_Dodaj_inw_pozycje:" + ZwrotId.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // The comma-to-dot swap happens before parsing, so a decimal comma such as "12,5" is
            // accepted as 12.5.
            Ilosc = Ilosc.Replace(",", ".");

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje"))
            { return "Błąd"; }

            try
            {

                // Round-tripping through long normalises the id, so "0042" becomes "42".
                // Non-numeric text throws, and the outer catch answers "Błąd".
                ZwrotId = long.Parse(ZwrotId, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // NumberStyles.Float accepts a sign, a decimal point and an exponent. For example
                // "1e3" becomes "1000" and "12.5" stays "12.5", always written with a dot.
                Ilosc = decimal.Parse(Ilosc, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(ILOSC):" + Ilosc);
                // An empty product code is refused before any query runs.
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                string sql_id_prod = String.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] daneid_prod = { "PROD_ID" };
                string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, sql_id_prod, daneid_prod);
                try
                {
                    // A "Błąd" reply from SQL_Select is passed back as the result. An empty result
                    // array throws on the index and is answered with "Błąd" by the catch.
                    if (wartosci[0].Equals(@"Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot);
                        return wartosci[0];
                    }
                }
                catch (Exception ex)
                {

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + ex.ToString());
                    return "Błąd";

                }

                // The product id is later placed into SQL unquoted, so any comma is turned into a
                // dot.
                string pidinw = (wartosci[0]).Replace(",", ".");
                //MK_FREE to jest wersja bez obsługi partii

                //Określenie id_poz
                //Sprawdzam, czy istnieje pozycja dla danego produktu na dokumencie
                int id_poz_w_dok = 0;
                // Finds the newest line for this product on this document. Its id_poz decides
                // between an update and an insert.
                string sql_id_prod_w_dok = String.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id="
                                                        + zmr.ReplaceAmrykany(ZwrotId)
                                                        + " and Prod_id = "
                                                        + zmr.ReplaceAmrykany(pidinw)
                                                        + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));

                string[] daneid_prod_w_dok = { "id_poz" };
                string[] wartosci_prod_w_dok = pb1.SQL_Select(user, g, idurzadzenia, sql_id_prod_w_dok, daneid_prod_w_dok);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, @"id_poz:" + wartosci_prod_w_dok[0]);
                    // If the read or conversion fails, id_poz_w_dok becomes 0, which means "no
                    // line yet" below.
                    id_poz_w_dok = zmr.varlong(wartosci_prod_w_dok[0]);
                }
                catch
                {
                    id_poz_w_dok = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }

                string retval = "";
                // Zero means the product is not on the document, so a new line is created.
                // Otherwise that line is overwritten.
                if (id_poz_w_dok == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    //Zaczynamy od bieżącego znacznika
                    string sql_id_werjazu = String.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id="
                                                        + zmr.ReplaceAmrykany(ZwrotId)
                                                        + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));

                    string[] daneid_poz = { "id_poz" };
                    // Takes the highest id_poz on the whole document, regardless of product, as
                    // the base for the new line number.
                    string[] wartosci_idpoz = pb1.SQL_Select(user, g, idurzadzenia, sql_id_werjazu, daneid_poz);
                    id_poz_w_dok = 0;
                    try
                    {

                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wartosci_idpoz[0]);
                        id_poz_w_dok = zmr.varlong(wartosci_idpoz[0]);
                    }
                    catch
                    {
                        id_poz_w_dok = 0;

                    }
                    id_poz_w_dok = id_poz_w_dok + 1;
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz_w_dok);

                    //Określenie ceny
                    string sql_cena = "0"; //zero jest prawidłowe/BEZ OBSŁUGI CEN
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(pid):" + pidinw);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(Cena):" + sql_cena.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje(id_poz):" + id_poz_w_dok);
                    // The new line is stored with CENAMAG 0, because prices are not handled, with
                    // zid_parti 0, and with the quantity in ilosc_stanfaktyczny.
                    string sql_komenda = String.Format("Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId)
                            , zmr.ReplaceAmrykany(pidinw)
                            , zmr.ReplaceAmrykany(sql_cena.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , 0
                            , id_poz_w_dok);

                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql_komenda);

                    // The insert runs through WykonajIIN, while the update branch uses
                    // WykonajUPD_pusta. Both results go through the same "wykonano" check below.
                    retval = pb1.WykonajIIN(user, g, idurzadzenia, sql_komenda);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql_komenda);
                }
                else
                {
                    //Jest na dokumencie
                    string sql_komenda_2 = "";
                    // The quantity replaces the stored one rather than adding to it, so a line
                    // holding 5 becomes 3 after a call with 3. In the bracketed table name, "]" is
                    // doubled as T-SQL requires inside [...].
                    sql_komenda_2 = String.Format(@"update t set ilosc_stanfaktyczny=" + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + " from [" + zmr.ReplaceAmrykany(Tablica).Replace("]", "]]") + "_ZAWART] as t where ddout_id="
                                                + zmr.ReplaceAmrykany(ZwrotId)
                                                + " and id_poz=" + id_poz_w_dok);
                    retval = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql_komenda_2);
                }

               
                // Success is rewritten to the method name plus the document id. Any other reply is
                // returned as it came.
                if (retval.Equals("wykonano"))
                {
                    retval = "mk_Dodaj_inw_pozycje:" + ZwrotId;
                }
                return retval;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje:" + ex.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Sets the delivered quantity of one product on document ZwrotId in Tablica + "_ZAWART",
        /// writing the same number to Zddout_ilosc and ilosc_na_magazyn. It updates the product's
        /// existing line or adds a new one, and calls the zmm warehouse routines around each write.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje"))
            { return "Błąd"; }

            try
            {
                // Same normalisation as in mk_Dodaj_inw_pozycje: "0042" becomes "42", "12,5"
                // becomes "12.5", and invalid text ends in "Błąd" through the outer catch.
                ZwrotId = long.Parse(ZwrotId, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                Ilosc = decimal.Parse(Ilosc, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(ILOSC):" + Ilosc);
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                string sql_id_prod = String.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] daneid_prod = { "PROD_ID" };
                string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, sql_id_prod, daneid_prod);
                try
                {
                    if (wartosci[0].Equals(@"Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot);
                        return wartosci[0];
                    }
                }
                catch (Exception ex)
                {

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + ex.ToString());
                    return "Błąd";

                }


                string pidinw = (wartosci[0]).Replace(",", ".");
                //MK_FREE to jest wersja bez obsługi partii

                //Określenie id_poz
                //Sprawdzam, czy istnieje pozycja dla danego produktu na dokumencie
                int id_poz_w_dok = 0;
                // Same rule as in mk_Dodaj_inw_pozycje: the newest line for this product decides
                // between an update and an insert, and a read failure counts as 0.
                string sql_id_prod_w_dok = String.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id="
                                                        + zmr.ReplaceAmrykany(ZwrotId)
                                                        + " and Prod_id = "
                                                        + zmr.ReplaceAmrykany(pidinw)
                                                        + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));

                string[] daneid_prod_w_dok = { "id_poz" };
                string[] wartosci_prod_w_dok = pb1.SQL_Select(user, g, idurzadzenia, sql_id_prod_w_dok, daneid_prod_w_dok);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, @"id_poz:" + wartosci_prod_w_dok[0]);
                    id_poz_w_dok = zmr.varlong(wartosci_prod_w_dok[0]);
                }
                catch
                {
                    id_poz_w_dok = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }

                string retval = "";
                if (id_poz_w_dok == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    //Zaczynamy od bieżącego znacznika
                    string sql_id_werjazu = String.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id="
                                                        + zmr.ReplaceAmrykany(ZwrotId)
                                                        + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));

                    string[] daneid_poz = { "id_poz" };
                    string[] wartosci_idpoz = pb1.SQL_Select(user, g, idurzadzenia, sql_id_werjazu, daneid_poz);
                    id_poz_w_dok = 0;
                    try
                    {

                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wartosci_idpoz[0]);
                        id_poz_w_dok = zmr.varlong(wartosci_idpoz[0]);
                    }
                    catch
                    {
                        id_poz_w_dok = 0;

                    }
                    // The next line number is the document's highest id_poz plus 1, or 1 for an
                    // empty document.
                    id_poz_w_dok = id_poz_w_dok + 1;

                    //Określenie ceny
                    string sql_cena = "0"; //zero jest prawidłowe/BEZ OBSŁUGI CEN

                    // Uses {0} for the document, {1} for the product, {2} for the zero price, {3}
                    // and {4} for the quantity in both quantity columns, {5} for zid_parti 0, {7}
                    // for the table and {8} for id_poz.
                    string sql_komenda = String.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({0},{1},{2},{3},{4},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pidinw)
                            , zmr.ReplaceAmrykany(sql_cena.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , 0, zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Tablica), id_poz_w_dok);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql_komenda);
                    retval = pb1.WykonajIIN(user, g, idurzadzenia, sql_komenda);
                    // Runs for the new line right after the insert, whatever the insert returned.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_w_dok);
                }
                else
                {
                    //Jest na dokumencie
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz_w_dok);
                    // Called before the update, while the line still holds its previous
                    // quantities.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_w_dok);
                    string sql_komenda_2 = "";
                    // Both quantity columns are overwritten with the new value, not added to. The
                    // table name gets its "]" doubled for the bracketed identifier.
                    sql_komenda_2 = String.Format(@"update t set Zddout_ilosc=" + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + ",ilosc_na_magazyn=" + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + " from [" + zmr.ReplaceAmrykany(Tablica).Replace("]", "]]") + "_ZAWART] as t where ddout_id="
                                                + zmr.ReplaceAmrykany(ZwrotId)
                                                + " and id_poz=" + id_poz_w_dok);
                    retval = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql_komenda_2);
                    // Called after the update and given the new quantity, completing the order:
                    // setmagazynDOKwyc_, then the update, then setmagazynDOK_ilosc_.
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz_w_dok, Ilosc);

                }

                // Only "wykonano" is turned into "mk_Dodaj_dost_pozycje:" + ZwrotId. Any other
                // reply, including one from the update, is returned unchanged.
                if (retval.Equals("wykonano"))
                {
                    retval = "mk_Dodaj_dost_pozycje:" + ZwrotId;
                }
                return retval;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + ex.ToString());
                return "Błąd";
            }



        }

        /// <summary>
        /// Returns the DDOUT_ID of today's document for the contractor, warehouse and production
        /// group, inserting a numbered header with rodzdok 29 when none exists.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost"))
            { return "Błąd"; }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + kon_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);



                string sql_id_dok = "";
                // Matches on warehouse, group, contractor and the zmr.Dat condition for
                // D.ddout_data_wyst, with no letter filter. The same text is reused after the
                // insert to read back the new id.
                sql_id_dok = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", Tablica, zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(kon_naz_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today)
                        );
                string[] daneid_dok = { "DDOUT_ID" };
                string[] wartosci = pb1.SQL_Select(user, g, idurzadzenia, sql_id_dok, daneid_dok);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wartosci[0]);
                    // A non-empty id means a matching header exists, and it is returned without
                    // inserting. An empty result array throws and is logged, and creation
                    // continues.
                    if (!wartosci[0].Equals(""))
                    {

                        return wartosci[0];
                    }
                }
                catch (Exception ex)
                {

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());

                }

                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                string sql_zamowienie = "";

                // The number is computed inside the statement: the highest num_ndok this year for
                // the warehouse with smz_id=0, plus 1, becomes num_ndok. DDOUT_NUMER is that
                // count, then "/" and the unpadded month, then "/" and the year, then the
                // zmr.Magazyn2 text. For a maximum of 14 in March, the row gets num_ndok 15 and
                // DDOUT_NUMER "15/3/" followed by the year and that suffix. STATUS_ID is '1' and
                // FAKOUT_WYST holds the user.
                sql_zamowienie = String.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                ,'{8}'
                                ,29
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{9}'), 0)
                                )", zmr.ReplaceAmrykany(kon_naz_skrot)
                                , DateTime.Now.Month.ToString()
                                , DateTime.Now.Year.ToString()
                                , zmr.ReplaceAmrykany(Tablica)
                                , zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                                , "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(GrupaProd));
                // Success is recognised only by the reply "wykonano". Any other reply is returned
                // as is at the end.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql_zamowienie);


                if (wynik.Equals("wykonano"))
                {
                    // Ordering by DDOUT_ID desc makes the lookup return the highest matching id,
                    // which is taken as the header just inserted.
                    string sql_id = sql_id_dok + " order by DDOUT_ID desc";
                    string[] dane = { "DDOUT_ID" };
                    string[] wartosci2 = pb1.SQL_Select(user, g, idurzadzenia, sql_id, dane);

                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + wartosci2[0]);

                        // Returns the first value read. An empty result array throws and is
                        // answered with "Błąd".
                        return wartosci2[0];

                    }
                    catch (Exception ex)
                    {

                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }

                // A non-success reply from the insert reaches the caller unchanged.
                return wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost:" + ex.ToString());
                return "Błąd";
            }





        }
        /// <summary>
        /// Normalises the decimal comma in Ilosc and passes every argument on to
        /// mk_Dodaj_zwr_pozycje_go, which does the work.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");

            // When pb1.NIP equals this value, the table "dok_dz" is used in place of the caller's
            // Tablica. Otherwise Tablica is passed through unchanged.
            if (pb1.NIP.Equals("6412035347"))
            {
                return mk_Dodaj_zwr_pozycje_go(user, g, idurzadzenia, "dok_dz", ZwrotId, prod_skrot, Ilosc, BrakiNadwyzki);
            }
            return mk_Dodaj_zwr_pozycje_go(user, g, idurzadzenia, Tablica, ZwrotId, prod_skrot, Ilosc, BrakiNadwyzki);
        }
    }
}
