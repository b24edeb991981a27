using System;
using Xunit;

namespace solmevel.tests
{
    public class WydawkaTests
    {
        static readonly string D = DateTime.Today.AddDays(DateTime.Now.Hour >= 12 ? 1 : 0).ToString("yyyy-MM-dd");  // the working day

        /// Route TRW, course 1: WYDK1 ordered WYDP1 10 and WYDP2 5, WYDK2 ordered WYDP2 3; WYDK1 got WYDP1 6+4 on dok_dd.
        /// Device 77 picks rodzaj 'P' of group 'G6'; two courses.
        static void Dane()
        {
            Baza.Wykonaj("delete from dok_zam", "delete from dok_zam_zawart", "delete from dok_zam_kierowcy", "delete from dok_dd", "delete from dok_dd_zawart",
                "delete from dok_rw", "delete from dok_rw_zawart", "delete from stany_magazynowe", "delete from s_trasyzam", "delete from s_wagi",
                "delete from setup where nazwa in ('pma176','pma177','Set_Ilość_Kursów','Pokażopcjęaktywnywydawkiandroidprzyasortymencie')",
                "delete from kontrahenci where konh_naz_skrot like 'WYDK%'", "delete from produkty where prod_naz_skrot like 'WYDP%'",
                "insert into setup(nazwa,wartosc,user_id) values('Set_Ilość_Kursów','2',0)",
                "insert into s_wagi(IDwagi,Grupaaso,RodzajAso) values('77','G6','P')",
                "insert into s_trasyzam(id_trasy,ID_KierTr,NAZWA_TRASY,ACTIVE) values(61,-61,'TRW',-1)",
                "insert into kontrahenci(konh_naz_skrot,konh_kod,konh_numer,konh_activ) values('WYDK1','KW1',1,1)",
                "insert into kontrahenci(konh_naz_skrot,konh_kod,konh_numer,konh_activ) values('WYDK2','KW2',2,1)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_numer_id,prod_on,act_sale,rodzaj,grupa6,prod_kod_ean,stvat_id) values('WYDP1','Chleb W',1,1,1,'P','G6','5900000000011','5')",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_numer_id,prod_on,act_sale,rodzaj,grupa6,prod_kod_ean,stvat_id) values('WYDP2','Bułka W',2,1,1,'P','G6','5900000000028','5')",
                "insert into dok_zam(konh_id,data,tryb) select konh_id,'" + D + "',1 from kontrahenci where konh_naz_skrot like 'WYDK%' order by konh_numer",
                "insert into dok_zam_kierowcy(zam_id,kier_id1) select zam_id,-61 from dok_zam",
                "insert into dok_zam_zawart(zam_id,prod_id,ilosc1) select z.zam_id,p.prod_id,10 from dok_zam z,kontrahenci k,produkty p where k.konh_id=z.konh_id and k.konh_naz_skrot='WYDK1' and p.prod_naz_skrot='WYDP1'",
                "insert into dok_zam_zawart(zam_id,prod_id,ilosc1) select z.zam_id,p.prod_id,5 from dok_zam z,kontrahenci k,produkty p where k.konh_id=z.konh_id and k.konh_naz_skrot='WYDK1' and p.prod_naz_skrot='WYDP2'",
                "insert into dok_zam_zawart(zam_id,prod_id,ilosc1) select z.zam_id,p.prod_id,3 from dok_zam z,kontrahenci k,produkty p where k.konh_id=z.konh_id and k.konh_naz_skrot='WYDK2' and p.prod_naz_skrot='WYDP2'",
                "insert into dok_dd(konh_id,ddout_data_wyst,zmiany_nr,id_trasy) select konh_id,'" + D + "',1,-61 from kontrahenci where konh_naz_skrot='WYDK1'",
                "insert into dok_dd_zawart(ddout_id,prod_id,ilosc_zwazonaszt) select d.ddout_id,p.prod_id,6 from dok_dd d,produkty p where p.prod_naz_skrot='WYDP1'",
                "insert into dok_dd_zawart(ddout_id,prod_id,ilosc_zwazonaszt) select d.ddout_id,p.prod_id,4 from dok_dd d,produkty p where p.prod_naz_skrot='WYDP1'");
        }

        static string Ilosc(string dok, string prod, string pole) => Baza.Wartosc("select sum(z." + pole + ") from " + dok + "_zawart z inner join produkty p on p.prod_id=z.prod_id where p.prod_naz_skrot='" + prod + "'");

        static string Zam(string k) => Baza.Wartosc("select z.zam_id from dok_zam z inner join kontrahenci k on k.konh_id=z.konh_id where k.konh_naz_skrot='" + k + "'");

        [Fact]
        public void ListyKompletacjiZamowioneWobecWydanych()
        {
            Dane();
            var w = new ws_wydawka();
            string u = "u", g = Baza.G, d = "77";
            Assert.Equal("WYDANIANIE ODBIORCY/ASORTYMENT#WYDANIANIE ASORTYMENT/ODBIORCY", w.Wypisz_rodzaje_dokumentow(u, g, d, ""));
            Assert.Equal(D, w.Wypisz_Dzien(u, g, d, ""));
            Assert.Equal(D, w.Wypisz_Dzien(u, g, d, "!niewydane"));
            Assert.Equal("1#2#", w.Wypisz_Kursy(u, g, d, D, "dopisywania"));
            Assert.Equal("1#", w.Wypisz_Kursy(u, g, d, D, ""));
            Assert.Equal("1#", w.Wypisz_Kursy(u, g, d, D, "!niewydane"));
            Assert.Equal("1#", w.Wypisz_Kursy(u, g, d, D, "niewydane_0"));
            Assert.Equal("!pusta!", w.Wypisz_Dzien(u, g, d, "niewydane_0"));
            Assert.Equal("TRW#Bez Trasy", w.Wypisz_trasy_nazwa(u, g, d, "1", D, ""));
            Assert.Equal("TRW#Bez Trasy", w.Wypisz_trasy_nazwa(u, g, d, "1", D, "niewydane_0"));
            Assert.Equal("WYDP1#WYDP2", w.Wypisz_Produkty_dla_kier(u, g, d, "1", "TRW", "zamówione", D));
            Assert.Equal("WYDP2", w.Wypisz_Produkty_dla_kier(u, g, d, "1", "TRW", "niewydane", D));
            Assert.Equal("WYDK1#" + Zam("WYDK1") + "#dd#!@$!WYDK2#" + Zam("WYDK2") + "#dd#!@$!", w.Wypisz_zam_Kontrahenci_dla_kier(u, g, d, "1", "TRW", "", D));
            Assert.Equal("WYDK1#KW1#10.0000#0.0000#dd#0#####1#!@$!", w.Wypisz_Produkty_szczegoly(u, g, d, "1", "TRW", "WYDP1", "całość", D, ""));
            Assert.Equal("WYDP1#Chleb W#10.0000#0.0000#5900000000011#0.0000#####1#!@$!WYDP2#Bułka W#5.0000#5.0000#5900000000028#0.0000#####0#!@$!",
                w.Wypisz_Zam_Kontrahenci_szczegoly(u, g, d, "1", "TRW", "WYDK1", "całość", D, "", ""));
        }
    
        [Fact]
        public void WydanieDoZamowieniaPoNazwieIEan()
        {
            Dane();
            Baza.Wykonaj("insert into kontrahenci(konh_naz_skrot,konh_kod,konh_numer,konh_activ,kartotekakh) values('WYDK3','KW3',3,1,'KS')",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_numer_id,prod_on,rodzaj,prod_kod_ean,jednostkaceny,stvat_id) values('WYDP3','Szynka W',3,1,'P','2000030000000','kg','5')",
                "insert into dok_zam_zawart(zam_id,prod_id,ilosc1) select z.zam_id,p.prod_id,2 from dok_zam z,kontrahenci k,produkty p where k.konh_id=z.konh_id and k.konh_naz_skrot='WYDK1' and p.prod_naz_skrot='WYDP3'");
            var w = new ws_wydawka();
            string u = "u", g = Baza.G, d = "77";
            Assert.Equal("ok", w.Dodaj_Pozycje_naz_skrot(u, g, d, "WYDK1", "WYDP2", "5", "1", "TRW", D, "5", "false"));
            Assert.Equal("ok", w.zam_Dodaj_Pozycje_naz_skrot(u, g, d, "WYDK2", "WYDP2", "3", "1", "TRW", D, Zam("WYDK2"), "", "3", "false"));
            Assert.Equal("ok", w.Dodaj_Pozycje_naz_skrot(u, g, d, "WYDK3", "WYDP1", "2", "1", "TRW", D, "2", "false"));
            Assert.Equal("ok", w.zam_Dodaj_Pozycje_ean(u, g, d, "WYDK1", "2000030012345", "1", "TRW", D, "", Zam("WYDK1"), "", "", "false"));
            Assert.Equal("Błąd", w.zam_Dodaj_Pozycje_ean(u, g, d, "WYDK2", "5900000000011", "1", "TRW", D, "1", Zam("WYDK2"), "", "", "false"));
            Assert.Equal("8.0000", Ilosc("dok_dd", "WYDP2", "ilosc_na_magazyn"));
            Assert.Equal("1.2340", Ilosc("dok_dd", "WYDP3", "ilosc_na_magazyn"));
            Assert.Equal("2.0000", Ilosc("dok_rw", "WYDP1", "ilosc_na_magazyn"));
            Assert.Equal("10.0000", Ilosc("dok_dd", "WYDP1", "ilosc_zwazonaszt"));
            Assert.Equal(Zam("WYDK2"), Baza.Wartosc("select d.zam_id from dok_dd d inner join kontrahenci k on k.konh_id=d.konh_id where k.konh_naz_skrot='WYDK2'"));
            Assert.Equal("-8.0000", Baza.Wartosc("select sum(s.ilosc_razem) from stany_magazynowe s inner join produkty p on p.prod_id=s.prod_id where p.prod_naz_skrot='WYDP2'"));
        }
    
        [Fact]
        public void GrupaProdukcyjnaZPma176ZawezaListeProduktow()
        {
            Dane();
            Baza.Wykonaj("delete from s_grupy_produkcyjne", "insert into s_grupy_produkcyjne(Grupa_w_Zam,id_grprod) values('PIECZ',5)",
                "insert into setup(nazwa,wartosc,user_id) values('pma176','PIECZ',0)", "insert into setup(nazwa,wartosc,user_id) values('pma177','0',0)",
                "update produkty set id_grprod=5 where prod_naz_skrot='WYDP1'", "update produkty set id_grprod=6 where prod_naz_skrot='WYDP2'");
            var w = new ws_wydawka();
            Assert.Equal("WYDP1", w.Wypisz_Produkty_dla_kier("u", Baza.G, "77", "1", "TRW", "zamówione", D));
            Assert.Equal("WYDP1", w.Wypisz_Produkty_dla_kier("u", Baza.G, "77", "1", "TRW", "", D));
        }
    }
}
