/*
 * Checks the stock-document web methods of ws_esklep and ws_eodbiorca against the database, and
 * holds the fixtures and helpers that Dokumenty2Tests imports through using static. Each test
 * first calls Sklep with its own prefix, which removes and reinserts a shop, a second shop named
 * prefix + "N" and two products, so reruns find the same rows. Service answers come back as rows
 * separated by "!@$!" with fields joined by '#', read through Wiersz and L. Returns, deliveries,
 * stock-takings, MM moves and day settlements are each added twice to show the id is reused, then
 * filled with lines and listed back.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace solmevel.tests
{
    /// Stock documents of the shop app (ws_esklep): returns, deliveries, stock-taking, MM, RUD.
    public class DokumentyTests
    {
        /// <summary>
        /// These strings fill the first three arguments of every service call in this class and in
        /// Dokumenty2Tests; G is whatever Baza.G holds.
        /// </summary>
        internal const string U = "u", I = "1";
        internal static readonly string G = Baza.G;
        /// <summary>
        /// Document kind passed as the last argument of the ws_esklep return calls; other kinds
        /// such as "DEGUSTACJE" or "BRAKI W DOSTAWIE" lead to documents of their own.
        /// </summary>
        internal const string ZWR = "ZWROTY KOD-ILOŚĆ";

        /// A shop s (and s+"N"), products s+"P1" (code s+"K1") and s+"P2" (code s+"K2"); answers { shop id, P1 id, P2 id }.
        internal static string[] Sklep(string s)
        {
            // Old rows with the same names are deleted first, so a rerun leaves one row per name
            // and Id finds just that row. The prefix goes inside quoted SQL literals as is, so it
            // must not contain a quote. The products get prod_numer_id 1 and 2 and the codes
            // prefix + "K1" and prefix + "K2", which the _pkod methods look up.
            Baza.Wykonaj(
                "delete from kontrahenci where konh_naz_skrot in ('" + s + "','" + s + "N')",
                "insert into kontrahenci(konh_naz_skrot,konh_kod) values('" + s + "','" + s + "')",
                "insert into kontrahenci(konh_naz_skrot,konh_kod) values('" + s + "N','" + s + "N')",
                "delete from produkty where prod_naz_skrot in ('" + s + "P1','" + s + "P2')",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod,dozam,prod_on,act_mobile_sklep,act_zwr,act_sale,no_act_rei_sklep,prod_numer_id,id_grprod)"
                    + " values('" + s + "P1','" + s + " pierwszy','" + s + "K1',1,1,1,1,1,0,1,0)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod,dozam,prod_on,act_mobile_sklep,act_zwr,act_sale,no_act_rei_sklep,prod_numer_id,id_grprod)"
                    + " values('" + s + "P2','" + s + " drugi','" + s + "K2',1,1,1,1,1,0,2,0)");
            return new[] { Id("kontrahenci", "konh_id", "konh_naz_skrot", s), Id("produkty", "prod_id", "prod_naz_skrot", s + "P1"), Id("produkty", "prod_id", "prod_naz_skrot", s + "P2") };
        }

        /// <summary>
        /// Builds "select id from t where pole='w'". For example, Id("produkty", "prod_id",
        /// "prod_naz_skrot", "EZWP1") asks for the prod_id of EZWP1 and answers the single value
        /// Baza.Wartosc gives.
        /// </summary>
        static string Id(string t, string id, string pole, string w)
        {
            return Baza.Wartosc("select " + id + " from " + t + " where " + pole + "='" + w + "'");
        }

        /// The fields of the row of a '#'-joined answer that starts with key.
        internal static string[] Wiersz(string odp, string klucz)
        {
            // RemoveEmptyEntries drops the empty piece after the trailing "!@$!". Matching on key
            // + "#" keeps key "12" from picking a row that starts with "123#".
            var w = odp.Split(new[] { "!@$!" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(r => r.StartsWith(klucz + "#"));
            Assert.True(w != null, klucz + " not in: " + odp);
            // Field 0 is the key itself, and the trailing '#' leaves an empty last field:
            // "7#EZW#5#" gives { "7", "EZW", "5", "" }.
            return w.Split('#');
        }

        /// A second return of shop k today with 2 of product p.
        internal static void DrugiZwrot(string k, string p)
        {
            // The line goes to the highest ddout_id among the shop's returns, taken to be the
            // header just inserted, and carries 2 of product p.
            Baza.Wykonaj("insert into dok_dz(konh_id,ddout_data_wyst) values(" + k + ",getdate())",
                "insert into dok_dz_zawart(ddout_id,prod_id,zddout_ilosc) select max(ddout_id)," + p + ",2 from dok_dz where konh_id=" + k);
        }

        internal static decimal L(string s)
        {
            // Turns a decimal comma into a dot before parsing invariantly, so "9,5" and "9.5" both
            // give 9.5m; an empty or null string throws.
            return decimal.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        [Fact]
        public void EsklepZwrotyDokumentLinieLista()
        {
            var s = new ws_esklep();
            var k = Sklep("EZW");
            var id = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EZW", "0", "", "", "", ZWR);
            Assert.Equal(id, s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EZW", "0", "", "", "", ZWR));
            // The same product can be given three ways: by short name, by product code (_pkod;
            // EZWK2 is P2) or by id (_pid). P1 gets 2 by name and then 5 by id, and the list shows
            // 5, so the id call replaced the line added by name.
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dd", "dok_dz", id, "EZWP1", "2", "", ZWR));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje_pkod(U, G, I, "dok_dd", "dok_dz", id, "EZWK2", "3", "", ZWR));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje_pid(U, G, I, "dok_dd", "dok_dz", id, k[1], "5", "", ZWR));
            // An unknown name answers "Brak ASORTYMENTU :" followed by the name.
            Assert.Equal("Brak ASORTYMENTU :EZWX", s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dd", "dok_dz", id, "EZWX", "1", "", ZWR));
            var lista = s.mk_Zwroty_Lista_pozycje(U, G, I, "EZW", "", "0", "", "dok_dd", "dok_dz", ZWR);
            Assert.Equal(5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(3m, L(Wiersz(lista, k[2])[2]));
            var lista2 = s.mk_Zwroty_Lista_pozycje2(U, G, I, "EZW", "", "dok_dz");
            Assert.Equal(5m, L(Wiersz(lista2, k[1])[3]));
            // After DrugiZwrot adds 2 of P1 in another return of the shop, field 3 grows from 5 to
            // 7.
            DrugiZwrot(k[0], k[1]);
            Assert.Equal(7m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "EZW", "", "dok_dz"), k[1])[3]));
        }

        [Fact]
        public void EsklepZwrotJakosciowyIDegustacjaMajaSwojeDokumentyIPola()
        {
            var s = new ws_esklep();
            var k = Sklep("EZJ");
            var z = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EZJ", "0", "", "", "", ZWR);
            var zj = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EZJ", "0", "", "", "", "ZWROT JAKOŚCIOWY WYBRAKÓW");
            // A return of another kind gets a separate document, and asking again for that kind
            // gives back the same one.
            Assert.NotEqual(z, zj);
            Assert.Equal(zj, s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EZJ", "0", "", "", "", "ZWROT JAKOŚCIOWY WYBRAKÓW"));
            var d = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EZJ", "0", "", "", "", "DEGUSTACJE");
            s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dd", "dok_dz", d, "EZJP1", "4", "", "DEGUSTACJE");
            // The list is requested with kind "DEGUSTACJE" and shows the 4 added to that document.
            var lista = s.mk_Zwroty_Lista_pozycje(U, G, I, "EZJ", "", "0", "", "dok_dd", "dok_dz", "DEGUSTACJE");
            Assert.Equal(4m, L(Wiersz(lista, k[1])[2]));
        }
        /// A delivery numbered nr from the head office to shop k (status 0, not confirmed) with line p of quantity q; answers its id.
        internal static string Dostawa(string k, string nr, string p, string q)
        {
            Baza.Wykonaj("insert into dok_dd(konh_id,id_sklepu,status_id,ddout_data_wyst,ddout_data_sprz,ddout_numer,zmiany_nr,id_grprod,numer_dok_wis) values(" + k + ",0,0,getdate(),getdate(),'" + nr + "',1,0,'')");
            // The id is read back by number, so each test gives its delivery its own number
            // (EDS/1, ODS/1).
            var id = Baza.Wartosc("select max(ddout_id) from dok_dd where ddout_numer='" + nr + "'");
            // Quantity q goes into both zddout_ilosc and ilosc_na_magazyn.
            Baza.Wykonaj("insert into dok_dd_zawart(ddout_id,prod_id,zddout_ilosc,ilosc_na_magazyn,id_poz) values(" + id + "," + p + "," + q + "," + q + ",1)");
            return id;
        }

        [Fact]
        public void EsklepDostawyListaPotwierdzenieIWprowadzenie()
        {
            var s = new ws_esklep();
            var k = Sklep("EDS");
            var dd = Dostawa(k[0], "EDS/1", k[1], "4");
            // The delivery list answer is compared whole: id, number, "Centrala", two more fields
            // and the row separator.
            Assert.Equal(dd + "#EDS/1#Centrala#1#1#!@$!", s.mk_dost_Lista(U, G, I, "EDS", "", "0", "", "dok_dd"));
            // Unconfirmed deliveries are listed by number.
            Assert.Equal("EDS/1#!@$!", s.mk_czy_sa_dokumenty_do_potwierdzenia(U, G, I, "EDS", "", "", "dok_dd", ""));
            Assert.Equal(4m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "EDS", "", "0", "", "", "dok_dd", "dok_dz"), k[1])[2]));
            var zw = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EDS", "0", "", "", "", "BRAKI W DOSTAWIE");
            s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dd", "dok_dz", zw, "EDSP1", "1", "", "BRAKI W DOSTAWIE");
            // This confirmation takes the delivery id and the shortage-return id together.
            // Afterwards nothing is left to confirm ("!pusta!") and the return's status_id is 0.
            Assert.Equal("mk_Potw_Dost_zmienStatus:wykonano", s.mk_Potw_Dost_zmienStatus(U, G, I, dd, zw, "dok_dd", "dok_dz"));
            Assert.Equal("!pusta!", s.mk_czy_sa_dokumenty_do_potwierdzenia(U, G, I, "EDS", "", "", "dok_dd", ""));
            Assert.Equal("0", Baza.Wartosc("select status_id from dok_dz where ddout_id=" + zw));
            var w = Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "EDS", "", "0", "", "", "dok_dd", "dok_dz"), k[1]);
            // Field 4 holds 3, the 4 delivered less the 1 on the shortage return, and field 6
            // holds that 1.
            Assert.Equal(3m, L(w[4]));
            Assert.Equal(1m, L(w[6]));

            var nowa = s.mk_Dodaj_dost(U, G, I, "dok_dd", "EDS", "0", "", "");
            Assert.Equal(nowa, s.mk_Dodaj_dost(U, G, I, "dok_dd", "EDS", "0", "", ""));
            // P2 is added with 6 and then 7, and the list filtered by the new delivery's id shows
            // 7.
            Assert.Equal("mk_Dodaj_dost_pozycje:" + nowa, s.mk_Dodaj_dost_pozycje(U, G, I, "dok_dd", nowa, "EDSP2", "6"));
            Assert.Equal("mk_Dodaj_dost_pozycje:" + nowa, s.mk_Dodaj_dost_pozycje(U, G, I, "dok_dd", nowa, "EDSP2", "7"));
            Assert.Equal(7m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "EDS", "", "0", "", nowa, "dok_dd", "dok_dz"), k[2])[2]));
            // Passing the new delivery's id ties the shortage return to it; its 2 of P2 then
            // appear in field 6 of that delivery's list.
            var bn = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "EDS", "0", "", "", nowa, "BRAKI W DOSTAWIE");
            s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dd", "dok_dz", bn, "EDSP2", "2", "", "BRAKI W DOSTAWIE");
            Assert.Equal(2m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "EDS", "", "0", "", nowa, "dok_dd", "dok_dz"), k[2])[6]));
        }

        [Fact]
        public void EsklepInwentaryzacja()
        {
            var s = new ws_esklep();
            var k = Sklep("EIN");
            var id = s.mk_Dodaj_inw(U, G, I, "dok_rei", "EIN", "0", "", "");
            Assert.Equal(id, s.mk_Dodaj_inw(U, G, I, "dok_rei", "EIN", "0", "", ""));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "EINP1", "7"));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje_pkod(U, G, I, "dok_rei", id, "EINK2", "8"));
            // The product id with "9,5" replaces the 7 of P1 that was added by name.
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje_pid(U, G, I, "dok_rei", id, k[1], "9,5"));
            Assert.Equal("Brak ASORTYMENTU :EINX", s.mk_Dodaj_inw_pozycje_pkod(U, G, I, "dok_rei", id, "EINX", "1"));
            var lista = s.mk_inw_Lista_pozycje(U, G, I, "EIN", "", "0", "");
            Assert.Equal(9.5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(8m, L(Wiersz(lista, k[2])[2]));
        }

        [Fact]
        public void EsklepPrzesunieciaMM()
        {
            var s = new ws_esklep();
            var k = Sklep("EMM");
            // Moves go from shop EMM to the second shop EMMN that Sklep creates.
            var mm = s.mk_Dodaj_MM(U, G, I, "dok_dd", "EMM", "0", "EMMN", "");
            Assert.Equal(mm, s.mk_Dodaj_MM(U, G, I, "dok_dd", "EMM", "0", "EMMN", ""));
            Assert.Equal("mk_Dodaj_MM_pozycje:" + mm, s.mk_Dodaj_MM_pozycje(U, G, I, "dok_dd", "dok_dz", mm, "EMMP1", "2", ""));
            Assert.Equal("mk_Dodaj_MM_pozycje:" + mm, s.mk_Dodaj_MM_pozycje_pid(U, G, I, "dok_dd", mm, k[2], "3", "dok_dz", ""));
            Assert.Equal("Brak ASORTYMENTU :EMMX", s.mk_Dodaj_MM_pozycje(U, G, I, "dok_dd", "dok_dz", mm, "EMMX", "1", ""));
            // The MM list can be filtered by document id or, with an empty id, by the target shop
            // name.
            Assert.Equal(2m, L(Wiersz(s.mk_MM_Lista_pozycje(U, G, I, "EMM", "", "0", "", mm, "", "dok_dd"), k[1])[2]));
            Assert.Equal(3m, L(Wiersz(s.mk_MM_Lista_pozycje(U, G, I, "EMM", "", "0", "", "", "EMMN", "dok_dd"), k[2])[2]));
        }

        /// Three RUD items for the day settlement.
        internal static void Rud()
        {
            // Fixed ids 901–903 are deleted first so reruns can insert them again; the tests refer
            // to the items by these ids.
            Baza.Wykonaj("delete from s_RUD where id_RUD in (901,902,903)",
                "insert into s_RUD(id_RUD,Nazwa,active,id_lp,Rodzajpola,komunikat) values(901,'Gotówka',1,1,1,'')",
                "insert into s_RUD(id_RUD,Nazwa,active,id_lp,Rodzajpola,komunikat) values(902,'Karty',1,2,1,'')",
                "insert into s_RUD(id_RUD,Nazwa,active,id_lp,Rodzajpola,komunikat) values(903,'Bony',1,3,1,'')");
        }

        [Fact]
        public void EsklepRozliczenieDniaRUD()
        {
            var s = new ws_esklep();
            Sklep("ERU");
            Rud();
            var id = s.mk_Dodaj_RUD(U, G, I, "ERU");
            Assert.Equal(id, s.mk_Dodaj_RUD(U, G, I, "ERU"));
            // Item 901 is entered as 12,5 and then 13; the list keeps 13.
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "901", "12,5"));
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "902", "7"));
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "901", "13"));
            var lista = s.mk_RUD_lista(U, G, I, "ERU", "");
            // Rows are keyed by document id and item id ("id#901"), and field 3 holds the amount.
            Assert.Equal(13m, L(Wiersz(lista, id + "#901")[3]));
            Assert.Equal(7m, L(Wiersz(lista, id + "#902")[3]));
            // Moves the document's creation time and its lines' operation time two hours back.
            Baza.Wykonaj("update dok_rud set data_utworzenia=dateadd(hour,-2,getdate()) where ddout_id=" + id, "update dok_rud_zawart set zdata_operacji=dateadd(hour,-2,getdate()) where ddout_id=" + id);
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "903", "2"));
            lista = s.mk_RUD_lista(U, G, I, "ERU", "");
            // Field 5 is empty for 901 and holds "Upłynął czas na modyfikację" for 903, the item
            // added after the times were moved back.
            Assert.Equal("", Wiersz(lista, id + "#901")[5]);
            Assert.Equal("Upłynął czas na modyfikację", Wiersz(lista, id + "#903")[5]);
        }
        [Fact]
        public void EodbiorcaZwrotyDokumentLinieLista()
        {
            var s = new ws_eodbiorca();
            var k = Sklep("OZW");
            // Follows the same flow as the ws_esklep return test, without the table-name and kind
            // arguments; unknown names get the same "Brak ASORTYMENTU :" answer.
            var id = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "OZW", "0", "", "", "", "");
            Assert.Equal(id, s.mk_Dodaj_zwr(U, G, I, "dok_dz", "OZW", "0", "", "", "", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "OZWP1", "2", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje_pkod(U, G, I, "dok_dz", id, "OZWK2", "3", ""));
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + id, s.mk_Dodaj_zwr_pozycje_pid(U, G, I, "dok_dz", id, k[1], "5", ""));
            Assert.Equal("Brak ASORTYMENTU :OZWX", s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", id, "OZWX", "1", ""));
            var lista = s.mk_Zwroty_Lista_pozycje(U, G, I, "OZW", "", "0", "");
            Assert.Equal(5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(3m, L(Wiersz(lista, k[2])[2]));
            Assert.Equal(5m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "OZW", ""), k[1])[3]));
            DrugiZwrot(k[0], k[1]);
            Assert.Equal(7m, L(Wiersz(s.mk_Zwroty_Lista_pozycje2(U, G, I, "OZW", ""), k[1])[3]));
        }

        [Fact]
        public void EodbiorcaDostawyListaPotwierdzenieIWprowadzenie()
        {
            var s = new ws_eodbiorca();
            var k = Sklep("ODS");
            var dd = Dostawa(k[0], "ODS/1", k[1], "4");
            Assert.Equal(dd + "#ODS/1#Centrala#1#1#!@$!", s.mk_dost_Lista(U, G, I, "ODS", "", "0", ""));
            Assert.Equal("ODS/1#!@$!", s.mk_czy_sa_dokumenty_do_potwierdzenia(U, G, I, "ODS", "", ""));
            Assert.Equal(4m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "ODS", "", "0", "", ""), k[1])[2]));
            // The line has an empty quantity and 1 in the last argument; after confirmation, field
            // 4 of the delivery list shows 4 − 1 = 3.
            var zw = s.mk_Dodaj_zwr(U, G, I, "dok_dz", "ODS", "0", "", "", "B", "");
            Assert.Equal("mk_Dodaj_zwr_pozycje:" + zw, s.mk_Dodaj_zwr_pozycje(U, G, I, "dok_dz", zw, "ODSP1", "", "1"));
            // Like ws_esklep, ws_eodbiorca confirms with the delivery and return ids, and
            // afterwards has nothing left to confirm.
            Assert.Equal("mk_Potw_Dost_zmienStatus:wykonano", s.mk_Potw_Dost_zmienStatus(U, G, I, dd, zw));
            Assert.Equal("!pusta!", s.mk_czy_sa_dokumenty_do_potwierdzenia(U, G, I, "ODS", "", ""));
            Assert.Equal(3m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "ODS", "", "0", "", ""), k[1])[4]));

            var nowa = s.mk_Dodaj_dost(U, G, I, "dok_dd", "ODS", "0", "", "");
            Assert.Equal(nowa, s.mk_Dodaj_dost(U, G, I, "dok_dd", "ODS", "0", "", ""));
            Assert.Equal("mk_Dodaj_dost_pozycje:" + nowa, s.mk_Dodaj_dost_pozycje(U, G, I, "dok_dd", nowa, "ODSP2", "6"));
            // The list filtered by the new delivery's id shows 6 of P2.
            Assert.Equal(6m, L(Wiersz(s.mk_dost_Lista_pozycje(U, G, I, "ODS", "", "0", "", nowa), k[2])[2]));
        }

        [Fact]
        public void EodbiorcaInwentaryzacja()
        {
            var s = new ws_eodbiorca();
            var k = Sklep("OIN");
            var id = s.mk_Dodaj_inw(U, G, I, "dok_rei", "OIN", "0", "", "");
            Assert.Equal(id, s.mk_Dodaj_inw(U, G, I, "dok_rei", "OIN", "0", "", ""));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje(U, G, I, "dok_rei", id, "OINP1", "7"));
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje_pkod(U, G, I, "dok_rei", id, "OINK2", "8"));
            // 9,5 given by product id replaces the 7 of P1; P2 keeps the 8 entered by code.
            Assert.Equal("mk_Dodaj_inw_pozycje:" + id, s.mk_Dodaj_inw_pozycje_pid(U, G, I, "dok_rei", id, k[1], "9,5"));
            var lista = s.mk_inw_Lista_pozycje(U, G, I, "OIN", "", "0", "");
            Assert.Equal(9.5m, L(Wiersz(lista, k[1])[2]));
            Assert.Equal(8m, L(Wiersz(lista, k[2])[2]));
        }

        [Fact]
        public void EodbiorcaPrzesunieciaMM()
        {
            var s = new ws_eodbiorca();
            var k = Sklep("OMM");
            var mm = s.mk_Dodaj_MM(U, G, I, "dok_dd", "OMM", "0", "OMMN", "");
            Assert.Equal(mm, s.mk_Dodaj_MM(U, G, I, "dok_dd", "OMM", "0", "OMMN", ""));
            Assert.Equal("mk_Dodaj_MM_pozycje:" + mm, s.mk_Dodaj_MM_pozycje(U, G, I, "dok_dd", mm, "OMMP1", "2"));
            Assert.Equal("mk_Dodaj_MM_pozycje:" + mm, s.mk_Dodaj_MM_pozycje_pid(U, G, I, "dok_dd", mm, k[2], "3"));
            Assert.Equal(2m, L(Wiersz(s.mk_MM_Lista_pozycje(U, G, I, "OMM", "", "0", "", mm, ""), k[1])[2]));
            // With an empty document id, the list is filtered by target shop OMMN.
            Assert.Equal(3m, L(Wiersz(s.mk_MM_Lista_pozycje(U, G, I, "OMM", "", "0", "", "", "OMMN"), k[2])[2]));
        }

        [Fact]
        public void EodbiorcaRozliczenieDniaRUD()
        {
            var s = new ws_eodbiorca();
            Sklep("ORU");
            Rud();
            var id = s.mk_Dodaj_RUD(U, G, I, "ORU");
            Assert.Equal(id, s.mk_Dodaj_RUD(U, G, I, "ORU"));
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "901", "12,5"));
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "901", "13"));
            // Moves the creation and operation times two hours back before 902 is added.
            // Afterwards 901 shows no message in field 5, while 902 shows "Upłynął czas na
            // modyfikację".
            Baza.Wykonaj("update dok_rud set data_utworzenia=dateadd(hour,-2,getdate()) where ddout_id=" + id, "update dok_rud_zawart set zdata_operacji=dateadd(hour,-2,getdate()) where ddout_id=" + id);
            Assert.Equal("mk_Dodaj_RUD_pozycje:" + id, s.mk_Dodaj_RUD_pozycje(U, G, I, id, "902", "7"));
            var lista = s.mk_RUD_lista(U, G, I, "ORU", "");
            Assert.Equal(13m, L(Wiersz(lista, id + "#901")[3]));
            Assert.Equal("", Wiersz(lista, id + "#901")[5]);
            Assert.Equal("Upłynął czas na modyfikację", Wiersz(lista, id + "#902")[5]);
        }
    }
}
