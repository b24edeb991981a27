/*
 * Publishes a set of ASMX SOAP operations, each of which hands its arguments, unchanged and in the
 * same order, to the same-named method on the zms field and returns that method's string result.
 * Every operation takes user, g and idurzadzenia first, and this class does no checking or
 * conversion of them itself. The variants differ only in what they add after those three: a
 * variable name, a value, an int lid or stanowisko, or computer and login names.
 */
using System.Web;
using System.Web.Services;

 
namespace solmevel
{
    /// <summary>
    /// Summary description for ws_sys
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_sys : System.Web.Services.WebService
    {
        /// <summary>
        /// ASMX builds a new service object for each request, so these three field objects, and
        /// whatever work their constructors do, are created again on every call.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "sys");
        getID zmr = new getID();
        /// <summary>
        /// Every web method below delegates to this object and reads no other field.
        /// </summary>
        ws_sys_procs zms = new ws_sys_procs();
        
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            // Passes user, g and idurzadzenia straight through, and the returned string goes back
            // to the client as-is.
            return zms.SYS_Wersja(user, g, idurzadzenia);
        }
        [WebMethod]
        public string SYS_WersjaDta(string user, string g, string idurzadzenia)
        {
             return zms.SYS_WersjaDta(user, g, idurzadzenia);
        }
        [WebMethod]
        public string SYS_NumerWersji(string user, string g, string idurzadzenia)
        {
             return zms.SYS_NumerWersji(user, g,idurzadzenia);
        }
        [WebMethod]
        public string SYS_MiesiacProgramu(string user, string g, string idurzadzenia)
        {
            return zms.SYS_MiesiacProgramu(user, g, idurzadzenia);
        }
        [WebMethod]
        public string SYS_Uprawnien(string user, string g, string idurzadzenia)
        {
            return zms.SYS_Uprawnien(user, g, idurzadzenia);
        }
        [WebMethod]
        public string SYS_NIP(string user, string g, string idurzadzenia)
        {
            return zms.SYS_NIP(user, g, idurzadzenia);            
        }
        [WebMethod]
        public string SYS_BAZA(string user, string g, string idurzadzenia)
        {
            return zms.SYS_BAZA(user, g, idurzadzenia);
        }
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        [WebMethod]
        public string SYS_Setup_zm_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {           
           // NazwaZmiennej is forwarded untouched, so any lookup or validation of the name happens
           // only in the called method.
           return zms.SYS_Setup_zm_Progr_READ(user, g, idurzadzenia, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_zm_Progr_SAVE(string user, string g, string idurzadzenia, string NazwaZmiennej, string Wartosc)
        {
            // Takes the same arguments as the READ operation above plus Wartosc, and returns
            // whatever string zms gives back for the save.
            return zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, NazwaZmiennej, Wartosc);
        }
        [WebMethod]
        public string SYS_Setup_uzytkownia_READ_ID(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            // The SOAP binding parses lid as an int, so a request with a non-numeric value fails
            // before this body runs.
            return zms.SYS_Setup_uzytkownia_READ_ID(user, g, idurzadzenia, lid, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_uzytkownia_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return zms.SYS_Setup_uzytkownia_READ(user, g, idurzadzenia, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_uzytkownia_READ_BN(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            return zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_zm_uzytkownia_READ(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            return zms.SYS_Setup_zm_uzytkownia_READ(user, g, idurzadzenia, lid, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_zm_uzytownika_SAVE(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej, string Wartosc)
        {
            // Both lid and Wartosc are passed to zms in the same positions as they arrive here.
            return zms.SYS_Setup_zm_uzytownika_SAVE(user, g, idurzadzenia, lid, NazwaZmiennej, Wartosc);
        }
        [WebMethod]        
        public string SYS_Setup_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            // stanowisko is bound as an int, like lid, and is passed in the fourth position ahead
            // of NazwaZmiennej.
            return zms.SYS_Setup_stanowisko_READ(user, g, idurzadzenia, stanowisko, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_zm_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            return zms.SYS_Setup_zm_stanowisko_READ(user, g, idurzadzenia, stanowisko, NazwaZmiennej);
        }
        [WebMethod]
        public string SYS_Setup_zm_stanowisko_SAVE(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej, string Wartosc)
        {
            return zms.SYS_Setup_zm_stanowisko_SAVE(user, g, idurzadzenia, stanowisko, NazwaZmiennej, Wartosc);
        }
        [WebMethod]
        public string SYS_Stanowisko(string user, string g, string idurzadzenia, string KomputerName, string systemlogin)
        {
            // KomputerName and systemlogin come from the client and are forwarded without change.
            return zms.SYS_Stanowisko(user, g, idurzadzenia, KomputerName, systemlogin);
        }
      
        [WebMethod]
        public string SYS_Setup_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            // This calls a different zms method than SYS_Setup_zm_Progr_READ, even though both
            // take the same four arguments in the same order.
            return zms.SYS_Setup_Progr_READ(user, g, idurzadzenia, NazwaZmiennej);
        } 
    }
}
