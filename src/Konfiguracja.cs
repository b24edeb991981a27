/*
 * Loads database connection and option strings from the Dane section of Dane.ini in the
 * application base directory and exposes them as read-only properties. Ustaw must run before the
 * properties are read, because until then each returns null. Two entries get fallbacks when empty,
 * so S_partie and Pskr never come back empty after Ustaw.
 */
using System;

namespace solmevel
{
    public class Konfiguracja
    {
        private string baza;
        public string Baza 
        {
            get { return baza; }
        }
        private string server;
        public string Server 
        {
            get { return server; }
        }
        private string login;
        public string Login 
        {
            get { return login; }
        }
        private string haslo;
        public string Haslo 
        {
            get { return haslo; }
        }
        private string s_partie;
        public string S_partie
        {
            get { return s_partie; }
        }
        private String debug;
        public string Debug
        {
            get { return debug; }
        }
        private String pskr;
        public string Pskr
        {
            get { return pskr; }
        }
        private struct Naglowek
        {
            public const string Dane = "Dane";
        };

        private struct Szczegoly
        {
            public const string Baza_Danych = "baza_danych";
            public const string Uzytkownik_SQL = "uzytkownik_sql";
            public const string Login = "login";
            public const string Haslo = "haslo";
            public const string S_partie = "s_partie";
            public const string Debug = "debug";
            public const string Pskr = "pskr";
        };

        public void Ustaw()
        {
            // The path is the base directory with a backslash and file name appended; leaving the
            // using block disposes the reader, clearing its path and forcing a collection.
            using (IniFile IniFile = new IniFile(String.Format(@"{0}", AppDomain.CurrentDomain.BaseDirectory) + "\\Dane.ini"))
            {
                baza = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.Baza_Danych);
                // The Server property is filled from the uzytkownik_sql key.
                server = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.Uzytkownik_SQL);
                haslo = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.Haslo);
                login = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.Login);
                s_partie = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.S_partie);
                // The test is exact, so only a truly empty value falls back to the literal
                // s_partie; a whitespace-only value is kept.
                if (s_partie.Equals(""))
                {
                    s_partie = "s_partie";
                }
                debug = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.Debug);
                pskr = IniFile.IniReadValue(Naglowek.Dane, Szczegoly.Pskr);
                // Unlike s_partie, pskr is trimmed for the test, so blank input also gets
                // prod_naz_skrot; a non-blank value is stored untrimmed.
                if (pskr.Trim().Equals(""))
                {
                    pskr = "prod_naz_skrot";
                }
            }
        }
    }
}
