/*
 * Writes order lines, stocktaking document headers and return document headers to SQL tables, and
 * resolves a product code or short name to a prod_id before passing it on to
 * mk_Dodaj_inw_pozycje_pid. Each method checks the caller with pb1.IsTokenOkIU, builds SQL text
 * with string.Format, and runs it through pb1 helpers: SQL_Select returns values indexed in the
 * order of the requested columns, and the Wykonaj* calls execute statements. Both header methods
 * find or create: they look for today's matching header, return its DDOUT_ID if one exists, and
 * otherwise insert a header and read back the newest matching id. The order-line method first
 * makes sure an usunieto entry exists for the order, user and device, then copies each line it
 * changes into usunieto_zawart under that entry's poprawiano_id.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.Sql;

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        #region "Zamówienia"
        /// <summary>
        /// Adds or changes one line of order zamid and returns "mk_Dodaj_zam_pozycje:" + zamid on
        /// success. If a line for this product already exists with a non-zero countt and trybppd is
        /// not "Dodaj", its quantity is updated. Otherwise a new line is inserted at the next
        /// id_poz. Before any write it checks the token and the inputs, checks the order's date for
        /// two NIP values, and checks the pack size.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_pid_id_poz(string user, string g, string idurzadzenia, string zamid,
            string pid, string ilosc, string opis,
            string sklep_skrot, string odbiorca, string trybppd, string kurs, string id_poz)
        {//id_poz - jeżeli będzie pusta, to procedura spr, czy jest już towar  i ew nie doda zerowego

            // Commas become dots, so "2,5" reaches the invariant-culture check and the SQL as 2.5.
            // This runs before any try, so ilosc must not be null.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje")) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // zamid must parse as a long and ilosc as an invariant decimal. kurs, when not null,
            // may hold only digits. An empty kurs passes because All is true on an empty string.
            // kurs is later placed straight into the column name, so "3" gives [ilosc3] and ""
            // gives [ilosc].
            if (!long.TryParse(zamid, out _) || !decimal.TryParse(ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)
                || (kurs != null && !kurs.All(c => c >= '0' && c <= '9'))) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            //walidacja terminu zamówienia
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                // Reads the date and the production group from the order header. These drive the
                // cut-off rules below, which apply only to the two NIP values tested above.
                string kom1 = string.Format("Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                string[] nagl1 = { "data", "id_grprod" };
                string[] odp1 = pb1.SQL_Select(user, g, idurzadzenia, kom1, nagl1);

                string dataT;
                DateTime wyslDo;
                string grupaPr;
                // Keeps the first ten characters, so the returned text must begin in yyyy-MM-dd
                // form for the exact parse below.
                dataT = odp1[0].Substring(0, 10);
                try
                {
                    // ParseExact with the invariant culture accepts only the exact yyyy-MM-dd
                    // pattern. On failure the catch returns the text it tried to parse along with
                    // the exception.
                    wyslDo = DateTime.ParseExact(dataT, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    grupaPr = odp1[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + wyslDo.ToString());
                }catch (Exception ex){ return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + dataT + ":" + ex.ToString(); }
                
                // When zmr.dzieńTyg returns "so", any date earlier than today plus two days is
                // refused. A date exactly two days ahead is accepted only before 10:00 local
                // server time. For today D: D+1 is refused, D+2 is accepted until 09:59, and D+3
                // is always accepted.
                if (zmr.dzieńTyg(wyslDo).Equals("so"))
                {
                    if (wyslDo < DateTime.Today.Date.AddDays(2)) { return "Zakaz wprowadzania zamówień na dzień:" + wyslDo.ToString(); }
                    if (wyslDo == DateTime.Today.Date.AddDays(2))
                    {
                        if (DateTime.Now.Hour >= 10) { return "Zakaz wprowadzania zamówień na dzień:" + wyslDo.ToString() + ", po 10."; }
                    }
                    
                }
                else
                {
                    // All other days keep the same two-day minimum. For a date exactly two days
                    // ahead, the cut-off hour is 20 when the production group is "10" and 17
                    // otherwise. At 18:30, for example, group "10" is accepted and any other group
                    // is refused.
                    if (wyslDo < DateTime.Today.Date.AddDays(2)) { return "Zakaz wprowadzania zamówień na dzień:" + wyslDo.ToString(); }
                    if (wyslDo == DateTime.Today.Date.AddDays(2))
                    {
                        if (grupaPr.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20) { return "Zakaz wprowadzania zamówień na dzień:" + wyslDo.ToString() + ", po 20."; }
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17) { return "Zakaz wprowadzania zamówień na dzień:" + wyslDo.ToString() + ", po 17."; }
                        }
                    }

                }
            }

            //--------------------------
            try
            {
                // A second token check, this time without the method name. It runs inside the try,
                // so any exception from here on is logged and returned as Błąd(2).
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
                
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_id:" + pid);
                // Turns pid into canonical long text, so "0042" becomes "42" and matches numeric
                // prod_id comparisons. Non-numeric text throws into the outer catch; the raw value
                // has already been logged.
                pid = long.Parse(pid).ToString();
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:id_poz:" + id_poz);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:kurs:" + kurs);

                // zmi.Wielkosc_opak_pid must return exactly "OK". Any other text goes back to the
                // caller prefixed with "Błąd:", and nothing has been written to the order at that
                // point.
                string spr_Wielkośc_Opak = zmi.Wielkosc_opak_pid(user, g, idurzadzenia, pb1, pid, ilosc);

                if (!spr_Wielkośc_Opak.Equals("OK")) return "Błąd:" + spr_Wielkośc_Opak;


                // The login id found for sklep_skrot becomes login_id in usunieto and zlogin_id on
                // the inserted or updated line.
                string sklep_logID = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                //tabela usunieto niepotrzebna ale są funkcje do jej sprawdzenia więc dodajemy ją tu
                string poprawiano_id = "0";
                // Up to four attempts. Each one reads the newest poprawiano_id for this order,
                // login, user and 'ANDR:'+device. If the value is positive the loop ends; if not,
                // a 'popraw' row is inserted and the next attempt reads it back. Errors are logged
                // and the loop goes on. Afterwards poprawiano_id holds the last value read, which
                // may still be "0".
                for (int i = 0; i < 4; i++)
                {
                    //trzeba dodawać do tabeli ddout usunięto przy kazdej pozycji jeżeli została dodana do dokumentu to jak wiadomo co to za pozycja
                    //bo przerobi zdjecie na inny prod_id ale wtedy nie będzie wiadomo jaki byl prod
                    try
                    {
                        string kom3 = string.Format(@"SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",
                        zmr.ReplaceAmrykany(zamid),
                        sklep_logID,
                        zmr.ReplaceAmrykany(user),
                        zmr.ReplaceAmrykany(idurzadzenia)
                            );
                        string[] nagl21 = { "poprawiano_id" };
                        poprawiano_id = pb1.SQL_Select(user, g, idurzadzenia, kom3, nagl21)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);

                        // Stopping at the first positive value reuses an existing usunieto row for
                        // the same order, user and device instead of adding another each time.
                        if (zmr.varlong(poprawiano_id) > 0) break;

                        // Copies zam_id, konh_id and the order date from the dok_zam header and
                        // stamps getdate(). Its generated poprawiano_id is picked up by the select
                        // at the start of the next attempt.
                        string kom4a = string.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}",
                        sklep_logID,
                        zmr.ReplaceAmrykany(zamid),
                        zmr.ReplaceAmrykany(user),
                        zmr.ReplaceAmrykany(idurzadzenia)
                            );

                        pb1.WykonajIIN(user, g, idurzadzenia, kom4a);
                    }
                    catch (Exception ex)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Bład ododania usunieto:" + ex.ToString());
                    }
                }
                

                // "0" here means no existing line was found. That sends control to the insert
                // branch below.
                string countt = "0";
                //aktualna ilość i countt będzie zapisana w usunieto
                //poszukać pozycje i: ilość aktualna i countt
                //countt ewentualnie id_poz z dok_zam_zawart
                try
                {
                    string komCountt = "";
                    // With an empty id_poz, the first line of this product on the order is taken.
                    // Otherwise the match is narrowed to that id_poz, which must parse as a long
                    // or the catch below applies.
                    if (id_poz.Equals(""))
                    {
                        komCountt = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}",
                        zmr.ReplaceAmrykany(zamid),
                        pid
                            );
                    }
                    else
                    {
                        komCountt = string.Format(@"SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1} and id_poz={2}",
                        zmr.ReplaceAmrykany(zamid),
                        pid,
                        long.Parse(id_poz)
                            );
                    }
                    
                    string[] naglCountt = { "countt","id_poz" };
                    string[] odpCountt = pb1.SQL_Select(user, g, idurzadzenia, komCountt, naglCountt);
                    // Column 0 is countt and column 1 is id_poz. Whatever the select returns
                    // replaces the caller's id_poz.
                    countt = odpCountt[0];
                    id_poz = odpCountt[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + countt);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception ex)
                {
                    // Any failure while looking for the existing line resets countt to "0" and
                    // id_poz to "-1". The product is then treated as new, and the insert branch
                    // recomputes id_poz.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + ex.ToString());
                    countt = "0";
                    id_poz = "-1";
                }
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + countt);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);

                // Set only for one NIP value. It makes the update add ilosc to the stored quantity
                // rather than replace it: a line holding 5 and an ilosc of 3 ends at 8 with this
                // option and at 3 without it.
                bool zm_kurs = false; //opcja, która pozwala przy tym samym towarze dodawać ilość - inaczej nadpisuje ilość
                //przy tym samym towarze na tym samym "id_poz"

                if (pb1.NIP.Equals("5751893745"))
                {
                    zm_kurs = true;
                }


                // Takes the update path only when an existing line has a non-empty, non-zero
                // countt. A trybppd of "Dodaj" always forces a new line, even when the product is
                // already on the order.
                if (!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + countt);
                    //update --> edycja pozycji

                    string kom3 = "";
                    if (zm_kurs)
                    {
                        // {1} sets ilosc_wds to 1 and {6} records the shop login. The row is found
                        // by zam_id, prod_id and the countt read above, and {7} (kurs) picks the
                        // quantity column.
                        kom3 = string.Format(
                            @"update t set 
                          [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                            zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                            1,
                            "",
                            zmr.ReplaceAmrykany(zamid),
                            pid,
                            countt,
                            sklep_logID,
                            zmr.ReplaceAmrykany(kurs)
                                );
                    }
                    else
                    {
                        kom3 = string.Format(
                            @"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where countt={5} and zam_id={3} and prod_id={4} ",
                            zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")),
                            1,
                            "",
                            zmr.ReplaceAmrykany(zamid),
                            pid,
                            countt,
                            sklep_logID,
                            zmr.ReplaceAmrykany(kurs)
                                );
                    }
                    // The update runs before the copy into usunieto_zawart, so the copy holds the
                    // new quantity.
                    pb1.WykonajUPD(user, g, idurzadzenia, kom3);
                    // Only an empty poprawiano_id skips the copy; a value of "0" still writes one.
                    if (!poprawiano_id.Equals(""))//poprawiano_id = dla usuniętego dokumentu numer dokumentu, gdzie sa usunięte pozycje
                       //poprawiano_id określa przez 4 próby pod jaką grupą znajdują się usuniete pozycje (wartość łączona z id_dokumentu)
                    {

                        // Copies the updated line into usunieto_zawart, storing zam_id as ddout_ID
                        // and the kurs-selected quantity as zddout_ilosc.
                        var kom5 = string.Format(@"Insert into usunieto_zawart (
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
                        poprawiano_id,
                        zmr.ReplaceAmrykany(zamid),
                        pid,
                        countt,
                        zmr.ReplaceAmrykany(kurs)
                        );
                        pb1.WykonajIIN(user, g, idurzadzenia, kom5);
                    }

                    // Triggers only on the exact text "0", so "0.0" does not match. The delete
                    // removes every line of the order whose columns ilosc1 to ilosc9 are all zero,
                    // not just this product's line.
                    if (ilosc.Equals("0"))
                    {
                        //usunięcie, gdy ilość do usunięcia wynosi zero (aplikacja w tym wychwytuje zerowe)
                        kom3 = string.Format(
                        @"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0", zmr.ReplaceAmrykany(zamid)
                            );
                        pb1.WykonajDEL(user, g, idurzadzenia, kom3);
                    }

                    // A non-empty odbiorca adds a comment row with wyjazd 0. It is keyed by
                    // zam_id, prod_id and id_poz, which are read back from the line just updated.
                    if (!odbiorca.Equals(""))
                    {
                        var kom4 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                                        zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, countt
                                );
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:"+kom4);
                        pb1.WykonajIIN(user, g, idurzadzenia, kom4);
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + countt);
                    //insert czyli nowy towar
                    try
                    {
                        // The new id_poz is the order's highest id_poz plus one, so a highest
                        // value of 7 gives 8. An order with no lines, or any failure here, falls
                        // back to "1".
                        string kom3 = string.Format(
                        @"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc", zmr.ReplaceAmrykany(zamid)
                            );
                        string[] nagl21 = { "id_poz" };
                        string[] odp1 = pb1.SQL_Select(user, g, idurzadzenia, kom3, nagl21);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + odp1[0]);
                        id_poz = odp1[0];
                        try
                        {
                            id_poz = (zmr.varlong(id_poz) + 1).ToString();
                        }
                        catch
                        {
                            id_poz = "1";
                        }
                    }catch
                    {
                        id_poz = "1";
                    }

                    // A zero quantity inserts no order line. The insert selects from produkty, so
                    // a prod_id that is not in produkty also inserts nothing.
                    if (!ilosc.Equals("0"))//dodawanie do dok_zam_zawart tylko dla niezerowej ilości
                    {
                        var kom4 = string.Format(@"Insert into dok_zam_zawart (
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
                                    zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid,
                                    1, sklep_logID, zmr.ReplaceAmrykany(kurs)
                            );
                        pb1.WykonajIIN(user, g, idurzadzenia, kom4);
                    }

                    {
                        //tylko i wyłaczenie, żeby zostało zapisane usunieto_zawart
                        var kom5 = string.Format(@"Insert into usunieto_zawart (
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
                    zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid,
                    1, poprawiano_id
                    );
                        // This copy runs even when ilosc is "0", so a zero entry is still recorded
                        // under poprawiano_id. It stores ilosc as sent, not a kurs-selected
                        // column.
                        pb1.WykonajIIN(user, g, idurzadzenia, kom5);
                    }

                    // The comment row is found through the new id_poz. When no line was inserted,
                    // the select matches nothing and no comment is added.
                    if (!odbiorca.Equals(""))
                    {
                        var kom4 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                        select top 1 
                        zam_id,prod_id,id_poz,0
                        ,'{0}'
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                                        zmr.ReplaceAmrykany(odbiorca), zmr.ReplaceAmrykany(zamid), pid, id_poz
                                );
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + kom4);
                        pb1.WykonajIIN(user, g, idurzadzenia, kom4);
                    }
                }
                // Both the update path and the insert path return the order id with this prefix.
                return "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception ex)
            {
                // Logs the exception and also returns its full text to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + ex.ToString());
                return "mk_Dodaj_zam_pozycje-Błąd(2):" + ex.ToString();
            }
        }

        #endregion

        #region "Inwentaryzacja"
        /// <summary>
        /// Finds or creates a stocktaking header in table TablDST for the warehouse name,
        /// production group and shop short name, limited by the zmr.Dat date condition for today.
        /// Returns the existing or new DDOUT_ID, the text returned by the insert helper, "!pusta!",
        /// or "Błąd".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia, string TablDST, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                // TablDST goes into the SQL as a table name, so it must pass CzyNazwa first.
                if (!CzyNazwa(TablDST)) { return "Błąd"; }
                string kom2 = "";
                // Each name lookup falls back to 0 through isnull, so an unknown warehouse, group
                // or shop matches only headers stored with id 0.
                kom2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", TablDST,
                                             zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
                                             zmr.Dat(user, g, idurzadzenia, DateTime.Today,"D.ddout_data_wyst", DateTime.Today)
                                             );
                string[] nagl2 = { "DDOUT_ID" };
                string[] odpo2;
                odpo2 = pb1.SQL_Select(user, g, idurzadzenia, kom2, nagl2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + odpo2[0]);
                    // Returning an existing header means a repeated call on the same day reuses it
                    // instead of creating a second one.
                    if (!odpo2[0].Equals(""))
                    {
                        //Byc może coś sie zepsuło i faktycznie się zapisało lepiej potwierdzić mimo, że się nie dodało nowego dokumentu
                        return odpo2[0];//jakby co to leci blad
                    }
                    //jak nie ma numeru to leci blad
                }catch(Exception ex)
                {
                    // A read failure is only logged, and the method goes on to insert a new
                    // header.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);
                
                string komDod = "";
                // DDOUT_NUMER is (the largest num_ndok this year for the warehouse, with smz_id 0)
                // plus one, then "/" month "/" year and the zmr.Magazyn2 suffix. A largest value
                // of 41 in month 5 gives "42/5/" + year + suffix. num_ndok stores the same count,
                // 42, and STATUS_ID is '1'.
                komDod = string.Format(@"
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
                                )",
                                zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(TablDST),
                                                          zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(GrupaProd)
                                );
                // WykonajIIN_pusta returns "wykonano" on success. Any other text is passed back to
                // the caller, with an empty result turned into "!pusta!".
                string odpo3 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komDod);
                if (odpo3.Equals("wykonano"))
                {
                    //należy zrobić odczyt
                    string kom4 = kom2 + " order by DDOUT_ID desc";
                    string[] nagl4 = { "DDOUT_ID" };
                    string[] odp4 = pb1.SQL_Select(user, g, idurzadzenia, kom4, nagl4);

                    try
                    {
                        string ddout_id = odp4[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + ddout_id);
                        // An empty id becomes "!pusta!", so the caller never gets an empty string
                        // from this path.
                        if (ddout_id.Equals("")) { ddout_id = "!pusta!"; }
                        return ddout_id;
                    }catch(Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    if (odpo3.Equals("")) odpo3 = "!pusta!";
                    return odpo3;
                }

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + ex.ToString());
                // Unexpected errors are logged and reported only as "Błąd".
                return "Błąd";
            }
        }

        #endregion

        #region "Zwroty"
        /// <summary>
        /// Finds or creates a return header in table TablZWR, in the same way as mk_Dodaj_inw. The
        /// difference is that NazwaZadania chooses a prefix for numer_dok_wis, and a non-zero
        /// ddout_id narrows the match to one exact numer_dok_wis, which is also stored on a new
        /// header.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia, string TablZWR, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string ddout_id,string NazwaZadania)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:" + kon_naz_skrot);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:1");
                // TablZWR is placed in the SQL as a table name, so it must pass CzyNazwa first.
                if (!CzyNazwa(TablZWR)) { return "Błąd"; }
                string numer_dok_wis = "";
                string war_numer_dok_wis = "";
                numer_dok_wis = "Z";
                // Maps the task name to a number prefix. Names not listed keep the default "Z",
                // and both "BN" and the shortage tasks give "B".
                switch (NazwaZadania)
                {
                    case "ZWROTY KOD-ILOŚĆ": numer_dok_wis = "Z"; break;
                    case "BN": numer_dok_wis = "B"; break;
                    case "DEGUSTACJE": case "DEGUSTACJE NA GRUPY": numer_dok_wis = "D"; break;
                    case "NADWYŻKI W DOSTAWIE": case "NADWYŻKI W DOSTAWIE NA GRUPY": numer_dok_wis = "N"; break;
                    case "ZWROT JAKOŚCIOWY WYBRAKÓW": case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY": numer_dok_wis = "ZJ"; break;
                    case "BRAKI W DOSTAWIE": case "BRAKI W DOSTAWIE NA GRUPY": numer_dok_wis = "B"; break;
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2");
                // With no ddout_id, any header whose numer_dok_wis starts with the prefix matches.
                // For "ZJ" the condition is substring(numer_dok_wis,1,2) = 'ZJ'.
                if (ddout_id.Equals("")||ddout_id.Equals("0"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2a");
                    war_numer_dok_wis = " and substring(numer_dok_wis,1," + numer_dok_wis.Length + ") = '" + numer_dok_wis + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2b");

                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2c");
                    // With a ddout_id, the prefix and id are joined and matched exactly, so "D"
                    // and "153" give "D153".
                    numer_dok_wis = numer_dok_wis + ddout_id;
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2d");

                    war_numer_dok_wis = " and numer_dok_wis = '" + zmr.ReplaceAmrykany(numer_dok_wis) + "'";
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2e");

                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:numer_dok_wis_war:" + war_numer_dok_wis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:2f");

                // Unlike the stocktaking query, the shop is matched through konh_id. The
                // numer_dok_wis condition is added before the date condition from zmr.Dat.
                string kom2 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                    where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    {5}
                    and   {4}
                    ",//sprawdzenie ddout_id
                            TablZWR,
                            zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
                            zmr.Dat(user, g, idurzadzenia, DateTime.Today,"t.ddout_data_wyst", DateTime.Today), war_numer_dok_wis
                            );
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:komenda2:" + kom2);

                string[] nagl2 = { "DDOUT_ID" };
                string[] odpo2;
                odpo2 = pb1.SQL_Select(user, g, idurzadzenia, kom2, nagl2);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + odpo2[0]);
                    if (!odpo2[0].Equals(""))
                    {
                        return odpo2[0];//jakby co to leci blad
                    }
                }catch(Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }

                //START - dodawanie zwrotu z nagłówkiem

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:magazyn:" + Magazyn);
                // zmr.numer_numndok supplies num_ndok and zmr.numer_str supplies DDOUT_NUMER.
                // numer_str goes into the insert without quotes, as {12}.
                string ID_Tabeli_konfiguracji = zmr.numer_numndok(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(TablZWR),
                                          zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), true);
                string numer_str = zmr.numer_str(zmr.ReplaceAmrykany(kon_naz_skrot), zmr.ReplaceAmrykany(TablZWR),
                                          zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), true);

                string cDost = "1";
                // STATUS_ID is "0" for the two NIP values and "1" otherwise; the comment below
                // says "0" means the document is not charged to the contractor.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    cDost = "0";//status dokumentu bez naliczania do kontrahenta
                }
                string komDod = "";

                komDod = string.Format(@"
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
                            )",
                            zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), zmr.ReplaceAmrykany(TablZWR),
                            zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), cDost, "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), ID_Tabeli_konfiguracji, zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(numer_dok_wis), numer_str
                            );
                // Any result other than "wykonano" is returned as it stands, and an empty one
                // becomes "mk_Dodaj_zwr:Brak informacji".
                string odpo3 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komDod);
                if (odpo3.Equals("wykonano"))
                {
                    //należy zrobić odczyt
                    string ddout_id2 = "";
                    // Reads the new id up to ten times and stops at the first non-empty value. A
                    // failed read leaves the error text in ddout_id2, and that text is returned if
                    // no later read succeeds.
                    for (int i2 = 0; i2 < 10; i2++)
                    {
                        string kom4 = kom2 + " order by DDOUT_ID desc";
                        string[] nagl4 = { "DDOUT_ID" };
                        string[] odp4 = pb1.SQL_Select(user, g, idurzadzenia, kom4, nagl4);
                        try
                        {
                            ddout_id2 = odp4[0];
                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:(" + i2 + ")" + ddout_id2);
                            if (!ddout_id2.Equals("")) break;
                        }
                        catch (Exception ex)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):(" + i2 + ")" + ex.ToString());
                            ddout_id2 = "mk_Dodaj_zwr:Błąd:" + ex.ToString();
                        }
                    }
                    // An empty result after all attempts becomes "!pusta!".
                    if (ddout_id2.Equals("")) ddout_id2 = "!pusta!";
                    return ddout_id2;
                }
                else
                {
                    if (odpo3.Equals("")) return "mk_Dodaj_zwr:Brak informacji";
                    return odpo3;
                }
                //KONIEC - dodawania

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + ex.ToString());
                // Unexpected errors are logged and reported only as "Błąd".
                return "Błąd";
            }
        }
        #endregion


        /// <summary>
        /// Resolves prod_kod to a prod_id and passes the line to mk_Dodaj_inw_pozycje_pid for
        /// document ZwrotId in TablDST, returning that method's result. An empty result becomes
        /// "!pusta!".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje_pkod(string user, string g, string idurzadzenia, string TablDST, string ZwrotId,
            string prod_kod, string Ilosc)
        {
            //funkcja pośrednia
            //wczytuje prod_id, a potem dodaje z wykoeztsaniem mk_Dodaj_inw_pozycje_pid
            Ilosc = Ilosc.Replace(",", ".");
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pkod:prod_kod:"+prod_kod);
            string prod_id = "0";

            // Only products with a non-empty code and DOZAM other than 0 qualify. With top 1 and
            // no ORDER BY, which row is chosen among several matches is not defined.
            string kom4 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod)
                        );
            string[] nagl4 = { "prod_id" };
            
            string[] odp3 = pb1.SQL_Select(user, g, idurzadzenia, kom4, nagl4);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + odp3[0]);
                prod_id = odp3[0];
            }catch
            {
                prod_id = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            // A failed read and an empty or "0" id all give "Brak ASORTYMENTU :" plus the code,
            // and nothing is added.
            if (prod_id.Equals("0")||prod_id.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_kod;
            }
            string komOut = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, TablDST, ZwrotId, prod_id, Ilosc);
            if (komOut.Equals("")) komOut = "!pusta!";
            return komOut;
        }
        /// <summary>
        /// Works like mk_Dodaj_inw_pozycje_pkod but looks the product up by prod_naz_skrot. It has
        /// no DOZAM condition, only a non-empty prod_kod.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw_pozycje(string user, string g, string idurzadzenia, string TablDST, string ZwrotId,
            string prod_skrot, string Ilosc)
        {
            // Commas become dots before the quantity is passed on, so "1,5" is sent as "1.5".
            Ilosc = Ilosc.Replace(",", ".");
            //prod_skrot - skrócona nazwa produktu
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje:prod_skrot:" + prod_skrot);
            string prod_id = "0";
            string kom4 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot)
                        );
            string[] nagl4 = { "prod_id" };
            string[] odp3 = pb1.SQL_Select(user, g, idurzadzenia, kom4, nagl4);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "pid:" + odp3[0]);
                prod_id = odp3[0];
            }
            catch
            {
                prod_id = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
            }
            // A failed read and an empty or "0" id all return "Brak ASORTYMENTU :" with the short
            // name.
            if (prod_id.Equals("0") || prod_id.Equals(""))
            {
                return "Brak ASORTYMENTU :" + prod_skrot;
            }
            // Any empty result from the delegated call becomes "!pusta!".
            string komOut = mk_Dodaj_inw_pozycje_pid(user, g, idurzadzenia, TablDST, ZwrotId, prod_id, Ilosc);
            if (komOut.Equals("")) komOut = "!pusta!";
            return komOut;
        }
    }
}
