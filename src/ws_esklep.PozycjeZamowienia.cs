using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.Script.Serialization;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Answers for one NIP value only; other NIP values get "!pusta!" and a failed token gets
        /// "Błąd". A "jest" row comes back when at least one active product has neither an order
        /// line for the shop on the target day nor a deletion record by this login, user and device
        /// for that day.
        /// </summary>
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            string str;
            int idd;
            string wr;
            string[] fields;
            string result;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje"))
                {
                    return "Błąd";
                }
                str = "";
                if (!pb1.NIP.Equals("6412035347"))
                {
                    return "!pusta!";
                }
                idd = 0;
                idd = zmr.varlong(dni);

                wr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                string ids = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // The shop is resolved by short name, and an unknown name yields konh_id 0. The
                // target day is today plus idd, so idd 1 checks tomorrow.
                str = string.Format(@"SELECT 
top 1 1 as jest
from produkty as p where 1=1
and prod_on <> 0 and act_sale <> 0
and (select top 1 1  
from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id = dz.zam_id
where dzz.prod_id = p.prod_id
and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
and {1}
{4}
) is null

and
(SELECT top 1 1 FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
) is null",
           zmr.ReplaceAmrykany(sklep_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(idd), "Dz.DATA", DateTime.Today.AddDays(idd)),
                        zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(idd), "0"),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(idd - 7), "Dz.DATA", DateTime.Today.AddDays(idd - 7)),
                        "",
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(idd), "usunieto.DATA_DOKUMENTU", DateTime.Today.AddDays(idd)),
                        ids,
                        zmr.ReplaceAmrykany(user),
                        zmr.ReplaceAmrykany(idurzadzenia));

                // The group filter was built for alias dz but is appended to the outer query over
                // produkty as p, so "dz.ID_GRPROD" becomes "p.ID_GRPROD". The replacement is
                // case-sensitive and matches the lowercase alias passed above.
                str += wr.Replace("dz.", "p.");
                str += string.Format(@"
                        order by p.prod_numer_id");

                fields = new string[1] { "jest" };
                result = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, str, fields, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + e.ToString());
                result = "Błąd";
            }

            return result;
        }



        /// <summary>
        /// Finds the product by prod_kod among products with DOZAM&lt;&gt;0, then hands over to
        /// mk_Dodaj_zam_pozycje_pid, where the token is checked. An empty code never matches
        /// because of prod_kod&lt;&gt;''.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pkod(string user, string g, string idurzadzenia, string zamid,
    string prod_kod, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            ilosc = ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
            string pid = "0";
            string result;
            string sql = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
            string[] fds = new string[1] { "prod_id" };
            string[] pids = pb1.SQL_Select(user, g, idurzadzenia, sql, fds);
            // Reading pids[0] from an empty array throws; the catch maps that to pid "0", which is
            // reported as a missing product.
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + pids[0]);
                pid = pids[0];
            }
            catch
            {
                pid = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }

            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            result = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid,
                ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);
            // An empty answer is replaced by the "!pusta!" marker, as the other list methods do.
            if (result.Equals(""))
            {
                result = "!pusta!";
            }

            return result;
        }
        /// <summary>
        /// Works like the prod_kod variant, but matches on prod_naz_skrot and has no DOZAM filter.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia, string zamid,
    string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            ilosc = ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            string pid = "0";
            string result;
            string sql = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] fds = new string[1] { "prod_id" };
            string[] pids = pb1.SQL_Select(user, g, idurzadzenia, sql, fds);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + pids[0]);
                pid = pids[0];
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
            result = mk_Dodaj_zam_pozycje_pid(user, g, idurzadzenia, zamid, pid,
                ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs);
            if (result.Equals(""))
            {
                result = "!pusta!";
            }

            return result;
        }

        /// <summary>
        /// The product is looked up through zms.SYS_PID, and the caller's id_poz is passed on.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_id_poz(string user, string g, string idurzadzenia, string zamid,
    string prod_skrot, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs, string id_poz)
        {
            ilosc = ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            string pid = zms.SYS_PID(user, g, idurzadzenia, zmr.ReplaceAmrykany(prod_skrot));

            if (pid.Equals("0") || pid.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            string result = mk_Dodaj_zam_pozycje_pid_id_poz(user, g, idurzadzenia, zamid, pid,
                ilosc, opis, sklep_skrot, odbiorca, trybppd, kurs, id_poz);
            if (result.Equals(""))
            {
                result = "!pusta!";
            }

            return result;
        }

        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid(string user, string g, string idurzadzenia, string zamid,
            string pid, string ilosc, string opis, string sklep_skrot, string odbiorca, string trybppd, string kurs)
        {
            // A comma becomes a dot, e.g. "2,5" becomes "2.5", so the invariant-culture check
            // below accepts it.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje"))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            // Every value checked here is later written unquoted into SQL text. zamid and pid must
            // parse as long, and ilosc must parse as an invariant-culture decimal. kurs may hold
            // digits only because it is appended to a column name: kurs "3" addresses [ilosc3] and
            // an empty kurs addresses [ilosc].
            if (!long.TryParse(zamid, out _) || !long.TryParse(pid, out _)
                || !decimal.TryParse(ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)
                || (kurs != null && !kurs.All(c => c >= '0' && c <= '9')))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }

            // The delivery cutoffs below apply only to these two NIP values; every other NIP value
            // goes straight on to saving.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                string sql = string.Format(@"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",
                           zmr.ReplaceAmrykany(zamid));
                string[] fds = new string[2] { "data", "id_grprod" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sql, fds);
                DateTime dt1;
                string par_tdid;
                // Only the first ten characters of the stored order date are parsed, and they must
                // be in yyyy-MM-dd form.
                string sdat = dane[0].Substring(0, 10);
                try
                {
                    dt1 = DateTime.ParseExact(sdat, "yyyy-MM-dd",
                                          System.Globalization.CultureInfo.InvariantCulture);
                    par_tdid = dane[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dt1.ToString());
                }
                catch (Exception e)
                {
                    return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + sdat + ":" + e.ToString();
                }
                // For these NIP values an order dated earlier than two days ahead is always
                // refused. For exactly two days ahead the cutoff hour is taken from server local
                // time. It is 10 when zmr.dzieńTyg returns "so". Otherwise it is 20 for id_grprod
                // "10" and 17 for any other group, so an entry at 17:05 is refused for group 5 but
                // passes for group 10.
                if (zmr.dzieńTyg(dt1).Equals("so"))
                {
                    if (dt1 < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dt1.ToString();
                    }

                    if (dt1 == DateTime.Today.Date.AddDays(2))
                    {
                        if (DateTime.Now.Hour >= 10)
                        {
                            return "Zakaz wprowadzania zamówień na dzień:" + dt1.ToString() + ", po 10.";
                        }
                    }
                }
                else
                {
                    if (dt1 < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dt1.ToString();
                    }
                    if (dt1 == DateTime.Today.Date.AddDays(2))
                    {
                        if (par_tdid.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dt1.ToString() + ", po 20.";
                            }
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dt1.ToString() + ", po 17.";
                            }
                        }
                    }
                }
            }

            string result;
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Dodaj_zam_pozycje-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:kurs:" + kurs);
                // The packaging check must answer exactly "OK"; any other text is returned to the
                // caller after "Błąd:".
                string wiel = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);
                if (!wiel.Equals("OK"))
                {
                    return "Błąd:" + wiel;
                }

                // userID is written as login_id and zlogin_id on the rows created below.
                string userID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                //odczyt danych zam
                string id_poz = "";
                string dr = "0";


                // Makes up to four passes to find the newest 'popraw' header in usunieto for this
                // order, login, user and device. Each pass reads first and stops on a positive id.
                // If none is found, it inserts a header copied from dok_zam so the next pass can
                // read it back. A pass that throws is logged, and dr keeps its earlier value, so
                // dr can still be "0" after the loop.
                int x;
                for (x = 0; x < 4; x++)
                {
                    try
                    {
                        string ss1 = string.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc", zmr.ReplaceAmrykany(zamid),
                    userID, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        string[] fd1 = new string[1] { "poprawiano_id" };
                        dr = pb1.SQL_Select(user, g, idurzadzenia, ss1, fd1)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + dr);
                        if (zmr.varlong(dr) > 0) break;

                        string ss2 = string.Format(@"Insert into usunieto (
                                rodzaj
                                ,id_dokumentu
                                ,id_kontrahenta
                                ,data_dokumentu
                                ,data_usuniecia
                                ,operacja
                                ,login_id
                                ,kto_usunol
                                ,komp
                                ,ip
                                ) select top 1 
                                'zamowienia'
                                ,zam_id
                                ,konh_id
                                ,data
                                ,getdate()
                                ,'popraw'
                                ,{0}
                                ,'{2}'
                                ,'ANDR:'+'{3}'
                                ,''
                                from dok_zam where zam_id={1}", userID, zmr.ReplaceAmrykany(zamid),
                    zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));

                        pb1.WykonajIIN(user, g, idurzadzenia, ss2);

                    }
                    catch (Exception e2)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Bład ododania usunieto:" + e2.ToString());

                    }
                }

                // If no line matches or the read fails, zcount stays "0" and id_poz becomes "-1",
                // which sends the call down the insert path.
                string zcount = "0";
                try
                {
                    string sql = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}", zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(pid));
                    string[] fds = new string[2] { "countt", "id_poz" };
                    string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sql, fds);
                    zcount = dane[0];
                    id_poz = dane[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + zcount);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception ee)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + ee.ToString());

                    zcount = "0";
                    id_poz = "-1";
                }
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + zcount);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);
                // For this NIP value quantities are added to the stored line instead of replacing
                // it.
                bool jestkorekta2 = false;
                if (pb1.NIP.Equals("5751893745"))
                {
                    jestkorekta2 = true;
                }

                // An existing line for this product is changed in place unless trybppd is "Dodaj".
                // With "Dodaj", or with no existing line, a new line with a new id_poz is always
                // added, so the same product can appear on the order more than once.
                if (!zcount.Equals("0") && !zcount.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + zcount);
                    string sql = "";
                    // Here quantities accumulate, while other setups overwrite them: a stored 5
                    // with ilosc 3 gives 8 here and 3 in the else branch.
                    if (jestkorekta2)
                    {
                        sql = string.Format(@"update t set 
                          [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                           1, "",
                        zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(pid), zcount, userID, zmr.ReplaceAmrykany(kurs));
                    }
                    else
                    {
                        sql = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                           1,
                        "",
                        zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(pid), zcount, userID, zmr.ReplaceAmrykany(kurs));
                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, sql);
                    // The history row is copied after the update, so it carries the new quantity
                    // and is filed under header dr.
                    if (!dr.Equals(""))
                    {
                        sql = string.Format(@"Insert into usunieto_zawart (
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
                           dr,
                           zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(pid), zcount, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    }

                    // Only the exact text "0" triggers this; "0.0" does not. The delete covers
                    // every line of the order whose ilosc1..ilosc9 are all zero, not only the line
                    // for this product.
                    if (ilosc.Equals("0"))
                    {
                        sql = string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0",
                     zmr.ReplaceAmrykany(zamid));
                        pb1.WykonajDEL(user, g, idurzadzenia, sql);
                    }
                    // The receiver comment is attached to the line just updated, matched by
                    // countt.
                    if (!odbiorca.Equals(""))
                    {
                        string sql2 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                            zmr.ReplaceAmrykany(odbiorca),
                            zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(pid), zcount);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sql2);

                        pb1.WykonajIIN(user, g, idurzadzenia, sql2);
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + zcount);
                    try
                    {
                        // The new id_poz is the highest id_poz on the order plus one, e.g. 7 gives
                        // 8. An empty order or a failed read gives 1.
                        string sql = string.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc", zmr.ReplaceAmrykany(zamid));
                        string[] fds = new string[1] { "id_poz" };
                        string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sql, fds);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + dane[0]);
                        id_poz = dane[0];
                        try
                        {
                            id_poz = (zmr.varlong(id_poz) + 1).ToString();
                        }
                        catch
                        {
                            id_poz = "1";
                        }
                    }
                    catch
                    {
                        id_poz = "1";
                    }
                    // A zero quantity adds no line, yet the usunieto_zawart row below is still
                    // written with this id_poz and quantity.
                    if (!ilosc.Equals("0"))
                    {
                        // Selecting from produkty means nothing is inserted when pid has no
                        // product row.
                        string sql = string.Format(@"Insert into dok_zam_zawart (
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
                          zmr.ReplaceAmrykany(zamid), id_poz,
                         zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                           zmr.ReplaceAmrykany(pid),
                           1,
                           userID, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    }
                    string sql1 = string.Format(@"Insert into usunieto_zawart (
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
                           zmr.ReplaceAmrykany(zamid), id_poz,
                          zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                           zmr.ReplaceAmrykany(pid),
                           1,
                           dr);
                    pb1.WykonajIIN(user, g, idurzadzenia, sql1);

                    // The comment row is matched by the new id_poz. When ilosc was "0" no line
                    // exists, so no comment is added.
                    if (!odbiorca.Equals(""))
                    {
                        string sql2 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                            zmr.ReplaceAmrykany(odbiorca),
                            zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(pid), id_poz);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sql2);

                        pb1.WykonajIIN(user, g, idurzadzenia, sql2);
                    }
                }

                // Success returns the method name and zamid. Failures return the "-Błąd(2):"
                // prefix followed by the exception text.
                result = "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                result = "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }

            return result;

        }

    }
}
