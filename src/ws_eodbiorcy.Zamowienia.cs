/*
 * Exposes the order-related SOAP web methods of the ws_eodbiorcy service for mobile clients:
 * listing orders and their lines, checking whether an order or template exists, and creating order
 * headers. Every order method checks the caller with pb1.IsTokenOkIU first, then builds T-SQL text
 * with string.Format from inputs passed through zmr.ReplaceAmrykany or TylkoLiczba, and runs it
 * through pb1. Date and product-group filters come as SQL fragments from zmr.Dat and
 * zms.SYS_WAR_grpr and are placed into the WHERE clauses. The three mk_Dodaj_zam variants share
 * one order of steps: look for an existing order, insert a new header only if none was found, then
 * read back the highest ZAM_ID of the store as the new id. Failures come back as the string "Błąd"
 * or an empty string rather than as exceptions, so callers must check the returned text.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Globalization;

namespace solmevel
{
    public partial class ws_eodbiorcy : System.Web.Services.WebService
    {



        /// <summary>
        /// Passes all three arguments straight to zms.SYS_rodzaj_z_ID_urzadzenia and returns its
        /// text unchanged. This method has no try/catch of its own, so an exception from that call
        /// reaches the client as a SOAP fault.
        /// </summary>
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }

        /// <summary>
        /// Metoda wyciąga bierzącą wersję
        /// </summary>
        /// <param name="user">login</param>
        /// <param name="g">nazwa bazy</param>
        /// <param name="idurzadzenia">identyfikator urządzenia</param>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            // As in SYS_rodzaj_z_ID_urzadzenia, the result of zms comes back as is, and an
            // exception is not caught here but becomes a SOAP fault.
            return zms.SYS_Wersja( user,  g,  idurzadzenia);
        }

         /// <summary>
         /// Returns up to 20 orders of one store, newest first, whose D.DATA passes the date
         /// condition zmr.Dat builds from the range oddnia..dodnia. Both dates arrive as text and
         /// are parsed by zmr.ToDateTimeMMDDYYYY.
         /// </summary>
         [WebMethod]
        public string Zamowienia_Lista_Dta(string user, string g, string idurzadzenia,
           string sklep_skrot,string oddnia,string dodnia)
       {
           try
           {
               // The token check runs before any logging, so a rejected call writes nothing to the
               // log and returns "Błąd".
               if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta"))
               { return "Błąd"; }

               pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta");

               // The raw date text and the parsed value are both written through dologuBłądIU, so
               // a date the client sent in an unexpected layout can be traced. If parsing throws,
               // the catch below returns "Błąd".
               pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:oddnia:" + oddnia);
               System.DateTime datOD = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
               pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:ODdnia:" + datOD.ToString());

               pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:dodnia:" + dodnia);
               System.DateTime datDo = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
               pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_Dta:DOdnia:" + datDo.ToString());

               // The store is found by KONH_NAZ_SKROT. When no contractor matches, isnull turns
               // the subquery into 0, so the filter becomes konh_id = 0 and returns only orders
               // stored with that id, usually none. TOP 20 together with order by d.data desc
               // keeps the 20 most recent orders.
               string sw = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
                   zmr.ReplaceAmrykany(sklep_skrot),
                   zmr.Dat(user, g, idurzadzenia, datOD, "D.DATA", datDo)
                   );
               // These names must match the SELECT aliases zam_id and data, because
               // SQL_SelectStr_pusta is given the same list and separators in every list method of
               // this class.
               string[] Nazwy = { "zam_id", "data" };
               return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sw, Nazwy, "#", "!@$!");
           }
           catch (Exception e)
           {
               // The exception is logged with dologuIU, not the error variant used elsewhere, and
               // the client gets only "Błąd".
               pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_Dta:" + e.ToString());
               return "Błąd";
           }
       }

         /// <summary>
         /// Same query as Zamowienia_Lista_Dta, but with a fixed window instead of client dates.
         /// The range runs from today minus 250 days up to today, so an order dated 251 days ago is
         /// left out. There is no entry logging here.
         /// </summary>
         [WebMethod]
         public string Zamowienia_Lista(string user, string g, string idurzadzenia,
            string sklep_skrot)
         {
             try
             {
                 if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista"))
                 { return "Błąd"; }

                 string sw = string.Format(@"SELECT TOP 20
                        d.zam_id,d.data FROM dok_zam as d  
                        where 
                            d.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            and {1}                            
                        order by d.data desc",
                     zmr.ReplaceAmrykany(sklep_skrot),
                     zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(-250), "D.DATA", System.DateTime.Today)
                     );
                 string[] Nazwy = { "zam_id", "data" };
                 return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sw, Nazwy, "#", "!@$!");
             }
             catch (Exception e)
             {
                 pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista:" + e.ToString());
                 return "Błąd";
             }
         }

         /// <summary>
         /// Returns a blank order form for one day. It lists every product that is switched on,
         /// enabled for the mobile shop and passes the zmi.CzyProdukujemyStrSW test for that day.
         /// </summary>
         [WebMethod]
         public string Zamowienia_Lista_pozycje_dta(string user, string g, string idurzadzenia,
         string sklep_skrot, string dzien)
         {
             try
             {
                 if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta"))
                 { return "Błąd"; }

                 pb1.dologuIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta");

                 pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:oddnia:" + dzien);
                 // The day is parsed the same way as oddnia in Zamowienia_Lista_Dta. Text that
                 // cannot be parsed throws, and the catch returns "Błąd".
                 System.DateTime datOD = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                 pb1.dologuBłądIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje_dta:ODdnia:" + dzien.ToString());

                 // The columns have the same aliases as in Zamowienia_Lista_pozycje, so a blank
                 // form and a saved order come back in the same shape. Here id_poz is 0 and the
                 // quantity, sys_op and opis fields are empty strings. The fragment from
                 // CzyProdukujemyStrSW is compared with 0 for the products table alias p, and rows
                 // are sorted by prod_numer_id.
                 string sw = string.Format(@"SELECT 
                        p.prod_id
                        ,0 as id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,'' as ilosc1
                        ,'' as ilosc2
                        ,'' as sys_op
                        ,'' as opis
                        from produkty as p where 
                        p.prod_on<> 0 
                        and p.ACT_mobile_sklep<> 0 
                        and {1}=0
                        order by p.prod_numer_id",
                    zmr.ReplaceAmrykany(sklep_skrot),
                     zmi.CzyProdukujemyStrSW(user, g, idurzadzenia, datOD, "p")
                    );
                 // This list must stay in step with the one in Zamowienia_Lista_pozycje, because
                 // both return the same row layout.
                 string[] Nazwy = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                 return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sw, Nazwy, "#", "!@$!");
             }
             catch (Exception e)
             {
                 pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + e.ToString());
                 return "Błąd";
             }
         }

         /// <summary>
         /// Returns the lines of one saved order, but only when that order belongs to the store
         /// named by sklep_skrot. Otherwise the inner joins and the where clause return no rows.
         /// </summary>
         [WebMethod]
         public string Zamowienia_Lista_pozycje(string user, string g, string idurzadzenia,
            string sklep_skrot, string zam_id)
         {
             try
             {
                 if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zamowienia_Lista_pozycje"))
                 { return "Błąd"; }

                 // Quantities are rounded to 3 places and cast to text, and a trailing ".000000"
                 // is removed, so 5.000000 becomes 5 while 2.500000 keeps its zeros. opis is the
                 // first TEKST1 in dok_zam_komentarze that matches the order, product and
                 // position, or NULL when there is none.
                 string sw = string.Format(@"SELECT 
                        dzz.prod_id
                        ,dzz.id_poz
                        ,p.prod_naz_skrot+' '+p.prod_nazwa_id AS prod_naz_skrot
                        ,replace(cast(round((dzz.ilosc1),3) as nvarchar),'.000000','') as ilosc1
                        ,replace(cast(round((dzz.ilosc2),3) as nvarchar),'.000000','') as ilosc2
                        ,'' as sys_op
                        ,(select top 1 TEKST1 from [dok_zam_komentarze] as dzk where dzk.zam_id=dzz.zam_id and dzk.prod_id=dzz.prod_id  and dzk.id_Poz=dzz.id_Poz ) as opis
                        from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                        inner join kontrahenci as s on dz.konh_id = s.konh_id 
                        inner join produkty as p on dzz.prod_id=p.prod_id
                        where s.[konh_naz_skrot] = '{0}' 
                        and dz.zam_id={1}
                        and dzz.prod_id=p.prod_id
                        order by p.prod_naz_skrot",
                    zmr.ReplaceAmrykany(sklep_skrot),
                    TylkoLiczba(zam_id)
                    );
                 string[] Nazwy = { "prod_id", "id_poz", "prod_naz_skrot", "ilosc1", "ilosc2", "opis", "sys_op" };
                 return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sw, Nazwy, "#", "!@$!");
             }
             catch (Exception e)
             {
                 pb1.dologuIU(user, g, idurzadzenia, "Błąd:Zamowienia_Lista_pozycje:" + e.ToString());
                 return "Błąd";
             }
         }

        /// <summary>
        /// Returns "ok" when an active order template exists for the store on the weekday-like
        /// value zmi.Conver_Szablony gives for today plus dniZam, for the given holiday flag and
        /// product group. Otherwise it returns an empty string.
        /// </summary>
        [WebMethod]
        public string jest_Szablon(string user, string g, string idurzadzenia,
        string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            // This check sits outside the try, so an exception thrown by IsTokenOkIU itself is not
            // caught by this method.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_Szablon")) { return "Błąd"; }
            try
            {
                int dniD = 0;
                // dniZam is a day offset from today. For example, "1" checks tomorrow and "0"
                // checks today.
                dniD = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Sklep_skr);

                // stT2 is the product-group condition for column dz.ID_GRPROD. It is added as {4}
                // after the other conditions, so it has to supply its own leading connector.
                string stT2 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD",
                    zmr.ReplaceAmrykany(GrupaProd));
                string sw = "";


                // The template must match the store's contractor id and the template kind stored
                // for it in kontrahenci_parametry. Both fall back to 0 through isnull when no row
                // is found. dz.dzien is compared as quoted text with the Conver_Szablony result.
                sw = string.Format(
                       @"SELECT top 1 'ok' as ok
                    from dok_zam_szablony as dz
                    where dz.czyswiateczne = {5}
                    and dz.dzien = '{2}'
                    and dz.ACTIVE <> 0
                    and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                    and dz.id_rodzaju_szablonu = isnull((select top 1 kp.id_rodzaju_szablonu from kontrahenci_parametry as kp where kp.konh_id = dz.konh_id), 0)
                    {4}
                    ",
                    zmr.ReplaceAmrykany(Sklep_skr),

                    "",
                    zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniD), "0"),

                    "",
                    stT2,
                    TylkoLiczba(czyswiateczne)
                   );
                string[] Kol = { "ok" };
                string[] Dane = pb1.SQL_Select(user, g, idurzadzenia, sw, Kol);
                // If Dane has no element, Dane[0] throws IndexOutOfRangeException. The inner catch
                // then logs it and returns an empty string, which means "no template" to the
                // caller.
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "jest_Szablon:" + Dane[0]);
                    if (!Dane[0].Equals("")) { return Dane[0]; }
                    return "";
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_Szablon:" + e.ToString());
                    return "";
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_Szablon:" + e.ToString());
                return "";
            }
        }


        /// <summary>
        /// Returns the zam_id of an order already saved for the store on today plus dniZam, with
        /// the same product group and holiday flag. It returns an empty string when there is none
        /// or on any error, and "Błąd" only when the token is rejected.
        /// </summary>
        [WebMethod]
        public string jest_zam(string user, string g, string idurzadzenia,
        string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "jest_zam")){ return "Błąd"; }
            try
            {
                int dniD = 0;
                dniD = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Sklep_skr);

                string stT2 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD",
                    zmr.ReplaceAmrykany(GrupaProd));
                string sw = "";
                

                // zmr.Dat is given the same start and end date, which limits Dz.data to that one
                // day. TylkoLiczba turns a non-numeric czyswiateczne into 0.
                sw = string.Format(
                       @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ",
                    zmr.ReplaceAmrykany(Sklep_skr),

                    stT2,
                    zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniD), "Dz.data", System.DateTime.Today.AddDays(dniD)),

                    TylkoLiczba(czyswiateczne)
                   );
                string[] Kol = { "zam_id" };
                string[] Dane = pb1.SQL_Select(user, g, idurzadzenia, sw, Kol);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "jest_zam:" + Dane[0]);  
                    if (!Dane[0].Equals("")) { return Dane[0]; }
                    return "";
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:jest_zam:" + e.ToString());
                    return "";
                }

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:jest_zam:" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Creates an order header for the store on today plus dniZam, or returns the id of the
        /// matching order if one already exists. A new order also gets a row in dok_zam_kierowcy.
        /// It returns the order id, "Błąd", or the text WykonajIIN_pusta returned when the insert
        /// did not report "wykonano".
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam(string user, string g, string idurzadzenia,
        string Sklep_skr, string GrupaProd, string Status, string dniZam, string czyswiateczne)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam")){ return "Błąd"; }
            try
            {
                int dniD = 0;
                dniD = zmr.varlong(dniZam);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);

                string stT2 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD",
                    zmr.ReplaceAmrykany(GrupaProd));
                string sw = "";

                // This is the same existence query as in jest_zam, so calling this method again
                // for the same store, day, group and flag returns the first order instead of
                // adding a second one.
                sw = string.Format(
                       @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ",
                    zmr.ReplaceAmrykany(Sklep_skr),

                    stT2,
                    zmr.Dat(user, g, idurzadzenia, System.DateTime.Today.AddDays(dniD), "Dz.data", System.DateTime.Today.AddDays(dniD)),

                    TylkoLiczba(czyswiateczne)
                   );
                string[] Kol = { "zam_id" };
                string[] Dane = pb1.SQL_Select(user, g, idurzadzenia, sw, Kol);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + Dane[0]);  
                    if (!Dane[0].Equals("")) { return Dane[0]; }
                }
                catch (Exception e)
                {
                    // A failed read is only logged, and the method goes on to insert a new order.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }
                // stkond holds the driver id found below. It stays an empty string when no row is
                // found, and TylkoLiczba later turns that into 0.
                string stkond = "";
                // Takes kier_id1 from the store's driver assignments that have an empty SZABLON,
                // wyjazd 0 and the same product-group condition.
                sw = string.Format(
                              @"SELECT top 1 kier_id1 
                                    FROM kontrahenci_kierowcy as dz  
                                    where dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    and dz.SZABLON=''
                                    and dz.wyjazd=0
                                    {1}
                                    ",
                              zmr.ReplaceAmrykany(Sklep_skr),
                              stT2
                              );
                string[] KolK = { "kier_id1" };
                string[] DaneK = pb1.SQL_Select(user, g, idurzadzenia, sw, KolK);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + stkond);
                    stkond = DaneK[0];
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                }

                string stT = "";
                // The new header is dated DATEADD(day, dniD, getdate()) on the database clock,
                // with STATUS_ID 1. ID_GRPROD is looked up by Grupa_w_Zam, falling back to 0. tryb
                // is 3 when the contractor has DOKRODZ_ID 4 and 1 otherwise, because select top 1
                // 3 returns NULL when no row exists. ZRODLO_IMPORTU is written as quoted text, for
                // example 'DZ1:user:u1urz:A1' for user u1 on device A1.
                stT = string.Format(
                              @"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                DATEADD(day, {2}, getdate())
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )",
                              zmr.ReplaceAmrykany(Sklep_skr),
                              zmr.ReplaceAmrykany(Status),
                              dniD,
                              zmr.ReplaceAmrykany(GrupaProd),
                              TylkoLiczba(czyswiateczne),
                              "'DZ1:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'"
                              );
                string os = pb1.WykonajIIN_pusta(user, g, idurzadzenia, stT);
                // Only the exact text "wykonano" counts as success. Any other result is returned
                // to the client unchanged at the end of the method.
                if (os.Equals("wykonano"))
                {
                    // Reads back the highest ZAM_ID for this store within the product-group
                    // condition and uses it as the id of the row just inserted. The date is not
                    // part of this filter.
                    string sw2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    sw2 = sw2 + stT2;
                    sw2 += string.Format(@"order by ZAM_ID desc");


                    string[] Kol2 = { "ZAM_ID" };
                    string[] Dane2 = pb1.SQL_Select(user, g, idurzadzenia, sw2, Kol2);
                    try
                    {
                        string stZamID = Dane2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + stZamID);

                        string stT1 = "";
                        // All eight kier_id columns get the same driver number, with wyjazd 0.
                        // With no driver found, stkond is "" and the row is written with 0 in
                        // every driver column.
                        stT1 = string.Format(
                              @"
                                        Insert into [dok_zam_kierowcy](zam_id,wyjazd,kier_id1,kier_id2,kier_id3,kier_id4,kier_id5,kier_id6,kier_id7,kier_id8) 
                                        Values(
                                        {0}
                                        ,0
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        ,{1}
                                        )",
                              stZamID,
                              TylkoLiczba(stkond)
                              );
                        // The result of this second insert is not checked, so the order id is
                        // returned even if the driver row was not written.
                        pb1.WykonajIIN_pusta(user, g, idurzadzenia, stT1);
                        return stZamID;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam:Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                return os;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Works like mk_Dodaj_zam, but the order date comes from the dzien text instead of a day
        /// offset, and no dok_zam_kierowcy row is added.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_dta(string user, string g, string idurzadzenia,
        string Sklep_skr, string GrupaProd, string Status, string dzien, string czyswiateczne)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta");

                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:oddnia:" + dzien);
                // zmr.ToDateTimeMMDDYYYY parses dzien. If it throws, the outer catch returns
                // "Błąd" before anything is inserted.
                System.DateTime datOD = zmr.ToDateTimeMMDDYYYY(dzien, '/', ':', ',');
                pb1.dologuBłądIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:ODdnia:" + dzien.ToString());

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + Sklep_skr);
 
                string stT2 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD",
                    zmr.ReplaceAmrykany(GrupaProd));
                string sw = "";


                sw = string.Format(
                       @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ",
                    zmr.ReplaceAmrykany(Sklep_skr),

                    stT2,
                    zmr.Dat(user, g, idurzadzenia, datOD, "Dz.data", datOD),

                    TylkoLiczba(czyswiateczne)
                   );
                string[] Kol = { "zam_id" };
                string[] Dane = pb1.SQL_Select(user, g, idurzadzenia, sw, Kol);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + Dane[0]);
                    if (!Dane[0].Equals("")) { return Dane[0]; }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                    
                }

                string stT = "";
                // Here the date is written as a quoted literal in yyyy-MM-dd HH:mm:ss layout, so
                // any time of day carried by the parsed value is stored with it. The
                // ZRODLO_IMPORTU prefix is DZ2 to tell this path apart.
                stT = string.Format(
                                    @"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )",
                                zmr.ReplaceAmrykany(Sklep_skr),
                                zmr.ReplaceAmrykany(Status),
                                datOD.ToString("yyyy-MM-dd HH:mm:ss"),
                                zmr.ReplaceAmrykany(GrupaProd),
                                TylkoLiczba(czyswiateczne),
                                "'DZ2:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
                string os = pb1.WykonajIIN_pusta(user, g, idurzadzenia, stT);
                if (os.Equals("wykonano"))
                {
                    // The read-back works as in mk_Dodaj_zam and takes the highest ZAM_ID of the
                    // store within the group condition.
                    string sw2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    sw2 = sw2 + stT2;
                    sw2 += string.Format(@"order by ZAM_ID desc");



                    string[] Kol2 = { "ZAM_ID" };
                    string[] Dane2 = pb1.SQL_Select(user, g, idurzadzenia, sw2, Kol2);
                    try
                    {
                        string stZamID = Dane2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_dta:" + stZamID);


                        return stZamID;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                // Any result other than "wykonano" is passed back to the client unchanged.
                return os;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_dta:" + e.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// A third variant of order creation, for a date given strictly as yyyy-MM-dd text. New
        /// rows are tagged DZ_sw in ZRODLO_IMPORTU, and no driver row is added. Its log lines use
        /// the "mk_Dodaj_zam" prefix.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_sw(string user, string g, string idurzadzenia,
        string Sklep_skr, string GrupaProd, string Status, string dzienYYYYMMDD, string czyswiateczne)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_sw")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + Sklep_skr);
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:dzienYYYYMMDD:" + dzienYYYYMMDD);
                // ParseExact with the invariant culture accepts only this exact layout. Text in
                // another layout throws FormatException, and the outer catch returns "Błąd". The
                // parsed value has a time of 00:00:00.
                System.DateTime datOD = System.DateTime.ParseExact(dzienYYYYMMDD,
                    "yyyy-MM-dd", CultureInfo.InvariantCulture);
                string stT2 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD",
                    zmr.ReplaceAmrykany(GrupaProd));
                string sw = "";


                sw = string.Format(
                       @"SELECT top 1 zam_id FROM dok_zam as dz 
                        where dz.konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT ='{0}'),0)
                        and {2}
                        {1}
                        and czyswiateczne={3}
                        ",
                    zmr.ReplaceAmrykany(Sklep_skr),

                    stT2,
                    zmr.Dat(user, g, idurzadzenia, datOD.Date, "Dz.data", datOD.Date),

                    TylkoLiczba(czyswiateczne)
                   );
                string[] Kol = { "zam_id" };
                string[] Dane = pb1.SQL_Select(user, g, idurzadzenia, sw, Kol);
                try
                {

                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + Dane[0]);
                    if (!Dane[0].Equals("")) { return Dane[0]; }
                }
                catch (Exception e)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());

                }

                string stT = "";
                stT = string.Format(
                                    @"
                                Insert into [dok_zam](data,KONH_ID,STATUS_ID,[ID_GRPROD],czyswiateczne,ZRODLO_IMPORTU,tryb) 
                                Values(
                                '{2}'
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{3}'),0)
                                ,{4}
                                ,{5}
                                ,isnull((select top 1 3 FROM Kontrahenci WHERE KONH_NAZ_SKROT = '{0}' and DOKRODZ_ID=4),1)
                                )",
                                zmr.ReplaceAmrykany(Sklep_skr),
                                zmr.ReplaceAmrykany(Status),
                                datOD.ToString("yyyy-MM-dd HH:mm:ss"),
                                zmr.ReplaceAmrykany(GrupaProd),
                                TylkoLiczba(czyswiateczne),
                                "'DZ_sw:user:" + zmr.ReplaceAmrykany(user) + "urz:" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
                string os = pb1.WykonajIIN_pusta(user, g, idurzadzenia, stT);
                if (os.Equals("wykonano"))
                {
                    string sw2 = string.Format(@"SELECT top 1 ZAM_ID FROM DOK_ZAM as dz where 1=1 and dz.konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", zmr.ReplaceAmrykany(Sklep_skr));
                    sw2 = sw2 + stT2;
                    sw2 += string.Format(@"order by ZAM_ID desc");



                    string[] Kol2 = { "ZAM_ID" };
                    string[] Dane2 = pb1.SQL_Select(user, g, idurzadzenia, sw2, Kol2);
                    try
                    {
                        string stZamID = Dane2[0];
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam:" + stZamID);


                        return stZamID;
                    }
                    catch (Exception e)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + e.ToString());
                        return "Błąd";
                    }
                }
                // Any result other than "wykonano" goes back unchanged, as in the other creation
                // methods.
                return os;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam:" + e.ToString());
                return "Błąd";
            }


        }

        /// <summary>
        /// Answers whether any product is still missing from the store's order on today plus dni.
        /// It returns the "jest" value of one such product, or empty output when there is none. The
        /// check is done only when pb1.NIP equals one fixed value, and for every other value the
        /// method returns an empty string at once.
        /// </summary>
        [WebMethod]
        public string mk_czy_mozna_modyfikowac_inwetarzycaje(string user, string g, string idurzadzenia,
         string sklep_skrot,string grupaPr,string dni,string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_mozna_modyfikowac_inwetarzycaje"))
                { return "Błąd"; }
                string st = "";
                string em = pb1.NIP;
                if (!em.Equals("1112223334"))
                {
                    return "";
                }
                int dni1 = 0;
                // dni is a day offset from today, used for both the order date and the
                // deletion-record date below.
                dni1 = zmr.varlong(dni);

                string st1 = zms.SYS_WAR_grpr(user, g, idurzadzenia, "dz.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The value from SYS_userID is put unquoted into login_id={6}, so the query
                // expects it to be numeric text.
                string nloginusunol = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));
                // A product counts when it is switched on (prod_on) and enabled for sale
                // (act_sale). Two conditions must also hold. No line of it may exist on a store
                // order dated on the target day. It must also have no deletion record of kind
                // 'zamowienia' on that day from the same login id, the same user name in
                // kto_usunol, and the same device stored in komp as 'ANDR:' plus the device id.
                // Placeholder {4} is filled with an empty string, so that spot adds no extra
                // condition.
                st = string.Format(@"SELECT 
                        top 1 1 as jest
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0
                            and (select top 1 1   from dok_zam_zawart as dzz inner join dok_zam as dz on dzz.zam_id = dz.zam_id
                                    where dzz.prod_id = p.prod_id
                                        and dz.konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'), 0)
                                        and {1}
                                        {4}
                                        ) is null 
                            and
                                (SELECT top 1 1 FROM [usunieto] inner join usunieto_zawart on usunieto.poprawiano_id=usunieto_zawart.poprawiano_id where 
                                rodzaj='zamowienia' and login_id={6}  and kto_usunol='{7}' and komp='ANDR:'+'{8}' and usunieto_zawart.prod_id=p.prod_id and {5}
                                and usunieto.id_KONTRAHENTA = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '{0}'),0) 
                                ) is null",
                                zmr.ReplaceAmrykany(sklep_skrot), 
                                zmr.Dat(user,g,idurzadzenia,System.DateTime.Today.AddDays(dni1),"Dz.DATA",System.DateTime.Today.AddDays(dni1)),
                                zmi.Conver_Szablony(user, g, idurzadzenia, System.DateTime.Today.AddDays(dni1), "0"),
                                zmr.Dat(user,g,idurzadzenia,System.DateTime.Today.AddDays(dni1 - 7),"Dz.DATA",System.DateTime.Today.AddDays(dni1 - 7)),
                                "",
                                zmr.Dat(user,g,idurzadzenia,System.DateTime.Today.AddDays(dni1),"usunieto.DATA_DOKUMENTU",System.DateTime.Today.AddDays(dni1)),
                                nloginusunol,
                                zmr.ReplaceAmrykany(user),
                                zmr.ReplaceAmrykany(idurzadzenia)
                                );
                // The group condition was built for alias dz. Replacing every "dz." with "p."
                // makes it filter the products table on p.ID_GRPROD instead.
                st = st+ st1.Replace("dz.", "p.");
                st += string.Format(@"
                        order by p.prod_numer_id");



                // The select returns at most one row (top 1 1 as jest), so the reply holds either
                // one value or nothing.
                string[] Kol = {"jest"};
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, st, Kol, "#", "!@$!");
            }
            catch (Exception e)
            {
                pb1.dologuIU(user, g, idurzadzenia, "Błąd:mk_czy_mozna_modyfikowac_inwetarzycaje:" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Turns client text into a decimal integer string that can be placed in SQL without
        /// quotes. long.TryParse with NumberStyles.Integer allows surrounding spaces and a leading
        /// sign, so " 42 " becomes "42" and "-5" stays "-5". Anything it rejects becomes "0", for
        /// example "4.2", "12a", "", null, or a value outside the long range.
        /// </summary>
        private string TylkoLiczba(string wartosc)
        {
            long liczba;
            if (long.TryParse(wartosc, NumberStyles.Integer, CultureInfo.InvariantCulture, out liczba))
            {
                return liczba.ToString(CultureInfo.InvariantCulture);
            }
            return "0";
        }
    }
}
