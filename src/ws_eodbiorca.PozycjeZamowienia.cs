/*
 * Web-service methods that add order lines and open inventory documents, returning plain status
 * strings instead of throwing. mk_Dodaj_zam_pozycje_pkod and mk_Dodaj_zam_pozycje turn a product
 * code or short name into a prod_id and pass it to mk_Dodaj_zam_pozycje_pid, which does the real
 * work. That method checks its input, applies delivery-date cut-offs for two NIP values, and makes
 * sure a 'popraw' header row exists in usunieto. It then updates or inserts the dok_zam_zawart
 * line, mirrors it in usunieto_zawart and can add a dok_zam_komentarze row.
 * mk_czy_mozna_modyfikowac_inwetarzycaje runs an existence query over products, and mk_Dodaj_inw
 * returns today's matching inventory document or creates a numbered one. Each method returns "Brak
 * init" when dokdok is empty.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Printing;

using System.ServiceModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Data.SqlTypes;
using System.Web.Script.Serialization;
using System.Runtime.ConstrainedExecution;
using System.Data.Sql;
using System.Web.Configuration;
using System.Security.Cryptography.X509Certificates;



namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        #region Zamówienia

        #region Pozycje zamówień



        /// <summary>
        /// Returns "!pusta!" for every NIP except one. For that NIP it runs one query: it gives the
        /// "jest" column when at least one active product (prod_on and act_sale both non-zero) in
        /// the requested group has no order line for this store on the target date, and no usunieto
        /// entry logged by this user and device for that date. Failures are logged and return
        /// "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(string user, string g, string idurzadzenia,
                string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            try
            {

                // The token is checked under this method's name before any query runs; a failed
                // check returns "Błąd" without logging here.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje"))
                {
                    return "Błąd";
                }

                string zapytanie = "";
                

                if (!pb1.NIP.Equals("6412035347"))
                {
                    return "!pusta!";
                }



                int i_dzisiaj = 0;

                // dni is a day offset from today, used for every date condition below; for example
                // "1" run on a Monday targets Tuesday.
                i_dzisiaj = zmr.varlong(dni);

                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD",
                                                                  zmr.ReplaceAmrykany(grupaPr));

                // i_user_id is the login id found for the store short name; the usunieto subquery
                // matches it against login_id.
                string i_user_id = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                // The first subquery looks for an order line of this product for the store's
                // contractor that matches the date filter in {1}. The second looks for a
                // 'zamowienia' correction entry by the same login, user name and 'ANDR:' device,
                // for the same product and contractor. The product qualifies only when both
                // subqueries are null. An unknown store short name resolves through isnull to
                // contractor id 0.
                zapytanie = @"SELECT 
                        top 1 1 as jest
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0
                            and (select top 1 1   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id = dz.zam_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        ) is null 
                            and
                                (SELECT top 1 1 FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                ) is null";

                zapytanie = string.Format(zapytanie,
                                zmr.ReplaceAmrykany(sklep_skrot),
                                zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dzisiaj), "Dz.DATA", DateTime.Today.AddDays(i_dzisiaj)),

                                                zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(i_dzisiaj), "0"),
                                 zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dzisiaj - 7), "Dz.DATA", DateTime.Today.AddDays(i_dzisiaj - 7)),
                                 "",
                                 zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(i_dzisiaj), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(i_dzisiaj)),
                                 i_user_id, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));

                // The group filter is built for the dz alias and is rewritten to p here, because
                // it is appended after the subqueries and so filters the outer produkty row.
                zapytanie += warunek_grpr.Replace("dz.", "p.") + @"
                        order by p.prod_numer_id";

                string[] tabWynik = new string[] { "jest" };
                // The query selects only the "jest" column, so the result is that column's value
                // for the first qualifying product, or whatever this call returns when no row
                // matches.
                string wynik = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, tabWynik, "#", "!@$!");
                return wynik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Dodaje pozycję do zamówienia (ADD DO ZAM)
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pkod(string user, string g, string idurzadzenia, string zamid,
           string prod_kod, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // A decimal comma becomes a dot before the quantity is passed on, so "2,5" arrives as
            // "2.5".
            ilosc = ilosc.Replace(",", ".");

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);

            string pid = "0";
            // Empty codes never match, and products whose DOZAM is 0 are excluded, so they are
            // reported as missing.
            string zapytanie = @"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0";
            zapytanie = string.Format(zapytanie, zmr.ReplaceAmrykany(prod_kod));

            string[] tabWynik = new string[] { "prod_id" };
            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, tabWynik);
            // When the select gives no element, the index throws and the catch leaves pid at "0",
            // which becomes the "Brak ASORTYMENTU" reply below.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik[0]);
                pid = wynik[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }


            // Both "0" and an empty id mean the product was not found, so the pid-based method is
            // never called with them.
            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }

            string zwr = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid,
              pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);

            // An empty reply from the pid-based method is turned into the "!pusta!" marker.
            if (zwr.Equals(""))
            {
                zwr = "!pusta!";
            }
            return zwr;
        }

        /// <summary>
        /// Dodaje pozycję do zamówienia (ADD DO ZAM)
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia, string zamid,
            string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // Same normalisation as in the code-based variant: "2,5" becomes "2.5".
            ilosc = ilosc.Replace(",", ".");

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);

            string pid = "0";
            // Unlike the code-based lookup, this one does not check DOZAM, so any product with a
            // matching non-empty short name is accepted.
            string zapytanie = @"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot<>'' and prod_naz_skrot='{0}'";
            zapytanie = string.Format(zapytanie, zmr.ReplaceAmrykany(prod_skrot));

            string[] tabWynik = new string[] { "prod_id" };
            string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, tabWynik);
            // A missing row makes wynik[0] throw, and pid stays "0".
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + wynik[0]);
                pid = wynik[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }


            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }

            // Both lookup methods send the resolved id through this single path, so every
            // validation and cut-off rule is applied once, in mk_Dodaj_zam_pozycje_pid.
            string zwr = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid,
              pid, ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);

            if (zwr.Equals(""))
            {
                zwr = "!pusta!";
            }
            return zwr;
        }


        /// <summary>
        /// Dodaje pozycję do zamówienia (ADD DO ZAM)
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid(string user, string g, string idurzadzenia, string zamid,
            string pid, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // The comma-to-dot step is repeated here because this is also a web method that can be
            // called directly.
            ilosc = ilosc.Replace(",", ".");

            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje"))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            long lZamid, lPid;
            // Both ids must parse as long before they are placed unquoted into the SQL below;
            // "12a" or an empty string is rejected.
            if (!long.TryParse(zamid, out lZamid) || !long.TryParse(pid, out lPid))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            decimal dIlosc;
            // Parsing uses the invariant culture with only a sign, a decimal point and outer
            // whitespace allowed: "-1.5" passes, while "1 000" and "1e3" fail.
            if (!decimal.TryParse(ilosc, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out dIlosc))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            // kurs is appended to a column name such as [ilosc{7}], so only digits are accepted;
            // "3" targets [ilosc3] and an empty value targets [ilosc]. A null kurs passes this
            // check.
            if (kurs != null && !Regex.IsMatch(kurs, "^[0-9]*$"))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            //BLOKADA
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                // The order's date and production group are read from dok_zam. Only the first ten
                // characters of the date are parsed, as yyyy-MM-dd.
                string zapytanie = string.Format(@"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                string[] tabWynik = new string[] { "data", "id_grprod" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, tabWynik);
                string data = wynik[0].Substring(0, 10);

                DateTime dataPick;
                string grprod = "";
                try
                {
                    dataPick = DateTime.ParseExact(data, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    grprod = wynik[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dataPick.ToString());
                }
                catch (Exception e) { return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + data + ":" + e.ToString(); }


                // Cut-off rules: an order date earlier than today plus two days is always refused.
                // For a Saturday date that is exactly two days ahead, entry closes at 10:00. For
                // other days exactly two days ahead, it closes at 20:00 for group "10" and at
                // 17:00 otherwise. Example: on Wednesday at 18:00, a Friday order is refused for
                // group "5" but accepted for group "10".
                if (zmr.dzieńTyg(dataPick).Equals("so"))
                {
                    //sobota
                    if (dataPick < DateTime.Today.Date.AddDays(2))
                        return "Zakaz wprowadzania zamówień na dzień:" + dataPick.ToString();
                    if ((dataPick == DateTime.Today.Date.AddDays(2)) && (DateTime.Now.Hour >= 10))
                        return "Zakaz wprowadzania zamówień na dzień:" + dataPick.ToString() + ", po 10.";
                }
                else
                {
                    if (dataPick < DateTime.Today.Date.AddDays(2))
                        return "Zakaz wprowadzania zamówień na dzień:" + dataPick.ToString();
                    if (dataPick == DateTime.Today.Date.AddDays(2))
                    {
                        if (grprod.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20)
                                return "Zakaz wprowadzania zamówień na dzień:" + dataPick.ToString() + ", po 20.";
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17)
                                return "Zakaz wprowadzania zamówień na dzień:" + dataPick.ToString() + ", po 17.";
                        }
                    }
                }
            }

            try
            {

                // A second token check, this time without a method name, runs inside the try block
                // so that any exception it throws is logged and reported.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Dodaj_zam_pozycje-Błąd(1):";
                }

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                ilosc = ilosc.Replace(",", ".");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);


                string zwrwo = "OK";

                //sprawdź czy ilość nie powoduje różnicy

                zwrwo = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);
                if (!zwrwo.Equals("OK"))
                {
                    return "Błąd:" + zwrwo;
                }

                string iUser = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));


                //Dodanie do usunieto = >>
                string DDOUT_ID = "";
                string dt = "0";
                // Up to four passes: each pass reads the newest matching usunieto row for this
                // order, login, user and device. When none exists, one is inserted and the next
                // pass reads it back. When one is found, the loop stops with its poprawiano_id in
                // dt. Example: pass 1 finds nothing and inserts a row; pass 2 reads 123, so dt
                // becomes "123". An exception is logged and the next pass starts.
                for (int iff = 0; iff < 4; iff++)
                {
                    try
                    {
                        //sprawdzanie czy mamy już
                        string zapytaniedd = string.Format(
                            "SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' " +
                            "and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",
                            zmr.ReplaceAmrykany(zamid), iUser, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));

                        string[] tabWynikdd = new string[] { "poprawiano_id" };
                        string[] wynikdd = pb1.SQL_Select(user, g, idurzadzenia, zapytaniedd, tabWynikdd);
                        dt = wynikdd[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + dt);

                        if (zmr.varlong(dt) <= 0)
                        {
                            //dodanie
                            string zapytaniedd2 = string.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}", iUser, zmr.ReplaceAmrykany(zamid),
                                  zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                            pb1.WykonajIIN(user, g, idurzadzenia, zapytaniedd2);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Bład ododania usunieto:" + e.ToString());
                    }
                }

                // Looks for an existing line of this product in the order. When reading fails,
                // countt falls back to "0" and DDOUT_ID to "-1", which sends the flow to the
                // insert branch below.
                string countt = "0";
                try
                {

                    //ZAM SPR
                    string zapytaniedd2 = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}",
                        zmr.ReplaceAmrykany(zamid), pid);

                    string[] tabWynikdd2 = new string[] { "countt", "id_poz" };
                    string[] wynikdd2 = pb1.SQL_Select(user, g, idurzadzenia, zapytaniedd2, tabWynikdd2);
                    countt = wynikdd2[0];
                    DDOUT_ID = wynikdd2[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + DDOUT_ID);
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + e.ToString());
                    countt = "0";
                    DDOUT_ID = "-1";
                }



                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);

                // For one NIP, the new quantity is added to the existing one instead of replacing
                // it: with 3 already ordered and 2 sent, the result is 5 rather than 2.
                bool dodawajIlosc = false;
                if (pb1.NIP.Equals("5751893745"))
                {
                    dodawajIlosc = true;
                }

                // An existing line is changed in place unless trybppd is "Dodaj". "Dodaj" always
                // inserts a separate line, even when the product is already in the order.
                if (!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);

                    string zapytanie = "";
                    if (dodawajIlosc)
                    {
                        zapytanie = string.Format(@"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), 1, "",
                         zmr.ReplaceAmrykany(zamid), pid, countt, iUser, zmr.ReplaceAmrykany(kurs));
                    }
                    else
                    {
                        // Default mode: the chosen quantity column is overwritten with the sent
                        // value. Every write in this method sets ilosc_wds to 1 and zlogin_id to
                        // the store login.
                        zapytanie = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), 1, "",
                         zmr.ReplaceAmrykany(zamid), pid, countt, iUser, zmr.ReplaceAmrykany(kurs));
                    }

                    pb1.WykonajUPD(user, g, idurzadzenia, zapytanie);
                    //dodaj do popraw
                    if (!dt.Equals(""))
                    {
                        string zapytaniedd2 = string.Format(@"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                          dt, zmr.ReplaceAmrykany(zamid), pid, countt, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, zapytaniedd2);
                    }

                    //usunięcie pozycji z zerową ilością
                    if (ilosc.Equals("0"))
                    {

                        zapytanie = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0",
                    zmr.ReplaceAmrykany(zamid));

                        pb1.WykonajDEL(user, g, idurzadzenia, zapytanie);
                    }

                    // A non-empty odbiorca adds a comment row tied to the line's zam_id, prod_id
                    // and id_poz, with wyjazd set to 0.
                    if (!odbiorca.Equals(""))
                    {
                        //dodanie
                        string zapytaniedd3 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                          zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, countt);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + zapytaniedd3);
                        pb1.WykonajIIN(user, g, idurzadzenia, zapytaniedd3);
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);

                    try
                    {
                        // The new line number is the highest id_poz in the order plus one: with 7
                        // as the highest, the new line gets 8. When reading fails, the line number
                        // is "1".
                        string zapytaniedd2 = string.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc",
                        zmr.ReplaceAmrykany(zamid));

                        string[] tabWynikdd2 = new string[] { "id_poz" };
                        string[] wynikdd2 = pb1.SQL_Select(user, g, idurzadzenia, zapytaniedd2, tabWynikdd2);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynikdd2[0]);
                        DDOUT_ID = wynikdd2[0];

                        try
                        {
                            DDOUT_ID = (zmr.varlong(DDOUT_ID) + 1).ToString();
                        }
                        catch
                        {
                            DDOUT_ID = "1";
                        }
                    }
                    catch (Exception e)
                    {
                        DDOUT_ID = "1";
                    }

                    //dodanie lub sprawdzenie
                    if (!ilosc.Equals("0"))
                    {
                        // The insert selects from produkty by prod_id, so no row is added when the
                        // product id does not exist.
                        string zapytaniedd2 = string.Format(@"Insert into dok_zam_zawart (
                        zam_id,[id_poz]
                        ,[ilosc{6}]
                        ,prod_id
                        ,[ilosc_wds]
                        ,zlogin_id
                        ) select top 1 
                        {0},{1}
                        ,{2}
                        ,{3}
                        ,{4}
                        ,{5}
                        from produkty where prod_id={3}",
                            zmr.ReplaceAmrykany(zamid), DDOUT_ID, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, iUser,
                             zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, zapytaniedd2);
                    }

                    //Dodaj do popraw
                    string zapytaniedd23 = string.Format(@"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}",
                        zmr.ReplaceAmrykany(zamid), DDOUT_ID, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                        pid, 1, dt);
                    pb1.WykonajIIN(user, g, idurzadzenia, zapytaniedd23);

                    if (!odbiorca.Equals(""))
                    {
                        //dodanie
                        string zapytaniedd3 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                          zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, DDOUT_ID);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + zapytaniedd3);
                        pb1.WykonajIIN(user, g, idurzadzenia, zapytaniedd3);
                    }
                }


                // On success the reply carries the order id, which callers can tell apart from the
                // "-Błąd" replies.
                return "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                // Errors raised after validation are logged, and the full exception text is
                // returned to the caller.
                return "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }
        }
        #endregion


        #endregion


        #region inwentaryzacje
        /// <summary>
        /// Returns the id of an inventory document opened today in table Tablica for the same
        /// warehouse, production group and store. If none exists, it creates one and returns the
        /// new id. Names that resolve to nothing fall back to id 0 through isnull.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string Tablica,
                    string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw"))
            {
                return "Błąd";
            }

            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);

                // Tablica is placed into the SQL as a table name, so only letters, digits and
                // underscores are accepted; null or anything else returns "Błąd".
                if (Tablica == null || !Regex.IsMatch(Tablica, "^[A-Za-z0-9_]+$"))
                {
                    return "Błąd";
                }

                //sprawdzamy czy nie ma jakiegoś dokumentu
                string zapytanie = "";

                // The date filter on ddout_data_wyst is built for today, so only a document from
                // the current day is reused.
                zapytanie = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", Tablica,
                       zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g,
                                             idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today)
                                      );
                string[] tabWynik = new string[] { "DDOUT_ID" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, tabWynik);


                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wynik[0]);

                    // A found id is returned at once. An empty value or a read exception falls
                    // through and a new document is created.
                    if (!wynik[0].Equals(""))
                    {
                        return wynik[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());

                }
                //nie ma więc dodajemy
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                zapytanie = "";
                // num_ndok is the year's highest number for this warehouse among rows with smz_id
                // 0, plus one. DDOUT_NUMER is that number, then "/month/year", then the Magazyn2
                // suffix. Example: with 41 as the highest number in month 3, it is "42/3/"
                // followed by the year and the suffix. STATUS_ID is '1'.
                zapytanie = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{9}'), 0)
                                )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(Tablica),
                                zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(GrupaProd));
                string zwr = pb1.WykonajIIN_pusta(user, g, idurzadzenia, zapytanie);

                // "wykonano" marks a successful insert. Any other reply is passed back to the
                // caller, with an empty reply turned into "!pusta!".
                if (zwr.Equals("wykonano"))
                {
                    //pobranie wartości IDENT  
                    string zapytanie1 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} where id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{1}'),0) and magazyn_id = isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{3}'), 0) order by DDOUT_ID desc", Tablica, zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd));
                    string[] tabWynik1 = new string[] { "DDOUT_ID" };
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, zapytanie1, tabWynik1);
                    try
                    {
                        string ss1 = wynik1[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + ss1);
                        if (ss1.Equals(""))
                        {
                            ss1 = "!pusta!";
                        }
                        return ss1;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";

                    }
                }
                else
                {
                    if (zwr.Equals(""))
                    {
                        zwr = "!pusta!";
                    }
                    return zwr;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + e.ToString());
                return "Błąd";
            }


        }
        #endregion

    }
}
