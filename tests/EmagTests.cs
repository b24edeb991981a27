using System;
using Xunit;

namespace solmevel.tests
{
    public class EmagTests
    {
        const string U = "magazynier", D = "1";
        static readonly string G = Baza.G;

        /// A raw-material store EMAG1 with product EM_MAKA (EAN 5900000000011), supplier EMDOST, shop EMSKLEP.
        static string Seed(params string[] dalej)
        {
            Baza.Wykonaj("delete from stany_magazynowe where prod_id in (select prod_id from produkty where prod_naz_skrot like 'EM[_]%')",
                "delete from s_partie where prod_id in (select prod_id from produkty where prod_naz_skrot like 'EM[_]%')",
                "delete from produkty where prod_naz_skrot like 'EM[_]%'",
                "delete from s_magazyny where nazwa like 'EMAG%'",
                "delete from kontrahenci_parametry where konh_id in (select konh_id from kontrahenci where konh_naz_skrot like 'EM%')",
                "delete from kontrahenci where konh_naz_skrot like 'EM%'",
                "insert into s_magazyny(nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values('EMAG1',-1,0,0,-1,0)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod_ean,prod_kod,prod_on,act_buy,stvat_id,prod_numer_id,id_grprod) values('EM_MAKA','Mąka typ 500','5900000000011','EMK1',-1,-1,'5',9001,0)",
                "insert into kontrahenci(konh_naz_skrot,konh_nazwa,konh_activ,kartotekakh,sm_id) values('EMDOST','Dostawca EM',-1,'KD',0)",
                "insert into kontrahenci_parametry(konh_id,actmagazyn) select konh_id,-1 from kontrahenci where konh_naz_skrot='EMDOST'",
                "insert into kontrahenci(konh_naz_skrot,konh_nazwa,konh_activ,kartotekakh,sm_id) values('EMSKLEP','Sklep EM',-1,'KS',0)");
            Baza.Wykonaj(dalej);
            return Baza.Wartosc("select prod_id from produkty where prod_naz_skrot='EM_MAKA'");
        }

        [Fact]
        public void SkanProduktuIPartii()
        {
            var pid = Seed("insert into s_partie(prod_id,numer_parti,pojemnosc_opakownia,konh_id,termin_waznosci,kodean) select prod_id,'P7',25,0,{d '2027-01-31'},'' from produkty where prod_naz_skrot='EM_MAKA'",
                "insert into stany_magazynowe(prod_id,id_grprod,id_sklepu,magazyn_id,alokacja_id,cenamag,id_parti,ilosc_razem,ilosc_zak,dzien) select p.prod_id,0,0,m.mag_id,0,2,sp.id_parti,12.5,12.5,getdate() from produkty as p, s_partie as sp, s_magazyny as m where p.prod_naz_skrot='EM_MAKA' and sp.prod_id=p.prod_id and m.nazwa='EMAG1'");
            var ws = new ws_emag();
            // GS1-128: (02) EAN in 14 digits, (17) expiry, (10) batch; no batch row with this code, so the product found stays
            Assert.Equal("Mąka typ 500#" + pid + "#5900000000011#ABC123##261231####",
                ws.Nazawa_Produktu_Po_EAN_NEPI(U, G, D, "0205900000000011" + "17261231" + "10ABC123", ""));
            Assert.Equal("wykonano", ws.wpisz_ean_dla_asortymentu(U, G, D, "EM_MAKA", "5900000000028"));
            Assert.Equal("5900000000028", Baza.Wartosc("select prod_kod_ean from produkty where prod_naz_skrot='EM_MAKA'"));
            var idp = Baza.Wartosc("select id_parti from s_partie where numer_parti='P7'");
            Assert.StartsWith("P7~" + idp + "~", ws.Wypisz_partie_dla_produkty(U, G, D, "EMAG1", "EM_MAKA"));
            Assert.StartsWith(idp + "#", ws.Get_id_parti_termin_MagNskrPart(U, G, D, "EM_MAKA", "P7(" + idp + ")"));
            Assert.Equal("12.500", ws.Wypisz_stan_dla_partie_dla_produkty(U, G, D, "EMAG1", "EM_MAKA", idp));
        }
    }
}
