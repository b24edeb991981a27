/*
 * Exercises ws_ap against the database and against real folders. Each test first seeds or empties
 * tables through Baza.Wykonaj, which also rewrites the W:NIP setup row. It then calls ws_ap with
 * "u", Baza.G and "1" and checks both the answer strings and what the calls left in tables and
 * folders. The folder test depends on Katalog emptying every folder first, because leftover files
 * would change the lists and pulls.
 */
using System;
using System.IO;
using Xunit;

namespace solmevel.tests
{
    /// ws_ap. The code names Windows folders (C:\TALTAVIO_POCKET\…); under Mono 6.8 with MONO_IOMAP=all they land
    /// in folders C:/TALTAVIO_POCKET/… below the current directory, which the tests make as head office would.
    public class ApTests
    {
        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists. Only files are
        /// deleted, not subfolders. The trailing "/" lets callers append a bare file name.
        /// </summary>
        static string Katalog(string k)
        {
            Directory.CreateDirectory(k);
            foreach (var f in Directory.GetFiles(k)) File.Delete(f);
            return k + "/";
        }

        static void Eksport(string plik, string tresc)
        {
            // BinaryWriter.Write(string) puts a length prefix before the UTF-8 bytes. For "eksport
            // ą" the prefix is one byte of 10 (8 one-byte characters plus 2 bytes for ą). The byte
            // comparison below therefore includes that byte, while the pulled answer further down
            // expects the text alone.
            using (var w = new BinaryWriter(File.Create(plik))) w.Write(tresc);
        }

        static void Kontrahent()
        {
            // Deleting before inserting keeps exactly one KAP1 row, however many times the test
            // has run.
            Baza.Wykonaj("delete from kontrahenci where konh_kod='KAP1'",
                "insert into kontrahenci(konh_kod,konh_naz_skrot,konh_nazwa) values('KAP1','SKAP1','Piekarnia AP')");
        }

        [Fact]
        public void WymianaPlikowZCentrala()
        {
            Kontrahent();
            string imp = Katalog("C:/TALTAVIO_POCKET/KIERAP/ANDROID/IMP"), exp = Katalog("C:/TALTAVIO_POCKET/KIERAP/ANDROID/EXP");
            string ze = Katalog("C:/TALTAVIO_WYMIANA/S1/K1/ZeSklepu"), dosk = Katalog("C:/TALTAVIO_WYMIANA/S1/K1/DoSklepu");
            string skl = Katalog("C:/TALTAVIO_POCKET_SKLEPY/KIERAP/EXP");
            var ap = new ws_ap();
            // The last argument selects the KIERAP folder set, and the content lands under the
            // given file name in its IMP folder.
            Assert.Equal("OK", ap.AP_WyslijDoCentrali("u", Baza.G, "1", "zam;1", "zam1.txt", "KIERAP"));
            Assert.Equal("zam;1", File.ReadAllText(imp + "zam1.txt"));
            // The shop variant writes under TALTAVIO_WYMIANA/S1/K1/ZeSklepu, built from its two
            // extra arguments.
            Assert.Equal("OK", ap.AS_WyslijDoCentrali("u", Baza.G, "1", "par;2", "par.txt", "S1", "K1"));
            Assert.Equal("par;2", File.ReadAllText(ze + "par.txt"));

            // The EXP file is named by konh_kod (KAP1). The shop-folder file is named by the short
            // name SKAP1.
            Eksport(exp + "KAP1_01.txt", "eksport ą");
            Eksport(skl + "SKAP1_02.txt", "x");
            // The entry is konh_nazwa, a space, then konh_kod ("Piekarnia AP" + " " + "KAP1"). The
            // whole answer is that single entry.
            Assert.Equal("Piekarnia AP KAP1", ap.AP_Lista_Kontrahentow("u", Baza.G, "1", "", "KIERAP", out var ile, "z", out var zw, out var litery));
            Assert.Equal("17;0;", litery);
            Assert.Equal("Piekarnia AP KAP1", ap.AS_Lista_Kontrahentow("u", Baza.G, "1", "", "KIERAP", out ile, "z", out zw, out litery));
            // The contractor is passed exactly as the list returned it, with today's date in the
            // current culture's short format. The answer is one byte array per matching file.
            var pliki = ap.AP_FF_Kontrahent_Dzien("u", Baza.G, "1", "Piekarnia AP KAP1", "KIERAP", DateTime.Now.ToShortDateString(), "z", out var nazwa, out zw);
            Assert.Equal(File.ReadAllBytes(exp + "KAP1_01.txt"), Assert.Single(pliki));
            // The name comes back without the .txt extension.
            Assert.Equal("KAP1_01", nazwa);

            // A pull answers the file name, a fixed marker and the contents, and removes the file.
            // Once the folder is empty the next pull answers "!pusta!".
            Assert.Equal("KAP1_01.txt!@JJH1l210!0#eksport ą", ap.AP_PobierzZcentrali("u", Baza.G, "1", "KIERAP"));
            Assert.False(File.Exists(exp + "KAP1_01.txt"));
            Assert.Equal("!pusta!", ap.AP_PobierzZcentrali("u", Baza.G, "1", "KIERAP"));
            Eksport(dosk + "c.xml", "<c/>");
            // The shop variant pulls from DoSklepu and also deletes what it returned.
            Assert.Equal("c.xml!@JJH1l210!0#<c/>", ap.AS_PobierzZcentrali("u", Baza.G, "1", "S1", "K1"));
            Assert.False(File.Exists(dosk + "c.xml"));
        }

        [Fact]
        public void MagazynPlikowIKolejkiUrzadzen()
        {
            // Every table these calls read or write is emptied. Only one row, for licence L1,
            // waits to be sent to the device.
            Baza.Wykonaj("delete from wymiana_katalogi", "delete from wymiana_kolejka", "delete from sk_dane_do_serwera", "delete from em_dane_do_serwera",
                "delete from sk_dane_do_urzadzenia", "delete from sk_dane_do_urzadzenia_archiwum",
                "insert into sk_dane_do_urzadzenia(licencja,nazwa,wersja,dane) values('L1','cennik','2','abc')");
            var ap = new ws_ap();
            Assert.Equal("wykonano:p1.txt", ap.DB_UploadFile("u", Baza.G, "1", "tresc 1", "KAT", "p1.txt", "Jan"));
            // The queued upload goes to wymiana_kolejka together with its author, so it is missing
            // from the directory listing two lines further on.
            Assert.Equal("wykonano:p2.txt", ap.DB_UploadFile_kolejka("u", Baza.G, "1", "tresc 2", "KAT", "p2.txt", "Jan"));
            Assert.Equal("tresc 2/Jan", Baza.Wartosc("select ZawartoscPlik+'/'+[Utworzył] from wymiana_kolejka where NazwaPliku='p2.txt'"));
            Assert.Equal("p1.txt", ap.DB_ListaPlikow("u", Baza.G, "1", "KAT"));
            Assert.Equal("tresc 1", ap.DB_Download("u", Baza.G, "1", "KAT", "p1.txt"));
            Assert.Equal("wykonano", ap.DB_DelFile("u", Baza.G, "1", "KAT", "p1.txt"));
            // After the only file is deleted, the listing falls back to "!pusta!" rather than an
            // empty string.
            Assert.Equal("!pusta!", ap.DB_ListaPlikow("u", Baza.G, "1", "KAT"));

            Assert.Equal("Wyslano", ap.sk_WyslijDoSerwera("u", Baza.G, "1", "L1", "zam", "1", "d1"));
            Assert.Equal("Wyslano", ap.em_WyslijDoSerwera("u", Baza.G, "1", "L1", "pz", "1", "d2"));
            Assert.Equal("zam/d1", Baza.Wartosc("select nazwa+'/'+dane from sk_dane_do_serwera where licencja='L1'"));
            Assert.Equal("pz/d2", Baza.Wartosc("select nazwa+'/'+dane from em_dane_do_serwera where licencja='L1'"));
            // The answer is nazwa, wersja and dane joined by a fixed marker. The row is copied to
            // the archive table, so a repeat call finds nothing.
            Assert.Equal("cennik!nmjk$12*2!nmjk$12*abc", ap.sk_PobierzDoUrzadzenia("u", Baza.G, "1", "L1"));
            Assert.Equal("abc", Baza.Wartosc("select dane from sk_dane_do_urzadzenia_archiwum where licencja='L1'"));
            Assert.Equal("!pusta!", ap.sk_PobierzDoUrzadzenia("u", Baza.G, "1", "L1"));
        }

        [Fact]
        public void WiadomosciKierowcyIPozycjaTrasy()
        {
            // Route 51 is named KIER1. The shop has one case addressed to KIER1 and one addressed
            // to biuro.
            Baza.Wykonaj("delete from kontrahenci_sprawy", "delete from s_trasyzam", "delete from kierowca_pozycja_aktualna",
                "delete from kontrahenci where konh_nazwa='SklepSMS'", "insert into kontrahenci(konh_nazwa) values('SklepSMS')",
                "insert into s_trasyzam(id_trasy,nazwa_trasy) values(51,'KIER1')",
                "insert into kontrahenci_sprawy(konh_id,dokogo,opis,data) select konh_id,'KIER1','jedz','2026-12-01 10:00' from kontrahenci where konh_nazwa='SklepSMS'",
                "insert into kontrahenci_sprawy(konh_id,dokogo,opis,data) select konh_id,'biuro','faktura','2026-12-02 11:00' from kontrahenci where konh_nazwa='SklepSMS'");
            Katalog("C:/TALTAVIO_POCKET/KIER1/ANDROID/EXP");
            var ap = new ws_ap();
            // The stored row gets id_trasy 51, looked up from the route name, with the driver as
            // odkogo and the shop name as dokogo.
            Assert.Equal("Wyslano", ap.A_SMSToServerPOCKET("u", Baza.G, "1", "KIER1", "SklepSMS", "hej"));
            Assert.Equal("51/KIER1/hej", Baza.Wartosc("select cast(ks.id_trasy as nvarchar)+'/'+ks.odkogo+'/'+ks.opis from kontrahenci_sprawy ks inner join kontrahenci k on k.konh_id=ks.konh_id where ks.dokogo='SklepSMS' and k.konh_nazwa='SklepSMS'"));
            // Three comma-separated fields. Only the middle one names a pending kind, because
            // unread cases for KIER1 exist.
            Assert.Equal("brak,SMSToDriverPOCKET,brak", ap.AP_NoweDanePOCKET("u", Baza.G, "1", "z", "KIER1"));
            // The expected value is the DateTime formatted in the current culture, with the text
            // appended directly. A second read answers "" because the first read marked the case
            // as read.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0) + "jedz", ap.A_SMSToDriverPOCKET("u", Baza.G, "1", "KIER1", out var litery));
            Assert.Equal("", ap.A_SMSToDriverPOCKET("u", Baza.G, "1", "KIER1", out litery));
            Assert.Equal(new DateTime(2026, 12, 2, 11, 0, 0) + "faktura///\\\\\\biuro", ap.A_SMSToCustomerPOCKET("u", Baza.G, "1", "SklepSMS", out litery));
            // Of the three case rows, exactly one still has no read time after the two reads.
            Assert.Equal("1", Baza.Wartosc("select count(*) from kontrahenci_sprawy where data_odczytu is null"));

            Assert.Equal("Wyslano", ap.A_Monitorowanie_trasy_Pocket("u", Baza.G, "1", "50.1;17.2", "KIER1"));
            Assert.Equal("Wyslano", ap.A_Monitorowanie_trasy_Pocket("u", Baza.G, "1", "50.3;17.4", "KIER1"));
            // Two posts for the same route leave a single row, holding the later position.
            Assert.Equal("1/50.3;17.4", Baza.Wartosc("select cast(count(*) as nvarchar)+'/'+max(pozycja) from kierowca_pozycja_aktualna where id_trasy=51"));
        }

        [Fact]
        public void StanMagazynuIObrazkiProduktu()
        {
            Baza.Wykonaj("delete from stany_magazynowe", "delete from produkty_parametry", "delete from produkty where prod_nazwa_id='ChlebAP'",
                "insert into produkty(prod_nazwa_id) values('ChlebAP')",
                "insert into stany_magazynowe(id_sklepu,prod_id,id_grprod,magazyn_id,ilosc_razem) select 0,prod_id,0,0,3.5 from produkty where prod_nazwa_id='ChlebAP'",
                "insert into stany_magazynowe(id_sklepu,prod_id,id_grprod,magazyn_id,ilosc_razem) select 0,prod_id,0,0,1.25 from produkty where prod_nazwa_id='ChlebAP'",
                "insert into produkty_parametry(prod_id,imgd,imgm) select prod_id,0x0102030405,0x090807 from produkty where prod_nazwa_id='ChlebAP'");
            var ap = new ws_ap();
            // Both stock rows are summed (3.5 + 1.25 = 4.75) and printed with three decimals. Sign
            // echoes the last argument.
            var p = ap.A_StanMagazynuGlownegoCentrali("u", Baza.G, "1", "ChlebAP", "s1");
            Assert.Equal("4.750/s1", p.Quantity + "/" + p.Sign);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ap.A_Obrazek_Produkt("u", Baza.G, "1", "ChlebAP", "z", out var zw, out var nazwa));
            Assert.Equal("ChlebAP", nazwa);
            Assert.Equal(new byte[] { 9, 8, 7 }, ap.A_Obrazek_Produkt_Miniatura("u", Baza.G, "1", "ChlebAP", "z", out zw, out nazwa));
            // For an unknown product the out name is "Brak"; the returned bytes are not checked.
            ap.A_Obrazek_Produkt("u", Baza.G, "1", "BrakAP", "z", out zw, out nazwa);
            Assert.Equal("Brak", nazwa);
        }
    }
}
