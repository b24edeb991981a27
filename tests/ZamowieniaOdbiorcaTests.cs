/*
 * Runs the shop order scenarios against ws_eodbiorca, ws_eodbiorcy and ws_ekierowca, using
 * Zaladuj, Dzien and Kierowcy from ZamowieniaSklepTests through the static import. Each class's
 * Zamow reloads the fixed shops and products with Zaladuj, opens ZS1's order with the day argument
 * "0" and adds ZP1 5 and ZP2 12. It returns the order id that later calls and direct queries use.
 * The three classes differ in date formats, in the text returned when nothing is found (!pusta! or
 * an empty string) and in how status is read back.
 */
using Xunit;
using static solmevel.tests.ZamowieniaSklepTests;

namespace solmevel.tests
{
    /// Orders in the customer app (ws_eodbiorca).
    public class ZamowieniaOdbiorcaTests
    {
        const string U = "u", G = Baza.G, I = "1";

        static string Zamow(ws_eodbiorca s)
        {
            Zaladuj();
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "0", "0");
            // Both add calls are expected to echo the order id after the mk_Dodaj_zam_pozycje:
            // prefix. ZP2 is added through its code ZK9612, and 12 is two packages of 6.
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "5", "", "ZS1", "", "", "1"));
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje_pkod(U, G, I, id, "ZK9612", "12", "", "ZS1", "", "", "1"));
            return id;
        }

        [Fact]
        public void FormularzZamowieniaPokazujeZamowioneIlosci()
        {
            var s = new ws_eodbiorca();
            var id = Zamow(s);
            Assert.Contains("9611#ZP1#5.0000#", s.mk_Zamowienia_Lista_pozycje(U, G, I, "ZS1", "", "0", "całość", "", "1"));
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyyMMdd"), "1");
            s.mk_Dodaj_zam_pozycje(U, G, I, sw, "ZP1", "3", "", "ZS1", "Jan", "", "1");
            Assert.Contains("9611#ZP1#", s.mk_Zamowienia_Lista_pozycje_SW(U, G, I, "ZS1", "", Dzien(2, "yyyyMMdd"), ""));
            // Jan, passed as the name on the position call, is expected as the first field of the
            // detail record, ahead of the product id, short name, name and quantity 3.
            Assert.StartsWith("Jan#9611#1#ZP1#Chleb#3.0000#", s.mk_Zamowienia_Lista_pozycje_detal_SW(U, G, I, "ZS1", "", Dzien(2, "yyyyMMdd"), ""));
            s.mk_zeruj_zamowienie(U, G, I, id, "1");
            // After zeroing, ZP1 (named Chleb), the only product flagged Czymusibycwprowadzone, is
            // listed, with its entry closed by !@$!.
            Assert.Equal("Chleb#!@$!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", ""));
            // ws_eodbiorca answers !pusta! here, where ws_eodbiorcy and ws_esklepy return an empty
            // string.
            Assert.Equal("!pusta!", s.mk_czy_mozna_modyfikowac_inwetarzycaje(U, G, I, "ZS1", "", "1", ""));
        }

        [Fact]
        public void NaglowekZamowieniaJedenNaSklepIDzien()
        {
            Zaladuj();
            var s = new ws_eodbiorca();
            Assert.Equal("Chleb#!@$!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", ""));
            // Without a kontrahenci_kierowcy row, ZS2's new order is expected to get driver 0,
            // while ZS1's gets driver 9603, as Kierowcy checks.
            Baza.Wykonaj("delete from kontrahenci_kierowcy where konh_id=9602");
            var inny = s.mk_Dodaj_zam(U, G, I, "ZS2", "", "", "1", "0");
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0");
            Kierowcy(inny, id);
            Assert.NotEqual(inny, id);
            // A second call for the same shop and day returns the existing header instead of
            // creating another, and jest_zam finds that same header.
            Assert.Equal(id, s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal(id, s.jest_zam(U, G, I, "ZS1", "", "", "1", "0"));
            // An explicit date three days ahead is expected to be found by jest_zam with the
            // argument "3", so both ways of naming the day reach the same header.
            var dta = s.mk_Dodaj_zam_dta(U, G, I, "ZS1", "", "", Dzien(3, "MM/dd/yyyy"), "0");
            Assert.Equal(dta, s.jest_zam(U, G, I, "ZS1", "", "", "3", "0"));
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyyMMdd"), "0");
            Assert.Equal(sw, s.jest_zam(U, G, I, "ZS1", "", "", "2", "0"));
            // No template has been saved for ZS1 yet, so jest_Szablon gives !pusta!; after
            // mk_zapisz_do_szablonu the next test expects ok.
            Assert.Equal("!pusta!", s.jest_Szablon(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal("mk_Dodaj_zam_weryfikacja_daty-OK", s.mk_Dodaj_zam_weryfikacja_daty(U, G, I, Dzien(1, "yyyyMMdd"), "", "", "1", ""));
            Assert.Equal("ok", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", ""));
            // Cut-off times of 23:59 for every day plus psp987=0 change the earlier ok into a
            // message naming 23:59.
            Baza.Wykonaj("insert into kontrahenci_parametry(konh_id,otwarty_tyd_do,otwarty_sob_do,otwarty_nie_do) values(9601,'23:59','23:59','23:59')",
                "insert into setup(nazwa,wartosc,user_id) values('psp987','0',0)");
            Assert.Equal("zamówienie można wprowadzać od godziny:23:59", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", ""));
            Baza.Wykonaj("update kontrahenci_parametry set otwarty_nie_do='00:00' where konh_id=9601");
            // (7 - DayOfWeek) % 7 counts the days to the next Sunday and is 0 on a Sunday itself;
            // on a Wednesday (3) it gives 4. Only otwarty_nie_do was reset to 00:00, and for that
            // Sunday the check is expected to answer ok.
            Assert.Equal("ok", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", Dzien((7 - (int)System.DateTime.Today.DayOfWeek) % 7, "yyyy/MM/dd")));
        }

        [Fact]
        public void PozycjeZamowieniaSzablonIZerowanie()
        {
            var s = new ws_eodbiorca();
            var id = Zamow(s);
            // An unknown code is echoed back in the Brak ASORTYMENTU text.
            Assert.Equal("Brak ASORTYMENTU :X1", s.mk_Dodaj_zam_pozycje_pkod(U, G, I, id, "X1", "1", "", "ZS1", "", "", "1"));
            // 7 is not a multiple of ZP2's package size 6 from produkty_parametry, and the error
            // text names 6.
            Assert.StartsWith("Błąd:ZŁA WARTOŚĆ:Podaj wielokrotność:6", s.mk_Dodaj_zam_pozycje_pid(U, G, I, id, "9612", "7", "", "ZS1", "", "", "1"));
            s.mk_Dodaj_zam_pozycje_pid(U, G, I, id, "9611", "8", "", "ZS1", "", "", "1");
            // ZP1 was added with 5 and then sent 8 by id. The expected 8, not 13, shows that the
            // line's quantity is replaced, not added to.
            Assert.Equal("8", Baza.Wartosc("select cast(ilosc1 as int) from dok_zam_zawart where zam_id=" + id + " and prod_id=9611"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0"));
            // Two saves still leave 2 template rows for shop 9601, the same number as the two
            // products on the order.
            Assert.Equal("2", Baza.Wartosc("select count(*) from dok_zam_szablony where konh_id=9601"));
            Assert.Equal("ok", s.jest_Szablon(U, G, I, "ZS1", "", "", "0", "0"));
            Assert.Equal("mk_zeruj_zamowienie:OK", s.mk_zeruj_zamowienie(U, G, I, id, "1"));
            Assert.Equal("0", Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + id));
        }

        [Fact]
        public void ListyZamowienIStatus()
        {
            var s = new ws_eodbiorca();
            var id = Zamow(s);
            var dzien = Dzien(0, "MM/dd/yyyy");
            Assert.StartsWith(id + "#", s.Zamowienia_Lista(U, G, I, "ZS1"));
            Assert.StartsWith(id + "#", s.Zamowienia_Lista_Dta(U, G, I, "ZS1", dzien, dzien));
            Assert.Contains("9611#1#ZP1 Chleb#5.0000#", s.Zamowienia_Lista_pozycje(U, G, I, "ZS1", id));
            Assert.Contains("9611#0#ZP1 Chleb#", s.Zamowienia_Lista_pozycje_dta(U, G, I, "ZS1", dzien));
            // The list for driver ZK1 holds shop code S1, konh_nazwa and konh_nazwa2 joined by a
            // space, shop id 9601, ZAM, short name ZS1 and the order id.
            Assert.Contains("S1#Sklep Jeden#9601#ZAM##ZS1##" + id + "#1#", s.mk_Zamowienia_Lista(U, G, I, "ZK1", "", "0", "0", "całość"));
            // Status set to 5 reads back as 5. After it is set back to 1,
            // mk_Dodaj_zam_pozycje_zmienStatus is expected to bring it to 0.
            s.mk_Zamowienia_UstawStatus(U, G, I, "ZS1", "", "0", "", "5");
            Assert.Equal("5", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", "", "1"));
            s.mk_Zamowienia_UstawStatus(U, G, I, "ZS1", "", "0", "", "1");
            s.mk_Dodaj_zam_pozycje_zmienStatus(U, G, I, id);
            Assert.Equal("0", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", "", "1"));
        }
    }

    /// Orders in the customers app (ws_eodbiorcy).
    public class ZamowieniaOdbiorcyTests
    {
        const string U = "u", G = Baza.G, I = "1";

        /// <summary>
        /// Same as ws_eodbiorca's Zamow except that ZP2 is added by short name; Zaladuj runs first,
        /// so each test starts from the same rows.
        /// </summary>
        static string Zamow(ws_eodbiorcy s)
        {
            Zaladuj();
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "0", "0");
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "5", "", "ZS1", "", "", "1"));
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP2", "12", "", "ZS1", "", "", "1"));
            return id;
        }

        [Fact]
        public void FormularzZamowieniaTylkoDlaKlientaZNipem()
        {
            Zaladuj();
            // Right after Zaladuj, with no order yet, ws_eodbiorcy returns an empty string for
            // ZS1.
            Assert.Equal("", new ws_eodbiorcy().mk_czy_mozna_modyfikowac_inwetarzycaje(U, G, I, "ZS1", "", "1", ""));
        }

        [Fact]
        public void NaglowekZamowieniaJedenNaSklepIDzien()
        {
            Zaladuj();
            var s = new ws_eodbiorcy();
            Baza.Wykonaj("delete from kontrahenci_kierowcy where konh_id=9602");
            var inny = s.mk_Dodaj_zam(U, G, I, "ZS2", "", "", "1", "0");
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0");
            Kierowcy(inny, id);
            Assert.NotEqual(inny, id);
            Assert.Equal(id, s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal(id, s.jest_zam(U, G, I, "ZS1", "", "", "1", "0"));
            var dta = s.mk_Dodaj_zam_dta(U, G, I, "ZS1", "", "", Dzien(3, "MM/dd/yyyy"), "0");
            Assert.Equal(dta, s.jest_zam(U, G, I, "ZS1", "", "", "3", "0"));
            // This service is given the mk_Dodaj_zam_sw date as yyyy-MM-dd, where ws_eodbiorca is
            // given yyyyMMdd.
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyy-MM-dd"), "0");
            Assert.Equal(sw, s.jest_zam(U, G, I, "ZS1", "", "", "2", "0"));
            // Having no template for ZS1 gives an empty string here, not !pusta! as in
            // ws_eodbiorca.
            Assert.Equal("", s.jest_Szablon(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal("mk_Dodaj_zam_weryfikacja_daty-OK", s.mk_Dodaj_zam_weryfikacja_daty(U, G, I, Dzien(1, "yyyyMMdd"), "", "", "1", ""));
        }

        [Fact]
        public void PozycjeZamowieniaIZerowanie()
        {
            var s = new ws_eodbiorcy();
            var id = Zamow(s);
            // 7 fails the multiple-of-6 check for ZP2 here as well, with ZP2 sent by short name.
            Assert.StartsWith("Błąd:ZŁA WARTOŚĆ:Podaj wielokrotność:6", s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP2", "7", "", "ZS1", "", "", "1"));
            s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "8", "", "ZS1", "", "", "1");
            Assert.Equal("8", Baza.Wartosc("select cast(ilosc1 as int) from dok_zam_zawart where zam_id=" + id + " and prod_id=9611"));
            Assert.Equal("mk_zeruj_zamowienie:OK", s.mk_zeruj_zamowienie(U, G, I, id, "1"));
            Assert.Equal("0", Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + id));
        }

        [Fact]
        public void ListyZamowienIStatus()
        {
            var s = new ws_eodbiorcy();
            var id = Zamow(s);
            var dzien = Dzien(0, "MM/dd/yyyy");
            Assert.StartsWith(id + "#", s.Zamowienia_Lista(U, G, I, "ZS1"));
            Assert.StartsWith(id + "#", s.Zamowienia_Lista_Dta(U, G, I, "ZS1", dzien, dzien));
            Assert.Contains("9611#1#ZP1 Chleb#5.0000#", s.Zamowienia_Lista_pozycje(U, G, I, "ZS1", id));
            Assert.Contains("9611#0#ZP1 Chleb#", s.Zamowienia_Lista_pozycje_dta(U, G, I, "ZS1", dzien));
            Assert.Contains("S1#Sklep Jeden#9601#ZAM##ZS1##" + id + "#1#", s.mk_Zamowienia_Lista(U, G, I, "ZK1", "", "0", "0", "całość"));
            s.mk_Dodaj_zam_pozycje_zmienStatus(U, G, I, id);
            // No mk_Zamowienia_DajStatus call is made in this class; the status is read straight
            // from dok_zam.status_id.
            Assert.Equal("0", Baza.Wartosc("select status_id from dok_zam where zam_id=" + id));
        }
    }

    /// Orders in the driver app (ws_ekierowca): no order form of its own.
    public class ZamowieniaKierowcaTests
    {
        const string U = "u", G = Baza.G, I = "1";

        /// <summary>
        /// Like the other Zamow helpers, this one reloads the rows with Zaladuj before opening the
        /// order, and it adds both products by short name.
        /// </summary>
        static string Zamow(ws_ekierowca s)
        {
            Zaladuj();
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "0", "0");
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "5", "", "ZS1", "", "", "1"));
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP2", "12", "", "ZS1", "", "", "1"));
            return id;
        }

        [Fact]
        public void NaglowekZamowieniaJedenNaSklepIDzien()
        {
            Zaladuj();
            var s = new ws_ekierowca();
            Baza.Wykonaj("delete from kontrahenci_kierowcy where konh_id=9602");
            var inny = s.mk_Dodaj_zam(U, G, I, "ZS2", "", "", "1", "0");
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0");
            Kierowcy(inny, id);
            Assert.NotEqual(inny, id);
            Assert.Equal(id, s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal(id, s.jest_zam(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal("9601", Baza.Wartosc("select konh_id from dok_zam where zam_id=" + id));
            // ws_ekierowca spells this call mk_dodaj_zam_dta, with a lower-case d.
            var dta = s.mk_dodaj_zam_dta(U, G, I, "ZS1", "", "", Dzien(3, "MM/dd/yyyy"), "0");
            Assert.Equal(dta, s.jest_zam(U, G, I, "ZS1", "", "", "3", "0"));
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyy-MM-dd"), "0");
            Assert.Equal(sw, s.jest_zam(U, G, I, "ZS1", "", "", "2", "0"));
            Assert.Equal("", s.jest_Szablon(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal("mk_Dodaj_zam_weryfikacja_daty-OK", s.mk_Dodaj_zam_weryfikacja_daty(U, G, I, Dzien(1, "yyyyMMdd"), "", "", "1", ""));
        }

        [Fact]
        public void PozycjeZamowieniaSzablonIZerowanie()
        {
            var s = new ws_ekierowca();
            var id = Zamow(s);
            Assert.StartsWith("Błąd:ZŁA WARTOŚĆ:Podaj wielokrotność:6", s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP2", "7", "", "ZS1", "", "", "1"));
            // Saving the template twice is expected to give OK both times and still leave 2 rows
            // for shop 9601.
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0"));
            Assert.Equal("2", Baza.Wartosc("select count(*) from dok_zam_szablony where konh_id=9601"));
            Assert.Equal("ok", s.jest_Szablon(U, G, I, "ZS1", "", "", "0", "0"));
            Assert.Equal("mk_zeruj_zamowienie:OK", s.mk_zeruj_zamowienie(U, G, I, id, "1"));
            Assert.Equal("0", Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + id));
        }

        [Fact]
        public void TrasaZamowienIStatus()
        {
            var s = new ws_ekierowca();
            var id = Zamow(s);
            var dzien = Dzien(0, "MM/dd/yyyy");
            Assert.StartsWith(id + "#", s.Zamowienia_Lista(U, G, I, "ZS1"));
            Assert.StartsWith(id + "#", s.Zamowienia_Lista_Dta(U, G, I, "ZS1", dzien, dzien));
            Assert.Contains("9611#1#ZP1 Chleb#5.0000#", s.Zamowienia_Lista_pozycje(U, G, I, "ZS1", id));
            // Here the dated positions list takes two dates, both today.
            Assert.Contains("9611#0#ZP1 Chleb#", s.Zamowienia_Lista_pozycje_dta(U, G, I, "ZS1", dzien, dzien));
            Assert.Contains("S1#Sklep Jeden#9601#ZAM##ZS1##" + id + "#1#", s.mk_Zamowienia_Lista(U, G, I, "ZK1", "", "0", "0", "całość"));
            s.mk_Dodaj_zam_pozycje_zmienStatus(U, G, I, id);
            Assert.Equal("0", Baza.Wartosc("select status_id from dok_zam where zam_id=" + id));
        }
    }
}
