/*
 * Calls each listed .asmx service over HTTP at Baza.Host and checks that it serves a WSDL naming
 * itself, and that ws_sys answers a form POST with its version.
 */
using System.Net.Http;
using Xunit;

namespace solmevel.tests
{
    public class HostTests
    {
        [Theory]
        [InlineData("ws_esklep")] [InlineData("ws_esklepy")] [InlineData("ws_eodbiorca")] [InlineData("ws_eodbiorcy")]
        [InlineData("ws_ekierowca")] [InlineData("ws_sys")] [InlineData("ws_ap")] [InlineData("ws_kelner")]
        [InlineData("ws_emag")] [InlineData("ws_emagwyrobow")] [InlineData("ws_wydawka")] [InlineData("ws_crm")] [InlineData("ws_sskl")] [InlineData("ws_pos")]
        public void KazdaUslugaPodajeWsdlPrzezHost(string usluga)
        {
            // The three-minute timeout allows for slow first requests; .Result blocks until the
            // WSDL arrives.
            using (var h = new HttpClient { Timeout = System.TimeSpan.FromMinutes(3) })
            {
                var wsdl = h.GetStringAsync(Baza.Host + usluga + ".asmx?WSDL").Result;
                Assert.Contains("wsdl:definitions", wsdl);
                // The service element's name attribute must equal the service name requested.
                Assert.Contains("name=\"" + usluga + "\"", wsdl);
            }
        }

        [Fact]
        public void SysWersjaOdpowiadaPrzezHttpPost()
        {
            // The body is form-encoded; the expected answer is the literal "3.0".
            Assert.Equal("3.0", Baza.Post("ws_sys", "SYS_Wersja", "user=u&g=" + Baza.G + "&idurzadzenia=1"));
        }
    }
}
