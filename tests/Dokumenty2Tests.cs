/*
 * Exercises the return, delivery and inventory calls of the ws_esklepy, ws_eodbiorcy, ws_ekierowca
 * and ws_eodbiorca service classes against the shared database, using helpers imported statically
 * from DokumentyTests. Each test calls Sklep with its own prefix and uses the ids in the returned
 * k to find rows. It creates a document header twice to show that a repeated call returns the same
 * id, then adds lines by code strings that carry the prefix. It checks either a list string from
 * the service or a stored column read through Pole. The last test writes shortage quantities on
 * one return through four service classes in turn and checks which value remains.
 */
using Xunit;
using static solmevel.tests.DokumentyTests;

namespace solmevel.tests
{
    /// Stock documents of the shops (ws_esklepy), customer (ws_eodbiorcy) and driver (ws_ekierowca) apps.
    public class Dokumenty2Tests
    {
        /// <summary>
        /// Formats the value with "0.####" under the invariant culture, so 9.5 reads "9.5" and 6
        /// reads "6" whatever the machine's locale; tests compare stored columns as these strings.
        /// </summary>
        static string Pole(string zapytanie)
        {
            return L(Baza.Wartosc(zapytanie)).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void EsklepyZwroty()
        {
            var s = new ws_esklepy();
            var k = Sklep("YZW");
            // The second identical call must return the first call's id instead of opening another
            // return header.
            var id = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "YZW", "0", "", "", "");
            Assert.Equal(id, s.mk_Dodaj_zwr(U, G, I, "dok_dz", "YZW", "0", "", "", ""));
            Assert.Equal("Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "YZWP1", "2", ""));
            Assert.Equal("Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "YZWP2", "3", ""));
            // YZWP1 is sent again with 5, and the list check below expects 5 for it, so the later
            // quantity replaces the earlier 2 instead of summing to 7.
            Assert.Equal("Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "YZWP1", "5", ""));
            // An empty product code must be answered with "Błąd".
            Assert.Equal("Błąd", s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "", "1", ""));
            var lista = s.mk_Zwroty_Lista_pozycje(U, G, I, "YZW", "", "0", "");
            Assert.Equal(5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(3m, L(Wiersz(lista, k[2])[2]));
            // mk_Zwroty_Lista_pozycje2 carries the quantity in the fourth field (index 3), not the
            // third as in the first list.
            Assert.Equal(5m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "YZW", ""), k[1])[3]));
            // After DrugiZwrot the same field is expected to read 7 instead of 5, so this list
            // must reflect what DrugiZwrot writes.
            DrugiZwrot(k[0], k[1]);
            Assert.Equal(7m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "YZW", ""), k[1])[3]));
        }

        [Fact]
        public void EsklepyDostawy()
        {
            var s = new ws_esklepy();
            var k = Sklep("YDS");
            // The delivery id dd returned by Dostawa is the one confirmed and checked further
            // down.
            var dd = Dostawa(k[0], "YDS/1", k[1], "4");
            Assert.Equal(4m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "YDS", "", "0", ""), k[1])[2]));
            // This return has "B" as its last header argument; its line below has an empty
            // quantity and 1 in the last argument.
            var zw = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "YDS", "0", "", "", "B");
            s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", zw, "YDSP1", "", "1");
            Assert.Equal("Potw_Dost_zmienStatus:wykonano", s.mk_Potw_Dost_zmienStatus(U, G, I, "dok_dd", dd));
            // Confirmation must stamp data_potwierdzenia_przez_sklep on exactly this delivery.
            Assert.Equal("1", Baza.Wartosc("select count(*) from dok_dd where data_potwierdzenia_przez_sklep is not null and ddout_id=" + dd));
            // After confirmation the fifth field reads 3, which equals the delivered 4 less the 1
            // entered on the return line.
            Assert.Equal(3m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "YDS", "", "0", ""), k[1])[4]));

            // A delivery header created through the service is again idempotent for identical
            // arguments.
            var nowa = s.mk_Dodaj_dost(U, G, I, "dok_dd", "YDS", "0", "", "");
            Assert.Equal(nowa, s.mk_Dodaj_dost(U, G, I, "dok_dd", "YDS", "0", "", ""));
            Assert.Equal("Dodaj_dost_pozycje:" + nowa, s.mk_Dodaj_dost_pozycje(U, G, I, "dok_dd", nowa, "YDSP2", "6"));
            // The new YDSP2 line of 6 appears in the third field under k[2].
            Assert.Equal(6m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "YDS", "", "0", ""), k[2])[2]));
        }

        [Fact]
        public void EsklepyInwentaryzacja()
        {
            var s = new ws_esklepy();
            var k = Sklep("YIN");
            var id = s.mk_Dodaj_inw(U, G, I, "dok_rei", "YIN", "0", "", "");
            Assert.Equal(id, s.mk_Dodaj_inw(U, G, I, "dok_rei", "YIN", "0", "", ""));
            Assert.Equal("Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "YINP1", "7"));
            Assert.Equal("Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "YINP2", "8"));
            // "9,5" uses a decimal comma; the list check expects 9.5 for k[1], replacing the
            // earlier 7.
            Assert.Equal("Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "YINP1", "9,5"));
            var lista = s.mk_inw_Lista_pozycje(U, G, I, "YIN", "", "0", "");
            Assert.Equal(9.5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(8m, L(Wiersz(lista, k[2])[2]));
        }

        [Fact]
        public void EodbiorcyZwroty()
        {
            var s = new ws_eodbiorcy();
            var k = Sklep("BZW");
            // Same flow as the ws_esklepy returns test, but the header takes one more argument and
            // replies are prefixed with "mk_".
            var id = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "BZW", "0", "", "", "0", "");
            Assert.Equal(id, s.mk_Dodaj_zwr(U, G, I, "dok_dz", "BZW", "0", "", "", "0", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "BZWP1", "2", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "BZWP2", "3", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "BZWP1", "5", ""));
            Assert.Equal("Błąd", s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "", "1", ""));
            var lista = s.mk_Zwroty_Lista_pozycje(U, G, I, "BZW", "", "0", "");
            Assert.Equal(5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(3m, L(Wiersz(lista, k[2])[2]));
            Assert.Equal(5m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "BZW", ""), k[1])[3]));
            DrugiZwrot(k[0], k[1]);
            Assert.Equal(7m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "BZW", ""), k[1])[3]));
            // A line with an empty quantity and "1,5" in the last argument must also be accepted
            // for a product already on the return.
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "BZWP2", "", "1,5"));
        }

        [Fact]
        public void EodbiorcyDostawaPotwierdzonaPiszeStan()
        {
            var s = new ws_eodbiorcy();
            var k = Sklep("BDS");
            var id = s.mk_Dodaj_dost(U, G, I, "dok_dd", "BDS", "0", "", "");
            Assert.Equal(id, s.mk_Dodaj_dost(U, G, I, "dok_dd", "BDS", "0", "", ""));
            Assert.Equal("mk_Dodaj_dost_pozycje:" + id, s.mk_Dodaj_dost_pozycje(U, G, I, "dok_dd", id, "BDSP1", "6"));
            // The delivery is confirmed after its first line and before the second.
            Assert.Equal("mk_Potw_Dost_zmienStatus:wykonano", s.mk_Potw_Dost_zmienStatus(U, G, I, "dok_dd", id));
            // This line, added after confirmation, is the one whose quantity must reach
            // stany_magazynowe.
            Assert.Equal("mk_Dodaj_dost_pozycje:" + id, s.mk_Dodaj_dost_pozycje(U, G, I, "dok_dd", id, "BDSP2", "3"));
            // The line entered before confirmation keeps its 6 in dok_dd_zawart.
            Assert.Equal("6", Pole("select zddout_ilosc from dok_dd_zawart where ddout_id=" + id + " and prod_id=" + k[1]));
            // The late line of 3 must show as 3 outgoing and as -3 in ilosc_razem for k[2].
            Assert.Equal("3", Pole("select sum(ilosc_rozch) from stany_magazynowe where prod_id=" + k[2]));
            Assert.Equal("-3", Pole("select sum(ilosc_razem) from stany_magazynowe where prod_id=" + k[2]));
        }

        [Fact]
        public void EodbiorcyInwentaryzacja()
        {
            var s = new ws_eodbiorcy();
            var k = Sklep("BIN");
            var id = s.mk_Dodaj_inw(U, G, I, "dok_rei", "BIN", "0", "", "");
            Assert.Equal(id, s.mk_Dodaj_inw(U, G, I, "dok_rei", "BIN", "0", "", ""));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "BINP1", "7"));
            // The second value for BINP1 must replace the first; the stored column is expected to
            // read 9.5, read back through Pole.
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "BINP1", "9,5"));
            // An empty product code is rejected with "Błąd" here as well.
            Assert.Equal("Błąd", s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "", "1"));
            Assert.Equal("9.5", Pole("select ilosc_stanfaktyczny from dok_rei_zawart where ddout_id=" + id + " and prod_id=" + k[1]));
        }

        [Fact]
        public void EkierowcaZwroty()
        {
            var s = new ws_ekierowca();
            var k = Sklep("CZW");
            var id = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "CZW", "0", "", "", "0", "");
            Assert.Equal(id, s.mk_Dodaj_zwr(U, G, I, "dok_dz", "CZW", "0", "", "", "0", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "CZWP1", "2", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "CZWP2", "3", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "CZWP1", "5", ""));
            Assert.Equal("Błąd", s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "", "1", ""));
            var lista = s.mk_Zwroty_Lista_pozycje(U, G, I, "CZW", "", "0", "");
            Assert.Equal(5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(3m, L(Wiersz(lista, k[2])[2]));
            Assert.Equal(5m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "CZW", ""), k[1])[3]));
            DrugiZwrot(k[0], k[1]);
            Assert.Equal(7m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "CZW", ""), k[1])[3]));
        }

        [Fact]
        public void EkierowcaPotwierdzenieDostawy()
        {
            var s = new ws_ekierowca();
            var k = Sklep("CDS");
            var dd = Dostawa(k[0], "CDS/1", k[1], "4");
            // status_id is forced to 1 so that the confirmation has a status to change.
            Baza.Wykonaj("update dok_dd set status_id=1 where ddout_id=" + dd);
            Assert.Equal("mk_Potw_Dost_zmienStatus:wykonano", s.mk_Potw_Dost_zmienStatus(U, G, I, "dok_dd", dd));
            // A successful confirmation must leave status_id at 0.
            Assert.Equal("0", Baza.Wartosc("select status_id from dok_dd where ddout_id=" + dd));
            // Once status_id is 0, a second confirmation of the same delivery is expected to
            // answer "Brak".
            Assert.Equal("mk_Potw_Dost_zmienStatus:Brak", s.mk_Potw_Dost_zmienStatus(U, G, I, "dok_dd", dd));
        }

        [Fact]
        public void EkierowcaInwentaryzacja()
        {
            var s = new ws_ekierowca();
            var k = Sklep("CIN");
            var id = s.mk_Dodaj_inw(U, G, I, "dok_rei", "CIN", "0", "", "");
            Assert.Equal(id, s.mk_Dodaj_inw(U, G, I, "dok_rei", "CIN", "0", "", ""));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "CINP1", "7"));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "CINP1", "9,5"));
            Assert.Equal("Błąd", s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "", "1"));
            Assert.Equal("9.5", Pole("select ilosc_stanfaktyczny from dok_rei_zawart where ddout_id=" + id + " and prod_id=" + k[1]));
        }
        [Fact]
        public void LiniaZwrotuZIlosciaIBrakamiZapisujeBraki()
        {
            var k = Sklep("QBN");
            var a = new ws_eodbiorca();
            // The header is created through ws_eodbiorca with "B" as the ninth argument; all four
            // service classes below then write to this same id.
            var id = a.mk_Dodaj_zwr(U, G, I, "dok_dz", "QBN", "0", "", "", "B", "");
            // A user name containing an apostrophe must still produce a numeric id.
            Assert.Matches("^[0-9]+$", a.mk_Dodaj_zwr("O'Neil", G, I, "dok_dz", "QBNN", "0", "", "", "B", ""));
            // A first write with an empty quantity and 1 in the last argument; its reply is not
            // checked.
            a.mk_Dodaj_zwr_pozycje_pid(U, G, I, "dok_dz", id, k[1], "", "1");
            // Sending quantity 3 with 2 in the last argument by product id must be accepted on the
            // same line.
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, a.mk_Dodaj_zwr_pozycje_pid(U, G, I, "dok_dz", id, k[1], "3", "2"));
            var y = new ws_esklepy();
            // ws_esklepy writes shortages 2 and then 4 for QBNP2; these rows are removed by the
            // delete below.
            Assert.Equal("Dodaj_zwr_pozycje:" + id, y.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "QBNP2", "3", "2"));
            Assert.Equal("Dodaj_zwr_pozycje:" + id, y.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "QBNP2", "3", "4"));
            var b = new ws_eodbiorcy();
            // Clearing the lines leaves the final values dependent only on the writes that follow.
            Baza.Wykonaj("delete from dok_dz_zawart where ddout_id=" + id);
            // ws_eodbiorcy writes 5 and then 6 for QBNP1; the check expects 6, so the later value
            // replaces the earlier one.
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, b.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "QBNP1", "3", "5"));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, b.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "QBNP1", "3", "6"));
            var c = new ws_ekierowca();
            // ws_ekierowca writes 7 and then 8 for QBNP2, and the check expects 8 under k[2].
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, c.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "QBNP2", "3", "7"));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, c.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "QBNP2", "3", "8"));
            // zddout_ilosc_braki must hold the last shortage value sent by each service, not a
            // sum.
            Assert.Equal("6", Pole("select zddout_ilosc_braki from dok_dz_zawart where ddout_id=" + id + " and prod_id=" + k[1]));
            Assert.Equal("8", Pole("select zddout_ilosc_braki from dok_dz_zawart where ddout_id=" + id + " and prod_id=" + k[2]));
        }
    }
}
