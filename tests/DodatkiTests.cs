/*
 * Runs each shop-extra scenario (notes, equipment, survey) once per service class. One static
 * routine per scenario takes lambdas that fix "u", G and "1" on one class's methods, so the five
 * classes must answer identically. Sklep, Wiersz and Liczba are also used by DodatkiRaportyTests.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace solmevel.tests
{
    /// Shop extras: notes, equipment, survey in the shop, customer and driver apps.
    public class DodatkiTests
    {
        const string G = Baza.G;
        const string SK = "DOD-SKL", INNY = "DOD-INNY";

        /// The test's shop (and a second one), afresh; answers the shop's konh_id.
        internal static string Sklep()
        {
            // Deleting by short name and reinserting gives fresh konh_id values on every call, so
            // rows tied to ids from earlier runs stop matching.
            Baza.Wykonaj("delete from kontrahenci where konh_naz_skrot in ('" + SK + "','" + INNY + "')",
                "insert into kontrahenci(konh_naz_skrot,konh_activ,kartotekakh,przedstawiciel) values('" + SK + "',1,'KS','PH-DOD')",
                "insert into kontrahenci(konh_naz_skrot,konh_activ,kartotekakh,przedstawiciel) values('" + INNY + "',1,'KS','PH-DOD2')");
            return Baza.Wartosc("select konh_id from kontrahenci where konh_naz_skrot='" + SK + "'");
        }

        /// <summary>
        /// Answers are rows separated by "!@$!" with fields separated by '#'. This returns the
        /// first row whose field 0 matches. When none matches, it throws with the whole answer as
        /// the message.
        /// </summary>
        internal static string[] Wiersz(string odp, string poczatek) =>
            odp.Split(new[] { "!@$!" }, StringSplitOptions.RemoveEmptyEntries).Select(w => w.Split('#')).FirstOrDefault(w => w[0] == poczatek) ?? throw new Exception(odp);

        /// <summary>
        /// Replacing ',' with '.' and parsing with the invariant culture reads "61,5" and "61.5"
        /// alike.
        /// </summary>
        internal static decimal Liczba(string s) => decimal.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);

        // Notes: added, listed (StatusID default 0), marked done, gone from the list.
        static void Notatki(Func<string, string, string, string> dodaj, Func<string, string> lista, Func<string, string> ustaw)
        {
            Sklep();
            // Clears the notes this shop sent earlier, so the final empty-list check holds.
            Baza.Wykonaj("delete from kontrahenci_sprawy where odkogo='" + SK + "'");
            // The third argument packs key:!$!:value pairs; here sys_opis_operacji is op1.
            Assert.Equal("Notatki_Dodaj-OK:", dodaj(SK, "Brak chleba", "sys_opis_operacji:!$!:op1"));
            var w = Wiersz(lista(SK), "Brak chleba");
            // The operation text comes back in field 3 with a trailing space, and field 2 holds
            // id_sprawy.
            Assert.Equal("op1 ", w[3]);
            // Listing the notes records a read time on the listed case.
            Assert.NotNull(Baza.Wartosc("select data_odczytu from kontrahenci_sprawy where id_sprawy=" + w[2]));
            Assert.Equal("Notatki_UStaw_wykoana-OK:", ustaw(w[2]));
            // Once marked done, the note leaves the list, which falls back to "!pusta!".
            Assert.Equal("!pusta!", lista(SK));
        }

        [Fact] public void Notatki_esklep() { var s = new ws_esklep(); Notatki((a, b, c) => s.Notatki_Dodaj("u", G, "1", a, b, c), a => s.Notatki_Pobierz_liste("u", G, "1", a), a => s.Notatki_Ustaw_wykoana("u", G, "1", a)); }
        [Fact] public void Notatki_esklepy() { var s = new ws_esklepy(); Notatki((a, b, c) => s.Notatki_Dodaj("u", G, "1", a, b, c), a => s.Notatki_Pobierz_liste("u", G, "1", a), a => s.Notatki_Ustaw_wykoana("u", G, "1", a)); }
        [Fact] public void Notatki_eodbiorca() { var s = new ws_eodbiorca(); Notatki((a, b, c) => s.Notatki_Dodaj("u", G, "1", a, b, c), a => s.Notatki_Pobierz_liste("u", G, "1", a), a => s.Notatki_Ustaw_wykoana("u", G, "1", a)); }
        [Fact] public void Notatki_eodbiorcy() { var s = new ws_eodbiorcy(); Notatki((a, b, c) => s.Notatki_Dodaj("u", G, "1", a, b, c), a => s.Notatki_Pobierz_liste("u", G, "1", a), a => s.Notatki_Ustaw_wykoana("u", G, "1", a)); }
        [Fact] public void Notatki_ekierowca() { var s = new ws_ekierowca(); Notatki((a, b, c) => s.Notatki_Dodaj("u", G, "1", a, b, c), a => s.Notatki_Pobierz_liste("u", G, "1", a), a => s.Notatki_Ustaw_wykoana("u", G, "1", a)); }

        // Equipment: an item added shows in the shop's list and by id; an edit (OpisZdaniaPrzeniesienia) reads back, a rename with no other field too.
        static void Wyposazenie(Func<string, string, string, string, string> dodaj, Func<string, string> lista, Func<string, string> wgId)
        {
            var konh = Sklep();
            Baza.Wykonaj("delete from srodki_trwale_miejsca where id_sklepu=" + konh, "delete from srodki_trwale where nazwa_st like 'DOD%'");
            // An empty id adds a new item. The last argument carries key:!$!:value pairs for the
            // item's text fields.
            Assert.Equal("Wyposazenie_Dodaj -OK:", dodaj("", "DOD lada", "chłodnicza", "sys_opis_operacji:!$!:s1:!$!:OpisOtrzymania:!$!:nowa"));
            var w = lista(SK).Split('#');
            // Name, description and operation text are fields 1 to 3. The last two carry a
            // trailing space.
            Assert.Equal(new[] { "DOD lada", "chłodnicza ", "s1 " }, w.Skip(1).Take(3));
            var id = w[0];
            Assert.Equal("nowa", wgId(id).Split('#')[6]);
            // Passing the existing id edits that item. OpisZdaniaPrzeniesienia reads back in field
            // 13.
            Assert.Equal("Wyposazenie_Dodaj -OK:", dodaj(id, "DOD lada 2", "mroźnicza", "OpisZdaniaPrzeniesienia:!$!:do magazynu"));
            var k = wgId(id).Split('#');
            Assert.Equal("DOD lada 2", k[1]);
            Assert.Equal("do magazynu", k[13]);
            // An empty pairs argument still applies the new name.
            Assert.Equal("Wyposazenie_Dodaj -OK:", dodaj(id, "DOD lada 3", "mroźnicza", ""));
            Assert.Equal("DOD lada 3", wgId(id).Split('#')[1]);
        }

        [Fact] public void Wyposazenie_esklep() { var s = new ws_esklep(); Wyposazenie((a, b, c, d) => s.Wyposazenie_Dodaj("u", G, "1", SK, a, b, c, d), a => s.Wyposazenie_Pobierz_liste("u", G, "1", a), a => s.Wyposazenie_Pobierz_wg_id("u", G, "1", a)); }
        [Fact] public void Wyposazenie_esklepy() { var s = new ws_esklepy(); Wyposazenie((a, b, c, d) => s.Wyposazenie_Dodaj("u", G, "1", SK, a, b, c, d), a => s.Wyposazenie_Pobierz_liste("u", G, "1", a), a => s.Wyposazenie_Pobierz_wg_id("u", G, "1", a)); }
        [Fact] public void Wyposazenie_eodbiorca() { var s = new ws_eodbiorca(); Wyposazenie((a, b, c, d) => s.Wyposazenie_Dodaj("u", G, "1", SK, a, b, c, d), a => s.Wyposazenie_Pobierz_liste("u", G, "1", a), a => s.Wyposazenie_Pobierz_wg_id("u", G, "1", a)); }
        [Fact] public void Wyposazenie_eodbiorcy() { var s = new ws_eodbiorcy(); Wyposazenie((a, b, c, d) => s.Wyposazenie_Dodaj("u", G, "1", SK, a, b, c, d), a => s.Wyposazenie_Pobierz_liste("u", G, "1", a), a => s.Wyposazenie_Pobierz_wg_id("u", G, "1", a)); }
        [Fact] public void Wyposazenie_ekierowca() { var s = new ws_ekierowca(); Wyposazenie((a, b, c, d) => s.Wyposazenie_Dodaj("u", G, "1", SK, a, b, c, d), a => s.Wyposazenie_Pobierz_liste("u", G, "1", a), a => s.Wyposazenie_Pobierz_wg_id("u", G, "1", a)); }

        // Survey: active questions with today's answers of this shop only (another shop's answer is not shown).
        static void Ankieta(Func<string, string> lista)
        {
            var konh = Sklep();
            var inny = Baza.Wartosc("select konh_id from kontrahenci where konh_naz_skrot='" + INNY + "'");
            // Three questions, the third inactive. Today the shop answered question 1 and the
            // other shop answered question 2.
            Baza.Wykonaj("delete from s_ankiety_skl",
                "insert into s_ankiety_skl(id_pytania,pytanie,typ,active) values(1,'Czysto?',1,1)",
                "insert into s_ankiety_skl(id_pytania,pytanie,typ,active) values(2,'Towar?',1,1)",
                "insert into s_ankiety_skl(id_pytania,pytanie,typ,active) values(3,'Stare?',1,0)",
                "insert into dok_ans(konh_id,ddout_data_wyst) values(" + konh + ",getdate())",
                "insert into dok_ans(konh_id,ddout_data_wyst) values(" + inny + ",getdate())",
                "insert into dok_ans_zawart(ddout_id,id_pytania,odpowiedz) select max(ddout_id),1,'tak' from dok_ans where konh_id=" + konh,
                "insert into dok_ans_zawart(ddout_id,id_pytania,odpowiedz) select max(ddout_id),2,'nie' from dok_ans where konh_id=" + inny);
            // Rows and fields are flattened into one list. Question 1 carries the shop's answer,
            // question 2 has none, and question 3 is absent.
            var odp = lista(SK).Replace("!@$!", "#").Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "1", "Czysto?", "1", "tak", "2", "Towar?", "1" }, odp);
        }

        [Fact] public void Ankieta_esklep() => Ankieta(a => new ws_esklep().ankieta_skl_lista("u", G, "1", a));
        [Fact] public void Ankieta_esklepy() => Ankieta(a => new ws_esklepy().ankieta_skl_lista("u", G, "1", a));
        [Fact] public void Ankieta_eodbiorca() => Ankieta(a => new ws_eodbiorca().ankieta_skl_lista("u", G, "1", a));
        [Fact] public void Ankieta_eodbiorcy() => Ankieta(a => new ws_eodbiorcy().ankieta_skl_lista("u", G, "1", a));
        [Fact] public void Ankieta_ekierowca() => Ankieta(a => new ws_ekierowca().ankieta_skl_lista("u", G, "1", a));
    }
}
