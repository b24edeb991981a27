/*
 * Checks the ws_sys service against rows that each test first deletes and then inserts straight
 * into the database through Baza.Wykonaj, so results do not depend on earlier runs. Results come
 * back through the service and, in the station test, through Baza.Wartosc. Every call passes the
 * user name U and the token G. The last test swaps the token and the device to reach the Błąd and
 * 0 answers.
 */
using Xunit;

namespace solmevel.tests
{
    public class SysTests
    {
        /// <summary>
        /// Matches the nazwisko_uzytkownika of user 71 inserted in the settings test, so the user
        /// settings read without an id is expected to hit the same row as the read with id 71.
        /// </summary>
        const string U = "Jan";
        static readonly string G = Baza.G;

        [Fact]
        public void WersjaIInformacje()
        {
            // Leaves a single nieruszac row for the version calls to read and gives device 71 its
            // wagaRodzaj 6. SYS_Wersja and SYS_WersjaDta are expected to return fixed texts that
            // none of these rows supply.
            Baza.Wykonaj("delete from nieruszac", "delete from setup where nazwa='W:baza'", "delete from s_wagi where IDwagi=71",
                "insert into nieruszac(MiesiacProgramu,NumerWersji,NumerKompilacji,NumerPodWersji,NumerPodWersjiDOD,Numer_ZDNIA,Uprawnienia) values('2411','7','12','3','1','01.11.2024','PELNE')",
                "insert into setup(nazwa,wartosc,user_id) values('W:baza','firma-1',0)",
                "insert into s_wagi(IDwagi,wagaRodzaj) values(71,6)");
            var s = new ws_sys();
            Assert.Equal("3.0", s.SYS_Wersja(U, G, "71"));
            Assert.Equal("20.06.2022", s.SYS_WersjaDta(U, G, "71"));
            // The five number columns are joined with dots in insert order, giving 2411.7.12.3.1,
            // and are then followed by " z dnia " and Numer_ZDNIA.
            Assert.Equal("2411.7.12.3.1 z dnia 01.11.2024", s.SYS_NumerWersji(U, G, "71"));
            Assert.Equal("2411", s.SYS_MiesiacProgramu(U, G, "71"));
            Assert.Equal("PELNE", s.SYS_Uprawnien(U, G, "71"));
            Assert.Equal(Baza.NIP, s.SYS_NIP(U, G, "71"));
            // The stored W:baza value is firma-1, and the expected firma1 is that text without its
            // dash.
            Assert.Equal("firma1", s.SYS_BAZA(U, G, "71"));
            Assert.Equal("6", s.SYS_rodzaj_z_ID_urzadzenia(U, G, "71"));
        }

        [Fact]
        public void UstawieniaOdczytIZapis()
        {
            Baza.Wykonaj("delete from setup where nazwa='T:progr'", "delete from setup_zm", "delete from uzytkownicy where nazwisko_uzytkownika='Jan' or user_id=71",
                "delete from uzytkownicy_setup", "delete from setup_zm_uzytkownicy", "delete from setup_stanowisko", "delete from setup_zm_stanowisko",
                "insert into setup(nazwa,wartosc,user_id) values('T:progr','P1',0)",
                "insert into uzytkownicy(user_id,nazwisko_uzytkownika,ACTIVE,LOCKED) values(71,'Jan',-1,0)",
                "insert into uzytkownicy_setup(user_id,nazwa,wartosc) values(71,'T:u','U1')",
                "insert into setup_stanowisko(stan,nazwa,wartosc) values(5,'T:s','S1')");
            const int lid = 71;
            var s = new ws_sys();
            Assert.Equal("T:progr=P1", s.SYS_Setup_Progr_READ(U, G, "1", "T:progr"));
            // The first save's result is not checked. Saving over an existing name returns the OK
            // text, and this READ gives the bare value rather than name=value.
            s.SYS_Setup_zm_Progr_SAVE(U, G, "1", "T:zm", "A");
            Assert.Equal("A", s.SYS_Setup_zm_Progr_READ(U, G, "1", "T:zm"));
            Assert.Equal("SYS_Setup_zm_Progr_SAVE-OK:", s.SYS_Setup_zm_Progr_SAVE(U, G, "1", "T:zm", "B"));
            Assert.Equal("B", s.SYS_Setup_zm_Progr_READ(U, G, "1", "T:zm"));
            Assert.Equal("T:u=U1", s.SYS_Setup_uzytkownia_READ(U, G, "1", "T:u"));
            Assert.Equal("T:u=U1", s.SYS_Setup_uzytkownia_READ_ID(U, G, "1", lid, "T:u"));
            Assert.Equal("U1", s.SYS_Setup_uzytkownia_READ_BN(U, G, "1", "T:u"));
            s.SYS_Setup_zm_uzytownika_SAVE(U, G, "1", lid, "T:zu", "Z1");
            Assert.Equal("T:zu=Z1", s.SYS_Setup_zm_uzytkownia_READ(U, G, "1", lid, "T:zu"));
            s.SYS_Setup_zm_uzytownika_SAVE(U, G, "1", 72, "T:zu", "Z2");
            Assert.Equal("T:zu=Z2", s.SYS_Setup_zm_uzytkownia_READ(U, G, "1", 72, "T:zu"));
            // Saving Z3 over user 71's T:zu returns the previous value, Z1, while user 72's Z2
            // saved above stays separate.
            Assert.Equal("T:zu=Z1", s.SYS_Setup_zm_uzytownika_SAVE(U, G, "1", lid, "T:zu", "Z3"));
            Assert.Equal("T:s=S1", s.SYS_Setup_stanowisko_READ(U, G, "1", 5, "T:s"));
            s.SYS_Setup_zm_stanowisko_SAVE(U, G, "1", 5, "T:zs", "X1");
            Assert.Equal("T:zs=X1", s.SYS_Setup_zm_stanowisko_READ(U, G, "1", 5, "T:zs"));
            s.SYS_Setup_zm_stanowisko_SAVE(U, G, "1", 6, "T:zs", "X2");
            Assert.Equal("T:zs=X2", s.SYS_Setup_zm_stanowisko_READ(U, G, "1", 6, "T:zs"));
        }

        [Fact]
        public void StanowiskoZakladaneRazINastepnieOdczytywane()
        {
            Baza.Wykonaj("delete from stanowiska");
            var s = new ws_sys();
            // The first call creates the stanowiska row for KOMP1 and jan. A second call returns
            // the same id and leaves the row count at one.
            string id = s.SYS_Stanowisko(U, G, "1", "KOMP1", "jan");
            Assert.Equal(Baza.Wartosc("select id from stanowiska where komp='KOMP1' and WUSER='jan'"), id);
            Assert.Equal(id, s.SYS_Stanowisko(U, G, "1", "KOMP1", "jan"));
            Assert.Equal("1", Baza.Wartosc("select count(*) from stanowiska"));
        }

        [Fact]
        public void ZlyTokenINieznaneUrzadzenie()
        {
            Baza.Wykonaj("delete from s_wagi where IDwagi=72");
            var s = new ws_sys();
            // A token of x-1 or x instead of G gives Błąd, and the settings read still prefixes
            // the name. Device 72, whose s_wagi row is deleted above, yields 0.
            Assert.Equal("Błąd", s.SYS_NIP(U, "x-1", "1"));
            Assert.Equal("T:progr=Błąd", s.SYS_Setup_Progr_READ(U, "x", "1", "T:progr"));
            Assert.Equal("0", s.SYS_rodzaj_z_ID_urzadzenia(U, G, "72"));
        }
    }
}
