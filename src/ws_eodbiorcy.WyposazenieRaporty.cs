/*
 * Serves web methods that first pass the caller's user, g and idurzadzenia to pb1.IsTokenOkIU,
 * then build SQL text and return a plain string: either what pb1 returns for that SQL, or a
 * method-specific "-Błąd:" prefix, sometimes followed by exception text. Wyposazenie_Dodaj turns a
 * delimited key/value string into column lists and then either inserts a srodki_trwale row and its
 * SRODKI_TRWALE_MIEJSCA row, or updates both tables for an existing ID. The report methods read
 * produkty, kontrahenci, s_ankiety_skl and four document pairs (dok_dd, dok_dz, dok_pw, dok_rw
 * with their _zawart lines). They filter by store short name and by a date condition built by
 * zmr.Dat, and they repeat the same per-product sums in many subqueries. In every method the token
 * check comes before any SQL is built or run.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Web.Configuration;

namespace solmevel
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Adds or edits one equipment record. An empty ID inserts a new record and fills ID with
        /// the id read back. A non-empty ID updates the existing record. Both paths share the
        /// column lists built from Dane. It returns "Wyposazenie_Dodaj -OK:" on success and a
        /// string starting "Wyposazenie_Dodaj-Błąd:" on any handled failure, so callers must check
        /// the prefix rather than catch faults.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string ID, string Nazwa, string Opis, string Dane)
        {
            try
            {
                // A failed token check returns the bare error prefix without logging and before
                // any input is touched.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Wyposazenie_Dodaj-Błąd:"; }
                // Each raw argument is logged before parsing, so the log keeps the input even when
                // a later step throws.
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);
                // Dane is a flat list that alternates key and value. For example,
                // "OpisOtrzymania:!$!:abc:!$!:OsobaWykonujaca:!$!:X" splits into
                // ["OpisOtrzymania","abc","OsobaWykonujaca","X"]. StringSplitOptions.None keeps
                // empty pieces, so an empty value still stays paired with its key. A null Dane
                // throws here and ends in the outer catch.
                string[] danedzielone = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                // polaSql and wartSql grow in step into the extra column and value lists for the
                // insert. wartSqlUPD grows into the SET list for the update. Every piece starts
                // with a comma, so all three stay empty when no key matches, and the SQL below can
                // append them directly after its fixed items.
                string polaSql = "";
                string wartSql = "";
                string wartSqlUPD = "";
                // The loop advances one element at a time, so every element, value positions
                // included, is compared with the key names. Elements that match no key are
                // skipped. A key that appears twice adds its column twice.
                for (int i = 0; i < danedzielone.Length; i++)
                {
                    // Each branch takes the element after the key, passes it through
                    // zmr.ReplaceAmrykany and adds it as a quoted SQL string literal. The same
                    // text goes to the insert lists and to the update list.
                    if (danedzielone[i].Equals("sys_opis_operacji") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",sys_opis_operacji ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",sys_opis_operacji='{0}'", ss);
                    }

                    // Branches with the same shape map each key to the column of the same name.
                    // Equals is ordinal and case-sensitive, so the client must send these exact
                    // spellings.
                    if (danedzielone[i].Equals("DataOtrzymania") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",DataOtrzymania ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",DataOtrzymania='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OpisOtrzymania") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OpisOtrzymania ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OpisOtrzymania='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OsobaPrzyjmujaca") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OsobaPrzyjmujaca ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OsobaPrzyjmujaca='{0}'", ss);
                    }

                    // Zdjecie and ZdjecieNazwa are the two keys whose column names differ from the
                    // key: they fill IMGD3 and IMGD_PATH.
                    if (danedzielone[i].Equals("Zdjecie") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",IMGD3 ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",IMGD3='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("ZdjecieNazwa") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",IMGD_PATH ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",IMGD_PATH='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("DataStwierdzeniaZniszczenia") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",DataStwierdzeniaZniszczenia ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",DataStwierdzeniaZniszczenia='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OpisZniszczenia") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OpisZniszczenia ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OpisZniszczenia='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OsobaStwierdzajacaZniszczenie") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OsobaStwierdzajacaZniszczenie ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", ss);
                    }
                    // The key is matched with exactly this spelling, which is also the column name
                    // written to the table.
                    if (danedzielone[i].Equals("TerminZdaniaPrzeniesinia") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",TerminZdaniaPrzeniesinia ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",TerminZdaniaPrzeniesinia='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("DataZdaniaPrzeniesienia") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",DataZdaniaPrzeniesienia ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",DataZdaniaPrzeniesienia='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OpisZdaniaPrzeniesienia") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OpisZdaniaPrzeniesienia ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OpisZdaniaPrzeniesienia='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OsobaWykonujacaZdaniePrzeniesienie") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OsobaWykonujacaZdaniePrzeniesienie ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("TerminPrzegladu") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",TerminPrzegladu ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",TerminPrzegladu='{0}'", ss);
                    }
                    if (danedzielone[i].Equals("OsobaWykonujaca") == true)
                    {
                        string ss = zmr.ReplaceAmrykany(danedzielone[i + 1]);
                        polaSql += ",OsobaWykonujaca ";
                        wartSql += string.Format(",'{0}'", ss);
                        wartSqlUPD += string.Format(",OsobaWykonujaca='{0}'", ss);
                    }
                }
                // An ID that is empty after trimming selects the insert path, for example "" or "
                // ". Any other text is treated as an existing id and used in the update WHERE
                // clauses.
                if (ID.ToString().Trim().Equals("") == true)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");
                    // The new srodki_trwale row gets a fixed RODZDOK of 303 and the server's
                    // current time in data_n and data_wpr_e. Only Nazwa and Opis come from the
                    // caller.
                    string SqlComanndstr = string.Format(@"insert into  
                        srodki_trwale (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");
                    // Only the exact reply "wykonano" counts as success. Any other reply returns
                    // the error prefix before SRODKI_TRWALE_MIEJSCA is written.
                    if (pb1.WykonajIIN(user, g, idurzadzenia, SqlComanndstr).Equals("wykonano") == true)
                    {
                        // The id of the row just inserted is read back as the highest id whose
                        // Nazwa_st, Opis and RODZDOK match the values just written. That id then
                        // links the SRODKI_TRWALE_MIEJSCA row.
                        string SqlComanndstr2 = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        string[] pola2 = { "id" };
                        string[] res2 = pb1.SQL_Select(user, g, idurzadzenia, SqlComanndstr2, pola2);
                        // If the select returned no rows, res2[0] throws. The error is logged with
                        // its own tag and returned with the exception text.
                        try { ID = res2[0]; }
                        catch (Exception ert2) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1028a):" + ert2.ToString()); return "Wyposazenie_Dodaj-Błąd:" + ert2.ToString(); }
                    }
                    else { return "Wyposazenie_Dodaj-Błąd:"; }
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);

                    // On insert, DataOtrzymania defaults to the server time when Dane did not
                    // supply it. The update path does not add this default.
                    if (polaSql.Contains(",DataOtrzymania") == false)
                    {
                        polaSql += ",DataOtrzymania ";
                        wartSql += string.Format(",getdate()");
                    }

                    // The location row reuses the new id and fills id_sklepu with the KONH_ID
                    // whose short name equals sklep_skrot, or 0 when none matches. ODDNIA is set
                    // to now and active to -1, then the extra columns follow. For example, polaSql
                    // ",OpisOtrzymania ,DataOtrzymania " and wartSql ",'abc',getdate()" extend
                    // both lists with two columns.
                    string SqlComanndstr3 = string.Format(@"insert into  
                        SRODKI_TRWALE_MIEJSCA (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{1}'),0),getdate()
                        ,-1
                        {3}
                        )", zmr.ReplaceAmrykany(ID), zmr.ReplaceAmrykany(sklep_skrot)
                    , polaSql
                    , wartSql
                    );
                    // When this insert does not report "wykonano", the method returns an error,
                    // and the srodki_trwale row inserted above stays in place on this path.
                    if (pb1.WykonajIIN(user, g, idurzadzenia, SqlComanndstr3).Equals("wykonano") == false) { return "Wyposazenie_Dodaj-Błąd:"; }
                }
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:" + ID);
                    // On update, Nazwa_st and Opis are always overwritten, even when the caller
                    // sends empty strings for them.
                    string SqlComanndstr = string.Format(@"update t set 
                            Nazwa_st='{0}' 
                            , Opis='{1}'
                            from srodki_trwale as t where t.id='{2}'", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis), zmr.ReplaceAmrykany(ID));
                    // The result of WykonajUPD is not checked, so the method can still return OK
                    // after this call.
                    pb1.WykonajUPD(user, g, idurzadzenia, SqlComanndstr);
                    // The second update runs only when at least one Dane key matched. Substring(1)
                    // drops the leading comma, so ",OpisOtrzymania='abc',IMGD3='x'" becomes
                    // "OpisOtrzymania='abc',IMGD3='x'". The statement changes every
                    // srodki_trwale_miejsca row that has this id.
                    if (wartSqlUPD.Equals("") == false)
                    {
                        SqlComanndstr = string.Format(@"update t set {0} from srodki_trwale_miejsca as t where t.id='{1}'", wartSqlUPD.Substring(1), zmr.ReplaceAmrykany(ID));
                        pb1.WykonajUPD(user, g, idurzadzenia, SqlComanndstr);
                    }
                }
                // The success text has a space before "-OK:", unlike the error prefix. Callers
                // that compare strings must match it exactly.
                return "Wyposazenie_Dodaj -OK:";


            }
            catch (Exception ert) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + ert.ToString()); return "Wyposazenie_Dodaj-Błąd:" + ert.ToString(); }

        }

        /// <summary>
        /// Lists the active survey questions from s_ankiety_skl, ordered by id_pytania. With each
        /// question it returns an answer given today for the store named by sklep_skrot, or an
        /// empty value when there is none. The answer comes from dok_ans lines joined to their
        /// header by ddout_id. pb1.SQL_Select_ciag_PZ_pusta formats the four fields.
        /// </summary>
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "ankieta_skl_lista-Błąd:"; }
                // "Today" is the web server's DateTime.Today, split into year, month and day and
                // compared with ddout_data_wyst part by part, so any time of day on that date
                // matches. An unknown store short name gives konh_id 0 through isnull. When
                // several answers exist, top 1 without an ORDER BY leaves the choice to the
                // database.
                string SqlComanndstr222 = string.Format(@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania",
                zmr.ReplaceAmrykany(sklep_skrot), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day
                );
                string[] pola2222 = { "id_pytania", "Pytanie", "typ", "odpowiedz" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SqlComanndstr222, pola2222);
            }
            catch (Exception e)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + e.ToString()); return "ankieta_skl_lista-Błąd:" + e.ToString(); }
        }

        /// <summary>
        /// Returns each distinct grupa7 value of products whose ACT_SALE and prod_on are both
        /// non-zero. GROUP BY on the only selected column works as DISTINCT here. The token check
        /// and the logging run outside the try, so an exception there leaves this method unhandled.
        /// </summary>
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup")) { return "ListaGrup-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            string SqlComanndstr = "";
            SqlComanndstr = string.Format(@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7"
            );
            // Only running the query is inside the try. A failure is logged and returned after the
            // "ListaGrup-Błąd:" prefix.
            try
            {
                string[] pola = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SqlComanndstr, pola);
            }
            catch (Exception e)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString()); return "ListaGrup-Błąd:" + e.ToString(); }
        }

        /// <summary>
        /// Lists the product groups that have at least one active, on-sale product whose net
        /// movement for the store over the date range is non-zero. It takes the same store and date
        /// arguments as AZSiZ, and grupa7 values from it can be passed to AZSiZ as grupa.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {
            // A failed token check returns the same "ListaGrup-Błąd:" text as ListaGrup, so a
            // caller cannot tell the two methods apart by this reply.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ")) { return "ListaGrup-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:oddnia:" + oddnia);
            // Both dates are parsed by zmr.ToDateTimeMMDDYYYY with '/', ':' and ',' as arguments.
            // Parsing runs before the try, so a conversion exception is not caught by this method.
            // Each raw and parsed value is logged for tracing.
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:ODdnia:" + ODdnia.ToString());
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "eOdbiorczy_ListaGrup_AZSiZ:DOdnia:" + DOdnia.ToString());


            string SqlComanndstr = "";
            // For each product, the net quantity is dok_dd zddout_ilosc minus dok_dz
            // zddout_ilosc_braki, minus dok_pw zddout_ilosc_braki, plus dok_rw zddout_ilosc. Each
            // sum is rounded to 3 decimals and null becomes 0. For example, dd 10, dz braki 2, pw
            // braki 0 and rw 0 give 8, so the product's group is listed, while dd 2 and dz braki 2
            // give 0. Placeholder {0} is the store short name and {2} is the date condition from
            // zmr.Dat on ddout_data_wyst.
            SqlComanndstr = string.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                +isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot), ""
                  , zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia)
            );

            // GROUP BY is appended after the WHERE clause, so each group appears once however many
            // of its products qualify.
            SqlComanndstr += string.Format(@" group by grupa7"
            );
            try
            {
                string[] pola = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SqlComanndstr, pola);
            }
            catch (Exception e)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString()); return "ListaGrup-Błąd:" + e.ToString(); }
        }

        /// <summary>
        /// Returns one row per active, on-sale product for the store and date range, optionally
        /// limited to one grupa7, ordered by name. wyd is dok_dd plus dok_rw quantities minus the
        /// dok_dz and dok_pw braki. zwr is the sum of (ilosc minus braki) over dok_dz and dok_pw.
        /// pc is zwr divided by the same terms as wyd, times 100, or 0 when that divisor is 0. For
        /// example, dd 10, rw 0, dz ilosc 3 with braki 1 and pw 0 give wyd 9, zwr 2 and pc about
        /// 22.22.
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)
        {
            try
            {
                // On a failed token check and on every handled error this method returns only
                // "Błąd", without the exception text that the other methods add.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ")) { return "Błąd"; }
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                // The dates are parsed inside the outer try, so a parse failure is logged and
                // returns "Błąd".
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + ODdnia.ToString());
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + DOdnia.ToString());


                // The 1.0* factors make the pc division decimal rather than integer, and the CASE
                // guard keeps the division away from a zero divisor. The WHERE clause keeps
                // products whose dd plus rw plus both (ilosc minus braki) sums are non-zero. That
                // test differs from the one in ListaGrup_AZSiZ, so a product listed here can have
                // wyd 0, which gives pc 0. Placeholders {0} and {2} hold the same values as in
                // ListaGrup_AZSiZ.
                string SqlComanndstr = string.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}) ,0) as wyd
                        ,isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        (
                        1.0*isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +1.0*isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /
                        (
                        1.0*isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_dd] as dz inner join [dok_dd_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        +1.0*isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [dok_rw] as dz inner join [dok_rw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -1.0*isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -1.0*isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        )*100.0
                        else
                         0 
                        end) as pc
                        from Produkty as P 
                        where p.prod_on<>0 and p.act_sale<>0
                        and isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                    where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0)  
                        +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0"
                              , zmr.ReplaceAmrykany(sklep_skrot), ""
                              , zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia)
                );
                // An empty grupa returns all groups. Otherwise the filter is appended after the
                // WHERE conditions with "and". A null grupa throws here and ends in the outer
                // catch.
                if (grupa.Equals("") == false)
                {
                    SqlComanndstr += string.Format(@" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa)
                    );
                }
                // The sort uses the output alias nazwa, which is prod_nazwa_id.
                SqlComanndstr += string.Format(@" order by nazwa"
                );
                // The field names are listed as nazwa, wyd, zwr, pc, prod_id, which is not the
                // SELECT order. They are passed to SQL_SelectStr_pusta with the strings "#" and
                // "!@$!". The inner catch returns "Błąd" without logging, so errors in this call
                // never reach the outer handler.
                string[] pola = { "nazwa", "wyd", "zwr", "pc", "prod_id" };
                try { return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SqlComanndstr, pola, "#", "!@$!"); }
                catch { return "Błąd"; }
            }
            catch (Exception e)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:AZSiZ" + e.ToString()); return "Błąd"; }
        }


        /// <summary>
        /// Returns each distinct przedstawiciel of kontrahenci whose konh_activ is above zero. The
        /// column is aliased grupa7 so the same single field name works as in the other group
        /// lists. Token check, logging and date parsing run before the try, so an exception in them
        /// is not caught by this method.
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW")) { return "ListaGrup_BOSW-Błąd:"; }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia);
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + ODdnia.ToString());
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + DOdnia.ToString());

            string SqlComanndstr = "";
            // Only active contractors count, and GROUP BY appended below makes each przedstawiciel
            // value appear once.
            SqlComanndstr = string.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ>0");

            SqlComanndstr += string.Format(@" group by p.przedstawiciel");
            try
            {
                string[] pola = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, SqlComanndstr, pola);
            }
            catch (Exception e)
            { pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + e.ToString()); return "ListaGrup_BOSW-Błąd:" + e.ToString(); }
        }
    }
}
