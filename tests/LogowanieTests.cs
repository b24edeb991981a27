/*
 * Checks log-in, user lists, log-out and device queries of the web services against a users table
 * that Uzytkownicy rebuilds with two active users, only one of whom has the service's flag column
 * on. Sesja runs the shared password, refusal and log-out sequence through delegates, so each
 * service passes its own method signature. Sklep does the same for a shop till and a shop login.
 * RodzajUrzadzeniaIWersja uses reflection to call the device-kind and version queries of nine
 * services by name.
 */
using System;
using Xunit;

namespace solmevel.tests
{
    public class LogowanieTests
    {
        const string U = "Jan";
        /// <summary>
        /// Gs is G with a suffix. The flagged user's session column holds it, so a log-out must
        /// present it.
        /// </summary>
        static readonly string G = Baza.G, Gs = Baza.G + "-Act.1.9";

        /// The only users: Jan (id 2, flag pole on, logged in under Gs) and Ewa (id 1, flag off).
        static void Uzytkownicy(string pole)
        {
            // f is -1 for the flagged user and 0 for the other, and 1 - f turns that into user_id
            // 2 and 1. f itself goes into the flag column pole, and z goes into pole_z.
            Func<string, int, string, string> w = (n, f, z) => "insert into uzytkownicy(user_id,nazwisko_uzytkownika,haslo,ACTIVE,LOCKED,WebTylko,WidocznyNaSklepach,"
                + pole + "," + pole + "_z) values(" + (1 - f) + ",'" + n + "','tajne',-1,0,0,''," + f + ",'" + z + "')";
            // Every user is deleted first, so lists and log-ins see only these two rows.
            Baza.Wykonaj("delete from uzytkownicy", w("Jan", -1, Gs), w("Ewa", 0, ""));
        }

        /// <summary>
        /// Reads one column of the flagged user's row as text.
        /// </summary>
        static string Jan(string kolumna) { return Baza.Wartosc("select " + kolumna + " from uzytkownicy where nazwisko_uzytkownika='Jan'"); }

        /// Log-in: wrong password, refusal without a licence (no session written); log-out, and a second log-out.
        static void Sesja(string pole, Func<string, string> czyOk, Func<string, string> wyloguj)
        {
            Uzytkownicy(pole);
            Assert.Equal("błędne hasło lub użytkownik", czyOk("1"));
            Assert.Equal("Błąd", czyOk("-1"));
            Assert.Equal(Gs, Jan(pole + "_z"));
            // A null wyloguj, as for ws_kelner, ends the sequence after the log-in checks.
            if (wyloguj == null) return;
            // Log-out with the stored value Gs answers ok and empties the column. A repeat then
            // finds nothing and answers brak.
            Assert.Equal("ok", wyloguj(Gs));
            Assert.Equal("", Jan(pole + "_z"));
            Assert.Equal("brak", wyloguj(Gs));
        }

        /// Shop till (kontrahenci_kasyekspedientki) and shop login (kontrahenci_loginy) of shop SKLEP1.
        static void Sklep(Func<string> lista, Func<string, string, string> czyOk, Func<string, string> wyloguj)
        {
            // The till is a KO contractor whose payer is SKLEP1. The till and login rows start
            // with empty session columns.
            Uzytkownicy("ActESklep");
            Baza.Wykonaj("delete from kontrahenci where konh_naz_skrot in ('SKLEP1','KASA1')", "delete from kontrahenci_kasyekspedientki", "delete from kontrahenci_loginy",
                "insert into kontrahenci(konh_naz_skrot,konh_kod,konh_activ,KartotekaKH,konh_platnik_kto) values('SKLEP1','S1',1,'KS','')",
                "insert into kontrahenci(konh_naz_skrot,konh_kod,konh_activ,KartotekaKH,konh_platnik_kto) values('KASA1','K1',1,'KO','SKLEP1')",
                "insert into kontrahenci_kasyekspedientki(konh_id,NazwiskoIImie,haslo,ActESklep_z) select konh_id,'Ola','123','' from kontrahenci where konh_naz_skrot='KASA1'",
                "insert into kontrahenci_loginy(konh_id,konh_login,konh_haslo,ACTIVE,ActESklep_z) select konh_id,'sklep1','abc',-1,'' from kontrahenci where konh_naz_skrot='SKLEP1'");
            // The list joins the flagged user, the till's person and the shop login. The unflagged
            // user is missing.
            Assert.Equal("Jan#Ola#sklep1", lista());
            Assert.Equal("ok", czyOk("Ola", "123"));
            Assert.Equal("ok", czyOk("sklep1", "abc"));
            // A successful till or login log-in writes G into that row's own session column.
            Assert.Equal(G, Baza.Wartosc("select ActESklep_z from kontrahenci_kasyekspedientki"));
            Assert.Equal(G, Baza.Wartosc("select ActESklep_z from kontrahenci_loginy"));
            // Log-out under the till's name answers brak, yet the till's session column is empty
            // afterwards.
            Assert.Equal("brak", wyloguj("Ola"));
            Assert.Equal("", Baza.Wartosc("select ActESklep_z from kontrahenci_kasyekspedientki"));
            // A user from the users table is refused here with Błąd, while an unknown name gets
            // the credentials message.
            Assert.Equal("Błąd", czyOk("Jan", "tajne"));
            Assert.Equal("błędne hasło lub użytkownik", czyOk("Xyz", "tajne"));
        }

        [Fact]
        public void EsklepLogowanie()
        {
            var s = new ws_esklep();
            Sklep(() => s.SYS_ListaUserow(U, G, "1", "1", "SKLEP1"), (u, h) => s.SYS_CzyLogowanieOk(u, G, "1", "SKLEP1", "1", h), u => s.SYS_Wyloguj(u, G, "1", "SKLEP1"));
            // SYS_Zaloguj returns the user_id, 2. The same password wrapped in braces matches no
            // user, which gives !pusta! here and an empty string in ws_esklepy, ws_eodbiorcy and
            // ws_ekierowca.
            Assert.Equal("2", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "tajne"));
            Assert.Equal("!pusta!", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "{tajne}"));
            Assert.Equal("KS", s.SYS_katoteka_kontrahenta(U, G, "1", "SKLEP1"));
        }

        [Fact]
        public void EodbiorcaLogowanie()
        {
            var s = new ws_eodbiorca();
            Sklep(() => s.SYS_ListaUserow(U, G, "1", "1", "SKLEP1"), (u, h) => s.SYS_CzyLogowanieOk(u, G, "1", "SKLEP1", "1", h), u => s.SYS_Wyloguj(u, G, "1", "SKLEP1"));
            Assert.Equal("2", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "tajne"));
            Assert.Equal("!pusta!", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "{tajne}"));
        }

        [Fact]
        public void EsklepyLogowanie()
        {
            var s = new ws_esklepy();
            Sesja("ActESklepy", h => s.SYS_CzyLogowanieOk(U, G, "1", "1", h), g => s.SYS_Wyloguj(U, g, "1"));
            Assert.Equal("Jan", s.SYS_ListaUserow(U, G, "1", "1", ""));
            Assert.Equal("2", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "tajne"));
            Assert.Equal("", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "{tajne}"));
        }

        [Fact]
        public void EodbiorcyLogowanie()
        {
            var s = new ws_eodbiorcy();
            Sesja("ActEOdbiorcy", h => s.SYS_CzyLogowanieOk(U, G, "1", "1", h), g => s.SYS_Wyloguj(U, g, "1"));
            Assert.Equal("Jan", s.SYS_ListaUserow(U, G, "1", "1", ""));
            Assert.Equal("2", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "tajne"));
            Assert.Equal("", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "{tajne}"));
        }

        [Fact]
        public void EkierowcaLogowanie()
        {
            var s = new ws_ekierowca();
            Sesja("ActEKierowca", h => s.SYS_CzyLogowanieOk(U, G, "1", "1", h), g => s.SYS_Wyloguj(U, g, "1"));
            // ListaUserow lists only the flagged user, and SYS_ListaUserow lists both users.
            Assert.Equal("Jan", s.ListaUserow(U, G, "1", "1", ""));
            Assert.Equal("Ewa#Jan", s.SYS_ListaUserow(U, G, "1", "1", ""));
            Assert.Equal("2", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "tajne"));
            Assert.Equal("", s.SYS_Zaloguj(U, G, "1", "1", "Jan", "{tajne}"));
        }

        [Fact]
        public void KelnerLogowanie()
        {
            var s = new ws_kelner();
            Sesja("ActKelner", h => s.eKelner_SYS_CzyLogowanieOk(U, G, "1", "1", h), null);
            // Three fixed entries follow the flagged user.
            Assert.Equal("Jan#KUCHNIA#BAR#POZOSTAŁE", s.eKelner_ListaUserow(U, G, "1", "1", ""));
        }

        [Fact]
        public void EmagLogowanie()
        {
            var s = new ws_emag();
            Sesja("ActEMagazyn", h => s.SYS_CzyLogowanieOk(U, G, "1", h), g => s.SYS_Wyloguj(U, g, "1"));
            Assert.Equal("Jan", s.SYS_ListaUserow(U, G, "1", "1", ""));
        }

        [Fact]
        public void EmagwyrobowLogowanie()
        {
            var s = new ws_emagwyrobow();
            Sesja("ActEMpMw", h => s.SYS_CzyLogowanieOkaxMag(U, G, "1", "1", h), g => s.SYS_Wyloguj(U, g, "1"));
            // The session log-in goes through SYS_CzyLogowanieOkaxMag, while the plain
            // SYS_CzyLogowanieOk still answers -1 with Błąd.
            Assert.Equal("Błąd", s.SYS_CzyLogowanieOk(U, G, "1", "1", "-1"));
            Assert.Equal("Jan", s.SYS_ListaUserow(U, G, "1", "1", "", ""));
        }

        [Fact]
        public void WydawkaLogowanie()
        {
            var s = new ws_wydawka();
            Sesja("ActEWydawka", h => s.SYS_CzyLogowanieOk(U, G, "1", "1", h), g => s.SYS_Wyloguj(U, g, "1"));
            Assert.Equal("Jan", s.SYS_ListaUserow(U, G, "1", "1", ""));
        }

        [Fact]
        public void CrmLogowanie()
        {
            // Both users are listed even though only one has the flag on. A wrong name or a wrong
            // password gives an empty string.
            Uzytkownicy("ActKelner");
            var s = new ws_crm();
            Assert.Equal("Ewa#Jan", s.SYS_ListaUserowEBiuro(U, G, "1", "1", ""));
            Assert.Equal("ok", s.SYS_CzyLogowanieOkEBiuro(U, G, "1", "1", "tajne"));
            Assert.Equal("", s.SYS_CzyLogowanieOkEBiuro("Xyz", G, "1", "1", "tajne"));
            Assert.Equal("", s.SYS_CzyLogowanieOkEBiuro(U, G, "1", "1", "zle"));
        }

        [Theory]
        [InlineData("ws_esklep", "3.0")] [InlineData("ws_esklepy", "3.0")] [InlineData("ws_eodbiorca", "3.0")] [InlineData("ws_eodbiorcy", "3.0")]
        [InlineData("ws_ekierowca", "3.0")] [InlineData("ws_kelner", null)] [InlineData("ws_emag", null)] [InlineData("ws_emagwyrobow", null)] [InlineData("ws_wydawka", null)]
        public void RodzajUrzadzeniaIWersja(string usluga, string wersja)
        {
            // Device 73 is registered with wagaRodzaj 3, the kind every service must report.
            Baza.Wykonaj("delete from s_wagi where IDwagi=73", "insert into s_wagi(IDwagi,wagaRodzaj) values(73,3)");
            // Each service is found by name under the solmevel namespace in the assembly that
            // holds ws_sys.
            var s = Activator.CreateInstance(typeof(ws_sys).Assembly.GetType("solmevel." + usluga));
            // Each method is invoked with U, G and the device id. The ?. makes a method the
            // service lacks give null, which the rows with a null version accept.
            Func<string, string> w = m => (string)s.GetType().GetMethod(m)?.Invoke(s, new object[] { U, G, "73" });
            Assert.Equal("3", w("SYS_rodzaj_z_ID_urzadzenia"));
            Assert.Equal(wersja, w("SYS_Wersja"));
        }

        [Fact]
        public void LogowanieZlyTokenLubObcyNip()
        {
            Uzytkownicy("ActESklepy");
            var s = new ws_esklepy();
            // A token other than G is refused. The dashed token with a different leading number
            // gets the same message ending in a full stop.
            Assert.Equal("brak autoryzacji", s.SYS_ListaUserow(U, "x", "1", "1", ""));
            Assert.Equal("brak autoryzacji", s.SYS_CzyLogowanieOk(U, "x", "1", "1", "-1"));
            Assert.Equal("brak autoryzacji.", s.SYS_CzyLogowanieOk(U, "1111111111-1-2-3", "1", "1", "-1"));
        }
    }
}
