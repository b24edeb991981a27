using System;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solmevel.tests
{
    /// Rows the tests load into the SQL Server stand-in, and calls through the host.
    public static class Baza
    {
        public const string NIP = "5250001090";
        /// <summary>
        /// Passed as the second argument of every web method the tests call; it begins with the
        /// same NIP that Wykonaj writes to setup, so the two always agree.
        /// </summary>
        public const string G = NIP + "-1-2-3";

        static string Polaczenie()
        {
            var k = new Konfiguracja();
            k.Ustaw();
            return String.Format("server={0};database={1};User ID={2};Password={3}", k.Server, k.Baza, k.Login, k.Haslo);
        }

        /// Runs each statement after putting in the setup row W:NIP (the tax number the program reads).
        public static void Wykonaj(params string[] polecenia)
        {
            using (var c = new SqlConnection(Polaczenie()))
            {
                c.Open();
                // Delete then insert keeps exactly one W:NIP row however often tests call this,
                // and it runs before the caller's statements so they can rely on it.
                foreach (var p in new[] { "delete from setup where nazwa='W:NIP'", "insert into setup(nazwa,wartosc) values('W:NIP','" + NIP + "')" })
                    new SqlCommand(p, c).ExecuteNonQuery();
                // Statements run in order on one connection without a transaction; the first that
                // throws stops the rest and leaves the earlier ones applied.
                foreach (var p in polecenia)
                    new SqlCommand(p, c).ExecuteNonQuery();
            }
        }

        /// One value of the first row, as text.
        public static string Wartosc(string zapytanie)
        {
            using (var c = new SqlConnection(Polaczenie()))
            {
                c.Open();
                var o = new SqlCommand(zapytanie, c).ExecuteScalar();
                // ExecuteScalar gives null when there is no row; a SQL NULL comes back as DBNull,
                // whose ToString is an empty string, not null.
                return o == null ? null : o.ToString();
            }
        }

        /// <summary>
        /// The port comes from WEB_PORT, 8080 when it is unset.
        /// </summary>
        public static readonly string Host = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WEB_PORT") ?? "8080") + "/";

        /// A web method called over HTTP POST through the host; the string it answers.
        public static string Post(string usluga, string metoda, string parametry)
        {
            using (var h = new HttpClient { Timeout = TimeSpan.FromMinutes(3) })
            {
                var odp = h.PostAsync(Host + usluga + ".asmx/" + metoda,
                    new StringContent(parametry, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
                var xml = odp.Content.ReadAsStringAsync().Result;
                // The body is read before the status is checked so a failing assert shows the
                // server's answer.
                Assert.True(odp.IsSuccessStatusCode, xml);
                // The answer is XML; Value is the text inside its root element.
                return System.Xml.Linq.XElement.Parse(xml).Value;
            }
        }
    }
}
