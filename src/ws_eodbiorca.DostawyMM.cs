using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    /// <summary>
    /// Summary description for ws_eodbiorca
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {

        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "eodbiorca");
        Proste zmr = new Proste();
        Wspolne zmw = new Wspolne();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();
        /// <summary>
        /// Header table name; "_zawart" is added to it for the line table. Every method returns
        /// "Brak init" when it is empty.
        /// </summary>
        string dokdok = "dok_dd";
        string dokzwr = "dok_dz";

        [WebMethod]
        public string mk_czy_sa_dokumenty_do_potwierdzenia(string user, string g, string idurzadzenia
                        , string sklep_skrot
                        , string grupaPr
                        , string dzienYYYYMMDD)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user,g,idurzadzenia,"Brak init");
                return "Brak init";
            }

            try
            {
                if (!pb1.IsTokenOkIU(user,  g,  idurzadzenia, "mk_czy_sa_dokumenty_do_potwierdzenia"))
                {
                    return "Błąd";
                }

                string SQLSTR = "";

                DateTime d1 = new DateTime();
                if (dzienYYYYMMDD.Equals(""))
                {
                    d1 = DateTime.Today.Date;
                }
                else
                {
                    // The text is parsed by ToDateTimeMMDDYYYY with '/', ':' and ',' as
                    // separators; an empty string means today.
                    d1 = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD,'/',':',',');
                }

                string SW = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));
                // Only {0} and {5} appear in the text; arguments {1} to {4} are empty fillers. SW
                // is appended after the date condition and before ORDER BY.
                SQLSTR = string.Format(@"SELECT 
                    dz.ddout_numer
                    from " + dokdok + @" as dz where 
                        data_potwierdzenia_przez_sklep is null
                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                        and {5}
                    "
                    , (zmr.ReplaceAmrykany(sklep_skrot)), "", "", "", "",
                     (zmr.Dat(user, g, idurzadzenia, d1.Date, "Dz.ddout_data_wyst", (d1.Date))));
                SQLSTR = SQLSTR + SW;
                SQLSTR = SQLSTR + string.Format(@"
                        order by dz.ddout_numer");
                string[] kolumny = { "ddout_numer"};

                String wyn = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSTR, kolumny, "#", "!@$!");

                return wyn;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user,g,idurzadzenia,"Błądmk_czy_sa_dokumenty_do_potwierdzenia:" +ex.ToString());
                // This method returns the full exception text to the caller.
                // mk_czy_sa_musibycwprowadzone and the MM add methods return only "Błąd".
                return "Błąd:"+ex.ToString();
            }
        }

        [WebMethod]
        public string mk_czy_sa_musibycwprowadzone(string user, string g, string idurzadzenia
                        , string sklep_skrot
                        , string grupaPr)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_sa_musibycwprowadzone"))
                {
                    return "Błąd";
                }

                string SQLSTR = "";

                DateTime d1 = DateTime.Today.Date;

                string SW = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));


                // {4} puts SW inside the order-lines subquery, and {11} requires
                // CzyProdukujemyStrSW for "p" to equal 0. A product is listed when it must be
                // entered, has no ordered quantity for today, and has no comment with OdbiorcaStr1
                // filled in.
                SQLSTR = string.Format(@"SELECT 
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
                     and {11}=0"
                    , (zmr.ReplaceAmrykany(sklep_skrot)), (zmr.Dat(user, g, idurzadzenia, d1.Date, "Dz.DATA", (d1.Date))), "", "", SW, "", "", "", "", "", "", zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, d1.Date, "p"));
             
                // SW is appended again for the outer query, with its "dz." prefixes rewritten to
                // "p.".
                SQLSTR = SQLSTR + (SW.Replace("dz.", "p."));
                SQLSTR = SQLSTR + string.Format(@"
                        order by p.prod_numer_id");
                string[] kolumny = { "prod_nazwa_id" };

                String wyn = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSTR, kolumny, "#", "!@$!");

                return wyn;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_czy_sa_musibycwprowadzone:" + ex.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string mk_dost_Lista(string user, string g, string idurzadzenia
                        , string sklep_skrot
                        , string grupaPr
                        , string dni
                        , string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_dost_Lista"))
                {
                    return "Błąd";
                }

                string SQLSTR = "";
                int inte = 0;
                // dni is a day offset from today: "0" means today and "-1" means yesterday.
                inte = zmr.varlong(dni);

                string SW = zms.SYS_WAR_grpr(user, g, idurzadzenia, "d.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));

                SQLSTR = string.Format(@"SELECT 
                        d.ddout_id 
                        ,d.ddout_numer
                        ,isnull((select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.id_sklepu),'Centrala') as sklep
                        ,d.zmiany_nr as kurs
                        ,(case when d.data_potwierdzenia_przez_sklep is null then 1 else 0 end) as status_id
                        from " + (dokdok) + @" as d where 1=1
                            and (select top 1 k.konh_naz_skrot from kontrahenci as k where k.konh_id=d.konh_id)='{0}'
                            and d.status_id=0
                            and {1}
                            {2}
                        ", (zmr.ReplaceAmrykany(sklep_skrot)),
                                (zmr.Dat(user, g, idurzadzenia, (System.DateTime.Today.AddDays(inte)), "d.ddout_data_wyst", (System.DateTime.Today.AddDays(inte)))), SW);
                // Any tryb other than "całość" (compared case-insensitively) keeps only
                // unconfirmed documents. A null tryb throws and ends in the catch below.
                if (!(tryb.ToLower().Equals("całość")))
                {
                    SQLSTR = SQLSTR + string.Format(@"
                            and d.data_potwierdzenia_przez_sklep is null"
                                 );


                }
                SQLSTR = SQLSTR + string.Format(@"
                        order by d.ddout_id");
                string[] kolumny = { "ddout_id", "ddout_numer", "sklep", "kurs", "status_id" };

                String wyn = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSTR, kolumny, "#", "!@$!");

                return wyn;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user,g,idurzadzenia,"Błądmk_dost_Lista:" +ex.ToString());
                return "Błąd:mk_dost_Lista:"+ex.ToString();
            }
        }

        [WebMethod]
        public string mk_MM_Lista_pozycje(string user, string g, string idurzadzenia
                        , string sklep_skrot
                        , string grupaPr
                        , string dni
                        , string tryb
                        , string ddout_id
                        , string na_sklep_skrot)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje"))
                {
                    return "Błąd";
                }

                string SQLSTR = "";
                int inte = 0;
                inte = zmr.varlong(dni);
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:1");
                string SW = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", (zmr.ReplaceAmrykany(grupaPr)));
                // With no document id, quantities are summed over all of the day's documents, with
                // konh_id from na_sklep_skrot and id_sklepu from sklep_skrot, and SW is also
                // placed inside the subquery.
                if (ddout_id.Equals("")) //stworzenie nowego dok.
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:2");
                    SQLSTR = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + (dokdok) + @"_zawart as dzz inner join " + (dokdok) + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0", (zmr.ReplaceAmrykany(sklep_skrot)),
                      (zmr.Dat(user, g, idurzadzenia, (System.DateTime.Today.AddDays(inte)), "Dz.ddout_data_wyst", (System.DateTime.Today.AddDays(inte)))),
                       "", "", SW, (zmr.ReplaceAmrykany(na_sklep_skrot)));
                    // Outside "całość" mode the same sum is repeated as a filter, so only products
                    // with a non-zero quantity are returned.
                    if (!(tryb.ToLower().Equals("całość")))
                    {
                        SQLSTR = SQLSTR + string.Format(@"
                        and ((
                        isnull((select sum(dzz.zddout_ilosc) from " + (dokdok) + @"_zawart as dzz inner join " + (dokdok) + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{5}'),0)
                                        and dz.id_sklepu=isnull((select top 1 konh_id from  kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ))", (zmr.ReplaceAmrykany(sklep_skrot)),
                      (zmr.Dat(user, g, idurzadzenia, (System.DateTime.Today.AddDays(inte)), "Dz.ddout_data_wyst", (System.DateTime.Today.AddDays(inte)))),
                       "", "", SW, (zmr.ReplaceAmrykany(na_sklep_skrot)));

                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:3");
                    long ddoutTest;
                    // A non-numeric id is rejected before it is put into SQL.
                    if (!long.TryParse(ddout_id, out ddoutTest))
                    {
                        return "Błąd";
                    }
                    string SW2 = "";
                    // Only {2} (the document id) is used in this text. SW2 is empty, so SW is
                    // applied only to the outer query further down.
                    SQLSTR = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select sum(dzz.zddout_ilosc) from " + (dokdok) + @"_zawart as dzz inner join " + (dokdok) + @" as dz on dzz.ddout_id=dz.ddout_id
                                        where dzz.prod_id=p.prod_id 
                                        and dz.ddout_id={2}
                         ),0) as ilosc
                        from produkty as p where 1=1
                            and prod_on <> 0 and ACT_mobile_sklep <> 0", (zmr.ReplaceAmrykany(sklep_skrot)),
                      (zmr.Dat(user, g, idurzadzenia, (System.DateTime.Today.AddDays(inte)), "Dz.ddout_data_wyst", (System.DateTime.Today.AddDays(inte)))),
                       (zmr.ReplaceAmrykany(ddout_id)), SW2, SW);
                    if (!(tryb.ToLower().Equals("całość")))
                    {
                        SQLSTR = SQLSTR + string.Format(@"
                        and isnull((select sum(dzz.zddout_ilosc) from " + (dokdok) + @"_zawart as dzz inner join " + (dokdok) + @" as dz on dzz.ddout_id=dz.ddout_id
                                    where dzz.prod_id=p.prod_id and dz.ddout_id={2} 
                                   ),0) <>0
                            ", (zmr.ReplaceAmrykany(sklep_skrot)),
                      (zmr.Dat(user, g, idurzadzenia, (System.DateTime.Today.AddDays(inte)), "Dz.ddout_data_wyst", (System.DateTime.Today.AddDays(inte)))),
                       (zmr.ReplaceAmrykany(ddout_id)), SW2, SW);

                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:4");
                // Appended after the optional filter so it joins the outer WHERE; "dz." is
                // rewritten to "p." because here it filters products.
                SQLSTR = SQLSTR + (SW.Replace("dz.", "p."));
                SQLSTR = SQLSTR + string.Format(@"
                        order by p.prod_numer_id");
                pb1.dologuIU(user, g, idurzadzenia, "mk_MM_Lista_pozycje:5");
                string[] kolumny = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id" };

                String wyn = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQLSTR, kolumny, "#", "!@$!");

                return wyn;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user,g,idurzadzenia,"Błądmk_MM_Lista_pozycje:" +ex.ToString());
                return "Błąd:mk_MM_Lista_pozycje:"+ex.ToString();
            }
        }

        [WebMethod]
        public string mk_Dodaj_MM_pozycje(string user, string g, string idurzadzenia, 
            string Tablica,
            string MMId,
            string prod_skrot,
            string Ilosc
            )
        {
            // Runs before any try, so a null Ilosc throws straight back to the SOAP caller.
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // The caller's Tablica is ignored; lines always go to the dokdok tables.
            Tablica = dokdok;


            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM_pozycje_prod_skrot:prod_skrot:"+prod_skrot);
            String pid = "0";
            // Takes the first product with a non-empty prod_kod and this short name.
            string sqlg = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] colNames = { "prod_id" };
            string[] mags = pb1.SQL_Select(user, g, idurzadzenia, sqlg, colNames);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:"+mags[0]);
                // If reading the first element fails, pid falls back to "0", which is answered
                // with "Brak ASORTYMENTU".
                pid = mags[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :"+prod_skrot;
            }

            // This method does no token check of its own; the check happens inside
            // wew_mk_Dodaj_MM_pozycje_pid.
            string wyn = mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, Tablica, MMId, pid, Ilosc);
            if (wyn.Equals(""))
            {
                wyn = "!pusta!";
            }

            return wyn;

        }



        [WebMethod]
        public string mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, 
            string Tablica,
            string MMId,
            string pid,
            string Ilosc
            )
        {
            Ilosc = Ilosc.Replace(",", ".");
            // As in mk_Dodaj_MM_pozycje, any Tablica sent by the caller is replaced by dokdok.
            string Tbl = dokdok;
            string wyn = wew_mk_Dodaj_MM_pozycje_pid(user, g, idurzadzenia, Tbl, MMId, pid, Ilosc);
            // An empty result is sent as "!pusta!", so callers never receive an empty string.
            if (wyn.Equals(""))
            {
                wyn = "!pusta!";
            }
            return wyn;

        }

        public string wew_mk_Dodaj_MM_pozycje_pid(string user, string g, string idurzadzenia, 
            string Tablica,
            string MMId,
            string pid,
            string Ilosc
            )
        {
            Ilosc = Ilosc.Replace(",", ".");
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }


            // The token check sits outside the try, so an exception thrown by it is not caught or
            // logged here.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(MMID):" + MMId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_dost_pozycje_pid(ILOSC):" + Ilosc);



                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:"+pid);
                    return "Błąd";
                }

                long numTest;
                decimal ilTest;
                // MMId and pid must parse as long and Ilosc as an invariant-culture decimal. The
                // comma is already a dot here, so "2,5" passes as 2.5, but "1.234,5" becomes
                // "1.234.5" and is rejected.
                if (!long.TryParse(MMId, out numTest) || !long.TryParse(pid, out numTest)
                    || !decimal.TryParse(Ilosc, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out ilTest))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Błędne dane pozycji");
                    return "Błąd";
                }

                
                //Sprawdzamy konh_id
                int konh_id = 0;
                // konh_id comes from the document header. If the read fails it stays 0, and the
                // last-price lookups below then filter on konh_id 0.
                string sqlg = string.Format(@"SELECT top 1 konh_id " 
                                    + "FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(MMId)+" ", zmr.ReplaceAmrykany(Tablica));
                string[] colNames = { "konh_id" };
                string[] mags = pb1.SQL_Select(user, g, idurzadzenia, sqlg, colNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + mags[0]);
                    konh_id = zmr.varlong(mags[0]);
                }
                catch
                {
                    konh_id = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id");
                }

                //Sprawdzamy ID_POZ

                int pozid = 0;
                // Looks up the highest id_poz already holding this product in the document. 0 (no
                // row or a read failure) means the product is new there and gets inserted;
                // otherwise that one line is updated.
                string sqlh = string.Format(@"SELECT top 1 id_poz " 
                                    + "FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid)+" order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                string[] colNamess = { "id_poz" };
                string[] magss = pb1.SQL_Select(user, g, idurzadzenia, sqlh, colNamess);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + magss[0]);
                    pozid = zmr.varlong(magss[0]);
                }
                catch
                {
                    pozid = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }

                //Dodajemy lub Poprawiamy


                string wyn = "";

                if (pozid == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    //Licznik pozycji;
                    string sqlx = string.Format(@"SELECT top 1 id_poz " 
                                    + "FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(MMId)+" order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                    string[] colNamesx = { "id_poz" };
                    string[] magsx = pb1.SQL_Select(user, g, idurzadzenia, sqlx, colNamesx);
                    pozid = 0;
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + magsx[0]);
                        pozid = zmr.varlong(magsx[0]);
                    }
                    catch
                    {
                        pozid = 0;
                    }

                    pozid++;
                    string CenaMag ="0";

//Wyszukujemy Wyszukujemy Ostatnią Cenę
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + pozid.ToString());


                    string eTbl = "";
                    eTbl = dokdok;

                    // Each price column is copied from the newest line for the same konh_id and
                    // product (highest ddout_id, then highest id_poz), or 0 if there is none.
                    // These are SQL expressions placed inside VALUES, so the database evaluates
                    // them during the insert, before the new row exists.
                    string CENY_N = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string CENY_B = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string Rabat = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string zddout_vat = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string zddout_cena_n = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string zddout_cena_b = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string zddout_cena_n2 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);
                    string zddout_cena_b2 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", eTbl, konh_id, pid);



                    string sqli ="";
                    // Placeholders {4} and {7} are not used. {3} and {5} both carry Ilosc, so
                    // Zddout_ilosc and ilosc_na_magazyn start equal. CENAMAG and zid_parti are
                    // always "0".
                    sqli = String.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz
                            ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                            Values({0},{1},{2},{3},{5},{6},{9}
                            ,{10},{11},{12},{13},{14},{15},{16},{17}
                            )"
                    ,zmr.ReplaceAmrykany(MMId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(CenaMag.Replace(",",".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), pozid
                    ,CENY_N, CENY_B, Rabat, zddout_vat, zddout_cena_n, zddout_cena_b, zddout_cena_n2, zddout_cena_b2
                    );
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda"+sqli);
                    wyn = pb1.WykonajIIN(user, g, idurzadzenia, sqli);
                    // Called right after the insert, whatever WykonajIIN returned.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, MMId, pozid);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:"+pozid);
                    // Runs before the update, while the line still holds its previous quantity.
                    // setmagazynDOK_ilosc_ runs after it with the new Ilosc.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, MMId, pozid);

                    string sqli2 = "";
                    sqli2 = String.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1}   from {0}_ZAWART as t where ddout_id=" + (zmr.ReplaceAmrykany(MMId))+" and id_poz="+pozid
                    , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    
                    wyn = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sqli2);
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, MMId, pozid,Ilosc);
                }

                // Licznag_ runs only when the statement reports "wykonano". The result is then
                // replaced by "mk_Dodaj_MM_pozycje:" plus MMId; any other result is passed back as
                // it is.
                if (wyn.Equals("wykonano"))
                {
                    zmm.Licznag_(user,g,idurzadzenia,Tablica,MMId);
                    wyn = "mk_Dodaj_MM_pozycje:" + MMId;
                }
                if (wyn.Equals(""))
                {
                    wyn = "!pusta!";
                }

                return wyn;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user,g,idurzadzenia,"Błąd:mk_Dodaj_MM_pozycje:" +ex.ToString());
                return "Błąd";
            }

        }

        [WebMethod]
        public string mk_Dodaj_MM(string user, string g, string idurzadzenia, 
            string Tablica,
            string sklep_skrot,
            string Magazyn,
            string na_sklep_skrot,
            string GrupaProd)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            Tablica = dokdok;

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_MM"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:"+sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_MM:na:" + na_sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                String Register = "";
                String WhereRegister = "";
                String nazwaRegister = "";

                Register = "M";
                // nazwaRegister is empty, so this branch matches any numer_dok_wis whose first
                // character is the register letter "M".
                if (nazwaRegister.Equals("") || nazwaRegister.Equals("0"))
                {
                    WhereRegister = " and substring(numer_dok_wis,1,1) = '"+Register+"'";



                }
                else
                {
                    Register = Register+nazwaRegister;
                    WhereRegister = " and numer_dok_wis = '" + Register + "'";
                }


                //Sprawdzamy czy nie ma już dokumentu na dany dzień, sklep, magazyn, grupę;
                String sqlg = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} as d 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{6}'),0)
                        {5}
                        and {4}
                        ", Tablica,
                        zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(na_sklep_skrot),
                                (zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "D.ddout_data_wyst", (System.DateTime.Today))), WhereRegister, zmr.ReplaceAmrykany(sklep_skrot));
                string[] colNames = { "DDOUT_ID" };
                string[] mags = pb1.SQL_Select(user, g, idurzadzenia, sqlg, colNames);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:"+mags[0]);
                    // An empty first value, or a read that throws (logged only), falls through to
                    // creating a new document.
                    if (!(mags[0].Equals("")))
                    {
                        return mags[0];
                    }
                }
                catch (Exception inne)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):"+inne.ToString());
                }

                //Dodajemy dostawę
                String sqli = "";
                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");


                // num_ndok is the highest num_ndok for this year and warehouse (smz_id=0), plus
                // one. If the highest is 41, the new document gets 42 and DDOUT_NUMER
                // "42/<month>/<year>" followed by Magazyn2 of the warehouse.
                sqli = String.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                ,'{8}'
                                ,29
                                ,'{9}'
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                                )"
                            , zmr.ReplaceAmrykany(na_sklep_skrot), System.DateTime.Now.Month.ToString(), System.DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica),
                            zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), Register, zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(GrupaProd)
                            );
                String wyn = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sqli);
                if (wyn.Equals("wykonano"))
                {
                    // The new row is found again by author, register, parties, warehouse and
                    // group, taking the highest DDOUT_ID. There is no date condition here.
                    sqlg = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} 
                        where FAKOUT_WYST='{1}'
                        and   numer_dok_wis='{2}'
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{4}'),0)
                        and   magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{5}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{6}'), 0)
                        order by DDOUT_ID desc", Tablica,
                        zmr.ReplaceAmrykany(user), Register, zmr.ReplaceAmrykany(na_sklep_skrot), zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd));
                    colNames = new string[1];
                    colNames[0] = "DDOUT_ID";
                    mags = pb1.SQL_Select(user, g, idurzadzenia, sqlg, colNames);
                    try
                    {
                        String idid = mags[0];
                        pb1.dologuIU(user,g,idurzadzenia,"mk_Dodaj_MM:"+idid);
                        // An empty id is turned into "!pusta!", so this branch never returns an
                        // empty string.
                        if (idid.Equals(""))
                        {
                            idid = "!pusta!";
                        }
                        return idid;

                    }
                    catch (Exception inne)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (mk_Dodaj_MM:1029a):" +inne.ToString());
                        return "Błąd";
                    }
                }
                else //Błąd
                {
                    if (wyn.Equals(""))
                    {
                        wyn = "!pusta!";
                    }
                    return wyn;
                }
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user,g,idurzadzenia,"Błąd:mk_Dodaj_MM:" +ex.ToString());
                return "Błąd";
            }
        }


    }
}
