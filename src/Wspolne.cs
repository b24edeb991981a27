/*
 * Builds SQL expressions that look up price lists and gross product prices for a given day, and
 * logs each step through pb1. T_CENNIKI_IDC produces a scalar subquery for the id of a named price
 * list valid on that day, using Dat2 from Proste for the date condition. T_CENNIKI_CenaStr first
 * runs one query through pb1.SQL_Select to get the parent and promotional lists of that price
 * list. It then nests T_CENNIKI_IDC subqueries into a CASE expression that the caller places in
 * its own SELECT. Failures are logged with dologuBłądIU and reported by returning an error string
 * instead of SQL.
 */
using System;
using System.Linq;
namespace solmevel
{
public class Wspolne 
{
    /// <summary>
    /// The database helper is created with fixed arguments for each instance of this class. All
    /// logging and the one direct query go through it.
    /// </summary>
    Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "sys_procs");
    Proste zmr          =new Proste();

    public string T_CENNIKI_IDC(
        string user,string g,string idurzadzenia,
        DateTime Dzień,
        string cennik)
    {   try
        {
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:cennik:" + cennik);
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:Dzień:" + Dzień.ToString());
            
            string res = "";
            // Among the lists named cennik and valid on Dzień, the subquery picks the one that
            // starts latest and then ends soonest. isnull turns a missing match into id 0.
            res = "isnull((select top 1 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
            res +=  zmr.ReplaceAmrykany(cennik);
            res += "' and "+zmr.Dat2(user, g, idurzadzenia, Dzień,  "p1r.lcen_data", "p1r.lcen_dataDO");
            res += " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC),0)";
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:"+res);
            return res;
        }
        catch (Exception f)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:T_CENNIKI_IDC:" + f.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// Returns an isnull(...,0) expression for the cen_brutto of the row's product. Prefix is
    /// placed directly before prod_id, so it must end with whatever joins it to the column, such as
    /// an alias followed by a dot.
    /// </summary>
    public string T_CENNIKI_CenaStr(
        string user,string g,string idurzadzenia,
        DateTime Dzień,
        string cennik,
        string Prefix)
    {   try
        {
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_CenaStr:Prefix:" + Prefix);
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_CenaStr:cennik:" + cennik);
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_CenaStr:Dzień:" + Dzień.ToString());

            string nad = "";
            string prom = "";
                // Unlike the other steps, this query runs right away, against the id that the
                // T_CENNIKI_IDC subquery finds for cennik on Dzień.
                string sql = string.Format(@"Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika={0}",
                    T_CENNIKI_IDC(
                        user, g, idurzadzenia,
                        Dzień,
                        cennik));
                try
                {
                    string[] col = { "CennikNadrzedny", "CennikPromocyjny" };
                    string[] res = pb1.SQL_Select(user, g, idurzadzenia, sql, col);
                    // The first two entries of the returned array are taken as the parent and
                    // promotional list. If this lookup fails, the method ends with its own error
                    // text.
                    nad = res[0];
                    prom = res[1];
                    pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_CenaStr:nad:" + nad + ".prom:" + prom);
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:T_CENNIKI_CenaStr:nadprom:" + f.ToString());
                    return "T_CENNIKI_CenaStr:Błąd";
                }
            string when = "";

            //zobacz czy cennik promocyjny jest ok
            if (prom.Equals("") == false && nad.Equals("") == false)
            {
                // When both lists are set, the price comes from the promotional list, then the
                // base list, then the parent. Each inner select keeps only non-zero prices, so a
                // missing row gives NULL, the <>0 test is not true and the CASE moves on to the
                // next list. The names in prom and nad are looked up the same way as cennik, by
                // LCEN_NAZWA_ID and by day.
                when = @"
                        (case when (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika="+T_CENNIKI_IDC(user,g,idurzadzenia,Dzień,prom)+@")<>0
                                    then 
                                        (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, prom) + @")
                                    else
                                    (case when (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                                    where cz.prod_id="+Prefix+@"prod_id 
                                                    and cz.[cen_brutto]<>0 
                                                    and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, cennik)+@")<>0
                                            then 
                                                (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                                    where cz.prod_id="+Prefix+@"prod_id 
                                                    and cz.[cen_brutto]<>0 
                                                    and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, cennik) + @")
                                            else
                                                (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                                    where cz.prod_id="+Prefix+@"prod_id 
                                                    and cz.[cen_brutto]<>0 
                                                    and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, nad) + @")
                                            end)
                                end)";
            }
            else if(prom.Equals("") == false && nad.Equals("") == true)
            {
            // When only a promotional list is set, the promotional price comes first and the base
            // list is the fallback.
            when = @"
                        (case when (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, prom) + @")<>0
                                    then 
                                        (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, prom) + @")
                                    else
                                        (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, cennik) + @")
                                end)";
            }
            else if(prom.Equals("") == true && nad.Equals("") == false)
            {
            // When only a parent list is set, the base list comes first and the parent is the
            // fallback.
            when = @"
                        (case when (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, cennik) + @")<>0
                                    then 
                                        (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, cennik) + @")
                                    else
                                        (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                                            where cz.prod_id="+Prefix+@"prod_id 
                                            and cz.[cen_brutto]<>0 
                                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, nad) + @")
                                end)";
            }
            else if (prom.Equals("") == true && nad.Equals("") == true)
            {
                // When neither is set, only the base list's price is used. The four branches cover
                // every combination of empty and non-empty, so when is always set.
                when = @"
                        (Select top 1 cen_brutto from [cenniki_zawart] as cz 
                            where cz.prod_id="+Prefix+@"prod_id 
                            and cz.[cen_brutto]<>0 
                            and cz.id_cennika=" + T_CENNIKI_IDC(user, g, idurzadzenia, Dzień, cennik) + @")
                        ";
            }
            pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_CenaStr:"+when);
            // isnull turns a product that is missing from every list into a price of 0. Each
            // T_CENNIKI_IDC call above also writes its own log entries.
            return " isnull("+when+",0)";
        }
        catch (Exception f)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:T_CENNIKI_CenaStr:" + f.ToString());
            return "Błąd";
        }
    }
}
}
