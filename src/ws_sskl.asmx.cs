/*
 * Provides one ASMX web method that reports the stock quantity of a product by its code. DajStan
 * logs the request and builds a query over STANY_MAGAZYNOWE joined to contractors and products. It
 * reads the value through pb1, returns it prefixed with "Stan:" and logs that reply too. Any
 * exception is logged and answered with "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using solmevel;
using System.Dynamic;
using System.Data.SqlClient;

namespace solmevel
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_sskl : System.Web.Services.WebService
    {
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ap");
        Proste zmr = new Proste();
		
		
		
		
		
        [WebMethod]
        public string DajStan( 
            string user,string g,string idurzadzenia, 
            string prod_kod
            )
        {
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "DajStan:Zapytanie o stan:"+prod_kod);
                string wnr = "";

                // Only the total ILOSC_RAZEM for production group 0 and warehouse 0 is counted,
                // and only when it is above zero. The product must also have a produkty_parametry2
                // row with id_parametru 38 and a non-zero WartoscL; without one the subquery gives
                // NULL and the product is left out.
                string sql = string.Format(@"SELECT TOP 1 SM.ILOSC_RAZEM 
                                    from  [STANY_MAGAZYNOWE] as SM 
                                    inner join kontrahenci as k on sm.id_sklepu = k.konh_id 
                                    inner join produkty    as p on sm.prod_id = p.prod_id 
                                    where k.[konh_kod] = '{0}' 
                                      and p.[prod_kod] = '{1}' 
                                      and SM.ID_GRPROD=0 
                                      and SM.MAGAZYN_ID=0 
                                      and (select top 1 1 from produkty_parametry2 as pp where pp.prod_id=sm.prod_id and pp.id_parametru=38 and pp.WartoscL<>0)=1 
                                      and sm.ILOSC_RAZEM>0",
                                      zmr.ReplaceAmrykany(wnr),
                                      zmr.ReplaceAmrykany(prod_kod));
                string[] col = { "ILOSC_RAZEM" };
                string rt = "Stan:"+pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, sql, col, "", "");
                pb1.dologuIU(user, g, idurzadzenia, "DajStan:" + rt);
                return rt;

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e.ToString());
                return "Błąd";
            }
        }
    }
}
