/*
 * Exposes web methods for a store-side client that add a note to KONTRAHENCI_SPRAWY, list, read
 * and save equipment kept in SRODKI_TRWALE and SRODKI_TRWALE_MIEJSCA, read today's survey answers,
 * and report product groups and issued-versus-returned quantities per store. Each method first
 * refuses to work while dokdok is empty, then checks the caller with pb1.IsTokenOkIU, builds SQL
 * text with string.Format and hands it to pb1 helpers that either execute it or return rows as one
 * delimited string. Caller text passes through zmr.ReplaceAmrykany before it lands inside quoted
 * SQL literals, and numeric ids are parsed with long.TryParse and written back with the invariant
 * culture. Replies are plain strings made of the method name plus -OK: or -Błąd:, with exception
 * text appended when something throws. The report queries read the table names held in dokdok and
 * dokzwr, plus the same names with _zawart for their line items.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Globalization;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_eodbiorca : System.Web.Services.WebService

    {
        /// <summary>
        /// Records one note for the store named by sklep_skrot; Dane carries key/value pairs joined
        /// by ':!$!:', and only the sys_opis_operacji key is read from it.
        /// </summary>
        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot,
        string notatka,string Dane)
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                // dokdok is empty before initialisation, and every method in this class checks it
                // first and answers 'Brak init' without touching the database.
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            try
            {
                //------------------------------------------------------ 

                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    // A failed token check returns the bare error prefix with no detail, and
                    // nothing is logged at this point.
                    return "Notatki_Dodaj-Błąd:";
                }

                // Example: 'sys_opis_operacji:!$!:Przyjęto' splits into ['sys_opis_operacji',
                // 'Przyjęto']; an empty Dane gives the one-element array [''], so no key is found
                // and the column stays empty.
                string[] TAB = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);

                string sys_opis_operacji = "";
                // cmd will hold an insert into KONTRAHENCI_SPRAWY whose store id comes from
                // KONTRAHENCI by short name, falling back to 0 through isnull when no row matches.
                // sklep_skrot is also stored as the sender, the recipient is fixed to 'Centrala',
                // and wiadomosckrotka -2 and rodzajid 6 are constants. Login_id_powiadomienia_str
                // becomes a comma-wrapped list of user_id values with nonzero
                // powiadomieniazEmagSklepu, built by FOR XML PATH, with STUFF dropping the leading
                // comma and substring capping the list at 1000 characters; users 3 and 7 give
                // ',3,7,'.
                string cmd="";


                // Every element is compared, values included, so a value that happens to equal
                // 'sys_opis_operacji' is taken as a key too; when the key repeats, the last
                // occurrence wins. A key in the final slot makes TAB[a + 1] throw, and the outer
                // catch turns that into an error reply.
                for (int a = 0; a < TAB.Length; a++)
                {
                    if (TAB[a].Equals("sys_opis_operacji")) { sys_opis_operacji = zmr.ReplaceAmrykany(TAB[a + 1]); }
                }

                //-------------------------------
                cmd = string.Format(
@"insert into  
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
                            , '{2}'",
                    zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka),zmr.ReplaceAmrykany(sys_opis_operacji)
                    );
                //-------------------------------

                pb1.WykonajIIN(user, g, idurzadzenia, cmd);


                // The reply of pb1.WykonajIIN is not inspected here, so OK is returned whenever
                // the call does not throw.
                return "Notatki_Dodaj-OK:";



            }
            catch (Exception e)
            {

                //-------------------------------------------------------------------
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + e.ToString());
                // Any exception, including a null Dane failing at Split, is logged through
                // pb1.dologuBłądIU, and its full text follows the error prefix.
                return "Notatki_Dodaj-Błąd:" + e.ToString();
            }
        }


        /// <summary>
        /// Lists the active equipment placements of one store, newest ODDNIA first, as one
        /// delimited string.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user,string g, string idurzadzenia, string sklep_skrot
        )
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            try
            {
                // This entry goes through the error logger on every call, before the token check,
                // and records the requested store short name.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
            //------------------------------------------------------ 
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    // A failed token check returns the bare error prefix, with nothing appended.
                    return "Wyposazenie_Pobierz_liste-Błąd:";
                }
                string cmd = "";

                // Only SRODKI_TRWALE_MIEJSCA rows with nonzero active that join to the KONTRAHENCI
                // row with this short name are kept, so an unknown store gives no rows. Name and
                // description come from SRODKI_TRWALE by the same id. A space is appended to opis
                // and to sys_opis_operacji, which isnull first turns into '', so sys_opis_operacji
                // is never empty; opis stays NULL when the SRODKI_TRWALE row or its opis is
                // missing.
                cmd = string.Format(
@"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                ",
                zmr.ReplaceAmrykany(sklep_skrot)//0
                );


                // Four labels for the four selected columns, in select order.
                string[] nazwapol = { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };



                // pb1.SQL_SelectStr_pusta builds the reply from these labels and the '#' and
                // '!@$!' separators passed here, so any change to the separators has to match
                // wherever the reply is split.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, nazwapol, "#", "!@$!");



            }
            catch (Exception e)
            {

                //-------------------------------------------------------------------
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + e.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Returns the full detail of one equipment placement by numeric id: image columns,
        /// receipt, destruction, transfer and inspection fields, the active flag and the operation
        /// note.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia,
        string id
        )
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            try
            {
                //------------------------------------------------------ 

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:" + id);
                //------------------------------------------------------ 

                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    // A failed token check ends the call with the bare error prefix, and no query
                    // runs.
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";
                }

                long idNum;
                // Trim plus long.TryParse rejects null, empty or non-numeric ids before they reach
                // SQL; ' 42 ' parses to 42, while '4a' ends the call with the bare error prefix.
                if (!long.TryParse(id == null ? "" : id.Trim(), out idNum))
                {
                    return "Wyposazenie_Pobierz_wg_id-Błąd:";
                }

                string cmd = "";



                // Rows are limited to the parsed id and to equipment whose
                // SRODKI_TRWALE.data_zdj_e is null. When no SRODKI_TRWALE row exists, that
                // subquery is also null, so the placement is still returned. Several placements
                // that share the id come back newest ODDNIA first. The id goes in as digits only,
                // formatted with InvariantCulture.
                cmd = string.Format(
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
                    where stm.id={0} 
                        and (select top 1 st.data_zdj_e  from SRODKI_TRWALE as ST where st.id=stm.id) is null
                    order by ODDNIA desc
                ",
                idNum.ToString(CultureInfo.InvariantCulture)
                );


                // Nineteen labels, in the same order as the nineteen selected columns.
                string[] nazwapol = {
                "IDWyposazenia"
                ,"Nazwa"
                ,"Opis"

                        ,"Zdjecie"
                        ,"ZdjecieNazwa"

                        ,"DataOtrzymania"
                        ,"OpisOtrzymania"
                        ,"OsobaPrzyjmujaca"

                        ,"DataStwierdzeniaZniszczenia"
                        ,"OpisZniszczenia"
                        ,"OsobaStwierdzajacaZniszczenie"

                        ,"TerminZdaniaPrzeniesinia"
                        ,"DataZdaniaPrzeniesienia"
                        ,"OpisZdaniaPrzeniesienia"
                        ,"OsobaWykonujacaZdaniePrzeniesienie"

                        ,"TerminPrzegladu"
                        ,"OsobaWykonujaca"
                        ,"Aktywny"
                        ,"sys_opis_operacji"
                };



                // Same delimited reply format and separators as the list method, so a client can
                // split both replies the same way.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, nazwapol, "#", "!@$!");



            }
            catch (Exception e)
            {

                //-------------------------------------------------------------------
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + e.ToString());
                // The exception is logged, and its text is appended to the error prefix.
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + e.ToString();
            }
        }

        /// <summary>
        /// Creates an equipment item when ID is blank and updates the existing one when ID holds a
        /// number. Nazwa and Opis go to SRODKI_TRWALE, and the optional fields from Dane go to
        /// SRODKI_TRWALE_MIEJSCA.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot,
        string ID
        , string Nazwa
        , string Opis

        , string Dane
        )
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            try
            {
                //------------------------------------------------------ 

                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    // On token failure the call ends before any logging or parsing.
                    return "Wyposazenie_Dodaj-Błąd:";
                }

                // Every argument is written through the error logger before parsing, including the
                // whole Dane payload and any image text inside it.
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);


                pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);

                // Dane is split on ':!$!:' into alternating key and value elements; a null Dane
                // throws here and ends in the outer catch.
                string[] TAB = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);

                // _colname and _coldata grow in step, as ',column ' and ",'value'" for the insert
                // path, while _colupdata collects ",column='value'" pairs for the update path.
                // Each piece starts with a comma, so the lists can follow fixed columns; the
                // update strips the first comma.
                string _colname = "";
                string _coldata = "";
                string _colupdata = "";


                // Each recognised key takes the next element as its value. Zdjecie maps to column
                // IMGD3 and ZdjecieNazwa to IMGD_PATH, every other key is its own column name, and
                // unknown keys are skipped. Example: 'OpisOtrzymania:!$!:nowy' gives _colname
                // ',OpisOtrzymania ', _coldata ",'nowy'" and _colupdata ",OpisOtrzymania='nowy'".
                for (int a = 0; a < TAB.Length; a++)
                {

                    // Matching is by element text alone, so a value equal to a key name is read as
                    // a key too. A key in the last slot makes TAB[a + 1] throw into the outer
                    // catch. A repeated key appends its column a second time.
                    if (TAB[a].Equals("sys_opis_operacji"))
                    {
                        string sys_opis_operacji = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",sys_opis_operacji ";
                        _coldata += string.Format(",'{0}'", sys_opis_operacji);
                        //-------------
                        _colupdata += string.Format(",sys_opis_operacji='{0}'", sys_opis_operacji);
                    }

                    // Dates arrive as text and are written as quoted literals, so the database
                    // converts them under its own date settings.
                    if (TAB[a].Equals("DataOtrzymania"))
                    {
                        string DataOtrzymania = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",DataOtrzymania ";
                        _coldata += string.Format(",'{0}'", DataOtrzymania);
                        //-------------
                        _colupdata += string.Format(",DataOtrzymania='{0}'", DataOtrzymania);
                    }
                    if (TAB[a].Equals("OpisOtrzymania"))
                    {
                        string OpisOtrzymania = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OpisOtrzymania ";
                        _coldata += string.Format(",'{0}'", OpisOtrzymania);
                        //-------------
                        _colupdata += string.Format(",OpisOtrzymania='{0}'", OpisOtrzymania);
                    }
                    if (TAB[a].Equals("OsobaPrzyjmujaca"))
                    {
                        string OsobaPrzyjmujaca = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OsobaPrzyjmujaca ";
                        _coldata += string.Format(",'{0}'", OsobaPrzyjmujaca);
                        //-------------
                        _colupdata += string.Format(",OsobaPrzyjmujaca='{0}'", OsobaPrzyjmujaca);
                    }


                    // The image value goes into IMGD3 as a quoted text literal, through the same
                    // zmr.ReplaceAmrykany step as every other field.
                    if (TAB[a].Equals("Zdjecie"))
                    {
                        string Zdjecie = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",IMGD3 ";
                        _coldata += string.Format(",'{0}'", Zdjecie);
                        //-------------
                        _colupdata += string.Format(",IMGD3='{0}'", Zdjecie);
                    }
                    if (TAB[a].Equals("ZdjecieNazwa"))
                    {
                        string ZdjecieNazwa = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",IMGD_PATH ";
                        _coldata += string.Format(",'{0}'", ZdjecieNazwa);
                        //-------------
                        _colupdata += string.Format(",IMGD_PATH='{0}'", ZdjecieNazwa);
                    }

                    if (TAB[a].Equals("DataStwierdzeniaZniszczenia"))
                    {
                        string DataStwierdzeniaZniszczenia = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",DataStwierdzeniaZniszczenia ";
                        _coldata += string.Format(",'{0}'", DataStwierdzeniaZniszczenia);
                        //-------------
                        _colupdata += string.Format(",DataStwierdzeniaZniszczenia='{0}'", DataStwierdzeniaZniszczenia);
                    }
                    if (TAB[a].Equals("OpisZniszczenia"))
                    {
                        string OpisZniszczenia = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OpisZniszczenia ";
                        _coldata += string.Format(",'{0}'", OpisZniszczenia);
                        //-------------
                        _colupdata += string.Format(",OpisZniszczenia='{0}'", OpisZniszczenia);
                    }
                    if (TAB[a].Equals("OsobaStwierdzajacaZniszczenie"))
                    {
                        string OsobaStwierdzajacaZniszczenie = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OsobaStwierdzajacaZniszczenie ";
                        _coldata += string.Format(",'{0}'", OsobaStwierdzajacaZniszczenie);
                        //-------------
                        _colupdata += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", OsobaStwierdzajacaZniszczenie);
                    }



                    // The key and column name TerminZdaniaPrzeniesinia is spelled exactly as in
                    // the select of the read-by-id method, and both places have to agree.
                    if (TAB[a].Equals("TerminZdaniaPrzeniesinia"))
                    {
                        string TerminZdaniaPrzeniesinia = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",TerminZdaniaPrzeniesinia ";
                        _coldata += string.Format(",'{0}'", TerminZdaniaPrzeniesinia);
                        //-------------
                        _colupdata += string.Format(",TerminZdaniaPrzeniesinia='{0}'", TerminZdaniaPrzeniesinia);
                    }
                    if (TAB[a].Equals("DataZdaniaPrzeniesienia"))
                    {
                        string DataZdaniaPrzeniesienia = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",DataZdaniaPrzeniesienia ";
                        _coldata += string.Format(",'{0}'", DataZdaniaPrzeniesienia);
                        //-------------
                        _colupdata += string.Format(",DataZdaniaPrzeniesienia='{0}'", DataZdaniaPrzeniesienia);
                    }
                    if (TAB[a].Equals("OpisZdaniaPrzeniesienia"))
                    {
                        string OpisZdaniaPrzeniesienia = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OpisZdaniaPrzeniesienia ";
                        _coldata += string.Format(",'{0}'", OpisZdaniaPrzeniesienia);
                        //-------------
                        _colupdata += string.Format(",OpisZdaniaPrzeniesienia='{0}'", OpisZdaniaPrzeniesienia);
                    }
                    if (TAB[a].Equals("OsobaWykonujacaZdaniePrzeniesienie"))
                    {
                        string OsobaWykonujacaZdaniePrzeniesienie = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OsobaWykonujacaZdaniePrzeniesienie ";
                        _coldata += string.Format(",'{0}'", OsobaWykonujacaZdaniePrzeniesienie);
                        //-------------
                        _colupdata += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", OsobaWykonujacaZdaniePrzeniesienie);
                    }


                    // Inspection date and performer follow the same pattern; none of the keys is
                    // required, and any subset may be sent.
                    if (TAB[a].Equals("TerminPrzegladu"))
                    {
                        string TerminPrzegladu = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",TerminPrzegladu ";
                        _coldata += string.Format(",'{0}'", TerminPrzegladu);
                        //-------------
                        _colupdata += string.Format(",TerminPrzegladu='{0}'", TerminPrzegladu);
                    }
                    if (TAB[a].Equals("OsobaWykonujaca"))
                    {
                        string OsobaWykonujaca = zmr.ReplaceAmrykany(TAB[a + 1]);
                        _colname += ",OsobaWykonujaca ";
                        _coldata += string.Format(",'{0}'", OsobaWykonujaca);
                        //-------------
                        _colupdata += string.Format(",OsobaWykonujaca='{0}'", OsobaWykonujaca);
                    }

                }




                //-----------------------------------------------------
                if (ID.ToString().Trim().Equals(""))
                {

                    //-----------------------------------------------------
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");
                    // Insert path: a new SRODKI_TRWALE row with RODZDOK 303 and both data_n and
                    // data_wpr_e set to the current server time.
                    string cmd = string.Format(
@"insert into  
                        srodki_trwale (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) 
                        values('{0}','{1}',303,getdate(),getdate())",
zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis)
                        );



                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");



                    // Only the exact reply 'wykonano' counts as success; anything else returns the
                    // bare error prefix before a placement row is written.
                    if (pb1.WykonajIIN(user, g, idurzadzenia, cmd).Equals("wykonano"))
                    {

                        // The new id is found again by the same name, description and RODZDOK 303,
                        // taking the highest id, so two items saved with identical name and
                        // description resolve to the most recent one.
                        string cmdn = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));

                        string[] NAZWA_KOLNUM = { "id" };
                        // An empty or missing result makes IDSklepu[0] throw, which the catch
                        // below logs and returns as an error.
                        string[] IDSklepu = pb1.SQL_Select(user, g, idurzadzenia, cmdn, NAZWA_KOLNUM);

                        try
                        {
                            // From here on, ID holds the new SRODKI_TRWALE id, which is reused as
                            // the id of the placement row.
                            ID = IDSklepu[0];
                        }


                        catch (Exception e)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1028a):" + e.ToString());
                            return "Wyposazenie_Dodaj-Błąd:" + e.ToString();
                        }

                    }
                    else { return "Wyposazenie_Dodaj-Błąd:"; }

                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);





                    // When Dane carried no DataOtrzymania, the placement gets getdate() as its
                    // receipt date. The Contains test matches the ',DataOtrzymania' piece written
                    // by the loop, and no other column name starts that way.
                    if (!_colname.Contains(",DataOtrzymania")) { _colname += ",DataOtrzymania "; _coldata += string.Format(",getdate()"); }



                    // A placement row starts with active -1 and ODDNIA set to now, and its store
                    // id falls back to 0 when the short name is unknown. {2} and {3} append the
                    // optional columns and values after the fixed ones; with nothing but the
                    // default date they add ',DataOtrzymania ' and ',getdate()'.
                    string cmd1 = string.Format(
@"insert into  
                        SRODKI_TRWALE_MIEJSCA (id,id_sklepu,ODDNIA
                        , active
                        {2}
                        ) values ( {0},isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{1}'),0),getdate()
                        ,-1
                        {3}
                        )"
       ,
        zmr.ReplaceAmrykany(ID)
        , zmr.ReplaceAmrykany(sklep_skrot)
        , _colname
        , _coldata
                   );

                    // If this insert fails, the error reply is returned while the SRODKI_TRWALE
                    // row added above stays in place.
                    if (!pb1.WykonajIIN(user, g, idurzadzenia, cmd1).Equals("wykonano")) { return "Wyposazenie_Dodaj-Błąd:"; }


                }
                //-----------------------------------------------------
                else
                {
                    //-----------------------------------------------------
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:" + ID);

                    long idNum;
                    // Update path: ID has to parse as a whole number, or the call ends with the
                    // bare error prefix and nothing is written.
                    if (!long.TryParse(ID.Trim(), out idNum))
                    {
                        return "Wyposazenie_Dodaj-Błąd:";
                    }

                    // Nazwa_st and Opis are overwritten on every update, with empty strings when
                    // the client sends them empty.
                    string cmd = string.Format(
@"update t set 
                            Nazwa_st='{0}' 
                            , Opis='{1}'
                            from srodki_trwale as t where t.id={2}",
zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis), idNum.ToString(CultureInfo.InvariantCulture));


                    // The reply of pb1.WykonajUPD is not inspected; only an exception stops the
                    // method.
                    pb1.WykonajUPD(user, g, idurzadzenia, cmd);
                    // Placement fields are updated only when Dane held at least one recognised
                    // key. Substring(1) drops the leading comma, so
                    // ",OpisZniszczenia='x',TerminPrzegladu='y'" becomes a valid SET list. The
                    // WHERE clause matches every placement row with that id.
                    if (!_colupdata.Equals(""))
                    {
                        cmd = string.Format(
@"update t set {0} from srodki_trwale_miejsca as t where t.id={1}",
_colupdata.Substring(1), idNum.ToString(CultureInfo.InvariantCulture));
                        pb1.WykonajUPD(user, g, idurzadzenia, cmd);
                    }
                }


                // The success reply has a space before '-OK:', unlike the error prefix, which is
                // joined directly to the method name.
                return "Wyposazenie_Dodaj -OK:";



            }
            catch (Exception e)
            {

                //-------------------------------------------------------------------
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + e.ToString());
                // Exceptions from either path are logged, and their text is returned after the
                // error prefix.
                return "Wyposazenie_Dodaj-Błąd:" + e.ToString();
            }
        }
        //-------------------------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------------------------

        [WebMethod]
        public string ankieta_skl_lista(
        string user,
        string g,
        string idurzadzenia,

        string sklep_skrot
        )
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            //------------------------------------------------------ 
            try
            {
                //------------------------------------------------------ 
                if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false)
                {
                    return "ankieta_skl_lista-Błąd:";
                }

                // cmd lists every active question of s_ankiety_skl, ordered by id_pytania,
                // together with one answer from dok_ans_zawart for this store's dok_ans documents
                // issued today.
                string cmd = "";

                // The date filter compares year, month and day separately against DateTime.Today
                // on the web server, so a document from any time of that day matches. The store id
                // falls back to 0 when the short name is unknown, and questions without such an
                // answer return a null odpowiedz.
                cmd = string.Format(
@"Select id_pytania,Pytanie,typ
                ,(select top 1 odpowiedz 
                        from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id 
                        where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania 
                                and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} 
                                and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                ) as odpowiedz
                from s_ankiety_skl 
                where active<>0 order by id_pytania"
                , zmr.ReplaceAmrykany(sklep_skrot), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);


                // Labels for the four selected columns, in select order.
                string[] nazwapol = { "id_pytania", "Pytanie", "typ", "odpowiedz" };


                // Uses the same separators as the equipment methods.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, nazwapol,"#", "!@$!");
            }
            catch (Exception e)
            {

                //-------------------------------------------------------------------
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + e.ToString());
                return "ankieta_skl_lista-Błąd:" + e.ToString();
            }
        }


        /// <summary>
        /// Returns each distinct grupa7 of products with both ACT_SALE and prod_on nonzero, without
        /// any store or date filter.
        /// </summary>
        [WebMethod]
        public string ListaGrup(
        string user,
        string g,
        string idurzadzenia
        )
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            //------------------------------------------------------ 
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup") == false)
            {
                // The token check passes the method name as an extra argument and runs outside the
                // try block, so an exception thrown there is not caught by this method.
                return "ListaGrup-Błąd:";
            }
            //-------------------------



            string cmd = "";


            //------------------------------------------------



            cmd = string.Format(

@"
            Select 
                grupa7
                from produkty 
                where ACT_SALE<>0 
                    and prod_on <>0 
                    group by grupa7"


                );
            //-------------------------- 
            try
            {

                // A single label, because the query returns only the grupa7 column.
                string[] nazwapol = { "grupa7" };

                // SQL_Select_ciag_PZ_pusta is used here instead of SQL_SelectStr_pusta, and this
                // call passes it no separators.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmd, nazwapol);
            }
            catch (Exception e)
            {
                // This error goes through the ordinary logger, not the error logger.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString());
                return "ListaGrup-Błąd:" + e.ToString();
            }
            //--------------------------

        }



        /// <summary>
        /// Returns the grupa7 values of active products whose net issued quantity for the store
        /// within the date range is not zero.
        /// </summary>
        [WebMethod]
        public string ListaGrup_AZSiZ(
        string user,
        string g,
        string idurzadzenia,

        string sklep_skrot,
        string oddnia,
        string dodnia
        )
        {
            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            //------------------------------------------------------ 
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_AZSiZ") == false)
            {
                // Token failure answers with the ListaGrup prefix, the same reply ListaGrup gives.
                return "ListaGrup-Błąd:";
            }
            //-------------------------
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");

            //------------------


            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:oddnia:" + oddnia);
            // oddnia and dodnia are parsed by zmr.ToDateTimeMMDDYYYY with '/', ':' and ',' as
            // separators, and both the raw and the parsed values are logged. This parsing runs
            // outside the try, so an exception here is not caught by this method.
            DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:ODdnia:" + ODdnia.ToString() );
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:dodnia:" + dodnia);
            DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_AZSiZ:DOdnia:" + DOdnia.ToString());
            //------------------------------------------------
            string cmd = "";


            //------------------------------------------------



            cmd = string.Format(
@"
            Select 
                p.grupa7
                from produkty as p 
                where p.prod_on<>0 and p.act_sale<>0
                and isnull((select round(sum(dzz.zddout_ilosc), 3)
                            from[" + dokdok + @"] as dz inner join[" + dokdok + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                            where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0)  
                -isnull((select round(sum(dzz.zddout_ilosc_braki), 3)
                            from[" + dokzwr + @"] as dz inner join[" + dokzwr + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                            inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                where k.[konh_naz_skrot] = '{0}'
                                and dzz.prod_id = p.prod_id
                                and dz.konh_id = k.konh_id
                                and {2}),0) 
                    <> 0",

                   zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia)
                ); 
            // A product counts when the sum of zddout_ilosc on its dokdok lines minus the sum of
            // zddout_ilosc_braki on its dokzwr lines is not zero. Both sums are rounded to 3
            // places and filtered by store short name and by the date condition from zmr.Dat at
            // {2}; 12 issued with 12 shortage gives 0, so the product is left out. {1} receives an
            // empty string that the SQL never uses. Appending group by after the WHERE clause
            // reduces the matching products to one row per grupa7.
            cmd += string.Format(
@" group by grupa7"
                );
            //-------------------------- 
            try
            {

                string[] nazwapol = { "grupa7" };
                

                // The reply has one grupa7 value per group, in the format produced by
                // SQL_Select_ciag_PZ_pusta.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmd, nazwapol);
            }
            catch (Exception e)
            {
                // The exception text goes to the ordinary logger and back to the caller under the
                // ListaGrup prefix.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + e.ToString());
                return "ListaGrup-Błąd:" + e.ToString();
            }
            //--------------------------
        }


        /// <summary>
        /// Builds a per-product report for one store and date range with net issued quantity wyd,
        /// returned quantity zwr and their ratio pc in percent, optionally limited to one grupa7.
        /// </summary>
        [WebMethod]
        public string AZSiZ(
        string user,
        string g,
        string idurzadzenia,

        string sklep_skrot
        , string grupa
        , string oddnia
        , string dodnia
        )
        {

            //------------------------------------------------------ 
            if (dokdok.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "Brak init");
                return "Brak init";
            }
            //------------------------------------------------------
            //------------------------------------------------------ 
            try
            {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "AZSiZ") == false)
                {
                    // Token failure, like every error path in this method, answers with the plain
                    // 'Błąd', with no method name or exception text.
                    return "Błąd";
                }
                //-------------------------

                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:oddnia:" + oddnia);
                // Dates are parsed the same way as in ListaGrup_AZSiZ, but inside the try, so a
                // parse exception is logged and answered with 'Błąd'.
                DateTime ODdnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:ODdnia:" + ODdnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:dodnia:" + dodnia);
                DateTime DOdnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                // The query below computes wyd as sum(zddout_ilosc) on dokdok lines minus
                // sum(zddout_ilosc_braki) on dokzwr lines, zwr as sum(zddout_ilosc −
                // zddout_ilosc_braki) on dokzwr lines, and pc as 100·zwr/wyd, with the case giving
                // 0 when wyd is zero so there is no division by zero. Example: 10 issued, and
                // returns with quantity 5 and shortage 2, give wyd 10−2=8, zwr 5−2=3 and pc
                // 100·3/8=37.5. Each sum is rounded to 3 places and restricted by store short name
                // and the zmr.Dat condition.
                pb1.dologuIU(user, g, idurzadzenia, "AZSiZ:DOdnia:" + DOdnia.ToString());
                //------------------------------------------------
                string cmd = "";


                //------------------------------------------------

                cmd = string.Format(
@"Select 
                        prod_id
                        ,prod_nazwa_id as nazwa
                        ,isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + dokdok + @"] as dz inner join [" + dokdok + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                    where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)  as wyd
                        ,isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) as zwr

                        ,
                        (case when
                        isnull((select round(sum(dzz.zddout_ilosc),3)
                                    from  [" + dokdok + @"] as dz inner join [" + dokdok + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3)
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                            <>0
                        then 
                        100.0*(isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0) 
                        )
                        /(isnull((select round(sum(dzz.zddout_ilosc),3) 
                                    from  [" + dokdok + @"] as dz inner join [" + dokdok + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
                                      where k.[konh_naz_skrot] = '{0}' 
                                      and dzz.prod_id=p.prod_id  
                                      and dz.konh_id=k.konh_id
                                      and {2}),0)
                        -isnull((select round(sum(dzz.zddout_ilosc_braki),3) 
                                    from  [" + dokzwr + @"] as dz inner join [" + dokzwr + @"_zawart] as dzz on dz.ddout_id=dzz.ddout_id
                                    inner join [kontrahenci] as k on dz.konh_id=k.konh_id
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
                                    from[" + dokdok + @"] as dz inner join[" + dokdok + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                        +isnull((select round(sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki), 3)
                                    from[" + dokzwr + @"] as dz inner join[" + dokzwr + @"_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join[kontrahenci] as k on dz.konh_id = k.konh_id
                                      where k.[konh_naz_skrot] = '{0}'
                                      and dzz.prod_id = p.prod_id
                                      and dz.konh_id = k.konh_id
                                      and {2}),0) 
                            <> 0",


                  zmr.ReplaceAmrykany(sklep_skrot), "", zmr.Dat(user, g, idurzadzenia, ODdnia, "Dz.ddout_data_wyst", DOdnia)
                )
                ;
                // An empty grupa keeps all groups; otherwise the filter is appended to the WHERE
                // clause, which at this point ends with the '<> 0' test that keeps products whose
                // issued plus returned quantity is not zero. A null grupa throws at Equals, and
                // the outer catch answers 'Błąd'.
                if (!grupa.Equals("")) { cmd += string.Format(" and grupa7='{0}'", zmr.ReplaceAmrykany(grupa)); }
                // Sorts by the nazwa alias, which is prod_nazwa_id.
                cmd += string.Format(
@" order by nazwa"
                );

                // The labels are listed as nazwa, wyd, zwr, pc, prod_id, which differs from the
                // select order, where prod_id comes first.
                string[] nazwapol = { "nazwa", "wyd", "zwr", "pc", "prod_id" };

                try
                {
                    // Uses the same separators as the other delimited replies in this class.
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, nazwapol, "#", "!@$!");
                    //-----------------------------------------
                }


                catch
                {
                    // This inner catch answers 'Błąd' without logging anything, so query failures
                    // leave no trace here.
                    return "Błąd";
                }
            }
            catch (Exception e)
            {

                // Only exceptions thrown outside the inner try reach this handler, and they are
                // logged before the plain 'Błąd' reply.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:AZSiZ" + e.ToString());
                return "Błąd";
            }

        }

    }
}
