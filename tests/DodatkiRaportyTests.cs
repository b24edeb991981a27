/*
 * Runs the same report, debt and cake-order scenarios against several shop-facing services.
 * Raporty seeds deliveries, returns and receipts for the shop that Sklep creates. AZSiZ and BOSW
 * then check the numbers every service must agree on. Rows are found with Wiersz and parsed with
 * Liczba, both imported from DodatkiTests. Because the dates come from today's clock, each report
 * call passes the same day as both its from and to limits.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using static solmevel.tests.DodatkiTests;

namespace solmevel.tests
{
    /// Shop extras: reports, debts and cake orders.
    public class DodatkiRaportyTests
    {
        const string G = Baza.G;
        const string SK = "DOD-SKL";

        /// A product of group DODGR delivered (10) and returned (3, 1 short) today, one delivered (5) and returned (7, 5 short), one receipt of 123 with 2 lines, a second shop of PH-DOD with none; answers today as MM/DD/YYYY.
        static string Raporty()
        {
            var konh = Sklep();
            // Builds an insert into the t_zawart table. It attaches to the newest header of table
            // t for this shop, with {0} as the column list and {1} as the values.
            string doc(string t) => "insert into " + t + "_zawart(ddout_id,{0}) select max(ddout_id),{1} from " + t + " where konh_id=" + konh;
            const string P = "(select prod_id from produkty where prod_naz_skrot='DOD-P')";
            const string B = "(select prod_id from produkty where prod_naz_skrot='DOD-B')";
            // Each run recreates the shop, so headers of earlier runs belong to other konh_id
            // values and do not mix in. The second shop gets representative PH-DOD, so both appear
            // under PH-DOD.
            Baza.Wykonaj("delete from produkty where prod_naz_skrot in ('DOD-P','DOD-B')", "update kontrahenci set przedstawiciel='PH-DOD' where konh_naz_skrot='DOD-INNY'",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,grupa7,prod_on,act_sale) values('DOD-P','DOD produkt','DODGR',1,1)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,grupa7,prod_on,act_sale) values('DOD-B','DOD brak','DODGR',1,1)",
                "insert into dok_dd(konh_id,ddout_data_wyst) values(" + konh + ",getdate())",
                string.Format(doc("dok_dd"), "prod_id,zddout_ilosc,zddout_ilosc_braki", P + ",10,0"),
                string.Format(doc("dok_dd"), "prod_id,zddout_ilosc,zddout_ilosc_braki", B + ",5,0"),
                "insert into dok_dz(konh_id,ddout_data_wyst) values(" + konh + ",getdate())",
                string.Format(doc("dok_dz"), "prod_id,zddout_ilosc,zddout_ilosc_braki", P + ",3,1"),
                string.Format(doc("dok_dz"), "prod_id,zddout_ilosc,zddout_ilosc_braki", B + ",7,5"),
                "insert into dok_par(konh_id,id_sklepu,ddout_data_wyst,ddout_wart_n,ddout_wart_vat) values(" + konh + "," + konh + ",getdate(),100,23)",
                string.Format(doc("dok_par"), "zdata_operacji", "getdate()"),
                string.Format(doc("dok_par"), "zdata_operacji", "getdate()"));
            // The invariant culture fixes the MM/dd/yyyy form whatever the machine's culture is.
            return DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        }

        /// Delivered less returned short (9) and returned (2) for the product; 0 delivered for the one whose delivery is all short.
        static void AZSiZ(string odp)
        {
            // Delivered 10 less 1 short on return gives 9. Returned 3 less 1 short gives 2.
            var w = Wiersz(odp, "DOD produkt");
            Assert.Equal(9m, Liczba(w[1]));
            Assert.Equal(2m, Liczba(w[2]));
            // Delivered 5 less the 5 short on its return gives 0.
            Assert.Equal(0m, Liczba(Wiersz(odp, "DOD brak")[1]));
        }

        /// Sales 123, 2 receipt lines, basket 61.5 for the shop; basket 0 for the shop with no receipts.
        static void BOSW(string odp)
        {
            var w = Wiersz(odp, SK);
            // 100 net + 23 VAT = 123 sales. Two receipt lines give a basket of 123 / 2 = 61.5.
            Assert.Equal(new[] { 123m, 2m, 61.5m }, w.Skip(1).Take(3).Select(Liczba));
            // The shop without receipts shows a basket of 0 rather than failing on a zero count.
            Assert.Equal(0m, Liczba(Wiersz(odp, "DOD-INNY")[3]));
        }

        // Reports: groups, AZSiZ (delivered vs returned by product), ZEST_BOSW (sales, receipts, basket by shop).
        [Fact]
        public void Raporty_esklep()
        {
            var d = Raporty(); var s = new ws_esklep();
            // Group lists are '#'-joined names, so the seeded group is looked for among the split
            // parts.
            Assert.Contains("DODGR", s.ListaGrup("u", G, "1").Split('#'));
            Assert.Contains("DODGR", s.ListaGrup_AZSiZ("u", G, "1", SK, d, d, "dok_dd", "dok_dz").Split('#'));
            AZSiZ(s.AZSiZ("u", G, "1", SK, "DODGR", d, d, "dok_dd", "dok_dz"));
            Assert.Contains("PH-DOD", s.ListaGrup_ZEST_BOSW("u", G, "1", SK, d, d).Split('#'));
            BOSW(s.ZEST_BOSW("u", G, "1", SK, "PH-DOD", d, d));
        }

        [Fact]
        public void Raporty_esklepy()
        {
            var d = Raporty(); var s = new ws_esklepy();
            Assert.Contains("DODGR", s.ListaGrup("u", G, "1").Split('#'));
            Assert.Contains("DODGR", s.ListaGrup_AZSiZ("u", G, "1", SK, d, d, "PH-DOD").Split('#'));
            AZSiZ(s.AZSiZ("u", G, "1", SK, "DODGR", d, d, "PH-DOD"));
            // Here the list for representative PH-DOD is exactly that one name.
            Assert.Equal("PH-DOD", s.ListaGrup_ZEST_BOSW("u", G, "1", SK, d, d, "PH-DOD"));
            // With an empty shop and group, the representative filter alone still yields both
            // shops.
            BOSW(s.ZEST_BOSW("u", G, "1", "", "", d, d, "PH-DOD"));
            Assert.Contains("PH-DOD", s.ListaGrup_ZEST_STAN_BIEZACY("u", G, "1", SK, d, d).Split('#'));
            var odp = s.ZEST_STAN_BIEZACY("u", G, "1", SK, "PH-DOD", d, d);
            var w = Wiersz(odp, SK);
            Assert.Equal(new[] { 123m, 2m, 61.5m }, w.Skip(1).Take(3).Select(Liczba));
            Assert.Equal(0m, Liczba(Wiersz(odp, "DOD-INNY")[3]));
            // Field 5 of the current-state row must not be empty.
            Assert.NotEqual("", w[5]);
            // Field 3 of the product row is the same whether the shop is named or left empty.
            Assert.Equal(Wiersz(s.AZSiZ("u", G, "1", SK, "DODGR", d, d, "PH-DOD"), "DOD produkt")[3], Wiersz(s.AZSiZ("u", G, "1", "", "DODGR", d, d, "PH-DOD"), "DOD produkt")[3]);
            // Moves the receipts to konh_id 0 while keeping id_sklepu. The sales, count and basket
            // checks that follow still find them under the shop.
            Baza.Wykonaj("update dok_par set konh_id=0 where id_sklepu=" + Baza.Wartosc("select konh_id from kontrahenci where konh_naz_skrot='" + SK + "'"));
            BOSW(s.ZEST_BOSW("u", G, "1", "", "", d, d, "PH-DOD"));
            Assert.Equal(61.5m, Liczba(Wiersz(s.ZEST_STAN_BIEZACY("u", G, "1", SK, "PH-DOD", d, d), SK)[3]));
        }

        [Fact]
        public void Raporty_eodbiorca()
        {
            var d = Raporty(); var s = new ws_eodbiorca();
            Assert.Contains("DODGR", s.ListaGrup("u", G, "1").Split('#'));
            Assert.Contains("DODGR", s.ListaGrup_AZSiZ("u", G, "1", SK, d, d).Split('#'));
            AZSiZ(s.AZSiZ("u", G, "1", SK, "DODGR", d, d));
            Assert.Contains("PH-DOD", s.ListaGrup_ZEST_BOSW("u", G, "1", SK, d, d).Split('#'));
            BOSW(s.ZEST_BOSW("u", G, "1", SK, "PH-DOD", d, d));
        }

        [Fact]
        public void Raporty_eodbiorcy()
        {
            var d = Raporty(); var s = new ws_eodbiorcy();
            Assert.Contains("DODGR", s.ListaGrup("u", G, "1").Split('#'));
            Assert.Contains("DODGR", s.ListaGrup_AZSiZ("u", G, "1", SK, d, d).Split('#'));
            AZSiZ(s.AZSiZ("u", G, "1", SK, "DODGR", d, d));
            Assert.Contains("PH-DOD", s.ListaGrup_ZEST_BOSW("u", G, "1", SK, d, d).Split('#'));
            BOSW(s.ZEST_BOSW("u", G, "1", SK, "PH-DOD", d, d));
        }

        [Fact]
        public void Raporty_ekierowca()
        {
            var d = Raporty(); var s = new ws_ekierowca();
            Assert.Contains("DODGR", s.ListaGrup("u", G, "1").Split('#'));
            Assert.Contains("DODGR", s.ListaGrup_AZSiZ("u", G, "1", SK, d, d).Split('#'));
            AZSiZ(s.AZSiZ("u", G, "1", SK, "DODGR", d, d));
            Assert.Contains("PH-DOD", s.ListaGrup_ZEST_BOSW("u", G, "1", SK, d, d).Split('#'));
            BOSW(s.ZEST_BOSW("u", G, "1", SK, "PH-DOD", d, d));
        }

        // Debts: unpaid invoices, corrections and receipts; a paid invoice leaves the unpaid list, not the whole one.
        [Fact]
        public void Zadluzenie_eodbiorcy()
        {
            var konh = Sklep();
            // Invoice: 100 + 23 = 123 gross with 20 settled, so 103 is unpaid. Correction: -10 -
            // 2.3 = -12.3. The receipt of 50 is fully paid.
            Baza.Wykonaj("insert into dok_fak(konh_id,ddout_numer,ddout_data_wyst,ddout_wart_n,ddout_wart_vat,wart_kp,wart_dd) values(" + konh + ",'F1',getdate()-2,100,23,0,20)",
                "insert into dok_kfa(konh_id,ddout_numer,ddout_data_wyst,ddout_wart_n,ddout_wart_vat,wart_kp) values(" + konh + ",'K1',getdate()-1,-10,-2.3,0)",
                "insert into dok_par(konh_id,ddout_numer,ddout_data_wyst,ddout_wart_n,ddout_wart_vat,wart_kp) values(" + konh + ",'P1',getdate(),50,0,50)");
            var s = new ws_eodbiorcy();
            var l = s.mk_zadluzenie_Lista_pozycje("u", G, "1", SK, "", "", "");
            // Only the invoice and the correction are listed, in that order. The paid receipt is
            // left out.
            Assert.Equal(new[] { "SV", "KS" }, l.Split(new[] { "!@$!" }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Split('#')[0]));
            Assert.Equal(103m, Liczba(Wiersz(l, "SV")[6]));
            Assert.Equal(-12.3m, Liczba(Wiersz(l, "KS")[6]));
            // Paying the full 103 removes the invoice from the unpaid list.
            Assert.Equal("mk_zadluzenie_zaplac-OK", s.mk_zadluzenie_zaplac("u", G, "1", "SV", Baza.Wartosc("select ddout_id from dok_fak where konh_id=" + konh), "103"));
            Assert.Equal("KS", s.mk_zadluzenie_Lista_pozycje("u", G, "1", SK, "", "", "").Split('#')[0]);
            // With "całość" the paid invoice is listed again, and field 5 holds its 123 gross.
            Assert.Equal(123m, Liczba(Wiersz(s.mk_zadluzenie_Lista_pozycje("u", G, "1", SK, "", "", "całość"), "SV")[5]));
        }

        // Cake orders: header with a recipient, list, positions, comment, descriptive features, dictionaries.
        [Fact]
        public void Torty_esklep()
        {
            Sklep();
            // Two detail definitions are seeded, feature 5 and a type-7 field with no feature. One
            // dictionary entry is attached to definition 1.
            Baza.Wykonaj("delete from produkty where prod_naz_skrot='DOD-TORT'", "delete from dok_zam where zrodlo_importu='DOD'",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod,grupa2,prod_on,act_mobile_sklep,prod_numer_id) values('DOD-TORT','Tort DOD','T1','Torty',1,1,1)",
                "delete from s_zamowienia_detal", "delete from s_zamowienia_detal_slownik",
                "insert into s_zamowienia_detal(id_lp,nazwa,id_cechy,rodzajpola,komunikat,active) values(1,'Napis',5,0,'',1)",
                "insert into s_zamowienia_detal(id_lp,nazwa,id_cechy,rodzajpola,komunikat,active) values(2,'Uwagi',0,7,'',1)",
                "insert into s_zamowienia_detal_slownik(id_zd,id_lp,nazwa,active) values(1,1,'Róże',1)");
            var s = new ws_esklep();
            // The delivery date is tomorrow as yyyyMMdd. The answer must be the new order's id as
            // an integer.
            var zam = s.mk_Dodaj_zam_dta("u", G, "1", SK, "", "1", DateTime.Today.AddDays(1).ToString("yyyyMMdd"), "0", "Pani Kowalska", "DOD");
            Assert.True(int.TryParse(zam, out _), zam);
            var tort = Baza.Wartosc("select prod_id from produkty where prod_naz_skrot='DOD-TORT'");
            // A position with quantity 2 is added straight in the table, as position 1.
            Baza.Wykonaj("insert into dok_zam_zawart(zam_id,prod_id,id_poz,wyjazd,ilosc1) values(" + zam + "," + tort + ",1,0,2)");
            Assert.Equal("Pani Kowalska", Wiersz(s.Zamowienia_Torty_Lista("u", G, "1", SK, ""), zam)[2]);
            // The recipient comes back in field 2 both with no filter and with "[pozostałe]".
            Assert.Equal("Pani Kowalska", Wiersz(s.Zamowienia_Torty_Lista("u", G, "1", SK, "[pozostałe]"), zam)[2]);
            var p = Wiersz(s.Zamowienia_Torty_Lista_pozycje("u", G, "1", SK, "", zam, ""), tort);
            // Quantity 2 is rounded before comparing, because its printed decimals can vary. Field
            // 4 holds the position number 1.
            Assert.Equal(new[] { "2", "1" }, new[] { Liczba(p[2]).ToString("0"), p[4] });
            Assert.Equal("mk_Zmien_zam_komentarz:wykonano", s.mk_Zmien_zam_komentarz("u", G, "1", zam, "0", "1", "", "bez orzechów"));
            Assert.Equal("Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + zam, s.Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje("u", G, "1", zam, "1", "1", "DOD-TORT", "5", "", "Sto lat", ""));
            Assert.Equal("Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje:" + zam, s.Zamowienia_Torty_Lista_pozycje_opisowo_dodaj_pozycje("u", G, "1", zam, "1", "1", "DOD-TORT", "6", "", "", ""));
            var o = s.Zamowienia_Torty_Lista_pozycje_opisowo("u", G, "1", SK, zam, "1", "1", "DOD-TORT").Split(new[] { "!@$!" }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Split('#')[3]);
            // The feature-5 text and the comment come back in this order. The empty feature-6 call
            // adds no third entry.
            Assert.Equal(new[] { "Sto lat", "bez orzechów" }, o);
            // The dictionary answer ends with the row separator even for a single entry.
            Assert.Equal("Róże!@$!", s.Zamowienia_Torty_Lista_Slowniki("u", G, "1", "1"));
        }
    }
}
