/*
 * Enters order lines from the mobile client and creates daily inventory-type documents.
 * mk_Dodaj_zam_weryfikacja_daty tests a delivery date against lead-time and hour cut-offs.
 * mk_Dodaj_zam_pozycje applies the same rules to the date stored on the order, checks the
 * quantity, and then writes the line. For each line it keeps a change record in
 * usunieto/usunieto_zawart and can add a recipient comment in dok_zam_komentarze. The cut-offs
 * apply only when pb1.NIP equals one of two values; for any other NIP,
 * mk_Dodaj_zam_weryfikacja_daty returns OK and mk_Dodaj_zam_pozycje goes straight to saving.
 * mk_Dodaj_inw returns today's matching document from a caller-named table, or creates one with
 * the next number.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web.Security.AntiXss;
using System.ServiceModel;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        /// <summary>
        /// Adds or changes one product line of order zamid. kurs picks the quantity column
        /// [ilosc{kurs}], so "3" writes ilosc3 and an empty kurs writes [ilosc]. trybppd "Dodaj"
        /// always adds a new line. Success returns "mk_Dodaj_zam_pozycje:" followed by zamid. A
        /// cut-off refusal returns text that starts with the rule number, such as "3a.".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia, string zamid
            , string prod_skrot
            , string ilosc
            , string opis
            , string sklep_skrot
            , string odbiorca
            , string trybppd
            , string kurs
            )
        {
            // The decimal comma becomes a dot before anything else, so "1,5" reaches SQL as 1.5
            // and the later "0" comparisons see the converted text. A null ilosc throws here,
            // outside any try block.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje")) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // zamid goes unquoted into several statements, so it must parse as a long.
            if (!long.TryParse(zamid, out _)) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // kurs becomes part of column names, so only letters, digits and underscore are
            // allowed, and an empty string is accepted. A null kurs skips this test.
            if (kurs != null && !Regex.IsMatch(kurs, @"^[A-Za-z0-9_]*$")) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);

            // Reads the order's own date and production-group id from dok_zam, and applies the
            // cut-offs to that stored date rather than to a date sent by the client.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {

                /////////////PEKARNIA////////////////////////////
                var sgrid = String.Format(@"Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                String[] kolumny1 = { "data", "id_grprod" };
                // This code runs before any try block. An unknown zamid (empty array) or a date
                // text shorter than 10 characters throws out of the method.
                String[] dane1 = pb1.SQL_Select(user, g, idurzadzenia, sgrid, kolumny1);
                var datas = dane1[0].Substring(0, 10);
                DateTime data1;
                String gid_grprod;
                try
                {
                    // The first 10 characters must be in yyyy-MM-dd form. A parse failure returns
                    // the error text with the offending string.
                    data1 = DateTime.ParseExact(datas, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    gid_grprod = dane1[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + data1.ToString());
                }
                catch (Exception sda)
                { return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + datas + ":" + sda.ToString(); }

                // Saturday rule: a date of today or earlier is refused. Tomorrow is refused from
                // 10:00 server time, so on Friday at 9:59 a Saturday order passes and at 10:00 it
                // gets "2.".
                if (zmr.dzieńTyg(data1).Equals("so"))//sobota
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.6.jest sobota" + data1.ToString());
                    if (data1 < DateTime.Today.Date.AddDays(1))
                    {
                        //////////od czw do niedz blokada zamów. sobota - piątek
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.1.Zakaz wprowadzania zamówień na dzień: " + data1.ToString() + "<" + DateTime.Today.Date.AddDays(2));
                        return "1.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + "<=" + DateTime.Today.Date.AddDays(2);
                    }
                    if (data1 == DateTime.Today.Date.AddDays(1))
                    {
                        //w piątek o 10 blokada sobota
                        if (DateTime.Now.Hour >= 10)
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.2.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 10.");
                            return "2.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 10.";
                        }
                    }
                }
                else //nie sobota
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.6.jest nie sobota" + data1.ToString());
                    // Group "10" uses a one-day lead: today or earlier is refused, and tomorrow is
                    // refused from 12:00. Every other group uses a two-day lead: dates before the
                    // day after tomorrow are refused, and that day itself is refused from 17:00.
                    // For example, on Wednesday a Thursday order gets "3a", and at 17:30 a Friday
                    // order gets "5a".
                    if (gid_grprod.Equals("10"))
                    {

                        //Inne wyroby piekarski
                        if (data1 < DateTime.Today.Date.AddDays(1))
                        {
                            //od piątku do niedzieli:blokada zamówień
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.3.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + "<" + DateTime.Today.Date.AddDays(2));
                            return "3.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + "<" + DateTime.Today.Date.AddDays(2);
                        }
                        if (data1 == DateTime.Today.Date.AddDays(1))
                        {
                            //piątek po 12, blokada sobota.
                            if (DateTime.Now.Hour >= 12)
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.4.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 12.");
                                return "4.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 12.";
                            }
                        }
                    }
                    else
                    {
                        //podest do cięcia i sprzedażach
                        if (data1 < DateTime.Today.Date.AddDays(2))
                        {
                            //od piątku do niedzieli:blokada zamówień
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.3a.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + "<" + DateTime.Today.Date.AddDays(2));
                            return "3a.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + "<" + DateTime.Today.Date.AddDays(2);
                        }
                        if (data1 == DateTime.Today.Date.AddDays(2))
                        {
                            //piątek po 17, blokada niedziela.
                            if (DateTime.Now.Hour >= 17)
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje.5a.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 17.");
                                return "5a.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 17.";
                            }
                        }
                    }

                }
            }
            ///////////////////////

            pb1.dologuIU(user, g, idurzadzenia, "Zapisuje");
            try
            {
                // The quantity is checked by zmi.Wielkosc_opak first. Any reply other than "OK" is
                // returned prefixed with "Błąd:" and nothing is written.
                String Wlog = zmi.Wielkosc_opak(user, g, idurzadzenia, pb1, prod_skrot, ilosc);
                if (!Wlog.Equals("OK"))
                {
                    return "Błąd:" + Wlog;
                }




                // usid is looked up from sklep_skrot and placed unquoted as login_id and zlogin_id
                // in the statements below.
                var usid = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));


                ///////////////////////

                String pid = "0";
                String s1 = "";
                var sid = String.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
                String[] kolumny2 = { "prod_id" };
                // If the product short name is not found, the catch sets pid to "0". The inserts
                // below select "from produkty where prod_id=0" and then add nothing unless such a
                // product row exists.
                String[] dane2 = pb1.SQL_Select(user, g, idurzadzenia, sid, kolumny2);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + dane2[0]);
                    pid = dane2[0];
                }
                catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid"); }



                String gzam_id = "0";
                int z = 0;
                // Makes at most four passes to find or create the usunieto change header for this
                // order, login_id, user and "ANDR:"+device. When a positive poprawiano_id is
                // found, z is set to 5120 to end the loop. Otherwise one header is inserted and
                // the next pass reads it. On the first call for an order, pass 1 inserts and pass
                // 2 finds it; later calls find it in pass 1. If nothing is found, gzam_id stays
                // "0".
                while (z < 4)
                {
                    z++;
                    try
                    {
                        var sgidt = String.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc", zmr.ReplaceAmrykany(zamid), usid, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        String[] kolumny3 = { "poprawiano_id" };
                        String[] dane3 = pb1.SQL_Select(user, g, idurzadzenia, sgidt, kolumny3);
                        gzam_id = dane3[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + gzam_id);
                        if (gzam_id.Equals("")) { gzam_id = "0"; }
                        if (zmr.varlong(gzam_id) > 0)
                        {
                             z = 5120;//break
                        }
                        else
                        {

                            var sg = String.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}", usid, zmr.ReplaceAmrykany(zamid), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));

                            pb1.WykonajIIN(user, g, idurzadzenia, sg);
                        }



                    }
                    catch (Exception asdf) { pb1.dologuIU(user, g, idurzadzenia, "Bład ododania usunieto:" + asdf.ToString()); }
                }



                ///////////////////////
                String gcount = "0";
                try
                {
                    // Looks up the order's first line for this product. A failed read (for example
                    // an empty result indexed at [0]) leaves gcount "0", which sends the flow to
                    // the insert branch.
                    var sgid = String.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}", zmr.ReplaceAmrykany(zamid), pid);
                    String[] kolumny4 = { "countt", "id_poz" };
                    String[] dane4 = pb1.SQL_Select(user, g, idurzadzenia, sgid, kolumny4);
                    gcount = dane4[0];
                    s1 = dane4[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + gcount);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + s1);
                }
                catch (Exception asdf)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + asdf.ToString());
                    gcount = "0"; s1 = "-1";//jak nie ma powodu  errora id gcount będzie zero to ustawi  INSERT.
                }
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + gcount);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);

                bool update1 = false;
                // For one more NIP value, the update adds to the stored quantity instead of
                // replacing it. With ilosc3=4 and ilosc "2", update1 gives 6 and the other form
                // gives 2.
                if (pb1.NIP.Equals("5751893745")) update1 = true;



                // The update branch needs an existing line (gcount neither "0" nor empty) and
                // trybppd other than "Dodaj". A null trybppd throws, and the catch returns the
                // error text.
                if (!gcount.Equals("0") && !gcount.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + gcount);

                    String sgid = "";
                    if (update1)
                    {
                        sgid = String.Format(
                        @"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                        , zmr.ReplaceAmrykany(ilosc.Replace(", ", "."))
                        , 1
                        , ""
                        , zmr.ReplaceAmrykany(zamid)
                        , pid
                        , gcount, usid, zmr.ReplaceAmrykany(kurs));
                    }
                    else
                    {
                        sgid = String.Format(
                        @"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}"
                        , zmr.ReplaceAmrykany(ilosc.Replace(", ", "."))
                        , 1
                        , ""
                        , zmr.ReplaceAmrykany(zamid)
                        , pid
                        , gcount, usid, zmr.ReplaceAmrykany(kurs));
                    }
                    // ilosc_wds is set to 1 and zlogin_id to usid for the line identified by
                    // zam_id, prod_id and countt.
                    pb1.WykonajUPD(user, g, idurzadzenia, sgid);

                    //usunieto_zawart NIE TA TABLICA, TA W INESRT (ZAM ID)
                    if (!gzam_id.Equals(""))
                    {
                        // Copies the line into usunieto_zawart under header gzam_id. Because the
                        // update has already run, the copied quantity from ilosc{kurs} is the new
                        // value.
                        var sgid_us_z = String.Format(
                        @"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}"
                        , gzam_id, zmr.ReplaceAmrykany(zamid), pid
                        , gcount, zmr.ReplaceAmrykany(kurs));//nie pusta ilosc - 30.06.23

                        pb1.WykonajIIN(user, g, idurzadzenia, sgid_us_z);
                    }
                    // A quantity of exactly "0" deletes every line of the order whose nine columns
                    // ilosc1 to ilosc9 are all zero, not only this product's line. "0.0" does not
                    // match this test.
                    if (ilosc.Equals("0"))
                    {
                        sgid = String.Format
                            (@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0", zmr.ReplaceAmrykany(zamid));
                        pb1.WykonajDEL(user, g, idurzadzenia, sgid);
                    }


                    // A non-empty odbiorca adds a comment row tied to the line's id_poz, with
                    // wyjazd 0. A null odbiorca throws into the catch.
                    if (!odbiorca.Equals(""))
                    {
                        var sgidk = String.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}", zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, gcount);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sgidk);
                        pb1.WykonajIIN(user, g, idurzadzenia, sgidk);
                    }


                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + gcount);
                    /////s1=id_poz
                    try
                    {
                        var sgids = String.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc", zmr.ReplaceAmrykany(zamid));
                        String[] kolumny7 = { "id_poz" };
                        String[] dane7 = pb1.SQL_Select(user, g, idurzadzenia, sgids, kolumny7);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + dane7[0]);
                        s1 = dane7[0];

                        /////s1=id_poz
                        try
                        {
                            s1 = (zmr.varlong(s1) + 1).ToString();
                        }
                        catch { s1 = "1"; }

                    }
                    catch { s1 = "1"; }
                    // A quantity of "0" inserts no line. The usunieto_zawart record below is still
                    // written, while the comment insert finds no row with that id_poz and adds
                    // nothing.
                    if (!ilosc.Equals("0"))
                    {
                        var sw = String.Format(@"Insert into dok_zam_zawart (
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
                        from produkty where prod_id={3}", zmr.ReplaceAmrykany(zamid), s1, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, usid, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, sw);
                    }

                    //usunieto_zawart
                    var sw1 = String.Format(@"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}"
                            , zmr.ReplaceAmrykany(zamid), s1, zmr.ReplaceAmrykany(ilosc.Replace(",", "."))
                            , pid, 1, gzam_id);//nie pusta ilosc - 30.06.23
                    pb1.WykonajIIN(user, g, idurzadzenia, sw1);
                    if (!odbiorca.Equals(""))
                    {
                        var swk = String.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}", zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, s1);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + swk);
                        pb1.WykonajIIN(user, g, idurzadzenia, swk);
                    }
                }

                // The success reply carries the order id so the client can continue with the same
                // order.
                return "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                return "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }
        }
        /// <summary>
        /// Applies the same cut-off rules as mk_Dodaj_zam_pozycje, but to the date sent as
        /// dzienYYYYMMDD and the group looked up from grupaPr. When entry is allowed it returns
        /// "mk_Dodaj_zam_weryfikacja_daty-OK". For non-"10" groups the refusal numbers here are
        /// "5." and "6." instead of "3a." and "5a.", so clients see different prefixes for the same
        /// rule.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia
            , string dzienYYYYMMDD
            , string odbiorca
            , string trybppd
            , string kurs
            , string grupaPr
            )
        {

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty")) { return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):"; }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                ////////
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + kurs);
                ////


                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + trybppd);

                DateTime data1;
                try
                {
                    // A date the parser rejects returns the error text with the original string,
                    // before any rule is tested.
                    data1 = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + data1.ToString());
                }
                catch (Exception sda)
                { return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + dzienYYYYMMDD + ":" + sda.ToString(); }
                // The group lookup runs for every NIP. An empty result becomes "0", which is
                // handled like any group other than "10".
                var gidg = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));
                if (gidg.Equals("")) gidg = "0";

                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    ////////////PEKARNIA////////////////////////////

                    pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + DateTime.Now.Hour);



                    // The Saturday branch returns in every case, so the group is not looked at for
                    // Saturday dates.
                    if (zmr.dzieńTyg(data1).Equals("so"))//sobota
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + data1.ToString() + "<?>" + DateTime.Today.Date.AddDays(2));
                        if (data1 < DateTime.Today.Date.AddDays(1))
                        {
                            //////////od czw do niedz  sobota - piątek
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + data1.ToString());
                            return "1.Zakaz wprowadzania zamówień na dzień:" + data1.ToString();
                        }
                        if (data1 == DateTime.Today.Date.AddDays(1))
                        {
                            //w piątek o 10 blokada sobota
                            if (DateTime.Now.Hour >= 10)
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 10.");
                                return "2.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 10.";
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                    else //nie sobota
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");
                        if (gidg.Equals("10"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + data1.ToString() + "<?>" + DateTime.Today.Date.AddDays(1));
                            if (data1 < DateTime.Today.Date.AddDays(1))
                            {
                                //od piątku do niedzieli:blokada zamówień
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + data1.ToString());
                                return "3.Zakaz wprowadzania zamówień na dzień:" + data1.ToString();
                            }
                            if (data1 == DateTime.Today.Date.AddDays(1))
                            {
                                //piątek po 12, blokada sobota.
                                if (DateTime.Now.Hour >= 12)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 12.");
                                    return "4.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 12.";
                                }
                            }
                        }
                        else
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + data1.ToString() + "<?>" + DateTime.Today.Date.AddDays(2));
                            //podest do cięcia i sprzedażach
                            if (data1 < DateTime.Today.Date.AddDays(2))
                            {
                                //od piątku do niedzieli:blokada zamówień
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + data1.ToString());
                                return "5.Zakaz wprowadzania zamówień na dzień:" + data1.ToString();
                            }
                            if (data1 == DateTime.Today.Date.AddDays(2))
                            {
                                //piątek po 17, blokada niedziela.
                                if (DateTime.Now.Hour >= 17)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 17.");
                                    return "6.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 17.";
                                }
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }


                    ////////////////////////

                }

                // Reached only for NIP values without cut-offs, so every date passes.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                return "mk_Dodaj_zam_weryfikacja_daty-OK";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + e.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + e.ToString();
            }


        }
        /// <summary>
        /// Tablica names the document table and goes into the SQL as an identifier, so only
        /// letters, digits and underscore are allowed. The method first looks for today's document
        /// with the same magazyn, production group and store and returns its DDOUT_ID. Otherwise it
        /// inserts a new one and returns its id. Repeated calls on the same day therefore return
        /// the same document.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string Tablica
            , string kon_naz_skrot
            , string Magazyn
            , string Sklep
            , string GrupaProd
            )
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw")) { return "Błąd"; }
            if (Tablica != null && !Regex.IsMatch(Tablica, @"^[A-Za-z0-9_]+$")) { return "Błąd"; }

            try
            {



                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);

                String s1 = "";

                // Each name lookup falls back to 0 when nothing matches. Unknown names still match
                // existing documents stored with id 0, and a new document gets those zeros.
                var s = String.Format(
                     @"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", Tablica, zmr.ReplaceAmrykany(Magazyn)
                        , zmr.ReplaceAmrykany(GrupaProd)
                        , zmr.ReplaceAmrykany(kon_naz_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today));
                String[] kolumny = { "DDOUT_ID" };
                String[] dane = pb1.SQL_Select(user, g, idurzadzenia, s, kolumny);
                // An empty result makes dane[0] throw. The exception is logged and the method goes
                // on to create a document, as it also does when the value is empty.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + dane[0]);
                    if (!dane[0].Equals("")) { return dane[0]; }
                }
                catch (Exception e) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString()); }

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);



                var sw = "";
                // num_ndok is the highest num_ndok for the current year and this magazyn with
                // smz_id=0, plus 1. DDOUT_NUMER joins it with the unpadded month, the year and the
                // zmr.Magazyn2 suffix. For example, a highest value of 41 in month 3 gives "42/3/"
                // followed by the year and the suffix. STATUS_ID is '1'.
                sw = String.Format(@"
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
                                )", zmr.ReplaceAmrykany(kon_naz_skrot)
                                , DateTime.Now.Month.ToString()
                                , DateTime.Now.Year.ToString()
                                , zmr.ReplaceAmrykany(Tablica)
                                , zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn))
                                , "1", ""
                                , zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(GrupaProd));

                // Only the reply "wykonano" leads to the read-back. Any other reply from
                // WykonajIIN_pusta is returned to the caller as it is.
                var spusta = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sw);
                if (spusta.Equals("wykonano"))
                {
                    // Reruns the first lookup ordered by DDOUT_ID descending, so the highest id
                    // among today's matching documents is returned. If it finds nothing, "Błąd" is
                    // returned.
                    var sql_id = s + " order by DDOUT_ID desc";
                    String[] kolumnyx = { "DDOUT_ID" };
                    String[] danex = pb1.SQL_Select(user, g, idurzadzenia, sql_id, kolumnyx);
                    try
                    {
                        var danex1 = danex[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + danex1);
                        return danex1;
                    }
                    catch (Exception e) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString()); return "Błąd"; }

                }

                return spusta;




            }
            catch (Exception e)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + e.ToString());
                return "Błąd";
            }

        }




    }
}
