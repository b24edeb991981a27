/*
 * Checks two answers that are built as text from joined rows: the shared CRM case list and the
 * shop stock of a product. Each test first clears the rows it depends on, then compares the
 * service's whole answer string.
 */
using Xunit;

namespace solmevel.tests
{
    public class CrmSsklTests
    {
        [Fact]
        public void CrmListaSprawPodajeSprawyOStatusie4ZDanymiKlienta()
        {
            Baza.Wykonaj("delete from kontrahenci_sprawy", "delete from kontrahenci where konh_kod='CRM1'",
                "insert into kontrahenci(konh_kod,konh_nip,konh_naz_skrot,konh_nazwa,konh_nazwa2,konh_miejscowosc) values('CRM1','525-000','SKLEP!1','Piekarnia','Nowa','Opole')",
                "insert into kontrahenci_sprawy(konh_id,numer_telefonu,email,statusid,data_utworzenia) select konh_id,'601','a@b.pl',4,'2026-12-01' from kontrahenci where konh_kod='CRM1'",
                "insert into kontrahenci_sprawy(konh_id,numer_telefonu,email,statusid,data_utworzenia) select konh_id,'602','c@d.pl',1,'2026-12-01' from kontrahenci where konh_kod='CRM1'");
            // The status-4 case is inserted first, so the smallest id belongs to it.
            var ids = Baza.Wartosc("select min(id_sprawy) from kontrahenci_sprawy");
            var odp = new ws_crm().ListaSprawyKlientowWspolne("u", Baza.G, "1");
            // The hyphen is stripped from the NIP and "!" from the short name. nazwa and nazwa2
            // are joined with a space, and the town follows " m.". Lines are separated by \r, and
            // the date uses SQL Server's default datetime text form. The status-1 case is left
            // out.
            Assert.Equal("525000/SKLEP1/Piekarnia Nowa m.Opole\rTEL:601\rMAIL:a@b.pl\rIDS:" + ids + "\rDU:Dec  1 2026 12:00AM", odp);
        }

        [Fact]
        public void SsklDajStanPodajeStanSklepuOPustymKodzie()
        {
            // The product gets parameter 38 with value 1. Its stock row is tied to the shop whose
            // konh_kod is empty.
            Baza.Wykonaj("delete from stany_magazynowe", "delete from produkty_parametry2", "delete from produkty where prod_kod='SSKL1'",
                "delete from kontrahenci where konh_kod=''",
                "insert into kontrahenci(konh_kod) values('')",
                "insert into produkty(prod_kod) values('SSKL1')",
                "insert into produkty_parametry2(prod_id,id_parametru,wartoscl) select prod_id,38,1 from produkty where prod_kod='SSKL1'",
                "insert into stany_magazynowe(id_sklepu,prod_id,id_grprod,magazyn_id,ilosc_razem) select k.konh_id,p.prod_id,0,0,7.5 from kontrahenci k, produkty p where k.konh_kod='' and p.prod_kod='SSKL1'");
            // The stock is answered after "Stan:" with four decimals, so 7.5 becomes 7.5000.
            Assert.Equal("Stan:7.5000", new ws_sskl().DajStan("u", Baza.G, "1", "SSKL1"));
        }
    }
}
