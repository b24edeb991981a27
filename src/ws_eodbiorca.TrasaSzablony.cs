/*
 * Implements web-service operations over order, return and template tables by building SQL text
 * and running it through the pb1 helpers, which log, select and execute statements. The
 * return-position method inserts a new line or updates the latest existing line for a product,
 * then hands the change to zmm helpers. The other operations confirm order and delivery statuses,
 * build a day-offset parameter string, list products or contractors with quantity and status
 * flags, zero an order quantity column, or copy order lines into a template. Most methods first
 * require dokdok to be non-empty and the token check to pass, and report failures as status
 * strings rather than exceptions.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService
    {
        #region wew produkty_idłódź
        /// <summary>
        /// Adds quantity for product pid to return document ZwrotId held in table Tablica and its
        /// Tablica_zawart lines table. If a line for that product already exists, the latest one is
        /// updated; otherwise a new line is inserted with the next id_poz. Returns
        /// "mk_Dodaj_zwr_pozycje:"+ZwrotId when the executor reports "wykonano", "!pusta!" on an
        /// empty result, any other executor text unchanged, and "Błąd" on validation failure or
        /// exception.
        /// </summary>
        public string wew_mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string pid, string Ilosc, string IloscBrakiNadwyzki)
        {
            // Decimal commas become dots so the values can be placed into SQL as numeric literals,
            // e.g. "2,5" becomes "2.5". This runs before the try block, so a null quantity throws
            // out of the method instead of returning "Błąd".
            Ilosc = Ilosc.Replace(",", ".");
            IloscBrakiNadwyzki = IloscBrakiNadwyzki.Replace(",", ".");
            // An empty dokdok means initialisation has not run, and the price subqueries below
            // would have no table name.
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            // This overload of the token check also receives the method name.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ZWROT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(IloscBrakiNadwyzki):" + IloscBrakiNadwyzki);
                // An empty pid is rejected here; any other non-numeric value makes long.Parse
                // below throw, and the outer catch turns that into "Błąd".
                if (pid.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid);
                    return "Błąd";
                }
                // Round-tripping through long both validates the ids and normalises them, e.g.
                // "007" becomes "7", before they are concatenated into SQL.
                ZwrotId = long.Parse(ZwrotId).ToString();
                pid = long.Parse(pid).ToString();
                // Tablica becomes part of a table name inside brackets, so only letters, digits
                // and '_' are accepted; "dok_1" passes, "a-b" or "a]b" fails. An empty string
                // passes this check.
                if (!Tablica.All(c => char.IsLetterOrDigit(c) || c == '_'))
                {
                    return "Błąd";
                }
                // konha holds the contractor id from the document header; it feeds the price
                // lookups below. If reading the first returned value fails, it falls back to 0 and
                // the failure is logged.
                int konha = 0;
                string zpyt = string.Format("SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ", zmr.ReplaceAmrykany(Tablica));
                string[] par0 = { "konh_id" };
                string[] sel_w0 = pb1.SQL_Select(user, g, idurzadzenia, zpyt, par0);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + sel_w0[0]);
                    konha = zmr.varlong(sel_w0[0]);
                }
                catch
                {
                    konha=0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id");
                }
                // Looks for the newest existing line of this product in the document; poz_id stays
                // 0 when none is found or the value cannot be read, and 0 selects the insert
                // branch below.
                int poz_id=0;
                zpyt = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                string[] par1 = { "id_poz"};
                string[] sel_w1 = pb1.SQL_Select(user, g, idurzadzenia, zpyt, par1);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + sel_w1[0]);
                    poz_id = zmr.varlong(sel_w1[0]);
                }
                catch
                {
                    poz_id=0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }
              
                string wyn = "";
                if (poz_id==0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    int maxpoz= 0;
                    zpyt = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                    string[] par3 = { "id_poz" };
                    string[] sel_w3 = pb1.SQL_Select(user, g, idurzadzenia, zpyt, par3);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + sel_w3[0]);
                        maxpoz = zmr.varlong(sel_w3[0]);
                    }
                    catch
                    {
                        maxpoz = 0;
                    }
                    maxpoz++;
                    // fifo is written into CENAMAG as a constant 0.
                    string fifo = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + maxpoz.ToString());
                    string sql_nap_dzay = "";
                    sql_nap_dzay =  dokdok;
                    // ep1 to ep8 are scalar subqueries embedded as values in the INSERT. Each
                    // copies one price, discount or VAT column from the most recent line of the
                    // same product (highest ddout_id, then id_poz) in the table named by dokdok,
                    // restricted to headers with contractor konha. Each falls back to 0 when no
                    // such line exists.
                    string ep1 = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay,konha,pid);
                    string ep2 = string.Format("isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);
                    string ep3 = string.Format("isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);
                    string ep4 = string.Format("isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);
                    string ep5 = string.Format("isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);
                    string ep6 = string.Format("isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);
                    string ep7 = string.Format("isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);
                    string ep8 = string.Format("isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", sql_nap_dzay, konha, pid);

                    string sql = "";
                    // With no shortage/surplus quantity, the line gets Zddout_ilosc and
                    // ilosc_na_magazyn set to Ilosc and Zddout_ilosc_braki set to 0. In the other
                    // branch all three columns take IloscBrakiNadwyzki. Both branches set
                    // zid_parti to "0" and id_poz to maxpoz.
                    if (IloscBrakiNadwyzki.Equals(""))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "k_zwr");
                        sql = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(fifo.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), maxpoz, ep1, ep2, ep3, ep4, ep5, ep6, ep7, ep8);
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "k_nb");
                        sql = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
                                ,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2)
                        Values({0},{1},{2},{3},{4},{5},{6},{9}
                                ,{10},{11},{12},{13},{14},{15},{16},{17}
                                )", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(fifo.Replace(",", ".")), zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")), "0", zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), maxpoz, ep1, ep2, ep3, ep4, ep5, ep6, ep7, ep8);
                    }

                    // The complete statement is logged before execution.
                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sql);
                    wyn = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    // The zmm call runs after the insert whatever its result, and receives the new
                    // line number maxpoz.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, maxpoz);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + poz_id);
                    // For an existing line, the zmm call with the old line number runs before the
                    // quantities are overwritten; setmagazynDOK_ilosc_ runs after the update.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, poz_id);
                   string sql="";
                   if (IloscBrakiNadwyzki.Equals(""))
                   {
                       // The update mirrors the insert: without IloscBrakiNadwyzki the quantities
                       // take Ilosc and braki is reset to 0; otherwise quantity, warehouse
                       // quantity and braki all take IloscBrakiNadwyzki. Here the table name is
                       // not bracketed.
                       sql = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI=0 " +
                                                @"  from {0}_ZAWART as t"
                                                + " where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + poz_id
                                                 , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                   }
                   else
                   {
                       sql = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={1}" +
                            @" from {0}_ZAWART as t"
                            + " where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + poz_id
                             , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(IloscBrakiNadwyzki.Replace(",", ".")));
                   }
                    wyn = pb1.WykonajUPD_pusta(user, g, idurzadzenia, sql);
                    // Ilosc is passed here in both update branches, even when IloscBrakiNadwyzki
                    // was written to the row.
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, poz_id, Ilosc);
                }

                // "wykonano" is the executor's success text. Only then is zmm.Licznag_ called for
                // the whole document and the reply replaced by the document id.
                if (wyn.Equals("wykonano"))
                {
                    zmm.Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                    wyn = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
                }

                if(wyn.Equals(""))
                {
                    wyn = "!pusta!";
                }

                return wyn;
            }
            catch (Exception wyna)
            {
                // Any exception, including a parse failure of the ids, is logged in full and
                // reported only as "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + wyna.ToString());
                return "Błąd";
            }
        }
        #endregion

        /// <summary>
        /// Returns "A#0#D1#D2", where D2 is today and D1 is today plus 3 days on "so" or plus 2
        /// days otherwise, both formatted with the current culture's short date. A is 3/2/2 for the
        /// matching pb1.NIP value and 2/1/1 for others, for "so", "pn" and other days respectively.
        /// For example, for another NIP on a "pn" day the reply is
        /// "1#0#&lt;today+2&gt;#&lt;today&gt;". The "pn" branches give the same result as the
        /// default branches.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            string par_dni = "";
            try
            {
                // Unlike most methods here, dokdok is not checked before the token.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Błąd";
                }
                if (pb1.NIP.Equals("1111111111"))
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        par_dni = "3#0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                    {
                        par_dni = "2#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        par_dni = "2#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                }
                else
                {
                    if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        par_dni = "2#0#" + DateTime.Today.Date.AddDays(3).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else if (zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                    {
                        par_dni = "1#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                    else
                    {
                        par_dni = "1#0#" + DateTime.Today.Date.AddDays(2).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0).ToShortDateString();
                    }
                }
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + wyna.ToString());
                return "mk_parametrygrupy-Błąd:" + wyna.ToString();
            }
          
            return par_dni;
        }

        /// <summary>
        /// Confirms order zamid: status_id goes from 1 to 0 and the confirmation time is set to the
        /// database server's current time. The status_id=1 condition leaves already confirmed
        /// orders untouched, so repeated calls keep the first confirmation time. A non-numeric
        /// zamid makes long.Parse throw; the exception text is returned.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }

                string sql = string.Format(@"update t set 
                    [status_id]=0,data_potwierdzenia_przez_sklep=getdate()
                    from dok_zam as t where zam_id={0} and [status_id]=1", long.Parse(zamid));


                string wynik = pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "mk_Dodaj_zam_pozycje_zmienStatus:" + wynik;
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + wyna.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + wyna.ToString();
            }
          
        }

        /// <summary>
        /// Confirms a delivery and a return together. The delivery row in table dokdok gets a
        /// confirmation time only while it is still null, keeping the first confirmation. The
        /// return row in table dokzwr goes from status 1 to 0 with the current time. Ids are
        /// converted with zmr.varlong before being placed in SQL.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string DostId, string ZwrotId)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:DostId:" + DostId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:ZwrotId:" + ZwrotId);
                string sql = string.Format(@"update t set 
                    data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and data_potwierdzenia_przez_sklep is null", zmr.varlong(DostId), dokdok);

                string wynik = pb1.WykonajUPD(user, g, idurzadzenia, sql);
                sql = string.Format(@"update t set 
                    status_id=0,data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and status_id=1", zmr.varlong(ZwrotId), zmr.ReplaceAmrykany(dokzwr));

                // wynik is reassigned here, so the reply reflects only the return-status update.
                wynik = pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "mk_Potw_Dost_zmienStatus:" + wynik;
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + wyna.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + wyna.ToString();
            }
          
        }

        /// <summary>
        /// Lists products with one summed quantity per product for the shop whose short name is
        /// sklep_skrot. The sum is return-line zddout_ilosc from table dokzwr plus order-line
        /// ilosc2 from dok_zam, both limited to today by the date conditions from zmr.Dat. Each
        /// part is rounded to 3 decimals, and a part becomes 0 when there are no rows. An unknown
        /// shop resolves to konh_id 0.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2"))
                {
                    return "Błąd";
                }

                string warun1 = "";
                // For a non-empty grupaPr, the condition limits products to the production group
                // whose Grupa_w_Zam equals grupaPr, or to group 0 if none matches. It is inserted
                // into both subqueries and appended to the outer query.
                if (!grupaPr.Equals(""))
                {
                    warun1 = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)",
                               zmr.ReplaceAmrykany(grupaPr));
                }
                
                string sql2 = string.Format(@"SELECT 
                        p.prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) from " + dokzwr + @"_zawart as dzz inner join " + dokzwr + @" as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {1}
                                        {2}
                                ),0)
                        +isnull((select round(sum(dzz.ilosc2),3) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0) and {3}
                                        {2}
                                ),0) as ilosc
                        from produkty as p where 1=1", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.ddout_data_wyst", DateTime.Today), warun1, zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.DATA", DateTime.Today));
               sql2 += warun1;
               sql2 += string.Format(@"
                        order by p.prod_naz_skrot",zmr.ReplaceAmrykany(sklep_skrot));
                string[] kolumny = { "prod_id", "prod_naz_skrot", "prod_nazwa_id", "ilosc" };
                // Rows are serialised by SQL_SelectStr_pusta using "#" and "!@$!" as separators.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql2, kolumny, "#", "!@$!");
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + wyna.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists active contractors whose kier_id1 equals the id of the contractor with short name
        /// kier_skrot. Each row carries the order id and status for the order date, flags for an
        /// existing order, a return, or an active template, and the short name. dniZam and dniZwr
        /// are day offsets from today: "1" and "0" check orders for tomorrow and returns for today.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista"))
                {
                    return "Błąd";
                }
                int dzn = 0;
                dzn = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int dzz = 0;
                dzz = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);
                

                // grupaPr is cleared, so the group condition from zms.SYS_WAR_grpr is always built
                // from an empty group regardless of the argument.
                grupaPr = "";
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string sql2 = string.Format(@"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id", zmr.ReplaceAmrykany(kier_skrot));
                // Each selected column is a separate top-1 subquery followed by the same group
                // condition. zamid defaults to 0 and status_id to 1 when the contractor has no
                // order on that date; jestzam and jestdz default to an empty string.
                sql2 += string.Format(@"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "Dz.DATA", DateTime.Today.AddDays(dzn)));
                     sql2 += grup;
                    sql2 += string.Format(@"),0) as zamid", zmr.ReplaceAmrykany(kier_skrot));
                     sql2 += string.Format(@"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "Dz.DATA", DateTime.Today.AddDays(dzn)));
                     sql2 += grup;
                     sql2 += string.Format(@"),1) as status_id", zmr.ReplaceAmrykany(kier_skrot));
                     sql2 += string.Format(@"
                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "Dz.DATA", DateTime.Today.AddDays(dzn)));
                    sql2 += grup;
                    sql2 += string.Format(@"),'') as jestzam", zmr.ReplaceAmrykany(kier_skrot));
                    sql2 += string.Format(@"
                        ,isnull((select top 1 'ZWROT' from " + dokzwr + @" as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzz), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dzz)));
                    sql2 += grup;
                    sql2 += string.Format(@"),'') as jestdz", zmr.ReplaceAmrykany(kier_skrot));
                    // The template flag requires a non-holiday, active template with non-zero
                    // ilosc1 for the day key from zmi.Conver_Szablony, matching the contractor's
                    // template kind or kind 0 when none is set.
                    sql2 += string.Format(@"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "0"),grup);
                    sql2 += string.Format(@" as jestszab");
                    sql2 += string.Format(@"
                    from kontrahenci as k
                        where 
                            konh_activ<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));
                // Unless tryb is "całość" (case-insensitive), only contractors whose order for the
                // date has status 1 remain. Contractors without an order also remain because the
                // default is 1.
                if (tryb.ToLower().Equals("całość") == false)
                {
                    sql2 += string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "Dz.DATA", DateTime.Today.AddDays(dzn)));
                    sql2 += grup;
                    sql2 += string.Format(@"),1)=1");
                }
                // Two specific NIP values sort by contractor number; any other value sorts by
                // name.
                if(pb1.NIP.Equals("2222222222") || pb1.NIP.Equals("3333333333"))
                { 
                    sql2 += string.Format(@"
                        order by k.konh_numer");
                }
                else
                {
                    sql2 += string.Format(@"
                        order by k.konh_nazwa");
                }
                // This column list, not the SELECT order, is what is passed to the serialiser.
                string[] kolumny = {"konh_kod", "nazwa","konh_id","jestzam","jestdz","konh_naz_skrot","jestszab", "zamid", "status_id" };
                 return pb1.SQL_SelectStr_pusta(user, g,idurzadzenia, sql2, kolumny, "#", "!@$!");
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_Zamowienia_Lista:" + wyna.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sets column "ilosc" + kurs to 0 on every line of order zamid; e.g. kurs "2" zeroes
        /// ilosc2. The reply is "OK" whatever the update returns.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                // Only digits may extend the column name. A null or empty kurs passes and targets
                // the plain "ilosc" column.
                if (kurs != null && !kurs.All(char.IsDigit))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }

                string sql = "";
                sql = string.Format(@"update t set t.ilosc" + kurs + "=0 from dok_zam_zawart as t where zam_id=" + long.Parse(zamid));
                pb1.WykonajUPD(user, g, idurzadzenia, sql);
                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + wyna.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + wyna.ToString();
            }
          
        }
        /// <summary>
        /// Replaces the contractor's template for the day key of today plus dni with the lines of
        /// order zamid. Matching non-holiday rows for the shop, its template kind and the
        /// production group are deleted first, and then one template row is inserted per order
        /// line.
        /// </summary>
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia, string zamid, string sklep_skrot, string grupaPr, string dni)
        {
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }

                int dzn = 0;
                dzn = zmr.varlong(dni);
                string grup = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string sql = "";
                // The contractor, template kind and group are looked up by short name and
                // Grupa_w_Zam inside the SQL; each falls back to 0 when it is not found.
                sql = string.Format(@"delete dz from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                     and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)", zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "0"), zmr.ReplaceAmrykany(grupaPr));
                pb1.WykonajDEL(user, g, idurzadzenia, sql);

                // Each inserted row copies ilosc1 and prod_id from the order line and fixes ACTIVE
                // at -1, tryb at 1, and wyjazd, ID_SKLEPU and znacznikwydruku at 0.
                sql = string.Format(@"Insert into dok_zam_szablony (
                czyswiateczne
                ,konh_id
                ,dzien
                ,ACTIVE
                ,id_rodzaju_szablonu 
                ,ilosc1
                ,prod_id
                ,wyjazd
                ,ID_GRpROD
                ,[tryb]
                ,ID_SKLEPU
                ,znacznikwydruku
                ) select
                0
                ,isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{1}'), 0)
                ,'{2}'
                ,-1
                ,isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp inner join kontrahenci as k on kp.konh_id=k.konh_id where k.konh_naz_skrot = '{1}'), 0)
                ,[ilosc1]
                ,prod_id
                ,0
                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{3}'), 0)
                ,1
                ,0
                ,0
                from dok_zam_zawart as dz
                where 
                    dz.zam_id = {0} ", long.Parse(zamid), zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dzn), "0"),zmr.ReplaceAmrykany(grupaPr));
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                // The executor text "Brak" is also accepted as success, e.g. when the order has no
                // lines to copy, leaving the template empty after the delete.
                if (!wynik.Equals("wykonano") && !wynik.Equals("Brak")) return "mk_zapisz_do_szablonu-Błąd:" + wynik;

                return "mk_zapisz_do_szablonu:OK";
            }
            catch (Exception wyna)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + wyna.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + wyna.ToString();
            }
           
        }
    }
}
