/*
 * Drives the order calls of ws_esklep and ws_esklepy against fixed rows with ids 9601 to 9612.
 * Zaladuj deletes the order, template, contractor, product and price rows these ids touch and
 * inserts them again. Each test that calls it therefore starts from two shops sharing one driver,
 * two priced products and no orders. The Zamow helpers then create today's order for ZS1 with ZP1
 * 5 and ZP2 12. Tests check reply strings, the "#"-separated list formats with "!@$!" between
 * rows, and stored quantities read through Baza. ZamowieniaSklepyTests reuses Zaladuj, Dzien and
 * Kierowcy from the first class, and its Zamow runs Zaladuj itself.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace solmevel.tests
{
    /// Orders in the shop app (ws_esklep): order form, header and cut-off checks, positions and templates, lists and status.
    public class ZamowieniaSklepTests
    {
        const string U = "u", G = Baza.G, I = "1";

        /// <summary>
        /// Shifts today by d days and formats the result with f under the invariant culture.
        /// Dzien(2, "yyyyMMdd") gives the date two days ahead as eight digits. Each call receives
        /// the format its test passes: yyyyMMdd, MM/dd/yyyy or yyyy-MM-dd.
        /// </summary>
        internal static string Dzien(int d, string f) { return DateTime.Today.AddDays(d).ToString(f, CultureInfo.InvariantCulture); }

        /// The driver row of a new order: 0 for a shop with no driver, the shop's driver (9603) otherwise.
        internal static void Kierowcy(string bez, string z)
        {
            // The order passed as bez must show 0 although kontrahenci still holds 9603 as
            // kier_id1 for that shop. Callers first delete its kontrahenci_kierowcy row, so the
            // order's driver is expected to follow that table.
            Assert.Equal("0", Baza.Wartosc("select kier_id1 from dok_zam_kierowcy where zam_id=" + bez));
            Assert.Equal("9603", Baza.Wartosc("select kier_id1 from dok_zam_kierowcy where zam_id=" + z));
        }

        /// Shops ZS1 and ZS2 (driver ZK1), products ZP1 and ZP2 (package of 6), both priced for the shops; no orders.
        internal static void Zaladuj()
        {
            // Order ids are selected by a subquery on dok_zam, so the child tables must be cleared
            // before dok_zam itself. Deleting dok_zam first would empty the subquery and leave
            // lines, comments and driver rows behind.
            const string z = "(select zam_id from dok_zam where konh_id in (9601,9602))";
            // Only the listed ids and setup names are touched. Removing those setup rows and
            // kontrahenci_parametry clears the cut-off settings that
            // NaglowekZamowieniaJedenNaSklepIDzien inserts. ZP1 has Czymusibycwprowadzone 1, which
            // is why a form without ZP1 reports Chleb. The shops carry the same lcen_nazwa_id ZC
            // as price list 9601.
            Baza.Wykonaj(
                "delete from dok_zam_zawart where zam_id in " + z, "delete from dok_zam_komentarze where zam_id in " + z,
                "delete from dok_zam_kierowcy where zam_id in " + z, "delete from dok_zam where konh_id in (9601,9602)",
                "delete from dok_zam_szablony where konh_id in (9601,9602)", "delete from kontrahenci where konh_id in (9601,9602,9603)",
                "delete from kontrahenci_parametry where konh_id in (9601,9602)", "delete from kontrahenci_kierowcy where konh_id in (9601,9602)", "delete from kontrahenci_rabaty_cen where konh_id in (9601,9602)",
                "delete from produkty where prod_id in (9611,9612)", "delete from produkty_parametry where prod_id in (9611,9612)",
                "delete from cenniki where id_cennika=9601", "delete from cenniki_zawart where id_cennika=9601",
                "insert into cenniki(id_cennika,lcen_nazwa_id) values(9601,'ZC')",
                "insert into cenniki_zawart(id_cennika,prod_id,cen_narzut,cen_brutto) values(9601,9611,1,2)",
                "insert into cenniki_zawart(id_cennika,prod_id,cen_narzut,cen_brutto) values(9601,9612,1,3)",
                "delete from setup where nazwa in ('psp987','psp2000!','TRYB_t_w_1')",
                "insert into kontrahenci(konh_id,konh_naz_skrot,konh_kod,konh_nazwa,konh_nazwa2,konh_activ,kier_id1,dokrodz_id,dozam,lcen_nazwa_id) values(9601,'ZS1','S1','Sklep','Jeden',1,9603,0,1,'ZC')",
                "insert into kontrahenci(konh_id,konh_naz_skrot,konh_kod,konh_nazwa,konh_nazwa2,konh_activ,kier_id1,dokrodz_id,dozam,lcen_nazwa_id) values(9602,'ZS2','S2','Sklep','Dwa',1,9603,0,1,'ZC')",
                "insert into kontrahenci(konh_id,konh_naz_skrot,konh_kod,konh_nazwa,konh_nazwa2,konh_activ,kier_id1,dokrodz_id,dozam,lcen_nazwa_id) values(9603,'ZK1','K1','Kierowca','',1,0,0,0,'')",
                "insert into kontrahenci_kierowcy(konh_id,kier_id1,szablon,wyjazd) values(9601,9603,'',0)", "insert into kontrahenci_kierowcy(konh_id,kier_id1,szablon,wyjazd) values(9602,9603,'',0)",
                "insert into produkty(prod_id,prod_naz_skrot,prod_kod,prod_nazwa_id,prod_numer_id,prod_on,act_sale,ACT_mobile_sklep,actSwietaMob,DOZAM,Czymusibycwprowadzone,grupa2,id_grprod) values(9611,'ZP1','ZK9611','Chleb',1,1,1,1,1,1,1,'',0)",
                "insert into produkty(prod_id,prod_naz_skrot,prod_kod,prod_nazwa_id,prod_numer_id,prod_on,act_sale,ACT_mobile_sklep,actSwietaMob,DOZAM,Czymusibycwprowadzone,grupa2,id_grprod) values(9612,'ZP2','ZK9612','Bulka',2,1,1,1,1,1,0,'',0)",
                "insert into produkty_parametry(prod_id,wielkoscopak) values(9612,6)",
                "insert into kontrahenci_rabaty_cen(konh_id,prod_id,CENA_PO_RABACIE_B) values(9601,9611,2)",
                "insert into kontrahenci_rabaty_cen(konh_id,prod_id,CENA_PO_RABACIE_B) values(9601,9612,3)");
        }

        /// An order for ZS1 today: ZP1 5, ZP2 12.
        static string Zamow(ws_esklep s)
        {
            // "0" as the day argument makes this today's order, which the list tests then find
            // under today's date.
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "0", "", "imp");
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "5", "", "ZS1", "", "", "1"));
            // ZP2 is added by its code ZK9612 through the _pkod variant; 12 is two packages of 6,
            // so the multiple check passes.
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje_pkod(U, G, I, id, "ZK9612", "12", "", "ZS1", "", "", "1"));
            return id;
        }

        [Fact]
        public void FormularzZamowieniaPokazujeZamowioneIlosci()
        {
            Zaladuj();
            var s = new ws_esklep();
            var id = Zamow(s);
            // The form prints quantities with four decimals and separates product rows with
            // "!@$!", so ZP2 is matched with the separator in front.
            var f = s.mk_Zamowienia_Lista_pozycje(U, G, I, "ZS1", "", "0", "całość", "", "1", "", "");
            Assert.Contains("9611#ZP1#5.0000#", f);
            Assert.Contains("!@$!9612#ZP2#12.0000#", f);
            // The "12" variant prints the same quantity as a whole number.
            Assert.Contains("9611#ZP1#5#", s.mk_Zamowienia_Lista_pozycje12(U, G, I, "ZS1", "", "0", "całość", ""));
            // A separate order two days ahead; the "Jan" passed on its line below is the first
            // field of the detail list.
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyyMMdd"), "1", "imp");
            s.mk_Dodaj_zam_pozycje(U, G, I, sw, "ZP1", "3", "", "ZS1", "Jan", "", "1");
            Assert.Contains("9611#ZP1#", s.mk_Zamowienia_Lista_pozycje_SW(U, G, I, "ZS1", "", Dzien(2, "yyyyMMdd"), "", ""));
            Assert.StartsWith("Jan#9611#1#ZP1#Chleb#3.0000#", s.mk_Zamowienia_Lista_pozycje_detal_SW(U, G, I, "ZS1", "", Dzien(2, "yyyyMMdd"), ""));
            // With ZP1 ordered, the mandatory-product check has nothing to report and answers
            // "!pusta!".
            Assert.Equal("!pusta!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", ""));
            s.mk_zeruj_zamowienie(U, G, I, id, "1");
            // After mk_zeruj_zamowienie the quantities are zero, so Chleb is reported as missing
            // again.
            Assert.Equal("Chleb#!@$!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", ""));
            Assert.Equal("!pusta!", s.mk_czy_mozna_modyfikowac_inwetarzycaje(U, G, I, "ZS1", "", "1", ""));
        }

        [Fact]
        public void NaglowekZamowieniaJedenNaSklepIDzien()
        {
            Zaladuj();
            var s = new ws_esklep();
            // Before any order exists, the mandatory product Chleb is reported.
            Assert.Equal("Chleb#!@$!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", ""));
            // Removing ZS2's driver row makes its next order the driverless case checked by
            // Kierowcy.
            Baza.Wykonaj("delete from kontrahenci_kierowcy where konh_id=9602");
            var inny = s.mk_Dodaj_zam(U, G, I, "ZS2", "", "", "1", "", "imp");
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "", "imp");
            Kierowcy(inny, id);
            Assert.NotEqual(inny, id);
            // A repeated call for the same shop and day returns the existing id, so there is one
            // header per shop and day.
            Assert.Equal(id, s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "", "imp"));
            Assert.Equal(id, s.jest_zam(U, G, I, "ZS1", "", "", "1", "", "imp"));
            // Day offset "1" and the explicit date one day ahead must resolve to the same order.
            Assert.Equal(id, s.jest_zam_wg_daty(U, G, I, "ZS1", "", "", Dzien(1, "yyyyMMdd"), "", "imp"));
            Assert.Equal("9601", Baza.Wartosc("select konh_id from dok_zam where zam_id=" + id));
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyyMMdd"), "0", "imp");
            // The dated header is also reused when the same shop and date are given twice.
            Assert.Equal(sw, s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", Dzien(2, "yyyyMMdd"), "0", "imp"));
            var dta = s.mk_Dodaj_zam_dta(U, G, I, "ZS1", "", "", Dzien(3, "yyyyMMdd"), "0", "", "imp");
            Assert.Equal("9601", Baza.Wartosc("select konh_id from dok_zam where zam_id=" + dta));
            // mk_Zmien_zam_dta moves the order from three to four days ahead, and jest_zam with
            // "4" must then find it.
            Assert.Equal("wykonano", s.mk_Zmien_zam_dta(U, G, I, "ZS1", Dzien(4, "yyyyMMdd"), dta));
            Assert.Equal(dta, s.jest_zam(U, G, I, "ZS1", "", "", "4", "", "imp"));
            // With no saved template, jest_Szablon answers "!pusta!".
            Assert.Equal("!pusta!", s.jest_Szablon(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal("mk_Dodaj_zam_weryfikacja_daty-OK", s.mk_Dodaj_zam_weryfikacja_daty(U, G, I, Dzien(1, "yyyyMMdd"), "", "", "1", ""));
            Assert.Equal("ok", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", Dzien(1, "MM/dd/yyyy"), ""));
            // Opening limits of 23:59 for weekdays, Saturday and Sunday, together with the setup
            // row, make the next check refuse entry until 23:59.
            Baza.Wykonaj("insert into kontrahenci_parametry(konh_id,otwarty_tyd_do,otwarty_sob_do,otwarty_nie_do) values(9601,'23:59','23:59','23:59')",
                "insert into setup(nazwa,wartosc,user_id) values('psp987','0',0)");
            Assert.Equal("zamówienie można wprowadzać od godziny:23:59", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", Dzien(1, "MM/dd/yyyy"), ""));
            // The same settings leave the inventory and return checks at "ok".
            Assert.Equal("ok", s.mk_czy_moge_wpr_inw(U, G, I, "ZS1", "", ""));
            Assert.Equal("ok", s.mk_czy_moge_wpr_zwr(U, G, I, "ZS1", "", ""));
        }

        [Fact]
        public void PozycjeZamowieniaSzablonKopiaIZerowanie()
        {
            Zaladuj();
            var s = new ws_esklep();
            var id = Zamow(s);
            // An unknown code is rejected with the same message whether looked up by code or by
            // short name.
            Assert.Equal("Brak ASORTYMENTU :X1", s.mk_Dodaj_zam_pozycje_pkod(U, G, I, id, "X1", "1", "", "ZS1", "", "", "1"));
            Assert.Equal("Brak ASORTYMENTU :X1", s.mk_Dodaj_zam_pozycje(U, G, I, id, "X1", "1", "", "ZS1", "", "", "1"));
            // 7 is not a multiple of ZP2's package size 6, so the line is refused with the
            // required multiple in the message.
            Assert.StartsWith("Błąd:ZŁA WARTOŚĆ:Podaj wielokrotność:6", s.mk_Dodaj_zam_pozycje_pid(U, G, I, id, "9612", "7", "", "ZS1", "", "", "1"));
            // ZP1 sent again with 8 replaces the earlier 5; the stored ilosc1 is expected to be 8,
            // not 13.
            s.mk_Dodaj_zam_pozycje_pid(U, G, I, id, "9611", "8", "", "ZS1", "", "", "1");
            Assert.Equal("8", Baza.Wartosc("select cast(ilosc1 as int) from dok_zam_zawart where zam_id=" + id + " and prod_id=9611"));
            // With 1 in the second-last argument, the 18 is expected in ilosc1 of ZP2. In the next
            // call, 2 there puts the 4 into ilosc2 of ZP1.
            s.mk_Dodaj_zam_pozycje_id_poz(U, G, I, id, "ZP2", "18", "", "ZS1", "", "", "1", "2");
            s.mk_Dodaj_zam_pozycje_pid_id_poz(U, G, I, id, "9611", "4", "", "ZS1", "", "", "2", "1");
            Assert.Equal("18/4", Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + id + " and prod_id=9612")
                + "/" + Baza.Wartosc("select cast(ilosc2 as int) from dok_zam_zawart where zam_id=" + id + " and prod_id=9611"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0", ""));
            // Saving the template twice still leaves 2 rows, one per product, so a save replaces
            // the shop's template rather than appending.
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0", ""));
            Assert.Equal("2", Baza.Wartosc("select count(*) from dok_zam_szablony where konh_id=9601"));
            Assert.Equal("ok", s.jest_Szablon(U, G, I, "ZS1", "", "", "0", "0"));
            var kopia = s.mk_Dodaj_zam(U, G, I, "ZS2", "", "", "1", "", "imp");
            // Copying an order onto itself is refused with BRAK.
            Assert.Equal("mk_kopiuj_zamowienie:BRAK", s.mk_kopiuj_zamowienie(U, G, I, kopia, "", kopia));
            Assert.Equal("mk_kopiuj_zamowienie:OK", s.mk_kopiuj_zamowienie(U, G, I, kopia, "", id));
            // A second copy must not duplicate lines; the copy still has 2.
            Assert.Equal("mk_kopiuj_zamowienie:OK", s.mk_kopiuj_zamowienie(U, G, I, kopia, "", id));
            Assert.Equal("2", Baza.Wartosc("select count(*) from dok_zam_zawart where zam_id=" + kopia));
            Baza.Wykonaj("update dok_zam_zawart set ilosc2=0 where zam_id=" + kopia);
            // With "2", the copy restores ilosc2 after it was zeroed. The expected 2/26/4 is two
            // lines, ilosc1 26 = 8 + 18, and ilosc2 4 from ZP1.
            Assert.Equal("mk_kopiuj_zamowienie:OK", s.mk_kopiuj_zamowienie(U, G, I, kopia, "2", id));
            Assert.Equal("2/26/4", Baza.Wartosc("select count(*) from dok_zam_zawart where zam_id=" + kopia) + "/" + Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + kopia)
                + "/" + Baza.Wartosc("select cast(sum(ilosc2) as int) from dok_zam_zawart where zam_id=" + kopia));
            Assert.Equal("mk_zeruj_zamowienie:OK", s.mk_zeruj_zamowienie(U, G, I, id, "1"));
            Assert.Equal("0", Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + id));
            // With a fractional package size of 0.2, the quantity 0.6 (three packages) must pass
            // the multiple check.
            Baza.Wykonaj("update produkty_parametry set wielkoscopak=0.2 where prod_id=9612");
            Assert.Equal("mk_Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje_pid(U, G, I, id, "9612", "0.6", "", "ZS1", "", "", "1"));
        }

        [Fact]
        public void ListyZamowienIStatus()
        {
            Zaladuj();
            var s = new ws_esklep();
            var id = Zamow(s);
            var dzien = Dzien(0, "MM/dd/yyyy");
            Assert.StartsWith(id + "#", s.Zamowienia_Lista(U, G, I, "ZS1"));
            Assert.StartsWith(id + "#", s.Zamowienia_Lista_Dta(U, G, I, "ZS1", dzien, dzien));
            var l = s.Zamowienia_Lista_pozycje(U, G, I, "ZS1", id);
            // Each line reads product id, product number, short name and name joined by a space,
            // then the quantity with four decimals.
            Assert.Contains("9611#1#ZP1 Chleb#5.0000#", l);
            Assert.Contains("!@$!9612#2#ZP2 Bulka#12.0000#", l);
            Assert.Contains("9611#0#ZP1 Chleb#5.0000#", s.Zamowienia_Lista_pozycje_dta(U, G, I, "ZS1", dzien));
            // Puts 4 into ilosc2 of ZP1, which the dated list below reports in its fifth field.
            s.mk_Dodaj_zam_pozycje_pid_id_poz(U, G, I, id, "9611", "4", "", "ZS1", "", "", "2", "1");
            var dta = s.Zamowienia_Lista_pozycje_dta(U, G, I, "ZS1", dzien);
            // The fifth field is 4 for 9611 and 0 for 9612, whose ilosc2 was never set.
            Assert.Equal(new[] { 4m, 0m }, new[] { "9611", "9612" }.Select(p => DokumentyTests.L(DokumentyTests.Wiersz(dta, p)[4])));
            // The driver view lists every shop of ZK1. ZS1 shows ZAM and its order id, while ZS2
            // has no order and shows 0 there.
            var t = s.mk_Zamowienia_Lista(U, G, I, "ZK1", "", "0", "0", "całość", "dok_dz");
            Assert.Contains("S1#Sklep Jeden#9601#ZAM##ZS1##" + id + "#1#", t);
            Assert.Contains("S2#Sklep Dwa#9602###ZS2##0#1#", t);
            // Today's order starts at status 1; it is set to 5 and back to 1 before confirmation.
            Assert.Equal("1", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", ""));
            s.mk_Zamowienia_UstawStatus(U, G, I, "ZS1", "", "0", "", "5", "");
            Assert.Equal("5", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", ""));
            s.mk_Zamowienia_UstawStatus(U, G, I, "ZS1", "", "0", "", "1", "");
            // Confirming the lines must drop the status to 0 and set the shop confirmation date.
            Assert.StartsWith("mk_Dodaj_zam_pozycje_zmienStatus:", s.mk_Dodaj_zam_pozycje_zmienStatus(U, G, I, id));
            Assert.Equal("0", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", ""));
            Assert.NotNull(Baza.Wartosc("select data_potwierdzenia_przez_sklep from dok_zam where zam_id=" + id));
        }
    }

    /// Orders in the shops app (ws_esklepy).
    public class ZamowieniaSklepyTests
    {
        /// <summary>
        /// Same argument constants as ZamowieniaSklepTests.
        /// </summary>
        const string U = "u", G = Baza.G, I = "1";

        /// <summary>
        /// Runs Zaladuj itself, so tests using this helper need no separate setup. This service's
        /// replies lack the "mk_" prefix, and its header call takes eight arguments.
        /// </summary>
        static string Zamow(ws_esklepy s)
        {
            ZamowieniaSklepTests.Zaladuj();
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "0", "0");
            Assert.Equal("Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "5", "", "ZS1", "", "", "1"));
            // ZP2 is added by short name here; 12 is two packages of 6.
            Assert.Equal("Dodaj_zam_pozycje:" + id, s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP2", "12", "", "ZS1", "", "", "1"));
            return id;
        }

        [Fact]
        public void FormularzZamowieniaPokazujeZamowioneIlosci()
        {
            var s = new ws_esklepy();
            var id = Zamow(s);
            Assert.Contains("9611#ZP1#5.0000#", s.mk_Zamowienia_Lista_pozycje(U, G, I, "ZS1", "", "0", "całość", "", "1"));
            // A user name containing an apostrophe must still return the same form.
            Assert.Contains("9611#ZP1#5.0000#", s.mk_Zamowienia_Lista_pozycje("d'Arc", G, I, "ZS1", "", "0", "całość", "", "1"));
            // This service takes dates as yyyy-MM-dd for the dated-order calls.
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", ZamowieniaSklepTests.Dzien(2, "yyyy-MM-dd"), "1");
            s.mk_Dodaj_zam_pozycje(U, G, I, sw, "ZP1", "3", "", "ZS1", "Jan", "", "1");
            Assert.Contains("9611#ZP1#", s.mk_Zamowienia_Lista_pozycje_SW(U, G, I, "ZS1", "", ZamowieniaSklepTests.Dzien(2, "yyyy-MM-dd"), ""));
            Assert.StartsWith("Jan#9611#1#ZP1#Chleb#3.0000#", s.mk_Zamowienia_Lista_pozycje_detal_SW(U, G, I, "ZS1", "", ZamowieniaSklepTests.Dzien(2, "yyyy-MM-dd"), ""));
            s.mk_zeruj_zamowienie(U, G, I, id, "1");
            // This service's mandatory-product check takes the date as an extra argument.
            Assert.Equal("Chleb#!@$!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", "", ZamowieniaSklepTests.Dzien(0, "yyyy-MM-dd")));
            // Where ws_esklep answers "!pusta!", this service answers an empty string.
            Assert.Equal("", s.mk_czy_mozna_modyfikowac_inwetarzycaje(U, G, I, "ZS1", "", "1", ""));
        }

        [Fact]
        public void NaglowekZamowieniaJedenNaSklepIDzien()
        {
            ZamowieniaSklepTests.Zaladuj();
            var s = new ws_esklepy();
            Assert.Equal("Chleb#!@$!", s.mk_czy_sa_musibycwprowadzone(U, G, I, "ZS1", "", ZamowieniaSklepTests.Dzien(0, "yyyy-MM-dd")));
            Baza.Wykonaj("delete from kontrahenci_kierowcy where konh_id=9602");
            var inny = s.mk_Dodaj_zam(U, G, I, "ZS2", "", "", "1", "0");
            var id = s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0");
            ZamowieniaSklepTests.Kierowcy(inny, id);
            Assert.NotEqual(inny, id);
            Assert.Equal(id, s.mk_Dodaj_zam(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal(id, s.jest_zam(U, G, I, "ZS1", "", "", "1", "0"));
            // mk_Dodaj_zam_dta is given MM/dd/yyyy here, and jest_zam with "3" must find the same
            // order.
            var dta = s.mk_Dodaj_zam_dta(U, G, I, "ZS1", "", "", ZamowieniaSklepTests.Dzien(3, "MM/dd/yyyy"), "0");
            Assert.Equal(dta, s.jest_zam(U, G, I, "ZS1", "", "", "3", "0"));
            var sw = s.mk_Dodaj_zam_sw(U, G, I, "ZS1", "", "", ZamowieniaSklepTests.Dzien(2, "yyyy-MM-dd"), "0");
            // Both the dated and the "sw" orders must belong to shop 9601.
            Assert.Equal("9601/9601", Baza.Wartosc("select konh_id from dok_zam where zam_id=" + dta) + "/" + Baza.Wartosc("select konh_id from dok_zam where zam_id=" + sw));
            // With no template, this service answers an empty string.
            Assert.Equal("", s.jest_Szablon(U, G, I, "ZS1", "", "", "1", "0"));
            Assert.Equal("mk_Dodaj_zam_weryfikacja_daty-OK", s.mk_Dodaj_zam_weryfikacja_daty(U, G, I, ZamowieniaSklepTests.Dzien(1, "yyyyMMdd"), "", "", "1", ""));
            // The order cut-off check here takes no date argument.
            Assert.Equal("ok", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", ""));
            Baza.Wykonaj("insert into kontrahenci_parametry(konh_id,otwarty_tyd_do,otwarty_sob_do,otwarty_nie_do) values(9601,'23:59','23:59','23:59')",
                "insert into setup(nazwa,wartosc,user_id) values('psp987','0',0)");
            Assert.Equal("zamówienie można wprowadzać od godziny:23:59", s.mk_czy_moge_wpr_zam(U, G, I, "ZS1", "", ""));
            Assert.Equal("ok", s.mk_czy_moge_wpr_inw(U, G, I, "ZS1", "", ""));
            Assert.Equal("ok", s.mk_czy_moge_wpr_zwr(U, G, I, "ZS1", "", ""));
        }

        [Fact]
        public void PozycjeZamowieniaSzablonIZerowanie()
        {
            var s = new ws_esklepy();
            var id = Zamow(s);
            // ZP2 is checked against its package size 6 through the short-name call as well.
            Assert.StartsWith("Błąd:ZŁA WARTOŚĆ:Podaj wielokrotność:6", s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP2", "7", "", "ZS1", "", "", "1"));
            s.mk_Dodaj_zam_pozycje(U, G, I, id, "ZP1", "8", "", "ZS1", "", "", "1");
            Assert.Equal("8", Baza.Wartosc("select cast(ilosc1 as int) from dok_zam_zawart where zam_id=" + id + " and prod_id=9611"));
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0"));
            // A second save again leaves 2 template rows, one per product.
            Assert.Equal("mk_zapisz_do_szablonu:OK", s.mk_zapisz_do_szablonu(U, G, I, id, "ZS1", "", "0"));
            Assert.Equal("2", Baza.Wartosc("select count(*) from dok_zam_szablony where konh_id=9601"));
            Assert.Equal("ok", s.jest_Szablon(U, G, I, "ZS1", "", "", "0", "0"));
            Assert.Equal("mk_zeruj_zamowienie:OK", s.mk_zeruj_zamowienie(U, G, I, id, "1"));
            Assert.Equal("0", Baza.Wartosc("select cast(sum(ilosc1) as int) from dok_zam_zawart where zam_id=" + id));
        }

        [Fact]
        public void ListyZamowienIStatus()
        {
            var s = new ws_esklepy();
            var id = Zamow(s);
            var dzien = ZamowieniaSklepTests.Dzien(0, "MM/dd/yyyy");
            Assert.StartsWith(id + "#", s.Zamowienia_Lista(U, G, I, "ZS1"));
            Assert.StartsWith(id + "#", s.Zamowienia_Lista_Dta(U, G, I, "ZS1", dzien, dzien));
            Assert.Contains("9611#1#ZP1 Chleb#5.0000#", s.Zamowienia_Lista_pozycje(U, G, I, "ZS1", id));
            Assert.Contains("9611#0#ZP1 Chleb#", s.Zamowienia_Lista_pozycje_dta(U, G, I, "ZS1", dzien));
            Assert.Contains("S1#Sklep Jeden#9601#ZAM##ZS1##" + id + "#1#", s.mk_Zamowienia_Lista(U, G, I, "ZK1", "", "0", "0", "całość"));
            s.mk_Zamowienia_UstawStatus(U, G, I, "ZS1", "", "0", "", "5");
            // mk_Zamowienia_DajStatus takes one more argument in this service than in ws_esklep.
            Assert.Equal("5", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", "", "1"));
            s.mk_Zamowienia_UstawStatus(U, G, I, "ZS1", "", "0", "", "1");
            // Confirming the lines must bring the status from 1 down to 0.
            s.mk_Dodaj_zam_pozycje_zmienStatus(U, G, I, id);
            Assert.Equal("0", s.mk_Zamowienia_DajStatus(U, G, I, "ZS1", "", "0", "", "1"));
        }
    }
}
