/*
 * Serves the list, login, store-note, equipment and survey calls of the ws_ekierowca web service.
 * Most methods first call pb1.IsTokenOkIU with user, g and idurzadzenia and return an error string
 * when it is not true. They then build SQL text by concatenation or string.Format and pass it to a
 * pb1 helper (SQL_Select_ciag_PZ_pusta, SQL_SelectStr_pusta, SQL_Select, WykonajUPD or
 * WykonajIIN), whose string they return. Most methods catch exceptions, log them with
 * dologuBłądIU, and return text starting with "Błąd" or a method-specific "-Błąd:" marker instead
 * of raising a SOAP fault. Numeric ids that go into SQL unquoted are checked first with
 * JestLiczba.
 */
namespace solmevel
{
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Text.RegularExpressions;

    public partial class ws_ekierowca : System.Web.Services.WebService
    {
        
        /// <summary>
        /// Returns the constant "1#2#" whatever the arguments are. No query runs and IsTokenOkIU is
        /// not called. Its entries end in "#", the same separator that Wypisz_rodzaje_dokumentow
        /// uses.
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(
            string user, string g
            , string idurzadzenia, string sklep_skrot)
        { try {
            
            string res = "1#2#";

            return res;
            
        } catch (Exception es) { pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_kursy:" + es.ToString()); return "Błąd"; } }

        /// <summary>
        /// Builds the "#"-separated list of document kinds offered to the client. The two pb1.NIP
        /// values below get a five-entry list, and any other NIP gets three entries. A user name
        /// containing "{ADM}" in any letter case adds one more entry at the end. For example, user
        /// "jan{adm}" with another NIP gets "NOTATKI#ZAMÓWIENIA#ZWROTY#AKTUALIZACJA WERSJI".
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(
             string user, string g
            , string idurzadzenia, string odbiorca)
        {try {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow") != true) { return "Błąd"; }
            string res = "";
            // The comparison is exact and case-sensitive. The same two values turn on the
            // delivery-date cut-off rules in mk_Dodaj_zam_pozycje and
            // mk_Dodaj_zam_weryfikacja_daty, so the list and those rules stay in step only if all
            // three places are changed together.
            if(pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                res = "NOTATKI";
                res += "#ZAMÓWIENIA PIEKARNIA";
                res += "#ZAMÓWIENIA CUKIERNIA";
                res += "#ZWROTY PIEKARNIA";
                res += "#ZADŁUŻENIE";
            }
            else
            {
                res = "NOTATKI";
                res += "#ZAMÓWIENIA";
                res += "#ZWROTY";
            }
            // ToUpper makes "{adm}" and "{Adm}" match as well. This line is reached only after the
            // token check passes; if user were null at that point, ToUpper would throw and the
            // catch would return "Błąd".
            if(user.ToUpper().Contains("{ADM}"))
            { res += "#AKTUALIZACJA WERSJI"; }

            // The exact list returned is logged, so the log shows which NIP branch and admin
            // suffix applied.
            pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + res);

            return res;
        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + es.ToString()); return "Błąd"; } }
        /// <summary>
        /// Returns the distinct s_grupy names that appear in the produkty column named by Pole,
        /// limited to products with prod_on non-zero. With Tryb exactly "ZAM" it also requires
        /// DOZAM non-zero. A null Tryb throws at Equals and the catch returns "Błąd".
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(
            string user, string g
            , string idurzadzenia, string Pole, string Tryb)
        {try {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam") != true) { return "Błąd"; }

            // Pole goes into the SQL as a column name, not as a quoted value, so only ASCII
            // letters, digits and underscore are accepted. "grupa7" passes. "grupa 7", "p.x" or an
            // empty string return "Błąd" before any query runs.
            if (string.IsNullOrEmpty(Pole) || !Regex.IsMatch(Pole, "^[A-Za-z0-9_]+$")) { return "Błąd"; }

            string komendastr = "";

            // The match is case-sensitive: "zam" or "Zam" take the wider query without the DOZAM
            // filter.
            if (Tryb.Equals("ZAM"))
            {

                komendastr = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
            }
            else
            {
                komendastr = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 order by g.nazwa";
            }
            string[] pola; 
            // The helper receives column names to read from the result, so "nazwa" must stay equal
            // to the selected column g.nazwa.
            pola = new string[1]; pola[0] = "nazwa";

            string res = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, komendastr, pola);

            return res;
        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrAsoZam:" + es.ToString()); return "Błąd"; } }
        /// <summary>
        /// Returns short names of active customers in kartoteka 'KO' whose kontrahenci_parametry
        /// row has jestsklepStacionarny=0, sorted by name. The inner join leaves out customers that
        /// have no kontrahenci_parametry row at all.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_Kontrahentow(
            string user, string g
            , string idurzadzenia)
        {try {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow") != true) { return "Błąd"; }
            string komendastr = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kp.jestsklepStacionarny=0 ORDER BY k.Konh_naz_skrot";
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, komendastr, new string[] { "Konh_naz_skrot" });
        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + es.ToString()); return "Błąd"; } }
        /// <summary>
        /// Forwards to zms.SYS_ListaUserow with the fixed tag "ActEKierowca". There is no token
        /// check or try block here, so whatever that call returns or throws reaches the client
        /// unchanged.
        /// </summary>
        [WebMethod]
        public string ListaUserow(
            string user, string g
            , string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return zms.SYS_ListaUserow(user, g
            , idurzadzenia, stanowisko, Lokalizacja, "ActEKierowca");
        }
        /// <summary>
        /// Lists user names that are ACTIVE=-1 and LOCKED=0, not empty and not 'Konwersja'. An
        /// ordinary user also needs WebTylko other than -1 and a SymbolOddzialu that is empty, NULL
        /// or equal to Lokalizacja. 'Administrator' skips the branch and WebTylko tests but still
        /// needs ACTIVE=-1 and LOCKED=0, because that OR sits inside the AND chain.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(
            string user, string g
            , string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            if (this.pb1.IsTokenOkIU(user, g, idurzadzenia, "SYS_ListaUserow") != true) { return "Błąd"; }
            // The command is built before the try block, so an exception raised while building it
            // propagates to the caller instead of becoming "Błąd".
            string cmdstr = string.Format(
                "Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' "
                                          + " and ACTIVE=-1 and LOCKED=0 and (((SymbolOddzialu='' or SymbolOddzialu is null or SymbolOddzialu='" + zmr.ReplaceAmrykany(Lokalizacja) + "') and WebTylko<>-1)  or nazwisko_uzytkownika='Administrator') order by nazwisko_uzytkownika"
                );
            try
            {
                string[] kolumny = new string[1]; kolumny[0] = "nazwisko_uzytkownika";
                return this.pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmdstr, kolumny);
            }
            catch (Exception es)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow" + es.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Delegates logout to zms.SYS_Wyloguj_prv with the tag "ActEKierowca". No token check is
        /// made here; an exception is logged and "Błąd" is returned.
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {try {
            return zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEKierowca");
        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Wyloguj" + es.ToString()); return "Błąd"; } }
        /// <summary>
        /// Passes user, g, stanowisko and Password to zms.SYS_CzyLogowanieOk_prv with
        /// "ActEKierowca"; idurzadzenia is not forwarded. The result is returned as is, and there
        /// is no try block, so exceptions propagate.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
        {
            string res = zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEKierowca");

            return res;
        }
        /// <summary>
        /// After the token check, selects the USER_ID of the first row whose nazwisko_uzytkownika
        /// equals Login and whose haslo equals Password, and returns element 0 of the SQL_Select
        /// result.
        /// </summary>
        [WebMethod]
        public string SYS_Zaloguj(
            string user, string g
            , string idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (this.pb1.IsTokenOkIU(user, g, idurzadzenia, "SYS_Zaloguj") != true) { return "Błąd"; }

            string cmdstr = (
                "Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='" + zmr.ReplaceAmrykany(Login) + "' and haslo='" + zmr.ReplaceAmrykany(Password) + "' "
            );
            try
            {
                string[] kolumny = new string[1]; kolumny[0] = "USER_ID";

                // If SQL_Select returns an empty array for a wrong login, indexing [0] throws
                // IndexOutOfRangeException, which the catch turns into "Błąd".
                return this.pb1.SQL_Select(user, g, idurzadzenia, cmdstr, kolumny)[0];
            }
            catch (Exception es)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj" + es.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Runs two statements in a fixed order. First it stamps data_odczytu with the server time
        /// on every open note of the store (StatusID=0, wiadomosckrotka=-2, rodzajid=6). Then it
        /// selects those same notes, ordered by DATA and then id_sprawy. Because the update runs
        /// first, fetching the list is enough to mark the notes as read, even if the client fails
        /// before showing them.
        /// </summary>
        [WebMethod]
        public string Notatki_Pobierz_liste(
            string user, string g
            , string idurzadzenia, string sklep_skrot)
        { try {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Notatki_Pobierz_liste") != true) { return "Notatki_Pobierz_liste-Błąd:"; }

             // Records which store was asked for before any SQL runs.
             pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:"+sklep_skrot);

            // The "= (Select KONH_ID …)" subquery must give at most one row. An unknown short name
            // gives NULL and updates nothing. A short name shared by several customers makes SQL
            // Server reject the statement.
            string cmdupdstr = string.Format(
                "Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() " +
                                        "Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI" +
                                        " WHERE KONH_NAZ_SKROT = '{0}')",
                zmr.ReplaceAmrykany(sklep_skrot)
            );

            pb1.WykonajUPD(user, g, idurzadzenia, cmdupdstr);

            // The inner join and the WHERE filter repeat the update's conditions, so the rows
            // returned are exactly the ones just stamped. Notes whose id_sklepu matches no
            // customer are never listed.
            string cmdstr = string.Format(
                "Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS " +
                "inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID " +
                "where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy",
                zmr.ReplaceAmrykany(sklep_skrot)
            );

            string[] kolumny = new string[4] { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };

            // The output uses "#" and "!@$!" as separators, and the four names in kolumny set
            // which columns are read and in what order. The client must split the text with the
            // same separators.
            string ddd = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmdstr, kolumny, "#", "!@$!");

            return ddd;

            
         } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + es.ToString()); return "Notatki_Pobierz_liste-Błąd:" + es.ToString(); } }

        /// <summary>
        /// Marks one note done by setting StatusID=3 and Data_Set_wykonano to the server time.
        /// Notatki_Pobierz_liste selects only StatusID=0, so the note disappears from the next
        /// list. The reply strings are spelled "UStaw", not like the method name, and clients
        /// compare against these exact literals.
        /// </summary>
        [WebMethod]
        public string Notatki_Ustaw_wykoana(
            string user, string g
            , string idurzadzenia, string id_sprawy)
        {try {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Notatki_Ustaw_wykoana") != true) { return "Notatki_UStaw_wykoana-Błąd:"; }

            // id_sprawy goes into the WHERE clause unquoted, so it must parse as a long. "12" and
            // " 12 " pass; "12a" or an empty string return the error string before any update
            // runs.
            if (!JestLiczba(id_sprawy)) { return "Notatki_UStaw_wykoana-Błąd:"; }

            string cmdupdstr = string.Format(
                "Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy={0}",
                zmr.ReplaceAmrykany(id_sprawy)
            );

            pb1.WykonajUPD(user, g, idurzadzenia, cmdupdstr);

            return "Notatki_UStaw_wykoana-OK:";

        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + es.ToString()); return "Notatki_UStaw_wykoana-Błąd:" + es.ToString(); } }
        /// <summary>
        /// Inserts one note row sent from the store to 'Centrala', using wiadomosckrotka=-2 and
        /// rodzajid=6, the same markers the note list filters on. id_sklepu falls back to 0 when
        /// the short name is unknown, and odkogo stores the short name itself.
        /// </summary>
        [WebMethod]
        public string Notatki_Dodaj(
            string user, string g
            , string idurzadzenia, string sklep_skrot, string notatka, string Dane)
        {try {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Notatki_Dodaj") != true) { return "Notatki_Dodaj-Błąd:"; }

            // Dane is a flat alternating key/value list separated by ":!$!:". For example,
            // "sys_opis_operacji:!$!:abc" splits into ["sys_opis_operacji","abc"]. Only that key
            // is read, and a later occurrence overwrites an earlier one. If the key is the last
            // element, arr1[xx+1] throws and the catch returns the error text.
            string[] arr1 = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);

            string sys_opis_operacji = "";

            for (int xx = 0; xx < arr1.Length; xx++)
            {
                if (arr1[xx].Equals("sys_opis_operacji")) { sys_opis_operacji = zmr.ReplaceAmrykany(arr1[xx + 1]); }
            }

            // {0} is used twice, once for the KONH_ID lookup and once for odkogo.
            // Login_id_powiadomienia_str becomes a comma-wrapped id list. For users 4 and 9 with
            // powiadomieniazEmagSklepu set, FOR XML gives ",4,9", STUFF drops the first comma, and
            // the wrapping gives ",4,9,". When no user has the flag the expression is NULL.
            string cmdstr = string.Format(
                 "insert into  \r\n                    KONTRAHENCI_SPRAWY (\r\n                            id_sklepu\r\n                            ,opis\r\n                            ,odkogo\r\n                            ,dokogo\r\n                            ,wiadomosckrotka\r\n                            ,rodzajid\r\n                            ,data\r\n                            ,Login_id_powiadomienia_str\r\n                            ,sys_opis_operacji) \r\n                    select \r\n                            isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{0}'),0)\r\n                            ,'{1}'\r\n                            ,'{0}'\r\n                            ,'Centrala'\r\n                            ,-2\r\n                            ,6\r\n                            ,getdate()\r\n                            ,','+substring(STUFF((SELECT ',' + cast(user_id as nvarchar) From uzytkownicy as t2 where  powiadomieniazEmagSklepu<>0 FOR XML PATH('')), 1, 1, ''), 1, 1000)+','\r\n                            , '{2}'", 
                zmr.ReplaceAmrykany(sklep_skrot),
                zmr.ReplaceAmrykany(notatka), zmr.ReplaceAmrykany(sys_opis_operacji)
            );

            pb1.WykonajIIN(user, g, idurzadzenia, cmdstr);

            return "Notatki_Dodaj-OK:";

        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + es.ToString()); return "Notatki_Dodaj-Błąd:" + es.ToString(); } }

        /// <summary>
        /// Lists the store's active equipment placements (active&lt;&gt;0), newest ODDNIA first.
        /// The name and description come from SRODKI_TRWALE through correlated subqueries on the
        /// same id. The log call runs before the token check, so it is written even when the check
        /// fails.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(
            string user, string g
            , string idurzadzenia, string sklep_skrot)
        {try {

            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wyposazenie_Pobierz_liste") != true) { return "Wyposazenie_Pobierz_liste-Błąd:"; }

            // The derived table stm applies the store and active filters, so the outer select only
            // reads that store's rows. isnull turns a NULL sys_opis_operacji into a single space.
            string cmdstr = string.Format(
                "Select " +
                        "stm.id as IDWyposazenia" +
                        ",(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa " +
                        ",(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis" +
                        ",isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from " +
                    "(select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ " +
                    " inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID " +
                    " where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm" +
                    " order by stm.ODDNIA desc"
                ,
                zmr.ReplaceAmrykany(sklep_skrot)
            );

            // These four names must match the select aliases and the order in which the client
            // reads the fields.
            string[] kolumny = new string[4] { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };

            string ddd = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmdstr, kolumny, "#", "!@$!");

            return ddd;

        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + es.ToString()); return "Wyposazenie_Pobierz_liste-Błąd:" + es.ToString(); } }
        /// <summary>
        /// Returns full details for one equipment id, including the picture column IMGD3 as Zdjecie
        /// and IMGD_PATH as ZdjecieNazwa. All placements with that id are returned, newest ODDNIA
        /// first. A row is returned only when the scalar subquery on data_zdj_e is NULL, which also
        /// holds when no SRODKI_TRWALE row exists for the id.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(
            string user, string g
            , string idurzadzenia, string id)
        {try {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wyposazenie_Pobierz_wg_id") != true) { return "Wyposazenie_Pobierz_wg_id-Błąd:"; }

            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:" + id);

            // id is placed unquoted in "stm.id={0}", so non-numeric input returns the error string
            // before any query runs.
            if (!JestLiczba(id)) { return "Wyposazenie_Pobierz_wg_id-Błąd:"; }

            string cmdstr = string.Format(
                "Select " +
                        "stm.id as IDWyposazenia" +
                        ",(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa " +
                        ",(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis" +

                        ",stm.IMGD3  as Zdjecie" +
                        ",stm.IMGD_PATH as ZdjecieNazwa" +
                        
                        ",stm.DataOtrzymania" +
                        ",stm.OpisOtrzymania" +
                        ",stm.OsobaPrzyjmujaca" +

                        ",stm.DataStwierdzeniaZniszczenia" +
                        ",stm.OpisZniszczenia" +
                        ",stm.OsobaStwierdzajacaZniszczenie" +

                        ",stm.TerminZdaniaPrzeniesinia" +
                        ",stm.DataZdaniaPrzeniesienia" +
                        ",stm.OpisZdaniaPrzeniesienia" +
                        ",stm.OsobaWykonujacaZdaniePrzeniesienie" +

                        ",stm.TerminPrzegladu" +
                        ",stm.OsobaWykonujaca" +
                        ",stm.active as Aktywny"+
                        ",stm.sys_opis_operacji+' ' as sys_opis_operacji" +

                    " from SRODKI_TRWALE_MIEJSCA as stm" +
                    " where stm.id={0} " +
                        "and (select top 1 st.data_zdj_e  from SRODKI_TRWALE as ST where st.id=stm.id) is null" +
                    " order by ODDNIA desc", 
                zmr.ReplaceAmrykany(id)
            );

            // Nineteen names, one per selected alias, in the order the client expects the fields
            // of each row.
            string[] kolumny = new string[19] { "IDWyposazenia", "Nazwa", "Opis"
                , "Zdjecie", "ZdjecieNazwa"
                , "DataOtrzymania", "OpisOtrzymania", "OsobaPrzyjmujaca"
                , "DataStwierdzeniaZniszczenia", "OpisZniszczenia", "OsobaStwierdzajacaZniszczenie"
                ,"TerminZdaniaPrzeniesinia", "DataZdaniaPrzeniesienia","OpisZdaniaPrzeniesienia", "OsobaWykonujacaZdaniePrzeniesienie"
                ,"TerminPrzegladu", "OsobaWykonujaca","Aktywny", "sys_opis_operacji" };

            string ddd = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmdstr, kolumny, "#", "!@$!");

            return ddd;

        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + es.ToString()); return "Wyposazenie_Pobierz_wg_id-Błąd:" + es.ToString(); } }
        /// <summary>
        /// Creates or edits equipment. An empty ID creates a srodki_trwale row and then a placement
        /// at sklep_skrot. A numeric ID updates Nazwa_st and Opis and then the placement fields
        /// sent in Dane. Success returns "Wyposazenie_Dodaj -OK:", with a space before the dash. A
        /// null ID or Dane throws and the catch returns the error text.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Dodaj(
            string user, string g
            , string idurzadzenia, string sklep_skrot, string ID, string Nazwa, string Opis, string Dane)
        {try {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wyposazenie_Dodaj") != true) { return "Wyposazenie_Dodaj-Błąd:"; }

            pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:id:" + ID);
            pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Nazwa:" + Nazwa);
            pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Opis:" + Opis);            
            pb1.dologuBłądIU(user, g, idurzadzenia, ":Wyposazenie_Dodaj:Dane:" + Dane);

            // Each recognised key in Dane adds three fragments, each starting with a comma: a
            // column for the insert, a quoted value, and a column='value' pair for the update. For
            // example, "OpisOtrzymania:!$!:nowy" gives ",OpisOtrzymania ", ",'nowy'" and
            // ",OpisOtrzymania='nowy'". Zdjecie and ZdjecieNazwa map to IMGD3 and IMGD_PATH.
            // Unknown keys are ignored, and a repeated key is appended twice.
            string[] arr1 = Dane.Split( new string[] { ":!$!:" }, StringSplitOptions.None);

            string kfields = "";
            string kvalues = "";
            string kupdates = "";

            for (int xx = 0; xx < arr1.Length; xx++)
            {
                if (arr1[xx].Equals("sys_opis_operacji")) 
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",sys_opis_operacji ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",sys_opis_operacji='{0}'", kval);
                }
                if (arr1[xx].Equals("DataOtrzymania"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",DataOtrzymania ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",DataOtrzymania='{0}'", kval);
                }
                if (arr1[xx].Equals("OpisOtrzymania"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OpisOtrzymania ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OpisOtrzymania='{0}'", kval);
                }
                if (arr1[xx].Equals("OsobaPrzyjmujaca"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OsobaPrzyjmujaca ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OsobaPrzyjmujaca='{0}'", kval);
                }
                if (arr1[xx].Equals("Zdjecie"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",IMGD3 ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",IMGD3='{0}'", kval);
                }
                if (arr1[xx].Equals("ZdjecieNazwa"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",IMGD_PATH ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",IMGD_PATH='{0}'", kval);
                }
                if (arr1[xx].Equals("DataStwierdzeniaZniszczenia"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",DataStwierdzeniaZniszczenia ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",DataStwierdzeniaZniszczenia='{0}'", kval);
                }
                if (arr1[xx].Equals("OpisZniszczenia"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OpisZniszczenia ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OpisZniszczenia='{0}'", kval);
                }                
                if (arr1[xx].Equals("OsobaStwierdzajacaZniszczenie"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OsobaStwierdzajacaZniszczenie ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OsobaStwierdzajacaZniszczenie='{0}'", kval);
                }
                if (arr1[xx].Equals("TerminZdaniaPrzeniesinia"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",TerminZdaniaPrzeniesinia ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",TerminZdaniaPrzeniesinia='{0}'", kval);
                }
                if (arr1[xx].Equals("DataZdaniaPrzeniesienia"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",DataZdaniaPrzeniesienia ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",DataZdaniaPrzeniesienia='{0}'", kval);
                }
                if (arr1[xx].Equals("OpisZdaniaPrzeniesienia"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OpisZdaniaPrzeniesienia ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OpisZdaniaPrzeniesienia='{0}'", kval);
                }
                if (arr1[xx].Equals("OsobaWykonujacaZdaniePrzeniesienie"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OsobaWykonujacaZdaniePrzeniesienie ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OsobaWykonujacaZdaniePrzeniesienie='{0}'", kval);
                }
                if (arr1[xx].Equals("TerminPrzegladu"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",TerminPrzegladu ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",TerminPrzegladu='{0}'", kval);
                }
                if (arr1[xx].Equals("OsobaWykonujaca"))
                {
                    string kval = zmr.ReplaceAmrykany(arr1[xx + 1]);
                    kfields += ",OsobaWykonujaca ";
                    kvalues += string.Format(",'{0}'", kval);
                    kupdates += string.Format(",OsobaWykonujaca='{0}'", kval);
                }
            }

           // Trim makes an ID of only spaces count as empty, so it takes the create path.
           if (ID.ToString().Trim().Equals(""))
            {
                
                //INSERT DO TABELI SRODKI_TRWALE
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:1");
                // The master srodki_trwale row is inserted first because the placement row needs
                // its id.
                string cmdstr = string.Format(
                    "insert into  " +
                        "srodki_trwale (Nazwa_st,Opis,RODZDOK,data_n,data_wpr_e) " +
                        "values('{0}','{1}',303,getdate(),getdate())",
                    zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis)
                                        );
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2");
                // Only the exact result "wykonano" counts as success; any other result returns the
                // error string and no placement is written.
                if (pb1.WykonajIIN(user, g, idurzadzenia, cmdstr).Equals("wykonano"))
                {
                    // The new id is read back by matching Nazwa, Opis and RODZDOK=303 and taking
                    // the highest id. Several items with the same name and description all match,
                    // and the largest id is used.
                    string cmdstrsth = string.Format(@"SELECT top 1 id FROM srodki_trwale where Nazwa_st='{0}' and Opis='{1}' and RODZDOK=303 order by id desc", zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis));
                    string[] kolumny = new string[1] { "id" };

                    string[] sth = pb1.SQL_Select(user, g, idurzadzenia, cmdstrsth, kolumny);

                    try
                    {
                        // If the read-back finds no row, sth[0] throws, and the method logs code
                        // 1028a and returns the error text.
                        ID = sth[0];
                    }
                    catch (Exception es)
                    {        
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1028a):" + es.ToString());
                        return "Wyposazenie_Dodaj-Błąd:" + es.ToString();
                    }
                }
                else { return "Wyposazenie_Dodaj-Błąd:"; }

                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:2:id:" + ID);

                // When Dane has no DataOtrzymania, the placement gets the server's getdate() as
                // the receipt date. The test looks for the ",DataOtrzymania" fragment added by the
                // loop.
                if(!kfields.Contains(",DataOtrzymania")) 
                {
                    kfields += ",DataOtrzymania ";
                    kvalues += string.Format(",getdate()",kvalues);
                }

                //INSERT DO TABELI SRODKI_TRWALE_MIEJSCA
                cmdstr = string.Format(
                    "insert into  " +
                        "SRODKI_TRWALE_MIEJSCA (id,id_sklepu,ODDNIA" +
                        "," +
                        " active" +
                        "{2}" +
                        ") values (" +
                        " {0},isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{1}'),0),getdate()" +
                        ",-1" +
                        "{3}" +
                        
                        ")",
                    zmr.ReplaceAmrykany(ID), zmr.ReplaceAmrykany(sklep_skrot), kfields, kvalues
                );
                

                // If this second insert fails, the method returns the error string, and the
                // srodki_trwale row inserted above is left in place.
                if (!pb1.WykonajIIN(user, g, idurzadzenia, cmdstr).Equals("wykonano")) { return "Wyposazenie_Dodaj-Błąd:"; }
            }
           else
            {
                //UPDATE DO TABELI SRODKI_TRWALE
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:3:"+ID);
                // On the edit path ID goes into the WHERE clause unquoted, so it must parse as a
                // long.
                if (!JestLiczba(ID)) { return "Wyposazenie_Dodaj-Błąd:"; }
                string cmdstr = string.Format(
                    "update t set " +
                            "Nazwa_st='{0}' " +
                            ", Opis='{1}'" +
                            "from srodki_trwale as t where t.id={2}",
                    zmr.ReplaceAmrykany(Nazwa), zmr.ReplaceAmrykany(Opis), zmr.ReplaceAmrykany(ID)
                );
                pb1.WykonajUPD(user, g, idurzadzenia, cmdstr);
                // Substring(1) drops the leading comma. For example,
                // ",OpisOtrzymania='nowy',TerminPrzegladu='x'" becomes
                // "OpisOtrzymania='nowy',TerminPrzegladu='x'". Every placement row with that id is
                // updated. If Dane had no recognised key, only srodki_trwale changes.
                if (!kupdates.Equals(""))
                {
                    cmdstr = string.Format(
                        "update t set {0} from srodki_trwale_miejsca as t where t.id={1}",
                        kupdates.Substring(1),zmr.ReplaceAmrykany(ID)
                    );
                    pb1.WykonajUPD(user, g, idurzadzenia, cmdstr);

                }
            }

            return "Wyposazenie_Dodaj -OK:";

        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Dodaj:" + es.ToString()); return "Wyposazenie_Dodaj-Błąd:" + es.ToString(); } }
        /// <summary>
        /// Lists the active questions of s_ankiety_skl ordered by id_pytania. Each question comes
        /// with the store's answer given on today's date, or NULL if there is none.
        /// </summary>
        [WebMethod]
        public string ankieta_skl_lista(
            string user, string g
            , string idurzadzenia, string sklep_skrot)
        {try {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ankieta_skl_lista") != true) { return "ankieta_skl_lista-Błąd:"; }

            // Year, month and day come from DateTime.Today on the web server and are compared
            // separately, so the time of day in ddout_data_wyst is ignored. An unknown store short
            // name looks for konh_id 0. When several answers exist, TOP 1 without ORDER BY returns
            // any one of them.
            string commandstr = string.Format(
                "Select id_pytania,Pytanie,typ\r\n                " +
                ",(select top 1 odpowiedz \r\n" +
                        "from dok_ans inner join dok_ans_zawart on dok_ans.ddout_id=dok_ans_zawart.ddout_id \r\n                " +
                        "where  s_ankiety_skl.id_pytania=dok_ans_zawart.id_pytania \r\n                " +
                                "and  year(dok_ans.ddout_data_wyst)={1} and month(dok_ans.ddout_data_wyst)={2} and day(dok_ans.ddout_data_wyst)={3} \r\n                " +
                                "and dok_ans.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) \r\n                " +
                ") as odpowiedz\r\n" +
                "from s_ankiety_skl \r\n" +
                "where active<>0 order by id_pytania", zmr.ReplaceAmrykany(sklep_skrot)
                , DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

            string[] kolumny = new string[4] { "id_pytania", "Pytanie", "typ", "odpowiedz" };

            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, commandstr, kolumny);

        } catch (Exception es) { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:CheckLista_Lista:" + es.ToString()); return "ankieta_skl_lista-Błąd:" + es.ToString(); } }

        /// <summary>
        /// Returns the grupa7 values of products with both ACT_SALE and prod_on non-zero. GROUP BY
        /// leaves one row per value, and the helper joins them into the reply. A failed token check
        /// returns "ListaGrup-Błąd:".
        /// </summary>
        [WebMethod]
        public string ListaGrup(string user, string g, string idurzadzenia)
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup") != true) { return "ListaGrup-Błąd:"; }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup");

            string cmdstr = "";
            cmdstr = string.Format(
                "\r\n            Select " +
                "grupa7\r\n				" +
                "from produkty " +
                "where ACT_SALE<>0 " +
                    "and prod_on <>0 " +
                    "group by grupa7"
                
                );
            try
            {
                string[] kolumny = new string[1]; kolumny[0] = "grupa7";
                return this.pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmdstr, kolumny);
            }
            catch (Exception es)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "ListaGrup-Błąd:" + es.ToString());
                return "ListaGrup-Błąd:" + es.ToString();
            }
        }

        /// <summary>
        /// Returns true when the trimmed text parses as Int64 with default integer parsing. A
        /// leading sign is allowed, so "-5" and " 42 " pass. null, "", "4.2", "1e3" and numbers
        /// outside the long range return false.
        /// </summary>
        private static bool JestLiczba(string wartosc)
        {
            long liczba;
            return wartosc != null && long.TryParse(wartosc.Trim(), out liczba);
        }
    }
}
