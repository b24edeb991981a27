/*
 * Serves web methods that read and write SRODKI_TRWALE and SRODKI_TRWALE_MIEJSCA rows for a shop
 * found by KONH_NAZ_SKROT, list active s_ankiety_skl questions with the answer stored for today,
 * and list produkty grupa7 values. Every method first passes user, g and idurzadzenia to
 * pb1.IsTokenOkIU and returns a text ending in "-Błąd:" when that check fails. Each query is built
 * as SQL text, with string inputs passed through zmr.ReplaceAmrykany, and handed to a pb1 select
 * or execute method. The method returns the select result string unchanged. Exceptions raised
 * inside the try blocks are logged and returned as text carrying e.ToString(), so callers learn of
 * errors only from the returned string.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Data.SqlClient;

namespace solmevel
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns the active SRODKI_TRWALE_MIEJSCA rows of one shop, newest ODDNIA first, with
        /// nazwa_st and opis looked up from SRODKI_TRWALE by the same id.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // Logs the requested shop before the token check, so the call is logged even when
                // the token is rejected.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Wyposazenie_Pobierz_liste-Błąd:";
                }
                // The derived table joins KONTRAHENCI on id_sklepu = KONH_ID and keeps only rows
                // with active<>0 for the matching short name. A trailing space is appended to opis
                // and sys_opis_operacji. A null sys_opis_operacji first becomes '' through isnull.
                // A null opis stays null, because under SQL Server's default setting concatenating
                // with null yields null.
                string sql0 = string.Format(
                    @"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ", zmr.ReplaceAmrykany(sklep_skrot));

                // One name per selected column, in select order. The "#" and "!@$!" arguments are
                // the same pair used by Wyposazenie_Pobierz_wg_id, so both results come back in
                // one shape.
                string[] listanazw = { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };
                return (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql0, listanazw, "#", "!@$!"));
            }
            catch (Exception e)
            {
                // The full exception text is both logged and returned after the error prefix.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + e.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Returns every detail column of the SRODKI_TRWALE_MIEJSCA rows with the given id. Unlike
        /// the list method, it does not filter on active; it returns that value as Aktywny instead.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia ,string id)
        {
            try
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:" + id);

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";
                }

                // The data_zdj_e condition gives an empty result when the matching SRODKI_TRWALE
                // row has that column set. When several placement rows share the id, all of them
                // come back, newest ODDNIA first. sys_opis_operacji has no isnull here, so a null
                // value stays null.
                string sql0 = string.Format(
                    @"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis

                        ,stm.IMGD3  as Zdjecie
                        ,stm.IMGD_PATH as ZdjecieNazwa

                        ,stm.DataOtrzymania
                        ,stm.OpisOtrzymania
                        ,stm.OsobaPrzyjmujaca

                        ,stm.DataStwierdzeniaZniszczenia
                        ,stm.OpisZniszczenia
                        ,stm.OsobaStwierdzajacaZniszczenie

                        ,stm.TerminZdaniaPrzeniesinia
                        ,stm.DataZdaniaPrzeniesienia
                        ,stm.OpisZdaniaPrzeniesienia
                        ,stm.OsobaWykonujacaZdaniePrzeniesienie

                        ,stm.TerminPrzegladu
                        ,stm.OsobaWykonujaca
                        ,stm.active as Aktywny
                        ,stm.sys_opis_operacji+' ' as sys_opis_operacji

                    from SRODKI_TRWALE_MIEJSCA as stm
                    where stm.id='{0}' 
                        and (select top 1 st.data_zdj_e  from SRODKI_TRWALE as ST where st.id=stm.id) is null
                    order by ODDNIA desc
                ",zmr.ReplaceAmrykany(id));

                // Nineteen names, one for each of the nineteen selected columns and in the same
                // order. A column added to the select needs its name added here at the same
                // position.
                string[] listanazw = {
                    "IDWyposazenia","Nazwa","Opis",
                    "Zdjecie","ZdjecieNazwa",
                    "DataOtrzymania","OpisOtrzymania","OsobaPrzyjmujaca",
                    "DataStwierdzeniaZniszczenia","OpisZniszczenia","OsobaStwierdzajacaZniszczenie",
                    "TerminZdaniaPrzeniesinia","DataZdaniaPrzeniesienia","OpisZdaniaPrzeniesienia","OsobaWykonujacaZdaniePrzeniesienie",
                    "TerminPrzegladu","OsobaWykonujaca","Aktywny","sys_opis_operacji"
                };

                return (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql0, listanazw, "#", "!@$!"));
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + e.ToString());
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Saves one record. A blank ID inserts a new SRODKI_TRWALE row, reads back its id and
        /// inserts a SRODKI_TRWALE_MIEJSCA row for the shop. Any other ID updates both tables for
        /// that id. Optional placement columns arrive packed in Dane.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string ID, string Nazwa, string Opis, string Dane)
        {
            try
            {
                // Here the token check comes before any logging, so rejected calls leave no entry
                // from this method.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Wyposazenie_Dodaj-Błąd:";
                }
                else
                {
                    // Each input, including the whole Dane string, is logged once the token has
                    // been accepted.
                    pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:"+ID);
                    pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:"+Nazwa);
                    pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:"+Opis);
                    pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:"+Dane);

                    // Dane alternates field names and values separated by ":!$!:". For example,
                    // "OpisOtrzymania:!$!:abc:!$!:OsobaWykonujaca:!$!:xyz" splits into four
                    // elements: i=0 matches OpisOtrzymania and takes "abc" from element 1, and i=2
                    // matches OsobaWykonujaca and takes "xyz". If a known name sits in the last
                    // position, mojeDane[i + 1] throws IndexOutOfRangeException, which the outer
                    // catch returns as an error.
                    string[] mojeDane = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                    // kolumny collects extra insert columns, wartosci collects their quoted values
                    // in the same order, and update collects col='value' pairs. Every fragment
                    // starts with a comma, so it can follow the fixed columns of the insert
                    // directly.
                    string kolumny = "";
                    string wartosci = "";
                    string update = "";
                    // Every element is tested, values included, so a value spelled exactly like a
                    // field name is also read as a name. A name given twice is appended twice.
                    // Unknown names are ignored.
                    for (int i = 0; i < mojeDane.Length; i++)
                    {
                        // Most Dane names map to the column of the same name. The exceptions are
                        // Zdjecie, which maps to IMGD3, and ZdjecieNazwa, which maps to IMGD_PATH,
                        // below.
                        if (mojeDane[i].Equals("sys_opis_operacji"))//sys_opis_operacji
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",sys_opis_operacji ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",sys_opis_operacji='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("DataOtrzymania"))//DataOtrzymania
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",DataOtrzymania ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",DataOtrzymania='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OpisOtrzymania"))//OpisOtrzymania
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",OpisOtrzymania ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",OpisOtrzymania='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OsobaPrzyjmujaca"))//OsobaPrzyjmujaca
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",OsobaPrzyjmujaca ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",OsobaPrzyjmujaca='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("Zdjecie"))//Zdjecie
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",IMGD3 ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",IMGD3='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("ZdjecieNazwa"))//ZdjecieNazwa
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",IMGD_PATH ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",IMGD_PATH='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("DataStwierdzeniaZniszczenia"))//DataStwierdzeniaZniszczenia
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",DataStwierdzeniaZniszczenia ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",DataStwierdzeniaZniszczenia='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OpisZniszczenia"))//OpisZniszczenia
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",OpisZniszczenia ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",OpisZniszczenia='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OsobaStwierdzajacaZniszczenie"))//OsobaStwierdzajacaZniszczenie
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",OsobaStwierdzajacaZniszczenie ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("TerminZdaniaPrzeniesinia"))//TerminZdaniaPrzeniesinia
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",TerminZdaniaPrzeniesinia ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",TerminZdaniaPrzeniesinia='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("DataZdaniaPrzeniesienia"))//DataZdaniaPrzeniesienia
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",DataZdaniaPrzeniesienia ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",DataZdaniaPrzeniesienia='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OpisZdaniaPrzeniesienia"))//OpisZdaniaPrzeniesienia
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]);
                            kolumny += ",OpisZdaniaPrzeniesienia ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",OpisZdaniaPrzeniesienia='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OsobaWykonujacaZdaniePrzeniesienie"))//OsobaWykonujacaZdaniePrzeniesienie
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",OsobaWykonujacaZdaniePrzeniesienie ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("TerminPrzegladu"))//TerminPrzegladu
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]); 
                            kolumny += ",TerminPrzegladu ";
                            wartosci += string.Format(",'{0}'" ,danawartosc);
                            update += string.Format(",TerminPrzegladu='{0}'", danawartosc);
                        }
                        if (mojeDane[i].Equals("OsobaWykonujaca"))
                        {
                            string danawartosc = zmr.ReplaceAmrykany(mojeDane[i + 1]);
                            kolumny += ",OsobaWykonujaca ";
                            wartosci += string.Format(",'{0}'", danawartosc);
                            update += string.Format(",OsobaWykonujaca='{0}'", danawartosc);
                        }
                    }
                    // Whitespace-only IDs also take the insert path because of Trim. A null ID
                    // throws at ToString and ends in the outer catch.
                    if (ID.ToString().Trim().Equals(""))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");
                        // The new SRODKI_TRWALE row gets RODZDOK 303, and both data_n and
                        // data_wpr_e are set to the server time.
                        string sql = string.Format(
                        @"insert into  
                        srodki_trwale (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");
                        // Only the exact result "wykonano" counts as success; any other result
                        // returns the bare error prefix.
                        if(pb1.WykonajIIN(user, g, idurzadzenia, sql).Equals("wykonano"))
                        {
                            // The new id is found again as the highest id among rows with the same
                            // Nazwa_st, Opis and RODZDOK 303. For example, if rows 10 and 15 both
                            // match, ID becomes "15".
                            string sql2 = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                            string[] listanazw2 = { "id" };
                            string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, sql2, listanazw2);
                            try
                            {
                                // An empty result makes wynik2[0] throw, and the method returns an
                                // error. The SRODKI_TRWALE row inserted above remains in the
                                // table.
                                ID = wynik2[0];
                            }
                            catch (Exception e)
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1028a):" + e.ToString());
                                return "Wyposazenie_Dodaj-Błąd:" + e.ToString();
                            } 
                        }
                        else
                        {
                            return "Wyposazenie_Dodaj-Błąd:";
                        }
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);
                        // When Dane carried no DataOtrzymania, the receipt date defaults to the
                        // server time. The check looks for the ",DataOtrzymania" fragment added by
                        // the loop.
                        if (!kolumny.Contains(",DataOtrzymania"))
                        {
                            kolumny += ",DataOtrzymania ";
                            wartosci += $",getdate()";
                        }
                        // ID is placed unquoted as the numeric key. id_sklepu falls back to 0 when
                        // no KONTRAHENCI row has the short name. active is -1, which satisfies the
                        // active<>0 filter of Wyposazenie_Pobierz_liste. {2} and {3} append the
                        // optional columns and values collected from Dane.
                        sql = string.Format(
                        @"insert into  
                        SRODKI_TRWALE_MIEJSCA (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{1}'),0),getdate()
                        ,-1
                        {3}
                        )", zmr.ReplaceAmrykany(ID), zmr.ReplaceAmrykany(sklep_skrot), kolumny, wartosci);
                        // A failure here returns an error after the SRODKI_TRWALE row has already
                        // been inserted.
                        if (!pb1.WykonajIIN(user, g, idurzadzenia,sql).Equals("wykonano"))
                        {
                            return "Wyposazenie_Dodaj-Błąd:";
                        }
                    }
                    else
                    {
                        // Update path: ID names an existing SRODKI_TRWALE id.
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:" + ID);

                        // Nazwa_st and Opis are always overwritten, so empty Nazwa or Opis values
                        // clear them.
                        string sql20 = 
                        $@"update t set 
                            Nazwa_st='{zmr.ReplaceAmrykany(Nazwa)}' 
                            , Opis='{zmr.ReplaceAmrykany(Opis)}'
                            from srodki_trwale as t where t.id='{zmr.ReplaceAmrykany(ID)}'";
                        // The result of WykonajUPD is not checked.
                        pb1.WykonajUPD(user, g, idurzadzenia, sql20);
                        // The placement table is updated only when Dane supplied at least one
                        // known field.
                        if(!update.Equals(""))
                        {
                            // Substring(1) drops the leading comma. For example,
                            // ",OpisZniszczenia='x',TerminPrzegladu='y'" becomes
                            // "OpisZniszczenia='x',TerminPrzegladu='y'". Every placement row with
                            // this id is updated.
                            sql20 = $@"update t set {update.Substring(1)} from srodki_trwale_miejsca as t where t.id='{zmr.ReplaceAmrykany(ID)}'";
                            pb1.WykonajUPD(user, g, idurzadzenia, sql20);
                        }
                    }
                }
                // Both paths end here. On the update path this text is returned whatever the
                // WykonajUPD calls reported.
                return "Wyposazenie_Dodaj -OK:";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + e.ToString());
                return "Wyposazenie_Dodaj-Błąd:" + e.ToString();
            }
        }
        /// <summary>
        /// Lists the active s_ankiety_skl questions in id_pytania order, each with an answer for
        /// the given shop recorded today, or null when there is none.
        /// </summary>
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "ankieta_skl_lista-Błąd:";
                }
                else
                {
                    // {1}, {2} and {3} are the year, month and day of the server's DateTime.Today,
                    // so any time of day on ddout_data_wyst matches. An unknown short name makes
                    // the shop id 0 through isnull. Answers are matched to questions by id_pytania
                    // through dok_ans_zawart.
                    string sql = string.Format(@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

                    string[] listanazw = { "id_pytania", "Pytanie", "typ", "odpowiedz" };
                    // This method returns the result in the format of SQL_Select_ciag_PZ_pusta,
                    // not the "#" and "!@$!" format of the equipment lists.
                    return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, listanazw));
                }
            }
            catch (Exception e)
            {
                // The log entry is tagged CheckLista_Lista, not with this method's name, so search
                // the log under that tag.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + e.ToString());
                return "ankieta_skl_lista-Błąd:" + e.ToString();

            }
        }
        /// <summary>
        /// Lists each distinct grupa7 of products with ACT_SALE and prod_on both nonzero. group by
        /// yields one row per value, with nulls forming a single group.
        /// </summary>
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            // This overload of IsTokenOkIU also receives the method name.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup"))
            {
                return "ListaGrup-Błąd:";
            }

            string sql0 = "";
            sql0 =
                $@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7";
            // Only the query call sits inside try; the token check above is outside it.
            try
            {
                string[] listanazw0 = { "grupa7" };
                return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql0, listanazw0));
            }
            catch (Exception e)
            {
                // Errors here go through dologuIU, not dologuBłądIU as in the equipment and survey
                // methods.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString());
                return "ListaGrup-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Lists the grupa7 values of products on sale whose net quantity for one shop in a date
        /// range is nonzero. The net quantity is dok_dd zddout_ilosc minus the dok_dz and dok_pw
        /// zddout_ilosc_braki, plus dok_rw zddout_ilosc. Each sum is rounded to three decimals and
        /// treated as 0 when null.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia,string sklep_skrot, string oddnia, string dodnia  ,string Przedstawiciel)
        {
            // The rejection text uses the "ListaGrup-Błąd:" prefix shared with ListaGrup.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ"))
            {
                return "ListaGrup-Błąd:";
            }
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:oddnia:" + oddnia);
            // Both dates are parsed with '/', ':' and ',' as separators, and the raw and parsed
            // forms are logged. This happens outside try, so a parse exception reaches the web
            // service caller instead of being returned as text.
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia,'/',':',',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:ODdnia:" + ODdnia.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:DOdnia:" + DOdnia.ToString());
            string kontrahent = "";
            // An empty Przedstawiciel adds no filter. Otherwise each of the four sums is limited
            // to KONTRAHENCI rows with that Przedstawiciel. A null value throws here, outside try.
            if (!Przedstawiciel.Equals(""))
            {
                kontrahent = " and k.Przedstawiciel='"+ zmr.ReplaceAmrykany(Przedstawiciel) + "'";
            }

            string sql0 = "";
            // {0} is the shop short name, {1} the optional Przedstawiciel filter, and {2} the
            // condition text that zmr.Dat builds for Dz.ddout_data_wyst from the two dates. {2} is
            // inserted into every one of the four subqueries. For example, sums of 10 from dok_dd,
            // 2 from dok_dz, none from dok_pw and 1 from dok_rw give 10-2-0+1 = 9, so the
            // product's group is kept. Sums of 5 and 5 give 0 and drop the product.
            sql0 = string.Format(
            @"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                {1}
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_dz] as dz inner join[dok_dz_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                {1}

                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[dok_pw] as dz inner join[dok_pw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                {1}

                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                +isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[dok_rw] as dz inner join[dok_rw_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                {1}

                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot), kontrahent, zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));
            // Appended after the where clause, so each grupa7 appears once however many of its
            // products qualify.
            sql0 +=
                $@" group by grupa7";
            try
            {
                string[] listanazw0 = { "grupa7" };
                return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql0, listanazw0));
            }
            catch (Exception e)
            {
                // Errors are logged and returned under the same ListaGrup prefix as the plain
                // group list.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString());
                return "ListaGrup-Błąd:" + e.ToString();
            }
        }
    }
}
