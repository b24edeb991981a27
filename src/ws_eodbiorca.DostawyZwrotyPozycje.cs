/*
 * Web methods that create or reuse document headers and add or update their position rows,
 * building SQL text with string.Format and running it through pb1.SQL_Select, pb1.WykonajIIN,
 * pb1.WykonajIIN_pusta and pb1.WykonajUPD_pusta. mk_Dodaj_zwr and mk_Dodaj_dost first search for a
 * header matching warehouse, production group, contractor, a date condition and a numer_dok_wis
 * prefix, and return its DDOUT_ID. When none matches, they insert a header and read the ID back
 * with the same query. The position methods turn a product code or short name into prod_id, then
 * either insert a row with the next id_poz or overwrite the quantity of the row the product
 * already has. Every method returns "Brak init" when dokdok equals the empty string, and results
 * come back as strings: an ID, a prefixed status, "Błąd", or "!pusta!" in place of an empty
 * result.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web.Script.Serialization;
using System.Drawing.Imaging;
using System.Net.Mail;

namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        #region ws_emag_procs odbiorca dokumenty
        /// <summary>
        /// Returns a DDOUT_ID from the table named by dokzwr: an existing matching header if the
        /// first query finds one, otherwise the ID of a header it inserts. The letter "Z" or "B"
        /// chosen from BrakiNadwyzki is written into numer_dok_wis, so later calls with the same
        /// arguments find the same header.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string BrakiNadwyzki, string ddout_id)
        {
            // This runs before the token check, so a missing dokdok value ends the call without
            // any database access.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            else
            {
                // Every later query and the insert use dokzwr as the table name, whatever the
                // caller passed in Tablica.
                Tablica = dokzwr;
            }
            // IsTokenOkIU gets the method name as its last argument; a false result returns "Błąd"
            // before anything else is done.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr"))
            {
                return "Błąd";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:1");
                #region wykonanie
                string num = "";
                string num_war = "";
                // An empty BrakiNadwyzki gives the letter "Z", and any other value gives "B". This
                // letter is the first character of numer_dok_wis both in the search and in the
                // insert.
                if (BrakiNadwyzki.Equals(""))
                {
                    num = "Z";
                }
                else
                {
                    num = "B";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2");
                // With ddout_id empty or "0", any header whose numer_dok_wis starts with the
                // letter matches. For example, BrakiNadwyzki "" and ddout_id "0" give num "Z" and
                // the condition substring(numer_dok_wis,1,1) = 'Z'. Otherwise num becomes the
                // letter followed by the processed ddout_id, and the match must be exact.
                if (ddout_id.Equals("") || ddout_id.Equals("0"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2a");
                    num_war = " and substring(numer_dok_wis,1,1) = '" + num + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2b");
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2c");
                    num = num + zmr.ReplaceAmrykany(ddout_id);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2d");
                    num_war = " and numer_dok_wis = '" + num + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2e");
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:numer_dok_wis_war:" + num_war);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2f");

                // Warehouse, production group and contractor are each looked up by name, and
                // isnull turns a missing row into 0. So an unknown name compares the column with 0
                // instead of failing. {5} adds the numer_dok_wis condition, and {4} is the text
                // zmr.Dat builds on t.ddout_data_wyst and today's date. This text is reused after
                // the insert, with an ORDER BY added.
                string komenda2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    {5}
                    and   {4}
                    ", Tablica, zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today),num_war);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:komenda2:" + komenda2);
                string[] pola2 = { "DDOUT_ID" };
                // Element 0 is read inside try, so a failure to read it only goes to dologuBłądIU,
                // and the method goes on to insert a new header.
                string[] daneC2 = pb1.SQL_Select(user, g, idurzadzenia, komenda2, pola2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + daneC2[0]);
                    // A non-empty first value means a matching header already exists. Its ID is
                    // returned, and nothing is inserted.
                    if (!daneC2[0].Equals(""))
                    {
                        return daneC2[0];
                    }
                }
                catch (Exception e111a)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + e111a.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:magazyn:" + Magazyn);
                // num_ndok and numer_str come from zmr using the same four values plus a flag. The
                // flag is true when pb1.NIP equals either of two fixed values, and the same test
                // sets rodzdok to "0" instead of "1".
                string num_ndok = zmr.numer_numndok(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                string numer_str = zmr.numer_str(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                string rodzdok = "1";
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    rodzdok = "0";
                }
                string komenda1 = "";
                // Both dates come from getdate() on the server. STATUS_ID receives rodzdok,
                // FAKOUT_WYST receives the user, numer_dok_wis receives num, and the lookups fall
                // back to 0 as in the search query. num_ndok ({9}) and numer_str ({12}) go into
                // the SQL text as they are, without quotes.
                komenda1 = string.Format(@"
                            Insert into [{3}](DDOUT_DATA_WYST
                            ,DDOUT_DATA_SPRZ
                            ,KONH_ID
                            ,STATUS_ID
                            ,MAGAZYN_ID
                            ,DDOUT_NUMER
                            ,num_ndok
                            ,FAKOUT_WYST
                            ,id_grprod,numer_dok_wis) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{12}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
                            ,'{11}'
                            )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), rodzdok, "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), num_ndok, zmr.ReplaceAmrykany(GrupaProd), num, numer_str);
                // Only the text "wykonano" is treated as success. Any other result skips the
                // read-back and is returned to the caller.
                string daneC = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda1);
                if (daneC.Equals("wykonano"))
                {
                    string val = "";
                    // Up to ten attempts rerun the search with ORDER BY DDOUT_ID desc, so the
                    // highest matching ID is taken. The loop stops at the first non-empty value. A
                    // read failure stores an error text in val and the loop continues, so only a
                    // failure on the last attempt is returned. Ten empty results give "!pusta!".
                    for (int i = 0; i < 10; i++)
                    {
                        string komenda21 = komenda2 + " order by DDOUT_ID desc";
                        string[] pola21 = { "DDOUT_ID" };
                        string[] daneC21 = pb1.SQL_Select(user, g, idurzadzenia, komenda21, pola21);
                        try
                        {
                            val = daneC21[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + i + ")" + val);
                            if (!val.Equals(""))
                            {
                                break;
                            }
                        }
                        catch (Exception e111)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):(" + i + ")" + e111.ToString());
                            val = "mk_Dodaj_zwr:Błąd:" + e111.ToString();
                        }

                    }
                    if (val.Equals(""))
                        val = "!pusta!";
                    return val;
                }
                else
                {
                    // An empty execution result becomes "mk_Dodaj_zwr:Brak informacji". Any other
                    // non-"wykonano" text is returned unchanged.
                    if (daneC.Equals(""))
                    {
                        return "mk_Dodaj_zwr:Brak informacji";
                    }
                    else
                    {
                        if (daneC.Equals(""))
                        {
                            daneC = "!pusta!";
                        }
                        return daneC;
                    }
                }
                #endregion
            }
            catch (Exception e111)
            {
                // Any exception in the body ends here: the exception text goes to dologuBłądIU,
                // and the caller gets only "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e111.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Turns prod_kod into prod_id, accepting only products with a non-empty code and DOZAM
        /// other than 0. It then hands the work to mk_Dodaj_inw_pozycje_pid with the caller's
        /// Tablica; the token check happens there.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pkod(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_kod, string Ilosc)
        {
            // The comma becomes a dot before anything else, for example "2,5" becomes "2.5", so
            // the invariant-culture decimal parse in mk_Dodaj_inw_pozycje_pid accepts it.
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string komenda1 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] pola1 = { "prod_id" };
            string[] daneC1 = pb1.SQL_Select(user, g, idurzadzenia, komenda1, pola1);
            // If element 0 cannot be read, pid stays "0", which leads to the "Brak ASORTYMENTU"
            // answer below.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + daneC1[0]);
                pid = daneC1[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            // A pid of "0" or an empty pid means no product was found. The code is echoed back and
            // nothing is written.
            if (pid.Equals("0") || pid.Equals("") || pid.Equals("0"))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            else
            {
                // Whatever mk_Dodaj_inw_pozycje_pid returns is passed through, except that an
                // empty string becomes "!pusta!".
                string val21 = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc);
                if (val21.Equals(""))
                {
                    val21 = "!pusta!";
                }
                return val21;
            }
        }

        /// <summary>
        /// Works like mk_Dodaj_inw_pozycje_pkod but matches prod_naz_skrot and has no DOZAM filter.
        /// The product must still have a non-empty prod_kod to be found.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {

            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
            string komenda1 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] pola1 = { "prod_id" };
            string[] daneC1 = pb1.SQL_Select(user, g, idurzadzenia, komenda1, pola1);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + daneC1[0]);
                pid = daneC1[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            // A product that was not found returns the short name after "Brak ASORTYMENTU :", and
            // no row is touched.
            if (pid.Equals("0") || pid.Equals("") || pid.Equals("0"))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            else
            {
                string val21 = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc);
                if (val21.Equals(""))
                {
                    val21 = "!pusta!";
                }
                return val21;
            }
            
        }

        /// <summary>
        /// Sets ilosc_stanfaktyczny for one product in the [Tablica_zawart] rows of document
        /// ZwrotId. It inserts a new row when the product has none, and otherwise overwrites the
        /// quantity of its newest row. Tablica is used as passed, not replaced by dokdok or dokzwr.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pid(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string pid, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc);

                // An empty pid is rejected with "Błąd" before any parsing.
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }
                // Round-tripping through long.Parse leaves only digits and an optional sign, for
                // example " 042" becomes "42". Non-numeric text throws, and the outer catch
                // returns "Błąd".
                ZwrotId = long.Parse(ZwrotId).ToString();
                pid = long.Parse(pid).ToString();
                // NumberStyles.Float with the invariant culture accepts a dot and an exponent, so
                // "1e3" becomes "1000" and "2.5" stays "2.5". The result is always written with a
                // dot, which the SQL below needs.
                Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Doubling "]" lets the name sit inside the [..._zawart] brackets of the queries
                // without ending them early.
                Tablica = Tablica.Replace("]", "]]");
                #region wykonanie
                int max_id_poz = 0;
                // Finds the highest id_poz this product already has in the document. A non-zero
                // result means the quantity is updated instead of a row being added.
                string komenda 
                    = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", 
                    zmr.ReplaceAmrykany(Tablica));
                string[] pola = { "id_poz" };
                string[] daneC = pb1.SQL_Select(user, g, idurzadzenia, komenda, pola);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + daneC[0]);
                    // A read failure counts as 0, so the method goes on to insert a new row.
                    max_id_poz = zmr.varlong(daneC[0]);
                }
                catch
                {
                    max_id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }
                string val = "";
                // A new row gets the document's highest id_poz plus one. An empty document gives
                // 1, and existing rows 1 to 3 give 4.
                if (max_id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string komenda2
                   = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", 
                    zmr.ReplaceAmrykany(Tablica));
                    string[] pola2 = { "id_poz" };
                    string[] daneC2 = pb1.SQL_Select(user, g, idurzadzenia, komenda2, pola2);
                    max_id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + daneC2[0]);
                        max_id_poz = zmr.varlong(daneC2[0]);
                    }
                    catch
                    {
                        max_id_poz = 0;
                    }
                    max_id_poz = max_id_poz + 1;
                    #region Utworzenie komendy
                    pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + max_id_poz);
                    // The price is always "0", and zid_parti is always 0 for rows inserted here.
                    string CENAMAG = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(Cena):" + CENAMAG.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc.Replace(",", "."));
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(id_poz):" + max_id_poz);


                    // Every value goes in as an unquoted number, which relies on the long and
                    // decimal parsing above.
                    string komenda1 = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz) Values({1},{2},{3},{4},{5},{6})", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(CENAMAG.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0,max_id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda1);
                    #endregion
                    val = pb1.WykonajIIN(user, g, idurzadzenia, komenda1);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda1);
                }
                else
                {
                    //update wgl id_poz
                    string komenda33 = "";
                    // The existing quantity is overwritten, not added to: a row holding 3 that is
                    // called with 5 ends up with 5. Only the row with the found id_poz changes.
                    komenda33 = string.Format(@"update t set ilosc_stanfaktyczny='{1}' 
                        from [{0}_ZAWART] as t 
                        where ddout_id='{2}' and id_poz={3}", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId),max_id_poz);
                    val = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda33);
                }
                // "wykonano" is turned into "mk_Dodaj_inw_pozycje:" plus the document ID. Other
                // texts are returned as they are, and an empty one becomes "!pusta!".
                if (val.Equals("wykonano"))
                {
                    val = "mk_Dodaj_inw_pozycje:" + ZwrotId;
                }
                if (val.Equals(""))
                {
                    val = "!pusta!";
                }
                return val;
                #endregion
            }
            catch (Exception e111)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje_pid:" + e111.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Adds or updates a product row of a document in the table named by dokdok. Both
        /// Zddout_ilosc and ilosc_na_magazyn are set to Ilosc. The write is wrapped in calls to
        /// zmm, made in a fixed order that depends on whether the row is new.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc)
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // The caller's Tablica is replaced here, so dokdok decides the target table.
            Tablica = dokdok;
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje"))
            {
                return "Błąd";
            }

            try
            {
                // Parsing happens before the empty-name check, so a bad ZwrotId or Ilosc ends in
                // "Błąd" through the outer catch even when prod_skrot is empty.
                ZwrotId = long.Parse(ZwrotId).ToString();
                Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(ILOSC):" + Ilosc);
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                // The product is matched only by prod_naz_skrot, with no filter on prod_kod or
                // DOZAM.
                string komenda = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
                string[] pola = { "PROD_ID" };
                string[] daneC = pb1.SQL_Select(user, g, idurzadzenia, komenda, pola);
                try
                {
                    // A first element equal to "Błąd" is returned as the answer. If element 0
                    // cannot be read at all, the answer is "Błąd" too.
                    if (daneC[0].Equals("Błąd"))
                    {
                        //Błąd
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot);
                        return daneC[0];
                    }
                }
                catch (Exception e1111)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + e1111.ToString());
                    return "Błąd";
                }
                string PROD_ID = daneC[0].Replace(",", ".");
                #region wykonanie
                int max_id_poz = 0;
                // Looks for the newest row of this product in the document, the same way
                // mk_Dodaj_inw_pozycje_pid does. Zero or a read failure leads to an insert.
                string komenda22 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(PROD_ID) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                string[] pola22 = { "id_poz" };
                string[] daneC22 = pb1.SQL_Select(user, g, idurzadzenia, komenda22, pola22);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + daneC22[0]);
                    max_id_poz = zmr.varlong(daneC22[0]);
                }
                catch
                {
                    max_id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }
                string val = "";
                // The new row's id_poz is the document's highest plus one, for example 5 after
                // rows 1 to 4. A document with no rows gives 1.
                if (max_id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    string komenda21
                   = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                    string[] pola21 = { "id_poz" };
                    string[] daneC21 = pb1.SQL_Select(user, g, idurzadzenia, komenda21, pola21);
                    max_id_poz = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + daneC21[0]);
                        max_id_poz = zmr.varlong(daneC21[0]);
                    }
                    catch
                    {
                        max_id_poz = 0;
                    }
                    max_id_poz = max_id_poz + 1;
                    #region Utworzenie komendy
                    string CENAMAG = "0";
                    // Values {3} and {4} both receive Ilosc, so a new row starts with equal
                    // Zddout_ilosc and ilosc_na_magazyn. The price and zid_parti are "0", and {8}
                    // is the computed id_poz.
                    string nc = @"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                    Values({0},{1},{2},{3},{4},{5},{8})";
                     komenda = string.Format(nc,zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PROD_ID), zmr.ReplaceAmrykany(CENAMAG.Replace(",",".")), zmr.ReplaceAmrykany(Ilosc.Replace(",",  ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")),"0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), max_id_poz);
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda);
                    #endregion
                    val = pb1.WykonajIIN(user, g, idurzadzenia, komenda);
                    // setmagazynDOK_ runs after the insert with the new id_poz, whatever
                    // WykonajIIN returned.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, max_id_poz);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + max_id_poz);
                    //update wgl id_poz
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, max_id_poz);
                    string komenda3 = "";
                    // Both quantity columns are overwritten with Ilosc for the one row with this
                    // id_poz. Unlike the other queries, the table name is not put in brackets
                    // here.
                    komenda3 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1} from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + max_id_poz + "", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    val = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda3);
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, max_id_poz,Ilosc);
                }
                // "wykonano" is turned into "mk_Dodaj_dost_pozycje:" plus the document ID. An
                // empty result becomes "!pusta!", and other texts pass through.
                if (val.Equals("wykonano"))
                {
                    val = "mk_Dodaj_dost_pozycje:" + ZwrotId;
                }
                if (val.Equals(""))
                {
                    val = "!pusta!";
                }
                return val;
                #endregion
            }
            catch (Exception e111)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + e111.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the DDOUT_ID of a header in the dokdok table: an existing one whose
        /// numer_dok_wis starts with "B" for the same warehouse, group, contractor and date
        /// condition, or a newly inserted one. Its number is computed inside the INSERT statement.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // dokdok replaces the caller's Tablica before the token check.
            Tablica = dokdok;
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + kon_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                #region wykonanie
                string num = "";
                string num_war = "";
                // Because these are fixed values, num is always "B" and the search always uses the
                // prefix condition 'B'; the other branches never run.
                string BrakiNadwyzki = "B";
                string ddout_id = "";
                if (BrakiNadwyzki.Equals(""))
                {
                    num = "Z";
                }
                else
                {
                    num = "B";
                }
                if (ddout_id.Equals("") || ddout_id.Equals("0"))
                {
                    num_war = " and substring(numer_dok_wis,1,1) = '" + num + "'";
                }
                else
                {
                    num = num + ddout_id;
                    num_war = " and numer_dok_wis = '" + num + "'";
                }

                // Same search as in mk_Dodaj_zwr, but with alias d and D.ddout_data_wyst passed to
                // zmr.Dat. It is reused after the insert with an ORDER BY added.
                string komenda2
                = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        {5}
                        and {4}
                        ", Tablica, zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd),
                        zmr.ReplaceAmrykany(kon_naz_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today),num_war);
                string[] pola2 = { "DDOUT_ID" };
                string[] daneC2 = pb1.SQL_Select(user, g, idurzadzenia, komenda2, pola2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + daneC2[0]);
                    // An existing header's ID is returned, so repeated calls that match do not
                    // create new headers.
                    if (!daneC2[0].Equals(""))
                    {
                        return daneC2[0];
                    }
                }
                catch (Exception e111)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e111.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
                string komenda1 = "";
                // num_ndok is 1 plus the highest num_ndok in this table for the current year and
                // the same warehouse with smz_id 0, or 1 when there is none. DDOUT_NUMER is built
                // as that number, the month with no zero padding, the year and the zmr.Magazyn2
                // text. For example, a highest value of 41 in month 3 gives "42/3/" followed by
                // the year and that text. STATUS_ID is '1', rodzdok is 29, and numer_dok_wis is
                // "B".
                komenda1 = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod) 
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
                                ,'{9}'
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
                                )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), num, zmr.ReplaceAmrykany(GrupaProd));
                string daneC = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda1);
                if (daneC.Equals("wykonano"))
                {
                    // A single read-back takes the highest matching DDOUT_ID, with no retries as
                    // in mk_Dodaj_zwr. A read failure returns "Błąd", and an empty value becomes
                    // "!pusta!".
                    string komenda21 = komenda2 + " order by DDOUT_ID desc";
                    string[] pola21 = { "DDOUT_ID" };
                    string[] daneC21 = pb1.SQL_Select(user, g, idurzadzenia, komenda21, pola21);
                    try
                    {
                        string val = daneC21[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + val);
                        if (val.Equals(""))
                            val = "!pusta!";
                        return val;
                    }
                    catch (Exception e111)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e111.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // A non-"wykonano" execution result is returned to the caller, and an empty
                    // one becomes "!pusta!".
                    if (daneC.Equals(""))
                    {
                        daneC = "!pusta!";
                    }
                    return daneC;
                }
                #endregion
            }
            catch (Exception e111b)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_dost:" + e111b.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Turns prod_kod into prod_id, with the same non-empty code and DOZAM filter as
        /// mk_Dodaj_inw_pozycje_pkod. Both quantities, with commas turned into dots, go to
        /// mk_Dodaj_zwr_pozycje_pid, which picks its own table.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pkod(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_kod, string Ilosc, string IloscBrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string komenda1 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] pola1 = { "prod_id" };
            string[] daneC1 = pb1.SQL_Select(user, g, idurzadzenia, komenda1, pola1);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + daneC1[0]);
                pid = daneC1[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            // A missing product returns "Brak ASORTYMENTU :" with the code, and the delegate is
            // never called.
            if (pid.Equals("0") || pid.Equals("") || pid.Equals("0"))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            else
            {
                string val21 = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc,IloscBrakiNadwyzki);
                if (val21.Equals(""))
                {
                    val21 = "!pusta!";
                }
                return val21;
            }
        }

        /// <summary>
        /// Turns a short name into prod_id, requiring a non-empty prod_kod but not filtering on
        /// DOZAM. It then passes both quantities to mk_Dodaj_zwr_pozycje_pid.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string IloscBrakiNadwyzki)
        {
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            else
            {
                // Tablica becomes dokzwr here, but mk_Dodaj_zwr_pozycje_pid sets its own table
                // from dokzwr as well.
                Tablica = dokzwr;
            }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
            string pid = "0";
            string komenda1 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] pola1 = { "prod_id" };
            string[] daneC1 = pb1.SQL_Select(user, g, idurzadzenia, komenda1, pola1);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + daneC1[0]);
                pid = daneC1[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            if (pid.Equals("0") || pid.Equals("") || pid.Equals("0"))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            else
            {
                string val21 = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, Tablica, ZwrotId, pid, Ilosc, IloscBrakiNadwyzki);
                if (val21.Equals(""))
                {
                    val21 = "!pusta!";
                }
                return val21;
            }
        }

        /// <summary>
        /// Passes dokzwr as the table to wew_mk_Dodaj_zwr_pozycje_pid together with both
        /// quantities, whatever Tablica holds, and replaces an empty result with "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string pid, string Ilosc, string IloscBrakiNadwyzki)
        {
            // The commas become dots here too, so callers that skip the _pkod and name-based entry
            // points still pass dotted quantities on.
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            string Tablica1 = dokzwr;
            string val = wew_mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, Tablica1, ZwrotId, pid, Ilosc, IloscBrakiNadwyzki);
            if (val.Equals(""))
            {
                val = "!pusta!";
            }
            return val;
        }


        #endregion
    }
}
