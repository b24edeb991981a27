/*
 * Adds or updates line items on documents held in SQL tables whose base name arrives as Tablica,
 * and finds or creates a document header. Each item method first checks the caller with
 * pb1.IsTokenOkIU. It then resolves the product ID from its short name, looks in the
 * Tablica_zawart table for an existing line with that document and product, and either inserts a
 * line numbered one past the document's highest id_poz or updates the line it found. Every method
 * returns a string: "Błąd" on failure, "name:ZwrotId" when the executor reports "wykonano", or
 * else the executor's own text. The delivery and return variants call zmm methods around each
 * insert or update, and mk_Dodaj_dost returns a document ID.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.ComponentModel;


namespace solmevel
{
    /// <summary>
    /// Summary description for ws_esklepy
    /// </summary>
    public partial class ws_esklepy : System.Web.Services.WebService
    {
       


        /// <summary>
        /// Dodaj_inw_pozycje
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // Swaps a decimal comma for a dot so the invariant-culture parse below accepts client
            // input such as "1,5".
            Ilosc = Ilosc.Replace(",", ".");

            // The token check runs before any logging or SQL, so a rejected caller gets "Błąd" and
            // nothing is read or written.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje") == false) return "Błąd";
            // Tablica is built into table names, so only letters, digits and underscores may pass:
            // "dok_dz" passes, while "dok dz" or "dok]x" returns "Błąd". An empty string also
            // passes, because All is true on an empty sequence.
            if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_')) return "Błąd";

            try
            {
                // Round-trips the ID through long so that only a plain integer reaches the SQL
                // text, and "007" becomes "7". Non-numeric input throws FormatException, which the
                // outer catch logs and turns into "Błąd".
                ZwrotId = long.Parse(ZwrotId).ToString();
                // NumberStyles.Float allows a sign, a decimal point and an exponent but no
                // thousands separator. "1,5" (already "1.5") gives "1.5", and "1e2" gives "100".
                // The invariant ToString keeps a dot in the SQL literal whatever the server
                // culture.
                Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(ILOSC):" + Ilosc);

                // An empty short name is rejected. A null one throws at Equals and reaches the
                // outer catch, which also returns "Błąd".
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                // Top 1 means that if several products share a short name, one of them is used
                // silently.
                var s = $"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{zmr.ReplaceAmrykany(prod_skrot)}'";
                var w = new[] { "PROD_ID" };
                var r = pb1.SQL_Select(user, g, idurzadzenia, s, w);
                // A "Błąd" from the select is passed back unchanged. If reading r[0] throws, the
                // exception is logged and "Błąd" is returned instead.
                try { if (r[0].Equals("Błąd")) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot); return r[0]; }; } catch (Exception e) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + e.ToString()); return ("Błąd"); }

                // The ID is kept as text and goes straight into later SQL, so the comma swap keeps
                // any decimal form as a valid literal.
                var prod_id = r[0].Replace(",", ".");

                var id_poz = 0;
                // Finds the newest line already holding this product on this document, taking the
                // highest id_poz when the product appears more than once.
                var s4 = $"SELECT top 1 id_poz FROM [{zmr.ReplaceAmrykany(Tablica)}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(prod_id) + " order by id_poz desc";
                var w4 = new[] { "id_poz" };
                var rs4 = pb1.SQL_Select(user, g, idurzadzenia, s4, w4);
                try
                {
                    // A failed read or conversion falls to the catch, which treats the product as
                    // absent so that a new line is inserted.
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + rs4[0]); id_poz = zmr.varlong(rs4[0]);
                }
                catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }
                var tekst_Poprawczy = "";

                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    // The highest id_poz across all products of the document gives the base for
                    // the next line number.
                    var s5 = $"SELECT top 1 id_poz FROM [{zmr.ReplaceAmrykany(Tablica)}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc";
                    var w5 = new[] { "id_poz" };
                    var rs5 = pb1.SQL_Select(user, g, idurzadzenia, s5, w5);

                    // Reset so that a failed read below leaves 0, and the first line of an empty
                    // document gets number 1.
                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + rs5[0]); id_poz = zmr.varlong(rs5[0]);
                    }
                    catch { id_poz = 0; }

                    // With lines up to 3 already present, the new line gets 4.
                    id_poz = id_poz + 1;
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz);

                    // Inventory lines are inserted with a warehouse price of zero.
                    var CenaMag = "0";

                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(pid):" + prod_id);
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(Cena):" + CenaMag.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_inw_pozycje(id_poz):" + id_poz);

                    // The counted quantity goes into ilosc_stanfaktyczny, zid_parti is fixed at 0,
                    // and the line number is the one computed above.
                    var s2 = $"Insert into [{zmr.ReplaceAmrykany(Tablica)}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({zmr.ReplaceAmrykany(ZwrotId)},{zmr.ReplaceAmrykany(prod_id)},{zmr.ReplaceAmrykany(CenaMag.Replace(",", "."))},{zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},0,{id_poz})";
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + s2);
                    // The executor's reply decides the return value at the end: "wykonano" is
                    // mapped to a tag, and any other text is returned as is.
                    tekst_Poprawczy = pb1.WykonajIIN(user, g, idurzadzenia, s2);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + s2);
                }
                else
                {
                    // Poprawiam pozycję
                    var s3 = "";
                    // Only the counted quantity of the existing line changes. The table name is
                    // not bracketed here, which relies on the character check on Tablica above.
                    s3 = $"update t set ilosc_stanfaktyczny={zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))} from {zmr.ReplaceAmrykany(Tablica)}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz;
                    tekst_Poprawczy = pb1.WykonajUPD_pusta(user, g, idurzadzenia, s3);
                }


                // Success is reported as "Dodaj_inw_pozycje:" plus the normalised document ID. Any
                // other executor text reaches the client unchanged.
                if (tekst_Poprawczy.Equals("wykonano")) { tekst_Poprawczy = "Dodaj_inw_pozycje:" + ZwrotId; }
                return tekst_Poprawczy;
            }
            catch (Exception e1) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje:" + e1.ToString()); return ("Błąd"); }
        }

        /// <summary>
        /// Dodaj_dost_pozycje
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            // Same comma normalisation, token check and Tablica character rule as the inventory
            // method.
            Ilosc = Ilosc.Replace(",", ".");
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje") == false) return "Błąd";
            if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_')) return "Błąd";

            try
            {
                // The same integer and decimal normalisation applies, with failures mapped to
                // "Błąd" by the outer catch.
                ZwrotId = long.Parse(ZwrotId).ToString();
                Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost_pozycje(ILOSC):" + Ilosc);


                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }

                var s = $"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{zmr.ReplaceAmrykany(prod_skrot)}'";
                var w = new[] { "PROD_ID" };
                var r = pb1.SQL_Select(user, g, idurzadzenia, s, w);
                try { if (r[0].Equals("Błąd")) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot); return r[0]; }; } catch (Exception e) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + e.ToString()); return ("Błąd"); }

                var prod_id = r[0].Replace(",", ".");

                var id_poz = 0;
                var s4 = $"SELECT top 1 id_poz FROM [{zmr.ReplaceAmrykany(Tablica)}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(prod_id) + " order by id_poz desc";
                var w4 = new[] { "id_poz" };
                var rs4 = pb1.SQL_Select(user, g, idurzadzenia, s4, w4);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + rs4[0]); id_poz = zmr.varlong(rs4[0]);
                }
                catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }
                var tekst_Poprawczy = "";

                // The choice works as in the inventory method: a product already on the document
                // is updated on its newest line, otherwise a line is added at max id_poz + 1.
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    var s5 = $"SELECT top 1 id_poz FROM [{zmr.ReplaceAmrykany(Tablica)}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc";
                    var w5 = new[] { "id_poz" };
                    var rs5 = pb1.SQL_Select(user, g, idurzadzenia, s5, w5);

                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + rs5[0]); id_poz = zmr.varlong(rs5[0]);
                    }
                    catch { id_poz = 0; }

                    id_poz = id_poz + 1;

                    var Cenazak = "0";


                    // A delivery line writes the same quantity into both Zddout_ilosc and
                    // ilosc_na_magazyn, with a zero price and zid_parti 0.
                    var s2 = $@"Insert into [{zmr.ReplaceAmrykany(Tablica)}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({zmr.ReplaceAmrykany(ZwrotId)},{zmr.ReplaceAmrykany(prod_id)},{zmr.ReplaceAmrykany(Cenazak.Replace(",", "."))},{zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},{zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},0,{id_poz})";
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + s2);
                    tekst_Poprawczy = pb1.WykonajIIN(user, g, idurzadzenia, s2);

                    // Called with the new line number straight after the insert, whatever text the
                    // insert returned.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);

                }
                else
                {
                    // Poprawiam pozycję
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    // For an existing line, setmagazynDOKwyc_ runs before the row is updated and
                    // setmagazynDOK_ilosc_ runs after it. Keep this bracketing order when changing
                    // the update.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);

                    var s3 = "";
                    // Both quantity columns are overwritten with the new value, so the call sends
                    // the full quantity, not an increment.
                    s3 = $"update t set Zddout_ilosc={zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},ilosc_na_magazyn={zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))} from {zmr.ReplaceAmrykany(Tablica)}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz;
                    tekst_Poprawczy = pb1.WykonajUPD_pusta(user, g, idurzadzenia, s3);
                    // Receives the quantity already normalised to invariant decimal text.
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, Ilosc);
                }


                // Success is tagged with "Dodaj_dost_pozycje:" and the document ID. Other executor
                // text is returned unchanged.
                if (tekst_Poprawczy.Equals("wykonano")) { tekst_Poprawczy = "Dodaj_dost_pozycje:" + ZwrotId; }
                return tekst_Poprawczy;
            }
            catch (Exception e1) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + e1.ToString()); return ("Błąd"); }
        }

        /// <summary>
        /// Dodaj_dost
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost") == false) return "Błąd";

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost:" + kon_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                var sj1 = "";

                // Looks for an existing header that matches the warehouse name, production group,
                // contractor short name and the date condition built by zmr.Dat on
                // D.ddout_data_wyst for today. Each name that finds no row falls back to ID 0
                // through isnull.
                sj1 = $@"SELECT top 1 DDOUT_ID FROM [{Tablica.Replace("]", "]]")}] as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{zmr.ReplaceAmrykany(Magazyn)}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{zmr.ReplaceAmrykany(GrupaProd)}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{zmr.ReplaceAmrykany(kon_naz_skrot)}'),0)
                        and {zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today)}
                        ";
                var w1 = new[] { "DDOUT_ID" };
                var r1 = pb1.SQL_Select(user, g, idurzadzenia, sj1, w1);

                try
                {
                    // A non-empty ID means a matching document already exists, so repeated calls
                    // with the same arguments return it instead of creating another. An empty
                    // result or a read exception continues to the insert.
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + r1[0]); if (r1[0].Equals("") == false) { return r1[0]; }
                }
                catch (Exception aaaaa1)
                { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + aaaaa1.ToString()); }




                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");

                var sj = "";

                // Builds the header inside the database. num_ndok is one more than the highest
                // num_ndok for the current year and this warehouse where smz_id is 0, and 0 when
                // there is none. Example: a maximum of 41 gives num_ndok 42 and a number of
                // "42/month/year", with an unpadded month, followed by the zmr.Magazyn2 suffix.
                // FAKOUT_WYST stores the user.
                sj = $@"
                                Insert into [{zmr.ReplaceAmrykany(Tablica)}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{zmr.ReplaceAmrykany(kon_naz_skrot)}'),0)
                                ,'1'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{zmr.ReplaceAmrykany(Magazyn)}'),0)
                                ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {zmr.ReplaceAmrykany(Tablica)} where year(ddout_data_wyst)={DateTime.Now.Year.ToString()} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{zmr.ReplaceAmrykany(Magazyn)}'),0) and smz_id=0),0)+1)) +'/'+'{DateTime.Now.Month.ToString()}'+'/'+'{DateTime.Now.Year.ToString()}'
                                +'{zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))}'
                                ,isnull((select max(num_ndok) from {zmr.ReplaceAmrykany(Tablica)} where year(ddout_data_wyst)={DateTime.Now.Year.ToString()} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{zmr.ReplaceAmrykany(Magazyn)}'),0) and  smz_id=0),0)+1
                                ,'{zmr.ReplaceAmrykany(user)}'
                                ,29
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{zmr.ReplaceAmrykany(GrupaProd)}'), 0)
                                )";


                // The insert's reply text decides whether the new ID is read back or the reply
                // itself is returned.
                var tekst_Poprawczy = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sj);

                if (tekst_Poprawczy.Equals("wykonano"))
                {
                    // Re-runs the first search in descending DDOUT_ID order so that the newest
                    // match, normally the header just inserted, comes first. The first search has
                    // no ORDER BY.
                    var sk = sj1 + " order by DDOUT_ID desc";
                    var wk = new[] { "DDOUT_ID" };
                    var rk = pb1.SQL_Select(user, g, idurzadzenia, sk, wk);

                    try
                    { pb1.dologuIU(user, g, idurzadzenia, "Dodaj_dost:" + rk[0]); return rk[0]; }
                    catch (Exception aa) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + aa.ToString()); return ("Błąd"); }

                }


                // Reached only when the insert did not report "wykonano", so the client gets the
                // executor's text.
                return tekst_Poprawczy;
            }
            catch (Exception e) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost:" + e.ToString()); return ("Błąd"); }
        }


        /// <summary>
        /// Dodaj_zwr_pozycje
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            // Normalises the quantity and picks the target table before delegating. The worker
            // repeats the replacement, which changes nothing the second time.
            Ilosc = Ilosc.Replace(",", ".");
            // When pb1.NIP equals this fixed value, the caller's Tablica is ignored and "dok_dz"
            // is used instead.
            if ((pb1.NIP).Equals("1234567890"))
            {
                return (mk_Dodaj_zwr_pozycje_(user, g, idurzadzenia, "dok_dz", ZwrotId, prod_skrot, Ilosc, BrakiNadwyzki));
            }
            else
            {
                return (mk_Dodaj_zwr_pozycje_(user, g, idurzadzenia, Tablica, ZwrotId, prod_skrot, Ilosc, BrakiNadwyzki));
            }
        }
        /// <summary>
        /// Unlike the other item methods, this one also reads the document's contractor so that new
        /// lines copy prices from earlier documents, and it recalculates the document through
        /// zmm.Licznag_ on success.
        /// </summary>
        private string mk_Dodaj_zwr_pozycje_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");

            // The token check is made under the worker's own name, with the trailing underscore.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje_") == false) return "Błąd";
            if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_')) return "Błąd";

            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr_pozycje(BrakiNadwyzki):" + BrakiNadwyzki);

                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                var s = $"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{zmr.ReplaceAmrykany(prod_skrot)}'";
                var w = new[] { "PROD_ID" };
                var r = pb1.SQL_Select(user, g, idurzadzenia, s, w);
                try { if (r[0].Equals("Błąd")) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot); return r[0]; }; } catch (Exception e) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + e.ToString()); return ("Błąd"); }

                var prod_id = r[0].Replace(",", ".");

                var konh_id = 0;
                // The contractor of the target header selects which price history is copied below.
                // A failed read leaves 0.
                var s1 = $"SELECT top 1 konh_id FROM [{zmr.ReplaceAmrykany(Tablica)}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ";
                var w1 = new[] { "konh_id" };
                var r1 = pb1.SQL_Select(user, g, idurzadzenia, s1, w1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + r1[0]); konh_id = zmr.varlong(r1[0]);
                }
                catch { konh_id = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id"); }
                var tekst_Poprawczy = "";


                var id_poz = 0;
                var s4 = $"SELECT top 1 id_poz FROM [{zmr.ReplaceAmrykany(Tablica)}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(prod_id) + " order by id_poz desc";
                var w4 = new[] { "id_poz" };
                var rs4 = pb1.SQL_Select(user, g, idurzadzenia, s4, w4);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + rs4[0]); id_poz = zmr.varlong(rs4[0]);
                }
                catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }


                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    var s5 = $"SELECT top 1 id_poz FROM [{zmr.ReplaceAmrykany(Tablica)}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc";
                    var w5 = new[] { "id_poz" };
                    var rs5 = pb1.SQL_Select(user, g, idurzadzenia, s5, w5);




                    id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + rs5[0]); id_poz = zmr.varlong(rs5[0]);
                    }
                    catch { id_poz = 0; }

                    id_poz = id_poz + 1;

                    var CenaMag = "0";

                    var tabela = "";
                    var s11 = "";
                    var s12 = "";
                    var s13 = "";
                    var s14 = "";
                    var s15 = "";
                    var s16 = "";
                    var s17 = "";
                    var s18 = "";

                    // Prices come from DOK_DD when the target is DOK_DZ, compared
                    // case-insensitively through ToUpper, and from DOK_RW in every other case.
                    if (Tablica.ToUpper() == "DOK_DZ") { tabela = "DOK_DD"; } else { tabela = "DOK_RW"; }


                    // s11 to s18 are only SQL fragments embedded in the insert. The database fills
                    // each price, discount and VAT column from this contractor's newest line for
                    // the product, ordered by ddout_id then id_poz descending, or 0 when there is
                    // none.
                    s11 = $"isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s12 = $"isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s13 = $"isnull((SELECT top 1 RABAT_CEN           FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s14 = $"isnull((SELECT top 1 zddout_vat          FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s15 = $"isnull((SELECT top 1 zddout_cena_n       FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s16 = $"isnull((SELECT top 1 zddout_cena_b       FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s17 = $"isnull((SELECT top 1 zddout_cena_n2      FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";
                    s18 = $"isnull((SELECT top 1 zddout_cena_b2      FROM [{tabela}_zawart] as tz inner join [{tabela}] as t on tz.ddout_id=t.ddout_id where t.konh_id={konh_id} and tz.prod_id={prod_id} order by t.ddout_id desc,id_poz desc),0)";


                    var s2 = "";

                    // An empty BrakiNadwyzki stores Ilosc as the quantity with no shortfall.
                    // Otherwise its value fills the quantity, braki and warehouse columns alike
                    // and Ilosc is not used. Example: Ilosc "5" with BrakiNadwyzki "2" stores 2 in
                    // all three columns.
                    if (BrakiNadwyzki.Equals(""))
                    {
                        s2 = $@"Insert into [{zmr.ReplaceAmrykany(Tablica)}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({zmr.ReplaceAmrykany(ZwrotId)},{zmr.ReplaceAmrykany(prod_id)},{zmr.ReplaceAmrykany(CenaMag.Replace(",", "."))},{zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},0,{zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},0,{id_poz}
                                ,{s11}
                                ,{s12}
                                ,{s13}
                                ,{s14}
                                ,{s15}
                                ,{s16}
                                ,{s17}
                                ,{s18}
                                )";

                    }
                    else
                    {
                        s2 = $@"Insert into [{zmr.ReplaceAmrykany(Tablica)}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({zmr.ReplaceAmrykany(ZwrotId)},{zmr.ReplaceAmrykany(prod_id)},{zmr.ReplaceAmrykany(CenaMag.Replace(",", "."))},{zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))},{zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))},{zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))},0,{id_poz}
                                ,{s11}
                                ,{s12}
                                ,{s13}
                                ,{s14}
                                ,{s15}
                                ,{s16}
                                ,{s17}
                                ,{s18}
                                )";

                    }


                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + s2);
                    tekst_Poprawczy = pb1.WykonajIIN(user, g, idurzadzenia, s2);
                    // As with deliveries, setmagazynDOK_ follows the insert with the new line
                    // number.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
                }
                else
                {
                    // Poprawiam pozycję
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    // The same order as for deliveries: setmagazynDOKwyc_ runs before the row
                    // changes.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);

                    var s3 = "";

                    // The update mirrors the insert: an empty BrakiNadwyzki resets braki to 0, and
                    // a non-empty one writes its value into all three columns.
                    if (BrakiNadwyzki.Equals(""))
                    {
                        s3 = $"update t set Zddout_ilosc={zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},ilosc_na_magazyn={zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))},Zddout_ilosc_BRAKI=0   from {zmr.ReplaceAmrykany(Tablica)}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz;
                    }
                    else
                    {
                        s3 = $"update t set Zddout_ilosc={zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))},ilosc_na_magazyn={zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))},Zddout_ilosc_BRAKI={zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", "."))} from {zmr.ReplaceAmrykany(Tablica)}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz;
                    }

                    tekst_Poprawczy = pb1.WykonajUPD_pusta(user, g, idurzadzenia, s3);
                    // This call gets Ilosc even when BrakiNadwyzki supplied the stored quantities.
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, Ilosc);

                }


                // Only after a successful write is zmm.Licznag_ run for the whole document, and
                // only then is the reply tagged with "Dodaj_zwr_pozycje:" and the document ID.
                if (tekst_Poprawczy.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                    tekst_Poprawczy = "Dodaj_zwr_pozycje:" + ZwrotId;
                }
                return tekst_Poprawczy;
            }
            catch (Exception e1) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + e1.ToString()); return ("Błąd"); }
        }


    }
}
