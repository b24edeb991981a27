/*
 * Exposes SOAP web methods that read and write program, user and workstation settings, map names
 * to ids in catalogue tables, and run a login and logout exchange, all through the shared pb1
 * object. Most methods follow one pattern: check the caller with pb1.IsTokenOkIUbt, build a SQL
 * string in which caller values pass through zmr.ReplaceAmrykany, run it with one of pb1's select
 * or execute methods, log with dologuIU or dologuBłądIU, and return a plain string. Failures are
 * mostly reported in the returned text, as "Błąd", "Brak", "0", "-1" or "name=Błąd", so callers
 * must compare text rather than catch faults. Login goes through SYS_CzyLogowanieOk_prv or _prv2
 * into _prv3, which writes a marker into the {pole}_z column of [UZYTKOWNICY]; SYS_Wyloguj_prv
 * clears that column, and several methods call SYS_NIP internally as an extra gate.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Services;

namespace solmevel
{
    /// <summary>
    /// The WebService attribute sets the XML namespace used in the generated WSDL and SOAP
    /// messages, and WebServiceBinding declares conformance to WS-I Basic Profile 1.1; changing the
    /// namespace changes the contract that existing clients were generated against.
    /// </summary>
    [WebService(Namespace = "http://webservices.example/solmevel/ws_sys_procs")]

    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class ws_sys_procs
    {
        /// <summary>
        /// Every query, update, caller check and log entry in this class goes through this one
        /// instance, so all methods share the configuration given by these three constructor
        /// strings.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "sys_procs");
        /// <summary>
        /// Helper used here for zmr.ReplaceAmrykany on caller values spliced into SQL text,
        /// zmr.varlong to turn query results and single characters into int, and zmr.dzieńTyg to
        /// classify the weekday of a date.
        /// </summary>
        private Proste zmr = new Proste();
        /// <summary>
        /// Returned unchanged by SYS_Wersja; it is not read from the database, so it only changes
        /// when this text is edited.
        /// </summary>
        private string wersjaWS = "3.0";
        /// <summary>
        /// Returned unchanged by SYS_WersjaDta; it is kept as plain text, so no date parsing or
        /// culture formatting is involved.
        /// </summary>
        private string wersjaWSDta = "20.06.2022";

        /// <summary>
        /// Answers without calling pb1.IsTokenOkIUbt, unlike most methods here, so any caller
        /// receives wersjaWS.
        /// </summary>
        [WebMethod]
        public string SYS_Wersja(string user, string g, string idurzadzenia)
        {
            return wersjaWS;
        }
        
        /// <summary>
        /// Like SYS_Wersja, returns wersjaWSDta with no caller check and no database access.
        /// </summary>
        [WebMethod]
        public string SYS_WersjaDta(string user, string g, string idurzadzenia)
        {
            return wersjaWSDta;
        }
        
        /// <summary>
        /// CacheDuration = 10 lets ASP.NET reuse the response for identical parameter values for
        /// ten seconds, so a change in [NIERUSZAC] can take that long to show. The answer is the
        /// version text, "Brak" when it is empty or when an exception occurs, or "Błąd" when the
        /// caller check fails.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_NumerWersji(string user, string g, string idurzadzenia)
        {
            try
            {
                // A rejected caller gets "Błąd" before any query runs; the empty fourth argument
                // differs from SYS_MiesiacProgramu, which passes its own method name there.
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                {
                    return "Błąd";
                }
                
                // Builds one text from six columns joined by dots and ' z dnia ', e.g. columns A,
                // B, C, D, E, F give "A.B.C.D.E z dnia F"; string.Format without arguments just
                // returns the literal. With SQL Server's + operator a NULL in any column makes the
                // whole value NULL under the default concatenation setting.
                string Compilation = string.Format("Select [MiesiacProgramu]+'.'+[NumerWersji]+'.'+NumerKompilacji+'.'+[NumerPodWersji]+'.'+[NumerPodWersjiDOD]+' z dnia '+[Numer_ZDNIA] as NumerWersji from [NIERUSZAC] ");
                string[] columnNames = new[] { "NumerWersji" };
                // SQL_Select_ciag_PZ returns a single string for the listed column; the test below
                // treats "" as no value.
                string Compilations = pb1.SQL_Select_ciag_PZ(user,g, idurzadzenia,  Compilation, columnNames);
      
                // The value is logged before the emptiness test, so an empty read still leaves a
                // log entry with nothing after the colon.
                pb1.dologuIU(user,g, idurzadzenia,  "NumerWersji:" + Compilations);                
                // Empty text falls through to "Brak", the same answer the catch produces, so a
                // caller cannot tell a missing row from a failed query; only a failed caller check
                // gives "Błąd".
                if (Compilations != "")
                {
                    return Compilations;
                }
            }
            catch (Exception e1)
            {
                // Logs the full exception text, then continues to the shared "Brak" return below
                // instead of returning here.
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_NumerWersji:" + e1.ToString());
            }

            return "Brak";
        }
        
        /// <summary>
        /// Reads [MiesiacProgramu] alone; unlike SYS_NumerWersji, an empty result becomes "!pusta!"
        /// and an exception becomes "Błąd", so the outcomes are told apart by text.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_MiesiacProgramu(string user, string g, string idurzadzenia)
        {
            try
            {
                // Passes its own method name as the fourth argument to pb1.IsTokenOkIUbt, where
                // most other methods pass an empty string.
                if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_MiesiacProgramu"))
                {
                    return "Błąd";
                }
                
                string wartoscl = string.Format("Select [MiesiacProgramu] from [NIERUSZAC] ");
                string[] columnNames = new[] { "MiesiacProgramu" };
                string wartoscs = pb1.SQL_Select_ciag_PZ(user,g, idurzadzenia,  wartoscl, columnNames);
                pb1.dologuIU(user,g, idurzadzenia,  "MiesiacProgramu:" + wartoscs);
                // Uses Equals on the returned string, so a null result would throw here and land
                // in the catch, returning "Błąd".
                if (wartoscs.Equals(""))
                {
                    wartoscs = "!pusta!";
                }

                return wartoscs;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_MiesiacProgramu:" + e.ToString());
                return "Błąd";
            }
        }        
        /// <summary>
        /// Same flow as SYS_NumerWersji for the [Uprawnienia] column: the value when non-empty,
        /// "Brak" when empty or on an exception, "Błąd" when the caller check fails.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Uprawnien(string user, string g, string idurzadzenia)
        {
            try
            {
                    if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                    {
                        return "Błąd";
                    }

                                string Compilation = string.Format("Select [Uprawnienia] from [NIERUSZAC] ");
                string[] columnNames = new[] { "Uprawnienia" };
                string Compilations = pb1.SQL_Select_ciag_PZ(user,g, idurzadzenia,  Compilation, columnNames);

                pb1.dologuIU(user,g, idurzadzenia,  "Uprawnienia:" + Compilations);
                
                if (Compilations != "")
                {

                    return Compilations;
                }
            
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Uprawnien:" + e1.ToString());
            }

            return "Brak";
        }
        
        /// <summary>
        /// Reads the first SETUP row named 'w:NIP' and normalises it by removing dashes and spaces,
        /// e.g. "12-34 56" becomes "123456". Other methods here call it and compare its answer with
        /// pb1.NIPg or with fixed values, so any change to this normalisation changes those
        /// comparisons too.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_NIP(string user, string g, string idurzadzenia)
        {
            try
            {
                    if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                    {
                        return "Błąd";
                    }

                                string Compilation = string.Format("Select top 1 [wartosc] from [SETUP] where nazwa='w:NIP' ");
                string[] columnNames = new[] { "wartosc" };
                string Compilations = pb1.SQL_Select_ciag_PZ(user,g, idurzadzenia,  Compilation, columnNames);
                // Both replacements run before logging, so the log shows the normalised value
                // rather than the stored one.
                Compilations = Compilations.Replace("-", "");
                Compilations = Compilations.Replace(" ", "");
                pb1.dologuIU(user,g, idurzadzenia,  "NIP:" + Compilations);
                
                if (Compilations != "")
                {

                    return Compilations;
                }
            
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_NIP:" + e1.ToString());
            }

            // Also reached when the value is empty after normalisation, e.g. a stored value of "-
            // -" becomes "" and the method answers "Brak".
            return "Brak";
        }
        
        /// <summary>
        /// Reads the SETUP row named 'w:baza' without top 1, so which text comes back when several
        /// rows match is decided inside SQL_Select_ciag_PZ. Only dashes are removed here, unlike
        /// SYS_NIP, so spaces in the value survive.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_BAZA(string user, string g, string idurzadzenia)
        {
            try
            {
                        if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
                        {
                            return "Błąd";
                        }
                
                string Compilation = string.Format("Select [wartosc] from [SETUP] where nazwa='w:baza' ");
                string[] columnNames = new[] { "wartosc" };

                string Compilations = pb1.SQL_Select_ciag_PZ(user,g, idurzadzenia,  Compilation, columnNames);
                Compilations = Compilations.Replace("-", "");
                pb1.dologuIU(user,g, idurzadzenia,  "baza:" + Compilations);
                
                if (Compilations != "")
                {

                    return Compilations;
                }
            
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_BAZA:" + e1.ToString());
            }

            return "Brak";

        }
        
        /// <summary>
        /// Returns the wagaRodzaj stored in s_wagi for a device id, falls back to a code chosen
        /// from the SYS_NIP answer when that column is empty, and answers "0" when nothing matches
        /// or anything fails. It makes no caller check itself; only the SYS_NIP fallback does, and
        /// a rejected caller there yields "Błąd", which matches none of the listed values.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            string tekscik = "";
            
            string lrodzaj = "eskelp";
            
            
            // An empty id is replaced by "0" before logging and before it is put into the query,
            // so s_wagi is searched for id 0 rather than for an empty string.
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user,g, idurzadzenia,  "sys_procs_rodzaj_z_ID_urzadzenia:" + idurzadzenia);
            
            pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia:" + idurzadzenia);

            // lrodzaj holds a fixed text compared with "esklep"; the two branches differ only in
            // that the first puts the id into SQL unquoted and the second wraps it in quotes.
            if (lrodzaj.Equals("esklep"))
            {
                string SelectStringSQL;
                SelectStringSQL = string.Format("Select top 1 wagaRodzaj from s_wagi where IDwagi=" + zmr.ReplaceAmrykany(idurzadzenia));
                try
                {
                    string[] columnNames = new[] { "wagaRodzaj" };
                    // SQL_Select returns an array; taking [0] throws when it is empty, and the
                    // catch below turns that into "0".
                    tekscik = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                    if (tekscik.Equals(""))
                    {
                        string ltekscik;
                        pb1.dologuIU(user,g, idurzadzenia,  "sys_procs_rodzaj_z_ID_urzadzenia2:" + tekscik);
                        // The fallback calls SYS_NIP, which repeats the caller check and its own
                        // query and returns normalised text, "Brak" or "Błąd".
                        ltekscik = SYS_NIP(user, g, idurzadzenia);
                        // The first test reads pb1.NIP while the later ones read the SYS_NIP
                        // answer in ltekscik; each listed value maps to a fixed one-character
                        // code, and a value not listed leaves tekscik empty so it becomes "0"
                        // below.
                        if (pb1.NIP.Equals("0000000001"))
                        {
                            tekscik = "2";
                        }
                        else if ((ltekscik.Equals("0000000002")) || (ltekscik.Equals("0000000003")))
                        {
                            tekscik = "9";

                        }
                        else if ((ltekscik.Equals("0000000004")))
                        {
                            tekscik = "6";

                        }
                        else if ((ltekscik.Equals("1")) || (ltekscik.Equals("1")))
                        {
                            tekscik = "7";

                        }
                        else if ((ltekscik.Equals("233")))
                        {
                            tekscik = "6";

                        }
                        else if ((ltekscik.Equals("0000000005")) || (ltekscik.Equals("0000000006")) || (ltekscik.Equals("0000000007")))
                        {
                            tekscik = "5";

                        }
                        else if ((ltekscik.Equals("0000000008")))
                        {
                            tekscik = "4";

                        }
                        else if ((ltekscik.Equals("0000000009")))
                        {
                            tekscik = "3";

                        }
                        else if ((ltekscik.Equals("0000000010")))
                        {
                            tekscik = "1";

                        }
                        else if ((ltekscik.Equals("0000000011")))
                        {
                            tekscik = "1";

                        }

                        pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia3:" + tekscik);
                    }
                    // Covers an empty wagaRodzaj that no listed value matched, so this branch
                    // never returns an empty string; a null tekscik would throw on Equals and also
                    // end as "0" in the catch.
                    if (tekscik.Equals(""))
                    {
                        tekscik = "0";
                    }

                    return tekscik;
                    }
                catch (Exception e2)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:sys_procs_rodzaj_z_ID_urzadzenia:" + e2.ToString());
                    tekscik = "0";
                    return tekscik;
                }

            }
            else
            {
                string SelectStringSQL;
                // Same lookup with the id quoted as text; the rest of this branch repeats the
                // fallback mapping above, so a change to one mapping has to be made in both.
                SelectStringSQL = string.Format("Select top 1 wagaRodzaj from s_wagi where IDwagi='" + zmr.ReplaceAmrykany(idurzadzenia) + "'");
                try
                {
                    string[] columnNames = new[] { "wagaRodzaj" };
                    tekscik = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                    if (tekscik.Equals(""))
                    {
                        string ltekscik;
                        pb1.dologuIU(user,g, idurzadzenia,  "sys_procs_rodzaj_z_ID_urzadzenia2:" + tekscik);
                        ltekscik = SYS_NIP(user, g, idurzadzenia);
                        if (pb1.NIP.Equals("0000000001"))
                        {
                            tekscik = "2";
                        }
                        else if ((ltekscik.Equals("0000000002")) || (ltekscik.Equals("0000000003")))
                        {
                            tekscik = "9";
                        }
                        else if ((ltekscik.Equals("0000000004")))
                        {
                            tekscik = "6";

                        }
                        else if ((ltekscik.Equals("1")) || (ltekscik.Equals("1")))
                        {
                            tekscik = "7";

                        }
                        else if ((ltekscik.Equals("233")))
                        {
                            tekscik = "6";

                        }
                        else if ((ltekscik.Equals("0000000005")) || (ltekscik.Equals("0000000006")) || (ltekscik.Equals("0000000007")))
                        {
                            tekscik = "5";

                        }
                        else if ((ltekscik.Equals("0000000008")))
                        {
                            tekscik = "4";

                        }
                        else if ((ltekscik.Equals("0000000009")))
                        {
                            tekscik = "3";
                        }
                        else if ((ltekscik.Equals("0000000010")))
                        {
                            tekscik = "1";

                        }
                        else if ((ltekscik.Equals("0000000011")))
                        {
                            tekscik = "1";

                        }

                        pb1.dologuIU(user, g, idurzadzenia, "sys_procs_rodzaj_z_ID_urzadzenia3:" + tekscik);
                    }
                    if (tekscik.Equals(""))
                    {
                        tekscik = "0";
                    }

                    return tekscik;
                }
                catch (Exception e2)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:sys_procs_rodzaj_z_ID_urzadzenia:" + e2.ToString());
                    tekscik = "0";
                    return tekscik;
                }

            }

        }
        
        /// <summary>
        /// Reads a Setup value with user_id=0 by name and returns the bare value, unlike
        /// SYS_Setup_Progr_READ which prefixes "name="; its error answers still use the "name=Błąd"
        /// form, so a caller has to check for that form as well.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_Progr_READ_bezzm(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            
            string lwart = string.Format("select top 1 [Wartosc] from [Setup] where user_id=0 and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                // Indexing [0] throws when no element comes back; that case is logged and answered
                // as "name=Błąd" like any other failure.
                return (pb1.SQL_Select(user,g, idurzadzenia,  lwart, columnNames))[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_Progr_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej)+ "=Błąd";
            }

        }
        
        /// <summary>
        /// Reads a value from [Setup_zm] by name and returns it bare; a failed check and any
        /// exception both give plain "Błąd", so a stored value of "Błąd" cannot be told apart from
        /// a failure.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_zm_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return "Błąd";
            }

            string lwart = string.Format("select top 1 [Wartosc] from [Setup_zm] where [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                return (pb1.SQL_Select(user,g, idurzadzenia,  lwart, columnNames))[0];
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_zm_Progr_READ" + e1.ToString());
                return "Błąd";
            }

        }
        
        /// <summary>
        /// Reads a datetime from [SETUP_ZM_DTA] and returns "name=yyyy-mm-dd": CONVERT style 120
        /// gives "yyyy-mm-dd hh:mi:ss" and SUBSTRING(...,1,10) keeps the first ten characters, the
        /// date part. It pairs with SYS_Setup_zm_Progr_SAVE_DTA, which stores the server's current
        /// time under a name.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_zm_Progr_READ_DTA(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwart = string.Format("select top 1 substring(convert(nvarchar,[Wartosc],120),1,10) as data from [SETUP_ZM_DTA] where [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");

            try
            {
                string[] columnNames = new[] { "data" };
                string[] ltekscik2 = pb1.SQL_Select(user, g, idurzadzenia, lwart, columnNames);

                // The name in the answer goes through zmr.ReplaceAmrykany, so it is the same text
                // used in the query rather than the raw argument.
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
             }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_zm_Progr_READ_DTA" + e1.ToString());
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd");
            }

        }
        
        /// <summary>
        /// Stores the database server's current time under the given name with an insert followed
        /// by an update: the insert can add the row, and the update then sets Wartosc and
        /// data_operacji on every row with that name, so the stored time is refreshed whether or
        /// not the insert added a row. It has no CacheDuration, so every call reaches the database,
        /// and with no try/catch an exception from pb1 reaches the caller as a SOAP fault.
        /// </summary>
        [WebMethod]
        public string SYS_Setup_zm_Progr_SAVE_DTA(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
                
            // Wstawienie
            string lwears = string.Format("Insert into [Setup_zm_dta](Nazwa,Wartosc) Values('{0}',getdate())", zmr.ReplaceAmrykany(NazwaZmiennej));
            pb1.WykonajIIN(user,g, idurzadzenia,  lwears);
                
            // modyfikacja
            string wartoscl2 = string.Format("update t set Wartosc=getdate(),data_operacji=getdate()  from [Setup_zm_dta] as t where nazwa='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej));
            pb1.WykonajUPD(user,g, idurzadzenia,  wartoscl2);
            // Returned whenever both calls return, without looking at their results or at how many
            // rows they touched.
            return ("SYS_Setup_zm_Progr_SAVE_DTA-OK:");

        }
        
        /// <summary>
        /// Same insert-then-update scheme as SYS_Setup_zm_Progr_SAVE_DTA for a text value in
        /// [Setup_zm]; the update writes every row of that name, so saving "A" and then "B" under
        /// one name leaves "B" in all of them.
        /// </summary>
        [WebMethod]
        public string SYS_Setup_zm_Progr_SAVE(string user, string g, string idurzadzenia, string NazwaZmiennej, string Wartosc)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            // wstawienie
                string lwears = string.Format("Insert into [Setup_zm](Nazwa,Wartosc) Values('{0}','{1}')", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc));
                pb1.WykonajIIN(user,g, idurzadzenia,  lwears);
                
                // modyfikacja
                string wartoscl2 = string.Format("update t set Wartosc='{1}',data_operacji=getdate()  from [Setup_zm] as t where nazwa='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej),zmr.ReplaceAmrykany(Wartosc));
                pb1.WykonajUPD(user,g, idurzadzenia,  wartoscl2);
            return ("SYS_Setup_zm_Progr_SAVE-OK:");

        }

        /// <summary>
        /// Reads a per-user value from [uzytkownicy_setup] for the numeric user id lid and returns
        /// "name=value"; lid is an int, so Convert.ToString gives plain digits, e.g. 42 gives "42",
        /// and it is placed in the SQL unquoted.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_uzytkownia_READ_ID(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwat = string.Format("select top 1 [Wartosc] from [uzytkownicy_setup] where user_id=" + Convert.ToString(lid) + " and  [nazwa]='"+ zmr.ReplaceAmrykany(NazwaZmiennej)+"'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2;
                ltekscik2 = pb1.SQL_Select(user,g, idurzadzenia,  lwat, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
             }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_uzytkownia_READ_ID" + e1.ToString());
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd");
            }

        }
        
        /// <summary>
        /// Like SYS_Setup_uzytkownia_READ_ID, but the user id comes from a subquery on
        /// [UZYTKOWNICY] that matches nazwisko_uzytkownika to the caller's user argument, so it
        /// reads the caller's own setting. If no user has that name the subquery yields NULL,
        /// user_id = NULL matches no row, and an empty array from SQL_Select ends in "name=Błąd".
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_uzytkownia_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            // The format arguments come in the order name, then user, matching {0} for [nazwa] and
            // {1} for the user name in the subquery.
            string lwat = string.Format("select top 1 uzytkownicy_setup.[Wartosc] from [uzytkownicy_setup] where uzytkownicy_setup.user_id=(select top 1 [UZYTKOWNICY].user_id FROM [UZYTKOWNICY] where [UZYTKOWNICY].nazwisko_uzytkownika='{1}') and  uzytkownicy_setup.[nazwa]='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(user));
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2;
                ltekscik2 = pb1.SQL_Select(user,g, idurzadzenia,  lwat, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);

            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_uzytkownia_READ" + e1.ToString());
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd");
            }

        }

        /// <summary>
        /// Same query as SYS_Setup_uzytkownia_READ but returns the bare value; failures still
        /// answer "name=Błąd" and are logged under the SYS_Setup_uzytkownia_READ label, so log
        /// entries from both methods look alike.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_uzytkownia_READ_BN(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
            string lwat = string.Format("select top 1 uzytkownicy_setup.[Wartosc] from [uzytkownicy_setup] where uzytkownicy_setup.user_id=(select top 1 [UZYTKOWNICY].user_id FROM [UZYTKOWNICY] where [UZYTKOWNICY].nazwisko_uzytkownika='{1}') and  uzytkownicy_setup.[nazwa]='{0}'", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(user));
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                return (pb1.SQL_Select(user, g, idurzadzenia, lwat, columnNames))[0]; 
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_uzytkownia_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

        }
        
        /// <summary>
        /// Reads from [SETUP_ZM_UZYTKOWNICY] by numeric user id lid and name and returns
        /// "name=value"; SYS_Setup_zm_uzytownika_SAVE inserts rows into the same table.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_zm_uzytkownia_READ(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwat = string.Format("select top 1 [Wartosc] from [SETUP_ZM_UZYTKOWNICY] where user_id=" + Convert.ToString(lid) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2;
                ltekscik2 = pb1.SQL_Select(user,g, idurzadzenia,  lwat, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
             }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_zm_uzytkownia_READ" + e1.ToString());
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd");
            }

        }
        
        /// <summary>
        /// The try path only reads: when a row for lid and the name exists, its current value is
        /// returned as "name=value" and Wartosc is not written. Only when the read throws, for
        /// example when SQL_SelectSilent yields no element, does the catch insert a row with
        /// Wartosc and lid, log, and answer "name=Błąd" even though the insert ran. So a first call
        /// creates the row and reports "Błąd", and later calls return the stored value.
        /// </summary>
        [WebMethod]
        public string SYS_Setup_zm_uzytownika_SAVE(string user, string g, string idurzadzenia, int lid, string NazwaZmiennej, string Wartosc)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwats = string.Format("select top 1 Nazwa,[Wartosc],user_id from [SETUP_ZM_UZYTKOWNICY] where user_id=" + Convert.ToString(lid) + " and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2;
                ltekscik2 = pb1.SQL_SelectSilent(user,g, idurzadzenia,  lwats, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
            }
            catch (Exception e1)
            {
                // The column list is Nazwa, Wartosc, user_id, matching the argument order name,
                // value, lid; lid is written inside quotes here, unlike in the select above.
                string lwear = string.Format("Insert into [SETUP_ZM_UZYTKOWNICY](Nazwa,Wartosc,user_id) Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc),lid);
                pb1.WykonajIIN(user,g, idurzadzenia,  lwear);
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_Setup_zm_uzytownika_SAVE" + e1.ToString());
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd");
            }

        }

        /// <summary>
        /// Reads a per-workstation value from [Setup_stanowisko] for the numeric stan and the name;
        /// the answer is "name=value", or "name=Błąd" on a failed check or any exception.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwat = string.Format("select top 1 [Wartosc] from [Setup_stanowisko] where stan=" + Convert.ToString(stanowisko) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2 = pb1.SQL_Select(user, g, idurzadzenia, lwat, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia, "Bład:SYS_Setup_stanowisko_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }

        /// <summary>
        /// Same lookup as SYS_Setup_stanowisko_READ against [Setup_zm_stanowisko], the table that
        /// SYS_Setup_zm_stanowisko_SAVE inserts into.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_zm_stanowisko_READ(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwat = string.Format("select top 1 [Wartosc] from [Setup_zm_stanowisko] where stan=" + Convert.ToString(stanowisko) + " and  [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2 = pb1.SQL_Select(user, g, idurzadzenia, lwat, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia, "Bład:SYS_Setup_zm_stanowisko_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }
        
        /// <summary>
        /// Follows the same read-first scheme as SYS_Setup_zm_uzytownika_SAVE for
        /// [Setup_zm_stanowisko]: an existing row's value is returned unchanged, and only a failing
        /// read inserts Wartosc and answers "name=Błąd". It carries CacheDuration = 10, unlike the
        /// other save methods, so an identical call within ten seconds gets the cached text without
        /// running.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_Setup_zm_stanowisko_SAVE(string user, string g, string idurzadzenia, int stanowisko, string NazwaZmiennej, string Wartosc)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwat = string.Format("select top 1 Nazwa,[Wartosc],stan from [Setup_zm_stanowisko] where stan=" + Convert.ToString(stanowisko) + " and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej) + "'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2 = pb1.SQL_SelectSilent(user, g, idurzadzenia, lwat, columnNames);
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
            }
            catch (Exception e1)
            {
                    string lwear = string.Format("Insert into [Setup_zm_stanowisko](Nazwa,Wartosc,stan) Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(NazwaZmiennej), zmr.ReplaceAmrykany(Wartosc), stanowisko);
                    pb1.WykonajIIN(user, g, idurzadzenia, lwear);
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_Setup_zm_stanowisko_SAVE" + e1.ToString());
                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd");
            }
        }

        /// <summary>
        /// Returns the id of the [Stanowiska] row for a computer name and system login, creating
        /// the row when the lookup throws, for example when no element comes back. The new row gets
        /// id2 one above the larger of max(id) and max(id2), and its id is then read back with the
        /// same komp and WUSER query. With CacheDuration = 10, an identical call inside ten seconds
        /// is answered from cache.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
            public string SYS_Stanowisko(string user, string g, string idurzadzenia, string KomputerName, string systemlogin)
            {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return "Błąd";
            }

            string stan = string.Format("select top 1 id from [Stanowiska] where komp='" + zmr.ReplaceAmrykany(KomputerName) + "' AND WUSER='" + zmr.ReplaceAmrykany(systemlogin) + "'");
                try
                {
                    string[] columnNames = new[] { "id" };
                    return (pb1.SQL_SelectSilent(user,g, idurzadzenia,  stan, columnNames))[0];  
                }
                catch
                {
                        // Both maxima are read before the insert, which stores only komp, WUSER
                        // and id2; id is not written by this code and is read back afterwards.
                        string stanMax = string.Format("select top 1 max(id) AS  id  from [Stanowiska]");
                        string stan1 = string.Format("select top 1 max(id2) AS id2 from [Stanowiska]");
                            try
                            {
                                string[] columnNames = new[] {"id"};
                                string[] stan12 = pb1.SQL_Select(user, g, idurzadzenia, stanMax, columnNames);
                                int ile12 = zmr.varlong(stan12[0]);

                                string[] columnNames1 = new[] {"id2"};
                                string[] stan13 = pb1.SQL_Select(user, g, idurzadzenia, stan1, columnNames1);
                                int ile13 = zmr.varlong(stan13[0]);
                                int id22;
                                // Picks the larger maximum plus one, e.g. max(id)=7 and max(id2)=9
                                // give 10; with equal maxima, e.g. both 5, the else branch gives
                                // 6.
                                if (ile12 > ile13)
                                {
                                    id22 = ile12 + 1;
                                }
                                else
                                {
                                    id22 = ile13 + 1;
                                }

                                string stan2 = string.Format("Insert into [stanowiska](komp,WUSER,id2) Values('{0}','{1}','{2}')", zmr.ReplaceAmrykany(KomputerName), zmr.ReplaceAmrykany(systemlogin), id22);
                                pb1.WykonajIIN(user, g, idurzadzenia, stan2);
                                string stan3 = string.Format("select top 1 id from [Stanowiska] where komp='" + zmr.ReplaceAmrykany(KomputerName) + "' AND WUSER='" + zmr.ReplaceAmrykany(systemlogin) + "'");
                                try
                                {
                                    string[] columnNames2 = new[] {"id"};
                                    // A failure reading the new id is logged as SYS_Stanowisko_1
                                    // and a failure of the max queries or the insert as
                                    // SYS_Stanowisko_2, so the log shows which stage broke.
                                    return (pb1.SQL_Select(user, g, idurzadzenia, stan3, columnNames2))[0];
                                }
                                catch (Exception e13)
                                {
                                    pb1.dologuBłądIU(user,g, idurzadzenia, "Bład:SYS_Stanowisko_1" + e13.ToString());
                                    return "Błąd";
                                }
                            }
                            catch (Exception e12)
                            {
                                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_Stanowisko_2" + e12.ToString());
                                return "Błąd";
                            }

            }
        }
        
        /// <summary>
        /// Reads a Setup value with user_id=0 by name and answers "name=value";
        /// SYS_Setup_Progr_READ_bezzm runs the same query but returns the bare value.
        /// </summary>
        [WebMethod(CacheDuration = 10)]

        public string SYS_Setup_Progr_READ(string user, string g, string idurzadzenia, string NazwaZmiennej)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }

            string lwat = string.Format("select top 1 [Wartosc] from [Setup] where user_id=0 and [nazwa]='" + zmr.ReplaceAmrykany(NazwaZmiennej)+"'");
            try
            {
                string[] columnNames = new[] { "Wartosc" };
                string[] ltekscik2 = pb1.SQL_Select(user, g, idurzadzenia, lwat, columnNames);

                return (zmr.ReplaceAmrykany(NazwaZmiennej) + "=" + ltekscik2[0]);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Setup_Progr_READ" + e1.ToString());
                return zmr.ReplaceAmrykany(NazwaZmiennej) + "=Błąd";
            }
        }
        /// <summary>
        /// Lists active, unlocked users whose column named by pole is non-zero, plus Administrator,
        /// ordered by name; pole is spliced in as a column name after zmr.ReplaceAmrykany. Before
        /// listing it calls SYS_Wyloguj_prv for the caller and ignores its answer, so requesting
        /// the list also clears the caller's {pole}_z marker when that marker equals g.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja, string pole)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }
            SYS_Wyloguj_prv(user, g, idurzadzenia,pole);
            string listuserow = "";
           
            // The \r\n and spaces inside the literal are only whitespace in the SQL text;
            // 'Konwersja' and empty names are left out of the list.
            listuserow = string.Format("Select nazwisko_uzytkownika FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' \r\n                        and ACTIVE=-1 and LOCKED=0 and ({0}<>0 or nazwisko_uzytkownika='Administrator')  order by nazwisko_uzytkownika",zmr.ReplaceAmrykany(pole));
            try
            {
                string[] columnNames = new[] { "nazwisko_uzytkownika" };
                // SQL_Select_ciag_PZ_pusta returns one string for the name column, and its result
                // is passed to the caller unchanged.
                return pb1.SQL_Select_ciag_PZ_pusta(user,g, idurzadzenia,  listuserow, columnNames);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_ListaUserow" + e1.ToString());
                return "Błąd";
            }

        }
        
        /// <summary>
        /// After the caller check, it also requires pb1.NIPg to equal the current SYS_NIP answer;
        /// the trailing dot in "brak autoryzacji." marks that second refusal. Users are kept when
        /// SymbolOddzialu is empty, NULL or equal to Lokalizacja and WebTylko is not -1;
        /// Administrator is included whenever active and unlocked.
        /// </summary>
        [WebMethod]
        public string SYS_ListaUserow2(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }
            if (!pb1.NIPg.Equals(SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }
            
            string listuserow = "";
           
            // NULL SymbolOddzialu needs its own IS NULL test, because comparing NULL with '' or
            // with a value is never true in SQL.
            listuserow = string.Format("Select nazwisko_uzytkownika  FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' \r\n                and ACTIVE=-1 and LOCKED=0 and (((SymbolOddzialu='' or SymbolOddzialu is null or SymbolOddzialu='" + zmr.ReplaceAmrykany(Lokalizacja)+"') and WebTylko<>-1)  or nazwisko_uzytkownika='Administrator') order by nazwisko_uzytkownika");
            try
            {
                string[] columnNames = new[] { "nazwisko_uzytkownika" };
                return pb1.SQL_Select_ciag_PZ_pusta(user,g, idurzadzenia,  listuserow, columnNames);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:eWydawka_ListaUserow" + e1.ToString());
                return "Błąd";
            }

        }

        /// <summary>
        /// First login step: checks that user and Password match an active, unlocked user in the
        /// column named by pole, then hands the query result to SYS_CzyLogowanieOk_prv3 as odp,
        /// passing idurzadzenia also as stanowisko. The answer is therefore prv3's: "ok:" with a
        /// marker on success, or one of its error texts.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk_prv(string user, string g, string idurzadzenia, string Password, string pole)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_CzyLogowanieOk_prv"))
            {
                return "brak autoryzacji";
            }
            if (!pb1.NIPg.Equals(SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }
            
            // NazwaPola escapes ']' so pole stays inside the [..] identifier; that column is both
            // compared with the password text and required to be non-zero unless the user is
            // Administrator.
            string logowanieok = string.Format("Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and [{2}]='{1}' AND nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 and LOCKED=0 and ([{2}]<>0 or nazwisko_uzytkownika='Administrator')", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), NazwaPola(pole));
            try 
            {
                string[] columnNames = new[] { "ok" };
                string[] ltekscik2 = pb1.SQL_Select(user, g, idurzadzenia, logowanieok, columnNames);
                // If SQL_Select yields no element, [0] throws and the caller gets "Błąd"; if it
                // yields an empty string, prv3 answers "błędne hasło lub użytkownik".
                return SYS_CzyLogowanieOk_prv3(user, g, idurzadzenia, idurzadzenia, Password, pole, ltekscik2[0]);
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_CzyLogowanieOk" + e1.ToString());
                return ("Błąd");
            }


            }
        
        /// <summary>
        /// Returns the UTF-8 bytes of the text as Base64, e.g. "ab" becomes "YWI="; a null argument
        /// makes GetBytes throw ArgumentNullException.
        /// </summary>
        [WebMethod]
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        /// <summary>
        /// Inverse of Base64Encode; input that is not valid Base64 makes FromBase64String throw
        /// FormatException, which SYS_CzyLogowanieOk_prv3 turns into "Błąd" through its outer
        /// catch.
        /// </summary>
        [WebMethod]
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Makes pole usable inside [ ] by doubling each ']', e.g. "a]b" becomes "a]]b", and maps
        /// null to an empty name. Only SYS_CzyLogowanieOk_prv uses it; the other methods put pole
        /// into SQL through zmr.ReplaceAmrykany without brackets.
        /// </summary>
        private static string NazwaPola(string pole)
        {
            return (pole ?? "").Replace("]", "]]");
        }

        /// <summary>
        /// Makes the same caller and NIPg checks as SYS_ListaUserow2, then calls
        /// SYS_CzyLogowanieOk_prv3 with the odp the caller supplied, so no password query runs in
        /// this method and prv3 goes past its odp test only when odp is "ok".
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk_prv2(string user, string g, string idurzadzenia, string stanowisko, string Password, string pole, string odp)
        {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, "SYS_ListaUserow"))
            {
                return "brak autoryzacji";
            }

            if (!pb1.NIPg.Equals(SYS_NIP(user, g, idurzadzenia)))
            {
                return "brak autoryzacji.";
            }
            return SYS_CzyLogowanieOk_prv3(user, g, idurzadzenia, stanowisko, Password, pole, odp);

        }
        
        /// <summary>
        /// Final login step: given odp "ok", it reads an encoded text from SETUP, checks a date and
        /// a per-pole entry in it, then tries to claim the user's {pole}_z column with a marker
        /// built from g, pole and idurzadzenia. On success it answers "ok:" plus the marker without
        /// its g prefix, otherwise one of the error texts below. Apart from the empty-g test it
        /// makes no caller check of its own; the prv and prv2 entry points make those checks before
        /// calling it.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk_prv3(string user, string g, string idurzadzenia, string stanowisko, string Password, string pole, string odp)
        {
            try
            {
                // An empty g answers "błędny token" before any query; a null g throws on Equals
                // and the catch answers "Błąd".
                if (g.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2):błędny token");
                    return "błędny token";
                }

                // Any odp other than exactly "ok", compared case-sensitively, skips to "błędne
                // hasło lub użytkownik" at the end.
                if (odp.Equals("ok"))
                {
                    // Counts the other active, unlocked users who currently hold a non-empty
                    // {pole}_z marker.
                    string logowanieok = string.Format("Select count(*) as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika<>'{0}' AND nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 and LOCKED=0 and ({1}<>0 or nazwisko_uzytkownika='Administrator') and {1}_z<>'' ",zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(pole));
                    string[] columnNames = new[] { "ok"};
                    string[] ltekscik2 = pb1.SQL_SelectSilent(user, g, idurzadzenia, logowanieok, columnNames);
                    int ankieta1 = zmr.varlong(ltekscik2[0]);
                    string linie="";
                    // string.Format here has an argument but no placeholder, so the query always
                    // reads the SETUP row 'ilosc1'; its value names two further SETUP rows.
                    string pole23 = string.Format("Select top 1 wartosc as ok FROM [setup] where nazwa='ilosc1'", zmr.ReplaceAmrykany(pole));
                    string[] columnNames23 = new[] { "ok" };
                    string ltekscik223 = pb1.SQL_SelectSilent(user, g, idurzadzenia, pole23, columnNames23)[0];

                    // The row named by that value with 'i' appended is read first and the row with
                    // the plain name second, and their texts are joined in that order, e.g. a
                    // value "X" reads "Xi" and then "X".
                    string logowanieok2 = string.Format("Select top 1 wartosc as ok FROM [setup] where nazwa='{0}i'", ltekscik223);
                    string[] columnNames2 = new[] { "ok" };
                    string[] ltekscik2Dod2 = pb1.SQL_SelectSilent(user, g, idurzadzenia, logowanieok2, columnNames2);
                    linie += ltekscik2Dod2[0];
                    string logowanieok223 = string.Format("Select top 1 wartosc as ok FROM [setup] where nazwa='{0}'", ltekscik223);
                    string[] columnNames223 = new[] { "ok" };
                    string[] ltekscik223Dod223 = pb1.SQL_SelectSilent(user, g, idurzadzenia, logowanieok223, columnNames223);
                    linie += ltekscik223Dod223[0];
                    // Trim runs first, then line breaks, spaces and NUL characters are removed, so
                    // the joined text forms one unbroken Base64 string before decoding.
                    linie = linie.Trim().Replace("\r\n", "").Replace("\n", "").Replace("\r", "").Replace(" ", "").Replace("\0", "");
                    linie = Base64Decode(linie);
                    // After decoding, '#' separates parts; the first part must be a date written
                    // as year-month-day with '-' between, e.g. "Y-M-D#abc;5" has parts "Y-M-D" and
                    // "abc;5".
                    string[] i1 = linie.Split('#');

                    int ileuzyt = 0;
                    string[] idd = i1[0].Split('-');
                    // new DateTime throws for an impossible date, and fewer than three '-' fields
                    // make indexing throw; either reaches the outer catch as "Błąd". When the date
                    // is not later than now the search below is skipped and ileuzyt stays 0.
                    if ((new DateTime(zmr.varlong(idd[0]), zmr.varlong(idd[1]), zmr.varlong(idd[2])))>DateTime.Now)
                    {
                        // Looks for the part whose text before ';' equals pole ignoring case and
                        // reads the number after ';', e.g. pole "ABC" and part "abc;5" give
                        // ileuzyt 5; an exception inside this loop answers "Błąd dec" at once.
                        for (int i2 = 0; (i2 < i1.Count()); i2++)
                        {
                            try
                            {
                                string[] iddp = i1[i2].Split(';');

                                if (iddp[0].ToLower().Equals(pole.ToLower()))
                                {
                                    ileuzyt = zmr.varlong(iddp[1]);
                                    break;
                                }
                            }
                            catch
                            {
                                return "Błąd dec";
                            }
                        }


                    }

                        int ileuzytd = 0;
                        // The marker starts as g, '-', pole, '.', idurzadzenia, e.g. g "12", pole
                        // "p" and device "3" give "12-p.3".
                        string linik = (g + "-" + pole + "." + Convert.ToString(idurzadzenia));
                        // Adds zmr.varlong of each single character; characters on which varlong
                        // throws are skipped by the empty catch, so for "12-p.3" the digits add
                        // 1+2+3 and the other characters whatever varlong returns for them.
                        for (int i2 = 0; (i2 < linik.Length); i2++)
                        {
                            try
                            {
                                ileuzytd = ileuzytd + zmr.varlong(Convert.ToString(linik.Substring(i2, 1)));
                            }
                            catch
                            {
                            }
                        }

                        // The sum is appended after another dot, giving for example "12-p.3.6"
                        // when only the digits counted.
                        linik = linik + "." + ileuzytd;

                        // Claims the column only when it is NULL, empty or already holds the same
                        // marker, so the same g, pole and device can log in again while a
                        // different marker blocks the login; {pole}_z_dta records when the claim
                        // was made.
                        string logowanieok4 = string.Format("update t set {2}_z='{1}',{2}_z_dta=getdate() from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}' and ({2}_z is null or {2}_z='' or {2}_z='{1}') AND nazwisko_uzytkownika<>'' and nazwisko_uzytkownika<>'Konwersja' and ACTIVE=-1 and LOCKED=0 and ({2}<>0 or nazwisko_uzytkownika='Administrator') ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(linik),zmr.ReplaceAmrykany(pole));
                        // WykonajUPDLngSilent returns a count compared with zero; one or more
                        // updated rows means the claim succeeded.
                        if (pb1.WykonajUPDLngSilent(user, g, idurzadzenia, logowanieok4) > 0)
                        {
                            // The returned marker drops the g prefix, e.g. "ok:-p.3.6" for the
                            // example above.
                            linik="-" + pole + "." + Convert.ToString(idurzadzenia);
                            linik = linik + "." + ileuzytd;
                            return "ok:" + linik;
                        }

                    // Reached when no row was updated: the user did not meet the active and
                    // unlocked conditions, or a different marker holds the column.
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2):błąd zapisu logowania lub login zajęty");
                    return "błąd zapisu logowania lub login zajęty";
                }
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2):błędne hasło lub użytkownik");
                return "błędne hasło lub użytkownik";
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk(2)" + e1.ToString());
                return ("Błąd");
            }
            }
            /// <summary>
            /// Uses pb1.IsTokenOkIU rather than IsTokenOkIUbt. Clears {pole}_z and stamps
            /// {pole}_w_dta for the user only where the stored marker is exactly equal to g.
            /// </summary>
            [WebMethod]
            public string SYS_Wyloguj_prv(string user, string g, string idurzadzenia, string pole)
            {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                return "Błąd";
            }
                    try
                    {
                        string logowanieok5 = string.Format("update t set {2}_z='',{2}_w_dta=getdate() from [UZYTKOWNICY] as t where nazwisko_uzytkownika='{0}' and {2}_z='{1}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(g), zmr.ReplaceAmrykany(pole));
                        int wynik = pb1.WykonajUPDLng(user, g, idurzadzenia, logowanieok5);
                        // More than zero rows gives "ok"; the code maps -2 from WykonajUPDLng to
                        // "brak" and any other value, 0 included, to "Błąd".
                        if (wynik > 0)
                            {
                            return "ok";
                            }else if (wynik == -2)
                            {
                            return "brak";

                        }else
                        {
                            return "Błąd";
                                }
                    }
                    catch (Exception e1)
                    {
                        pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_Wyloguj_prv" + e1.ToString());
                        // Unlike most methods, the exception text itself is returned to the caller
                        // after "Błąd:".
                        return "Błąd:"+e1.ToString();
                    }
            }
            /// <summary>
            /// Checks a user's password against the column named by zm, with Password spliced in
            /// unquoted, so SQL compares it as a number or expression. A user_id above zero leads
            /// to a lookup in [__log] for that login_id with DBasename equal to pb1.k1.Baza, also
            /// unquoted, and the answer is that query's first value, the literal 'ok' when a row
            /// matches.
            /// </summary>
            [WebMethod]
            public string Wew_SYS_CzyLogowanieOk(string user, string g, string idurzadzenia, string stanowisko, string Password, string zm)
            {
            if (!pb1.IsTokenOkIUbt(user, g, idurzadzenia, ""))
            {
                return "Błąd";
            }

            string logowanieok = string.Format("Select top 1 user_id as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and {2}={1} ", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(Password), zmr.ReplaceAmrykany(zm));
            try
            {
                    string[] columnNames = new[] { "ok" };
                    string[] ltekscik2 = pb1.SQL_Select(user, g, idurzadzenia, logowanieok, columnNames);
                    // zmr.varlong turns the user_id text into an int; a non-positive id goes to
                    // the log line below and answers "Błąd".
                    int ilemasz = zmr.varlong(ltekscik2[0]);
                    if (ilemasz > 0)
                    {
                        string logowanieok2 = string.Format("Select top 1 'ok' as ok FROM [__log] where login_id='{0}' and DBasename={1}", ilemasz.ToString(), pb1.k1.Baza);
                        string[] columnNames2 = new[] { "ok" };
                        try
                        {
                            return pb1.SQL_Select(user, g, idurzadzenia, logowanieok2, columnNames2)[0];
                        }
                        catch (Exception e1)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:SYS_CzyLogowanieOk" + e1.ToString());
                            return ("Błąd");
                        }

                    }

                        pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_CzyLogowanieOk:user:" + ilemasz.ToString());
                        return "Błąd";

            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Błąd:SYS_CzyLogowanieOk" + e1.ToString());
                return ("Błąd");
            }


        }
        /// <summary>
        /// Maps a Grupa_w_Zam name to id_grprod in s_grupy_produkcyjne with no caller check; empty,
        /// missing and failed lookups all answer "0".
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_GrProdID(string user, string g, string idurzadzenia, string ss)
        {
            // An empty device id is replaced by "0" before it goes to logging and to pb1, as in
            // the other lookup methods below.
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user,g, idurzadzenia,  "SYS_GrProdID:" + ss);
            string SelectStringSQL;

            SelectStringSQL = string.Format("Select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(ss) + "'");
            try
            {
                string[] columnNames = new[] { "id_grprod" };
                string stanowisko = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                
                pb1.dologuIU(user,g, idurzadzenia,  "SYS_GrProdID:" + stanowisko);
                
                if (stanowisko.Equals(""))
                {
                    stanowisko = "0";
                }
                return stanowisko;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_GrProdID:" + e1.ToString());
                return "0";
            }

        }

        /// <summary>
        /// Reverse of SYS_GrProdID, mapping id_grprod to Grupa_w_Zam; an empty or missing name and
        /// any exception answer "0".
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_IDGrProd(string user, string g, string idurzadzenia, string gid)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user,g, idurzadzenia,  "SYS_IDGrProd:" + gid);
            string SelectStringSQL;

            SelectStringSQL = string.Format("Select top 1 Grupa_w_Zam from s_grupy_produkcyjne where id_grprod='" + zmr.ReplaceAmrykany(gid) + "'");
            try
            {
                string[] columnNames = new[] { "Grupa_w_Zam" };
                string stanowisko = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                
                pb1.dologuIU(user,g, idurzadzenia,  "SYS_IDGrProd:" + stanowisko);
                
                if (stanowisko.Equals(""))
                {
                    stanowisko = "0";
                }
                return stanowisko;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_IDGrProd:" + e1.ToString());
                return "0";
            }

        }

        /// <summary>
        /// Reads id_grprod of the produkty row with the given prod_id, quoted as text in the query;
        /// "0" stands for not found or failure.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_ProdGrProdID(string user, string g, string idurzadzenia, string pid)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia= "0";
            }

            pb1.dologuIU(user,g, idurzadzenia,  "SYS_ProdGrProdID:pid:" + pid);
            string SelectStringSQL;

            SelectStringSQL = string.Format("Select top 1 id_grprod from produkty where prod_id='" + zmr.ReplaceAmrykany(pid) + "'");
            try
            {
                string[] columnNames = new[] { "id_grprod" };
                string stanowisko = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                
                pb1.dologuIU(user,g, idurzadzenia,  "SYS_ProdGrProdID:" + stanowisko);
                
                if (stanowisko.Equals(""))
                {
                    stanowisko = "0";
                }
                return stanowisko;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_ProdGrProdID:" + e1.ToString());
                return "0";
            }

        }

        /// <summary>
        /// Maps a S_zamowienia_rodzaje name to ID_RODZAJU_ZAM, "0" when not found or on failure;
        /// SYS_WAR_swia runs the same lookup to build a filter.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_RodZamID(string user, string g, string idurzadzenia, string ss)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user,g, idurzadzenia,  "SYS_RodZamID:" + ss);
            string SelectStringSQL;

            SelectStringSQL = string.Format("Select top 1 ID_RODZAJU_ZAM from S_zamowienia_rodzaje where nazwa='" + zmr.ReplaceAmrykany(ss) + "'");
            try
            {
                string[] columnNames = new[] { "ID_RODZAJU_ZAM" };
                string stanowisko = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                
                pb1.dologuIU(user,g, idurzadzenia,  "ID_RODZAJU_ZAM:" + stanowisko);
                
                if (stanowisko.Equals(""))
                {
                    stanowisko = "0";
                }
                return stanowisko;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_RodZamID:" + e1.ToString());
                return "0";
            }

        }

        /// <summary>
        /// Maps a s_magazyny name to mag_id, "0" when not found or on failure; the first log line
        /// records the device id rather than ss.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_MagID(string user, string g, string idurzadzenia, string ss)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";

            }

            pb1.dologuIU(user,g, idurzadzenia,  "SYS_MagID:" + idurzadzenia);
            string SelectStringSQL;

            SelectStringSQL = string.Format("Select top 1 mag_id from s_magazyny where nazwa='" + zmr.ReplaceAmrykany(ss) + "'");
            try
            {
                string[] columnNames = new[] { "mag_id" };
                string stanowisko = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                
                pb1.dologuIU(user,g, idurzadzenia,  "SYS_MagID:" + stanowisko);
                
                if (stanowisko.Equals(""))
                {
                    stanowisko = "0";
                }
                return stanowisko;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_MagID:" + e1.ToString());
                return "0";
            }

        }

        /// <summary>
        /// Finds prod_id by a code column whose name comes from pb1.Pskr(), among PRODUKTY rows
        /// with non-empty prod_kod. The SQL_Select call sits outside the try, so an exception from
        /// it reaches the caller as a SOAP fault; only the indexing is guarded, and a miss leaves
        /// the "0" default.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_PID(string user, string g, string idurzadzenia, string prod_skrot)
        {
            string stanowisko = "0";
            string SelectStringSQL;

            // The verbatim literal starts with a line break and spaces, which SQL ignores; {0} is
            // filled with the code after the column name from pb1.Pskr() has been concatenated in.
            SelectStringSQL = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_kod<>'' and " + pb1.Pskr() + "='{0}'", zmr.ReplaceAmrykany(prod_skrot));
            string[] columnNames = new[] { "prod_id" };
            string[] stanowiska = pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames);
            try
            {
                pb1.dologuIU(user,g, idurzadzenia,  "SYS_PID:" + stanowiska[0]);
                
                stanowisko = stanowiska[0];
            }
            catch
            {
                pb1.dologuIU(user,g, idurzadzenia,  "Bład SYS_PID:odczytu pid");
            }

            if (stanowisko.Equals(""))
            {
                stanowisko = "0";
            }
            return stanowisko;
        }

        /// <summary>
        /// Maps a kontrahenci konh_naz_skrot to konh_id: "0" when not found or empty and "-1" on an
        /// exception, so unlike the other lookups a failure differs from a miss.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_KID(string user, string g, string idurzadzenia, string konh_naz_skrot)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user,g, idurzadzenia,  "SYS_KID:" + idurzadzenia);
            string SelectStringSQL;

            SelectStringSQL = string.Format("Select top 1 konh_id from kontrahenci where konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot) + "'");
            try
            {
                string[] columnNames = new[] { "konh_id" };
                string stanowisko = (pb1.SQL_Select(user,g, idurzadzenia,  SelectStringSQL, columnNames))[0];
                
                pb1.dologuIU(user,g, idurzadzenia,  "SYS_KID:" + stanowisko);
                
                if (stanowisko.Equals(""))
                {
                    stanowisko = "0";
                }

                return stanowisko;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,  "Bład:SYS_KID:" + e1.ToString());
                return "-1";
            }

        }

        /// <summary>
        /// Returns one otwarty_*_do value from KONTRAHENCI_Parametry for the kontrahent with short
        /// name sklep_skrot, choosing the column by the weekday of dzień, or "" on an exception.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_OTWARTEDO(string user, string g, string idurzadzenia, DateTime dzień, string sklep_skrot)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user, g, idurzadzenia, "SYS_OTWARTEDO:" + idurzadzenia);

            try
            {
                string SelectStringSQL = "select top 1 ";
                // zmr.dzieńTyg(dzień) is compared with "n" and "so", which choose otwarty_nie_do
                // and otwarty_sob_do; every other result chooses otwarty_tyd_do. It is called
                // twice with the same date.
                if (zmr.dzieńTyg(dzień).Equals("n"))
                {
                    SelectStringSQL += "otwarty_nie_do";
                }
                else if (zmr.dzieńTyg(dzień).Equals("so"))
                {
                    SelectStringSQL += "otwarty_sob_do";
                }
                else
                {
                    SelectStringSQL += "otwarty_tyd_do";
                }

                SelectStringSQL += " as godzdo FROM KONTRAHENCI_Parametry AS kpz ";
                // isnull(...,0) makes an unknown short name search for konh_id 0 instead of NULL,
                // which would match nothing.
                SelectStringSQL += " where konh_id = isnull((select top 1 konh_id from kontrahenci as k where k.konh_naz_skrot = '" + zmr.ReplaceAmrykany(sklep_skrot) + "'),0)";

                string[] columnNames = new[] { "godzdo" };
                // SQL_SelectStr gets two extra empty strings whose effect is decided inside pb1;
                // its result is returned unchanged.
                string Comp8 = pb1.SQL_SelectStr(user, g, idurzadzenia, SelectStringSQL, columnNames,"","");
                return Comp8;
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_OTWARTEDO:" + e1.ToString());
                return "";
            }
        }

        /// <summary>
        /// Returns the WarunekZapytanie text stored for a S_zamowienia_rodzaje name, or "" when it
        /// is empty, missing or the lookup fails; the inner catch handles query errors and the
        /// outer one anything else, both only logging.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_WAR_swiąASO(string user, string g, string idurzadzenia, string nazwa)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swiąASO:" + idurzadzenia);
            string wart = "";

            try
            {
                string SelectStringSQL = string.Format("Select top 1 WarunekZapytanie from S_zamowienia_rodzaje where nazwa='" + zmr.ReplaceAmrykany(nazwa) + "'");

                try
                {
                    string[] columnNames = new[] { "WarunekZapytanie" };
                    string stanowisko = (pb1.SQL_Select(user, g, idurzadzenia, SelectStringSQL, columnNames))[0];
                    pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swiąASO:" + stanowisko);

                    if (!stanowisko.Equals("")) 
                    {
                        wart = stanowisko;

                    }
                }
                catch (Exception e1)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_WAR_swiąASO:" + e1.ToString());
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_WAR_swiąASO:" + e1.ToString());

            }
            return wart;
        }

        /// <summary>
        /// Builds a SQL condition fragment " and &lt;Pole&gt; = &lt;id&gt;" from the id of a
        /// S_zamowienia_rodzaje name, e.g. Pole "z.r" and id 4 give " and z.r = 4", and an unknown
        /// name gives " and z.r = 0". An empty rodzajzam or a failed lookup yields "", so the
        /// caller adds no condition; Pole is inserted as given.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_WAR_swia(string user, string g, string idurzadzenia, string Pole,string rodzajzam)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swia:" + idurzadzenia);
            string wart = "";

            try
            {
                if (!rodzajzam.Equals(""))
                {
                    string SelectStringSQL;
                    SelectStringSQL = string.Format("Select top 1 ID_RODZAJU_ZAM from S_zamowienia_rodzaje where nazwa='" + zmr.ReplaceAmrykany(rodzajzam) + "'");

                    try
                    {
                        string[] columnNames = new[] { "ID_RODZAJU_ZAM" };
                        string stanowisko = (pb1.SQL_Select(user, g, idurzadzenia, SelectStringSQL, columnNames))[0];
                        pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_swia:" + stanowisko);

                        if (stanowisko.Equals(""))
                        {
                            stanowisko = "0";
                        }
                        wart = " and " + Pole + " = " + stanowisko;
                    }
                    catch (Exception e1)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_WAR_swia:" + e1.ToString());
                    }
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_WAR_swia:" + e1.ToString());

            }
            return wart;
        }

        /// <summary>
        /// Same fragment scheme for s_grupy_produkcyjne: an empty grupaPr gives "", other names
        /// their id_grprod or 0.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_WAR_grpr(string user, string g, string idurzadzenia, string Pole, string grupaPr)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_grpr:" + idurzadzenia);
            string wart = "";

            try
            {
                if (!grupaPr.Equals(""))
                {
                    // "[pozostałe]" in any letter case is handled without a query and gives " and
                    // <Pole> =0", the same id an unknown name gets below.
                    if (grupaPr.ToLower().Equals("[pozostałe]"))
                    {
                        wart = " and " + Pole + " =0";

                    }
                    else
                    {
                        string SelectStringSQL;

                        SelectStringSQL = string.Format("Select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='" + zmr.ReplaceAmrykany(grupaPr) + "'");

                        try
                        {
                            string[] columnNames = new[] { "id_grprod" };
                            string stanowisko = (pb1.SQL_Select(user, g, idurzadzenia, SelectStringSQL, columnNames))[0];
                            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_grpr:" + stanowisko);

                            if (stanowisko.Equals(""))
                            {
                                stanowisko = "0";
                            }
                            wart = " and " + Pole + " = " + stanowisko;
                        }
                        catch (Exception e1)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_WAR_grpr:" + e1.ToString());
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SYS_WAR_grpr:" + e1.ToString());

            }
            return wart;
        }

        /// <summary>
        /// Builds " and &lt;grupaASOIDs&gt; = '&lt;grupaASO&gt;'" from both arguments as passed,
        /// with no zmr.ReplaceAmrykany and no query, e.g. "g.id" and "A1" give " and g.id = 'A1'";
        /// an empty grupaASO gives "". Unlike the other WAR methods the value is put in quotes.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_WAR_grASO(string user, string g, string idurzadzenia, string grupaASOIDs, string grupaASO)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user, g, idurzadzenia, "SYS_WAR_grASO:" + idurzadzenia);
            string wart = "";
            if (!grupaASO.Equals(""))
            {
                wart = " and " + grupaASOIDs + " = '" + grupaASO + "'";
            }
            return wart;
        }

        /// <summary>
        /// Returns the user_id of the [uzytkownicy] row named like the caller's user; when that
        /// comes back empty and sklep_skrot is given, the countt from
        /// [Kontrahenci_kasyekspedientki] is used instead, and "-1" stands for not found or
        /// failure.
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_userID(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            if (idurzadzenia.Equals(""))
            {
                idurzadzenia = "0";
            }

            pb1.dologuIU(user, g, idurzadzenia, "SYS_userID:" + idurzadzenia);
            string jakijest = "-1";
            string SelectStringSQL;
            SelectStringSQL = string.Format(@"
                        select top 1 user_id from uzytkownicy where nazwisko_uzytkownika='{0}'", zmr.ReplaceAmrykany(user));

            string[] columnNames = new[] { "user_id" };
            // This SQL_Select is outside the try, so its exceptions are not turned into "-1".
            string[] stanowiska = pb1.SQL_Select(user, g, idurzadzenia, SelectStringSQL, columnNames);
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "SYS_userID:user_id:" + stanowiska[0]);

                jakijest = stanowiska[0];
            }
            catch
            {
                // Setting "-1" here rather than "" also skips the second lookup below, which runs
                // only for an empty result.
                jakijest = "-1";
                pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu SYS_userID:user_id");
            }

            if (jakijest.Equals("") && (!sklep_skrot.Equals("")))
            {
                string SelectStringSQLeks;
                // Matches rows whose NazwiskoIImie equals user and whose konh_id belongs to an
                // active kontrahent (konh_activ<>0) whose konh_platnik_kto equals the
                // konh_naz_skrot of the sklep_skrot kontrahent.
                SelectStringSQLeks = string.Format(@"Select top 1 countt as user_id FROM [Kontrahenci_kasyekspedientki] where 
                                konh_id in (Select kf.KONH_ID from KONTRAHENCI as kf inner join KONTRAHENCI as sk on kf.konh_platnik_kto=sk.konh_naz_skrot where kf.konh_activ<>0 and sk.KONH_NAZ_SKROT = '{1}')
                                and  NazwiskoIImie='{0}'", zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(sklep_skrot));

                string[] columnNaseks = new[] { "user_id" };
                string[] stanowiskaeks = pb1.SQL_Select(user, g, idurzadzenia, SelectStringSQLeks, columnNaseks);
                try
                {
                pb1.dologuIU(user, g, idurzadzenia, "SYS_userID:eks:user_id:" + stanowiskaeks[0]);

                jakijest = stanowiskaeks[0];
                }
                catch
                {
                    jakijest = "-1";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu SYS_userID:eks:user_id");
                }

            }

            // Both lookups can leave an empty string; it is turned into "-1" so callers see one
            // not-found value.
            if (jakijest.Equals(""))
            {
                jakijest = "-1";
            }
            return jakijest;
        }

        /// <summary>
        /// Reads KartotekaKH of the [KONTRAHENCI] row with short name konh_skrot through
        /// SQL_SelectStr_pusta and returns it unchanged; it makes no caller check, and any
        /// exception gives "Błąd".
        /// </summary>
        [WebMethod(CacheDuration = 10)]
        public string SYS_katoteka_kontrahenta(string user, string g, string idurzadzenia, string konh_skrot)
        {
            try
            {
                string SelectStringSQL = string.Format("SELECT TOP 1 KartotekaKH from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'", zmr.ReplaceAmrykany(konh_skrot));

                string[] columnNames = new[] { "KartotekaKH" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, SelectStringSQL, columnNames, "", "");

            }
            catch (Exception e1)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądZamowienia_Lista_Dta:" + e1.ToString());
                return "Błąd";

            }
        }

    }
}
