/*
 * Adds or corrects quantity lines on a document whose header and line tables the caller names. It
 * also resets status flags on orders and deliveries, computes day offsets with their dates, and
 * returns order and return listings as delimited strings. Every public method first passes user, g
 * and idurzadzenia to pb1.IsTokenOkIU and returns an error string when that check fails. It then
 * builds SQL text with string.Format and hands it to pb1 helpers that run it. Ids and table names
 * from the caller are screened by JestLiczba and JestNazwa before being spliced into that text,
 * and text values go through zmr.ReplaceAmrykany. Failures come back as strings equal to or
 * containing Błąd, not as exceptions, so clients must test the returned text.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;


namespace solmevel
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Adds a quantity line for one product to the document ZwrotId in table Tablica, or
        /// corrects the product's existing line. The steps run in a fixed order: product id from
        /// PRODUKTY by short name, contractor from the header row, then the newest line for that
        /// product. A zero line id leads to an insert with copied prices, any other id to an
        /// update. When the write returns "wykonano", zmm.Licznag_ runs and the text
        /// "mk_Dodaj_zwr_pozycje:" plus ZwrotId is returned.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr_pozycje_go(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string prod_skrot, string Ilosc, string BrakiNadwyzki)
        {
            // Commas become dots before validation because JestLiczba parses with the invariant
            // culture, so "2,5" becomes "2.5" and passes, while "2,5" itself would fail.
            Ilosc = Ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje"))
            {
                return "Błąd";
            }
            try
            {
                 pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(DDOUT_ID):" + ZwrotId);
                 pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(prod_naz_skrot):" + prod_skrot);
                 pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(ILOSC):" + Ilosc);
                 pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr_pozycje(BrakiNadwyzki):" + BrakiNadwyzki);
                // An empty short name stops the call here. A null one would throw, and the outer
                // catch also returns Błąd.
                if (prod_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot);
                    return "Błąd";
                }
                // The quantity checked is BrakiNadwyzki when it is non-empty, otherwise Ilosc,
                // matching the value the insert or update writes. Tablica must be a plain
                // identifier because it is spliced in as a table name, and the same name with
                // "_zawart" appended serves as the line table.
                if (!JestLiczba(ZwrotId) || !JestNazwa(Tablica) || !JestLiczba(BrakiNadwyzki.Equals("") ? Ilosc : BrakiNadwyzki.Replace(",", ".")))
                {
                    return "Błąd";
                }
                string zapytanie;
                string[] ListaKolumn = new string[1];

                // Because of top 1, only one id is used if several products share this short name.
                zapytanie = string.Format("Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'",
                    zmr.ReplaceAmrykany(prod_skrot));
                ListaKolumn = new string[1];
                ListaKolumn[0] = "PROD_ID";
                string[] prod_id_s = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ListaKolumn);

                // An empty result array makes prod_id_s[0] throw, which the catch also turns into
                // Błąd. Either way the call ends before anything is written.
                try
                {
                    if (prod_id_s[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot);
                        return prod_id_s[0];//błąd odczytu produktów
                    }
                }
                catch (Exception x)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + x.ToString());
                    return "Błąd";//błąd odczytu produktów
                }
                string prod_id = prod_id_s[0].Replace(",", ".");

                // The contractor on the document header is read only to choose the price history
                // below. If reading or converting it fails, konhid stays 0 and the price
                // subqueries filter on konh_id=0.
                int konhid = 0;
                zapytanie = string.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ",
                 zmr.ReplaceAmrykany(Tablica));
                ListaKolumn = new string[1];
                ListaKolumn[0] = "konh_id";

                string[] daneKonh = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ListaKolumn);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia,"konh_id:"+ daneKonh[0]);
                    konhid = zmr.varlong(daneKonh[0]);
                }
                catch
                {
                    konhid = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id");
                }

                // Looks for this product's line on this document, newest id_poz first. A found id
                // sends the call to the update branch. A result of 0, whether from no row or from
                // a failed read or conversion, sends it to the insert branch.
                int idpoz = 0;
                zapytanie = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) +" and Prod_id = "+zmr.ReplaceAmrykany(prod_id)+" order by id_poz desc",
                 zmr.ReplaceAmrykany(Tablica));
                ListaKolumn = new string[1];
                ListaKolumn[0] = "id_poz";

                string[] idpozs = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ListaKolumn);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + idpozs[0]);
                    idpoz = zmr.varlong(idpozs[0]);
                }
                catch
                {
                    idpoz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }

                string ret = "";
                if (idpoz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");

                    zapytanie = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) +" order by id_poz desc",
                    zmr.ReplaceAmrykany(Tablica));


                    ListaKolumn = new string[1];
                    ListaKolumn[0] = "id_poz";

                    string[] maxidpozs = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, ListaKolumn);

                    try
                    {

                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + maxidpozs[0]);
                        idpoz = zmr.varlong(maxidpozs[0]);
                    }
                    catch
                    {
                        idpoz = 0;

                    }
                    idpoz++;

                    string cn = "0";
                    string cb = "";
                    // The price history source is chosen here: a DOK_DZ document, compared
                    // case-insensitively, takes prices from DOK_DD documents, and any other table
                    // takes them from DOK_RW.
                    if(Tablica.ToUpper().Equals("DOK_DZ"))
                    {
                        cb = "DOK_DD";
                    }
                    else
                    {
                        cb = "DOK_RW";
                    }
                    // Each of these eight strings is a SQL scalar subquery, not a value. It is
                    // spliced into the INSERT and evaluated by the database. It returns the field
                    // from the newest line (highest ddout_id, then highest id_poz) for the same
                    // contractor and product in the cb tables, or 0 when there is none.
                    string ZDDOUT_CENA_n_BEZR = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string ZDDOUT_CENA_B_BEZR = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string RABAT_CEN = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string zddout_vat = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string zddout_cena_n = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string zddout_cena_b = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string zddout_cena_n2 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);
                    string zddout_cena_b2 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)",
                        cb, konhid, prod_id);

                    // With no BrakiNadwyzki, the ordered and stock quantities both take Ilosc and
                    // Zddout_ilosc_braki is 0. In the else branch all three quantity columns take
                    // BrakiNadwyzki. CENAMAG gets "0" from cn and zid_parti gets "0" in both
                    // branches.
                    if (BrakiNadwyzki.Equals(""))
                    {

                        // Placeholder indexes do not follow argument order: {8} is the table name,
                        // {9} the new id_poz, and {10} to {17} the eight price subqueries in
                        // column-list order.
                        zapytanie = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )"
                 , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(prod_id), zmr.ReplaceAmrykany(cn.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), idpoz
                ,ZDDOUT_CENA_n_BEZR , ZDDOUT_CENA_B_BEZR, RABAT_CEN, zddout_vat, zddout_cena_n, zddout_cena_b, zddout_cena_n2, zddout_cena_b2);
                    }
                    else
                    {
                        {
                            zapytanie = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )"
                                , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(prod_id), zmr.ReplaceAmrykany(cn.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), "0", zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), idpoz
                                , ZDDOUT_CENA_n_BEZR, ZDDOUT_CENA_B_BEZR, RABAT_CEN, zddout_vat, zddout_cena_n, zddout_cena_b, zddout_cena_n2, zddout_cena_b2);
                        }
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + zapytanie);
                    // The row is inserted before zmm.setmagazynDOK_ is called with its id_poz, so
                    // that call runs after the line exists. Its result is not checked, and ret
                    // keeps the insert result.
                    ret = pb1.WykonajIIN(user, g, idurzadzenia, zapytanie);
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, idpoz);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + idpoz);
                    // For an existing line, zmm.setmagazynDOKwyc_ runs before the quantities are
                    // overwritten and zmm.setmagazynDOK_ilosc_ runs after. The first call
                    // therefore sees the row with its old quantity.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, idpoz);
                    string upd = "";
                    if (BrakiNadwyzki.Equals(""))
                    {
                        // Only the line whose id_poz was found above is changed. The braki column
                        // is reset to 0 when BrakiNadwyzki is empty and set to BrakiNadwyzki
                        // otherwise.
                        upd = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI=0   from {0}_ZAWART as t where ddout_id="+ zmr.ReplaceAmrykany(ZwrotId) +" and id_poz="+idpoz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    }
                    else
                    {
                        {
                            upd = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={1} from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + idpoz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(BrakiNadwyzki.Replace(",", ".")));
                        }
                    }
                    // The update goes through WykonajUPD_pusta and the insert through WykonajIIN.
                    // In both cases ret is compared with "wykonano" below.
                    ret = pb1.WykonajUPD_pusta(user, g, idurzadzenia, upd);
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, idpoz, Ilosc);
                }
                // Only on "wykonano" is zmm.Licznag_ run for the whole document and the success
                // text built. Otherwise the helper's own text is returned to the caller unchanged.
                if (ret.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                    ret = "mk_Dodaj_zwr_pozycje:" + ZwrotId ;
                }
                return ret;
            }
            catch (Exception x)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + x.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Accepts an optional sign, digits with at most one decimal point, and surrounding spaces,
        /// parsed with the invariant culture. "-3.25" and " 7 " pass, while "1,5", "1e3", an empty
        /// string and null fail. Callers use it to screen ids and quantities before pasting them
        /// into SQL.
        /// </summary>
        private static bool JestLiczba(string s)
        {
            return s != null && decimal.TryParse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// Accepts a non-empty string made only of letters, digits and underscores, such as
        /// "DOK_DZ". "dbo.DOK_DZ" and "a b" fail. char.IsLetterOrDigit also admits non-ASCII
        /// letters, so "ł" passes.
        /// </summary>
        private static bool JestNazwa(string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <summary>
        /// Returns four "#"-separated fields in the same shape as mk_parametrygrupy: days ahead, a
        /// backward offset of 0, the date that many days ahead, and today's date. Dates come from
        /// ToShortDateString, so their format follows the server's current culture.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy2(string user, string g, string idurzadzenia, string grupaPr)
        {
            string ret = "";
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                // Only "so" gives 3 days ahead. The "pn" branch and the default branch build the
                // same 2-day string.
                if(zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                {
                    ret = "3" + "#" + "0" + "#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                }
                else if(zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                {
                    ret = "2" + "#" + "0" + "#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();

                }
                else
                {
                    ret = "2" + "#" + "0" + "#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                }
            }
            catch (Exception x)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + x.ToString());
                ret = "mk_parametrygrupy-Błąd:" + x.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Computes a forward offset dni and a backward offset daty, then returns
        /// "dni#daty#today+dni#today+daty". Group, weekday ("so", "pn") and hour matter only when
        /// pb1.NIP equals one of two fixed values; every other case gives 1 and 0. Example: at
        /// 09:00 on an "so" day with grupaPr "Piekarnia", dni=2 and daty=-1, so the result is 2#-1,
        /// the date two days ahead, and yesterday's date.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            string ret = "";
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                int dni=0;
                int daty=0;
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:grupaPr:" + grupaPr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:tyg:" + zmr.dzieńTyg(DateTime.Today.Date));
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:h:" + DateTime.Now.Hour.ToString());

                // The same two NIP values also switch mk_Zamowienia_Lista to order by konh_numer.
                if ( (pb1.NIP.Equals("5550000011"))|| (pb1.NIP.Equals("5550000022")))
                {
                    // Hour runs from 0 to 23, so this branch covers times before 18:00 and the
                    // else branch covers 18:00 onward. Group names are compared after ToLower, so
                    // "PIEKARNIA" also matches.
                    if (DateTime.Now.Hour <= 17)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:1");
                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:2");

                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                // For piekarnia before 18:00, an "so" day splits again at 11:00:
                                // up to 10:59 dni is 2, later it is 3. On a "pn" day the same
                                // split changes daty from -2 to -1 instead.
                                if (DateTime.Now.Hour <= 10)
                                {
                                    //sobota
                                    dni = 2;
                                    daty = -1;
                                }
                                else
                                {
                                    dni = 3;
                                    daty = -1;
                                }



                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                //poniedziałek
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:4");
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (DateTime.Now.Hour <= 10)
                                {
                                    dni = 2;
                                    daty = -2;
                                }
                                else
                                {
                                    dni = 2;
                                    daty = -1;
                                }

                            }
                            else
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:5");
                                dni = 2;
                                daty = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                dni = 3;
                                daty = -1;
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                //poniedziałek
                                dni = 2;
                                daty = -2;
                            }
                            else
                            {
                                dni = 2;
                                daty = -1;
                            }

                        }
                        else
                        {
                            // Any other group name before 18:00 falls back to 1 and 0, the same as
                            // for other NIP values.
                            dni = 1;
                            daty = 0;
                        }
                    }
                    else
                    {
                        // From 18:00 most group and weekday pairs get one day more ahead than
                        // before 18:00; for example, cukiernia sc on "so" goes from 3 to 4.
                        // Piekarnia on "so" already had 3 after 10:59 and keeps it. daty stays -2
                        // on "pn" and -1 on other days.
                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:6");
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                dni = 3;
                                daty = -1;
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                //poniedziałek
                                dni = 3;
                                daty = -2;

                            }
                            else
                            {
                                dni = 3;
                                daty = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                dni = 4;
                                daty = -1;
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                //poniedziałek

                                dni = 3;
                                daty = -2;

                            }
                            else
                            {
                                dni = 3;
                                daty = -1;
                            }
                        }
                        else
                        {
                            dni = 1;
                            daty = 0;
                        }
                    }
                }
                else
                {
                    dni = 1;
                    daty = 0;
                }



                // Both offsets are applied to today's date, not the current time. daty is 0 or
                // negative, so the last field is today or an earlier date. Any exception,
                // including one from a null grupaPr, returns "mk_parametrygrupy-Błąd:" plus the
                // exception text instead of this format.
                ret = dni.ToString();
                ret = ret + "#" + daty.ToString();
                ret = ret + "#" + DateTime.Today.Date.AddDays(dni).ToShortDateString();
                ret = ret + "#" + DateTime.Today.Date.AddDays(daty).ToShortDateString();
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:" + ret);
            }
            catch (Exception x)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + x.ToString());
                ret = "mk_parametrygrupy-Błąd:" + x.ToString();
            }
            return ret;
        }
        /// <summary>
        /// Moves order zam_id in dok_zam from status 1 to 0. The status_id=1 condition leaves
        /// orders in any other status alone, so repeated calls change nothing after the first. The
        /// helper's text is returned after the method-name prefix.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }
                if (!JestLiczba(zamid))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }


                string zapytanie = "";
                zapytanie = string.Format(@"update t set 
                    [status_id]=0
                    from dok_zam as t where zam_id={0} and [status_id]=1",
               zmr.ReplaceAmrykany(zamid));
                string tekst = pb1.WykonajUPD(user, g, idurzadzenia, zapytanie);


                return "mk_Dodaj_zam_pozycje_zmienStatus:" + tekst;
            }
            catch (Exception x)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + x.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + x.ToString();
            }
        }

        /// <summary>
        /// Makes the same status change as the order method, but on the table named by tablica and
        /// keyed by ddout_id. Format index {1} is the table and {0} the id. tablica must pass
        /// JestNazwa because it is spliced unquoted into the FROM clause.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string tablica, string ZwrotId)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }
                if (!JestLiczba(ZwrotId) || !JestNazwa(tablica))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }


                string zapytanie = "";
                zapytanie = string.Format(@"update t set 
                    [status_id]=0
                    from {1} as t where ddout_id={0} and [status_id]=1",
               zmr.ReplaceAmrykany(ZwrotId),
               zmr.ReplaceAmrykany(tablica));
                string tekst = pb1.WykonajUPD(user, g, idurzadzenia, zapytanie);


                return "mk_Potw_Dost_zmienStatus:" + tekst;
            }
            catch (Exception x)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + x.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + x.ToString();
            }
        }



        /// <summary>
        /// Lists every product, optionally narrowed to one production group. Each row carries an
        /// ilosc that adds today's dok_dz line quantities to today's dok_zam ilosc2 quantities for
        /// the contractor whose short name is sklep_skrot.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2"))
                {
                    return "Błąd";
                }
                // The group filter resolves grupaPr through s_grupy_produkcyjne.Grupa_w_Zam, and
                // an unknown group yields id 0. The same fragment goes into both subqueries as
                // {2}, where p still refers to the outer product, and is appended once more to the
                // outer WHERE.
                string wargrup = "";
                if (!grupaPr.Equals(""))
                {
                    wargrup = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)",
                    zmr.ReplaceAmrykany(grupaPr));
                }


                // Each sum is rounded to three decimals and replaced by 0 when no rows match. A
                // product with 2.5 on returns and 1 on orders shows 3.5, and one with neither
                // shows 0 rather than null. An unknown sklep_skrot makes both sums look for
                // konh_id 0. The date conditions come from zmr.Dat applied to dz.ddout_data_wyst
                // and dz.DATA with today's date.
                string zapytanie = string.Format(
                    @"SELECT 
                        p.prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {2}
                                ),0)
                        +isnull((select round(sum(dzz.ilosc2),3) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {3}
                                        {2}
                                ),0) as ilosc
                        from produkty as p where 1=1",
                        zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.ddout_data_wyst", DateTime.Today), wargrup, zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.DATA", DateTime.Today));
                zapytanie += wargrup;
                zapytanie += string.Format(@"
                        order by p.prod_naz_skrot",
                        "");
                // These four names must match the column names and aliases in the SELECT above.
                // The select helper receives them along with "#" and "!@$!".
                string[] ListaKolumn = new string[4];
                ListaKolumn = new string[4];
                ListaKolumn[0] = "prod_id";
                ListaKolumn[1] = "prod_naz_skrot";
                ListaKolumn[2] = "prod_nazwa_id";
                ListaKolumn[3] = "ilosc";

                string ret = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, ListaKolumn, "#", "!@$!");

                return ret;
            }
            catch (Exception x)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + x.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists active contractors with dozam&lt;&gt;0 whose kier_id1 points to the contractor
        /// named kier_skrot. Each row carries flags for an order, a return and an order template on
        /// dates computed from today. dniZam and dniZwr are day offsets read through zmr.varlong:
        /// dniZam "1" targets tomorrow's orders, and dniZwr "-1" targets yesterday's returns.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista"))
                {
                    return "Błąd";
                }
                int datazam = 0;
                datazam = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int datadzzwr = 0;
                datadzzwr = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);
                // grupaPr is cleared here, so wargrup is always built from an empty group name
                // whatever the caller sent.
                grupaPr = "";
                string wargrup = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string zapytanie = string.Format(
                        @"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id"
                        , "");
                // Each per-contractor subquery is built as an open "isnull((select" fragment.
                // wargrup is appended, then the parenthesis is closed with a default: zamid falls
                // back to 0, status_id to 1 and jestzam to ''.
                zapytanie += string.Format(@"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",
                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(datazam), "Dz.DATA", DateTime.Today.AddDays(datazam)) );
                zapytanie += wargrup;
                zapytanie += "),0) as zamid";

                zapytanie += string.Format(@"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",
                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(datazam), "Dz.DATA", DateTime.Today.AddDays(datazam)));
                zapytanie += wargrup;
                zapytanie += "),1) as status_id";

                zapytanie += string.Format(@"
                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",
                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(datazam), "Dz.DATA", DateTime.Today.AddDays(datazam)));
                zapytanie += wargrup;
                zapytanie += "),'') as jestzam";

                // jestdz concatenates two lookups on the return date, one in dok_dz and one in
                // dok_pw. It is therefore '', 'ZWROT', or 'ZWROTZWROT' when both tables hold a
                // document.
                zapytanie += string.Format(@"
                        ,isnull((select top 1 'ZWROT' from dok_dz as dz where dz.konh_id=k.konh_id and {0}",
                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(datadzzwr), "Dz.ddout_data_wyst", DateTime.Today.AddDays(datadzzwr)));
                zapytanie += wargrup;
                zapytanie += "),'')";

                zapytanie += string.Format(@"
                        +isnull((select top 1 'ZWROT' from dok_pw as dz where dz.konh_id=k.konh_id and {0}",
                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(datadzzwr), "Dz.ddout_data_wyst", DateTime.Today.AddDays(datadzzwr)));
                zapytanie += wargrup;
                zapytanie += "),'')";


                zapytanie += string.Format(" as jestdz");

                // jestszab is 'SZABLON' when the contractor has an active template row with
                // czyswiateczne=0 and nonzero ilosc1. The row must also match the day text
                // zmi.Conver_Szablony returns for the order date, and the template kind stored in
                // kontrahenci_parametry, or 0 when none is stored.
                zapytanie += string.Format(@"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')",
            zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(datazam), "0"), wargrup);


                zapytanie += string.Format(" as jestszab");

                zapytanie += string.Format(@"
                    from kontrahenci as k
                        where 
                            konh_activ<>0 
                            and dozam<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)",
                zmr.ReplaceAmrykany(kier_skrot) );

                // Any tryb other than "całość", compared case-insensitively, keeps only
                // contractors whose order on that date has status 1 or who have no order, since a
                // missing status defaults to 1. A null tryb throws, and the method returns Błąd.
                if (!tryb.ToLower().Equals("całość"))
                {
                    zapytanie += string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ",
                    zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(datazam), "Dz.DATA", DateTime.Today.AddDays(datazam)));
                    zapytanie += wargrup;
                    zapytanie += "),1)=1";
                }
                if ((pb1.NIP.Equals("5550000011")) || (pb1.NIP.Equals("5550000022")))
                {
                    zapytanie += string.Format(@"
                        order by k.konh_numer",
                        "");
                }
                else
                {
                    zapytanie += string.Format(@"
                        order by k.konh_nazwa",
                        "");
                }
                // These nine names must match aliases or columns in the SELECT. This list, not the
                // SELECT, fixes the order handed to the helper, so konh_naz_skrot comes after
                // jestdz here.
                string[] ListaKolumn = new string[9];
                ListaKolumn = new string[9];
                ListaKolumn[0] = "konh_kod";
                ListaKolumn[1] = "nazwa";
                ListaKolumn[2] = "konh_id";
                ListaKolumn[3] = "jestzam";
                ListaKolumn[4] = "jestdz";
                ListaKolumn[5] = "konh_naz_skrot";
                ListaKolumn[6] = "jestszab";
                ListaKolumn[7] = "zamid";
                ListaKolumn[8] = "status_id";



                string ret = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, ListaKolumn, "#", "!@$!");

                return ret;
            }
            catch (Exception x)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_Lista:" + x.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sets the column named ilosc followed by kurs to 0 on every line of order zamid. For
        /// example, kurs "2" targets t.ilosc2, and a null or empty kurs targets t.ilosc. kurs may
        /// hold only letters and digits because it becomes part of a column name.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                if ((kurs != null && !kurs.All(char.IsLetterOrDigit)) || !JestLiczba(zamid))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }


                string zapytanie = "";
                zapytanie = string.Format(@"update t set t.ilosc"+kurs+"=0 from dok_zam_zawart as t where zam_id="+ zmr.ReplaceAmrykany(zamid),"");
                
                // The helper's result is not read. "mk_zeruj_zamowienie:OK" is returned whenever
                // no exception occurs, even if no line matched zamid.
                pb1.WykonajUPD(user, g, idurzadzenia, zapytanie);


                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception x)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + x.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + x.ToString();
            }
        }
        


    }
}
