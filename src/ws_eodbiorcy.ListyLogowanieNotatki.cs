/*
 * Serves a client device with lists, menus, per-product daily figures, store notes and equipment
 * records, each returned as a single string. Nearly every method checks the caller's token through
 * pb1.IsTokenOkIU and returns an error reply at once if the check fails. For database work, a
 * method builds the SQL text, with incoming text passed through zmr.ReplaceAmrykany or parsed to a
 * number. It then hands the query and the result column names to a pb1 helper, whose string it
 * returns. Fixed menus are joined with '#' instead. Exceptions are logged through pb1 and turned
 * into an error string, and the login region delegates to zms with the "ActEOdbiorcy" argument.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.Services;


namespace solmevel
{
    /// <summary>
    /// Opis podsumowujący dla ws_eodbiorcy
    /// </summary>
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {
        /// <summary>
        /// Builds one row of daily figures for a product at a store: yesterday's order, delivery
        /// and return, then today's order and delivery. Each figure comes from a correlated
        /// subquery on p.prod_id. A figure is wrapped in isnull(...,'-'), so a day with no matching
        /// rows shows '-', because SUM over no rows is NULL. The replace of '.000000' drops that
        /// literal suffix from the text form, so a six-decimal text such as "5.000000" becomes "5",
        /// while "2.500000" stays unchanged.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie_odp_go(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            try
            {
                // The operation name passed here differs from the method name by the "_go" suffix;
                // a failed check returns "Błąd" without logging anything.
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp"))) { return "Błąd"; }
                string Zam1 = "";
                string Dostawa1 = "";
                // Zam1 holds the delivery total from dok_dd for the previous day; it is inserted
                // as {2}, the "Wczorajsza dostawa" column. Adding 1 to a datetime in SQL Server
                // adds one day, so a document from yesterday, shifted by one day, matches today's
                // year, month and day.
                Zam1 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                where s.[konh_naz_skrot] = '{0}'
                                    and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                    and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                // Dostawa1 is the same dok_dd query without the one-day shift, so it sums today's
                // deliveries; it is inserted as {3}, the "dostawa dziś" column.
                Dostawa1 = string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                where s.[konh_naz_skrot] = '{0}'
                                    and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                    and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                // The placeholders are {0} store short name, {1} product short name, {2} Zam1 and
                // {3} Dostawa1. The two fragments are already formatted, and string.Format does
                // not re-read braces inside arguments. Ordered quantities add the eight columns
                // ilosc1 to ilosc8. The return figure subtracts zddout_ilosc_braki from
                // zddout_ilosc for each line before summing.
                string sql = string.Format(
                    @"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza dostawa:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(dzz.zddout_ilosc-zddout_ilosc_braki),3) as nvarchar),'.000000','')
                                    from  [dok_dz] as dz inner join [dok_dz_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.ddout_data_wyst+1)=year(getdate()) and month(dz.ddout_data_wyst+1)=month(getdate())  and day(dz.ddout_data_wyst+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole4
                        ,'Zamówiono na dziś:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data)=year(getdate()) and month(dz.data)=month(getdate())  and day(dz.data)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole6
                        ,'dostawa dziś:'  +{3} as Pole7
                        ,''   as Pole9
                        ,''   as Pole8
                        FROM produkty as p 
                        where P.[PROD_naz_skrot] = '{1}'
                 ",zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot), Zam1, Dostawa1
                );
                // Names the result columns handed to the helper; there is no Pole5 in this query,
                // and Pole8 and Pole9 are both empty strings.
                string[] nazwypol = { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7", "Pole8", "Pole9" };
                // If the product short name matches no row, the select yields no rows, and the
                // helper decides what that reply looks like.
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie_odp:" + wyjatek.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists the short names of products that have both prod_on and act_sale_sklep non-zero,
        /// ordered by prod_numer_id. No filter here depends on the store.
        /// </summary>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie"))) { return "Błąd"; }

                // The format string has no placeholder, so the formatted argument does not appear
                // in the resulting SQL.
                string sql = string.Format(
                    @"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id",zmr.ReplaceAmrykany(sklep_skrot) );
                string[] nazwypol = { "prod_Naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql,nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_Produkty_skrot_na_sklepie:"+wyjatek.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns a constant two-entry '#'-separated reply whatever arguments are given; nothing
        /// here queries the database.
        /// </summary>
        [WebMethod]
        public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                return "1#2#";
            }
            catch (Exception wyjatek)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:Wypisz_kursy:" + wyjatek.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the main menu as two entries joined by '#', and logs the reply before returning
        /// it.
        /// </summary>
        [WebMethod]
        public string Wypisz_menu1(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_menu1"))) { return "Błąd"; }
                string sql = "WYBIERZ SKLEP"+ "#OBROTY WG SKLEPÓW";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_menu1:" + sql);
                return sql;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_menu1:" + wyjatek.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the document menu as '#'-separated entries in a fixed order. Users whose name,
        /// upper-cased, contains "{ADM}" get one extra entry at the end. For example, a user
        /// "x{adm}" becomes "X{ADM}" and gets the extra entry.
        /// </summary>
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string odbiorca)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow"))) { return "Błąd"; }
                string sql = "";
                sql = "NOTATKI";
                sql = sql + "#NOWA NOTATKA";
                sql = sql + "#SPRZEDAŻ";
                sql = sql + "#ZWROTY";
                sql = sql + "#WYPOSAŻENIE";
                sql = sql + "#ZAMÓWIENIA";
                sql = sql + "#ZADŁUŻENIE";
                sql = sql + "#AZSIZ";
                sql = sql + "#HISTORIA ZAMÓWIEŃ";
                // A null user would throw here, and the catch below would turn that into "Błąd".
                if (user.ToUpper().Contains("{ADM}"))
                {
                    sql = sql + "#AKTUALIZACJA WERSJI";
                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + sql);
                return sql;
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + wyjatek.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists distinct group names from s_grupy that match a products column chosen by the
        /// caller. Tryb decides whether products must also have DOZAM set.
        /// </summary>
        [WebMethod]
        public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam"))) { return "Błąd"; }
                // Pole is concatenated into the SQL as a column name, so it must be non-empty and
                // consist only of letters, digits and '_'. For example, "grupa_1" passes, while
                // "a;b" or "x y" return "Błąd". char.IsLetterOrDigit also accepts non-ASCII
                // letters.
                if (string.IsNullOrEmpty(Pole) || !Pole.All(znak => char.IsLetterOrDigit(znak) || znak == '_')) { return "Błąd"; }
                string sql = "";
                // The comparison is exact and case-sensitive: only "ZAM" adds the DOZAM filter,
                // and any other value uses the broader query. A null Tryb throws and ends in the
                // catch.
                if (Tryb.Equals("ZAM"))
                {
                    sql = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0  order by g.nazwa";
                }
                else              
                {                
                    sql = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 order by g.nazwa";
                }
                string[] nazwypol = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrAsoZam:" + wyjatek.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Lists short names of active contractors whose KartotekaKH is 'ko', sorted by that short
        /// name; the token check here passes no operation name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy_skrot(string user, string g, string idurzadzenia)
        {

            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string sql = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZ_skrot";
                string[] nazwypol = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" + wyjatek.ToString());
                return "Błąd";
            }


        }


        /// <summary>
        /// Same filter as Wypisz_Odbiorcy_skrot, but it returns and sorts by the full name
        /// KONH_NAZWA.
        /// </summary>
        [WebMethod]
        public string Wypisz_Odbiorcy(string user, string g, string idurzadzenia)
        {

            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string sql = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ko' and konh_activ<>0 order by KONH_NAZWA";
                string[] nazwypol = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy:" + wyjatek.ToString());
                return "Błąd";
            }


        }   
        

        /// <summary>
        /// Lists full names of active contractors that have a KONTRAHENCI_parametry row with
        /// ActMagazyn set. The "(select top 1 1 ...)=1" test acts like EXISTS: with no such row,
        /// the subquery is NULL, the comparison is not true, and the contractor is left out.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string sql = "";
                sql = "Select [KONH_NAZWA] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZWA";
                string[] nazwypol = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy:" + wyjatek.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Same supplier filter as Wypisz_Dostawcy, returning and sorting by the short name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Dostawcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string sql = "";
                sql = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] nazwypol = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" + wyjatek.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists short names of active contractors whose KartotekaKH is 'ks', sorted by short name.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string sql = "Select [KONH_naz_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_naz_skrot";
                string[] nazwypol = { "KONH_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy_KONH_naz_skrot:"+wyjatek.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Same store filter as Wypisz_Sklepy_skrot, using the full name KONH_NAZWA.
        /// </summary>
        [WebMethod]
        public string Wypisz_Sklepy(string user, string g, string idurzadzenia)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }
                string sql = "Select [KONH_NAZWA] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZWA";
                string[] nazwypol = { "KONH_NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy:"+wyjatek.ToString());
                return "Błąd";
            }
        }





        /// <summary>
        /// The token check sits before the try, so an exception thrown by the check itself is not
        /// caught by this method's handler.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_Kontrahentow(string user, string g, string idurzadzenia)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia,"Zwroc_List_Kontrahentow"))) { return "Błąd"; }
            try
            {
                string sql = "Select Konh_naz_skrot from KOntrahenci where konh_activ<>0 and (kartotekakh='KO') ORDER BY Konh_naz_skrot ";
                string[] nazwypol = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eOdbiorczy_Zwroc_List_kontrahentow:" + wyjatek.ToString());
                return "Błąd";
            }
        }


        /// <summary>
        /// Lists short names of active contractors that either have KartotekaKH 'KS' or have a
        /// parameters row with jestsklepStacionarny set. The token is checked under the same
        /// operation name as Zwroc_List_Kontrahentow.
        /// </summary>
        [WebMethod]
        public string Zwroc_List_Kontrahentow2(string user, string g, string idurzadzenia)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow"))) { return "Błąd"; }
            try
            {
                string sql = "Select Konh_naz_skrot from KOntrahenci where konh_activ<>0 and (kartotekakh='KS' or (select top 1 1 from Kontrahenci_parametry where Kontrahenci_parametry.konh_id=kontrahenci.konh_id and Kontrahenci_parametry.jestsklepStacionarny<>0)=1)  ORDER BY Konh_naz_skrot";
                string[] nazwypol = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, nazwypol);
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Sklepy:" + wyjatek.ToString());
                return "Błąd";
            }
        }


        #region
        /// <summary>
        /// Delegates straight to zms with the "ActEOdbiorcy" argument; there is no local token
        /// check or exception handling.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEOdbiorcy");
        }
        /// <summary>
        /// Delegates logout to zms with "ActEOdbiorcy", and logs and returns "Błąd" if that call
        /// throws.
        /// </summary>
        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                return zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEOdbiorcy");
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Wyloguj" + wyjatek.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Delegates the credential check to zms; idurzadzenia is not among the arguments passed
        /// on.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko,string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEOdbiorcy");
        }
        /// <summary>
        /// Looks up the USER_ID for a login and password pair and returns the first value the
        /// helper gives back. The token check and the query text are built outside the try, so only
        /// the select and the indexing are covered by the handler.
        /// </summary>
        [WebMethod]
        public string SYS_Zaloguj(string user, string g, string idurzadzenia, string Stanowisko, string Login, string Password)
        {
            if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Błąd"; }

            string sql = string.Format(
                    "Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and haslo='{1}' ", zmr.ReplaceAmrykany(Login), zmr.ReplaceAmrykany(Password)
                );
            try
            {
                string[] nazwypol = { "USER_ID" };
                string[] dane = pb1.SQL_Select(user, g, idurzadzenia, sql, nazwypol);
                return dane[0];
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj" + wyjatek.ToString());
                return "Błąd";
            }
        }
        #endregion



        /// <summary>
        /// Marks a store's open notes as read, then returns them ordered by date and id. The filter
        /// values wiadomosckrotka=-2 and rodzajid=6 are the ones Notatki_Dodaj writes. Notes get
        /// StatusID 3 from Notatki_Ustaw_wykoana, so they drop out of the StatusID=0 filter.
        /// </summary>
        [WebMethod]
        public string Notatki_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // Logs the requested store through the error logger before the token check, so the
                // request is logged even when the check then fails.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:" + sklep_skrot);
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Notatki_Pobierz_liste-Błąd:"; }
                // The update runs before the select, so every note returned has data_odczytu set
                // to the time of this request. If no contractor has that short name, the subquery
                // gives NULL and no row is updated. If more than one contractor has it, SQL Server
                // raises an error, which the catch reports.
                string sqlups = string.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')", zmr.ReplaceAmrykany(sklep_skrot));
                pb1.WykonajUPD(user, g, idurzadzenia, sqlups);
                // Appending ' ' to sys_opis_operacji makes an empty value come back as a single
                // space.
                string sql2 = string.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy", zmr.ReplaceAmrykany(sklep_skrot));
                string[] nazwypol2 = { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };
                // The helper receives the four column names and two separator strings, "#" and
                // "!@$!", used when it builds the reply text.
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql2, nazwypol2, "#", "!@$!");
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + wyjatek.ToString());
                return "Notatki_Pobierz_liste-Błąd:"+wyjatek.ToString();
            }
        }



        /// <summary>
        /// Marks one note done by setting StatusID to 3 and stamping Data_Set_wykonano; after that,
        /// the note no longer matches Notatki_Pobierz_liste.
        /// </summary>
        [WebMethod]
        public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Notatki_UStaw_wykoana-Błąd:"; }
                long idSprawyLiczba;
                // id_sprawy must parse as a long, so only a formatted integer reaches the SQL. For
                // example, "15" becomes 15, while "15a" or an empty string returns the error
                // reply.
                if (!long.TryParse(id_sprawy, out idSprawyLiczba)) { return "Notatki_UStaw_wykoana-Błąd:"; }
                string sqlups = string.Format(@"Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy={0}", idSprawyLiczba);
                pb1.WykonajUPD(user, g, idurzadzenia, sqlups);
                // The reply is "-OK:" whether or not any row had that id, because the result of
                // WykonajUPD is not examined.
                return "Notatki_UStaw_wykoana-OK:";
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + wyjatek.ToString());
                return "Notatki_UStaw_wykoana-Błąd:"+wyjatek.ToString();
            }
        }


        /// <summary>
        /// Inserts a new note for a store addressed to 'Centrala'. It uses wiadomosckrotka -2 and
        /// rodzajid 6, the same values Notatki_Pobierz_liste filters on.
        /// </summary>
        [WebMethod]
        public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)
        {
            try
            {
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Notatki_Dodaj-Błąd:"; }
                // Dane is read as alternating key and value items separated by ":!$!:". For
                // example, "a:!$!:1:!$!:sys_opis_operacji:!$!:tekst" splits into four items, and
                // "tekst" is taken.
                string[] TPole = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
                string sys_opis_operacji = "";
                for (int i = 0; i < TPole.Length; i++)
                {
                    // A later "sys_opis_operacji" key overwrites an earlier one. If that key is
                    // the last item, TPole[i + 1] is out of range and the exception goes to the
                    // catch. A null Dane likewise throws at Split.
                    if (TPole[i].Equals("sys_opis_operacji")) { sys_opis_operacji = zmr.ReplaceAmrykany(TPole[i + 1]); }
                };
                // An unknown store short name gives id_sklepu 0 through isnull.
                // Login_id_powiadomienia_str joins the ids of users with powiadomieniazEmagSklepu
                // set. FOR XML PATH builds ",4,9", STUFF removes the first comma, substring keeps
                // at most 1000 characters, and commas are added at both ends, giving ",4,9,".
                string sqlinsert = string.Format(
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
                            , '{2}'", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka), zmr.ReplaceAmrykany(sys_opis_operacji));
                pb1.WykonajIIN(user, g, idurzadzenia, sqlinsert);
                return "Notatki_Dodaj-OK:";
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + wyjatek.ToString());
                return "Notatki_Dodaj-Błąd:" + wyjatek.ToString();
            }
        }




        /// <summary>
        /// Lists active equipment placements for a store, newest ODDNIA first. The name and
        /// description come from SRODKI_TRWALE rows with the same id. The trailing ' ' makes an
        /// empty description or operation note come back as one space.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // As in Notatki_Pobierz_liste, the request is logged through the error logger
                // before the token check.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:sklep:" + sklep_skrot);
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Wyposazenie_Pobierz_liste-Błąd:"; }
                // The inner derived table picks the store's active placements by joining on
                // KONH_NAZ_SKROT. The outer select only adds the looked-up columns and the
                // ordering.
                string sqlups = string.Format(
                    @"Select 
                        stm.id as IDWyposazenia
                        ,(select top 1 st.nazwa_st from SRODKI_TRWALE as ST where st.id=stm.id) as nazwa 
                        ,(select top 1 st.opis     from SRODKI_TRWALE as ST where st.id=stm.id)+' ' as opis
                        ,isnull(stm.sys_opis_operacji,'')+' ' as sys_opis_operacji from 
                    (select stm_.* from SRODKI_TRWALE_MIEJSCA as stm_ inner join KONTRAHENCI K on stm_.id_sklepu = K.KONH_ID where stm_.active<>0 and K.KONH_NAZ_SKROT='{0}') as stm
                    order by stm.ODDNIA desc
                "
                    , zmr.ReplaceAmrykany(sklep_skrot));
                string[] nazwypol2 = { "IDWyposazenia", "Nazwa", "opis", "sys_opis_operacji" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlups, nazwypol2, "#", "!@$!");
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_liste:" + wyjatek.ToString());
                return "Wyposazenie_Pobierz_liste-Błąd:" + wyjatek.ToString();
            }
        }

        /// <summary>
        /// Returns the full record of one equipment placement: photo, receipt, damage, transfer and
        /// inspection details.
        /// </summary>
        [WebMethod]
        public string Wyposazenie_Pobierz_wg_id(string user, string g, string idurzadzenia, string id)
        {
            try
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:id:" + id);
                if (!(pb1.IsTokenOkIU(user, g, idurzadzenia))) { return "Wyposazenie_Pobierz_wg_id-Błąd:"; }
                long idLiczba;
                // The id must parse as a long, so only a formatted integer is placed into the
                // query.
                if (!long.TryParse(id, out idLiczba)) { return "Wyposazenie_Pobierz_wg_id-Błąd:"; }
                // The row is returned only while the matching SRODKI_TRWALE row has data_zdj_e
                // NULL. If no SRODKI_TRWALE row has that id, the top 1 subquery is also NULL, so
                // the placement is still returned.
                string sqlups = string.Format(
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
                "
                    , idLiczba);
                // These names follow the select's aliases and column names in the same order, and
                // are passed to the helper together with the "#" and "!@$!" separators.
                string[] nazwypol2 = { "IDWyposazenia", "Nazwa", "Opis", "Zdjecie", "ZdjecieNazwa", "DataOtrzymania"
                    , "OpisOtrzymania", "OsobaPrzyjmujaca", "DataStwierdzeniaZniszczenia", "OpisZniszczenia", "OsobaStwierdzajacaZniszczenie"
                    , "TerminZdaniaPrzeniesinia", "DataZdaniaPrzeniesienia", "OpisZdaniaPrzeniesienia", "OsobaWykonujacaZdaniePrzeniesienie"
                    , "TerminPrzegladu", "OsobaWykonujaca", "Aktywny", "sys_opis_operacji" };
                
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sqlups, nazwypol2, "#", "!@$!");
            }
            catch (Exception wyjatek)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wyposazenie_Pobierz_wg_id:" + wyjatek.ToString());
                return "Wyposazenie_Pobierz_wg_id-Błąd:" + wyjatek.ToString();
            }
        }


    }

}
