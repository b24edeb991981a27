/*
 * Web methods that read and write shop notes, shop equipment records and a daily shop
 * questionnaire, and build a per-product delivery-versus-return report, each answering with a
 * plain string. Each method calls pb1.IsTokenOkIU with user, g and idurzadzenia before building
 * its query, and returns a fixed error string when that check fails. Queries are put together with
 * string.Format, with user values passed through zmr.ReplaceAmrykany, and run through pb1 helpers;
 * most exceptions are logged and returned as text. Write methods take extra fields in a Dane
 * string of alternating keys and values split on ':!$!:'. The two report methods share the same
 * per-product delivered-minus-shortages expression.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Data.SqlClient;

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {

        /// <summary>
        /// Sets StatusID to 3 and Data_Set_wykonano to the database server's current time on every
        /// KONTRAHENCI_SPRAWY row whose id_sprawy matches. The result of WykonajUPD is not checked,
        /// so "-OK:" comes back whenever no exception is thrown, including when no row matched.
        /// </summary>
        [WebMethod]
        public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
        {
            try
            {
                // On a failed check nothing follows the colon, unlike the catch branch, which
                // appends the exception text.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "Notatki_UStaw_wykoana-Błąd:";


                // The id is quoted as a string literal after passing through zmr.ReplaceAmrykany,
                // the same treatment every caller value in this file gets before it goes into SQL.
                string sql = string.Format(@"Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy='{0}'", zmr.ReplaceAmrykany(id_sprawy));
                pb1.WykonajUPD(user, g, idurzadzenia, sql);

                return "Notatki_UStaw_wykoana-OK:";
            }
            catch (Exception b)
            {
                // The full exception text goes both to the log and back to the caller.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + b.ToString());
                return "Notatki_UStaw_wykoana-Błąd:" + b.ToString();
            }
        }

        /// <summary>
        /// Inserts one note row into KONTRAHENCI_SPRAWY for the shop named by sklep_skrot. The note
        /// text goes to opis, the shop name is the sender, 'Centrala' is the recipient, the row is
        /// stamped with server time and it carries the list of users to notify.
        /// </summary>
        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "Notatki_Dodaj-Błąd:";

                // Dane is read as key, value, key, value… separated by ':!$!:'. Only the value
                // after the key sys_opis_operacji is used: "sys_opis_operacji:!$!:abc" splits into
                // ["sys_opis_operacji","abc"] and yields "abc".
                string[] danedzielone = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                string sys_opis_operacji = "";

                // Each match overwrites, so when the key repeats the last value wins. If the key
                // is the final part, i1+1 is past the end and the IndexOutOfRangeException ends in
                // the catch. With no key at all, an empty string is stored.
                for (int i1 = 0; i1 < danedzielone.Length; i1++)
                {
                    if (danedzielone[i1].Equals("sys_opis_operacji")) { sys_opis_operacji = zmr.ReplaceAmrykany(danedzielone[i1 + 1]); }
                }


                // The INSERT…SELECT form lets subqueries fill columns. id_sklepu falls back to 0
                // when no KONTRAHENCI row has the short name, and more than one match makes that
                // scalar subquery fail. For Login_id_powiadomienia_str, FOR XML PATH('')
                // concatenates ',id' for each user with powiadomieniazEmagSklepu<>0. STUFF removes
                // the first comma, substring caps the list at 1000 characters, and commas are
                // added on both ends, so users 5 and 9 give ",5,9,". When no user matches, the
                // inner select is NULL.
                string sql = string.Format(@"insert into  
                    KONTRAHENCI_SPRAWY (
                            id_sklepu
                            ,opis
                            ,odkogo
                            ,dokogo
                            ,wiadomosckrotka
                            ,rodzajid
                            ,data
                            ,Login_id_powiadomienia_str
                            ,sys_opis_operacji) 
                    select 
                            isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{1}'
                            ,'{0}'
                            ,'Centrala'
                            ,-2
                            ,6
                            ,getdate()
                            ,','+substring(STUFF((SELECT ',' + cast(user_id as nvarchar) From uzytkownicy as t2 where  powiadomieniazEmagSklepu<>0 FOR XML PATH('')), 1, 1, ''), 1, 1000)+','
                            , '{2}'", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka), zmr.ReplaceAmrykany(sys_opis_operacji));

                // The WykonajIIN result is ignored here; only an exception changes the reply.
                pb1.WykonajIIN(user, g, idurzadzenia, sql);

                return "Notatki_Dodaj-OK:";
            }
            catch (Exception b)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + b.ToString());
                return "Notatki_Dodaj-Błąd:" + b.ToString();
            }
        }


        /// <summary>
        /// Lists active placements (SRODKI_TRWALE_MIEJSCA rows with active&lt;&gt;0) of the shop
        /// with the given short name, newest ODDNIA first. Name and description are taken from the
        /// SRODKI_TRWALE row with the same id.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {

                // The shop name is logged through dologuBłądIU before the token check, so rejected
                // calls are logged too.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "Wyposazenie_Pobierz_liste-Błąd:";

                // The inner join on KONTRAHENCI means an unknown short name returns no rows.
                // isnull makes sys_opis_operacji at least ' ', but a NULL opis stays NULL, because
                // NULL+' ' is NULL.
                string sql = string.Format(@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ", zmr.ReplaceAmrykany(sklep_skrot));

                // Kol names the four result columns in the same order as the select list, and is
                // passed to SQL_SelectStr_pusta with the separators "#" and "!@$!".
                string[] Kol = { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, Kol, "#", "!@$!");
            }
            catch (Exception b)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + b.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + b.ToString();
            }
        }

        /// <summary>
        /// Returns the full record of one item by id: name, description, the two picture columns,
        /// the Otrzymania, Zniszczenia, ZdaniaPrzeniesienia and Przegladu field groups, and the
        /// active flag. Rows are left out when the matching SRODKI_TRWALE row has data_zdj_e set.
        /// One id can have several placement rows, so several rows can come back, newest ODDNIA
        /// first.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia, string id)
        {
            try
            {


                // The id is logged before the token check.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:"+id);
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";

                // IMGD3 is returned as Zdjecie and IMGD_PATH as ZdjecieNazwa, the same mapping
                // Wyposazenie_Dodaj uses when writing. There is no active filter, so inactive
                // placements are returned, with the flag in Aktywny. sys_opis_operacji has no
                // isnull here, so it can be NULL.
                string sql = string.Format(@"Select 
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
                ", zmr.ReplaceAmrykany(id));

                // The 19 names follow the select list one to one, with the alias names used for
                // the picture columns and the flag.
                string[] Kol = { "IDWyposazenia", "Nazwa", "Opis",
                "Zdjecie","ZdjecieNazwa",
                "DataOtrzymania","OpisOtrzymania","OsobaPrzyjmujaca",
                "DataStwierdzeniaZniszczenia","OpisZniszczenia","OsobaStwierdzajacaZniszczenie",
                "TerminZdaniaPrzeniesinia","DataZdaniaPrzeniesienia","OpisZdaniaPrzeniesienia","OsobaWykonujacaZdaniePrzeniesienie",
                "TerminPrzegladu","OsobaWykonujaca",
                "Aktywny",
                "sys_opis_operacji"
                };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, Kol, "#", "!@$!");
            }
            catch (Exception b)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + b.ToString());
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + b.ToString();
            }
        }

        /// <summary>
        /// With an empty ID, creates a SRODKI_TRWALE item and then its SRODKI_TRWALE_MIEJSCA
        /// placement for the shop. With an ID, updates the name and description and any Dane fields
        /// of the existing rows. On success the reply is "Wyposazenie_Dodaj -OK:", with a space
        /// before the dash, unlike the error replies.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string ID, string Nazwa, string Opis, string Dane)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "Wyposazenie_Dodaj-Błąd:";





                // The four raw inputs are logged only after the token check has passed.
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);

                // Each recognised key appends to three strings, each piece starting with a comma:
                // Pole holds column names, Pole2 the quoted values for INSERT, and Pole3
                // column='value' pairs for UPDATE.
                // "OpisOtrzymania:!$!:ok:!$!:OsobaWykonujaca:!$!:X" gives Pole ",OpisOtrzymania
                // ,OsobaWykonujaca ", Pole2 ",'ok','X'" and Pole3
                // ",OpisOtrzymania='ok',OsobaWykonujaca='X'".
                string[] danedzielone = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                string Pole = ""; string Pole2 = ""; string Pole3 = "";

                // Unlisted keys are ignored. A repeated key is appended twice. A key in the last
                // position makes i1+1 out of range and ends in the outer catch. Every value, dates
                // included, is sent as a quoted string for SQL Server to convert to the column
                // type.
                for (int i1 = 0; i1 < danedzielone.Length; i1++)
                {
                    if (danedzielone[i1].Equals("sys_opis_operacji"))
                    {
                        string sys_opis_operacji = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);
                        Pole += ",sys_opis_operacji "; Pole2 += string.Format(",'{0}'", sys_opis_operacji); Pole3 += string.Format(",sys_opis_operacji='{0}'", sys_opis_operacji);
                        
                    }



                    if (danedzielone[i1].Equals("DataOtrzymania")) 
                    {
                        string DataOtrzymania = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",DataOtrzymania "; Pole2 += string.Format(",'{0}'", DataOtrzymania); Pole3 += string.Format(",DataOtrzymania='{0}'", DataOtrzymania); 
                    }
                    if (danedzielone[i1].Equals("OpisOtrzymania")) 
                    {
                        string OpisOtrzymania = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OpisOtrzymania "; Pole2 += string.Format(",'{0}'", OpisOtrzymania); Pole3 += string.Format(",OpisOtrzymania='{0}'", OpisOtrzymania); 
                    }
                    if (danedzielone[i1].Equals("OsobaPrzyjmujaca")) 
                    {
                        string OsobaPrzyjmujaca = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OsobaPrzyjmujaca "; Pole2 += string.Format(",'{0}'", OsobaPrzyjmujaca); Pole3 += string.Format(",OsobaPrzyjmujaca='{0}'", OsobaPrzyjmujaca); 
                    }
                    // The key Zdjecie writes column IMGD3 and ZdjecieNazwa writes IMGD_PATH,
                    // matching the aliases Wyposazenie_Pobierz_wg_id reads back.
                    if (danedzielone[i1].Equals("Zdjecie")) 
                    {
                        string Zdjecie = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",IMGD3 "; Pole2 += string.Format(",'{0}'", Zdjecie); Pole3 += string.Format(",IMGD3='{0}'", Zdjecie); 
                    }
                    if (danedzielone[i1].Equals("ZdjecieNazwa")) 
                    {
                        string ZdjecieNazwa = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",IMGD_PATH "; Pole2 += string.Format(",'{0}'", ZdjecieNazwa); Pole3 += string.Format(",IMGD_PATH='{0}'", ZdjecieNazwa); 
                    }
                    if (danedzielone[i1].Equals("DataStwierdzeniaZniszczenia")) 
                    {
                        string DataStwierdzeniaZniszczenia = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",DataStwierdzeniaZniszczenia "; Pole2 += string.Format(",'{0}'", DataStwierdzeniaZniszczenia); Pole3 += string.Format(",DataStwierdzeniaZniszczenia='{0}'", DataStwierdzeniaZniszczenia); 
                    }
                    if (danedzielone[i1].Equals("OpisZniszczenia")) 
                    {
                        string OpisZniszczenia = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OpisZniszczenia "; Pole2 += string.Format(",'{0}'", OpisZniszczenia); Pole3 += string.Format(",OpisZniszczenia='{0}'", OpisZniszczenia); 
                    }
                    if (danedzielone[i1].Equals("OsobaStwierdzajacaZniszczenie")) 
                    {
                        string OsobaStwierdzajacaZniszczenie = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OsobaStwierdzajacaZniszczenie "; Pole2 += string.Format(",'{0}'", OsobaStwierdzajacaZniszczenie); Pole3 += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", OsobaStwierdzajacaZniszczenie); 
                    }
                    if (danedzielone[i1].Equals("TerminZdaniaPrzeniesinia")) 
                    {
                        string TerminZdaniaPrzeniesinia = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",TerminZdaniaPrzeniesinia "; Pole2 += string.Format(",'{0}'", TerminZdaniaPrzeniesinia); Pole3 += string.Format(",TerminZdaniaPrzeniesinia='{0}'", TerminZdaniaPrzeniesinia); 
                    }
                    if (danedzielone[i1].Equals("DataZdaniaPrzeniesienia")) 
                    {
                        string DataZdaniaPrzeniesienia = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",DataZdaniaPrzeniesienia "; Pole2 += string.Format(",'{0}'", DataZdaniaPrzeniesienia); Pole3 += string.Format(",DataZdaniaPrzeniesienia='{0}'", DataZdaniaPrzeniesienia); 
                    }
                    if (danedzielone[i1].Equals("OpisZdaniaPrzeniesienia")) 
                    {
                        string OpisZdaniaPrzeniesienia = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OpisZdaniaPrzeniesienia "; Pole2 += string.Format(",'{0}'", OpisZdaniaPrzeniesienia); Pole3 += string.Format(",OpisZdaniaPrzeniesienia='{0}'", OpisZdaniaPrzeniesienia);
                    }
                    if (danedzielone[i1].Equals("OsobaWykonujacaZdaniePrzeniesienie")) 
                    {
                        string OsobaWykonujacaZdaniePrzeniesienie = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OsobaWykonujacaZdaniePrzeniesienie "; Pole2 += string.Format(",'{0}'", OsobaWykonujacaZdaniePrzeniesienie); Pole3 += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", OsobaWykonujacaZdaniePrzeniesienie); 
                    }
                    if (danedzielone[i1].Equals("TerminPrzegladu")) 
                    {
                        string TerminPrzegladu = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",TerminPrzegladu "; Pole2 += string.Format(",'{0}'", TerminPrzegladu);  Pole3 += string.Format(",TerminPrzegladu='{0}'", TerminPrzegladu); 
                    }
                    if (danedzielone[i1].Equals("OsobaWykonujaca")) 
                    {
                        string OsobaWykonujaca = zmr.ReplaceAmrykany(danedzielone[i1 + 1]);  Pole += ",OsobaWykonujaca "; Pole2 += string.Format(",'{0}'", OsobaWykonujaca); Pole3 += string.Format(",OsobaWykonujaca='{0}'", OsobaWykonujaca); 
                    }
                }

                // An empty or whitespace-only ID chooses the create path; anything else is treated
                // as an existing id.
                if (ID.ToString().Trim().Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");

                    // The new row gets RODZDOK 303 and server time in data_n and data_wpr_e; the
                    // id lookup below filters on the same 303.
                    string sql_insert = string.Format(@"insert into  
                        srodki_trwale 
                        (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");

                    // The method goes on only when WykonajIIN returns exactly "wykonano". Any
                    // other result returns the error prefix without detail.
                    if (pb1.WykonajIIN(user, g, idurzadzenia, sql_insert).Equals("wykonano"))
                    {

                        // The new id is read back as the highest id among rows with the same
                        // Nazwa_st, Opis and RODZDOK 303. If reading X[0] throws, the inner catch
                        // logs it and returns the error.
                        string sql_X = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                        string[] inny = { "id" };
                        string[] X = pb1.SQL_Select(user, g, idurzadzenia, sql_X, inny);
                        try
                        {
                            ID = X[0];
                        }
                        catch (Exception b)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1028a):" + b.ToString());
                            return "Wyposazenie_Dodaj-Błąd:" + b.ToString();
                        }
                    }
                    else { return "Wyposazenie_Dodaj-Błąd:"; }

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);


                    // When Dane gave no DataOtrzymania, the placement gets server time for it.
                    // getdate() is appended to Pole2 at the same moment, so columns and values
                    // stay in step.
                    if (!Pole.Contains(",DataOtrzymania"))
                    {
                        Pole += ",DataOtrzymania "; Pole2 += string.Format(",getdate()");
                    }




                    // Pole follows "active" and Pole2 follows -1; their leading commas let them
                    // attach directly, and empty strings leave a plain four-column insert. active
                    // is set to -1, which passes the active<>0 filter of
                    // Wyposazenie_Pobierz_liste. The new id goes in unquoted, and id_sklepu is 0
                    // for an unknown shop.
                    string sql_insert2 = string.Format(@"insert into  
                        SRODKI_TRWALE_MIEJSCA
                        (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{1}'),0),getdate()
                        ,-1
                        {3}
                        )", zmr.ReplaceAmrykany(ID), zmr.ReplaceAmrykany(sklep_skrot), Pole, Pole2);

                    // If this insert fails, the error is returned, but the SRODKI_TRWALE row
                    // inserted above is not removed.
                    if (!pb1.WykonajIIN(user, g, idurzadzenia, sql_insert2).Equals("wykonano")) { return "Wyposazenie_Dodaj-Błąd:"; }
                }
                else
                {
                    // Update path: sklep_skrot is not used here, so the placement is not moved to
                    // another shop.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:"+ID);


                    // The name and description are always overwritten, even with empty strings,
                    // and the WykonajUPD result is not checked.
                    string sql_update = string.Format(@"update t set 
                            Nazwa_st='{0}' 
                            , Opis='{1}'
                            from srodki_trwale as t where t.id='{2}'", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis), zmr.ReplaceAmrykany(ID));
                    pb1.WykonajUPD(user, g, idurzadzenia, sql_update);
                    // Placement rows are updated only when Dane supplied at least one key.
                    // Substring(1) strips Pole3's leading comma, giving
                    // "OpisOtrzymania='ok',OsobaWykonujaca='X'". Every placement row with this id
                    // is updated.
                    if (!Pole3.Equals(""))
                    {

                        sql_update = string.Format(@"update t set {0} from srodki_trwale_miejsca as t where t.id='{1}'", Pole3.Substring(1), zmr.ReplaceAmrykany(ID));
                        pb1.WykonajUPD(user, g, idurzadzenia, sql_update);
                    }
                }



                 return "Wyposazenie_Dodaj -OK:";
            }
            catch (Exception b)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + b.ToString());
                return "Wyposazenie_Dodaj-Błąd:" + b.ToString();
            }
        }

        /// <summary>
        /// Returns the active questions of s_ankiety_skl in id_pytania order, each with the answer
        /// the given shop stored for today, or NULL when there is none.
        /// </summary>
        [WebMethod]
        public string ankieta_skl_lista(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                    return "ankieta_skl_lista-Błąd:";
                
                // "Today" is DateTime.Today on the web server, split into year, month and day, not
                // the database clock. top 1 has no ORDER BY, so when several answers exist for the
                // day, which one is returned is left to the database. An unknown shop maps to
                // konh_id 0, and top 1 tolerates duplicate short names.
                string sql = string.Format(@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania", zmr.ReplaceAmrykany(sklep_skrot), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);


                string[] Kol = { "id_pytania", "Pytanie", "typ", "odpowiedz" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, Kol, "#", "!@$!");
            }
            catch (Exception b)
            {
                // Errors are logged under the tag CheckLista_Lista, not under this method's name.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + b.ToString());
                return "ankieta_skl_lista-Błąd:" + b.ToString();
            }
        }

        /// <summary>
        /// Lists each grupa7 value once, via GROUP BY, among products with ACT_SALE and prod_on
        /// both non-zero. The token check passes the method name as a fourth argument and runs
        /// outside the try.
        /// </summary>
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup")) { return "ListaGrup-Błąd:"; }


            string txtzapytania = "";
            txtzapytania += string.Format(@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7");

            // Only the query run is guarded. Its errors are logged with dologuIU rather than
            // dologuBłądIU.
            try
            {
                string[] inny = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, txtzapytania, inny);
            }
            catch (Exception b)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + b.ToString());
                return "ListaGrup-Błąd:" + b.ToString();
            }
        }


        /// <summary>
        /// Lists the product groups that contain at least one product whose deliveries minus
        /// shortages, for the shop and date range, are non-zero. The header table names come from
        /// the caller, and the detail tables are the same names with "_zawart" added.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string oddnia, string dodnia
            ,string TablDST,string TablZWR)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ")) { return "ListaGrup-Błąd:"; }

            // null becomes "", and each "]" is doubled, which is how T-SQL writes a closing
            // bracket inside a bracketed name, so each value stays a single identifier inside [ ].
            TablDST = (TablDST ?? "").Replace("]", "]]");
            TablZWR = (TablZWR ?? "").Replace("]", "]]");

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:oddnia:" + oddnia);
            // zmr.ToDateTimeMMDDYYYY gets '/', ':' and ',' as arguments. It runs outside any try,
            // so an exception here is not caught in this method. The raw and parsed values are
            // logged on either side.
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:ODdnia:" + ODdnia.ToString());


            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:DOdnia:" + DOdnia.ToString());

            string txtzapytania = "";
            // {0} is the shop short name, {1} receives "" and does not appear in the text, and {2}
            // is the condition zmr.Dat builds from ODdnia, the column Dz.ddout_data_wyst and
            // DOdnia, used in both subqueries. Each isnull turns "no rows" into 0. A product with
            // 10 delivered and 10 in zddout_ilosc_braki nets 0 and does not count.
            txtzapytania += string.Format(@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[" + TablDST + "] as dz inner join[" + TablDST + "_zawart] as dzz on dz.ddout_id = dzz.ddout_id\r\n" +
                            @"inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[" + TablZWR + "] as dz inner join[" + TablZWR + "_zawart] as dzz on dz.ddout_id = dzz.ddout_id\r\n" +
                            @"inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));

            // GROUP BY comes after the whole WHERE clause so each group appears once.
            txtzapytania += string.Format(@" group by grupa7");

            try
            {
                string[] inny = { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, txtzapytania, inny);
            }
            catch (Exception b)
            {
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + b.ToString());
                return "ListaGrup-Błąd:" + b.ToString();
            }
        }


        /// <summary>
        /// Per-product report for one shop and date range, optionally narrowed to one grupa7. Every
        /// failure, including a rejected token, returns the bare string "Błąd".
        /// </summary>
        [WebMethod]
        public string AZSiZ(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia
            , string TablDST, string TablZWR)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ")) { return "Błąd"; }

                // Same bracket handling and "_zawart" naming as ListaGrup_AZSiZ.
                TablDST = (TablDST ?? "").Replace("]", "]]");
                TablZWR = (TablZWR ?? "").Replace("]", "]]");

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                // Here parsing is inside the outer try, so a parse exception is logged and
                // answered with "Błąd".
                DateTime ODdnia =  zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + ODdnia.ToString());


                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + DOdnia.ToString());



                // Row filter at the end keeps products whose deliveries plus zwr are non-zero.
                // ListaGrup_AZSiZ filters on deliveries minus shortages, so a group list and this
                // report can disagree. Every subquery is written out in full and repeated, so a
                // change to one sum must be copied into each repeat.
                string txtzapytania = "";
                // wyd is the zddout_ilosc sum from TablDST minus the zddout_ilosc_braki sum from
                // TablZWR. zwr sums the expression held in pole_zwr over TablZWR. pc is zwr as a
                // percentage of wyd. The CASE gives 0 when wyd is 0, so there is no division by
                // zero, and 100.0 keeps the division decimal. With 20 delivered, 4 shortages and
                // zwr 2, wyd is 16 and pc is 12.5.
                txtzapytania += string.Format(@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + TablDST + "] as dz inner join [" + TablDST + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + TablZWR + "] as dz inner join [" + TablZWR + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  as wyd
                        ,isnull((select round(sum(" + pole_zwr + "),3) \r\n" +
                                    @"from  [" + TablZWR + "] as dz inner join [" + TablZWR + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [" + TablDST + "] as dz inner join [" + TablDST + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [" + TablZWR + "] as dz inner join [" + TablZWR + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(" + pole_zwr + "),3) \r\n" +
                                    @"from  [" + TablZWR + "] as dz inner join [" + TablZWR + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + TablDST + "] as dz inner join [" + TablDST + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + TablZWR + "] as dz inner join [" + TablZWR + "_zawart] as dzz on dz.ddout_id=dzz.ddout_id\r\n" +
                                    @"inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                            ) 
                        else
                         0 
                        end) as pc
                        from Produkty as P 
                        where p.prod_on<>0 and p.act_sale<>0
                        and isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[" + TablDST + "] as dz inner join[" + TablDST + "_zawart] as dzz on dz.ddout_id = dzz.ddout_id\r\n" +
                                    @"inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(" + pole_zwr + "), 3)\r\n" +
                                    @"from[" + TablZWR + "] as dz inner join[" + TablZWR + "_zawart] as dzz on dz.ddout_id = dzz.ddout_id\r\n" +
                                    @"inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0", zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia));
                // The group condition is added only for a non-empty grupa. A null grupa throws
                // here, which the outer catch turns into "Błąd".
                if (!grupa.Equals(""))
                {
                    txtzapytania += string.Format(" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa));
                }
                // ORDER BY uses the select alias nazwa, i.e. prod_nazwa_id.
                txtzapytania += string.Format(" order by nazwa");

                // Kol puts prod_id last, though the select list has it first.
                string[] inny = { "nazwa", "wyd", "zwr", "pc", "prod_id" };
                try
                {
                    // The inner catch returns "Błąd" without logging anything.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, txtzapytania, inny, "#", "!@$!");
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception b)
            {
                // The exception is logged, but the caller gets only "Błąd", without the text that
                // the other methods append.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:AZSiZ" + b.ToString());
                return "Błąd";
            }
        }
    }
}
