/*
 * Web methods that list and change order, return and template data after a token check on user, g
 * and idurzadzenia. They work out day offsets for ordering and returns, list a driver's
 * contractors with order, return, template and balance flags, and list product quantities for a
 * store. They also flip order or delivery status, zero one order quantity column, and copy order
 * lines into or out of dok_zam_szablony. Each method builds T-SQL text and runs it through pb1,
 * with zmr.Dat giving the date conditions and zmi.Conver_Szablony the template day code. The day
 * arguments (dni, dniZam, dniZwr) go through zmr.varlong and are added to today's date. Errors are
 * caught in each method, logged and returned as text, so callers must look for "Błąd" in the reply
 * rather than expect a fault.
 */
using System;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Linq;
using System.Text.RegularExpressions;

using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Services.Protocols;

namespace solmevel
{
    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        #region "Sklepy"

        /// <summary>
        /// Returns "dniD#dniZ#dateD#dateZ": two day offsets and today's date shifted by each.
        /// Offsets other than 1 and 0 come only when pb1.NIP matches one of two hard-coded values.
        /// The branch then depends on whether the hour is before 17, the lowercased group
        /// ("piekarnia" or "cukiernia sc"), the zmr.dzieńTyg code ("so", "pn" or other) and
        /// sometimes whether the hour is before 10. Example: matching NIP, code "so" at 11:00 and
        /// group "Piekarnia" give dniD 3 and dniZ -1.
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            try
            {
                // A failed token check returns the bare "Błąd" and logs nothing here.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_parametrygrupy"))
                {
                    return "Błąd";
                }
                // Every branch below overwrites these; 1 and 0 are also the values for any other
                // NIP or group.
                int dniD = 0;
                int dniZ = 0;

                // Logs the group, day code and hour so the branch taken can be traced in the log,
                // next to the numbered markers :1 to :6 below.
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:grupaPr:" + grupaPr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:tyg:" + zmr.dzieńTyg(System.DateTime.Today.Date));
                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:h:" + System.DateTime.Now.Hour.ToString());

                if (pb1.NIP.Equals("9441860268")
                    || pb1.NIP.Equals("9442182089")
                    )
                {
                    // Before 17:00 the forward offsets are mostly one day shorter than in the
                    // evening branches. For example, "piekarnia" on an ordinary day gives 2/-1
                    // before 17 and 3/-1 from 17 on.
                    if (System.DateTime.Now.Hour < 17)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:1");
                        // A null grupaPr throws here, and the catch returns the exception as text.
                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:2");
                            if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                // On "so", hours 0 to 9 give +2 and hours 10 to 16 give +3.
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    dniD = 2;//+2
                                    dniZ = -1;//-1
                                }
                                else
                                {
                                    dniD = 3;//+3
                                    dniZ = -1;//-1
                                }
                            }
                            else if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                // The ":3" marker is logged on this path too, so only ":4" tells
                                // the "pn" path apart from the "so" path in the log.
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:4");
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                // On "pn" the hour matters only for the return offset: before 10
                                // it is -2, from 10 on it is -1, while dniD stays 2.
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    dniD = 2;
                                    dniZ = -2;// -2 sobotę i niedzielę
                                }
                                else
                                {
                                    dniD = 2;//+2
                                    dniZ = -1;// -1 niedzielę
                                }
                            }
                            else
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:5");
                                dniD = 2;
                                dniZ = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            // Before 17, "cukiernia sc" matches "piekarnia" except that "pn" gets
                            // -2 at any hour.
                            if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                                if (System.DateTime.Now.Hour < 10)
                                {
                                    dniD = 2;//+2
                                    dniZ = -1;//-1
                                }
                                else
                                {
                                    dniD = 3;//+3
                                    dniZ = -1;//-1
                                }
                            }
                            else
                            {
                                if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                                {
                                    dniD = 2;//+2
                                    dniZ = -2;// -2 sobotę i niedzielę
                                }
                                else
                                {
                                    dniD = 2;//+2
                                    dniZ = -1;// -1 niedzielę
                                }
                            }
                        }
                        else
                        {
                            // Before 17, any other group falls back to the neutral 1/0.
                            dniD = 1;
                            dniZ = 0;
                        }
                    }
                    else if (grupaPr.ToLower().Equals("piekarnia"))
                    {
                        // From 17:00 on, "piekarnia" ends with dniD 3 on every day code, with dniZ
                        // -2 on "pn" and -1 on the others.
                        pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:6");
                        if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                            if (System.DateTime.Now.Hour < 10)
                            {
                                dniD = 2;//+2
                                dniZ = -1;//-1
                            }
                            else
                            {
                                dniD = 3;//+3
                                dniZ = -1;//-1
                            }
                        }
                        else
                        {
                            if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                dniD = 3;//+3
                                dniZ = -2;// -2 sobotę i niedzielę
                            }
                            else
                            {
                                dniD = 3;//+3
                                dniZ = -1;// -1 niedzielę
                            }
                        }
                    }
                    else if (grupaPr.ToLower().Equals("cukiernia sc"))
                    {
                        // From 17:00 on, "cukiernia sc" on "so" ends with dniD 4 and dniZ -1,
                        // because the hour is past 10. Other days give 3, with -2 on "pn" and -1
                        // otherwise.
                        if (zmr.dzieńTyg(System.DateTime.Today.Date).Equals("so"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:3");
                            if (System.DateTime.Now.Hour < 10)
                            {
                                dniD = 3;//+3
                                dniZ = -1;//-1
                            }
                            else
                            {
                                dniD = 4;//+4
                                dniZ = -1;//-1
                            }
                        }
                        else
                        {
                            if (zmr.dzieńTyg(System.DateTime.Today.Date) == "pn")
                            {
                                dniD = 3;//+3
                                dniZ = -2;// -2 sobotę i niedzielę
                            }
                            else
                            {
                                dniD = 3;//+3
                                dniZ = -1;// -1 niedzielę
                            }
                        }
                    }
                    else
                    {
                        // Other groups after 17, and every call under another NIP, get 1/0, so the
                        // reply is "1#0#" plus tomorrow's and today's dates.
                        dniD = 1;
                        dniZ = 0;
                    }
                }
                else
                {
                    dniD = 1;
                    dniZ = 0;
                }

                // Example: dniD 2 and dniZ -1 give "2#-1#", then today plus two days and today
                // minus one day, each as ToShortDateString prints it under the server culture.
                string res = dniD.ToString();
                res += "#" + dniZ.ToString();
                res += "#" + System.DateTime.Today.Date.AddDays(dniD).ToShortDateString();
                res += "#" + System.DateTime.Today.Date.AddDays(dniZ).ToShortDateString();

                pb1.dologuIU(user, g, idurzadzenia, "mk_parametrygrupy:" + res);

                return res;
            }
            catch (Exception e)
            {

                // The full exception text, stack trace included, goes both to the error log and
                // back to the caller after the method-name prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + e.ToString());
                return "mk_parametrygrupy-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Sets status_id of order zamid in dok_zam from 1 to 0. Rows at any other status are
        /// untouched, so a repeated call updates nothing. The reply carries whatever pb1.WykonajUPD
        /// returned.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_zmienStatus"))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }
                // zamid must be an optionally signed integer with optional surrounding spaces,
                // e.g. " 42 " or "-7". A null becomes "" and fails, so the SQL is only built after
                // this check passes.
                if (!Regex.IsMatch(zamid ?? "", @"^\s*-?\d+\s*$"))
                {
                    return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:";
                }
                string sql = string.Format(@"update t set 
                    [status_id]=0
                    from dok_zam as t where zam_id={0} and [status_id]=1", zmr.ReplaceAmrykany(zamid));

                string resp = pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "mk_Dodaj_zam_pozycje_zmienStatus:" + resp;
            }
            catch (Exception e)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + e.ToString());
                return "mk_Dodaj_zam_pozycje_zmienStatus-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Makes the same 1-to-0 status change as the order variant, but on the table named by
        /// tablica, keyed by ddout_id, so the caller picks which document table is updated.
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string tablica, string ZwrotId)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Potw_Dost_zmienStatus"))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }
                // tablica may hold only word characters, dots and square brackets, such as a
                // bracketed schema-qualified name. Spaces or quotes end the call before any SQL is
                // built.
                if (!Regex.IsMatch(ZwrotId ?? "", @"^\s*-?\d+\s*$") || !Regex.IsMatch(tablica ?? "", @"^[\w\.\[\]]+$"))
                {
                    return "mk_Potw_Dost_zmienStatus-Błąd:";
                }
                string sql = string.Format(@"update t set 
                    [status_id]=0
                    from {1} as t where ddout_id={0} and [status_id]=1", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(tablica));

                string resp = pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "mk_Potw_Dost_zmienStatus:" + resp;
            }
            catch (Exception e)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + e.ToString());
                return "mk_Potw_Dost_zmienStatus-Błąd:" + e.ToString();
            }
        }
        

        /// <summary>
        /// Lists every product, or one production group, with the store's quantity for today. The
        /// quantity is the rounded sum of zddout_ilosc on its dok_dz documents plus the rounded sum
        /// of ilosc2 on its dok_zam orders, each 0 when nothing matches.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia
            , string sklep_skrot            
            , string grupaPr)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2"))
                {
                    return "Błąd";
                }

                // An empty grupaPr leaves the filter empty and lists all products. A group name
                // with no match in s_grupy_produkcyjne filters on ID_GRPROD = 0.
                string gr_pr_f = "";
                if (!grupaPr.Equals(""))
                {
                    gr_pr_f = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)", zmr.ReplaceAmrykany(grupaPr));
                }

                // Placeholder {2} also puts the group filter inside both sums; there it tests p,
                // the outer product, row by row. {1} and {3} are today-to-today conditions from
                // zmr.Dat on the date columns of dok_dz and dok_zam.
                string s = string.Format(@"SELECT 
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
                        from produkty as p where 1=1", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "dz.ddout_data_wyst", System.DateTime.Today), gr_pr_f, zmr.Dat(user, g, idurzadzenia, System.DateTime.Today, "dz.DATA", System.DateTime.Today));

                // This is the outer filter; without it, products of other groups would still be
                // listed, with quantity 0.
                s += gr_pr_f;

                s += string.Format(@"
                        order by p.prod_naz_skrot");

                string[] kolumny = { "prod_id", "prod_naz_skrot", "prod_nazwa_id","ilosc"};
                // Passes "#" and "!@$!" as the separators for the text reply built from the named
                // columns.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s, kolumny, "#", "!@$!");
            }
            catch (Exception e)
            {

                // Errors here go to the ordinary log, not to dologuBłądIU, and the caller gets
                // only "Błąd".
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Builds one row per active, orderable contractor whose kier_id1 is the driver kier_skrot.
        /// Each row carries flags for an order on today+dniZam, a return document on today+dniZwr
        /// and a template for the order day, plus the amount still open over the last 365 days.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia
                , string kier_skrot
                , string grupaPr
                ,string dniZam
                ,string dniZwr
                , string tryb
            )
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista"))
                {
                    return "Błąd";
                }

                int dz = 0;
                // The values are days added to today, so dniZam "1" looks at tomorrow's orders.
                dz = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);

                int zw = 0;
                zw = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);

        // grupaPr is replaced by an empty string here, so s_grpr is always built from "" whatever
        // the caller sent.
        grupaPr = "";
                // s_grpr is spliced into each subquery just before its closing parenthesis, as a
                // further condition on dz.ID_GRPROD.
                string s_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string s = string.Format(@"SELECT 
                        k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id");

                #region zam
                // When no order exists for the day, status_id defaults to 1. That default is how
                // the tryb filter below keeps contractors who have no order yet.
                s += string.Format(@"
                        ,isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "Dz.DATA", System.DateTime.Today.AddDays(dz)));
                s += s_grpr;
                s += string.Format(@"),0) as zamid");

                s += string.Format(@"
                        ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "Dz.DATA", System.DateTime.Today.AddDays(dz)));
                s += s_grpr;
                s += string.Format(@"),1) as status_id");
                #endregion

                #region jest zam
                s += string.Format(@"
                        ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "Dz.DATA", System.DateTime.Today.AddDays(dz)));
                s += s_grpr;
                s += string.Format(@"),'') as jestzam");
                #endregion

                #region jest DZ
                // The two ZWROT lookups are concatenated, so jestdz is "", "ZWROT", or
                // "ZWROTZWROT" when both dok_dz and dok_pw hold a document for that day.
                s += string.Format(@"
                        ,isnull((select top 1 'ZWROT' from dok_dz as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(zw), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(zw)));
                s += s_grpr;
                s += string.Format(@"),'')");
                s += string.Format(@"
                        +isnull((select top 1 'ZWROT' from dok_pw as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(zw), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(zw)));
                s += s_grpr;
                s += string.Format(@"),'')");
                s += string.Format(@" as jestdz");
                #endregion

                #region jest SZABLON
                // {0} is the template day code that zmi.Conver_Szablony gives for the order date.
                // A template counts only if ACTIVE and ilosc1 are non-zero and its type matches
                // kontrahenci_parametry, or 0 when the contractor has no parameters row.
                s += string.Format(@"
                        ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                    where dz.czyswiateczne=0 
                                          and dz.dzien='{0}'
                                          and dz.ACTIVE<>0
                                          and dz.ilosc1<>0 
                                          and dz.konh_id=k.konh_id
                                          and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                          {1}
                                ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "0"), s_grpr);
                s += string.Format(@" as jestszab");
                #endregion

                #region dozaplaty
                // dozaplaty adds gross value minus settled amounts over documents issued from 365
                // days ago to today. dok_fak subtracts wart_kp and wart_dd; dok_kfa and dok_par
                // subtract only wart_kp. Example: net 100, VAT 23, wart_kp 50, wart_dd 0 adds 73.
                // Only {1} (date window) and {4} (group filter) appear in these templates.
                s += string.Format(@",isnull((SELECT 
                        sum(ddout_wart_n+ddout_wart_vat -(wart_kp+wart_dd))
                        from dok_fak as dz
                        where dz.konh_id=k.konh_id
                        {4}
                        and {1}
                        ),0)", "", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-365), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(0)), "", "", s_grpr);

                s += string.Format(@"+isnull((SELECT 
                        sum(ddout_wart_n+ddout_wart_vat -(wart_kp) )
                        from dok_kfa as dz
                        where dz.konh_id=k.konh_id
                        {4}
                        and {1}
                        ),0)", "", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-365), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(0)), "", "", s_grpr);

                s += string.Format(@"+isnull((SELECT 
                        sum(ddout_wart_n+ddout_wart_vat -(wart_kp) )
                        from dok_par as dz
                        where dz.konh_id=k.konh_id
                        {4}
                        and {1}
                        ),0)", "", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-365), "Dz.ddout_data_wyst", System.DateTime.Today.AddDays(0)), "", "", s_grpr);
                
                s += string.Format(@" as dozaplaty");
                #endregion

                // A driver short name with no match gives kier_id1 = 0.
                s += string.Format(@"
                    from kontrahenci as k
                        where 
                            k.konh_activ<>0 and k.DOZAM<>0
                            and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));
                // A null tryb throws, and the caller gets "Błąd". The comparison ignores case, so
                // "Całość" also lists every contractor.
                if (!tryb.ToLower().Equals("całość"))
                {
                    s += string.Format(@"
                            and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dz), "Dz.DATA", System.DateTime.Today.AddDays(dz)));
                    s += s_grpr;
                    s += string.Format(@"),1)=1");
                }
                // Sorts by konh_numer for the same two NIP values that get special offsets in
                // mk_parametrygrupy, and by konh_nazwa otherwise.
                if (pb1.NIP.Equals("9441860268")
                    || pb1.NIP.Equals("9442182089")
                    )
                {
                    s += string.Format(@"
                        order by k.konh_numer");
                }
                else
                {
                    s += string.Format(@"
                        order by k.konh_nazwa");
                }

                // Names the columns for the reply. Their order here differs from the SELECT list;
                // for example, konh_naz_skrot comes after jestdz.
                string[] kolumny = { "konh_kod", "nazwa", "konh_id", "jestzam", "jestdz", "konh_naz_skrot", "jestszab","zamid","status_id", "dozaplaty" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, s, kolumny, "#", "!@$!");
            }
            catch (Exception e)
            {

                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_Zamowienia_Lista:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Sets quantity column ilosc{kurs} to 0 on every line of order zamid in dok_zam_zawart.
        /// The reply is the fixed "mk_zeruj_zamowienie:OK" and does not include resp.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia
                , string zamid
                , string kurs)
        {
            try
            {
                // Uses the three-argument token check, without the method name the other methods
                // pass.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                // kurs must be digits only, because it becomes part of a column name: "3" targets
                // ilosc3. zamid follows the same integer rule as elsewhere.
                if (!Regex.IsMatch(kurs ?? "", @"^\d+$") || !Regex.IsMatch(zamid ?? "", @"^\s*-?\d+\s*$"))
                {
                    return "mk_zeruj_zamowienie-Błąd:";
                }
                string sql = string.Format(@"update t set t.ilosc" + kurs + "=0 from dok_zam_zawart as t where zam_id=" + zmr.ReplaceAmrykany(zamid));

                string resp = pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "mk_zeruj_zamowienie:OK";
            }
            catch (Exception e)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + e.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Replaces a contractor's template for one day code and production group with the lines of
        /// order zamid. First it deletes the matching non-holiday rows for that store, its template
        /// type, the day code for today+dni and the group. Then it inserts each order line's ilosc1
        /// and prod_id, with ACTIVE -1, tryb 1 and the other flags 0.
        /// </summary>
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia
                , string zamid
                , string sklep_skrot
                ,string grupaPr
                , string dni)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_zapisz_do_szablonu"))
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }
                if (!Regex.IsMatch(zamid ?? "", @"^\s*-?\d+\s*$"))
                {
                    return "mk_zapisz_do_szablonu-Błąd:";
                }
                
                int dnik = 0;
                // dni shifts the date whose template day code is used; "1" writes the template for
                // tomorrow's day code.
                dnik = zmr.varlong(dni);

                string s_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // The delete matches the group by name through s_grupy_produkcyjne, with an
                // unknown group mapping to id 0 just as in the insert below, so both statements
                // address the same rows.
                string sql = string.Format(@"delete dz from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)", zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnik), "0"), zmr.ReplaceAmrykany(grupaPr));

                pb1.WykonajDEL(user, g, idurzadzenia, sql);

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
                    dz.zam_id = {0} ", long.Parse(zamid),zmr.ReplaceAmrykany(sklep_skrot),zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnik), "0"),zmr.ReplaceAmrykany(grupaPr));

                // Any pb1.WykonajIIN result other than "wykonano" or "Brak" is returned after the
                // error prefix. The delete above has already run at that point.
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                if (!wynik.Equals("wykonano") && !wynik.Equals("Brak")) return "mk_zapisz_do_szablonu-Błąd:" + wynik;
                
                return "mk_zapisz_do_szablonu:OK";
            }
            catch (Exception e)
            {

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + e.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Not a web method. Creates an order through mk_Dodaj_zam for the store, group and dni,
        /// and removes any lines it already has. It then fills the order from the store's active
        /// non-holiday template rows for the day code of today+dni. Each template row becomes one
        /// line, with id_poz from COUNTT, ilosc1 to ilosc8 copied and ilosc_wds set to 1.
        /// </summary>
        string mk_Dodaj_zam_pozycje_wg_szablonu(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_wg_szablonu"))
                {
                    return "mk_Dodaj_zam_pozycje_wg_szablonu-Błąd:";
                }               
                int dnik=0;
                dnik = zmr.varlong(dni);

                string s_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                // An empty string from mk_Dodaj_zam means no order id, and nothing is deleted or
                // inserted.
                string zamid = mk_Dodaj_zam(user, g, idurzadzenia, sklep_skrot, grupaPr, "1", dni, "0");

                if (zamid.Equals(""))
                {
                    return "mk_Dodaj_zam_pozycje_wg_szablonu:Problem z dodaniem zamówienia";
                }

                // Clearing first means a second run for the same order leaves one copy of the
                // template lines, not two.
                string sql = string.Format(@"delete from dok_zam_zawart where zam_id={0}", zmr.ReplaceAmrykany(zamid));
                pb1.WykonajDEL(user, g, idurzadzenia, sql);

                // {5} is the order id, {2} the template day code and {4} the group filter on the
                // template's ID_GRPROD; {0} selects the store by short name.
                sql = string.Format(@"Insert into dok_zam_zawart (
                zam_id,[id_poz]
                ,[ilosc1]
                ,[ilosc2]
                ,[ilosc3]
                ,[ilosc4]
                ,[ilosc5]
                ,[ilosc6]
                ,[ilosc7]
                ,[ilosc8]
                ,prod_id
                ,[ilosc_wds]
                ) select
                {5},dz.[COUNTT]
                ,dz.[ilosc1]
                ,dz.[ilosc2]
                ,dz.[ilosc3]
                ,dz.[ilosc4]
                ,dz.[ilosc5]
                ,dz.[ilosc6]
                ,dz.[ilosc7]
                ,dz.[ilosc8]
                ,dz.prod_id
                ,1
                from dok_zam_szablony as dz
                where dz.czyswiateczne = 0
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}", zmr.ReplaceAmrykany(sklep_skrot),zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnik), "Dz.DATA", System.DateTime.Today.AddDays(dnik)),zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnik), "0"),zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dnik - 7), "Dz.DATA", System.DateTime.Today.AddDays(dnik - 7)),s_grpr,zmr.ReplaceAmrykany(zamid));
                // The insert result is not inspected; OK is returned once both statements have
                // been sent.
                pb1.WykonajIIN(user, g, idurzadzenia, sql);

                return "mk_Dodaj_zam_pozycje_wg_szablonu:OK";
            }
            catch (Exception e)
            {

                // As in the other methods, the full exception text goes to the error log and back
                // to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_wg_szablonu:" + e.ToString());
                return "mk_Dodaj_zam_pozycje_wg_szablonu-Błąd:" + e.ToString();
            }
        }

        #endregion
    }
}
