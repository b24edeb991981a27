/*
 * Provides ASMX web methods that check a token through pb1 and then return rows read from the user
 * and client-case tables. Each method calls IsTokenOkIU before building or running any query and
 * returns an error string when the check fails. The query runs through a pb1 select helper, and an
 * exception there is logged with dologuBłądIU and answered with "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using solmevel;
using System.Dynamic;
using System.Data.SqlClient;

namespace solmevel
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_crm : System.Web.Services.WebService
    {
        /// <summary>
        /// The database helper is bound to fixed arguments and handles the token checks, queries
        /// and error logging for every method here.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "crm");
        Proste zmr = new Proste();
		
        [WebMethod]
        public string SYS_ListaUserowEBiuro(
           string user, string g, string idurzadzenia,
           string stanowisko,
           string Lokalizacja
            )
        {
            // This method passes its own name to the token check and answers a failure with "brak
            // autoryzacji", while the other methods answer with "Błąd".
            bool a = pb1.IsTokenOkIU(user, g, idurzadzenia, "SYS_ListaUserowEBiuro");
            if (!a) return "brak autoryzacji";
            
            // The text has no placeholders, so string.Format returns it unchanged. Only active
            // (ACTIVE=-1), unlocked users with a non-empty name other than Konwersja are listed,
            // sorted by name.
            string zapyt = string.Format(
                @"Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 and LOCKED=0 order by nazwisko_uzytkownika",
                             (object)null);
            try
            {
                string[] col = { "nazwisko_uzytkownika" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapyt, col);
            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_ListaUserow" + o.ToString());
                return "Błąd";
            }
        }
		
		[WebMethod]
        public string SYS_CzyLogowanieOkEBiuro(
           string user, string g, string idurzadzenia,
           string stanowisko,
           string Password)
        {
            bool firstA = pb1.IsTokenOkIU(user, g, idurzadzenia);
            if (firstA == false) return "Błąd";
            
            // The user name and password are escaped with ReplaceAmrykany before being placed in
            // quotes. A matching row makes the query return the literal 'ok'.
            string zapyt = string.Format(
                @"Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and haslo='{1}' ",
                             zmr.ReplaceAmrykany(user),
                             zmr.ReplaceAmrykany(Password));
            try
            {
                string[] col = { "ok" };
                string[] result = pb1.SQL_Select(user, g, idurzadzenia, zapyt, col);
                // Returns the first column value, which is 'ok' for a matching user.
                return result[0];
            }
            catch (Exception o)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk" + o.ToString());
                return "Błąd";
            }
        }
        
        [WebMethod]
        public string ListaSprawyKlientowWspolne(
                   string user, string g, string idurzadzenia)
        {

            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) return "Błąd";

            // Each case with STATUSID 4 becomes one text block, newest case first. A block holds
            // the contractor's NIP without dashes and spaces, the short name without dashes and !,
            // the full name and the town, then phone, e-mail, case id and creation date, separated
            // by CHAR(13). A case without a contractor starts with an empty string rather than
            // NULL.
            string sql = string.Format(
                @"Select isnull((select top 1 replace(replace(k.konh_nip,'-',''),' ','')+'/'+replace(replace(k.KONH_NAZ_SKROT,'-',''),'!','')+'/'+k.[KONH_NAZWA]+' '+k.[KONH_NAZWA2]+' m.'+k.[KONH_MIEJSCOWOSC] from [KONTRAHENCI] as K where K.KONH_ID = KS.KONH_ID),'')+CHAR(13) 
                                            +'TEL:' +KS.Numer_Telefonu+CHAR(13)
                                            +'MAIL:'+KS.Email+CHAR(13)
                                            +'IDS:'+cast(ks.id_sprawy as nvarchar)+CHAR(13)
                                            +'DU:'+cast(KS.DATA_UTWORZENIA as nvarchar) as dane
                                             FROM [KONTRAHENCI_SPRAWY] as KS 
                                             Where (KS.STATUSID=4) order by KS.ID_SPRAWY DESC",
                                           (object)null);
            try
            {
                string[] col = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, col);
            }
            catch (Exception ex)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
