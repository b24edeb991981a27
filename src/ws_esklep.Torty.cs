/*
 * Serves cake orders through web methods that each check a token, build T-SQL text and hand it to
 * pb1, answering with plain strings such as an order id, "wykonano" or "Błąd". mk_Dodaj_zam_dta
 * finds or creates an order header and returns its id, which the other methods take as dokid or
 * zamid. Zamowienia_Torty_Lista_pozycje lists products with their quantities in that order. The
 * detail-field methods read and write per-position values keyed by order, product, id_poz, kurs
 * and wyjazd 0. Failures inside each method's try block are logged through pb1 and returned as an
 * error string rather than thrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.IO.Compression;

namespace solmevel
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Opening fragment for building a T-SQL number-to-text expression: t_FT_N + expr + one of
        /// the TSQL_ suffixes gives replace(CAST(expr AS decimal(19,N)),'.',','), so 3.14159 with
        /// TSQL_0K00 becomes '3,14'.
        /// </summary>
        string t_FT_N = "replace(CAST(";
        /// <summary>
        /// Each T_ value is a .NET numeric format string with the same count of decimals as the
        /// TSQL_ suffix beside it; T_0K00000 has no TSQL_ partner here.
        /// </summary>
        string T_0 = "0",
            TSQL_0 = " AS decimal(19,0)),'.',',')",
            T_0K0 = "0.0",
            TSQL_0K0 = " AS decimal(19,1)),'.',',')",
            T_0K00 = "0.00",
            TSQL_0K00 = " AS decimal(19,2)),'.',',')",
            T_0K000 = "0.000",
            TSQL_0K000 = " AS decimal(19,3)),'.',',')",
            T_0K0000 = "0.0000",
            TSQL_0K0000 = " AS decimal(19,4)),'.',',')",
            T_0K00000 = "0.00000";

        /// <summary>
        /// Shared by every web method below for token checks, logging, SELECTs and statement
        /// execution.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "esklep");
        Proste zmr = new Proste();
        Wspolne zmw = new Wspolne();
        getID zmi = new getID();
        ws_sys_procs zms = new ws_sys_procs();
        ws_emag_procs zmm = new ws_emag_procs();
        /// <summary>
        /// SQL expression that starts from dzz.zddout_ilosc and subtracts six other dzz quantity
        /// columns; it expects a dok_zam_zawart-style row aliased dzz in the query it is pasted
        /// into.
        /// </summary>
        string pole_zwr = "dzz.zddout_ilosc-dzz.zddout_ilosc_braki-dzz.ZDDOUT_ILOSC_BRAKI_unas-dzz.ZDDOUT_ILOSC_UTYLIZACJA-dzz.ZDDOUT_ILOSC_zwrotznadwyzki-dzz.ZDDOUT_ILOSC_NIEWROCILO-dzz.ZDDOUT_ILOSC_WYBRAKI";
        /// <summary>
        /// Returns the cake products (grupa2='Torty', active and flagged ACT_mobile_sklep) with the
        /// quantity and id_poz this customer has in order dokid; in mode "całość" every priced
        /// product is listed, otherwise only those with a nonzero summed quantity.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje(string user, string g, string idurzadzenia,
            string sklep_skrot, string grupaPr, string dokid, string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje")) { return "Błąd"; }
                string sql = "";
                // Group filter fragment, pasted at {4} in the subqueries and appended again at the
                // end of the outer query.
                string str = this.zms.SYS_WAR_grpr(user, g, idurzadzenia,
                    "p.ID_GRPROD", this.zmr.ReplaceAmrykany(grupaPr));
                // Style 120 renders data as yyyy-mm-dd hh:mi:ss; the first 10 characters with
                // dashes removed give yyyymmdd, the form ToDateTimeYYYYMMDD parses below.
                string sql_dzienYYYYMMDD = string.Format(
                    "SELECT top 1 replace(substring(convert(nvarchar,data,120),1,10),'-','') as dzienYYYYMMDD FROM dok_zam as dz where dz.zam_id = {0}", this.zmr.ReplaceAmrykany(dokid));
                string[] propertys_dzienYYYYMMDD = { "dzienYYYYMMDD" };
                // If the order has no row and the returned array is empty, indexing throws and the
                // outer catch answers "Błąd".
                string dzienYYYYMMDD = pb1.SQL_Select(user, g, idurzadzenia, sql_dzienYYYYMMDD, propertys_dzienYYYYMMDD)[0];
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // Placeholders used are {0} customer short name, {1} " dz.zam_id=<dokid>" and {4}
                // the group filter. The customer id falls back to 0 when the name matches no row.
                // Lines count only when the order has a nonempty odbiorcastr or a matching comment
                // row has a nonempty OdbiorcaStr1. Stripping '.000000' turns text such as 2.000000
                // into 2 while 2.500000 keeps its decimals.
                sql = string.Format(@"SELECT 
                p.prod_id as prod_id
                ,p.prod_naz_skrot
                ,p.prod_nazwa_id
                ,(select top 1 replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                  where dzz.prod_id=p.prod_id 
                  and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                  and {1}
                  {4}
      					  and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                ) as ilosc
                ,(select top 1 dzz.id_poz from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                  where dzz.prod_id=p.prod_id 
                  and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                  and {1}
                  {4}
      					  and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                ) as id_poz
                from produkty as p where 1=1
                    and grupa2='Torty'
                    and prod_on <> 0 and ACT_mobile_sklep <> 0", this.zmr.ReplaceAmrykany(sklep_skrot), " dz.zam_id=" + this.zmr.ReplaceAmrykany(dokid), this.zmr.ReplaceAmrykany(dokid), "", str);
                // Order day used as the price date for the price-list expression in "całość" mode.
                DateTime ps = this.zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje:ps:" + ps.ToString());
                // ToLower makes the mode test case-insensitive; any other value, including an
                // empty one, takes the quantity branch.
                if (tryb.ToLower().Equals("całość"))
                {
                    //  Cennik lub cena na kontrahencie    
                    string curconhcen = "";
                    // Reads the customer's price-list id, which selects the price list used in the
                    // expression below.
                    string curconhcen_sql = string.Format("Select top 1 lcen_nazwa_id from kontrahenci where konh_naz_skrot='{0}'", this.zmr.ReplaceAmrykany(sklep_skrot));
                    try
                    {
                        string[] propertys_curconhcen = { "lcen_nazwa_id" };
                        curconhcen = pb1.SQL_Select(user, g, idurzadzenia, curconhcen_sql, propertys_curconhcen)[0];
                        pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + sklep_skrot + "):" + curconhcen);
                    }
                    catch (Exception ex)
                    {
                        // On a failed read, a marker string is passed on instead of a price-list
                        // id, so the price expression is still built and the query still runs.
                        curconhcen = "!!!!@!@!@!@!@";
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:rabatcen:" + ex);
                    }
                    // Opens one bracketed OR group so that both price conditions are joined to the
                    // earlier WHERE with a single AND.
                    sql += @" 
                                    and (";
                    // True when the customer has a discount row for the product with a nonzero
                    // CENA_PO_RABACIE_B.
                    sql += @"     
                                    (Select top 1 1 from [KONTRAHENCI_RABATY_CEN] as rc 
                                                    inner join kontrahenci as k on rc.konh_id=k.konh_id 
                                                    where k.konh_naz_skrot='" + this.zmr.ReplaceAmrykany(sklep_skrot) + @"' 
                                                        and rc.prod_id=p.prod_id 
                                                        and rc.[CENA_PO_RABACIE_B]<>0
                                    )=1";
                    // The returned text is used as an SQL expression and compared with zero, with
                    // products aliased p.
                    sql += " or " + this.zmw.T_CENNIKI_CenaStr(user, g, idurzadzenia, ps, curconhcen, "p.") + "<>0";
                    sql += " )";
                }
                else
                {
                    // Summed quantity of this product on order dokid; a product with no lines gets
                    // NULL, which fails <>0, so it is dropped from the list.
                    sql += string.Format(@"
                    and 
                        (select round(sum(dzz.ilosc1),3) from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id=dz.zam_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                    and {1}
                                    {4}
									    and (dz.odbiorcastr<>'' or (select top 1 1 from dok_zam_komentarze as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id and dzk.id_poz=dzz.id_poz and dzk.wyjazd=dzz.wyjazd and OdbiorcaStr1<>'') =1)
                        )<>0", this.zmr.ReplaceAmrykany(sklep_skrot), " dz.zam_id=" + this.zmr.ReplaceAmrykany(dokid), "", "", str);
                }
                // The outer query only has the alias p, so any dz. reference in the group filter
                // is rewritten before it is appended here.
                sql += str.Replace("dz.", "p.");
                sql += string.Format(@"
                        order by p.prod_numer_id", new object[0]);
                // Column names to read, matching the aliases in the SELECT.
                string[] propertys = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "id_poz" };
                return this.pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, propertys, "#", "!@$!");
            }
            catch (Exception exception)
            {
                this.pb1.dologuBłądIU(user, g, idurzadzenia, "Błądmk_dost_Lista_pozycje:" + exception.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Returns the id of the order for this customer, day, group, holiday flag and recipient,
        /// creating it first when none exists, so a repeated call yields the same id instead of a
        /// second header.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia,
            string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne,
            string odbiorca, string ZRODLO_IMPORTU)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzienYYYYMMDD);
                DateTime DateTime = this.zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + DateTime.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);
                // Group filter for the header lookups, written against dz.ID_GRPROD.
                string str = zms.SYS_WAR_grpr(user, g, idurzadzenia,
                    "dz.ID_GRPROD", this.zmr.ReplaceAmrykany(GrupaProd));
                string sql = "";
                // Placeholders: {0} customer short name, {1} group filter, {2} date condition on
                // Dz.data from zmr.Dat, {3} holiday flag, {4} recipient text.
                sql = string.Format(@"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne='{3}'
                        and odbiorcastr='{4}'", this.zmr.ReplaceAmrykany(Sklep_skr), str,
                                   this.zmr.Dat(user, g, idurzadzenia, DateTime, "Dz.data", DateTime), this.zmr.ReplaceAmrykany(czyswiateczne),
                                   this.zmr.ReplaceAmrykany(odbiorca));
                // When this setup value reads "1", the import source also becomes part of the
                // match, so orders from different sources stay separate.
                string setup_sklepNET = this.zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "psp2000!");
                if (setup_sklepNET.Equals("1"))
                {
                    sql = sql + " and ZRODLO_IMPORTU='" + this.zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'";
                }
                string[] propertys_zam_exists = { "zam_id" };
                string[] zam_exists = pb1.SQL_Select(user, g, idurzadzenia, sql, propertys_zam_exists);
                // An empty result makes the index throw; the exception is only logged and control
                // falls through to the insert.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + zam_exists[0]);
                    if (!zam_exists[0].Equals("")) { return zam_exists[0]; }
                }
                catch (Exception ex)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }
                sql = "";
                // STATUS_ID is always the literal 1 and ZRODLO_IMPORTU arrives already quoted;
                // group id, customer id and tryb each fall back when their lookup finds nothing
                // (0, 0 and 1), and tryb is 3 for a customer with DOKRODZ_ID=4.
                sql = string.Format(@"
                                Insert into [dok_zam]
                                (data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb,odbiorcastr) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,'{4}'
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                ,'{6}'
                                )",
                    this.zmr.ReplaceAmrykany(Sklep_skr),
                    this.zmr.ReplaceAmrykany(Status),
                    DateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    this.zmr.ReplaceAmrykany(GrupaProd),
                    this.zmr.ReplaceAmrykany(czyswiateczne),
                    "'" + this.zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "'",
                    this.zmr.ReplaceAmrykany(odbiorca)
                    );
                // Only the "wykonano" answer counts as success; any other answer ends in "Błąd".
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia,
                    sql).Equals("wykonano"))
                {
                    // The new id is found again by import source, customer and group, taking the
                    // highest ZAM_ID, so it relies on the newest matching header being the one
                    // just inserted.
                    sql = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where ZRODLO_IMPORTU='" + this.zmr.ReplaceAmrykany(ZRODLO_IMPORTU) + "' and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '" + this.zmr.ReplaceAmrykany(Sklep_skr) + "'),0)", new object[0]);
                    sql += str;
                    sql += string.Format(@"order by ZAM_ID desc", new object[0]);
                    string[] propertys = { "ZAM_ID" };
                    string[] strArray = pb1.SQL_Select(user, g, idurzadzenia, sql, propertys);
                    try
                    {
                        string zamid = strArray[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + zamid);
                        if (zamid.Equals("")) { return "Błąd"; }
                        return zamid;
                    }
                    catch (Exception exception)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + exception.ToString());
                        return "Błąd";
                    }
                }
                return "Błąd";
            }
            catch (Exception exception)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + exception.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Moves order zamid to the given day; the time part is whatever ToDateTimeYYYYMMDD
        /// produced, written as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        [WebMethod]
        public string mk_Zmien_zam_dta(string user, string g, string idurzadzenia, string Sklep_skr, string dzienYYYYMMDD, string zamid)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zmien_zam_dta")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_dta");
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:oddnia:" + dzienYYYYMMDD);
                DateTime DateTime = this.zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:ODdnia:" + DateTime.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_dta:" + Sklep_skr);
                string sql = "";
                // A zamid matching no row still runs the statement; the result then depends on
                // what WykonajIIN_pusta answers for it.
                sql = string.Format(@"
                                update t set data='{1}' from dok_zam as t where zam_id={0}",
                    this.zmr.ReplaceAmrykany(zamid),
                    DateTime.ToString("yyyy-MM-dd HH:mm:ss")
                    );
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia,
                    sql).Equals("wykonano"))
                {
                    return "wykonano";
                }
                return "Błąd";
            }
            catch (Exception exception)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zmien_zam_dta:" + exception.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Stores comment text for one order position into the tekst column chosen by kurs,
        /// creating the comment row first.
        /// </summary>
        [WebMethod]
        public string mk_Zmien_zam_komentarz(string user, string g, string idurzadzenia, string dokid, string id_poz, string kurs, string prod_naz_skrot, string tekst)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(id_poz):" + id_poz);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Zmien_zam_komentarz(tekst):" + tekst);
                // The product id falls back to 0 for an unknown short name, and wyjazd is always
                // 0; long.Parse throws on a non-numeric dokid, which the catch turns into "Błąd".
                string sql = "insert into DOK_ZAM_komentarze  ([zam_id], wyjazd,[prod_id],id_poz) " +
                            "values (" +
                             long.Parse(dokid) + @"
                            ,0
                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + this.zmr.ReplaceAmrykany(prod_naz_skrot) + @"'),0)
                            ," + this.zmr.ReplaceAmrykany(id_poz) + ")";
                // The insert's result is not checked, so the update below runs whether or not a
                // new row was added.
                pb1.WykonajIIN(user, g, idurzadzenia, sql);
                sql = "";
                // kurs picks the column: "1" updates tekst1, "2" tekst2; int.Parse throws on
                // non-numeric kurs. A call with an unmatched product name, id_poz 0 and kurs 1
                // writes the order-level TEKST1 that the description list reads for rodzajpola 7.
                sql = string.Format(@"
                                update t set tekst{2}='{1}' from DOK_ZAM_komentarze as t where zam_id={0} and prod_id=isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + this.zmr.ReplaceAmrykany(prod_naz_skrot) + "'),0) and wyjazd=0 and id_poz={3}",
                    long.Parse(dokid),
                    this.zmr.ReplaceAmrykany(tekst),
                    int.Parse(kurs),
                    this.zmr.ReplaceAmrykany(id_poz)
                    );
                if (pb1.WykonajIIN_pusta(user, g, idurzadzenia,
                    sql).Equals("wykonano"))
                {
                    return "mk_Zmien_zam_komentarz:wykonano";
                }
                return "Błąd";
            }
            catch (Exception exception)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zmien_zam_komentarz:" + exception.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Lists the active detail fields from S_Zamowienia_detal, ordered by id_lp, each with its
        /// current value for one order position.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje_opisowo(string user, string g, string idurzadzenia,
            string sklep_skrot, string dokid, string id_poz, string kurs, string prod_naz_skrot)
        {
            try
            {
                // Unlike the other methods, a failed token check here returns the method name
                // followed by "-Błąd:".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Zamowienia_Torty_Lista_pozycje_opisowo-Błąd:"; }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:sklep_skrot:" + sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:dokid:" + dokid);
                pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo:id_poz:" + id_poz);
                // Product id for the position, pasted as {4} in the query.
                string curre_prodid = this.zms.SYS_PID(user, g, idurzadzenia, this.zmr.ReplaceAmrykany(prod_naz_skrot));
                // Used placeholders are {0} dokid, {3} kurs, {4} product id and {5} id_poz. Value
                // precedence: a field with id_cechy<>0 reads OpisCechy written by the add-position
                // method; otherwise rodzajpola 1 shows the order date and 7 the order-level
                // TEKST1, and anything else is ''.
                string sql = string.Format(@"Select id_lp,Nazwa
                ,(case when 
                  S_Zamowienia_detal.id_cechy<>0 
                 then 
                  isnull((select top 1 dzz.OpisCechy from dok_zam_zawart_cechy as dzz where 
                  dzz.zam_id={0} 
                  and dzz.prod_id={4}
                  and dzz.id_poz={5}
                  and dzz.kurs={3} 
                  and dzz.wyjazd=0 
                  and dzz.NRCECHY=S_Zamowienia_detal.id_cechy
                  ),'') 
                else 
                  case when 
                    rodzajpola=1 
                  then 
                      isnull((select top 1 cast(data as nvarchar) from dok_zam where zam_id={0}),'') 
                  else 
                      case when 
                        rodzajpola=7 
                      then 
                        isnull((select top 1 TEKST1 from dok_zam_komentarze as dzzk where dzzk.zam_id={0} and dzzk.prod_id=0 and dzzk.id_poz=0 and dzzk.WYJAZD=0),'') 
                      else 
                          '' 
                      end
                  end
                end)
                as wartosc
                ,{0} as ID
                ,Rodzajpola
                ,'' as blokada
                ,komunikat
                ,id_cechy
                from S_Zamowienia_detal 
                where active<>0 
                order by id_lp
                ", long.Parse(dokid), this.zmr.ReplaceAmrykany(user),
                this.zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today,
                "d.data_utworzenia", DateTime.Now.AddHours(1.0)),
                   this.zmr.ReplaceAmrykany(kurs), curre_prodid
                   , this.zmr.ReplaceAmrykany(id_poz)
                   );
                // ID is listed first here, while the SELECT returns it fourth.
                string[] propertys = { 
                "ID"
                ,"id_lp"
                ,"Nazwa"
                ,"wartosc"
                ,"Rodzajpola"
                ,"blokada"
                ,"komunikat"
                ,"id_cechy"
                };
                return this.pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, propertys, "#", "!@$!");
            }
            catch (Exception exception)
            {
                this.pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista_pozycje_opisowo:" + exception.ToString());
                // Unlike the other methods, the exception text goes back to the caller in the
                // answer.
                return "Zamowienia_Torty_Lista_pozycje_opisowo-Błąd:" + exception.ToString();
            }
        }
        /// <summary>
        /// Sets one feature value (NRCECHY) of an order position by deleting the old row for that
        /// key and inserting the new one, so each order, product, kurs, NRCECHY and id_poz keeps
        /// one value.
        /// </summary>
        [WebMethod]
        public string Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(string user, string g, string idurzadzenia,
            string dokid, string id_poz, string kurs, string prod_naz_skrot, string NRCECHY, string kwota, string tekst, string dzienYYYYMMDD)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(id_poz):" + id_poz);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(kwota):" + kwota);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(tekst):" + tekst);
                pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje(dataYYYYMMDD):" + dzienYYYYMMDD);
                string sql = "";
                // The delete's answer is assigned to sql but overwritten straight away, so a
                // failed delete does not stop the insert.
                sql = pb1.WykonajUPD(user, g, idurzadzenia, "delete from DOK_ZAM_ZAWART_CECHY  where " +
                              "zam_id=" + long.Parse(dokid) + " and prod_id=isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + this.zmr.ReplaceAmrykany(prod_naz_skrot) + @"'),0) and Wyjazd=0 and KURS=" + this.zmr.ReplaceAmrykany(kurs) + @" and NRCECHY=" + this.zmr.ReplaceAmrykany(NRCECHY) + @" and id_poz=" + this.zmr.ReplaceAmrykany(id_poz));
                // sur_id is the id of the product whose short name is the literal "!", or 0.
                sql = "insert into DOK_ZAM_ZAWART_CECHY  ([zam_id], kurs,wyjazd,[prod_id],id_poz,NRCECHY,sur_id,OpisCechy) " +
                            "values (" +
                             long.Parse(dokid) + @"
                            ," + this.zmr.ReplaceAmrykany(kurs) + @"
                            ,0
                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + this.zmr.ReplaceAmrykany(prod_naz_skrot) + @"'),0)
                            ," + this.zmr.ReplaceAmrykany(id_poz) + @"
                            ," + this.zmr.ReplaceAmrykany(NRCECHY) + @"
                            ,isnull((select top 1 [prod_id] from produkty where prod_naz_skrot='" + this.zmr.ReplaceAmrykany("!") + @"'),0)
                            ";
                // The first nonempty of kwota, tekst and date becomes OpisCechy, so a call with
                // both kwota and tekst stores only kwota; "12,50" is stored as '12.50'.
                if (!kwota.Equals(""))
                {
                    sql += ",'" + kwota.Replace(",", ".").Replace("'", "''") + "'";
                }
                else if (!tekst.Equals(""))
                {
                    sql += ",'" + tekst.Replace("'", "''") + "'";
                }
                else if (!dzienYYYYMMDD.Equals(""))
                {
                    // A date value is stored as yyyy-MM-dd text.
                    DateTime ps = this.zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:data:" + ps.ToString());
                    sql += ",'" + ps.ToString("yyyy-MM-dd") + "'";
                }
                else { sql += ",''"; }
                sql += ")";
                sql = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                // Success answers with the method name and dokid; any other answer of WykonajIIN
                // is passed back as it is, with an empty one replaced by "!pusta!".
                if (sql.Equals("wykonano"))
                {
                    sql = "Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + dokid;
                }
                if (sql.Equals("")) { sql = "!pusta!"; }
                return sql;

            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <param name="slownik">pokazujemy po id_zd</param>
        [WebMethod]
        public string Zamowienia_Torty_Lista_Slowniki(string user, string g, string idurzadzenia, string slownik)
        {
            // Returns the active names of the dictionary whose id_zd is slownik, ordered by id_lp;
            // this is the only list call passing "" rather than "#" to SQL_SelectStr_pusta.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Torty_Lista_Slowniki")) { return "Błąd"; }
                string sql = "";
                sql = string.Format(@"SELECT 
                  nazwa
                  from S_Zamowienia_detal_slownik where 1=1
                    and active<>0
                    and id_zd=" + this.zmr.ReplaceAmrykany(slownik) + @"
                    order by id_lp", new object[0]);
                string[] propertys = { "nazwa" };
                return this.pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, propertys, "", "!@$!");
            }
            catch (Exception exception)
            {
                this.pb1.dologuBłądIU(user, g, idurzadzenia, "błąd:Zamowienia_Torty_Lista_Slowniki:" + exception.ToString());
                return "Błąd";
            }
        }
    }
}
