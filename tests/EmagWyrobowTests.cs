/*
 * Seeds a route, a store, a customer, two products and an order through SQL, then calls
 * ws_emagwyrobow and checks both its string answers and the rows it writes, read back through
 * Baza.Wartosc. Seed first removes everything left on route -901 or tied to customer EMWODB, so
 * each test starts from the same rows. A test's extra statements, often built by Dok, go after the
 * seed in the same Baza.Wykonaj batch, with {dzien} replaced by the working-day literal.
 */
using System;
using Xunit;

namespace solmevel.tests
{
    public class EmagWyrobowTests
    {
        /// <summary>
        /// U and D are the leading arguments of most service calls below; Drukuj takes a different
        /// third argument.
        /// </summary>
        const string U = "magazynier", D = "1";
        static readonly string G = Baza.G;

        /// Route EMWTRASA (driver -901, its day's driver 777 on course 1), store EMWMAG, customer EMWODB, bread EMW_CHLEB and crate EMW_KOSZ;
        /// an order of 5 loaves on course 1 for the working day (tomorrow after 20:00). Deletes the route's documents first.
        static void Seed(params string[] dalej)
        {
            // Builds an ODBC date escape; from 20:00 on, the working day is the next calendar day,
            // so a run at 21:00 dates the order tomorrow.
            var dzien = "{d '" + (DateTime.Now.Hour >= 20 ? DateTime.Today.AddDays(1) : DateTime.Today).ToString("yyyy-MM-dd") + "'}";
            var s = new System.Collections.Generic.List<string>();
            // Lines are deleted before their headers because the line delete finds its rows
            // through the header's ddout_id; the other order would leave orphan lines.
            foreach (var t in new[] { "dok_mw", "dok_mp", "dok_dd" })
                s.AddRange(new[] { "delete from " + t + "_zawart where ddout_id in (select ddout_id from " + t + " where id_trasy=-901)", "delete from " + t + " where id_trasy=-901" });
            // Order lines and driver rows go before the order header, and the header before the
            // customer, since each delete finds its rows through the next; the inserts run in
            // reverse for the same reason. The trasy_dni row dated yesterday gives driver 777 for
            // route -901.
            s.AddRange(new[] {
                "delete from dok_zam_zawart where zam_id in (select zam_id from dok_zam where konh_id in (select konh_id from kontrahenci where konh_naz_skrot='EMWODB'))",
                "delete from dok_zam_kierowcy where kier_id1=-901",
                "delete from dok_zam where konh_id in (select konh_id from kontrahenci where konh_naz_skrot='EMWODB')",
                "delete from s_trasyzam where id_kiertr=-901", "delete from trasy_dni where id_trasy=-901",
                "delete from s_magazyny where nazwa='EMWMAG'", "delete from kontrahenci where konh_naz_skrot='EMWODB'",
                "delete from produkty where prod_naz_skrot in ('EMW_CHLEB','EMW_KOSZ')",
                "insert into s_trasyzam(id_trasy,id_kiertr,nazwa_trasy,active) values(9013,-901,'EMWTRASA',-1)",
                "insert into trasy_dni(data,id_trasy,id_grprod,kier_id1) values(getdate()-1,-901,0,777)",
                "insert into s_magazyny(mag_id,nazwa,active,magprodukcyjny,magproby,magsurowcowy,wggruppordukcyjnych) values(9013,'EMWMAG',-1,0,0,0,0)",
                "insert into kontrahenci(konh_naz_skrot,konh_nazwa,konh_activ,kartotekakh,sm_id) values('EMWODB','Odbiorca EMW',1,'KO',0)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod,prod_on,stvat_id,prod_numer_id,grupa,rodzaj,id_grprod) values('EMW_CHLEB','Chleb EMW','EMWC',1,'5',9101,'CH','W',0)",
                "insert into produkty(prod_naz_skrot,prod_nazwa_id,prod_kod,prod_on,stvat_id,prod_numer_id,grupa,rodzaj,id_grprod) values('EMW_KOSZ','Kosz EMW','EMWK',1,'23',9102,'KO','K',0)",
                "insert into dok_zam(konh_id,data) select konh_id," + dzien + " from kontrahenci where konh_naz_skrot='EMWODB'",
                "insert into dok_zam_zawart(zam_id,prod_id,ilosc1) select z.zam_id,p.prod_id,5 from dok_zam as z, produkty as p, kontrahenci as k where z.konh_id=k.konh_id and k.konh_naz_skrot='EMWODB' and p.prod_naz_skrot='EMW_CHLEB'",
                "insert into dok_zam_kierowcy(zam_id,kier_id1) select z.zam_id,-901 from dok_zam as z, kontrahenci as k where z.konh_id=k.konh_id and k.konh_naz_skrot='EMWODB'" });
            // Extra statements run after the seed, so they can look up the store, customer and
            // products it just inserted.
            foreach (var x in dalej) s.Add(x.Replace("{dzien}", dzien));
            Baza.Wykonaj(s.ToArray());
        }

        /// A document of table t on the route for EMWODB on course 1 in store EMWMAG, dated d, with one line of product p.
        static string[] Dok(string t, string d, string p, string ilosc)
        {
            // max(d.ddout_id) attaches the line to the newest route -901 header of table t, the
            // one inserted just before; the aggregate also collapses the cross join to one row.
            // The quantity goes into both zddout_ilosc and ilosc_na_magazyn.
            return new[] {
                "insert into " + t + "(ddout_data_wyst,ddout_numer,konh_id,id_trasy,zmiany_nr,id_sklepu,id_grprod,magazyn_id,mwp_id) select " + d + ",'EMW',konh_id,-901,1,0,0,(select mag_id from s_magazyny where nazwa='EMWMAG'),0 from kontrahenci where konh_naz_skrot='EMWODB'",
                "insert into " + t + "_zawart(ddout_id,id_poz,prod_id,zddout_ilosc,ilosc_na_magazyn) select max(d.ddout_id),1,max(p.prod_id)," + ilosc + "," + ilosc + " from " + t + " as d, produkty as p where d.id_trasy=-901 and p.prod_naz_skrot='" + p + "'" };
        }

        /// <summary>
        /// Bread documents are dated on the working day and crate documents on today, matching the
        /// dates each query below expects.
        /// </summary>
        [Fact]
        public void TrasyIKosze()
        {
            var z = new System.Collections.Generic.List<string>();
            z.AddRange(Dok("dok_dd", "{dzien}", "EMW_CHLEB", "10"));
            z.AddRange(Dok("dok_mp", "{dzien}", "EMW_CHLEB", "3"));
            z.AddRange(Dok("dok_mw", "getdate()", "EMW_KOSZ", "20"));
            z.AddRange(Dok("dok_mp", "getdate()", "EMW_KOSZ", "15"));
            Seed(z.ToArray());
            var ws = new ws_emagwyrobow();
            Assert.Equal("WYDANIA/ZWROTY PRODUKTÓW#WYDANIA/PRZYJĘCIA KOSZY#WYDRUK", ws.Wypisz_rodzaje_dokumentow(U, G, D, "EMWMAG"));
            Assert.Equal("1#2#3#", ws.Magazyn_Wypisz_Kursy(U, G, D));
            Assert.Contains("EMWTRASA", ws.Wypisz_kierowcy_konh_skrot(U, G, D, "1").Split('#'));
            Assert.Equal("EMWODB ~~ 1 ~~ 0", ws.Wypisz_odbiorcy_konh_skrot(U, G, D, "1", "EMWTRASA", "", "EMWMAG", ""));
            // The release (10) and return (3) of bread on course 1 come from the dok_dd and dok_mp
            // rows; no driver quantity was seeded, so kier is 0.
            Assert.Equal("EMW_CHLEB ~~ Chleb EMW~~wyd:~~ 10.000~~przyj:~~ 3.000~~kier:~~ 0.000~~grupa:~~ CH~~modyfikowano:~~ 0",
                ws.WydaiaPrzyjeciaMWMP(U, G, D, "EMWTRASA", "W", "EMWMAG", "", "", "1", "1", "", "EMWODB", ""));
            // The expected balance 5.000 matches 20 crates issued minus 15 returned.
            Assert.Equal("EMW_KOSZ ~~ Kosz EMW~~stan:~~ 5.000~~wyd:~~ 20.000~~przyj:~~ 15.000",
                ws.WydaiaPrzyjeciaMWMPKosze(U, G, D, "EMWTRASA", "K", "EMWMAG", "", "", "1", ""));
        }

        [Fact]
        public void DokumentyIPozycjeWgTrasy()
        {
            Seed();
            var ws = new ws_emagwyrobow();
            var mw = ws.Dodaj_DOK_trasa(U, G, D, "DOK_MW", "EMWTRASA", "EMWMAG", "", "", "0", "1", "", "EMWODB");
            // A second call with the same route, store, course and customer returns the same
            // document id instead of creating a new one.
            Assert.Equal(mw, ws.Dodaj_DOK_trasa2(U, G, D, "DOK_MW", "EMWTRASA", "EMWMAG", "", "", "0", "1", "", "EMWODB", ""));
            // The document takes driver 777 from the route's trasy_dni row, not -901 from the
            // order's driver row.
            Assert.Equal("777", Baza.Wartosc("select kier_id from dok_mw where ddout_id=" + mw));
            Assert.Equal(Baza.Wartosc("select konh_id from kontrahenci where konh_naz_skrot='EMWODB'"), Baza.Wartosc("select konh_id from dok_mw where ddout_id=" + mw));
            Assert.Equal("wykonano", ws.Dodaj_Pozycje_naz_skrot(U, G, D, "DOK_MW", mw, "EMW_KOSZ", "4", "", "EMWODB", "", ""));
            Assert.Equal("wykonano", ws.Dodaj_Pozycje_naz_skrot(U, G, D, "DOK_MW", mw, "EMW_KOSZ", "2", "", "EMWODB", "", ""));
            // Adding the same product twice sums into one line: 4 + 2 = 6.
            Assert.Equal("6", Baza.Wartosc("select cast(zddout_ilosc as int) from dok_mw_zawart where ddout_id=" + mw));
            // Dodaj_DOK finds the customer by full name rather than short name.
            var dd = ws.Dodaj_DOK(U, G, D, "DOK_DD", "Odbiorca EMW", "EMWMAG", "", "", "", "", "", "");
            Assert.Equal("Odbiorca EMW", Baza.Wartosc("select k.konh_nazwa from dok_dd as d inner join kontrahenci as k on k.konh_id=d.konh_id where d.ddout_id=" + dd));
            // Moving the new document onto route -901 lets the next Seed delete it.
            Baza.Wykonaj("update dok_dd set id_trasy=-901 where ddout_id=" + dd);
        }

        [Fact]
        public void KolejkaWydrukow()
        {
            Seed(Dok("dok_mw", "getdate()", "EMW_KOSZ", "2"));
            Baza.Wykonaj("delete from wydruki_kolejka where idwagi=901");
            var ws = new ws_emagwyrobow();
            // Queues a print of the route's crate release on course 1 for idwagi 901, which the
            // delete above emptied.
            Assert.Equal("Drukuj-OK:'EMAG:KIER:WYDRUK'", ws.Drukuj(U, G, "901", "EMAG:KIER:WYDRUK", "EMWMAG", "EMWTRASA", "", "1", "", ""));
            Assert.Equal(Baza.Wartosc("select ddout_id from dok_mw where id_trasy=-901"), Baza.Wartosc("select ddout_id from wydruki_kolejka where idwagi=901"));
            // Course 2 has no document, so the call fails and the queue still holds just the one
            // row.
            Assert.Equal("Błąd:", ws.Drukuj(U, G, "901", "EMAG:KIER:WYDRUK", "EMWMAG", "EMWTRASA", "", "2", "", ""));
            Assert.Equal("1", Baza.Wartosc("select count(*) from wydruki_kolejka where idwagi=901"));
        }
    }
}
