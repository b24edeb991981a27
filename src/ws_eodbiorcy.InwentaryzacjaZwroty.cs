/*
 * Web service methods that write order lines and open inventory and return documents by building
 * SQL text with String.Format and running it through pb1. mk_Dodaj_zam_pozycje checks the caller's
 * token and, for two listed NIP values, a delivery-date cut-off. It then either updates the order
 * line that already holds the product or appends a new one, keeping a 'popraw' record in usunieto
 * and a quantity copy in usunieto_zawart. mk_Dodaj_inw and mk_Dodaj_zwr follow a find-or-create
 * pattern: they look up a document matching warehouse, product group, contractor and date and
 * return its DDOUT_ID if one exists. Otherwise they insert a header and re-run the same lookup to
 * read back the new id. The web methods report outcomes as returned strings and log details
 * through pb1.dologuIU and pb1.dologuBłądIU.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Net.Mail;
using System.Drawing.Drawing2D;


namespace solmevel
{
    /// <summary>
    /// Summary description for ws_eodbiorcy
    /// </summary>
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Adds or changes one product line of order zamid and returns "mk_Dodaj_zam_pozycje:" plus
        /// zamid on success, or a text starting with an error or refusal message. The quantity goes
        /// into column ilosc{kurs}. trybppd "Dodaj" forces a new line even when the product is
        /// already on the order; any other value updates the existing line.
        /// </summary>
        [WebMethod]
        public String mk_Dodaj_zam_pozycje(String user, String g, String idurzadzenia, String zamid, String prod_skrot, String ilosc, String opis, String sklep_skrot, String odbiorca,String trybppd,String kurs)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje")) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // kurs is spliced into a column name ([ilosc{kurs}]) in later statements, so only
            // letters and digits are accepted. A null kurs skips this check.
            if (kurs != null && !kurs.All(char.IsLetterOrDigit)) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // The delivery-date cut-off applies only when pb1.NIP equals one of these two values;
            // for any other NIP the code goes straight to the line handling below.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                String sql20 =
                String.Format("Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",
                zmr.ReplaceAmrykany(zamid));
                string[] kolumny20 =
                {
                  "data",
                  "id_grprod"
                };
                // The result is read by position in kolumny20, so dane20[0] is the order date and
                // dane20[1] is id_grprod.
                String[] dane20 = pb1.SQL_Select(user, g, idurzadzenia, sql20, kolumny20);
                // Only the first ten characters are parsed, so a value such as a datetime with a
                // time part still parses as long as it starts in yyyy-MM-dd form.
                String sdt = dane20[0].Substring(0, 10);
                DateTime dt = new DateTime();
                String g2 = "";
                try
                {
                    dt = DateTime.ParseExact(sdt, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    g2 = dane20[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + dt.ToString());
                }
                catch (Exception e)
                {
                    // A date that does not parse ends the call here with the raw text and the
                    // exception, before any line is written.
                    return "mk_Dodaj_zam_pozycje-Błąd odczytu daty:" + sdt + ":" + e.ToString();
                }

                // Orders dated earlier than today plus two days are always refused. For the day
                // exactly two days ahead, the hour cut-off is 10 when zmr.dzieńTyg returns "so".
                // Otherwise it is 20 for product group "10" and 17 for any other group. Example:
                // dt is today+2, now is 18:30 and g2 is "5", so the hour check at 17 refuses the
                // order. With g2 "10" the same call passes until 20:00.
                if (zmr.dzieńTyg(dt).Equals("so"))
                {
                    // The comparison uses DateTime.Today, so it ignores the time of day. Only the
                    // hour checks below depend on the current time.
                    if (dt < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dt.ToString();
                    }
                    if (dt == DateTime.Today.Date.AddDays(2))
                    {
                        if (DateTime.Now.Hour >= 10)
                        {
                            return "Zakaz wprowadzania zamówień na dzień:" + dt.ToString() + ", po 10.";
                        }
                    }
                }
                else
                {
                    if (dt < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:" + dt.ToString();
                    }
                    if (dt == DateTime.Today.Date.AddDays(2))
                    {
                        if (g2.Equals("10"))
                        {
                            if (DateTime.Now.Hour >= 20)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dt.ToString() + ", po 20.";
                            }
                        }
                        else
                        {
                            if (DateTime.Now.Hour >= 17)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + dt.ToString() + ", po 17.";
                            }
                        }
                    }
                }
            }
            try
            {
                // The token is checked again with the three-argument overload, this time inside
                // the try so that a failure there is caught by the handler at the end.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Dodaj_zam_pozycje-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:prod_skrot:" + prod_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:ilosc:" + ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:opis:" + opis);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:sklep_skrot:" + sklep_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odbiorca:" + odbiorca);

                // zmi.Wielkosc_opak must return exactly "OK". Any other text is handed back to the
                // caller with a "Błąd:" prefix and nothing is written.
                String transportstr = zmi.Wielkosc_opak(user, g, idurzadzenia, pb1, prod_skrot, ilosc);
                if (!transportstr.Equals("OK"))
                {
                    return "Błąd:" + transportstr;
                }

                String idsklepu = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                String idprod = "0";
                //szukamy id produktu 
                String sql =
                String.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot='{0}'",
                zmr.ReplaceAmrykany(prod_skrot)
                );
                string[] kolumny =
                {
                  "prod_id"
                };
                // If no PRODUKTY row matches prod_skrot, reading dane[0] is caught and idprod
                // stays "0", so later statements filter on prod_id=0.
                String[] dane = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumny);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "pid:" + dane[0]);
                    idprod = dane[0];
                }
                catch
                {
                    idprod = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
                }

                // Finds or creates the usunieto row for this order, store, user and device, up to
                // four passes. A pass that reads a positive poprawiano_id stops the loop. A pass
                // that does not inserts a 'popraw' row copied from dok_zam, so the next pass
                // normally reads its id. If no pass reads a positive id, poprawiano_id keeps the
                // last value read, or "0" if every read threw.
                String poprawiano_id = "0";
                for (int j = 0; j < 4; j++)
                {
                    try
                    {
                        // ORDER BY poprawiano_id DESC makes the newest matching record win when
                        // several exist from earlier calls.
                        String sql11 = String.Format("SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",
                                                    zmr.ReplaceAmrykany(zamid), idsklepu, zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(idurzadzenia));
                        string[] kolumny11 =
                        {  "poprawiano_id"            
                        };

                        poprawiano_id = pb1.SQL_Select(user, g, idurzadzenia, sql11, kolumny11)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "poprawiano_id:" + poprawiano_id);
                        if (zmr.varlong(poprawiano_id) > 0)
                        {
                            break;
                        }
                        else
                        {
                            String sqlpodg = String.Format(@"Insert into usunieto (
                                rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip
                                ) select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',{0},'{2}','ANDR:'+'{3}',''
                                from dok_zam where zam_id={1}", idsklepu,
                                zmr.ReplaceAmrykany(zamid),
                                zmr.ReplaceAmrykany(user),
                                zmr.ReplaceAmrykany(idurzadzenia));
                            pb1.WykonajIIN(user, g, idurzadzenia, sqlpodg);
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are only logged, so the loop moves on to its next pass instead of
                        // stopping the method.
                        pb1.dologuIU(user, g, idurzadzenia, "Bład ododania usunieto:" + e.ToString());
                    }
                }

                String gotowe = "0";
                String id_poz = "";
                try
                {
                    // countt from the existing line of this product identifies the row the update
                    // path changes. It is also the filter used by the usunieto_zawart and comment
                    // inserts in that path.
                    String sqlc = String.Format("SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}",
                                                 zmr.ReplaceAmrykany(zamid), idprod);
                    string[] kolumnyc =
                    {
                        "countt", "id_poz"
                    };
                    String[] wynikc = pb1.SQL_Select(user, g, idurzadzenia, sqlc, kolumnyc);
                    gotowe = wynikc[0];
                    id_poz = wynikc[1];
                    pb1.dologuIU(user, g, idurzadzenia, "countt:" + gotowe);
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz);
                }
                catch (Exception g32)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje(countt):" + g32.ToString());
                    // When the lookup throws, gotowe "0" sends the call down the new-line path.
                    // The id_poz of "-1" is replaced there.
                    gotowe = "0";
                    id_poz = "-1";
                }
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + gotowe);
                pb1.dologuIU(user, g, idurzadzenia, "0countt:" + trybppd);

                // For this one NIP value the update path adds the sent quantity to the stored one
                // instead of replacing it.
                bool dodajmodyfikuj = false;
                if (pb1.NIP.Equals("5751893745"))
                {
                    dodajmodyfikuj = true;
                }

                // The update path runs only when a line for the product was found (gotowe neither
                // "0" nor empty) and trybppd is not "Dodaj". Any other case appends a new line.
                if (!gotowe.Equals("0") && !gotowe.Equals("") && !trybppd.Equals("Dodaj"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "1countt:" + gotowe);

                    String updatesql = "";
                    if (dodajmodyfikuj)
                    {
                        // Placeholder 2 is not used in the template. ilosc_wds is set to 1 and
                        // zlogin_id to the store id. Example: the stored ilosc1 is 5, ilosc is "3"
                        // and kurs is "1", so this statement leaves 8. The replacing statement
                        // below would leave 3. A comma decimal such as "2,5" is sent as 2.5.
                        updatesql = String.Format(@"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                                            zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                                            1,
                                            "",
                                            zmr.ReplaceAmrykany(zamid), idprod, gotowe, idsklepu, zmr.ReplaceAmrykany(kurs));
                    }
                    else
                    {
                        updatesql = String.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}",
                        zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                        1,
                        "",
                        zmr.ReplaceAmrykany(zamid), idprod, gotowe, idsklepu, zmr.ReplaceAmrykany(kurs));
                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, updatesql);

                    //poprawiono skanem

                    if (!poprawiano_id.Equals(""))
                    {
                        // The copy is taken after the update, so usunieto_zawart records the
                        // line's new quantity under the poprawiano_id found earlier.
                        String sqlpopr = String.Format(@"Insert into usunieto_zawart (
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
                        zmr.ReplaceAmrykany(zamid), idprod, gotowe, zmr.ReplaceAmrykany(kurs));
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlpopr);
                    }

                    // The check matches only the exact text "0", so "0,0" or "0.00" does not
                    // trigger it. The delete removes every line of the order whose nine quantity
                    // columns are all zero, not just this product's line.
                    if (ilosc.Equals("0"))
                    {
                        //usuwamy
                        updatesql = String.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0",
                                zmr.ReplaceAmrykany(zamid));
                        pb1.WykonajDEL(user, g, idurzadzenia, updatesql);
                    }


                    // An empty odbiorca adds no comment row. Otherwise one dok_zam_komentarze row
                    // is copied from the line found by countt, with wyjazd 0.
                    if (!odbiorca.Equals(""))
                    {
                        String sqlab = String.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                                zmr.ReplaceAmrykany(odbiorca),
                                zmr.ReplaceAmrykany(zamid), idprod, gotowe);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sqlab);
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlab);
                    }



                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "2countt:" + gotowe);

                    try
                    {
                        // The new id_poz is the highest id_poz on the order plus one. Example: the
                        // highest is 7, so the new line gets 8. If the read or the conversion
                        // throws, numbering starts at 1.
                        String sql1 = String.Format(@"SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc",
                                                    zmr.ReplaceAmrykany(zamid));
                        string[] kolumny1 =
                        {  "id_poz"            
                        };

                        String[] dane1 = pb1.SQL_Select(user, g, idurzadzenia, sql1, kolumny1);
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + dane1[0]);
                        id_poz = dane1[0];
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


                    // No line is inserted for a zero quantity. Because the insert selects from
                    // produkty by prod_id, nothing is inserted when no PRODUKTY row has that id.
                    if (!ilosc.Equals("0"))
                    {
                        String sqleasy = String.Format(@"Insert into dok_zam_zawart (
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
                        from produkty where prod_id={3}", zmr.ReplaceAmrykany(zamid), id_poz,
                        zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                        idprod, 1, idsklepu, zmr.ReplaceAmrykany(kurs));

                        pb1.WykonajIIN(user, g, idurzadzenia, sqleasy);
                    }


                    // This record is written even when ilosc is "0" and no line was inserted. It
                    // stores the sent quantity, the new id_poz and the poprawiano_id from the loop
                    // above.
                    String sqlpopr = String.Format(@"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}", zmr.ReplaceAmrykany(zamid), id_poz,
                    zmr.ReplaceAmrykany(ilosc.Replace(",", ".")),
                    idprod, 1, poprawiano_id);
                    pb1.WykonajIIN(user, g, idurzadzenia, sqlpopr);

                    if (!odbiorca.Equals(""))
                    {
                        // The new line is matched by its id_poz here, because the new-line path
                        // has no countt to filter on.
                        String sqlab = String.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                                zmr.ReplaceAmrykany(odbiorca),
                                zmr.ReplaceAmrykany(zamid),
                                idprod,
                                id_poz);
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje:odb:" + sqlab);
                        pb1.WykonajIIN(user, g, idurzadzenia, sqlab);
                    }



                }

                return "mk_Dodaj_zam_pozycje:" + zamid;
            }
            catch (Exception e)
            {
                // Any uncaught exception is logged and returned in full after the "Błąd(2)"
                // prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje:" + e.ToString());
                return "mk_Dodaj_zam_pozycje-Błąd(2):" + e.ToString();
            }
        }

       
       
        /// <summary>
        /// Returns the DDOUT_ID of today's inventory document in table Tablica for the given
        /// warehouse, product group and store, creating the document first if none exists. It
        /// returns "Błąd" on a token failure or an exception, or the text from pb1.WykonajIIN_pusta
        /// when the insert does not report "wykonano". Sklep is not used.
        /// </summary>
        [WebMethod]
        public String mk_Dodaj_inw(String user, String g, String idurzadzenia, String Tablica, String kon_naz_skrot, String Magazyn, String Sklep, String GrupaProd)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + kon_naz_skrot);
                String sql11 = "";
                {
                    // Each name is resolved through a subquery, and a missing name becomes id 0,
                    // so unknown names match documents stored with id 0 rather than failing. The
                    // date condition is SQL text built by zmr.Dat on ddout_data_wyst for today.
                    sql11 = String.Format(@"SELECT top 1 DDOUT_ID FROM {0} as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
", NazwaTablicy(Tablica),
                        zmr.ReplaceAmrykany(Magazyn),
                        zmr.ReplaceAmrykany(GrupaProd),
                        zmr.ReplaceAmrykany(kon_naz_skrot),
                        zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today)
                        );
                }

                string[] vardata =
                {
                    "DDOUT_ID"
                };
                String[] wid = pb1.SQL_Select(user, g, idurzadzenia, sql11, vardata);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + wid[0]);
                    // An empty id falls through to creation. A read that throws, for example when
                    // no row comes back, is logged and also falls through.
                    if (!wid[0].Equals(""))
                    {
                        return wid[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                String insertSQL1 = "";
                // num_ndok is one more than the highest num_ndok in the table for the current
                // year, the same warehouse and smz_id 0. It is 1 when there is none. DDOUT_NUMER
                // joins that number, the month, the year and the zmr.Magazyn2 suffix. Example: the
                // highest is 41 in month 3, so the number starts "42/3/" followed by the year and
                // suffix. STATUS_ID is '1'. Placeholders 6 and 8 are not used.
                insertSQL1 = String.Format(@"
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
                                )", zmr.ReplaceAmrykany(kon_naz_skrot),
                                        DateTime.Now.Month.ToString(),
                                        DateTime.Now.Year.ToString(),
                                        zmr.ReplaceAmrykany(Tablica),
                                        zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)),
                                                "1",
                                        "",
                                        zmr.ReplaceAmrykany(Magazyn),
                                        user, zmr.ReplaceAmrykany(GrupaProd));

                String ok = pb1.WykonajIIN_pusta(user, g, idurzadzenia, insertSQL1);
                if (ok.Equals("wykonano"))
                {
                    // The read-back uses the same filters as the first lookup, so it finds the row
                    // just inserted. It takes the highest DDOUT_ID in case several rows match.
                    String sql12 = sql11 + " order by DDOUT_ID desc";
                    string[] vardata2 =
                    {
                        "DDOUT_ID"
                    };
                    String[] wid2 = pb1.SQL_Select(user, g, idurzadzenia, sql12, vardata2);
                    try
                    {
                        String zid = wid2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw:" + zid);
                        return zid;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    return ok;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the DDOUT_ID of a return document in table Tablica for the given contractor,
        /// warehouse and product group, dated today plus dnizwr days, creating it first if none
        /// exists. BrakiNadwyzki decides whether the document is a "Z" or a "B" type. kier_skrot is
        /// stored as kier_id.
        /// </summary>
        [WebMethod]
        public String mk_Dodaj_zwr(String user, String g, String idurzadzenia, String Tablica, String kon_naz_skrot, String Magazyn, String GrupaProd, String BrakiNadwyzki, String dnizwr, String kier_skrot)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr")) { return "Błąd"; }
            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr(kon_naz_skrot):" + kon_naz_skrot);
            try
            {
                int idni = 0;
                // dnizwr shifts both the lookup date and the insert date by the same number of
                // days. Example: "-1" targets yesterday's document.
                idni = zmr.varlong(dnizwr);

                String bilansData = "";
                String sqldane1 = "";
                String endwn = "";
                if (BrakiNadwyzki.Equals(""))
                {
                    bilansData = "Z";
                }
                else
                {
                    bilansData = "B";
                }

                // With endwn empty or "0", the filter compares only the first character of
                // numer_dok_wis with bilansData. Otherwise the full value must equal bilansData
                // followed by endwn.
                if (endwn.Equals("") || endwn.Equals("0"))
                {
                    sqldane1 = " and substring(numer_dok_wis,1,1) = '" + bilansData + "'";
                }
                else
                {
                    bilansData = bilansData + endwn;
                    sqldane1 = " and numer_dok_wis = '" + bilansData + "'";
                }
                

                String sql15 = "";
                String sql15a =
                  @"SELECT top 1 DDOUT_ID FROM {0} as t
                    where 
                        magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                    and id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                    and konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                    and {4}
                    {5}
                    ";
                sql15 = String.Format(sql15a, NazwaTablicy(Tablica),
                        zmr.ReplaceAmrykany(Magazyn),
                        zmr.ReplaceAmrykany(GrupaProd),
                        zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(idni), "t.ddout_data_wyst", DateTime.Today.AddDays(idni)),
                        sqldane1);
                
                string[] vardata = 
                {
                    "DDOUT_ID"
                };
                String[] wid3 = pb1.SQL_Select(user, g, idurzadzenia, sql15, vardata);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:jest już dokument:" + wid3[0]);
                    if (!wid3[0].Equals(""))
                    {
                        return wid3[0];
                    }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                // Both numbers come from zmr with a flag set for the same two NIP values as the
                // date cut-off. They are spliced into the insert without quotes, so they go in as
                // whatever SQL text zmr returns.
                String num_ndok = zmr.numer_numndok(
                            zmr.ReplaceAmrykany(kon_naz_skrot),
                            zmr.ReplaceAmrykany(Tablica),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(GrupaProd),
                            pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                String num_str = zmr.numer_str(
                            zmr.ReplaceAmrykany(kon_naz_skrot),
                            zmr.ReplaceAmrykany(Tablica),
                            zmr.ReplaceAmrykany(Magazyn),
                            zmr.ReplaceAmrykany(GrupaProd),
                            pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                String faktout_wyst = "1";
                // faktout_wyst fills placeholder 5, which is STATUS_ID. The user login fills
                // placeholder 8, which is FAKOUT_WYST.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    faktout_wyst = "0";
                }

                String insertSQL1 = "";
                // The insert dates use DATEADD with the same idni as the lookup. numer_dok_wis
                // gets bilansData, so the read-back query below matches the new row on date, names
                // and document type.
                String aamodyfikacja = @"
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

                insertSQL1 = String.Format(aamodyfikacja, zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(),
                                        DateTime.Now.Year.ToString(),
                                        zmr.ReplaceAmrykany(Tablica),
                                                "",
                                                faktout_wyst,
                                        "",
                                        zmr.ReplaceAmrykany(Magazyn),
                                        user,
                                        zmr.ReplaceAmrykany(GrupaProd), idni, zmr.ReplaceAmrykany(kier_skrot), num_str, num_ndok, bilansData);

                
                String ok = pb1.WykonajIIN_pusta(user, g, idurzadzenia, insertSQL1);


                if (ok.Equals("wykonano"))
                {
                    String sql12 = sql15 + " order by DDOUT_ID desc";
                    string[] vardata2 =
                    {
                        "DDOUT_ID"
                    };
                    String[] wid2 = pb1.SQL_Select(user, g, idurzadzenia, sql12, vardata2);
                    try
                    {
                        String zid = wid2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:dodano:" + zid);
                        return zid;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                else
                {
                    // A result other than "wykonano" is logged and returned as it is, so callers
                    // get the raw text instead of an id.
                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zwr:nie dodano:" + ok);
                    return ok;
                }
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Wraps a table name in square brackets and doubles any closing bracket inside it, so the
        /// whole name is read as one bracketed identifier. Example: "a]b" becomes "[a]]b]".
        /// </summary>
        private static String NazwaTablicy(String nazwa)
        {
            return "[" + nazwa.Replace("]", "]]") + "]";
        }
    }
}
