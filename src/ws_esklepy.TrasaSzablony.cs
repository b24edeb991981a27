/*
 * Web methods for order-day parameters, status confirmation, list queries and order templates.
 * Each checks the caller with pb1.IsTokenOkIU, then builds SQL and runs it through pb1.
 * mk_parametrygrupy turns the product group, weekday and hour into two day offsets. The list
 * methods return rows through pb1.SQL_SelectStr_pusta with "#" and "!@$!" separators, and the
 * others update or replace rows in dok_zam, dok_zam_zawart, dok_zam_szablony or a caller-named
 * table. Exceptions are caught in each method, logged with pb1.dologuBłądIU and turned into an
 * error string rather than a fault.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web.Services;

namespace solmevel
{
    /// <summary>
    /// Summary description for ws_esklepy
    /// </summary>
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns "offset#widening#date#date", where the dates are today plus each offset, as
        /// short dates in the server's culture. Example: for one of the two NIP values at 09:00,
        /// with grupaPr "Piekarnia" on a day zmr.dzieńTyg reports as "so", the offsets are 2 and
        /// -1, giving "2#-1#&lt;today+2&gt;#&lt;today-1&gt;".
        /// </summary>
        [WebMethod]
        public string mk_parametrygrupy(string user, string g, string idurzadzenia, string grupaPr)
        {
            string Out;
            int zakresDat_minusDniOdDzisiaj;
            int poszerzenieZakresu_minusDniOdDzisiaj;
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }
                Out = "";
                zakresDat_minusDniOdDzisiaj = 0;//wszystkie daty jako dziś, gdy nie ustawione nic
                poszerzenieZakresu_minusDniOdDzisiaj = 0;
                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:grupaPr:" + grupaPr);
                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:tyg:" + zmr.dzieńTyg(DateTime.Today.Date));
                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:h:" + DateTime.Now.Hour);
                // Only these two NIP values get group rules; other NIP values get 1 and 0 in the
                // else branch below.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    // Hour <= 17 takes the whole 17:xx hour, so 17:59 still counts as the morning
                    // branch.
                    if (DateTime.Now.Hour <= 17)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:1");
                        // Groups compare case-insensitively. A null grupaPr throws, and the catch
                        // returns the error text.
                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:2");
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:3");
                                // At 10:59 the hour is still 10, so the smaller offset 2 applies.
                                if (DateTime.Now.Hour <= 10)
                                {
                                    zakresDat_minusDniOdDzisiaj = 2;
                                    poszerzenieZakresu_minusDniOdDzisiaj = -1;
                                }
                                else
                                {
                                    zakresDat_minusDniOdDzisiaj = 3;
                                    poszerzenieZakresu_minusDniOdDzisiaj = -1;
                                }
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                // On a "pn" day the widening reaches two days back (-2) up to
                                // 10:59 and one day back afterwards.
                                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:4");
                                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:3");
                                if (DateTime.Now.Hour <= 10)
                                {
                                    zakresDat_minusDniOdDzisiaj = 2;
                                    poszerzenieZakresu_minusDniOdDzisiaj = -2;
                                }
                                else
                                {
                                    zakresDat_minusDniOdDzisiaj = 2;
                                    poszerzenieZakresu_minusDniOdDzisiaj = -1;
                                }
                            }
                            else
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:5");
                                zakresDat_minusDniOdDzisiaj = 2;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                zakresDat_minusDniOdDzisiaj = 3;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                zakresDat_minusDniOdDzisiaj = 2;
                                poszerzenieZakresu_minusDniOdDzisiaj = -2;
                            }
                            else
                            {
                                zakresDat_minusDniOdDzisiaj = 2;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                        }
                        else
                        {
                            // Groups other than these two get 1 and 0.
                            zakresDat_minusDniOdDzisiaj = 1;
                            poszerzenieZakresu_minusDniOdDzisiaj = 0;
                        }
                    }
                    else //PM
                    {
                        // From 18:00 the first offset for the two named groups is 3 or 4. This is
                        // one more than the morning value, except for "Piekarnia" on a "so" day
                        // after 10:00, which already had 3.
                        if (grupaPr.ToLower().Equals("piekarnia"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:6");
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                zakresDat_minusDniOdDzisiaj = 3;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                zakresDat_minusDniOdDzisiaj = 3;
                                poszerzenieZakresu_minusDniOdDzisiaj = -2;
                            }
                            else
                            {
                                zakresDat_minusDniOdDzisiaj = 3;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                        }
                        else if (grupaPr.ToLower().Equals("cukiernia sc"))
                        {
                            if (zmr.dzieńTyg(DateTime.Today.Date).Equals("so"))
                            {
                                zakresDat_minusDniOdDzisiaj = 4;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                            else if (zmr.dzieńTyg(DateTime.Today.Date) == "pn")
                            {
                                zakresDat_minusDniOdDzisiaj = 3;
                                poszerzenieZakresu_minusDniOdDzisiaj = -2;
                            }
                            else
                            {
                                zakresDat_minusDniOdDzisiaj = 3;
                                poszerzenieZakresu_minusDniOdDzisiaj = -1;
                            }
                        }
                        else
                        {
                            zakresDat_minusDniOdDzisiaj = 1;
                            poszerzenieZakresu_minusDniOdDzisiaj = 0;
                        }
                    }
                }
                else
                {
                    zakresDat_minusDniOdDzisiaj = 1;
                    poszerzenieZakresu_minusDniOdDzisiaj = 0;
                }
                Out = zakresDat_minusDniOdDzisiaj.ToString();
                Out = Out + "#" + poszerzenieZakresu_minusDniOdDzisiaj.ToString();
                Out = Out + "#" + DateTime.Today.Date.AddDays(zakresDat_minusDniOdDzisiaj).ToShortDateString();
                Out = Out + "#" + DateTime.Today.Date.AddDays(poszerzenieZakresu_minusDniOdDzisiaj).ToShortDateString();
                pb1.dologuIU(user, g, idurzadzenia, "parametrygrupy:" + Out);
                return Out;
            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_parametrygrupy:" + oEx.ToString());
                return "parametrygrupy-Błąd:" + oEx.ToString();
            }                     
        }
        /// <summary>
        /// Marks an order as confirmed by the store: status_id goes from 1 to 0 together with the
        /// confirmation time. Rows at any other status are left alone, so a repeated call changes
        /// nothing. A non-numeric zamid makes long.Parse throw, and the catch returns that as error
        /// text.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje_zmienStatus(string user, string g, string idurzadzenia, string zamid)
        {
            string Out;
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Dodaj_zam_pozycje_zmienStatus-Błąd:"; }

                string sql = string.Format(@"update t set 
                    [status_id]=0,data_potwierdzenia_przez_sklep=getdate()
                    from dok_zam as t where zam_id={0} and [status_id]=1", long.Parse(zamid));

                string wykonaj = pb1.WykonajUPD(user, g, idurzadzenia, sql);
                Out = "Dodaj_zam_pozycje_zmienStatus:" + wykonaj;
                return Out;
            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_pozycje_zmienStatus:" + oEx.ToString());
                return "Dodaj_zam_pozycje_zmienStatus-Błąd:" + oEx.ToString();
            }
        }
        /// <summary>
        /// Sets the confirmation time on one document in the caller-named table only while it is
        /// still null, so the first confirmation time is kept. tablica may hold only word
        /// characters, dots and brackets, which allows names such as dbo.[dok_dz].
        /// </summary>
        [WebMethod]
        public string mk_Potw_Dost_zmienStatus(string user, string g, string idurzadzenia, string tablica, string ZwrotId)
        {
            string Out;
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Potw_Dost_zmienStatus-Błąd:"; }
                if (!Regex.IsMatch(tablica ?? "", @"^[\w\.\[\]]+$")) { return "Potw_Dost_zmienStatus-Błąd:"; }

                string sql = string.Format(@"update t set 
                    data_potwierdzenia_przez_sklep=getdate()
                    from {1} as t where ddout_id={0} and data_potwierdzenia_przez_sklep is null",
                    long.Parse(ZwrotId), zmr.ReplaceAmrykany(tablica));

                string wykonaj = pb1.WykonajUPD(user, g, idurzadzenia, sql);
                Out = "Potw_Dost_zmienStatus:" + wykonaj;
                return Out;
            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Potw_Dost_zmienStatus:" + oEx.ToString());
                return "Potw_Dost_zmienStatus-Błąd:" + oEx.ToString();
            }
        }
        /// <summary>
        /// For each product, adds the zddout_ilosc total from today's dok_dz documents to the
        /// ilosc2 total from today's dok_zam orders for the store. Each sum is rounded to three
        /// places and is 0 when there are no rows. Example: 2.5 and 1 give 3.5.
        /// </summary>
        [WebMethod]
        public string mk_Zwroty_Lista_pozycje2(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje2") == false) { return "Błąd"; }

                string sql_z_grupaPr = "";
                // An empty grupaPr adds no filter, so all products are listed. A null grupaPr
                // throws, and the method returns "Błąd".
                if (!grupaPr.Equals(""))
                {
                    sql_z_grupaPr = string.Format(@"
                    and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{0}'), 0)"
                        , zmr.ReplaceAmrykany(grupaPr));
                }

                string SQL_ilosc = string.Format(@"SELECT 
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
                        from produkty as p where 1=1", zmr.ReplaceAmrykany(sklep_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.ddout_data_wyst", DateTime.Today), sql_z_grupaPr, zmr.Dat(user, g, idurzadzenia, DateTime.Today, "dz.DATA", DateTime.Today));

                // The outer where starts with 1=1 so this "and" clause can be appended. Inside the
                // subqueries, the same text refers to p from the outer query.
                SQL_ilosc += sql_z_grupaPr;

                SQL_ilosc += string.Format(@"
                        order by p.prod_naz_skrot");

                string[] kol = { "prod_id", "prod_naz_skrot", "prod_nazwa_id", "ilosc" };


                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SQL_ilosc, kol, "#", "!@$!");

            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje2:" + oEx.ToString());

                return "Błąd";
            }
        }
        /// <summary>
        /// Lists active customers whose kier_id1 is the customer named by kier_skrot. Flags show an
        /// order on today+dniZam, a return on today+dniZwr and a template for the order day.
        /// Example: dniZam "1" checks tomorrow's dok_zam rows.
        /// </summary>
        [WebMethod]
        public string mk_Zamowienia_Lista(string user, string g, string idurzadzenia, string kier_skrot, string grupaPr, string dniZam, string dniZwr, string tryb)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zamowienia_Lista") == false) { return "Błąd"; }
                int d2 = 0;
                d2 = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "dniZam:" + dniZam);
                int d3 = 0;
                d3 = zmr.varlong(dniZwr);
                pb1.dologuIU(user, g, idurzadzenia, "dniZwr:" + dniZwr);

                // The grupaPr argument is replaced by an empty string before the filter is built,
                // so the caller's value does not reach the query.
                grupaPr = "";
                string sql_z_grupaPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));

                string sql;

                // zamid falls back to 0 and status_id to 1 when the customer has no order for that
                // day; jestzam holds 'ZAM' or ''.
                sql = string.Format(@"SELECT 
                                    k.konh_kod,k.konh_naz_skrot,k.konh_nazwa+' '+k.konh_nazwa2 as nazwa,k.konh_id
                                    , isnull((select top 1 dz.zam_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "Dz.DATA", DateTime.Today.AddDays(d2)));
                sql += sql_z_grupaPr;
                sql += string.Format(@"),0) as zamid", d2);
                sql += string.Format(@"
                                    ,isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "Dz.DATA", DateTime.Today.AddDays(d2)));
                sql += sql_z_grupaPr;
                sql += string.Format(@"),1) as status_id");
                sql += string.Format(@"
                                    ,isnull((select top 1 'ZAM'  from dok_zam as dz where dz.konh_id=k.konh_id  and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "Dz.DATA", DateTime.Today.AddDays(d2)));
                sql += sql_z_grupaPr;
                sql += string.Format(@"),'') as jestzam");
                // jestdz joins two checks, on dok_dz and dok_pw, so it is '', 'ZWROT', or
                // 'ZWROTZWROT' when both tables hold a document for that day.
                sql += string.Format(@"
                                    ,isnull((select top 1 'ZWROT' from dok_dz as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d3), "Dz.ddout_data_wyst", DateTime.Today.AddDays(d3)));
                sql += sql_z_grupaPr;
                sql += string.Format(@"),'')");
                sql += string.Format(@"
                                    +isnull((select top 1 'ZWROT' from dok_pw as dz where dz.konh_id=k.konh_id and {0}", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d3), "Dz.ddout_data_wyst", DateTime.Today.AddDays(d3)));
                sql += sql_z_grupaPr;
                sql += string.Format(@"),'')");
                sql += string.Format(@" as jestdz");
                // jestszab is 'SZABLON' when an active, non-holiday template line with non-zero
                // ilosc1 exists for this customer's template kind and for the code
                // zmi.Conver_Szablony gives for the order day. The template kind is 0 if none is
                // set.
                sql += string.Format(@"
                                    ,isnull((select top 1 'SZABLON' from dok_zam_szablony as dz  
                                                where dz.czyswiateczne=0 
                                                      and dz.dzien='{0}'
                                                      and dz.ACTIVE<>0
                                                      and dz.ilosc1<>0 
                                                      and dz.konh_id=k.konh_id
                                                      and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                                                      {1}
                                            ),'')", zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "0"), sql_z_grupaPr);
                sql += string.Format(@" as jestszab");
                sql += string.Format(@"
                                from kontrahenci as k
                                    where 
                                        konh_activ<>0
                                        and k.kier_id1=isnull((Select top 1 kier.KONH_ID from [KONTRAHENCI] as kier WHERE kier.KONH_NAZ_SKROT='{0}'),0)", zmr.ReplaceAmrykany(kier_skrot));
                // Any tryb other than "całość", in any letter case, keeps only customers whose
                // order for that day has status 1, or who have no order, since isnull turns a
                // missing order into 1. A null tryb throws, and the method returns "Błąd".
                if (!tryb.ToLower().Equals("cało".ToLower() + "".ToLower() + "ść".ToLower()))
                {
                    sql += string.Format(@"
                                        and isnull((select top 1 dz.status_id from dok_zam as dz where dz.konh_id = k.konh_id and {0} ", zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "Dz.DATA", DateTime.Today.AddDays(d2)));
                    sql += sql_z_grupaPr;
                    sql += string.Format(@"),1)=1");
                }
                // The two NIP values sort by konh_numer; all others sort by konh_nazwa.
                if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    sql += string.Format(@"
                                    order by k.konh_numer");
                }
                else
                {
                    sql += string.Format(@"
                                    order by k.konh_nazwa");
                }


                // Output columns follow this list, not their order in the SELECT.
                string[] kol = { "konh_kod", "nazwa", "konh_id", "jestzam", "jestdz", "konh_naz_skrot", "jestszab", "zamid", "status_id" };

                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, kol, "#", "!@$!");

            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_Zamowienia_Lista:" + oEx.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Sets column ilosc{kurs} to 0 on every line of the order. kurs may be empty, giving
        /// column ilosc, or may hold word characters only; zamid must parse as a long. The reply is
        /// OK whatever WykonajUPD returns.
        /// </summary>
        [WebMethod]
        public string mk_zeruj_zamowienie(string user, string g, string idurzadzenia, string zamid, string kurs)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "mk_zeruj_zamowienie-Błąd:"; }
                if (!Regex.IsMatch(kurs ?? "", @"^\w*$")) { return "mk_zeruj_zamowienie-Błąd:"; }

                string sql = string.Format(@"update t set t.ilosc" + kurs + "=0 from dok_zam_zawart as t where zam_id=" + long.Parse(zamid));
                pb1.WykonajUPD(user, g, idurzadzenia, sql);

                string Out = "mk_zeruj_zamowienie:OK";
                return Out;
            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zeruj_zamowienie:" + oEx.ToString());
                return "mk_zeruj_zamowienie-Błąd:" + oEx.ToString();
            }
        }
        /// <summary>
        /// Replaces the store's template for one day code and product group with the order's lines.
        /// Matching template rows are deleted first, then each dok_zam_zawart line of the order is
        /// copied with its ilosc1 and prod_id. The day code comes from zmi.Conver_Szablony for
        /// today plus dni.
        /// </summary>
        [WebMethod]
        public string mk_zapisz_do_szablonu(string user, string g, string idurzadzenia, string zamid, string sklep_skrot, string grupaPr, string dni)
        {
            try
            {
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "mk_zapisz_do_szablonu-Błąd:";

                int d2 = zmr.varlong(dni);
                string sql_z_grupaPr;
                sql_z_grupaPr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                
                string sql;
                // The delete takes id_rodzaju_szablonu from the row's own konh_id, while the
                // insert looks it up through the store short name. Both give 0 when
                // kontrahenci_parametry has no row.
                sql = string.Format(@"delete dz from dok_zam_szablony as dz where  
                    dz.konH_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu=isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    and dz.czyswiateczne=0
                    and dz.dzien='{1}'
                    and dz.id_grprOD=isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)",
                    zmr.ReplaceAmrykany(sklep_skrot), zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "0")
                    , zmr.ReplaceAmrykany(grupaPr));
                
                pb1.WykonajDEL(user, g, idurzadzenia, sql);

                // Copied rows get ACTIVE -1 and tryb 1, with wyjazd, ID_SKLEPU and znacznikwydruku
                // set to 0. Lines with ilosc1 0 are copied too, though mk_Zamowienia_Lista ignores
                // them when setting jestszab.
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
                    dz.zam_id = {0} ", long.Parse(zamid), zmr.ReplaceAmrykany(sklep_skrot)
                    , zmi.Conver_Szablony(user, g, idurzadzenia, DateTime.Today.AddDays(d2), "0")
                    , zmr.ReplaceAmrykany(grupaPr));
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                // Both "wykonano" and "Brak" count as success. The delete's result is not checked,
                // so OK can follow a cleared template even when the insert added nothing.
                if (!wynik.Equals("wykonano") && !wynik.Equals("Brak")) return "mk_zapisz_do_szablonu-Błąd:" + wynik;

                string Out = "mk_zapisz_do_szablonu:OK";
                return Out;
            }
            catch (Exception oEx)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_zapisz_do_szablonu:" + oEx.ToString());
                return "mk_zapisz_do_szablonu-Błąd:" + oEx.ToString();
            }
        }
        
    }
}
