/*
 * Exposes SOAP web methods that each check the caller's token with pb1.IsTokenOkIU, build SQL
 * text, run it through pb1 helpers and return one string, with errors reported as returned text
 * rather than thrown. ListaGrup_ZEST_BOSW supplies the przedstawiciel values that ZEST_BOSW
 * accepts as its grupa filter for a per-contractor sales report. The RUD methods share one
 * document: mk_Dodaj_RUD finds or creates today's dok_RUD header for a shop and user and returns
 * its DDOUT_ID, mk_Dodaj_RUD_pozycje inserts or updates one amount under that id, and mk_RUD_lista
 * lists every active s_RUD item with the amount stored on that document. The remaining methods
 * list stocktake quantities per product and decide from the clock whether orders, stocktakes or
 * returns may be entered for a given day.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;

namespace solmevel
{
    public partial class ws_esklep : System.Web.Services.WebService
    {
        /// <summary>
        /// Returns each przedstawiciel value of contractors with konh_activ&gt;0, once per value,
        /// as the list of groups for ZEST_BOSW. The token check uses the name
        /// "ListaGrup_ZEST_BOSW", while the log lines and error prefix use "ListaGrup_BOSW".
        /// </summary>
        [WebMethod]
        public string ListaGrup_ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot,string oddnia, string dodnia)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ListaGrup_ZEST_BOSW"))
            {
                // A failed token check returns the bare error prefix, with nothing after the
                // colon.
                return "ListaGrup_BOSW-Błąd:";
            }

            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW");
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:oddnia:" + oddnia);
            // Both date strings are parsed by zmr.ToDateTimeMMDDYYYY with '/', ':' and ',' as
            // separator characters. The raw and parsed forms are both logged, so a wrong parse can
            // be seen in the log.
            DateTime _oddnia = zmr.ToDateTimeMMDDYYYY(oddnia,'/',':',',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:ODdnia:" + _oddnia.ToString());
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:dodnia:" + dodnia);
            DateTime _dodnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
            pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW:DOdnia:" + _dodnia.ToString());
            string cmd = "";
            cmd = string.Format(@"
            Select 
                p.przedstawiciel as grupa7
                from kontrahenci as p 
                where p.konh_activ>0");
            // Grouping on przedstawiciel makes each representative appear once, however many
            // active contractors share that value.
            cmd += string.Format(@" group by p.przedstawiciel");

            try
            {
                string[] kol = new string[] { "grupa7" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, cmd, kol);
            }
            catch (Exception ty)
            {
                // The full exception text is written to the log and also returned to the client
                // after the prefix.
                pb1.dologuIU(user, g, idurzadzenia, "ListaGrup_BOSW-Błąd:" + ty.ToString());
                return "ListaGrup_BOSW-Błąd:" + ty.ToString();
            }

        }

       /// <summary>
       /// Builds one row per active contractor with kartotekakh='KS'. sprzedaz is the rounded
       /// net+VAT sum of its dok_par headers in the date range, iloscpar is the number of joined
       /// dok_par_zawart rows with a non-null zdata_operacji, and koszyk is sprzedaz divided by
       /// that count. An optional grupa restricts the rows to one przedstawiciel.
       /// </summary>
       [WebMethod]
        public string ZEST_BOSW(string user, string g, string idurzadzenia, string sklep_skrot, string grupa, string oddnia, string dodnia)

        {


            try
            {
                // Here the token check sits inside the outer try, so an exception thrown by the
                // check is logged and answered with "Błąd".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "ZEST_BOSW"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:oddnia:" + oddnia);
                DateTime _oddnia = zmr.ToDateTimeMMDDYYYY(oddnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:ODdnia:" + _oddnia.ToString());
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:dodnia:" + dodnia);
                DateTime _dodnia = zmr.ToDateTimeMMDDYYYY(dodnia, '/', ':', ',');
                pb1.dologuIU(user, g, idurzadzenia, "ZEST_BOSW:DOdnia:" + _dodnia.ToString());
                string cmd = "";

                // Each of the four subqueries repeats the date condition that zmr.Dat builds for
                // Dz.ddout_data_wyst between _oddnia and _dodnia, so all columns cover the same
                // period. In koszyk, nullif turns a zero count into null and isnull then makes it
                // 1, so the divisor is never zero. For example, 250.50 with 5 rows gives 50.10,
                // and 0 with 0 rows gives 0/1 = 0.
                cmd = $@"Select 
                        konh_id
                        ,konh_naz_skrot as nazwa
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, _oddnia, "Dz.ddout_data_wyst", _dodnia)}),0)  as sprzedaz
                        ,isnull((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, _oddnia, "Dz.ddout_data_wyst", _dodnia)}),1)  
                         as iloscpar
                        ,isnull((select round(sum(ddout_wart_n+ddout_wart_vat),2) 
                                    from  [dok_par] as dz 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, _oddnia, "Dz.ddout_data_wyst", _dodnia)}),0)  / 
                            isnull(nullif((select count(zdata_operacji) 
                                    from  [dok_par] as dz inner join [dok_par_zawart] as dzz on dz.ddout_id=dzz.ddout_id 
                                    where 
                                    dz.konh_id=k.konh_id
                                    and {zmr.Dat(user, g, idurzadzenia, _oddnia, "Dz.ddout_data_wyst", _dodnia)}),0),1)  
                         as koszyk

                        from kontrahenci as k where kartotekakh='KS' and konh_activ<>0 ";

                // An empty grupa means no representative filter. Otherwise the value goes through
                // zmr.ReplaceAmrykany before it is placed between quotes.
                if (!grupa.Equals(""))
                {
                    cmd += $" and przedstawiciel='{zmr.ReplaceAmrykany(grupa)}'";
                }

                cmd += $" order by nazwa";

                // The order of names in kol, together with the "#" and "!@$!" marker strings
                // passed alongside, sets the layout of the reply that the client parses. Changing
                // either one changes that format.
                string[] kol = new string[] { "nazwa", "sprzedaz", "iloscpar", "koszyk","konh_id" };
                try
                {
                    return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, kol, "#", "!@$!");
                }
                catch
                {
                    // A query failure here returns "Błąd" without writing to the log, unlike the
                    // outer catch.
                    return "Błąd";
                }
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ZEST_BOSW" + er.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Finds the newest dok_RUD created today for the shop's contractor and the calling user,
        /// then lists all active s_RUD items in id_lp order, each with the amount stored on that
        /// document. When no document is found, _ido stays "0", so every kwota is null and every
        /// row carries ID 0. dzienYYYYMMDD is only logged.
        /// </summary>
        [WebMethod]
        public string mk_RUD_lista(string user, string g, string idurzadzenia, string sklep_skrot, string dzienYYYYMMDD)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "RUD_lista-Błąd:";
                }
                string cmd = "";
                // Today is matched by comparing the year, month and day of ddout_data_wyst with
                // DateTime.Now. The shop is resolved by its konh_naz_skrot, falling back to
                // konh_id 0 when no contractor matches, and FAKOUT_WYST must equal the user name.
                // This lookup must stay the same as the one in mk_Dodaj_RUD, so that both methods
                // address the same document.
                cmd = string.Format(@"SELECT top 1 DDOUT_ID,data_utworzenia FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc",
                   zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(),
                                                zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user)
                                                                                                                                                                                                                 );

                string[] kol = new string[] { "DDOUT_ID" };
                string[] res = pb1.SQL_Select(user, g, idurzadzenia, cmd, kol);
                string _ido = "0";

                // If res has no elements, indexing it throws; the catch logs the exception and
                // _ido keeps "0". An empty first value also leaves "0".
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + res[0]);

                    if (!res[0].Equals(""))
                    {
                        _ido = res[0];
                    }
                }
                catch (Exception eer)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + eer.ToString());
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + sklep_skrot);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + dzienYYYYMMDD);
                pb1.dologuBłądIU(user, g, idurzadzenia, "RUD_lista:" + _ido);

                // blokada holds a text, and otherwise null, when the item's content row has
                // zdata_operacji at least one hour after the header's data_utworzenia. The
                // difference in seconds is divided by 3600.0, so 3600 s gives 1.0 and is blocked,
                // while 3599 s gives 0.9997 and is not. ID repeats the document id on every row,
                // so the client can send positions back with it.
                String cmd1 = string.Format(@"Select id_RUD,Nazwa
                ,(select top 1 dok_RUD_zawart.kwota from dok_RUD_zawart where dok_RUD_zawart.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  ) as kwota
                ,{0} as ID
                ,Rodzajpola
                ,(select top 1 'Upłynął czas na modyfikację' from dok_RUD_zawart inner join dok_RUD on dok_RUD_zawart.ddout_id=dok_RUD.ddout_id where dok_RUD.DDOUT_ID={0} and s_RUD.id_RUD=dok_RUD_zawart.id_RUD  and DATEDIFF(second, dok_RUD.data_utworzenia, dok_RUD_zawart.zdata_operacji) / 3600.0>=1) as blokada
                ,komunikat
                from s_RUD 
                where s_RUD.active<>0 
                order by s_RUD.id_lp
                ", _ido, zmr.ReplaceAmrykany(user), zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)));

                // The column order here fixes the field order of each reply row.
                string[] kol1 = new string[] { "ID", "id_RUD", "Nazwa", "kwota", "Rodzajpola","blokada","komunikat" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd1, kol1, "#", "!@$!");
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:RUD_lista:" + er.ToString());
                // The exception text is returned to the client as well as logged.
                return "RUD_lista-Błąd:" + er.ToString();
            }
        }

        /// <summary>
        /// Get-or-create for today's RUD header. If the lookup finds a document, its id is returned
        /// at once. Otherwise a header is inserted with getdate(), the shop's contractor id and the
        /// user, and the newest id for that shop and user is read back. Empty results become
        /// "!pusta!", and a failed insert returns the helper's own text.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD(string user, string g, string idurzadzenia, string sklep_skrot)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + sklep_skrot);
                string cmd = "";


                cmd = string.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD as d  where 1=1
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                        and year(d.ddout_data_wyst)={1} and month(d.ddout_data_wyst)={2} and day(d.ddout_data_wyst)={3} 
                        and FAKOUT_WYST='{5}'
                        order by DDOUT_ID desc",
    zmr.ReplaceAmrykany(sklep_skrot), DateTime.Now.Year.ToString(), DateTime.Now.Month.ToString(), DateTime.Now.Day.ToString(),
    zmr.DatDokładnie(user, g, idurzadzenia, DateTime.Today, "d.data_utworzenia", DateTime.Now.AddHours(1)), zmr.ReplaceAmrykany(user)
    );

                string[] kol = new string[] { "DDOUT_ID" };
                string[] res = pb1.SQL_Select(user, g, idurzadzenia, cmd, kol);

                // An empty result or an exception here does not end the call; control falls
                // through to the insert below.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + res[0]);

                    if (!res[0].Equals(""))
                    {
                        return res[0];
                    }
                }
                catch(Exception eer)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + eer.ToString());
                }


                pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");


                string cmd1 = "";

                // When sklep_skrot matches no contractor, the header is stored with KONH_ID 0
                // through the isnull fallback.
                cmd1 = string.Format(@"
                                Insert into 
                                [dok_RUD]
                                (DDOUT_DATA_WYST,KONH_ID,FAKOUT_WYST) 
                                Values(
                                getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{1}'
                                )", zmr.ReplaceAmrykany(sklep_skrot),zmr.ReplaceAmrykany(user)
                                                                                                                       );


                string realiz = pb1.WykonajIIN_pusta(user, g, idurzadzenia, cmd1);
                // Only the exact text "wykonano" counts as success. Any other text from
                // WykonajIIN_pusta is passed back to the client as the answer.
                if (realiz.Equals("wykonano"))
                {
                    string cmdw = "";

                    // This read-back has no date condition. The highest DDOUT_ID for this
                    // contractor and user is taken as the header just inserted.
                    cmdw = string.Format(@"SELECT top 1 DDOUT_ID FROM dok_RUD 
                            where konh_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) 
                            and FAKOUT_WYST = '{1}'
                            order by DDOUT_ID desc",
                                                zmr.ReplaceAmrykany(sklep_skrot)
                                                                            , zmr.ReplaceAmrykany(user)
                                                                            );
                    string[] kol1 = new string[] { "DDOUT_ID" };
                    string[] res1 = pb1.SQL_Select(user, g, idurzadzenia,cmdw, kol1);
                    try
                    {
                        string _id = res1[0];

                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD:" + _id);

                        // An empty id is replaced by "!pusta!", so the client never receives an
                        // empty string. The same is done for realiz below.
                        if (_id.Equals(""))
                        {
                            _id = "!pusta!";
                        }
                        return _id;

                    }
                    catch (Exception eer)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu mk_Dodaj_RUD (1029a):" + eer.ToString());
                        return "Błąd";
                    }
                }
                else{
                    if (realiz.Equals(""))
                    {
                        realiz = "!pusta!";
                    }
                    return realiz;
                }
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_RUD:" + er.ToString());
                return "Błąd";
            }

        }


        /// <summary>
        /// Stores the amount for one s_RUD item (id_RUD) on document dokid, updating the existing
        /// content row or inserting a new one. On success it returns "mk_Dodaj_RUD_pozycje:" plus
        /// dokid.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_RUD_pozycje(string user, string g, string idurzadzenia, string dokid, string id_RUD, string kwota)
        {

            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_RUD_pozycje(DDOUT_ID):" + dokid);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(id_RUD):" + id_RUD);
                pb1.dologuIU(user, g, idurzadzenia, "mk_mk_Dodaj_RUD_pozycje(kwota):" + kwota);

                long _dokid;
                long _idRud;
                decimal _kwota;
                // dokid and id_RUD must parse as long, and kwota as a decimal once commas are
                // turned into dots under the invariant culture. For example, "12,50" becomes
                // "12.50" and parses, while "1.234,5" becomes "1.234.5" and fails with "Błąd". The
                // SQL below still uses the original strings, with the same comma-to-dot
                // replacement applied to kwota.
                if (!long.TryParse(dokid, out _dokid) || !long.TryParse(id_RUD, out _idRud)
                    || !decimal.TryParse(kwota.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out _kwota))
                {
                    return "Błąd";
                }

                string db_id_RUD = "";
                string cmd = string.Format(@"SELECT top 1 id_RUD,kwota FROM [dok_RUD_zawart] where ddout_id=" + zmr.ReplaceAmrykany(dokid) + " and id_RUD = " + zmr.ReplaceAmrykany(id_RUD) + "");

                string[] kol = new string[] { "id_RUD" };
                string[] res = pb1.SQL_Select(user, g, idurzadzenia,cmd, kol);
                // A missing row or an exception leaves db_id_RUD empty, which sends control to the
                // insert path.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_RUD:" + res[0]);
                    db_id_RUD = res[0];
                   
                }
                catch
                {
                    db_id_RUD = "";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_RUD");

                }
                string realizw = "";
                // The insert runs through WykonajIIN and the update through WykonajUPD_pusta. Both
                // results are then checked against "wykonano" in the same way.
                if (db_id_RUD.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję RUD");
                    string cmdi = string.Format(@"Insert into 
                        [dok_RUD_ZAWART]
                        (DDOUT_ID,id_RUD,kwota)
                        Values({0},{1},{2})", zmr.ReplaceAmrykany(dokid),
                        zmr.ReplaceAmrykany(id_RUD),
                        zmr.ReplaceAmrykany(kwota.Replace(",","."))
                        );

                    pb1.dologuIU(user, g, idurzadzenia, "1komenda" + cmdi);
                    realizw = pb1.WykonajIIN(user,g, idurzadzenia, cmdi);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_RUD:" + id_RUD);

                    string cmdi = string.Format(@"update t set kwota={0} from dok_RUD_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(dokid) + " and id_RUD=" + zmr.ReplaceAmrykany(id_RUD),
                        zmr.ReplaceAmrykany(kwota.Replace(",", "."))
                        );

                    realizw = pb1.WykonajUPD_pusta(user,g, idurzadzenia, cmdi);
                }
                // Success is rewritten to name the document id. Any other text passes through
                // unchanged, and an empty result becomes "!pusta!".
                if (realizw.Equals("wykonano"))
                {
                    realizw = "mk_Dodaj_RUD_pozycje:" + dokid;
                }
                if (realizw.Equals(""))
                {
                    realizw = "!pusta!";
                }
                return realizw;
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_RUD_pozycje:" + er.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// Checks a requested pickup day against cut-off rules. The rules apply only when pb1.NIP
        /// equals one of the two listed values; for any other value the answer is always "-OK".
        /// odbiorca, trybppd and kurs are only logged. A refusal returns a text numbered 1 to 6,
        /// which identifies the rule that fired.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string odbiorca, 
            string trybppd, string kurs, string grupaPr)
        {
            try
            {

                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty"))
                {
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + zmr.ReplaceAmrykany(odbiorca));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + zmr.ReplaceAmrykany(kurs));

                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + zmr.ReplaceAmrykany(dzienYYYYMMDD));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + zmr.ReplaceAmrykany(trybppd));
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:grupaPr:" + zmr.ReplaceAmrykany(grupaPr));

                DateTime _var = new DateTime();
                try
                {
                    _var = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
                    pb1.dologuIU(user, g, idurzadzenia, "data:" + _var.ToString());

                }
                catch (Exception oy)
                {
                    // A day that cannot be parsed ends the check with the raw input and the
                    // exception text.
                    return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + dzienYYYYMMDD + ":" + oy.ToString();
                }
                string grid = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));

                // An empty group id becomes "0", which never equals "10", so such requests follow
                // the non-"10" rules.
                if (grid.Equals("")) { grid = "0"; }


                if (pb1.NIP.Equals("1111111111")|| pb1.NIP.Equals("2222222222"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + DateTime.Now.Hour);

                    // Saturday rule, which applies whatever the product group: a day before
                    // tomorrow is refused (1), and tomorrow is refused from 10:00 (2). For
                    // example, on Friday at 09:59 an order for Saturday passes, but at 10:00 it is
                    // refused, because Hour >= 10 already holds on the full hour.
                    if (zmr.dzieńTyg(_var).Equals("so"))//jeżeli sobota
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
                        pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + _var.ToString() + "<?>" + DateTime.Today.AddDays(2).ToString());
                        if (_var < DateTime.Today.Date.AddDays(1))//jeżeli odbiór dokumentu wcześniej niż jutro
                        {

                            pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + _var.ToString());
                            return "1.Zakaz wprowadzania zamówień na dzień:" + _var.ToString();
                        }
                        if (_var == DateTime.Today.Date.AddDays(1))
                        {
                            if (DateTime.Now.Hour >= 10)
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" + _var.ToString() + ", po 10.");
                                return "2.Zakaz wprowadzania zamówień na dzień:" + _var.ToString() + ", po 10.";
                            }
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");
                        // For group "10", a day before tomorrow is refused (3), and tomorrow is
                        // refused from 12:00 (4). For every other group, the day must be at least
                        // the day after tomorrow (5), and that day is refused from 17:00 (6). For
                        // example, on Monday at 16:59 a Wednesday order passes, at 17:00 it is
                        // refused, and Tuesday is always refused.
                        if (grid.Equals("10"))//jeżeli piekarnia
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + _var.ToString() + "<?>" + DateTime.Today.AddDays(1).ToString());
                            if (_var < DateTime.Today.Date.AddDays(1))//jeżeli odbiór dokumentu wcześniej niż jutro
                            {

                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + _var.ToString());
                                return "3.Zakaz wprowadzania zamówień na dzień:" + _var.ToString();
                            }
                            if (_var == DateTime.Today.Date.AddDays(1))
                            {
                                if (DateTime.Now.Hour >= 12)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + _var.ToString() + ", po 12.");
                                    return "4.Zakaz wprowadzania zamówień na dzień:" + _var.ToString() + ", po 12.";
                                }
                            }

                        }
                        else //nie piekarnia
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                            pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + _var.ToString() + "<?>" + DateTime.Today.AddDays(2).ToString());
                            if (_var < DateTime.Today.Date.AddDays(2))//jeżeli odbiór dokumentu wcześniej niż pojutrze
                            {

                                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + _var.ToString());
                                return "5.Zakaz wprowadzania zamówień na dzień:" + _var.ToString();
                            }
                            if (_var == DateTime.Today.Date.AddDays(2))
                            {
                                if (DateTime.Now.Hour >= 17)
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + _var.ToString() + ", po 17.");
                                    return "6.Zakaz wprowadzania zamówień na dzień:" + _var.ToString() + ", po 17.";
                                }
                            }

                        }

                        pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                        return "mk_Dodaj_zam_weryfikacja_daty-OK";

                    }

                }

                // Reached only when pb1.NIP matches neither listed value.
                pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
                return "mk_Dodaj_zam_weryfikacja_daty-OK";
            }
            catch (Exception err)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + err.ToString());
                return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + err.ToString();
            }
        }


        /// <summary>
        /// Lists products with prod_on and act_sale nonzero and NO_ACT_REI_SKLEP=0. For each one it
        /// gives the summed Ilosc_stanfaktyczny from the shop's dok_rei documents dated on one day,
        /// today plus _dni; for example, -1 means yesterday, since both date bounds are the same
        /// day.
        /// </summary>
        [WebMethod]
        public string mk_inw_Lista_pozycje(string user, string g, string idurzadzenia, string sklep_skrot,string grupaPr,string dni,string tryb)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_inw_Lista_pozycje"))
                {
                    return "Błąd";
                }
                string cmd = "";
                int _dni = 0;

                _dni = zmr.varlong(dni);

                string warunek_grpr = zms.SYS_WAR_grpr(user, g, idurzadzenia, "p.ID_GRPROD", zmr.ReplaceAmrykany(grupaPr));
                // The quantity is cast to text, and any ".000000" is removed, so 5.000000 shows as
                // "5" while 2.500000 stays as it is. ean is the main code, followed by "," and
                // parameter 41's wartoscm when that value is not empty. Placeholder {4} inserts
                // the group condition inside the subquery.
                cmd = string.Format(@"SELECT 
                        p.prod_id as prod_id
                        ,p.prod_naz_skrot
                        ,p.prod_nazwa_id
                        ,replace(cast(isnull(
                         (select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         )
                        ,0) as nvarchar),'.000000','') as ilosc
                        ,p.PROD_kod_ean+isnull((select ','+PRODUKTY_parametry2.wartoscm from PRODUKTY_parametry2 where PRODUKTY_parametry2.id_parametru=41 and LEN(PRODUKTY_parametry2.wartoscm)>0 and PRODUKTY_parametry2.prod_id=p.prod_id),'') as ean
                        from produkty as p where 1=1
                            and prod_on <> 0 and act_sale <> 0 and NO_ACT_REI_SKLEP=0",
                                            zmr.ReplaceAmrykany(sklep_skrot),
                                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(_dni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(_dni)),
                                            "","",warunek_grpr                                                                                                                                        );
                // Any tryb other than "całość" (compared in lower case) keeps only products whose
                // summed quantity is nonzero. "całość" lists every matching product, with 0 for
                // those not counted.
                if (!tryb.ToLower().Equals("całość"))
                {
                    cmd += string.Format(@"
                        and 
                        isnull((select sum(dzz.Ilosc_stanfaktyczny) from dok_rei_zawart as dzz inner join dok_rei as dz on dzz.ddout_id=dz.ddout_id 
                                    where dzz.prod_id=p.prod_id 
                                        and dz.id_sklepu=isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),0)
                                        and {1}
                                        {4}
                         ),0) <>0
                        ", zmr.ReplaceAmrykany(sklep_skrot),
                                            zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(_dni), "Dz.ddout_data_wyst", DateTime.Today.AddDays(_dni)),
                                            "", "", warunek_grpr);

                }
                // The group condition is also appended to the outer query, with "dz." rewritten to
                // "p.", so products outside the group are dropped in both modes.
                cmd += warunek_grpr.Replace("dz.","p.");


                cmd +=string.Format(@"
                        order by p.prod_numer_id");

                string[] kol = new string[] { "prod_id","prod_naz_skrot","ilosc","prod_nazwa_id","ean" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, cmd, kol, "#", "!@$!");
            }
            catch (Exception er)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_inw_Lista_pozycje:" + er.ToString());
                return "Błąd";
            }
        }




        /// <summary>
        /// The three wrappers differ only in the setup variable whose lead time is read, the label
        /// used in the refusal text and rodzajzam. That parameter is supplied only for orders and
        /// is empty for stocktakes and returns.
        /// </summary>
        [WebMethod]
        public string mk_czy_moge_wpr_zam(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string rodzajzam)
        {
            return wew_mk_czy_moge_wpr(user,g,idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp987","zamówienie", rodzajzam);
        }

        [WebMethod]
        public string mk_czy_moge_wpr_inw(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD )
        {
            return wew_mk_czy_moge_wpr(user,g,idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1028","inwentaryzację","");
        }

        [WebMethod]
        public string mk_czy_moge_wpr_zwr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
        {
            return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1029", "zwroty","");
        }


        /// <summary>
        /// Has no [WebMethod] attribute, so it is not exposed as a service operation and is reached
        /// only through the three wrappers. All three share the token-check name "mk_czy_moge_wpr".
        /// </summary>
        public string wew_mk_czy_moge_wpr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, 
                                string dzienYYYYMMDD, string zmienna,string nazwa, string rodzajzam)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_moge_wpr"))
                {
                    return "Błąd";
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzienYYYYMMDD:" + dzienYYYYMMDD);
                DateTime dzien;
                if (dzienYYYYMMDD.Equals(""))
                {
                    dzien = DateTime.Today.Date;
                }
                else
                {
                    // An empty day means today. Otherwise the same MMDDYYYY parser and separators
                    // as in ZEST_BOSW are used, whatever the parameter name says.
                    dzien = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ',');
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzień:" + dzien);

                string godotw = zms.SYS_OTWARTEDO(user, g, idurzadzenia, dzien, sklep_skrot);
                // If the shop has no closing time for that day, or the setup variable is empty,
                // entry is allowed with "ok".
                if (godotw.Equals("")) { return "ok"; }

                string minuty = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, zmienna).ToString().Trim();
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:" + zmienna +":"  + minuty);
                if (minuty.Equals("")) { return "ok"; }


                DateTime godziotw = zmr.str2time(DateTime.Now, godotw);
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:zamknięcie:" + godziotw);

                // The setting is read as "hours" or "hours:minutes" before the closing time, and
                // any parts after the second are ignored. Split always returns at least one
                // element, so _obs[0] exists. For example, with closing at 20:00 and a setting of
                // "2:30", the threshold is 17:30.
                string[] _obs = minuty.Split(new string[] { ":" }, StringSplitOptions.None);
                DateTime _kiedy;
                int _tt = zmr.varlong(_obs[0]);

                if (_obs.Count() > 1) //są minuty jako zatrzymanie poleceń/
                {
                    int _tm = zmr.varlong(_obs[1]);
                    _kiedy = godziotw.AddHours(-_tt).AddMinutes(-_tm);//ile godzin i minut przed terminem blokady zam.
                }
                else
                {
                    _kiedy = godziotw.AddHours(-_tt);
                }
                pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:kiedy:" + _kiedy);
                // Entry is allowed from the threshold onward. Before it, the reply gives the
                // threshold as Hour:Minute without zero-padding, so 17:05 appears as "17:5".
                if (DateTime.Now >= _kiedy) { return "ok"; }

                return nazwa + " można wprowadzać od godziny:" + _kiedy.Hour + ":" + _kiedy.Minute ;
            }
            catch (Exception err)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr:" + err.ToString());
                return "Błąd:" + err.ToString();
            }
        }

    }//koniec klasy
}
