/*
 * Each method here is an ASMX web method for the shop terminals. Most of them first call
 * IsTokenOkIU with the caller's user, g and idurzadzenia, then build SQL text and pass it to a pb1
 * helper, which returns the result as one delimited string. Product methods report a store's
 * per-product quantities and list products. List methods return store, customer and group names.
 * SYS_ methods pass their arguments to zms with the "ActESklepy" tag. Note methods list a store's
 * open notes, mark a note done and add a note. An exception is logged through dologuBłądIU and
 * answered with an error string instead of being rethrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace solmevel
{
public partial class ws_esklepy : System.Web.Services.WebService
{
    /// <summary>
    /// Returns one product's day summary for one store as labelled text fields. It picks a sales
    /// expression for a single database or for several databases, depending on a setting, and puts
    /// it into one SELECT over produkty. Every figure is a correlated subquery against the row
    /// alias p, so the fragments built below only make sense inside that final query.
    /// </summary>
    [WebMethod]
    public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
    {
        try
        {
            // A failed token check returns the same "Błąd" reply as a failure inside the method,
            // so the client cannot tell the two apart.
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp") == false) { return "Błąd"; }

            string stan_wczoraj = "";
            string sprzet_wczoraj = "";
            string godz_sprzedazy = "";
            // An empty setting selects the single-database branch. Any other value is read as a
            // semicolon-separated list of database names, and each name is placed in square
            // brackets as the first part of a three-part table name.
            string sklepywosobnejbazie = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
            if (!sklepywosobnejbazie.Equals(""))
            {
                // StringSplitOptions.None keeps empty entries, so each semicolon-separated
                // position adds its own term to the expressions below, whether it holds a name or
                // not.
                string[] spl = sklepywosobnejbazie.Split(new string[] { ";" }, StringSplitOptions.None);
                // The numeric expressions start as "replace(cast((0" so that each database can
                // append a "+isnull(...)" term and a zero total is still valid. The matching ")
                // as nvarchar)..." closing is appended after the loop.
                stan_wczoraj = "replace(cast((0";
                sprzet_wczoraj = "replace(cast((0";
                // The time expression starts as an empty SQL string literal, so string terms can
                // be appended with SQL "+", which concatenates nvarchar values.
                godz_sprzedazy = "''";
                for (int i2 = 0; i2 < spl.Count(); i2++)
                {
                    // Document ids differ between databases, so this term joins the remote store
                    // to the local kontrahenci through konh_kod and matches the product by
                    // prod_naz_skrot instead of prod_id. Adding 1 to the datetime adds one day, so
                    // a document dated yesterday has year, month and day equal to today's and is
                    // counted. A database with no matching rows gives NULL, and isnull turns it
                    // into 0.
                    stan_wczoraj = stan_wczoraj + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), spl[i2]);
                    // This is the same per-database sum without the +1 shift, so it counts
                    // documents dated today.
                    sprzet_wczoraj = sprzet_wczoraj + string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot) ,0)", zmr.ReplaceAmrykany(sklep_skrot), spl[i2]);
                    // Takes the latest zdata_operacji from today's documents in this database as
                    // text, or '-' when there is none. With two databases and no sales in either,
                    // the result is "''+'-'+'-'+''", which gives "--".
                    godz_sprzedazy = godz_sprzedazy + string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p.prod_naz_skrot = p2.prod_naz_skrot
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot), spl[i2]);
                }
                // With the names "A;B" the finished expression is replace(cast((0+isnull(<A
                // sum>,0)+isnull(<B sum>,0))  as nvarchar), '.000000', ''). The replace removes
                // the literal '.000000' from the number's text, so a whole quantity written that
                // way loses its decimal tail.
                stan_wczoraj = stan_wczoraj + ")  as nvarchar), '.000000', '')";
                sprzet_wczoraj = sprzet_wczoraj + ")  as nvarchar), '.000000', '')";
                godz_sprzedazy = godz_sprzedazy + "+''";
            }
            else
            {
                // In the single-database branch, yesterday's quantity is the sum over three
                // document pairs: dok_par (linked to the store through id_sklepu), dok_dd and
                // dok_fak (both linked through konh_id). dok_fak rows count only when zbiorcza=0.
                // Each part becomes 0 through isnull, so a store with, for example, 2 in dok_par
                // and nothing elsewhere shows 2.
                stan_wczoraj = string.Format(@"
                                    replace(cast((isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,0)
                                    +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,0)
                                    +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_fak] as dz inner join[dok_fak_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' and zbiorcza=0
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,0)) as nvarchar), '.000000', '')
                                ", zmr.ReplaceAmrykany(sklep_skrot));
                // The same three-part sum as above with the date taken unshifted, so it covers
                // documents dated today.
                sprzet_wczoraj = string.Format(@"
                                    replace(cast((isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,0)
                                    +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,0)
                                    +isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from[dok_fak] as dz inner join[dok_fak_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}' and zbiorcza=0
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,0)) as nvarchar), '.000000', '')
                                ", zmr.ReplaceAmrykany(sklep_skrot));
                // Each of the three document kinds contributes its latest operation time today, or
                // '' when it has none. The three strings are concatenated, so when more than one
                // kind has documents today their times appear side by side. When none has any, the
                // result is empty, unlike the '-' used in the multi-database branch.
                godz_sprzedazy = string.Format(@"
                                    isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'')
                                    +isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_dd] as dz inner join[dok_dd_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.konh_id = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'')
                                    +isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_fak] as dz inner join[dok_fak_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.konh_id = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}' and zbiorcza=0
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'')
                                ", zmr.ReplaceAmrykany(sklep_skrot));
            }
            // Format arguments: {0} is the store short name and {1} the product short name, both
            // passed through ReplaceAmrykany. {2} is yesterday's sales, {3} today's sales and {4}
            // today's latest sale time. Order quantities add the eight ilosc columns, and orders
            // use dz.data+1 for yesterday and dz.data for today. The returns figure subtracts
            // zddout_ilosc_braki. The stock figure sums ILOSC_RAZEM from STANY_MAGAZYNOWE. Every
            // subquery falls back to '-' when it finds no rows.
            string zapytanie = string.Format(@"SELECT 
                        'Nazwa:'+p.prod_nazwa_id  as Pole1
                        ,'Wczorajsze zamówienie:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data+1)=year(getdate()) and month(dz.data+1)=month(getdate())  and day(dz.data+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole2
                        ,'Wczorajsza Sprzedaż:'+{2} as Pole3
                        ,'Wczorajszy Zwrot:'+isnull((select replace(cast(round(sum(dzz.zddout_ilosc-zddout_ilosc_braki),3) as nvarchar),'.000000','')
                                    from  [dok_pw] as dz inner join [dok_pw_zawart] as dzz on dz.ddout_id=dzz.ddout_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.ddout_data_wyst+1)=year(getdate()) and month(dz.ddout_data_wyst+1)=month(getdate())  and day(dz.ddout_data_wyst+1)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole4
                        ,'Stan początkowy:'  as Pole5
                        ,'Zamówiono na dziś:'+isnull((select replace(cast(round(sum(dzz.ilosc1+dzz.ilosc2+dzz.ilosc3+dzz.ilosc4+dzz.ilosc5+dzz.ilosc6+dzz.ilosc7+dzz.ilosc8),3) as nvarchar),'.000000','')
                                    from  [dok_zam] as dz inner join [dok_zam_zawart] as dzz on dz.zam_id=dzz.zam_id  
                                    inner join kontrahenci as s on dz.konh_id = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and year(dz.data)=year(getdate()) and month(dz.data)=month(getdate())  and day(dz.data)=day(getdate())
                                      and dzz.prod_id=p.prod_id) ,'-') as Pole6
                        ,'Sprzedano dziś:'  +{3} as Pole7
                        ,'Godzina aktualizacji sprzedaży:'  +{4} as Pole8
                        ,'Stan na sklepie:'+isnull((select replace(cast(round(sum(SM.ILOSC_RAZEM),3) as nvarchar) ,'.000000','')
                                    from  [STANY_MAGAZYNOWE] as SM  
                                    inner join kontrahenci as s on sm.id_sklepu = s.konh_id 
                                    where s.[konh_naz_skrot] = '{0}' 
                                      and sm.prod_id=p.prod_id) ,'-') as Pole9
                        FROM produkty as p 
                        where P.[PROD_naz_skrot] = '{1}'
                 ", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(prod_skrot), stan_wczoraj, sprzet_wczoraj, godz_sprzedazy);
            // Pole5 holds only a label and is left out, so the reply carries eight of the nine
            // selected columns, in this order.
            string[] pola = new string[] { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7","Pole8", "Pole9" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));
        }
        catch (Exception b)
        {
            // The full exception text, stack trace included, goes only to the log. The client
            // receives just "Błąd".
            pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie_odp:" + b.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// Lists the short names of every product that has both prod_on and act_sale_sklep non-zero, in
    /// prod_numer_id order.
    /// </summary>
    [WebMethod]
    public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie") == false) { return "Błąd"; }

            // The query text has no format placeholders, so sklep_skrot does not change the rows
            // returned.
            string zapytanie = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where prod_on<>0 and act_sale_sklep<>0 
                 order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
            string[] pola = new string[] { "prod_Naz_skrot" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));
        }
        catch (Exception e)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie:" + e.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// Same product filter and order as Wypisz_Produkty_skrot_na_sklepie, but each row is the name
    /// and the short name joined with '/' and ending in '/'.
    /// </summary>
    [WebMethod]
    public string Wypisz_Produkty_skrot_na_sklepie2(string user, string g, string idurzadzenia, string sklep_skrot)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie2") == false) { return "Błąd"; }

            // The column is aliased prod_naz_skrot, so the same field list as the short-name
            // method can read it. A product named Chleb with short name CH comes back as
            // "Chleb/CH/".
            string zapytanie = string.Format(@"SELECT 
                    p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/' as prod_naz_skrot 
                    FROM produkty as p  
                    where p.prod_on<>0 and act_sale_sklep<>0 
                    order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
            string[] pola = new string[] { "prod_Naz_skrot" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));
        }
        catch (Exception e)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Produkty_skrot_na_sklepie2:" + e.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// Returns a fixed two-entry, '#'-terminated string whatever arguments it gets. It does not
    /// check the token and runs no query.
    /// </summary>
    [WebMethod]
    public string Wypisz_kursy(string user, string g, string idurzadzenia, string sklep_skrot)
    {
        try
        {
            return("1#2#");
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eWypisz_kursy:" + b.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// After a valid token check, it logs and returns a fixed prompt text for the first menu.
    /// </summary>
    [WebMethod]
    public string Wypisz_menu1(string user, string g, string idurzadzenia)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_menu1") == false) { return "Błąd"; }

            string odp = "WYBIERZ SKLEP";
            pb1.dologuIU(user, g, idurzadzenia, "Wypisz_menu1:" + odp);
            return (odp);
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_menu1:" + b.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// Builds the client's document menu as one '#'-separated string of fixed entries, always in
    /// the same order.
    /// </summary>
    [WebMethod]
    public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string odbiorca)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow") == false) { return "Błąd"; }

            string odp = "NOTATKI";
            odp = odp + "#NOWA NOTATKA";
            odp = odp + "#SPRZEDAŻ";
            odp = odp + "#WYPOSAŻENIE";
            odp = odp + "#ZAMÓWIENIA";
            odp = odp + "#AZSIZ";
            odp = odp + "#HISTORIA ZAMÓWIEŃ";
            // The user name is compared after ToUpper, so "{adm}" in any letter case adds the
            // extra last entry.
            if (user.ToUpper().Contains("{ADM}")) { odp = odp + "#AKTUALIZACJA WERSJI"; }
            pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + odp);
            return (odp);
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_rodzaje_dokumentow:" + b.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// Returns the distinct s_grupy names that appear in the product column named by Pole, for
    /// active products only. When Tryb is exactly "ZAM" (case-sensitive), only products with DOZAM
    /// non-zero count.
    /// </summary>
    [WebMethod]
    public string ListaGrAsoZam(string user, string g, string idurzadzenia, string Pole, string Tryb)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrAsoZam") == false) { return "Błąd"; }
            // Pole is joined into the SQL as a column name, so only letters, digits and '_' are
            // let through. Null or any other character gives "Błąd". An empty Pole passes, because
            // All is true for an empty string.
            if (Pole == null || !Pole.All(ch => char.IsLetterOrDigit(ch) || ch == '_')) { return "Błąd"; }

            string zapytanie = "";
            // A null Tryb throws here. The catch block logs it and returns "Błąd".
            if (Tryb.Equals("ZAM")) { zapytanie = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0 and p.DOZAM<>0 " + " order by g.nazwa"; }
            else { zapytanie = "Select DISTINCT g.nazwa from s_grupy as g inner join produkty as p on g.nazwa=p." + Pole + " WHERE p.prod_on<>0" + " order by g.nazwa"; }
            string[] pola = new string[] { "nazwa" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ListaGrAsoZam:" + b.ToString());
            return "Błąd";
        }
    }

    /// <summary>
    /// Lists active stores and customers: kartotekakh 'KS' or 'KO', or the stationary-shop flag set
    /// in kontrahenci_parametry. The inner join leaves out any contractor without a parameters row.
    /// </summary>
    [WebMethod]
    public string Zwroc_List_Sklepow(string user, string g, string idurzadzenia, string bezsklepu_skrot, string Przedstawiciel)
    {
        // This token check runs outside the try, so an exception thrown inside it is not caught
        // here.
        if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_SklepowW") == false) { return "Błąd"; }
        try
        {
            string zapytanie = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id ";
            zapytanie = zapytanie + " where k.konh_activ<>0 and (k.kartotekakh='KS' or kp.jestsklepStacionarny<>0 or k.kartotekakh='KO') ";
            // An empty string turns either optional filter off. A null value throws, and the catch
            // block turns that into "Błąd". With both filters set, the result excludes that store
            // and keeps only contractors of the given Przedstawiciel.
            if (!bezsklepu_skrot.Equals("")) { zapytanie = zapytanie + " and k.Konh_naz_skrot!='" + zmr.ReplaceAmrykany(bezsklepu_skrot) + "'"; }
            if (!Przedstawiciel.Equals("")) { zapytanie = zapytanie + " and k.Przedstawiciel='" + zmr.ReplaceAmrykany(Przedstawiciel) + "'"; }
            zapytanie = zapytanie + " ORDER BY k.Konh_naz_skrot";
            string[] pola = new string[] { "Konh_naz_skrot" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));

        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_SklepowW:" + b.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// The same as Zwroc_List_Sklepow, except that 'KO' contractors count only when their
    /// stationary-shop flag is set, so the list holds 'KS' stores and stationary shops.
    /// </summary>
    [WebMethod]
    public string Zwroc_List_SklepowWlasnych(string user, string g, string idurzadzenia, string bezsklepu_skrot, string Przedstawiciel)
    {
        if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_SklepowWlasnych") == false) { return "Błąd"; }
        try
        {
            string zapytanie = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id ";
            // Without the 'KO' alternative, a non-stationary 'KO' contractor never appears here.
            // Zwroc_List_Kontrahentow returns exactly those contractors.
            zapytanie = zapytanie + " where k.konh_activ<>0 and (k.kartotekakh='KS' or kp.jestsklepStacionarny<>0) ";
            if (!bezsklepu_skrot.Equals("")) { zapytanie = zapytanie + " and k.Konh_naz_skrot!='" + zmr.ReplaceAmrykany(bezsklepu_skrot) + "'"; }
            if (!Przedstawiciel.Equals("")) { zapytanie = zapytanie + " and k.Przedstawiciel='" + zmr.ReplaceAmrykany(Przedstawiciel) + "'"; }
            zapytanie = zapytanie + " ORDER BY k.Konh_naz_skrot";
            string[] pola = new string[] { "Konh_naz_skrot" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));

        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_SklepowWlasnych:" + b.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// Returns active 'KO' contractors whose stationary-shop flag is zero, sorted by short name. It
    /// takes no filters.
    /// </summary>
    [WebMethod]
    public string Zwroc_List_Kontrahentow(string user, string g, string idurzadzenia)
    {
        if (pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Kontrahentow") == false) { return "Błąd"; }
        try
        {
            // The condition jestsklepStacionarny=0 keeps these names apart from the stationary
            // shops listed by the two store methods.
            string zapytanie = "Select k.Konh_naz_skrot from KOntrahenci as k inner join kontrahenci_parametry as kp on k.konh_id=kp.konh_id where k.konh_activ<>0 and (k.kartotekakh='KO' ) and kp.jestsklepStacionarny=0 ORDER BY k.Konh_naz_skrot";
            string[] pola = new string[] { "Konh_naz_skrot" };
            return (pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, zapytanie, pola));

        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Kontrahentow:" + b.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// Passes the call straight to zms with the application tag "ActESklepy", with no token check
    /// and no try block.
    /// </summary>
    [WebMethod]
    public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
    {
        return (zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActESklepy"));
    }
    /// <summary>
    /// Logout is delegated to zms with the same "ActESklepy" tag. An exception is logged and
    /// answered with "Błąd".
    /// </summary>
    [WebMethod]
    public string SYS_Wyloguj(string user, string g, string idurzadzenia)
    {
        try
        {
            return zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActESklepy");
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Wyloguj" + b.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// Delegates the login check to zms with user, g, stanowisko, Password and the "ActESklepy"
    /// tag. idurzadzenia is not forwarded, and no try block surrounds the call.
    /// </summary>
    [WebMethod]
    public string SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password)
    {
        return (zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActESklepy"));
    }
    /// <summary>
    /// Looks up the USER_ID of the user whose name and password match, and returns it as the reply.
    /// </summary>
    [WebMethod]
    public string SYS_Zaloguj(string user,string g, string idurzadzenia, string Stanowisko, string Login, string Password)
    {
        if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Błąd"; }

        // Both values go through ReplaceAmrykany before they are placed inside the quoted SQL
        // literals. The query text is built before the try, so an exception here is not caught by
        // this method.
        string zapytanie = (@"Select top 1 USER_ID FROM [UZYTKOWNICY] where nazwisko_uzytkownika='"+zmr.ReplaceAmrykany(Login)+"' and haslo='"+zmr.ReplaceAmrykany(Password)+"' ");
        try
        {
            string[] pola = new string[] { "USER_ID" };
            // Only the first element of the returned array is used. If indexing fails, for example
            // when nothing is returned, the catch block answers "Błąd".
            return (pb1.SQL_Select(user, g, idurzadzenia, zapytanie, pola)[0]);
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_Zaloguj" + b.ToString());
            return "Błąd";
        }
    }
    /// <summary>
    /// Returns a store's open notes (StatusID=0, wiadomosckrotka=-2, rodzajid=6) and stamps them as
    /// read in the same call.
    /// </summary>
    [WebMethod]
    public string Notatki_Pobierz_liste(string user, string g, string idurzadzenia, string sklep_skrot)
    {
        try
        {
            // This entry goes to the error log on every call, before the token check, with the
            // store name as the message.
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:sklep:" + sklep_skrot);
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Notatki_Pobierz_liste-Błąd:"; }
            // The update runs before the select so that every note returned has just had
            // data_odczytu set. The scalar subquery allows at most one contractor per short name.
            // With no match, id_sklepu is compared with NULL and nothing is updated.
            string zapytanie = string.Format(@"Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() 
                                        Where StatusID=0 and wiadomosckrotka=-2 and rodzajid=6 and id_sklepu = (Select KONH_ID from KONTRAHENCI
                                        WHERE KONH_NAZ_SKROT = '{0}')", zmr.ReplaceAmrykany(sklep_skrot));
            pb1.WykonajUPD(user, g, idurzadzenia, zapytanie);
            // The filters are the same as in the update, ordered by DATA and then id_sprawy so
            // that notes with the same date keep a stable order. The trailing space added to
            // sys_opis_operacji leaves that field non-empty even when the column holds an empty
            // string.
            zapytanie = string.Format(@"Select KS.OPIS,KS.DATA,ks.id_sprawy,sys_opis_operacji+' ' as sys_opis_operacji from KONTRAHENCI_SPRAWY KS
                inner join KONTRAHENCI K on Ks.id_sklepu = K.KONH_ID
                where K.KONH_NAZ_SKROT = '{0}' and wiadomosckrotka=-2 and rodzajid=6 and StatusID=0 order by KS.DATA,ks.id_sprawy", zmr.ReplaceAmrykany(sklep_skrot));
            string[] pola = new string[] { "OPIS", "Data", "id_sprawy", "sys_opis_operacji" };
            // Two separators are passed to the helper for building the reply text: "#" and "!@$!".
            return (pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, pola, "#", "!@$!"));
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Pobierz_liste:" + b.ToString());
            // Unlike the list methods, the error reply here includes the full exception text after
            // the fixed prefix.
            return "Notatki_Pobierz_liste-Błąd:" + b.ToString();
        }
    }
    /// <summary>
    /// Marks one note as done by setting StatusID to 3 and storing the time. The list query looks
    /// only for StatusID=0, so a note marked here no longer appears there.
    /// </summary>
    [WebMethod]
    public string Notatki_Ustaw_wykoana(string user, string g, string idurzadzenia, string id_sprawy)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Notatki_UStaw_wykoana-Błąd:"; }
            long idSprawy;
            // id_sprawy must parse as a long. Otherwise the method returns the error prefix
            // without touching the database, and only the parsed number is formatted into the SQL.
            if (!long.TryParse(id_sprawy, out idSprawy)) { return "Notatki_UStaw_wykoana-Błąd:"; }
            string zapytanie = string.Format(@"Update KONTRAHENCI_SPRAWY set StatusID=3,Data_Set_wykonano=getdate()  Where id_sprawy={0}", idSprawy);
            pb1.WykonajUPD(user, g, idurzadzenia, zapytanie);
            // The OK reply is the same whether the update changed one row or none.
            return "Notatki_UStaw_wykoana-OK:";
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Pobierz_Notatki_lista:" + b.ToString());
            return "Notatki_UStaw_wykoana-Błąd:" + b.ToString();
        }
    }
    /// <summary>
    /// Adds a note from a store, addressed to 'Centrala'. Its wiadomosckrotka -2 and rodzajid 6
    /// match the filters of Notatki_Pobierz_liste.
    /// </summary>
    [WebMethod]
    public string Notatki_Dodaj(string user, string g, string idurzadzenia, string sklep_skrot, string notatka, string Dane)
    {
        try
        {
            if (pb1.IsTokenOkIU(user, g, idurzadzenia) == false) { return "Notatki_Dodaj-Błąd:"; }
            // Dane is read as alternating keys and values separated by ":!$!:". For example,
            // "sys_opis_operacji:!$!:scan" gives the value "scan". A null Dane throws here, and
            // the catch block returns the error text.
            String[] spl = Dane.Split(new string[] { ":!$!:" }, StringSplitOptions.None);
            string sys_opis_operacji = "";
            for (int i2 = 0; i2 < spl.Length; i2++)
            {
                // The element after a matching key is taken as its value, and a later match
                // overwrites an earlier one. If the key is the last element, reading i2 + 1
                // throws, and the catch block returns the error text.
                if (spl[i2].Equals("sys_opis_operacji")) { sys_opis_operacji = zmr.ReplaceAmrykany(spl[i2 + 1]); }
            }
            // INSERT ... SELECT without FROM inserts exactly one row. An unknown store name stores
            // id_sklepu 0. Login_id_powiadomienia_str joins the ids of users with
            // powiadomieniazEmagSklepu set: for ids 3 and 7, FOR XML PATH gives ",3,7", STUFF
            // removes the first comma, SUBSTRING keeps at most 1000 characters, and the outer
            // commas make it ",3,7,". With no such users, the inner SELECT yields NULL, and under
            // SQL Server's default null concatenation the whole column is NULL.
            string zapytanie = string.Format(@"insert into  
                    KONTRAHENCI_SPRAWY (
                            id_sklepu
                            ,opis
                            ,odkogo
                            ,dokogo
                            ,wiadomosckrotka
                            ,rodzajid
                            ,data
                            ,Login_id_powiadomienia_str
                            ,sys_opis_operacji) 
                    select 
                            isnull((Select KONH_ID from KONTRAHENCI WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{1}'
                            ,'{0}'
                            ,'Centrala'
                            ,-2
                            ,6
                            ,getdate()
                            ,','+substring(STUFF((SELECT ',' + cast(user_id as nvarchar) From uzytkownicy as t2 where  powiadomieniazEmagSklepu<>0 FOR XML PATH('')), 1, 1, ''), 1, 1000)+','
                            , '{2}'", zmr.ReplaceAmrykany(sklep_skrot), zmr.ReplaceAmrykany(notatka), zmr.ReplaceAmrykany(sys_opis_operacji));
            // The insert goes through WykonajIIN, while the two update methods use WykonajUPD. The
            // OK text is returned as soon as the call ends without an exception.
            pb1.WykonajIIN(user, g, idurzadzenia, zapytanie);
            return "Notatki_Dodaj-OK:";
        }
        catch (Exception b)
        {
            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Notatki_Dodaj:" + b.ToString());
            return "Notatki_Dodaj-Błąd:" + b.ToString();
        }
    }

}
}
