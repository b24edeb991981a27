/*
 * Builds a shop, its till and device 9101 with Sklep, adds products with Towar, and checks the
 * ws_pos calls a till makes. These are log-in and log-out, saving receipts and invoices,
 * contractor lookup and creation, prices, product, location and table lists, and the shop's
 * orders. Sklep runs its reset first and the test's own statements after it in the same call.
 * Those statements may therefore refer to the till, the price list name POSCEN and VAT rate 23.
 * Kontrahenci alone works without Sklep.
 */
using System;
using System.Linq;
using Xunit;

namespace solmevel.tests
{
    /// ws_pos, the shop tills: device 9101 is the till POSKASA of shop POSSKL; GUS entries come from db/gus.xml.
    public class PosTests
    {
        /// <summary>
        /// K is the device id passed to the calls, and TowaryCenyLokalizacje also uses it as the
        /// price list's id.
        /// </summary>
        const string U = "PosKasjer", K = "9101", G = Baza.G;

        /// <summary>
        /// dalej holds statements that run after the reset, in the same Baza.Wykonaj call.
        /// </summary>
        static void Sklep(params string[] dalej)
        {
            // Device K is registered as kind 4 for the till POSKASA, whose payer is POSSKL and
            // whose price list is POSCEN. Letter A becomes the fiscal letter of rate 23. Removing
            // the old contractors and device row first lets a test run again.
            Baza.Wykonaj(new[] {
                "delete from s_wagi where IDwagi=" + K,
                "delete from kontrahenci where konh_naz_skrot in ('POSSKL','POSKASA','POSKLIENT')",
                "insert into kontrahenci(konh_naz_skrot,konh_kod,konh_activ) values('POSSKL','POSSKL',-1)",
                "insert into kontrahenci(konh_naz_skrot,konh_kod,konh_platnik_kto,lcen_nazwa_id,konh_activ) values('POSKASA','POSKASA','POSSKL','POSCEN',-1)",
                "insert into s_wagi(IDwagi,konh_id,wagaRodzaj) select " + K + ",konh_id,'4' from kontrahenci where konh_naz_skrot='POSKASA'",
                "delete from s_vat_stawki where w_drukarcefisk='A'",
                "insert into s_vat_stawki(STVAT_ID,w_drukarcefisk) values('23','A')",
            }.Concat(dalej).ToArray());
        }

        /// <summary>
        /// Returns the statements for one product with till number plu. The code is POS plus plu,
        /// both names include plu, and the EAN is 590 followed by plu (59091013 for 91013).
        /// data_operacji is dni days from today. Rows with the same code or till number are deleted
        /// first.
        /// </summary>
        static string[] Towar(int plu, string dni)
        {
            return new[] {
                "delete from produkty_kody_kas where Nr_w_kasie=" + plu,
                "delete from produkty where prod_kod='POS" + plu + "'",
                "insert into produkty(prod_kod,prod_nazwa_id,naz_w_kasie,STVAT_ID,act_sale_sklep,prod_on,jednostkaceny,prod_kod_ean,grupa2,data_operacji) values('POS"
                    + plu + "','Bułka " + plu + "','BUŁKA " + plu + "','23',-1,-1,'szt','590" + plu + "','PIEC',getdate()+" + dni + ")",
                "insert into produkty_kody_kas(prod_id,NR_KODU,Nr_w_kasie) select prod_id,0," + plu + " from produkty where prod_kod='POS" + plu + "'",
            };
        }

        [Fact]
        public void LogowanieIWersja()
        {
            // The user's session column holds zeton, the value POS_Wyloguj must be given.
            Sklep("delete from uzytkownicy where nazwisko_uzytkownika='" + U + "'",
                "insert into uzytkownicy(nazwisko_uzytkownika,haslo,ACTIVE,LOCKED,ActEPos,ActEPos_z) values('" + U + "','x',-1,0,-1,'zeton')");
            var p = new ws_pos();
            Assert.Contains(U, p.POS_ListaUserow(U, G, K, "1", "").Split('#'));
            Assert.Equal("błędne hasło lub użytkownik", p.POS_CzyLogowanieOk(U, G, K, "1", "0"));
            Assert.Equal("Błąd", p.POS_CzyLogowanieOk(U, G, K, "1", "-1"));
            // Log-out with the stored value answers OK and clears the column.
            Assert.Equal("OK", p.POS_Wyloguj(U, G, K, "zeton"));
            Assert.Equal("", Baza.Wartosc("select ActEPos_z from uzytkownicy where nazwisko_uzytkownika='" + U + "'"));
            // Only that the call completes is checked. The device kind then reads 4, as Sklep set
            // it.
            p.POS_Wersja(U, G, K, "1.0");
            Assert.Equal("4", p.SYS_rodzaj_z_ID_urzadzenia(U, G, K));
        }

        [Fact]
        public void ParagonyIRaportDnia()
        {
            Sklep(Towar(91011, "0"));
            var p = new ws_pos();
            // Both saves write position 1 of receipt P1 with net 20, VAT 4.6 and gross 24.6.
            for (int i = 0; i < 2; i++)
                Assert.Equal("Zapisano do:P1", p.POS_ZapiszSprzedarz2(U, G, K, "P1", "1", "91011", 2, 24.6m, "A", "Gotówka", 20m, 4.6m, 24.6m, 1));
            // After two saves one position exists, and the report shows quantity 2 and 24.6 once,
            // so repeating the same position adds no row.
            Assert.Equal("1", p.POS_ilepozucjijest(U, G, K));
            Assert.Equal("BUŁKA 91011#2.0000#24.6000#!nowyrekord!", p.POS_RaportIlosciowy(U, G, K));
            // The header's 23 percent net and VAT columns hold the arguments 20 and 4.6.
            Assert.Equal("20.0000#4.6000", Baza.Wartosc("select cast(n23 as nvarchar)+'#'+cast(vat23 as nvarchar) from dok_par where id_sklepu=(select konh_id from kontrahenci where konh_naz_skrot='POSSKL')"));
            Assert.Equal("OK", p.POS_podajstan_dopos(U, G, K, "P1", "<stan/>"));
        }

        [Fact]
        public void Faktury()
        {
            Sklep(Towar(91012, "0"));
            var p = new ws_pos();
            // Invoice numbers read count/month/year/shop code with the month unpadded, so in March
            // the first is 1/3/ followed by the year and /POSSKL.
            string nr = p.POS_NrFaktury(U, G, K), dzis = DateTime.Today.Month + "/" + DateTime.Today.Year;
            Assert.Equal("1/" + dzis + "/POSSKL", nr);
            // The number answers BRAK before any save and OK after.
            Assert.Equal("BRAK", p.POS_NrFaktury_czyjuzjest(U, G, K, nr));
            // Saves two positions of one invoice, and each answer gives the number with the
            // position in double brackets.
            for (int i = 1; i <= 2; i++)
                Assert.Equal("Zapisano do:" + nr + "((" + i + "))", p.POS_ZapiszFakture(U, G, K, nr, i.ToString(), "91012", "Bułka", 2, 24.6m, "A", "Przelew", "20261231",
                    "774-000-14-54", "PIEKARNIA JAN KOWALSKI", "09-400", "Płock", "ul. Tumska 12 3", "POSKLIENT", 40m, 9.2m, 49.2m, 2));
            // Both saves name the customer POSKLIENT, yet only one contractor row results.
            Assert.Equal("1", Baza.Wartosc("select count(*) from kontrahenci where konh_naz_skrot='POSKLIENT'"));
            Assert.Equal("OK", p.POS_NrFaktury_czyjuzjest(U, G, K, nr));
            Assert.Equal("2", p.POS_ilepozucjijestFAK(U, G, K));
            // Once the invoice is stored, the next number counts up to 2.
            Assert.Equal("2/" + dzis + "/POSSKL", p.POS_NrFaktury(U, G, K));
        }

        [Fact]
        public void Kontrahenci()
        {
            // POSK0 gets the current highest konh_numer plus 122, which makes it the highest. The
            // new contractor is expected to take the next number: with a highest of 10, POSK0 has
            // 132 and POSK1 133.
            Baza.Wykonaj("delete from kontrahenci where konh_kod in ('POSK0','POSK1')",
                "insert into kontrahenci(konh_kod,konh_numer,konh_activ) values('POSK0',(select isnull(max(konh_numer),0)+122 from kontrahenci),-1)");
            string numer = Baza.Wartosc("select konh_numer+1 from kontrahenci where konh_kod='POSK0'");
            var p = new ws_pos();
            // DodajKontrahenta answers the new konh_id followed by ';'.
            string id = p.DodajKontrahenta(U, G, K, "POSK1", "POSK1", "1234563218", "", "", "Sklep", "Pod Lipą", "", "", "00-001", "Warszawa", "ul. Lipowa 1", "", "");
            Assert.Equal(Baza.Wartosc("select konh_id from kontrahenci where konh_kod='POSK1'") + ";", id);
            Assert.Equal(numer, Baza.Wartosc("select konh_numer from kontrahenci where konh_kod='POSK1'"));
            // With the first flag set, a number written with dashes still finds the stored
            // contractor. Fields are separated by !23;123;: the combined address lines come first,
            // then their parts, and empty fields keep their separators.
            Assert.Equal("POSK1!23;123;POSK1!23;123;Sklep Pod Lipą!23;123;00-001 Warszawa!23;123;ul. Lipowa 1!23;123;00-001!23;123;Warszawa!23;123;ul. Lipowa 1!23;123;!23;123;!23;123;",
                p.POS_DajKontrahenta(U, G, K, true, false, "123-456-32-18"));
            // With the second flag set, the answer comes from the GUS entries. The combined street
            // field is followed by street and building as separate fields.
            Assert.Equal("GUS!23;123;GUS!23;123;GŁÓWNY URZĄD STATYSTYCZNY!23;123;00-925 Warszawa!23;123;ul. Test-Krucza 208 !23;123;00-925!23;123;Warszawa!23;123;ul. Test-Krucza!23;123;208!23;123;",
                p.POS_DajKontrahenta(U, G, K, false, true, "5261040828"));
            Assert.Equal("PIEKARNIA KOWALSKI!23;123;PIEKARNIA KOWALSKI!23;123;PIEKARNIA JAN KOWALSKI!23;123;09-400 Płock!23;123;ul. Tumska 12 3!23;123;09-400!23;123;Płock!23;123;ul. Tumska!23;123;12!23;123;3",
                p.POS_DajKontrahenta(U, G, K, false, true, "7740001454"));
            // A number with no entry gives Brak danych: followed by the number.
            Assert.Equal("Brak danych:1111111111", p.POS_DajKontrahenta(U, G, K, false, true, "1111111111"));
        }

        [Fact]
        public void TowaryCenyLokalizacje()
        {
            // Both products are dated yesterday, and only 91013 gets a price, 3.5, in price list
            // POSCEN, whose id is K. The setup_zm row named after this device is deleted, so the
            // first POS_ListaTowaryZmienione call starts without it.
            Sklep(Towar(91013, "-1").Concat(Towar(91014, "-1")).Concat(new[] {
                "delete from cenniki where LCEN_NAZWA_ID='POSCEN'", "delete from cenniki_zawart where id_cennika=" + K,
                "insert into cenniki(id_cennika,LCEN_NAZWA_ID,CennikNadrzedny,CennikPromocyjny) values(" + K + ",'POSCEN','','')",
                "insert into cenniki_zawart(id_cennika,prod_id,cen_brutto) select c.id_cennika,p.prod_id,3.5 from cenniki as c, produkty as p where c.LCEN_NAZWA_ID='POSCEN' and p.prod_kod='POS91013'",
                "delete from setup_zm where nazwa='ostatnio sprawdzana lista towarów idurzadzenia:(" + K + ")'",
                "delete from s_lokalizacje where nazwa='POS Sala'", "delete from s_stoliki where Lokalizacja='POS Sala'",
                "insert into s_lokalizacje(nazwa,ACTIVE) values('POS Sala',-1)", "insert into s_stoliki(nazwa,Lokalizacja,ACTIVE) values('Stół 7','POS Sala',-1)",
            }).ToArray());
            var p = new ws_pos();
            // The price is found through the till's price list name, POSCEN.
            Assert.Equal("3.5000", p.GetCenaB_plu(U, G, K, "", "91013"));
            var t = p.POS_TowarpoKodzie(U, G, "91013", K);
            Assert.Equal("Bułka 91013#BUŁKA 91013#A#91013#3.5000#59091013", t.Nazwa + "#" + t.Nazwa_w_kasie + "#" + t.LiteraVAT + "#" + t.PLU + "#" + t.cenaB + "#" + t.ean);
            Assert.Contains("91014;", p.POS_ListaTowarow(U, G, K));
            // The first change list includes 91014. After 91013 is moved a day ahead, the next
            // list holds 91013 but not 91014.
            Assert.Contains("91014;", p.POS_ListaTowaryZmienione(U, G, K));
            Baza.Wykonaj("update produkty set data_operacji=getdate()+1 where prod_kod='POS91013'");
            var zmienione = p.POS_ListaTowaryZmienione(U, G, K);
            Assert.Contains("91013;", zmienione);
            Assert.DoesNotContain("91014;", zmienione);
            Assert.Contains("POS Sala;", p.POS_ListaLokalizacji(U, G, K));
            // A location's table names are joined with ';'.
            Assert.Equal("Stół 7", p.POS_ListaSotlikowNazwy(U, G, "POS Sala", K));
            Baza.Wykonaj("insert into s_stoliki(nazwa,Lokalizacja,ACTIVE) values('Stół 8','POS Sala',-1)");
            Assert.Equal("Stół 7;Stół 8", p.POS_ListaSotlikowNazwy(U, G, "POS Sala", K));
        }

        [Fact]
        public void ZamowieniaSklepu()
        {
            // Today's order of POSSKL, with 5 in ilosc1 and 0 in ilosc2.
            Sklep(Towar(91015, "0").Concat(new[] {
                "insert into dok_zam(konh_id,DATA) select konh_id,getdate() from kontrahenci where konh_naz_skrot='POSSKL'",
                "insert into dok_zam_zawart(zam_id,prod_id,ilosc1,ilosc2) select z.zam_id,p.prod_id,5,0 from dok_zam as z, produkty as p, kontrahenci as k"
                    + " where z.konh_id=k.konh_id and k.konh_naz_skrot='POSSKL' and p.prod_kod='POS91015'",
            }).ToArray());
            var p = new ws_pos();
            // Dates are passed to the order calls as yyyyMMdd.
            string dzis = DateTime.Today.ToString("yyyyMMdd");
            // With 1 the order is found. With 2, whose column ilosc2 is 0, the answer is !pusta!.
            Assert.Equal("ok;", p.POS_czyjestzamowienie(U, G, K, "POSSKL", dzis, "1"));
            Assert.Equal("!pusta!", p.POS_czyjestzamowienie(U, G, K, "POSSKL", dzis, "2"));
            // The position line holds the product code and then ilosc1 to ilosc8 with four
            // decimals, and it ends with !@$!.
            Assert.Equal("POS91015#0##5.0000#0.0000#0.0000#0.0000#0.0000#0.0000#0.0000#0.0000###!@$!", p.POS_Zamowienia_Lista_pozycje(U, G, K, "POSSKL", dzis, "1"));
        }
    }
}
