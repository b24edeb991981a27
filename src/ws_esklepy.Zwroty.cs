/*
 * Two web methods of the ws_esklepy service that build T-SQL text by string interpolation and run
 * it through pb1. mk_Zwroty_Lista_pozycje checks the caller's token and resolves the contractor id
 * for the shop. It then lists active products with two values: the net DZ plus PW quantity for one
 * day (ilosc) and a net RW/PW/DD/DZ balance over a look-back window (iloscmax), filtered by tryb
 * and an optional production group. Two NIP values held in pb1 switch to a different window, extra
 * DD/DZ conditions and a different sort order. Wypisz_Produkty_skrot_na_sklepie2_odp finds a
 * product short code from a combined identifier string and forwards it to
 * Wypisz_Produkty_skrot_na_sklepie_odp.
 */
using solmevel;
using System;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {

    /// <summary>
    /// zwraca zwroty 
    /// </summary>
    /// <param name="user">nazwa użytkownika</param>
    /// <param name="g">kod użytkownika</param>
    /// <param name="idurzadzenia">uid urządznia dostępowego</param>
    /// <param name="sklep_skrot">skrot sklepu</param>
    [WebMethod]
        public string mk_Zwroty_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dni, string tryb)
        {
            // s2 carries the single return value: the query result string, or "Błąd" when the
            // token is rejected or any exception is thrown.
            string s2 = "";
            int dniint = 0;
            try
            {
                // The contractor lookup and the query are built and run only after the token check
                // for this user, code, device and method name passes; a rejected token returns
                // "Błąd" without any query being built.
                if (pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Zwroty_Lista_pozycje"))
                { 
                     s2 = "";
                    dniint = 0;

                    // dni, converted by zmr.varlong, is a day offset added to DateTime.Today in
                    // every window below; for example, dni "-1" makes the single-day ilosc window
                    // yesterday and ends the 14-day window yesterday.
                    dniint = zmr.varlong(dni);
                        

                       // idKor is interpolated into every konh_id condition, so every sum below
                       // counts only documents of this one contractor.
                       string idKor= zmi.Get_KONH_ID(user, g, idurzadzenia, pb1, sklep_skrot);
                    string komunikat = "";
                    string wherePr = "";
                    if (!grupaPr.Equals(""))
                    {
                        // This matches the first s_grupy_produkcyjne row whose Grupa_w_Zam equals
                        // grupaPr. If no row matches, isnull turns the id into 0, so only products
                        // with ID_GRPROD = 0 remain rather than the filter being dropped. An empty
                        // grupaPr adds no condition at all.
                        wherePr = $@"
                        and p.ID_GRPROD = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{zmr.ReplaceAmrykany(grupaPr)}'), 0)";
                    }
                     string ilostweKoru = "";

                    // For these two NIP values, iloscmax uses a 24-day RW/PW window and a
                    // month-to-date DD/DZ window restricted to zbiorczy_id = 0 and id_korfak = 0.
                    // Every other NIP gets one 14-day window for all four document types.
                    if (pb1.NIP.Equals("9441860268")||
                      pb1.NIP.Equals("9442182089"))
                    {
                        // iloscmax = RW zddout_ilosc − PW (zddout_ilosc − zddout_ilosc_braki) + DD
                        // zddout_ilosc − DZ (zddout_ilosc − zddout_ilosc_braki). RW and PW run
                        // from today+dni−24 to today+dni. DD and DZ start at
                        // DateTime.Today.AddDays(-Day + 1), the first of the current month; on the
                        // 15th that is AddDays(-14). That start does not depend on dni.
                        ilostweKoru = $@"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 24), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 24), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id  and zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    ";

                    }
                    else
                    {
                        // Same four sums as the NIP branch, but each runs from today+dni−14 to
                        // today+dni with no zbiorczy_id or id_korfak condition; with dni 0 on the
                        // 20th, that covers the 6th to the 20th.
                        ilostweKoru = $@"
                     isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    ";

                    }

                    // ilosc is net DZ plus net PW on the single day today+dni, since both zmr.Dat
                    // bounds are the same date, and iloscmax embeds the expression built above.
                    // Only products with prod_on and act_sale both non-zero are considered. WHERE
                    // 1=1 lets every appended filter begin with "and".
                    string zapytanie = $@"SELECT 
                p.prod_id as prod_id
                ,p.prod_naz_skrot
                ,p.prod_nazwa_id
                ,isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={idKor}
                                and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                {komunikat}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={idKor}
                                and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                {komunikat}
                    ),0)
                    as ilosc
                    ,{ilostweKoru} as iloscmax
                from produkty as p where 1=1
                    and prod_on <> 0 and act_sale <> 0";

                        // tryb is compared after ToLower, so any casing of "całość" selects the
                        // wider list. Any other value keeps only products whose ilosc for the day
                        // is above zero.
                        if (!tryb.ToLower().Equals("całość"))
                        {
                             // The ilosc expression is repeated here because SQL cannot reference
                             // a SELECT alias in the WHERE clause of the same query.
                             zapytanie += $@"
                        and (
                        isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={idKor}
                                        and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                        {komunikat}
                         ),0)
                        +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.konh_id={idKor}
                                        and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                        {komunikat}
                         ),0)
                         >0
                        )";
                        }
                        else
                        {
                        // With tryb "całość", the two NIPs keep a product when either its balance
                        // or its ilosc for the day is positive.
                        if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                        {
                            // The balance in this filter uses 14-day RW and PW windows, not the 24
                            // days used in their iloscmax. DD and DZ are month-to-date with
                            // zbiorczy_id = 0 and id_korfak = 0, as in iloscmax.
                            zapytanie += $@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0  and id_korfak=0
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id and dz.zbiorczy_id=0   and id_korfak=0
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-DateTime.Today.Day + 1), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                        >0
                or isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={idKor}
                                and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                {komunikat}
                    ),0)
                +isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                            where dzz.prod_id=p.prod_id 
                                and dz.konh_id={idKor}
                                and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                {komunikat}
                    ),0)
                    >0)
                        ";
                        }
                        else {
                            // Other NIPs keep a product only when the 14-day balance, the same sum
                            // as their iloscmax, is positive; unlike the branch above, a positive
                            // ilosc alone does not qualify it.
                            zapytanie += $@"
                     and (isnull((select sum(dzz.zddout_ilosc) from dok_rw_zawart as dzz inner join dok_rw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    +isnull((select sum(dzz.zddout_ilosc) from dok_dd_zawart as dzz inner join dok_dd as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_dz_zawart as dzz inner join dok_dz as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                    -isnull((select sum(dzz.zddout_ilosc-dzz.zddout_ilosc_braki) from dok_pw_zawart as dzz inner join dok_pw as dz on dzz.ddout_id=dz.ddout_id 
                                where dzz.prod_id=p.prod_id 
                                    and dz.konh_id={idKor}
                                    and {zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(dniint - 14), "Dz.ddout_data_wyst", DateTime.Today.AddDays(dniint))}
                                    {komunikat}
                        ),0)
                        >0)
                        ";
                        }
                    }

                    // The group filter is appended after the tryb conditions and before ORDER BY,
                    // which has to stay the last clause.
                    zapytanie += wherePr;
                    // The sort order follows the same NIP switch as iloscmax: prod_numer_id for
                    // the two NIPs, prod_nazwa_id for all others.
                    if (pb1.NIP.Equals("9441860268") ||
                      pb1.NIP.Equals("9442182089"))
                    {
                        zapytanie += string.Format($" order by p.prod_numer_id ");
                    }
                    else
                    {
                        zapytanie += string.Format($" order by p.prod_nazwa_id ");
                    }

                    // These names must match columns or aliases in the SELECT list; ilosc and
                    // iloscmax are the aliases defined in zapytanie.
                    string[] pobrane = { "prod_id", "prod_naz_skrot", "ilosc", "prod_nazwa_id", "iloscmax" };//nazwy pobranych pól
                    // pb1.SQL_SelectStr_pusta runs the query with these columns and the marker
                    // strings "#" and "!@$!", and its returned string becomes the method's result.
                    s2 = pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, zapytanie, pobrane, "#", "!@$!");
                  
                }
                else
                {
                    s2 = "Błąd";
                }
            }
            catch (Exception ad2)
            {
                // The exception text is logged with the method-name prefix, and the caller then
                // gets the same "Błąd" as for a rejected token, so the two cases can only be told
                // apart in the log.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Zwroty_Lista_pozycje:" + ad2.ToString());
                s2 = "Błąd";
            }
            return s2;
        }


        /// <summary>
        ///  zwraca skrut produktu na sklepie
        /// </summary>
        /// <param name="user">nazwa użytkownika</param>
        /// <param name="g">kod użytkownika</param>
        /// <param name="idurzadzenia">uid urządznia dostępowego</param>
        /// <param name="sklep_skrot">skrot sklepu</param>
        /// <param name="prod_skrot2">numer id towaru</param>
        [WebMethod]
        public string Wypisz_Produkty_skrot_na_sklepie2_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot2)
        {
            // The lookup matches products whose prod_Nazwa_id, a slash, prod_naz_skrot and a
            // trailing slash concatenate to exactly prod_skrot2. For example, "120/AB/" finds
            // prod_Nazwa_id 120 with prod_naz_skrot AB, while "120/AB" without the trailing slash
            // matches nothing. The input passes through zmr.ReplaceAmrykany before it is placed in
            // the literal.
            string zapytanie = string.Format(@"SELECT 
                        p.prod_naz_skrot FROM produkty as p  
                    where p.prod_Nazwa_id + '/' + p.prod_naz_skrot+'/'='{0}' 
                 ", zmr.ReplaceAmrykany(prod_skrot2));
            string[] pobrane = { "prod_Naz_skrot" };
            // Only the first returned short code is used; it is forwarded with the same user,
            // code, device and shop to Wypisz_Produkty_skrot_na_sklepie_odp, and that method's
            // string is returned unchanged.
            string[] wyn = pb1.SQL_Select(user, g, idurzadzenia, zapytanie, pobrane);
            return Wypisz_Produkty_skrot_na_sklepie_odp(user, g, idurzadzenia, sklep_skrot, wyn[0]);
        }

    }
    }
