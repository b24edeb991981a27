/*
 * Seeds one fixed set of contractors, products, groups and BUL documents for shop SK1, then checks
 * the '#'-joined lists and product cards that ws_esklep, ws_esklepy, ws_eodbiorca, ws_eodbiorcy
 * and ws_ekierowca build from it. Every test calls Dane first, so each starts from the same rows
 * whatever ran before it, and some then add setup rows of their own. Dane writes headers and
 * contents through Dok, and Karta turns the expected sale figures into a regex. Because of that
 * regex, one card check fits services that add sales up differently.
 */
using System;
using Xunit;

namespace solmevel.tests
{
    /// Lists of the shop, customer and driver apps: menus and groups, shops and contractors, products and the product card.
    public class ListyTests
    {
        /// <summary>
        /// Passed unchanged as the first and third argument of every service call in this class.
        /// </summary>
        const string U = "u", I = "1";
        static readonly string G = Baza.G;

        /// Shop SK1 (801), customers OD1 and OD2 (a stationary shop), supplier DOST, an inactive one; three products in groups;
        /// for BUL in SK1: orders, sales, deliveries, invoices and returns of yesterday and today, and the stock.
        static void Dane()
        {
            // The setup keys that some tests insert are removed here, so a key left by one test
            // (psp1027 shortens the course list) cannot change another test's result. Contractors,
            // their parameters, products and groups are emptied whole, so the lists below see only
            // these rows. The expected lists rest on these flags: STARY is inactive, only OD2 has
            // jestsklepStacionarny 1, CIA has DOZAM 0 and act_sale_sklep 0, OFF has prod_on 0, and
            // PUSTA holds no product.
            Baza.Wykonaj(
                "delete from setup where nazwa in ('psp1027','psp1037','Set_Ilość_Kursów','psp1047','sklepywosobnejbazie','Importzamówieńzposwrozbiciunagrupyprodukcyjne','psp856')",
                "delete from setup_zm where nazwa like 'Data_zamówienia_świątecznego%'",
                "delete from kontrahenci", "delete from kontrahenci_parametry", "delete from produkty",
                "delete from s_grupy", "delete from s_grupy_produkcyjne", "delete from S_zamowienia_rodzaje",
                "insert into kontrahenci(konh_id,konh_naz_skrot,konh_nazwa,KartotekaKH,konh_activ,Przedstawiciel) values(801,'SK1','Sklep Jeden','KS',1,'P1'),(802,'OD1','Odbiorca Jeden','KO',1,'P1'),(803,'DOST','Dostawca','KD',1,''),(804,'OD2','Odbiorca Dwa','KO',1,''),(805,'STARY','Stary','KO',0,'')",
                "insert into kontrahenci_parametry(konh_id,ActMagazyn,jestsklepStacionarny) values(801,0,0),(802,0,0),(803,1,0),(804,0,1),(805,0,0)",
                "insert into produkty(prod_id,prod_naz_skrot,prod_nazwa_id,prod_numer_id,prod_on,act_sale,act_sale_sklep,DOZAM,grupa2,id_grprod) values(901,'BUL','Bułka',1,1,1,1,1,'PIECZYWO',1),(902,'CIA','Ciasto',2,1,1,0,0,'CUKIERNIA',2),(903,'OFF','Wycofany',3,0,1,1,1,'STARE',3)",
                "insert into s_grupy(nazwa) values('PIECZYWO'),('CUKIERNIA'),('STARE'),('PUSTA')",
                "insert into s_grupy_produkcyjne(id_grprod,Grupa_w_Zam) values(1,'Piekarnia'),(2,'Cukiernia'),(3,'Stara')",
                "insert into S_zamowienia_rodzaje(nazwa,ACTIVE,act_ezam) values('Torty',1,1),('Stare',1,0)");
            // Contents are deleted before their headers because the subquery finds the contents
            // through the headers. The stock of BUL in SK1 is set to 12, the last field of the
            // card.
            Baza.Wykonaj("delete from dok_zam_zawart where zam_id in (select zam_id from dok_zam where konh_id=801)", "delete from dok_zam where konh_id=801",
                "delete from stany_magazynowe where id_sklepu=801",
                "insert into stany_magazynowe(id_sklepu,prod_id,ILOSC_RAZEM) values(801,901,12)");
            // dok_par ties a receipt to its shop through id_sklepu and the other tables use
            // konh_id. Each table's contents go before its headers, for the same reason as the
            // orders.
            foreach (var t in new[] { "dok_par", "dok_dd", "dok_fak", "dok_pw", "dok_dz" })
                Baza.Wykonaj("delete from " + t + "_zawart where ddout_id in (select ddout_id from " + t + " where " + (t == "dok_par" ? "id_sklepu" : "konh_id") + "=801)",
                    "delete from " + t + " where " + (t == "dok_par" ? "id_sklepu" : "konh_id") + "=801");
            // Extra content columns: sp takes a sale's operation date, and zw takes the six return
            // quantity columns that Dok fills with zeros for dok_pw.
            const string sp = ",zdata_operacji", zw = ",zddout_ilosc_braki,ZDDOUT_ILOSC_BRAKI_unas,ZDDOUT_ILOSC_UTYLIZACJA,ZDDOUT_ILOSC_zwrotznadwyzki,ZDDOUT_ILOSC_NIEWROCILO,ZDDOUT_ILOSC_WYBRAKI";
            // d counts days back, 1 for yesterday and 0 for today. Quantities are: order 7-2d (5,
            // then 7), receipt 4-d (3, then 4) and delivery 1+d (2, then 1). These are the figures
            // the card assertions expect.
            foreach (var d in new[] { 1, 0 })
            {
                // max(zam_id) picks the header just inserted, as long as ids grow, and only ilosc1
                // is non-zero.
                Baza.Wykonaj("insert into dok_zam(konh_id,data) values(801,getdate()-" + d + ")",
                    "insert into dok_zam_zawart(zam_id,prod_id,ilosc1,ilosc2,ilosc3,ilosc4,ilosc5,ilosc6,ilosc7,ilosc8) select max(zam_id),901," + (7 - 2 * d) + ",0,0,0,0,0,0,0 from dok_zam");
                Dok("dok_par(konh_id,id_sklepu", "802,801", d, 4 - d, sp, ",getdate()-" + d); // a receipt: konh_id is the buyer
                // A delivery from SK1 to itself: konh_id and id_sklepu are both 801.
                Dok("dok_dd(konh_id,id_sklepu", "801,801", d, 1 + d, sp, ",getdate()-" + d);
            }
            // An invoice of 1 BUL, zbiorcza 0, dated yesterday.
            Dok("dok_fak(zbiorcza,konh_id", "0,801", 1, 1, sp, ",getdate()-1");
            // dok_pw and dok_dz each get one row of 1 BUL dated yesterday, with all their extra
            // quantity columns zero.
            Dok("dok_pw(konh_id", "801", 1, 1, zw, ",0,0,0,0,0,0");
            Dok("dok_dz(konh_id", "801", 1, 1, ",zddout_ilosc_braki", ",0");
        }

        /// <summary>
        /// tabKol is a table name followed by a column list that is still open, e.g.
        /// "dok_fak(zbiorcza,konh_id". Dok closes it with ddout_data_wyst and dates the header dni
        /// days back. t is the text before '(' (here dok_fak), so the one content row of ilosc BUL
        /// goes to dok_fak_zawart. zKol and zWart are appended after zddout_ilosc and its value,
        /// and must hold the same number of items.
        /// </summary>
        static void Dok(string tabKol, string wart, int dni, int ilosc, string zKol, string zWart)
        {
            var t = tabKol.Substring(0, tabKol.IndexOf('('));
            // max(ddout_id) binds the content row to the header just inserted, assuming ids
            // increase.
            Baza.Wykonaj("insert into " + tabKol + ",ddout_data_wyst) values(" + wart + ",getdate()-" + dni + ")",
                "insert into " + t + "_zawart(ddout_id,prod_id,zddout_ilosc" + zKol + ") select max(ddout_id),901," + ilosc + zWart + " from " + t);
        }

        /// The card of BUL in SK1: yesterday's and today's order, sale, return, the last sale's time and the stock.
        static void Karta(int wczoraj, int dzis, string karta)
        {
            const string z = @"(\.0+)?#"; // the quantity columns' scale stays, as in T-SQL
            // wczoraj and dzis are the only figures that change between calls. Each number may
            // carry a zero fraction and each field ends with '#'. The update time must be
            // non-empty and must not start with '-'.
            Assert.Matches("^Nazwa:Bułka#Wczorajsze zamówienie:5" + z + "Wczorajsza Sprzedaż:" + wczoraj + z + "Wczorajszy Zwrot:1" + z + "Zamówiono na dziś:7" + z
                + "Sprzedano dziś:" + dzis + z + "Godzina aktualizacji sprzedaży:[^-#][^#]*#Stan na sklepie:12(\\.0+)?$", karta);
        }

        // ---------- 1. menus, courses, groups, day parameters ----------

        [Fact]
        public void Esklep_MenuKursyGrupy()
        {
            Dane();
            var s = new ws_esklep();
            // Sets three courses and two document kinds. It also adds a holiday date five days
            // ahead, whose DNI1 label this service appends to its document kinds.
            Baza.Wykonaj("insert into setup(nazwa,wartosc,user_id) values('Set_Ilość_Kursów','3',0),('psp1037','DOSTAWA#ZWROTY',0),('psp1047','1',0)",
                "insert into setup_zm(nazwa,wartosc) values('Data_zamówienia_świątecznego_YYYY_MM_DD','" + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd") + "'),('Data_zamówienia_świątecznego_YYYY_MM_DD_DNI1','24.12')");
            // Set_Ilość_Kursów 3 yields three courses. The other services, with the key deleted by
            // Dane, answer 1#2#.
            Assert.Equal("1#2#3#", s.Wypisz_kursy(U, G, I, "SK1"));
            Assert.Equal("DOSTAWA#ZWROTY#ZAMÓWIENIE ŚWIĄTECZNE 24.12", s.Wypisz_rodzaje_dokumentow(U, G, I, ""));
            // Torty, with act_ezam 1, follows the production groups with the RODZ: prefix. Stare,
            // with act_ezam 0, is absent, and so is the group Stara, whose only product is off.
            // With ZWR no order kinds are added.
            Assert.Equal("Cukiernia#Piekarnia#RODZ:Torty", s.ListaGrProdZam(U, G, I, "ZAM"));
            Assert.Equal("Cukiernia#Piekarnia", s.ListaGrProdZam(U, G, I, "ZWR"));
            // With ZAM only PIECZYWO remains, because CUKIERNIA's only product CIA has DOZAM 0.
            // With an empty kind both active groups appear, leaving out STARE (its product is off)
            // and PUSTA (it has no product).
            Assert.Equal("PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", "ZAM"));
            Assert.Equal("CUKIERNIA#PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", ""));
            // A column argument that is more than a bare column name returns Błąd. The other
            // services check the same with a trailing --, a table prefix and an empty name.
            Assert.Equal("Błąd", s.ListaGrAsoZam(U, G, I, "grupa2 or 1=1", ""));
            // The expected prefix differs on Saturdays, and the rest of the answer is not checked.
            Assert.StartsWith(DateTime.Today.DayOfWeek == DayOfWeek.Saturday ? "3#0#" : "2#0#", s.mk_parametrygrupy(U, G, I, ""));
            // psp1027 replaces the course count with its own list.
            Baza.Wykonaj("insert into setup(nazwa,wartosc,user_id) values('psp1027','1#2#',0)");
            Assert.Equal("1#2#", s.Wypisz_kursy(U, G, I, "SK1"));
        }

        [Fact]
        public void Esklepy_MenuKursyGrupy()
        {
            Dane();
            var s = new ws_esklepy();
            Assert.Equal("WYBIERZ SKLEP", s.Wypisz_menu1(U, G, I));
            Assert.StartsWith("NOTATKI#", s.Wypisz_rodzaje_dokumentow(U, G, I, ""));
            Assert.Equal("1#2#", s.Wypisz_kursy(U, G, I, "SK1"));
            Assert.Equal("PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", "ZAM"));
            Assert.Equal("CUKIERNIA#PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", ""));
            Assert.Equal("Błąd", s.ListaGrAsoZam(U, G, I, "grupa2--", ""));
            // After a group name the answer carries tomorrow's date in the current culture's short
            // date format.
            Assert.StartsWith("1#0#" + DateTime.Today.AddDays(1).ToShortDateString(), s.mk_parametrygrupy(U, G, I, "piekarnia"));
        }

        [Fact]
        public void Eodbiorca_MenuKursyGrupy()
        {
            Dane();
            var s = new ws_eodbiorca();
            // Same holiday date as in the shop test, but with a DNI2 label, which this service
            // appends instead.
            Baza.Wykonaj("insert into setup_zm(nazwa,wartosc) values('Data_zamówienia_świątecznego_YYYY_MM_DD','" + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd") + "'),('Data_zamówienia_świątecznego_YYYY_MM_DD_DNI2','23.12')");
            Assert.Equal("!pusta!", s.Wypisz_menu1(U, G, I));
            Assert.EndsWith("#ROZLICZENIE DZIENNE UTARGU#ZAMÓWIENIE ŚWIĄTECZNE 23.12", s.Wypisz_rodzaje_dokumentow(U, G, I, ""));
            Assert.Equal("1#2#", s.Wypisz_kursy(U, G, I, "SK1"));
            Assert.Equal("PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", "ZAM"));
            Assert.Equal("CUKIERNIA#PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", ""));
            Assert.StartsWith(DateTime.Today.DayOfWeek == DayOfWeek.Saturday ? "2#0#" : "1#0#", s.mk_parametrygrupy(U, G, I, ""));
        }

        [Fact]
        public void Eodbiorcy_MenuKursyGrupy()
        {
            Dane();
            var s = new ws_eodbiorcy();
            Assert.Equal("WYBIERZ SKLEP#OBROTY WG SKLEPÓW", s.Wypisz_menu1(U, G, I));
            Assert.Contains("#ZADŁUŻENIE#", s.Wypisz_rodzaje_dokumentow(U, G, I, ""));
            Assert.Equal("1#2#", s.Wypisz_kursy(U, G, I, "SK1"));
            Assert.Equal("PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", "ZAM"));
            Assert.Equal("Błąd", s.ListaGrAsoZam(U, G, I, "", ""));
            Assert.StartsWith("1#0#", s.mk_parametrygrupy(U, G, I, "piekarnia"));
            // mk_parametrygrupy2 follows the Saturday rule that ws_esklep uses for
            // mk_parametrygrupy.
            Assert.StartsWith(DateTime.Today.DayOfWeek == DayOfWeek.Saturday ? "3#0#" : "2#0#", s.mk_parametrygrupy2(U, G, I, ""));
        }

        [Fact]
        public void Ekierowca_MenuKursyGrupy()
        {
            Dane();
            var s = new ws_ekierowca();
            Assert.Equal("1#2#", s.Wypisz_kursy(U, G, I, "SK1"));
            Assert.Equal("NOTATKI#ZAMÓWIENIA#ZWROTY", s.Wypisz_rodzaje_dokumentow(U, G, I, ""));
            Assert.Equal("CUKIERNIA#PIECZYWO", s.ListaGrAsoZam(U, G, I, "grupa2", ""));
            Assert.Equal("Błąd", s.ListaGrAsoZam(U, G, I, "p.grupa2", ""));
            Assert.StartsWith("1#0#", s.mk_parametrygrupy(U, G, I, ""));
        }

        // ---------- 2. shops and contractors ----------

        [Fact]
        public void Esklep_SklepyIKontrahenci()
        {
            Dane();
            var s = new ws_esklep();
            // Only the KS contractor counts as a shop. Receivers are the two active KO rows sorted
            // by full name, with STARY left out as inactive. DOST, with KD, is the only supplier.
            Assert.Equal("Sklep Jeden", s.Wypisz_Sklepy(U, G, I));
            Assert.Equal("SK1", s.Wypisz_Sklepy_skrot(U, G, I));
            Assert.Equal("Odbiorca Dwa#Odbiorca Jeden", s.Wypisz_Odbiorcy(U, G, I));
            Assert.Equal("OD1#OD2", s.Wypisz_Odbiorcy_skrot(U, G, I));
            Assert.Equal("Dostawca", s.Wypisz_Dostawcy(U, G, I));
            Assert.Equal("DOST", s.Wypisz_Dostawcy_skrot(U, G, I));
            // Own shops are SK1 and OD2, the only one with jestsklepStacionarny 1, and naming SK1
            // leaves OD2 alone. The contractor list holds only OD1, the active KO row that is not
            // a stationary shop.
            Assert.Equal("OD2#SK1", s.Zwroc_List_SklepowWlasnych(U, G, I, ""));
            Assert.Equal("OD2", s.Zwroc_List_SklepowWlasnych(U, G, I, "SK1"));
            Assert.Equal("OD1", s.Zwroc_List_Kontrahentow(U, G, I));
        }

        [Fact]
        public void Esklepy_SklepyIKontrahenci()
        {
            Dane();
            var s = new ws_esklepy();
            Assert.Equal("OD1#OD2#SK1", s.Zwroc_List_Sklepow(U, G, I, "", ""));
            // P1 is the Przedstawiciel of SK1 and OD1. With shop SK1 and P1 only OD1 is left, and
            // among own shops only SK1 carries P1.
            Assert.Equal("OD1", s.Zwroc_List_Sklepow(U, G, I, "SK1", "P1"));
            Assert.Equal("OD2#SK1", s.Zwroc_List_SklepowWlasnych(U, G, I, "", ""));
            Assert.Equal("SK1", s.Zwroc_List_SklepowWlasnych(U, G, I, "", "P1"));
            Assert.Equal("OD1", s.Zwroc_List_Kontrahentow(U, G, I));
        }

        [Fact]
        public void Eodbiorca_SklepyIKontrahenci()
        {
            Dane();
            var s = new ws_eodbiorca();
            Assert.Equal("Sklep Jeden", s.Wypisz_Sklepy(U, G, I));
            Assert.Equal("SK1", s.Wypisz_Sklepy_skrot(U, G, I));
            Assert.Equal("Dostawca", s.Wypisz_Dostawcy(U, G, I));
            Assert.Equal("DOST", s.Wypisz_Dostawcy_skrot(U, G, I));
            Assert.Equal("Odbiorca Dwa#Odbiorca Jeden", s.Wypisz_Odbiorcy(U, G, I));
            Assert.Equal("OD1#OD2", s.Wypisz_Odbiorcy_skrot(U, G, I));
            Assert.Equal("OD2", s.Zwroc_List_SklepowWlasnych(U, G, I, "SK1"));
            Assert.Equal("OD1", s.Zwroc_List_Kontrahentow(U, G, I));
        }

        [Fact]
        public void Eodbiorcy_SklepyIKontrahenci()
        {
            Dane();
            var s = new ws_eodbiorcy();
            Assert.Equal("Sklep Jeden", s.Wypisz_Sklepy(U, G, I));
            Assert.Equal("SK1", s.Wypisz_Sklepy_skrot(U, G, I));
            Assert.Equal("Dostawca", s.Wypisz_Dostawcy(U, G, I));
            Assert.Equal("DOST", s.Wypisz_Dostawcy_skrot(U, G, I));
            Assert.Equal("Odbiorca Dwa#Odbiorca Jeden", s.Wypisz_Odbiorcy(U, G, I));
            Assert.Equal("OD1#OD2", s.Wypisz_Odbiorcy_skrot(U, G, I));
            // This service lists both receivers, and its second list returns the own shops.
            Assert.Equal("OD1#OD2", s.Zwroc_List_Kontrahentow(U, G, I));
            Assert.Equal("OD2#SK1", s.Zwroc_List_Kontrahentow2(U, G, I));
        }

        [Fact]
        public void Ekierowca_Kontrahenci()
        {
            Dane();
            Assert.Equal("OD1", new ws_ekierowca().Zwroc_List_Kontrahentow(U, G, I));
        }

        // ---------- 3. products for a shop and the product card ----------

        [Fact]
        public void Esklep_ProduktyIKarta()
        {
            Dane();
            var s = new ws_esklep();
            // Only BUL is returned by the short-code list. The name/code list also shows CIA here
            // and in ws_eodbiorca, but not in ws_esklepy or ws_ekierowca.
            Assert.Equal("BUL", s.Wypisz_Produkty_skrot_na_sklepie(U, G, I, "SK1"));
            Assert.Equal("Bułka/BUL/#Ciasto/CIA/", s.Wypisz_Produkty_skrot_na_sklepie2(U, G, I, "SK1"));
            // The card is requested by name/code entry with dok_pw as the table. Its sales 3 and 4
            // equal the receipt quantities alone.
            Karta(3, 4, s.Wypisz_Produkty_skrot_na_sklepie2_odp(U, G, I, "SK1", "Bułka/BUL/", "dok_pw"));
            Assert.Equal("!pusta!", s.Wypisz_Produkty_skrot_na_sklepie_odp(U, G, I, "SK1", "NIEMA", "dok_pw"));
            // A table argument with a trailing semicolon gives Błąd, and an unknown product gives
            // !pusta!.
            Assert.Equal("Błąd", s.Wypisz_Produkty_skrot_na_sklepie_odp(U, G, I, "SK1", "BUL", "dok_pw;"));
        }

        [Fact]
        public void Esklepy_ProduktyIKarta()
        {
            Dane();
            var s = new ws_esklepy();
            Assert.Equal("BUL", s.Wypisz_Produkty_skrot_na_sklepie(U, G, I, "SK1"));
            Assert.Equal("Bułka/BUL/", s.Wypisz_Produkty_skrot_na_sklepie2(U, G, I, "SK1"));
            // sales added up: yesterday receipt 3 + delivery 2 + invoice 1, today receipt 4 + delivery 1
            Karta(6, 5, s.Wypisz_Produkty_skrot_na_sklepie2_odp(U, G, I, "SK1", "Bułka/BUL/"));
            Assert.Equal("!pusta!", s.Wypisz_Produkty_skrot_na_sklepie_odp(U, G, I, "SK1", "NIEMA"));
        }

        [Fact]
        public void Eodbiorca_ProduktyIKarta()
        {
            Dane();
            var s = new ws_eodbiorca();
            Assert.Equal("BUL", s.Wypisz_Produkty_skrot_na_sklepie(U, G, I, "SK1"));
            Assert.Equal("Bułka/BUL/#Ciasto/CIA/", s.Wypisz_Produkty_skrot_na_sklepie2(U, G, I, "SK1"));
            Karta(3, 4, s.Wypisz_Produkty_skrot_na_sklepie2_odp(U, G, I, "SK1", "Bułka/BUL/"));
            // A name/code entry that matches no product gives !pusta!.
            Assert.Equal("!pusta!", s.Wypisz_Produkty_skrot_na_sklepie2_odp(U, G, I, "SK1", "Nie/MA/"));
        }

        [Fact]
        public void Eodbiorcy_ProduktyIKarta()
        {
            Dane();
            var s = new ws_eodbiorcy();
            Assert.Equal("BUL", s.Wypisz_Produkty_skrot_na_sklepie(U, G, I, "SK1"));
            // This service's card is requested by short code instead of by name/code entry.
            Karta(3, 4, s.Wypisz_Produkty_skrot_na_sklepie_odp(U, G, I, "SK1", "BUL"));
            // the customer's card (…2_odp goes to …_odp_go): deliveries in place of sales, no stock
            Assert.Matches(@"^Nazwa:Bułka#Wczorajsze zamówienie:5(\.0+)?#Wczorajsza dostawa:2(\.0+)?#Wczorajszy Zwrot:1(\.0+)?#Zamówiono na dziś:7(\.0+)?#dostawa dziś:1(\.0+)?##$",
                s.Wypisz_Produkty_skrot_na_sklepie2_odp(U, G, I, "SK1", "Bułka/BUL/"));
            Assert.Equal("!pusta!", s.Wypisz_Produkty_skrot_na_sklepie_odp_go(U, G, I, "SK1", "NIEMA"));
        }

        [Fact]
        public void Ekierowca_ProduktyIKarta()
        {
            Dane();
            var s = new ws_ekierowca();
            Assert.Equal("Bułka/BUL/", s.Wypisz_Produkty_skrot_na_sklepie2(U, G, I, "SK1"));
            Karta(3, 4, s.Wypisz_Produkty_skrot_na_sklepie2_odp(U, G, I, "SK1", "Bułka/BUL/"));
            Assert.Equal("!pusta!", s.Wypisz_Produkty_skrot_na_sklepie_odp(U, G, I, "SK1", "NIEMA"));
        }
    }
}
