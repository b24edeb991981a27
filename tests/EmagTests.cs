/*
 * Checks ws_emag, the warehouse service, against the database. Seed clears the whole
 * stany_magazynowe table and every row tied to the EM names, recreates raw-material store EMAG1
 * with mag_id 9011, product EM_MAKA, supplier EMDOST and shop EMSKLEP, then runs whatever SQL each
 * test passes to add stores, batches, stock or documents. Tests scan codes, read menus and pick
 * lists, add receipt, issue and move documents with their lines, follow links between production
 * issues and returns, and read stock views. Depending on the method, answers are strings joined by
 * '#', '~', " ~ " or " ~~ ", with "wykonano" for an accepted write.
 */
using System;
using Xunit;

namespace solmevel.tests
{
    public class EmagTests
    {
        /// <summary>
        /// U fills the first argument of most calls; MenuIListy passes "emkier" there instead, the
        /// user it seeds with its own store rights. D fills the third argument of every call.
        /// </summary>
        const string U = "magazynier", D = "1";
        static readonly string G = Baza.G;

        /// A raw-material store EMAG1 with product EM_MAKA (EAN 5900000000011), supplier EMDOST, shop EMSKLEP.
        static string Seed(params string[] dalej)
        {
            // Order matters: s_partie and kontrahenci_parametry are deleted through subqueries on
            // produkty and kontrahenci, so they must go before the rows those subqueries read.
            // Deleting 'EMAG%' also removes EMAG2 (9012), which tests insert again in their own
            // SQL.
            Baza.Wykonaj("delete from stany_magazynowe",
                "delete from s_partie where prod_id in (select prod_id from produkty where prod_naz_skrot='EM_MAKA')",
                "delete from produkty where prod_naz_skrot='EM_MAKA'",
                "delete from s_magazyny where nazwa like 'EMAG%'",
                "delete from kontrahenci_parametry where konh_id in (select konh_id from kontrahenci where konh_naz_skrot like 'EM%')",
                "delete from kontrahenci where konh_naz_skrot like 'EM%'",
                "insert into s_magazyny(mag_id,nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values(9011,'EMAG1',-1,0,0,1,0)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod_ean,prod_kod,prod_on,act_buy,stvat_id,prod_numer_id,id_grprod) values('EM_MAKA','Mąka typ 500','5900000000011','EMK1',1,1,'5',9001,0)",
                "insert into kontrahenci(konh_naz_skrot,konh_nazwa,konh_activ,kartotekakh,sm_id) values('EMDOST','Dostawca EM',1,'KD',0)",
                "insert into kontrahenci_parametry(konh_id,actmagazyn) select konh_id,1 from kontrahenci where konh_naz_skrot='EMDOST'",
                "insert into kontrahenci(konh_naz_skrot,konh_nazwa,konh_activ,kartotekakh,sm_id) values('EMSKLEP','Sklep EM',1,'KS',0)");
            // Runs after the base rows, so the extra SQL can find EM_MAKA, EMAG1, EMDOST and
            // EMSKLEP by name.
            Baza.Wykonaj(dalej);
            return Baza.Wartosc("select prod_id from produkty where prod_naz_skrot='EM_MAKA'");
        }

        [Fact]
        public void SkanProduktuIPartii()
        {
            // Adds batch P7 with 12.5 units of EM_MAKA in EMAG1.
            var pid = Seed("insert into s_partie(prod_id,numer_parti,pojemnosc_opakownia,konh_id,termin_waznosci,kodean) select prod_id,'P7',25,0,{d '2027-01-31'},'' from produkty where prod_naz_skrot='EM_MAKA'",
                "insert into stany_magazynowe(prod_id,id_grprod,id_sklepu,magazyn_id,alokacja_id,cenamag,id_parti,ilosc_razem,ilosc_zak,dzien) select p.prod_id,0,0,m.mag_id,0,2,sp.id_parti,12.5,12.5,getdate() from produkty as p, s_partie as sp, s_magazyny as m where p.prod_naz_skrot='EM_MAKA' and sp.prod_id=p.prod_id and m.nazwa='EMAG1'");
            var ws = new ws_emag();
            // GS1-128: (02) EAN in 14 digits, (17) expiry, (10) batch; no batch row with this code, so the product found stays
            Assert.Equal("Mąka typ 500#" + pid + "#5900000000011#ABC123##261231####",
                ws.Nazawa_Produktu_Po_EAN_NEPI(U, G, D, "0205900000000011" + "17261231" + "10ABC123", ""));
            // Writing a new EAN answers "wykonano" and replaces prod_kod_ean, which is checked
            // straight in the table.
            Assert.Equal("wykonano", ws.wpisz_ean_dla_asortymentu(U, G, D, "EM_MAKA", "5900000000028"));
            Assert.Equal("5900000000028", Baza.Wartosc("select prod_kod_ean from produkty where prod_naz_skrot='EM_MAKA'"));
            var idp = Baza.Wartosc("select id_parti from s_partie where numer_parti='P7'");
            // Batches are listed as number~id~..., and the label "P7(id)" used by the pick lists
            // resolves back to the id as the first field.
            Assert.StartsWith("P7~" + idp + "~", ws.Wypisz_partie_dla_produkty(U, G, D, "EMAG1", "EM_MAKA"));
            Assert.StartsWith(idp + "#", ws.Get_id_parti_termin_MagNskrPart(U, G, D, "EM_MAKA", "P7(" + idp + ")"));
            // The stock of one batch in one store is printed with three decimals: 12.5 → "12.500".
            Assert.Equal("12.500", ws.Wypisz_stan_dla_partie_dla_produkty(U, G, D, "EMAG1", "EM_MAKA", idp));
        }

        [Fact]
        public void MenuIListy()
        {
            // emkier (user 9011) gets store EMAG1 with the extra menu INWENTARYZACJA. EMAG2 (9012)
            // is flagged magprodukcyjny and has production line EMLINIA1. Group EMG (9011) and 3
            // units of batch P8 in EMAG1 are also added.
            Seed("delete from setup where nazwa='pma186'",
                "delete from uzytkownicy_magazyny where user_id in (select user_id from uzytkownicy where nazwisko_uzytkownika='emkier')",
                "delete from uzytkownicy where nazwisko_uzytkownika='emkier'",
                "delete from s_linieprodukcyjne where nazwa like 'EMLINIA%'",
                "insert into s_magazyny(mag_id,nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values(9012,'EMAG2',-1,1,0,1,0)",
                "delete from s_grupy_produkcyjne where grupa_w_zam='EMG'",
                "insert into s_grupy_produkcyjne(id_grprod,grupa_w_zam,active) values(9011,'EMG',-1)",
                "insert into uzytkownicy(user_id,nazwisko_uzytkownika) values(9011,'emkier')",
                "insert into uzytkownicy_magazyny(user_id,magazyn_id,addmenu) select u.user_id,m.mag_id,'INWENTARYZACJA' from uzytkownicy as u, s_magazyny as m where u.nazwisko_uzytkownika='emkier' and m.nazwa='EMAG1'",
                "insert into s_linieprodukcyjne(id_lini,nazwa,mag_id,active,act_mag) select 9011,'EMLINIA1',mag_id,-1,1 from s_magazyny where nazwa='EMAG2'",
                "insert into s_partie(prod_id,numer_parti,pojemnosc_opakownia,konh_id,kodean) select prod_id,'P8',1,0,'' from produkty where prod_naz_skrot='EM_MAKA'",
                "insert into stany_magazynowe(prod_id,id_grprod,id_sklepu,magazyn_id,alokacja_id,cenamag,id_parti,ilosc_razem,ilosc_zak,dzien) select p.prod_id,0,0,m.mag_id,0,2,sp.id_parti,3,3,getdate() from produkty as p, s_partie as sp, s_magazyny as m where p.prod_naz_skrot='EM_MAKA' and sp.prod_id=p.prod_id and m.nazwa='EMAG1'");
            var ws = new ws_emag();
            // The EMAG1 menu ends with INWENTARYZACJA, the addmenu value given to emkier for that
            // store.
            Assert.Equal("STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#PRZYJĘCIE WG ZAMÓWIENIA#WYDANIE ZEWNĘTRZNE#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE DO INNEGO MAGAZYNU#INWENTARYZACJA",
                ws.Wypisz_rodzaje_dokumentow("emkier", G, D, "EMAG1"));
            // EMAG2, flagged magprodukcyjny, gets the production menu instead.
            Assert.Equal("STAN MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#PONOWNE WYDANIE NA PRODUKCJĘ", ws.Wypisz_rodzaje_dokumentow("emkier", G, D, "EMAG2"));
            Assert.Contains("EMAG2", ws.Wypisz_Magazyny(U, G, D).Split('#'));
            // For emkier only EMAG1 is answered, the one store in its uzytkownicy_magazyny rows.
            Assert.Equal("EMAG1", ws.Wypisz_MagazynyPROD("emkier", G, D));
            // Target stores come as store;group pairs.
            Assert.Contains("EMAG2;EMG", ws.Wypisz_MagazynyNA(U, G, D, "EMAG1", "").Split('#'));
            Assert.Equal("tak", ws.czy_sa_linie_produkcyjne(U, G, D, "EMAG2"));
            Assert.Equal("EMLINIA1", ws.Wypisz_Linie(U, G, D, "EMAG2"));
            // EMDOST (kartotekakh 'KD', with an actmagazyn parameter) is listed among suppliers
            // and not among shops; EMSKLEP ('KS') is listed among shops.
            Assert.Contains("EMDOST", ws.Wypisz_Dostawcy_skrot(U, G, D).Split('#'));
            Assert.DoesNotContain("EMDOST", ws.Wypisz_Sklepy_skrot(U, G, D).Split('#'));
            Assert.Contains("EMSKLEP", ws.Wypisz_Sklepy_skrot(U, G, D).Split('#'));
            Assert.Contains("EM_MAKA", ws.Wypisz_Surowce(U, G, D).Split('#'));
            // Only EM_MAKA has stock in EMAG1 here, so the answer is that name alone.
            Assert.Equal("EM_MAKA", ws.Wypisz_Surowce_skrot_na_magazynie(U, G, D, "EMAG1"));
        }

        [Fact]
        public void DokumentPrzyjeciaIWydania()
        {
            // Removes earlier PZ, ZAK and RW documents of store 9011, lines before headers.
            foreach (var t in new[] { "dok_pz", "dok_zak", "dok_rw" })
                Baza.Wykonaj("delete from " + t + "_zawart where ddout_id in (select ddout_id from " + t + " where magazyn_id=9011)", "delete from " + t + " where magazyn_id=9011");
            Seed();
            var ws = new ws_emag();
            var pz = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_PZ", "EMDOST", "EMAG1", "", "", "", "", "", "", "");
            Assert.Equal(pz, ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_PZ", "EMDOST", "EMAG1", "", "", "", "", "", "", ""));
            // Lines are found by EAN; the first puts 10 into batch B1 and the second puts 3 with
            // no batch.
            Assert.Equal("wykonano", ws.Dodaj_PZ_PozycjeEAN(U, G, D, "DOK_PZ", pz, "5900000000011", "10", "B1", "", "", "2027-02-01", "", ""));
            Assert.Equal("wykonano", ws.Dodaj_PZ_PozycjeEAN(U, G, D, "DOK_PZ", pz, "5900000000011", "3", "", "", "", "", "", ""));
            var idp = Baza.Wartosc("select id_parti from s_partie where numer_parti='B1'");
            // The content answer joins lines with '#', each as name ~ value ~ batch label ~ value;
            // the line without a batch has an empty label between its separators.
            Assert.Equal("EM_MAKA ~ 1.0000 ~ B1(" + idp + ") ~ 0.0000#EM_MAKA ~ 1.0000 ~  ~ 0.0000", ws.Zwroc_Dok_zawart(U, G, D, "DOK_PZ", pz));
            var zak = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_ZAK", "EMDOST", "EMAG1", "", "", "", "", "", "", "");
            // A line with a new batch B2 on a ZAK document creates that batch with the document's
            // supplier as its konh_id.
            Assert.Equal("wykonano", ws.Dodaj_PZ_PozycjeEAN(U, G, D, "DOK_ZAK", zak, "5900000000011", "1", "B2", "", "", "", "", ""));
            Assert.Equal(Baza.Wartosc("select konh_id from kontrahenci where konh_naz_skrot='EMDOST'"), Baza.Wartosc("select konh_id from s_partie where numer_parti='B2'"));
            var rw = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_RW", "EMSKLEP", "EMAG1", "", "", "", "", "", "", "");
            // The issue to EMSKLEP takes 4 from batch B1, chosen by its label, leaving 10 − 4 = 6
            // in EMAG1.
            Assert.Equal("wykonano", ws.Dodaj_Pozycje_naz_skrot(U, G, D, "DOK_RW", rw, "EM_MAKA", "4", "B1(" + idp + ")", "", "", "", "", ""));
            Assert.Equal("6.000", ws.Wypisz_stan_dla_partie_dla_produkty(U, G, D, "EMAG1", "EM_MAKA", idp));
            // The "yesterday" variant opens a separate PZ dated the day before today; its number
            // then shows in Zwroc_Dok followed by " ~~ ".
            var wcz = ws.Dodaj_DOK_data_wczorajsza_konh_naz_skrot(U, G, D, "DOK_PZ", "EMDOST", "EMAG1", "", "", "", "", "", "");
            Assert.NotEqual(pz, wcz);
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), Baza.Wartosc("select convert(varchar(10),ddout_data_wyst,120) from dok_pz where ddout_id=" + wcz));
            Assert.Contains(Baza.Wartosc("select ddout_numer from dok_pz where ddout_id=" + wcz) + " ~~ ", ws.Zwroc_Dok(U, G, D, "DOK_PZ", "EMAG1"));
        }

        [Fact]
        public void PrzesuniecieMMZTejSamejPartiiDwaRazy()
        {
            // Removes earlier MMZ documents of store 9011, lines first.
            Baza.Wykonaj("delete from dok_mmz_zawart where ddout_id in (select ddout_id from dok_mmz where magazyn_id=9011)", "delete from dok_mmz where magazyn_id=9011");
            Seed("insert into s_magazyny(mag_id,nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values(9012,'EMAG2',-1,1,0,1,0)");
            var ws = new ws_emag();
            // Opens an MMZ from EMAG1 to EMAG2 with no counterparty.
            var mm = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_MMZ", "", "EMAG1", "EMAG2", "", "", "", "", "", "");
            // Adds two lines of the same batch B1: 10 and then 3.
            Assert.Equal("wykonano", ws.Dodaj_PZ_PozycjeEAN(U, G, D, "DOK_MMZ", mm, "5900000000011", "10", "B1", "", "", "", "", ""));
            Assert.Equal("wykonano", ws.Dodaj_PZ_PozycjeEAN(U, G, D, "DOK_MMZ", mm, "5900000000011", "3", "B1", "", "", "", "", ""));
            // EMAG2 receives both lines as incoming, 10 + 3 = 13 in ilosc_mmp, and nothing in
            // ilosc_mmw, which isnull reads as 0.
            Assert.Equal("13/0", Baza.Wartosc("select cast(sum(ilosc_mmp) as int) from stany_magazynowe where magazyn_id=9012") + "/" + Baza.Wartosc("select cast(isnull(sum(ilosc_mmw),0) as int) from stany_magazynowe where magazyn_id=9012"));
        }

        [Fact]
        public void PrzegladanieDokumentow()
        {
            // Documents whose magazyn_id points to no store are deleted; EMAG2 is inserted before
            // these statements, so its own documents stay.
            Seed("delete from s_linieprodukcyjne where nazwa='EMLINIA1'",
                "insert into s_magazyny(mag_id,nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values(9012,'EMAG2',-1,1,0,1,0)",
                "insert into s_linieprodukcyjne(id_lini,nazwa,mag_id,active,act_mag) select 9011,'EMLINIA1',mag_id,-1,1 from s_magazyny where nazwa='EMAG2'",
                "insert into s_partie(prod_id,numer_parti,pojemnosc_opakownia,konh_id,kodean) select prod_id,'P9',1,0,'' from produkty where prod_naz_skrot='EM_MAKA'",
                "delete from dok_prs_zawart where ddout_id in (select ddout_id from dok_prs where magazyn_id not in (select mag_id from s_magazyny))",
                "delete from dok_prs where magazyn_id not in (select mag_id from s_magazyny)",
                "delete from dok_pzs where magazyn_id not in (select mag_id from s_magazyny)");
            var ws = new ws_emag();
            // A PRS runs from EMAG2 to EMAG1 on line EMLINIA1. A "yesterday" PZS is tied to it by
            // passing its id last, and a second "yesterday" PRS is tied to that PZS the same way.
            var prs = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_PRS", "", "EMAG2", "EMAG1", "", "", "", "", "EMLINIA1", "");
            var pzs = ws.Dodaj_DOK_data_wczorajsza_konh_naz_skrot(U, G, D, "DOK_PZS", "", "EMAG2", "EMAG1", "", "", "", "EMLINIA1", prs);
            var prs2 = ws.Dodaj_DOK_data_wczorajsza_konh_naz_skrot(U, G, D, "DOK_PRS", "", "EMAG2", "EMAG1", "", "", "", "EMLINIA1", pzs);
            var idp = Baza.Wartosc("select id_parti from s_partie where numer_parti='P9'");
            // Adds a line of 2 from batch P9, picked by label.
            Assert.Equal("wykonano", ws.Dodaj_Pozycje_naz_skrot(U, G, D, "DOK_PRS", prs, "EM_MAKA", "2", "P9(" + idp + ")", "", "", "", "", "1"));
            var nrs = Baza.Wartosc("select ddout_numer from dok_prs where ddout_id=" + prs);
            var nzs = Baza.Wartosc("select ddout_numer from dok_pzs where ddout_id=" + pzs);
            // Numbers read number/month/year/store/line; the month comes from int ToString, so it
            // has no leading zero.
            Assert.Equal("1/" + DateTime.Today.Month + "/" + DateTime.Today.Year + "/EMAG2/EMLINIA1", nrs);
            // The "today" list starts with this number; the NRZ variant has it after a '#'.
            Assert.StartsWith(nrs + " ~~ ", ws.Zwroc_Dok_dzis(U, G, D, "DOK_PRS", "EMAG2"));
            Assert.Contains("#" + nrs + " ~~ ", ws.Zwroc_Dok_dzisNRZ(U, G, D, "DOK_PRS", "EMAG2"));
            // The PZS is listed under EMAG2 by Zwroc_Dok and under EMAG1 by Zwroc_Dok_poza.
            Assert.StartsWith(nzs + " ~~ ", ws.Zwroc_Dok(U, G, D, "DOK_PZS", "EMAG2"));
            Assert.StartsWith(nzs + " ~~ ", ws.Zwroc_Dok_poza(U, G, D, "DOK_PZS", "EMAG1"));
            Assert.StartsWith("EM_MAKA ~ 2", ws.Zwroc_Dok_zawart(U, G, D, "DOK_PRS", prs));
            Assert.Contains(" ~ P9(" + idp + ") ~ ", ws.Zwroc_Dok_zawart(U, G, D, "DOK_PRS", prs));
            // For a given number, answers id#0#today as yyyy-MM-dd.
            Assert.Equal(prs + "#0#" + DateTime.Today.ToString("yyyy-MM-dd"), ws.Zwroc_Dok_id(U, G, D, "DOK_PRS", nrs));
            // The PZS leads back to the PRS it was created with, by number or by id; the second
            // PRS leads to the PZS it was created with.
            Assert.Equal(prs, ws.Zwroc_z_dok_ID_DOK_PRS(U, G, D, "DOK_PZS", nzs));
            Assert.Equal(prs, ws.Zwroc_z_dok_ID_DOK_PRS_ID(U, G, D, "DOK_PZS", pzs));
            Assert.Equal(pzs, ws.Zwroc_z_dok_ID_DOK_PZS(U, G, D, "DOK_PRS", Baza.Wartosc("select ddout_numer from dok_prs where ddout_id=" + prs2)));
            Assert.Equal(pzs, ws.Zwroc_z_dok_ID_DOK_PZS_ID(U, G, D, "DOK_PRS", prs2));
            // The line name and target store are read from the PRS by its number.
            Assert.Equal("EMLINIA1", ws.Zwroc_z_dok_Linieprodukcyjna_Nazwa(U, G, D, "DOK_PRS", nrs));
            Assert.Equal("EMAG1", ws.Zwroc_z_dok_magazyn_na(U, G, D, "DOK_PRS", nrs));
            // The links also hold when the documents are opened through the non-yesterday method
            // with a counterparty given.
            var pzs2 = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_PZS", "EMDOST", "EMAG2", "EMAG1", "", "", "", "", "EMLINIA1", prs);
            Assert.Equal(prs, ws.Zwroc_z_dok_ID_DOK_PRS_ID(U, G, D, "DOK_PZS", pzs2));
            var prs3 = ws.Dodaj_DOK_konh_naz_skrot(U, G, D, "DOK_PRS", "EMDOST", "EMAG2", "EMAG1", "", "", "", "", "EMLINIA1", pzs2);
            Assert.Equal(pzs2, ws.Zwroc_z_dok_ID_DOK_PZS_ID(U, G, D, "DOK_PRS", prs3));
        }

        [Fact]
        public void WydanieIZwrotZProdukcji()
        {
            // EMAG2 holds 1 unit of batch P5. Issue EMRS carries 2 of P5 and return EMZS carries
            // 0.5 at price 3. ZPF documents EMZPF2 (7, without data_operacji) and EMZPF (4, with
            // data_operacji) belong to EMDOST. Orphan documents and earlier EMZPF rows are cleared
            // first.
            Seed("insert into s_magazyny(mag_id,nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values(9012,'EMAG2',-1,1,0,1,0)",
                "insert into s_partie(prod_id,numer_parti,pojemnosc_opakownia,konh_id,termin_waznosci,kodean) select prod_id,'P5',1,0,{d '2027-01-31'},'' from produkty where prod_naz_skrot='EM_MAKA'",
                "insert into stany_magazynowe(prod_id,id_grprod,id_sklepu,magazyn_id,alokacja_id,cenamag,id_parti,ilosc_razem,dzien) select p.prod_id,0,0,m.mag_id,0,2,sp.id_parti,1,getdate() from produkty as p, s_partie as sp, s_magazyny as m where p.prod_naz_skrot='EM_MAKA' and sp.prod_id=p.prod_id and m.nazwa='EMAG2'",
                "delete from dok_prs_zawart where ddout_id in (select ddout_id from dok_prs where magazyn_id not in (select mag_id from s_magazyny))",
                "delete from dok_prs where magazyn_id not in (select mag_id from s_magazyny)",
                "delete from dok_pzs_zawart where ddout_id in (select ddout_id from dok_pzs where magazyn_id not in (select mag_id from s_magazyny))",
                "delete from dok_pzs where magazyn_id not in (select mag_id from s_magazyny)",
                "insert into dok_prs(ddout_data_wyst,ddout_numer,magazyn_id,id_dok_pzs) select getdate(),'EMRS',mag_id,0 from s_magazyny where nazwa='EMAG2'",
                "insert into dok_pzs(ddout_data_wyst,ddout_numer,magazyn_id,id_dok_prs) select getdate(),'EMZS',mag_id,0 from s_magazyny where nazwa='EMAG2'",
                "insert into dok_prs_zawart(ddout_id,id_poz,prod_id,zid_parti,zddout_ilosc) select d.ddout_id,1,sp.prod_id,sp.id_parti,2 from dok_prs as d, s_partie as sp where d.ddout_numer='EMRS' and sp.numer_parti='P5'",
                "insert into dok_pzs_zawart(ddout_id,id_poz,prod_id,zid_parti,zddout_ilosc,zddout_cena_n) select d.ddout_id,1,sp.prod_id,sp.id_parti,0.5,3 from dok_pzs as d, s_partie as sp where d.ddout_numer='EMZS' and sp.numer_parti='P5'",
                "delete from dok_zpf_zawart where ddout_id in (select ddout_id from dok_zpf where ddout_numer like 'EMZPF%')",
                "delete from dok_zpf where ddout_numer like 'EMZPF%'",
                "insert into dok_zpf(ddout_data_wyst,ddout_numer,magazyn_id,konh_id,id_pz) select getdate(),'EMZPF2',m.mag_id,k.konh_id,0 from s_magazyny as m, kontrahenci as k where m.nazwa='EMAG2' and k.konh_naz_skrot='EMDOST'",
                "insert into dok_zpf_zawart(ddout_id,id_poz,prod_id,zddout_ilosc,ilosc_na_magazyn) select d.ddout_id,1,p.prod_id,7,7 from dok_zpf as d, produkty as p where d.ddout_numer='EMZPF2' and p.prod_naz_skrot='EM_MAKA'",
                "insert into dok_zpf(ddout_data_wyst,data_operacji,ddout_numer,magazyn_id,konh_id,id_pz) select getdate(),getdate(),'EMZPF',m.mag_id,k.konh_id,0 from s_magazyny as m, kontrahenci as k where m.nazwa='EMAG2' and k.konh_naz_skrot='EMDOST'",
                "insert into dok_zpf_zawart(ddout_id,id_poz,prod_id,zddout_ilosc,ilosc_na_magazyn) select d.ddout_id,1,p.prod_id,4,4 from dok_zpf as d, produkty as p where d.ddout_numer='EMZPF' and p.prod_naz_skrot='EM_MAKA'");
            var ws = new ws_emag();
            string rs = Baza.Wartosc("select ddout_id from dok_prs where ddout_numer='EMRS'"), zs = Baza.Wartosc("select ddout_id from dok_pzs where ddout_numer='EMZS'");
            var idp = Baza.Wartosc("select id_parti from s_partie where numer_parti='P5'");
            // For the issue/return pair rs and zs, the raw material is EM_MAKA and its batch label
            // is P5(id).
            Assert.Equal("EM_MAKA", ws.Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji(U, G, D, rs, zs));
            Assert.Equal("P5(" + idp + ")", ws.Wypisz_partie_dla_produktyZwrotzProdukcji(U, G, D, "EM_MAKA", rs, zs));
            // Batch stock for the pair is printed with three decimals.
            Assert.Equal("1.500", ws.Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji(U, G, D, "EM_MAKA", idp, rs, zs));
            // The re-issue list shows the returned line as name ~ batch label ~ expiry ~ quantity
            // ~ price, with four decimals for the numbers.
            Assert.Equal("EM_MAKA ~ P5(" + idp + ") ~ 2027-01-31 ~ 0.5000 ~ 3.0000", ws.Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji(U, G, D, zs));
            var zpf = ws.Zwroc_Dok(U, G, D, "DOK_ZPF", "EMAG2");
            // The ZPF list must start with EMZPF, not EMZPF2, and end with supplier EMDOST; the
            // whole answer goes into the failure message.
            Assert.True(zpf.StartsWith("EMZPF ~~ ") && zpf.EndsWith(" ~~ EMDOST"), zpf);
            // The lines of EMZPF come as name~~~quantity, with four decimals.
            Assert.Equal("EM_MAKA~~~4.0000", ws.Wypisz_Surowce_skrot_na_zpf(U, G, D, Baza.Wartosc("select ddout_id from dok_zpf where ddout_numer='EMZPF'"), "", ""));
        }

        [Fact]
        public void StanyMagazynowe()
        {
            // Adds 7 units in store EMAG1 (no shop) and 5 held by shop EMSKLEP (store 0).
            Seed("insert into stany_magazynowe(prod_id,id_grprod,id_sklepu,magazyn_id,alokacja_id,cenamag,id_parti,ilosc_razem,dzien) select p.prod_id,0,0,m.mag_id,0,2,0,7,getdate() from produkty as p, s_magazyny as m where p.prod_naz_skrot='EM_MAKA' and m.nazwa='EMAG1'",
                "insert into stany_magazynowe(prod_id,id_grprod,id_sklepu,magazyn_id,alokacja_id,cenamag,id_parti,ilosc_razem,dzien) select p.prod_id,0,k.konh_id,0,0,2,0,5,getdate() from produkty as p, kontrahenci as k where p.prod_naz_skrot='EM_MAKA' and k.konh_naz_skrot='EMSKLEP'");
            var ws = new ws_emag();
            // Shows the same stock in three formats: store stock as name ~~ qty, shop stock as
            // "name qty" and as name#qty, each quantity with three decimals.
            Assert.Equal("EM_MAKA ~~ 7.000", ws.StanyMagazynu(U, G, D, "EMAG1"));
            Assert.Equal("EMSKLEP 5.000", ws.StanMagazynuProduktdlaSklepow(U, G, D, "EM_MAKA"));
            Assert.Equal("EMSKLEP#5.000", ws.StanMagazynuSklepow(U, G, D, "EM_MAKA"));
        }
    }
}
