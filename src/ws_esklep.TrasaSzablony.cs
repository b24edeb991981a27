/*
 * Exposes web methods for a shop ordering workflow. Most of them compose SQL text from their
 * arguments and run it through pb1 helpers, then return a plain string: a marker such as "Błąd" or
 * "…:OK", the helper's result, or rows joined by SQL_SelectStr_pusta. Every web method first
 * passes user, g and idurzadzenia to pb1.IsTokenOkIU and stops on failure. Record ids are checked
 * with CzyLiczba and table names with CzyNazwa before they are spliced into SQL. Exceptions are
 * logged through pb1.dologuBłądIU with the method name and turned into an error string, so no
 * exception reaches the caller.
 */
namespace solmevel
{
    using System;
    using System.Web;
    using System.Web.Services;
    using System.Web.Script.Serialization;
    using System.Data.SqlClient;
    using System.Net.Mail;
    using System.Runtime.Serialization.Json;
    using System.Text.RegularExpressions;



    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Builds "N#0#end#start", where start is today and end is two or three days ahead,
        /// formatted with the current culture's short date. Which N is used depends on the psp1047
        /// setting, pb1.NIP and whether today is labelled "so" or "pn" by zmr.dzieńTyg.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            string str;
            try
            {
                // A failed check yields only "Błąd", with no method prefix or detail.
                if (!this.pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    str = "Błąd";
                }
                else
                {
                    // Only the exact string "1" for setting psp1047 selects this branch.
                    if (this.zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp1047").Equals("1"))
                    {
                        // On a day labelled "so" the result has N=3 and the end date three days
                        // out, e.g. a Saturday gives the following Tuesday.
                        if (this.zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                        {
                            str = "3#0#" + DateTime.Today.Date.AddDays(3.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                        }
                        else
                        {
                            DateTime date;
                            if (this.zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                            {
                                str = "2#0#" + DateTime.Today.Date.AddDays(2.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                            }
                            else
                            {
                                date = DateTime.Today.Date;
                                str = "2#0#" + date.AddDays(2.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                            }
                        }
                    }
                    else if (this.pb1.NIP.Equals("1111111111"))
                    {
                        // Reached when the setting is not "1" but pb1.NIP equals the fixed value.
                        // It produces the same strings as the setting branch above.
                        if (this.zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                        {
                            str = "3#0#" + DateTime.Today.Date.AddDays(3.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                        }
                        else
                        {
                            DateTime date;
                            if (this.zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                            {
                                str = "2#0#" + DateTime.Today.Date.AddDays(2.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                            }
                            else
                            {
                                date = DateTime.Today.Date;
                                str = "2#0#" + date.AddDays(2.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                            }
                        }
                    }
                    else if (this.zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                    {
                        // Default path on a "so" day: the end date is still three days ahead, but
                        // N is 2, not 3.
                        str = "2#0#" + DateTime.Today.Date.AddDays(3.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                    }
                    else
                    {
                        DateTime date;
                        if (this.zmr.dzieńTyg(DateTime.Today.Date).Equals("pn"))
                        {
                            // Default path on other days: N=1 and the end date is two days ahead,
                            // e.g. Wednesday gives Friday.
                            str = "1#0#" + DateTime.Today.Date.AddDays(2.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                        }
                        else
                        {
                            date = DateTime.Today.Date;
                            str = "1#0#" + date.AddDays(2.0).ToShortDateString() + "#" + DateTime.Today.Date.AddDays(0.0).ToShortDateString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes both to the log and back to the caller.
                this.pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + ex.ToString());
                str = "mk_parametrygrupy-Błąd:" + ex.ToString();
            }
            return str;
        }

        /// <summary>
        /// Marks one order as confirmed by setting its status to 0 and stamping the confirmation
        /// time, and returns the WykonajUPD result after a method prefix.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                // zamid is placed into the WHERE clause unquoted, so it must be a plain integer.
                if (!CzyLiczba(zamid))
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                string sql;

                // The status_id=1 condition means only a status-1 order changes, so repeating the
                // call leaves the first confirmation time in place.
                sql = string.Format(@"update t set 
                    [status_id]=0,data_potwierdzenia_przez_sklep=getdate()
                    from dok_zam as t where zam_id={0} and [status_id]=1"
                    , zmr.ReplaceAmrykany(zamid)
                );
                string wynik1 = pb1.WykonajUPD(user, g, idurzadzenia, sql);
                return "mk_Dodaj_zam_pozycje_zmienStatus:" + wynik1;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + ex.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + ex.ToString();
            }
        }


        /// <summary>
        /// Confirms a delivery and a return in two separate updates: DostId in table TablDST and
        /// ZwrotId in table TablZWR, both matched on ddout_id.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string DostId,string ZwrotId, string TablDST, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "mk_Potw_Dost_zmienStatus-Błąd:";

                // Both ids are logged before validation, so rejected values still appear in the
                // log.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:DostId:" + DostId);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus:ZwrotId:" + ZwrotId);
                // The table names are spliced into FROM clauses, so they must look like
                // identifiers, e.g. "dbo.zwroty"; ids must be integers.
                if (!CzyLiczba(DostId) || !CzyLiczba(ZwrotId) || !CzyNazwa(TablDST) || !CzyNazwa(TablZWR))
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                string sql;

                // Only rows without a confirmation date are stamped, so an earlier stamp is kept.
                sql = string.Format(@"update t set 
                    data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and data_potwierdzenia_przez_sklep is null"
                    , zmr.ReplaceAmrykany(DostId)
                    , TablDST
               );
                // This update's result is discarded; the returned text reflects only the second
                // update.
                pb1.WykonajUPD(user, g, idurzadzenia, sql);


                // As with orders, a return row changes only while its status_id is 1.
                sql = string.Format(@"update t set 
                    status_id=0,data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and status_id=1"
                    , zmr.ReplaceAmrykany(ZwrotId)
                    , zmr.ReplaceAmrykany(TablZWR)
               );
                string wynik1 = pb1.WykonajUPD(user, g, idurzadzenia, sql);


                return "mk_Potw_Dost_zmienStatus:" + wynik1;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + ex.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + ex.ToString();
            }
        }




        /// <summary>
        /// Lists every product with one quantity per product: today's returns for the store
        /// sklep_skrot plus the ilosc2 ordered for it today. Both date conditions come from
        /// zmr.Dat.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2"))
                    return ("Błąd");
                // TablZWR is concatenated into the query as TablZWR and TablZWR+"_zawart", so it
                // must pass the identifier check.
                if (!CzyNazwa(TablZWR))
                    return ("Błąd");

                // An empty grupaPr leaves filtrGrupa empty and every product group is listed. An
                // unknown group name resolves to id 0 through isnull.
                string filtrGrupa = "";
                if (!grupaPr.Equals(""))
                    filtrGrupa = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));

                // Each subquery sum is wrapped in isnull(…,0), so products with no activity show
                // 0. Example: 1.5 returned plus 2 ordered in ilosc2 gives ilosc 3.5. filtrGrupa is
                // inserted as {2} inside both subqueries, where it refers to the outer p.
                string sql = string.Format(@"SELECT 
                        p.prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) from "+TablZWR+  @"_zawart as dzz inner join " + TablZWR+ @" as dz on dzz.ddout_id=dz.ddout_id 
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
                        zmr.ReplaceAmrykany(sklep_skrot)
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.ddout_data_wyst", DateTime.Today)
                        , filtrGrupa
                        , zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.DATA", DateTime.Today)
                        );

                // Appended again here, the same condition restricts which products are listed at
                // all.
                sql += filtrGrupa;
                sql += string.Format(@"
                        order by p.prod_naz_skrot");

                // This array fixes the column order handed to SQL_SelectStr_pusta, together with
                // the "#" and "!@$!" strings.
                string[] listakol = new string[] { "prod_id", "prod_naz_skrot", "prod_nazwa_id", "ilosc" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, listakol, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + ex.ToString());
                return ("Błąd");
            }
        }

        /// <summary>
        /// Lists active contractors assigned to kier_skrot. For each it adds the first matching
        /// order id and status, plus the flags ZAM, ZWROT and SZABLON for an order, a return and a
        /// template on the target dates.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista"))
                    return ("Błąd");

                // dniZ and dniZW are day offsets from today, e.g. dniZam "1" checks tomorrow's
                // orders while dniZwr "0" checks today's returns.
                int dniZ = 0;
                dniZ = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int dniZW = 0;
                dniZW = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);
                // grupaPr is cleared here, so the incoming group argument has no effect on
                // filtrGrupaZam.
                grupaPr = "";
                string filtrGrupaZam = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                if (!CzyNazwa(TablZWR))
                    return ("Błąd");

                string sql = string.Format(@"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id"
                        );
                // With no matching order, zamid falls back to 0 and the status subquery below
                // falls back to 1.
                sql += string.Format(@"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}",zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "Dz.DATA", DateTime.Today.AddDays(dniZ)));
                sql += filtrGrupaZam;
                sql += string.Format(@"),0) as zamid");
                sql += string.Format(@"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "Dz.DATA", DateTime.Today.AddDays(dniZ)));
                sql += filtrGrupaZam;
                sql += string.Format(@"),1) as status_id");
                sql += string.Format(@"
                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "Dz.DATA", DateTime.Today.AddDays(dniZ)));
                sql += filtrGrupaZam;
                sql += string.Format(@"),'') as jestzam");
                // The return flag uses the dniZW date and the same group filter on dz, so the
                // TablZWR table is filtered by its own ID_GRPROD column.
                sql += string.Format(@"
                        ,isnull((select top 1 'ZWROT' from "+TablZWR+@" as dz where dz.konh_id=k.konh_id and {0}",
                                        zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniZW), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniZW)));
                sql += filtrGrupaZam;
                sql += string.Format(@"),'') as jestdz");
                // A template counts only if it is non-holiday, for the day code that
                // Conver_Szablony gives for the order date, active, with non-zero ilosc1, and of
                // the contractor's template kind (0 if the contractor has none).
                sql += string.Format(@"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')"
                        ,this.zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "0")
                        ,filtrGrupaZam
                );
                sql += string.Format(@" as jestszab");
                // An unknown kier_skrot resolves to id 0, so only contractors with kier_id1=0
                // would match.
                sql += string.Format(@"
                    from kontrahenci as k
                        where 
                            konh_activ<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));
                // Unless tryb is "całość" in any letter case, contractors whose order has a status
                // other than 1 (e.g. confirmed, 0) are dropped. Contractors with no order are
                // kept, because of the isnull default of 1.
                if (!tryb.ToLower().Equals("całość"))
                {
                    sql += string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} "
                           , zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "Dz.DATA", DateTime.Today.AddDays(dniZ)));
                    sql += filtrGrupaZam;
                    sql += string.Format(@"),1)=1");
                }

                // For two fixed pb1.NIP values the list is ordered by konh_numer; for all others
                // it is ordered by name.
                if (pb1.NIP.Equals("2222222222") || pb1.NIP.Equals("3333333333"))
                    sql += string.Format(@"
                        order by k.konh_numer");
                else
                    sql += string.Format(@"
                        order by k.konh_nazwa");


                // The output order differs from the SELECT order, e.g. konh_naz_skrot comes sixth;
                // clients depend on this array, not on the query.
                string[] listakol = new string[] { "konh_kod", "nazwa", "konh_id", "jestzam", "jestdz", "konh_naz_skrot", "jestszab","zamid","status_id" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, listakol, "#", "!@$!");
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_Zamowienia_Lista:" + ex.ToString());
                return ("Błąd");
            }
        }


        /// <summary>
        /// Copies lines from order z_zamid into order zamid. With empty kurs, all lines and
        /// ilosc1–ilosc8 are replaced. With kurs n, only column ilosc{n} is refreshed on existing
        /// lines and source lines missing from the target are added.
        /// </summary>
        [WebMethod]
        public string mk_kopiuj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs, string z_zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "mk_zeruj_zamowienie-Błąd:";
                // kurs becomes a column suffix, so "3" targets ilosc3; an empty kurs selects the
                // full-copy mode.
                if (!CzyLiczba(zamid) || !CzyLiczba(z_zamid) || !(kurs == "" || CzyLiczba(kurs)))
                    return "mk_kopiuj_zamowienie-Błąd:";
                string sql;

                sql = string.Format(@"delete from dok_zam_zawart where zam_id={0}"
                    , zmr.ReplaceAmrykany(zamid)
                );
                // sum() merges duplicate source lines with the same prod_id and id_poz. Target
                // lines with no source match get 0.
                if (!kurs.Equals(""))
                    sql = string.Format(@"update t set t.ilosc{2}=isnull((select sum(z.ilosc{2}) from dok_zam_zawart as z where z.zam_id={1} and z.prod_id=t.prod_id and z.id_poz=t.id_poz),0) from dok_zam_zawart as t where t.zam_id={0}", zamid, z_zamid, kurs);
                // The delete or the update runs here, and its result is kept in zmieniono for the
                // final decision.
                string zmieniono = pb1.WykonajDEL(user, g, idurzadzenia, sql);
                string sql2 = "";
                if (kurs.Equals(""))
                {
                    // Format arguments {2}, {3}, {4} and {6} do not appear in this template.
                    // zlogin_id comes from SYS_userID as {5}.
                    sql2 = string.Format(@"Insert into dok_zam_zawart (
                  zam_id,[id_poz]
                  ,[ilosc1],[ilosc2],[ilosc3],[ilosc4],[ilosc5],[ilosc6],[ilosc7],[ilosc8]
                  ,prod_id
                  ,[ilosc_wds]
                  ,zlogin_id
                  ) select 
                  {0},id_poz
                  ,[ilosc1],[ilosc2],[ilosc3],[ilosc4],[ilosc5],[ilosc6],[ilosc7],[ilosc8]
                  ,prod_id
                  ,[ilosc_wds]
                  ,{5}
                  from dok_zam_zawart WHERE zam_id={1}",
                        zmr.ReplaceAmrykany(zamid),
                        zmr.ReplaceAmrykany(z_zamid),
                        "",
                        "",
                        "",
                        zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany("")),
                        zmr.ReplaceAmrykany(kurs)
                    );
                }
                else
                {
                    // The not exists clause skips lines already present in the target, which the
                    // update above has just refreshed.
                    sql2 = string.Format(@"Insert into dok_zam_zawart (
                  zam_id,[id_poz]
                  ,[ilosc{6}]
                  ,prod_id
                  ,[ilosc_wds]
                  ,zlogin_id
                  ) select 
                  {0},id_poz
                  ,[ilosc{6}]
                  ,prod_id
                  ,[ilosc_wds]
                  ,{5}
                  from dok_zam_zawart as z WHERE zam_id={1} and not exists (select 1 from dok_zam_zawart as t where t.zam_id={0} and t.prod_id=z.prod_id and t.id_poz=z.id_poz)",
                        zmr.ReplaceAmrykany(zamid),
                        zmr.ReplaceAmrykany(z_zamid),
                        "",
                        "",
                        "",
                        zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany("")),
                        zmr.ReplaceAmrykany(kurs)
                    );
                }
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql2);
                // "wykonano" from the insert means OK. "Brak" is also OK in kurs mode when the
                // update succeeded, e.g. kurs "2" with every source line already in the target.
                // Any other "Brak" gives BRAK; other results are returned raw.
                if (wynik.Equals("wykonano") || (wynik.Equals("Brak") && zmieniono.Equals("wykonano") && !kurs.Equals("")))
                    return "mk_kopiuj_zamowienie:OK";
                else
                    if (wynik.Equals("Brak"))
                    return "mk_kopiuj_zamowienie:BRAK";
                else
                    return "mk_kopiuj_zamowienie:" + wynik;
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_kopiuj_zamowienie:" + ex.ToString());
                return "mk_kopiuj_zamowienie-Błąd:" + ex.ToString();
            }
        }


        /// <summary>
        /// Sets column ilosc{kurs} to 0 on every line of order zamid. Unlike the copy method, kurs
        /// must be an integer here and cannot be empty.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "mk_zeruj_zamowienie-Błąd:";
                if (!CzyLiczba(zamid) || !CzyLiczba(kurs))
                    return "mk_zeruj_zamowienie-Błąd:";
                string sql;

                sql = string.Format(@"update t set t.ilosc"+kurs+"=0 from dok_zam_zawart as t where zam_id="+zmr.ReplaceAmrykany(zamid));
                // The update's result is not checked, so the method returns OK after any
                // non-throwing update.
                pb1.WykonajUPD(user, g, idurzadzenia, sql);
                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + ex.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Replaces the store's non-holiday template for one day code and product group with the
        /// ilosc1 quantities of order zamid. The day code is derived from today plus dni.
        /// </summary>
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia,string zamid, string sklep_skrot, string grupaPr, string dni, string rodzajzam)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "mk_zapisz_do_szablonu-Błąd:";

                int dniZ = 0;
                dniZ = zmr.varlong(dni);
                string filtr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr)) + zms.SYS_WAR_swia(user, g, idurzadzenia, "dz.czyswiateczne", zmr.ReplaceAmrykany(rodzajzam));
                if (!CzyLiczba(zamid))
                    return "mk_zapisz_do_szablonu-Błąd:";

                // Deleting first means a repeated save replaces the template rather than
                // duplicating it. Unknown store or group names resolve to id 0.
                string sql2 = string.Format(@"delete dz from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)",
                    zmr.ReplaceAmrykany(sklep_skrot)                    
                    , this.zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "0")
                    , zmr.ReplaceAmrykany(grupaPr));
                pb1.WykonajDEL(user, g, idurzadzenia, sql2);
                string sql;

                // Rows are written with ACTIVE=-1, czyswiateczne=0 and tryb=1, which satisfy the
                // ACTIVE<>0 and czyswiateczne=0 tests used by the SZABLON flag in
                // mk_Zamowienia_Lista.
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
                    dz.zam_id = {0} ",
                    zmr.ReplaceAmrykany(zamid)
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , this.zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(dniZ), "0")
                    , zmr.ReplaceAmrykany(grupaPr));
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                // "Brak" is accepted, so an order without lines returns OK and leaves the template
                // emptied by the delete.
                if (!wynik.Equals("wykonano") && !wynik.Equals("Brak")) return "mk_zapisz_do_szablonu-Błąd:" + wynik;
               
                return "mk_zapisz_do_szablonu:OK";
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + ex.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + ex.ToString();
            }
        }

        /// <summary>
        /// Accepts an optional leading minus followed by digits only, e.g. "-7" or "42". It rejects
        /// null, "", "1.5" and " 12".
        /// </summary>
        private static bool CzyLiczba(string s)
        {
            return s != null && Regex.IsMatch(s, @"^-?\d+$");
        }

        /// <summary>
        /// Accepts a letter or underscore followed by letters, digits, underscores or dots, e.g.
        /// "dbo.zwroty". It rejects null, "", "1abc" and names containing spaces.
        /// </summary>
        private static bool CzyNazwa(string s)
        {
            return s != null && Regex.IsMatch(s, @"^[A-Za-z_][A-Za-z0-9_\.]*$");
        }
    }
}
