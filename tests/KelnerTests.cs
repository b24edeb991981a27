/*
 * Dane resets till 77's data: price list, two products with recipes and printers, groups and
 * preparation places. Stolik opens a table with a coffee and a soup, and IdPoz reads position ids
 * from the order listing. The tests take an order and change it, drive the kitchen panel and print
 * queue, and pay and close the bill. Amounts are checked in the comma-decimal strings the service
 * returns.
 */
using Xunit;

namespace solmevel.tests
{
    /// ws_kelner: taking orders, kitchen and bar panel with the print queue, payment and closing.
    public class KelnerTests
    {
        const string U = "u", I = "77";
        static readonly string G = Baza.G;

        /// Till 77 (kontrahent 850, price list DETAL, shop 851); coffee (PLU 11, bar, 23%) priced 8.50, soup (PLU 12, kitchen, 8%)
        /// with two recipes, the newer in two steps; no open tables.
        static void Dane()
        {
            // All of dok_par_pos and its lines are emptied, so no earlier table is open. Coffee
            // prints at the bar and its group NAPOJE maps to place 2 (BAR); soup prints in the
            // kitchen, with DANIA mapped to place 1 (KUCHNIA). The price list runs from ten days
            // before to ten days after the run, so it applies whenever the tests run.
            Baza.Wykonaj("delete from dok_par_pos_zawart", "delete from dok_par_pos",
                "delete from s_wagi where IDwagi='77'", "insert into s_wagi(IDwagi,konh_id) values('77',850)",
                "delete from kontrahenci where konh_id in (850,851)",
                "insert into kontrahenci(konh_id,konh_naz_skrot,lcen_nazwa_id,konh_platnik_kto) values(850,'KASA77','DETAL','SKLEP77'),(851,'SKLEP77','','')",
                "delete from cenniki_zawart where id_cennika in (select id_cennika from cenniki where lcen_nazwa_id='DETAL')", "delete from cenniki where lcen_nazwa_id='DETAL'",
                "insert into cenniki(id_cennika,lcen_nazwa_id,lcen_data,lcen_dataDO) values(8501,'DETAL',getdate()-10,getdate()+10)",
                "insert into cenniki_zawart(id_cennika,prod_id,cen_brutto) values(8501,951,8.5)",
                "delete from produkty where prod_id in (951,952)", "delete from produkty_parametry where prod_id in (951,952)", "delete from produkty_kody_kas where prod_id in (951,952)",
                "insert into produkty(prod_id,prod_nazwa_id,prod_naz_skrot,grupa2,ACT_SALE_SKLEP,prod_on,naz_w_kasie,STVAT_ID) values(951,'Kawa','KAWA','NAPOJE',1,1,'KAWA','23'),(952,'Zupa','ZUPA','DANIA',1,1,'ZUPA','8')",
                "insert into produkty_parametry(prod_id,id_drukarki_kuchennej,id_drukarki_barowej) values(951,0,1),(952,1,0)",
                "insert into produkty_kody_kas(prod_id,Nr_w_kasie,NR_KODU) values(951,11,0),(952,12,0)",
                "delete from s_grupy where nazwa in ('NAPOJE','DANIA')",
                "insert into s_grupy(nazwa,act_grupa_pos_kelner,kol_ekran,color,id_miejsca_przygotowania) values('NAPOJE',-1,1,'blue',2),('DANIA',-1,2,'red',1)",
                "delete from s_miejsca_przygotowania", "insert into s_miejsca_przygotowania(id_miejsca,nazwa,Active) values(1,'KUCHNIA',1),(2,'BAR',1)",
                "delete from produkty_receptury_opisy where id_receptury in (select id_receptury from produkty_receptury where prod_id=952)",
                "delete from produkty_receptury where prod_id=952",
                "insert into produkty_receptury(id_receptury,prod_id) values(9520,952),(9521,952)",
                "insert into produkty_receptury_opisy(id_receptury,nr_opisu,opis) values(9520,1,'Stary'),(9521,1,'Podgrzej'),(9521,2,'Podaj')",
                "delete from dok_par_zawart where ddout_id in (select ddout_id from dok_par where konh_id=850)", "delete from dok_par where konh_id=850");
        }

        /// Opens table "Stolik 1": two coffees at the price list's price, one soup at a price given; answers parid.
        static string Stolik(ws_kelner k)
        {
            var parid = k.kelner_zamowienie_dodaj(U, G, I, "", "Stolik 1");
            // No price is given, so the coffee takes the price list's 8.50.
            Assert.Equal("kelner_zamowienie_dodaj_pozycje:" + parid, k.kelner_zamowienie_dodaj_pozycje(U, G, I, parid, "11", "2", "", "", ""));
            // The soup's price is passed with a comma decimal.
            k.kelner_zamowienie_dodaj_pozycje(U, G, I, parid, "12", "1", "bez soli", "12,40", "2");
            return parid;
        }

        /// <summary>
        /// Rows are split on "!@$!" and fields on '#', and the first field is the position id; rows
        /// come in insertion order, so 0 is coffee and 1 is soup.
        /// </summary>
        static string IdPoz(ws_kelner k, string parid, int wiersz) => k.kelner_lista_zamowien_pozycje(U, G, I, parid).Split(new[] { "!@$!" }, 0)[wiersz].Split('#')[0];

        [Fact]
        public void PrzyjecieZamowieniaPrzyStoliku()
        {
            Dane();
            var k = new ws_kelner();
            Assert.Equal("NAPOJE#DANIA", k.Kelner_ListaGrup(U, G, I));
            Assert.Equal("11 ~~ Kawa ~~ (B)", k.Kelner_ListaTowarow(U, G, I, "NAPOJE"));
            // The price comes back with a dot, hence the invariant culture; an unknown PLU answers
            // "0".
            Assert.Equal(8.5m, decimal.Parse(k.GetCenaB_plu(U, G, I, "", "11"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("0", k.GetCenaB_plu(U, G, I, "", "99"));
            var parid = Stolik(k);
            var kawa = IdPoz(k, parid, 0);
            Assert.Equal(kawa + "#Kawa#2,0#8,50#17,00# #-#blue#-#0#1#!@$!" + IdPoz(k, parid, 1) + "#Zupa#1,0#12,40#12,40#bez soli #-#red#-#0#2#!@$!",
                k.kelner_lista_zamowien_pozycje(U, G, I, parid));
            Assert.Equal("kelner_zamowienie_zapisz-OK:", k.kelner_zamowienie_zapisz(U, G, I, parid, kawa, "3", "duża", "", "1"));
            // Changing the coffee to 3 gives 3 × 8,50 = 25,50.
            Assert.StartsWith(kawa + "#Kawa#3,0#8,50#25,50#duża #", k.kelner_lista_zamowien_pozycje(U, G, I, parid));
            // The table total is 25,50 + 12,40 = 37,90.
            Assert.StartsWith(parid + "#Stolik 1 #37,90#", k.kelner_lista_zamowien(U, G, I));
            Assert.Equal("OK", k.POS_podajstan_dokelnera_lista(U, G, I));
            Assert.Equal("OK", k.POS_podajstan_dokelnera_lista_zawartosc(U, G, I, parid));
            Assert.Equal("kelner_usun_pos-OK", k.kelner_usun_pos(U, G, I, parid));
            // After the order is deleted, the list answers "!pusta!".
            Assert.Equal("!pusta!", k.kelner_lista_zamowien(U, G, I));
        }

        [Fact]
        public void PanelKuchniIKolejkaWydrukow()
        {
            Dane();
            var k = new ws_kelner();
            Assert.Equal("LISTA ZAMÓWIEŃ#BAR#KUCHNIA#POZOSTAŁE", k.eKelner_Wypisz_rodzaje_dokumentow(U, G, I, ""));
            var parid = Stolik(k);
            string kawa = IdPoz(k, parid, 0), zupa = IdPoz(k, parid, 1);
            // Only the soup goes to the kitchen, so the panel lists the order under its id
            // prefixed with "-".
            Assert.Equal("-" + parid, k.kelner_panel_lista_zamowien(U, G, I, "KUCHNIA"));
            // the soup's line with the number of steps of its newest recipe
            Assert.Equal(zupa + "#Zupa#1,0#12,40#12,40#bez soli #-" + parid + "#Stolik 1 #2#!@$!", k.kelner_panel_lista_zamowien_pozycje(U, G, I, "-" + parid, "KUCHNIA"));
            // Step 2 of recipe 9521, the newer one, is "Podaj"; the coffee has no recipe, so
            // asking for its step fails.
            Assert.Equal("Podaj", k.Kelner_KPK_krok(U, G, I, parid, zupa, "2", ""));
            Assert.Equal("Kelner_KPK_krok_opis-Błąd:Brak receptury", k.Kelner_KPK_krok(U, G, I, parid, kawa, "1", ""));
            Assert.Equal("Wykonano", k.kelner_wykonano_pozycje(U, G, I, "-" + parid, zupa));
            // Marking the soup done leaves nothing on the kitchen panel.
            Assert.Equal("!pusta!", k.kelner_panel_lista_zamowien(U, G, I, "KUCHNIA"));
            Assert.Equal("Wykonano", k.kelner_wydano_pozycje(U, G, I, "-" + parid, zupa));
            // Once the soup is issued, its red "-" line no longer shows in the order listing.
            Assert.DoesNotContain("#red#-#", k.kelner_lista_zamowien_pozycje(U, G, I, parid));
            Baza.Wykonaj("delete from wydruki_kolejka where idwagi=77");
            Assert.Equal("kelner_Drukuj-OK:'kelner_Drukuj_na_kuchni'", k.kelner_Drukuj(U, G, I, "kelner_Drukuj_na_kuchni", parid));
            Assert.Equal(parid, Baza.Wartosc("select ddout_id from wydruki_kolejka where idwagi=77 and wydruk='kelner_Drukuj_na_kuchni'"));
        }

        [Fact]
        public void PlatnoscIZamkniecieRachunku()
        {
            Dane();
            var k = new ws_kelner();
            Assert.Equal("GOTÓWKA#KARTA#BON#PRZELEW##ZMIEŃ NAZWĘ STOLIKA##ANULUJ PARAGON##ZAKOŃCZ PARAGON#", k.kelner_rozliczenie_platnosci(U, G, I, ""));
            Assert.Equal("<SUMA>#<DRUKUJ NA KUCHNI>#", k.kelner_operacje_w_liscie(U, G, I));
            var parid = Stolik(k);
            // The payments add up to the bill: 20 + 9,40 = 29,40 = 17,00 + 12,40.
            Assert.Equal("kelner_zakoncz_pos-OK:" + parid, k.kelner_zakoncz_pos(U, G, I, parid, "GOTÓWKA:20;KARTA:9,40"));
            // the receipt: payments, net and VAT by rate (coffee 17.00 at 23%, soup 12.40 at 8%), its two lines
            Assert.Equal("1", Baza.Wartosc("select count(*) from dok_par where konh_id=850 and id_sklepu=851 and Kwota_GOT=20 and Kwota_kar=9.4 and Kwota_BON=0 and wart_kp=0"
                + " and ddout_wart_n=25.30 and ddout_wart_vat=4.10 and vat23=3.18 and n23=13.82 and vat8=0.92 and n8=11.48"));
            // max(ddout_id) picks the newest receipt for kontrahent 850, whose two lines total
            // 29.40 gross.
            Assert.Equal("2|29.40", Baza.Wartosc("select cast(count(*) as varchar)+'|'+cast(cast(sum(ZDDOUT_WART_B) as decimal(19,2)) as varchar) from dok_par_zawart"
                + " where ddout_id=(select max(ddout_id) from dok_par where konh_id=850) and ZDDOUT_WART_N>0 and zddout_vat in ('23','8')"));
            // Closing the bill leaves no open table.
            Assert.Equal("!pusta!", k.kelner_lista_zamowien(U, G, I));
        }
    }
}
