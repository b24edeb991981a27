/*
 * Wraps one SQL Server connection, built from the Konfiguracja settings in k1, and offers helpers
 * that run SQL text and return the result as strings, string arrays, row counts or a byte array,
 * writing trace logs along the way. The constructor opens the connection and reads the program
 * version and the W:NIP setup value. Those values, together with WersjaMWS, the module label and
 * the database name, then appear in log headers and log file names. Each query helper closes and
 * reopens the shared connection before its command and closes it afterwards. Failures mostly come
 * back as marker values or exception text rather than as thrown exceptions. All logging goes
 * through dologuIU, which writes only when k1.Debug is non-empty and swallows its own errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Net.Mail;
using System.IO;
using System.Security.Cryptography;


namespace solmevel
{
    public class Polaczenie_Baza
    {
        /// <summary>
        /// Holds the W:NIP value from the setup table, read once by the constructor. It becomes
        /// part of log file names and headers. If that read throws, it holds an error text instead.
        /// </summary>
        public string NIP="";
        /// <summary>
        /// Set by IsTokenOkIUbt to the first dash-separated part of g once the token has at least
        /// four parts. It keeps its previous value when that check fails.
        /// </summary>
        public string NIPg="";
        /// <summary>
        /// Version text built from the first row of nieruszac. It keeps the default error text if
        /// that table cannot be read, and it is included in log and error-report texts.
        /// </summary>
        public string WersjaPr="";
        /// <summary>
        /// The MiesiacProgramu column from the same row. It goes into log file names and headers,
        /// so an empty value only shortens them.
        /// </summary>
        public string WersjaMPr = "";
        /// <summary>
        /// Fixed version label of this service, written into log headers and log file names.
        /// </summary>
        public string WersjaMWS=/*WERSJAWS*/"2409";

        /// <summary>
        /// Settings holder. Its Server, Baza, Login and Haslo form the connection string, Debug
        /// switches logging on or off, and Pskr and S_partie are handed out as they stand.
        /// </summary>
        public Konfiguracja k1 = new Konfiguracja();
        /// <summary>
        /// Module label given to the constructor. It is put in front of the procedure name in each
        /// log entry.
        /// </summary>
        public string moduł = "";
        /// <summary>
        /// The one connection every helper shares. Helpers close and reopen it around each command,
        /// so it is normally closed between calls.
        /// </summary>
        private SqlConnection polonczenie;
        /// <summary>
        /// Used only by Gg_, which turns single characters and the device id into numbers through
        /// varlong.
        /// </summary>
        Proste zmr = new Proste();


        /// <summary>
        /// polaczenie ze źródłem danych nieobsługiwane kasy i terminale
        /// </summary>
        /// <param name="aaa"></param>
        /// <param name="kindOf"></param>
        public Polaczenie_Baza(string aaa, string kindOf, string mod)
        {
            moduł = mod;

            string sklad = "";

            try
            {
                // These defaults stay in place when the reads below fail, so logs show an error
                // text instead of an empty version.
                WersjaPr = "błąd odczytu wersji";
                WersjaMPr = "";
                NIP = "";

                // Ustaw is called before Server, Baza, Login and Haslo are read from k1 into the
                // connection string below.
                k1.Ustaw();
                sklad = String.Format("server={0};database={1};User ID={2};Password={3}", k1.Server, k1.Baza, k1.Login, k1.Haslo);
                polonczenie = new SqlConnection(sklad);
                // Close on a connection that is not open is allowed. Each Close/Open pair in this
                // class gives the next command a freshly opened connection. That also drops any
                // reader an earlier command left open, since a connection without MARS allows only
                // one open reader at a time.
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand("select top 1 * from nieruszac", polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                // Only the first row is used, because the loop breaks after one pass. With no
                // rows, WersjaPr keeps its error text and WersjaMPr stays empty.
                while (dataReader.Read())
                {
                    // The fields are joined in this order, e.g. values 5, 12, 3, 7, 04 and 1 give
                    // 5.MSSQL.12.3 z dnia 7.04.1.
                    WersjaPr = dataReader["NumerWersji"].ToString() + ".MSSQL." + dataReader["NumerKompilacji"].ToString() + "." + dataReader["NumerPodWersji"].ToString() + " z dnia " + dataReader["Numer_ZDNIA"].ToString() + "." + dataReader["MiesiacProgramu"].ToString() + "." + dataReader["NumerPodWersjiDOD"].ToString();
                    WersjaMPr = dataReader["MiesiacProgramu"].ToString() ;
                    break;
                }
                polonczenie.Close();
                polonczenie.Open();
                // The NIP read has its own try, so a failure there keeps the version already read
                // and still lets the connection be logged. NIP then carries an error text into the
                // log file names.
                try
                {
                    SqlCommand zapytanie6 = new SqlCommand("select top 1 wartosc from setup where nazwa='W:NIP'", polonczenie);
                    dataReader = zapytanie6.ExecuteReader();
                    while (dataReader.Read())
                    {
                        NIP = dataReader["wartosc"].ToString();
                        break;
                    }
                }
                catch
                {
                    NIP = "błąd odczytu nip";
                }
                // The server, database and login are logged, but the password is not.
                dologuIU("", "", "", "Połączenie:" + moduł + ":" + k1.Server + "." + k1.Baza + "." + k1.Login + ",NIP:" + NIP);
                polonczenie.Close();
                // The constructor finishes with the connection open. The first helper call closes
                // and reopens it anyway.
                polonczenie.Open();
            }
            catch (Exception e)
            {
                // Any earlier failure is logged together with the connection details, again
                // without the password, and the connection is closed.
                string wynik = e.ToString();
                dologuIU("","","","BŁĄD:Polaczenie_Baza:" + wynik + ":" + String.Format("server={0};database={1};User ID={2}", k1.Server, k1.Baza, k1.Login));
                polonczenie.Close();
            }

        }
        /// <summary>
        /// Forwards with an empty procedure. The longer overload looks up its caller one frame up,
        /// which here is this overload itself, so entries made through it carry the name dologuIU
        /// unless the JIT inlines the call.
        /// </summary>
        public void dologuIU(string user,string g,string idurzadzenia,string s)
        {
            dologuIU(user, g, idurzadzenia, s , "");
        }
        /// <summary>
        /// Writes one log entry when k1.Debug is non-empty. When Debug is jeden, all entries go
        /// into one shared file per day. Otherwise the file is split by day, user, versions, NIP,
        /// database and device id. An exception while writing is recorded in blad.log, and if that
        /// also fails it is ignored, so logging does not throw to callers.
        /// </summary>
        public void dologuIU(string user, string g, string idurzadzenia, string s,string procedura)
        {
            try
            {
                // StackFrame(1) is the method that called this overload. An empty procedura
                // becomes that name. A given one gets it appended, e.g. X called from Sql_Update
                // gives X.Sql_Update, and equal names are not doubled. The stack walk runs before
                // the Debug check, so it costs time even when logging is off.
                if (procedura.Equals("")) procedura = new StackFrame(1, true).GetMethod().Name;
                else
                {
                    string proceduraX = new StackFrame(1, true).GetMethod().Name;
                    if (!proceduraX.Equals(procedura)) procedura += "." + proceduraX;
                }
                if (k1.Debug.Equals("")) return;


                // Files go into the Logi folder under the application base directory. The folder
                // is not created here, so if it is missing AppendText throws and the catch below
                // takes over.
                string path = String.Format("{0}", AppDomain.CurrentDomain.BaseDirectory + "\\Logi\\");
                string sciezka;
                if (k1.Debug.Equals("jeden"))
                {
                    // In this mode every user and device shares one file per day. Each entry
                    // therefore carries a header line with user, versions, NIP, database and
                    // device id.
                    sciezka = DateTime.Now.ToString("yyMMdd") + "_Taltavio_WS.log";
                    using (StreamWriter dane = File.AppendText(String.Format("{0}\\{1}", path, sciezka)))
                    {
                        dane.WriteLine("-----------------" + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------" ?? "");
                        dane.WriteLine("u_"+user+"_WS" + WersjaMWS + "_Pr"+WersjaMPr+ "_" + NIP + "_" + k1.Baza +"_idu_"+idurzadzenia + "------------" );
                        dane.WriteLine("                 " + moduł+"."+ procedura ?? "");
                        dane.WriteLine(s ?? "");
                        // Returning here skips the per-user file below. The using block still
                        // disposes the writer, which flushes the entry.
                        return;
                    }

                }
                // Hyphens, dots and spaces are removed from the name, e.g. NIP 123-456 becomes
                // 123456 in the file name. Other characters in a user or device id that are not
                // allowed in paths make AppendText throw, which ends in the catch.
                sciezka = ("u__" + DateTime.Now.ToString("yyMMdd") + "_WS" + WersjaMWS +"_Pr"+ WersjaMPr + "_" + NIP + "_" + k1.Baza  + "_idu_" + idurzadzenia ).Replace("-","").Replace(".","").Replace(" ","").Trim() + "_Taltavio_WS.log";
                using (StreamWriter dane = File.AppendText(String.Format("{0}\\{1}", path, sciezka))) {
                    dane.WriteLine("-----------------" + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------------------" + moduł + "." + procedura ?? "");
                    dane.WriteLine(s ?? "");
                }
            }
            catch( Exception ex)
            {
                // Fallback: the exception from writing the entry goes to blad.log in the same
                // folder. If that write fails too, the entry is lost silently.
                string path = String.Format("{0}", AppDomain.CurrentDomain.BaseDirectory + "\\Logi\\");
                string sciezka = "blad.log";
                try
                {
                    using (StreamWriter dane = File.AppendText(String.Format("{0}\\{1}", path, sciezka)))
                    {
                        dane.WriteLine("-----------------" + DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToShortDateString() + "---------------\n");
                        dane.WriteLine( ex.ToString() + "\n" );
                    }
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Does nothing when k1.Debug is empty. Otherwise it logs s and passes a composed message
        /// and subject to Wyślij. Because dologuIU appends its own caller to the given name,
        /// entries read as caller.dologuBłądIU. Every exception is swallowed, so reporting an error
        /// adds none.
        /// </summary>
        public void dologuBłądIU(string user, string g, string idurzadzenia, string s)
        {
            try
            {
                if (k1.Debug.Equals("")) return;
                string procedura = new StackFrame(1, true).GetMethod().Name;
                dologuIU(user, g,idurzadzenia, s, procedura);
                Wyślij(user, g, idurzadzenia, DateTime.Now.ToLongTimeString() + " " + DateTime.Now.ToLongDateString() + ":u:" + user + ":o:" + s, "Błąd w WSerwis:" + NIP + ":" + WersjaMWS + ":" + WersjaPr + ":idurzadzenia:" + idurzadzenia);
            }
            catch
            {
            }
        }
        public static void Wyślij(string user, string g, string idurzadzenia, string wiadomość, string temat)
        {
        }
        /// <summary>
        /// Checks whether UZYTKOWNICY has a row for this user whose column named by pole plus _z
        /// equals g, e.g. pole abc compares abc_z. Quotes in user and g are doubled; pole is
        /// inserted as given. Through SQL_Select the result is ok on a match, an empty string when
        /// nothing matches (SQL_Select pads with one empty string), Błąd when the query fails, and
        /// Błąd from this catch when the call throws.
        /// </summary>
        private string Czy_sie_zgadza(string user, string g, string idurzadzenia, string pole)
        {
            string sql = String.Format("Select top 1 'ok' as ok FROM [UZYTKOWNICY] where nazwisko_uzytkownika='{0}' and {2}_z='{1}' ", (user ?? "").Replace("'", "''"), (g ?? "").Replace("'", "''"), pole);
            try
            {
                string[] jakiej_wersji = { "ok" };
                string ciag = SQL_Select(user,g,idurzadzenia, sql, jakiej_wersji)[0];
                return ciag;
            }
            catch (Exception e)
            {
                dologuBłądIU(user,g,idurzadzenia, "Błąd:Csz" + e.ToString());
                return "Błąd";
            }

        }
        /// <summary>
        /// Returns true only when s_wagi has a row whose IDwagi equals the device id.
        /// </summary>
        private bool Jest_w_S_WAGI(string user, string g, string idurzadzenia)
        {
            // The caller's name, used here only to tag the log entry for a blank id.
            string procedura = new StackFrame(1, true).GetMethod().Name;
            // A blank or whitespace-only id is rejected before any query runs. A null id would
            // throw here, outside the try.
            if (idurzadzenia.Trim().Equals(""))
            {
                dologuIU(user, g,idurzadzenia, "Jest_w_S_WAGI:brak podanego idurządzenia", procedura);
                return false;
            }
            // Single quotes in the id are doubled before it is put into the query text, e.g. O'1
            // becomes O''1.
            string sql = String.Format("Select top 1 'ok' as jest from s_wagi where IDwagi='" + idurzadzenia.Replace("'", "''") + "'" ?? "");
            try
            {
                string[] jakiej_wersji = { "jest" };
                // When no row matches, SQL_SelectSilent returns an empty array, so [0] throws. The
                // catch then logs it through dologuBłądIU and returns false. A failed query yields
                // Błąd, which also gives false.
                string ciag = SQL_SelectSilent(user, g, idurzadzenia, sql, jakiej_wersji)[0];
                return ciag == "ok";
            }
            catch (Exception e)
            {
                dologuBłądIU(user, g, idurzadzenia, "Bład:ID_KASY_Z_S_WAGI:" + e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Accepts g only when splitting on '-' gives at least four parts, and stores the first
        /// part in NIPg. E.g. 111-2-3-4 passes and sets NIPg to 111, while 111-2-3 fails with a
        /// bt(1) log entry.
        /// </summary>
        public bool IsTokenOkIUbt(string user, string g, string idurzadzenia, string procedura)
        {
            // The caller's name is looked up only when logging is on and no name was given.
            // dologuIU below still walks the stack itself.
            if (!k1.Debug.Equals("") && procedura.Equals(""))
                procedura = new StackFrame(1, true).GetMethod().Name;
            dologuIU(user, g, idurzadzenia, "m:" + moduł + ":p:" + procedura + ":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr, procedura);

            // g must not be null: Split would throw, and nothing here catches it.
            string[] jedynka = g.Split(new char[] { '-' });
            if (jedynka.Length < 4)
            {
                dologuIU(user, g, idurzadzenia, procedura + ":g:" + g + ":w:" + WersjaMWS + ":" + WersjaPr + ":bt(1)", procedura);
                return false;
            }

            NIPg = (jedynka[0]);
            return true;
        }

        public bool IsTokenOkIU(string user, string g, string idurzadzenia, string procedura)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                dologuIU(user, g, idurzadzenia, ":w:" + WersjaMWS + ":" + WersjaPr + ":bt(11)", procedura);
                return false;
            }
        }
        /// <summary>
        /// Builds a numeric check value from user, device id and g. After user is upper-cased, each
        /// digit adds zmr.varlong of that digit, each letter A to Z adds its character code, and
        /// any other character adds nothing. A non-empty device id adds four times zmr.varlong of
        /// the whole id. Each digit in the first three dash-separated parts of g adds twice varlong
        /// of that digit.
        /// </summary>
        public string Gg_(string user, string g, string idurzadzenia)
        {
            try
            {
                int wg = 0;
                user = user.ToUpper();
                for (int i = 0; i < user.Length; i++)
                {
                    if ("0123456789".Contains(user.Substring(i, 1)))
                        wg = wg + (int)zmr.varlong(user.Substring(i, 1));
                    else if ("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(user.Substring(i, 1)))
                    {
                        // Letters count by character code, e.g. user ab becomes AB and adds 65 +
                        // 66 = 131. With an empty device id and g X-Y-Z-W, which has no digits,
                        // the result is 131.
                        int c_x = (int)user.Substring(i, 1).ToCharArray()[0];
                        wg = wg + c_x;
                    }
                }
                if (!idurzadzenia.Equals(""))
                    wg = wg + ((int)zmr.varlong(idurzadzenia))*4;
                // If g has fewer than three dash-separated parts, the indexing below throws. A
                // null user or g also throws. The catch turns every such case into an empty
                // string. Parts after the third are left out.
                string[] jedynkag = g.Split(new char[] { '-' });

                // user is reused to hold the rejoined parts. The dashes add nothing, since only
                // digits count here.
                user = jedynkag[0] + "-" + jedynkag[1] + "-" + jedynkag[2];
                for (int i = 0; i < user.Length; i++)
                {
                    if ("0123456789".Contains(user.Substring(i, 1)))
                        wg = wg + (int)zmr.varlong(user.Substring(i, 1))*2;
                }

                return wg.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
        
        /// <summary>
        /// Fills in the procedure name from the caller only when logging is on, then forwards to
        /// the four-argument overload.
        /// </summary>
        public bool IsTokenOkIU(string user, string g, string idurzadzenia)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            return IsTokenOkIU(user, g, idurzadzenia, p);
        }

        /// <summary>
        /// Runs komenda through ExecuteReader, so a statement that ends with a select can report a
        /// value. It returns nazwa_kolumny from the last row read, or Brak when no row comes back.
        /// On failure it returns the exception text itself, or Błąd: plus a message if closing and
        /// logging fail as well.
        /// </summary>
        public string Sql_Update_PZ(string user,string g,string idurzadzenia, string komenda, string nazwa_kolumny)
        {


            string wynik = "Brak";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g,idurzadzenia, "Sql_Update_PZ:" + komenda,p);

                // Reopening gives the command a connection with no reader still open from an
                // earlier call.
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    wynik = dataReader[nazwa_kolumny].ToString();
                }
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "Sql_Update_PZ:odp:" + wynik,p);
                return wynik;
            }
            catch (Exception e)
            {
                try
                {
                    polonczenie.Close();
                    wynik = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:Sql_Update_PZ" + wynik, p);
                    return wynik;
                }
                catch (Exception ed)
                {
                    return "Błąd:" + ed.Message;
                }
            }

        }
        /// <summary>
        /// Turns an empty result of SQL_Select_ciag_PZ into !pusta!, so callers can tell no data
        /// apart from an empty string. Exception text passes through unchanged.
        /// </summary>
        public string SQL_Select_ciag_PZ_pusta(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string wynik = SQL_Select_ciag_PZ(user, g, idurzadzenia, komenda, nazwa_kolumny);
            if (wynik.Equals("")) wynik = "!pusta!";
            return wynik;
        }
        /// <summary>
        /// Joins the requested columns of every row into one #-separated string and logs both the
        /// command and the answer. On failure the caller gets the exception text instead of a fixed
        /// marker.
        /// </summary>
        public string SQL_Select_ciag_PZ(string user,string g,string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string wynik = "";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                polonczenie.Close();
                List<string> lista = new List<string>();
                polonczenie.Open();
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_PZ:" + komenda,p);
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        // Until a non-empty value has been seen, each value replaces wynik, so
                        // leading empty or NULL values (NULL reads as an empty string) vanish
                        // without separators. After that, every value gets its own # slot, even an
                        // empty one. E.g. rows ("", x) and (y, "") give x#y#. Rows use the same #
                        // as columns, so a caller needs the column count to split rows.
                        if (wynik.Equals(""))
                        {
                            if ( dataReader[nazwa_kolumny[i]].ToString()!=null)
                                wynik = dataReader[nazwa_kolumny[i]].ToString();
                        }
                        else if (dataReader[nazwa_kolumny[i]].ToString()==null)
                            wynik = wynik + "#" ?? "";
                        else
                            wynik = wynik + "#" + dataReader[nazwa_kolumny[i]].ToString() ?? "";
                    }
                }
                // Closing the connection here also ends this command's reader before the answer is
                // logged.
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_PZ:odp:" + wynik,p);
                return wynik;
            }
            catch (Exception e)
            {
                try
                {
                    polonczenie.Close();
                    wynik = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag_PZ" + wynik, p);
                    return wynik;
                }
                catch (Exception ed)
                {
                    return "Błąd:" + ed.Message;
                }
            }

        }
        /// <summary>
        /// Like SQL_Select, except that it writes no log entry unless the query fails, and it
        /// returns an empty array when no row matches. Values come back row by row, e.g. columns
        /// {a, b} over two rows give a1, b1, a2, b2.
        /// </summary>
        public string[] SQL_SelectSilent(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                List<string> lista = new List<string>();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                string[] pioter;
                try
                {
                    while (dataReader.Read())
                    {
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                            lista.Add(dataReader[nazwa_kolumny[i]].ToString());
                        }
                    }
                    pioter = lista.ToArray();
                    dataReader.Close();
                    polonczenie.Close();
                }
                catch
                {
                    // A read failure, such as a column name missing from the result, returns one
                    // empty string per requested column. The reader and connection stay open until
                    // the next helper's Close.
                    pioter=new string[nazwa_kolumny.Length];
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                        pioter[i] = "";
                }
                return pioter;
            }
            catch (Exception e)
            {
                try
                {
                    // A failure to open or run the command gives the one-element array Błąd and a
                    // log entry that includes the command.
                    polonczenie.Close();
                    string[] jakiej_wersji = { "Błąd" };
                    string ciag = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + ciag, p);
                    return jakiej_wersji;
                }
                catch (Exception ed)
                {
                    string[] jakiej_wersji = { "Błąd" };
                    ed.ToString();
                    return jakiej_wersji;
                }
            }
        }
        /// <summary>
        /// Returns the requested columns of every row as one flat array, row by row, and logs the
        /// command and the first value.
        /// </summary>
        public string[] SQL_Select(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                List<string> lista = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_Select:" + komenda,p);
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                string[] pioter;
                try
                {
                    while (dataReader.Read())
                    {
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                            lista.Add(dataReader[nazwa_kolumny[i]].ToString());
                        }
                    }
                    pioter = lista.ToArray();
                    dataReader.Close();
                    polonczenie.Close();
                    // With no rows the array is empty, so pioter[0] throws and control moves to
                    // the catch below, which returns one empty string per column. E.g. columns
                    // {ok} with no rows give {""}.
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:" + pioter[0].ToString(),p);
                }
                catch
                {
                    pioter = new string[nazwa_kolumny.Length];
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                        pioter[i] = "";
                    // If nazwa_kolumny is empty, this pioter[0] throws too. That exception leaves
                    // the inner catch and reaches the outer one, which returns Błąd.
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:(brak)" + pioter[0].ToString(),p);
                }
                return pioter;
            }
            catch (Exception e)
            {
                try
                {
                    polonczenie.Close();
                    // Błąd marks a failed open, command or reader setup. Czy_sie_zgadza, for one,
                    // passes it on as its own result.
                    string[] jakiej_wersji = { "Błąd" };
                    string ciag = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + ciag,p);
                    return jakiej_wersji;
                }
                catch (Exception ed)
                {
                    string[] jakiej_wersji = { "Błąd" };
                    string ciag = ed.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select(2):(" + komenda + "):" + ciag,p);
                    return jakiej_wersji;
                }
            }
        }
        /// <summary>
        /// A variant whose markers keep the cases apart. Rows give the flat value array, no rows
        /// give {!pusta!}, a read failure gives lower-case {błąd}, and a failed open or command
        /// gives {Błąd}.
        /// </summary>
        public string[] SQL_Selectpusta(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                List<string> lista = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_Select:" + komenda,p);
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                string[] pioter;
                try
                {
                    bool wynikijest = false;
                    while (dataReader.Read())
                    {
                        for (int i = 0; i < nazwa_kolumny.Length; i++)
                        {
                            lista.Add(dataReader[nazwa_kolumny[i]].ToString());
                        }
                        wynikijest = true;
                    }
                    dataReader.Close();
                    polonczenie.Close();
                    // wynikijest records that at least one row was read. If rows exist but
                    // nazwa_kolumny is empty, the array is empty, pioter[0] below throws, and the
                    // result is {błąd}.
                    if (wynikijest)
                        pioter = lista.ToArray();
                    else
                    {
                        pioter = new string[1];
                        pioter[0] = "!pusta!";
                    }
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:" + pioter[0].ToString(),p);
                }
                catch
                {
                    pioter = new string[1];
                    pioter[0] = "błąd";
                    dologuIU(user, g, idurzadzenia, "SQL_Select:Odp[0]:(brak)" + pioter[0].ToString(),p);
                }
                return pioter;
            }
            catch (Exception e)
            {
                try
                {
                    polonczenie.Close();
                    string[] jakiej_wersji = { "Błąd" };
                    string ciag = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select:(" + komenda + "):" + ciag,p);
                    return jakiej_wersji;
                }
                catch (Exception ed)
                {
                    string[] jakiej_wersji = { "Błąd" };
                    string ciag = ed.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select(2):(" + komenda + "):" + ciag,p);
                    return jakiej_wersji;
                }
            }
        }
        /// <summary>
        /// Turns the empty result of SQL_SelectStr, which means no rows came back, into !pusta!.
        /// </summary>
        public string SQL_SelectStr_pusta(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, string DelemiterCol, string DelemiterRow)
        {
            string wynik = SQL_SelectStr(user, g, idurzadzenia, komenda, nazwa_kolumny, DelemiterCol, DelemiterRow);
            if (wynik.Equals("")) wynik = "!pusta!";
            return wynik;
        }
        /// <summary>
        /// Serializes the result with each value followed by DelemiterCol and each row followed by
        /// DelemiterRow. E.g. columns {a, b} with delimiters ; and | over rows (1, 2) and (3, 4)
        /// give 1;2;|3;4;|. Trailing delimiters are kept, so splitting yields a final empty piece.
        /// Any failure returns Błąd.
        /// </summary>
        public string SQL_SelectStr(string user,string g,string idurzadzenia, string komenda, string[] nazwa_kolumny, string DelemiterCol, string DelemiterRow)
        {
            string wynik = "";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {

                polonczenie.Close();
                polonczenie.Open();
                List<string> lista = new List<string>();
                dologuIU(user, g, idurzadzenia, "SQL_SelectStr:" + komenda,p);
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        wynik = wynik + dataReader[nazwa_kolumny[i]].ToString();
                        wynik = wynik + DelemiterCol;
                    }
                        wynik = wynik + DelemiterRow;
                }
                dataReader.Close();
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "SQL_SelectStr:odp:" + wynik,p);
                return wynik;
            }
            catch (Exception e)
            {
                try
                {
                    wynik = "Błąd";
                    string ciag = e.ToString();
                    polonczenie.Close();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_SelectStr:" + ciag,p);
                    return wynik;
                }
                catch (Exception ed)
                {
                    return "Błąd:" + ed.Message;
                }
            }
        }
        /// <summary>
        /// Treats each character as one byte of UTF-8 and decodes the bytes again. E.g. the two
        /// characters with codes 0xC4 and 0x85 become ą. In the default unchecked context,
        /// characters above 255 lose their high bits in the byte cast.
        /// </summary>
        public string CodeToUtf8(string  utf8String)
        {
            Byte[] c = new Byte[utf8String.Length];
            for (int i = 0; i < utf8String.Length; i++) c[i] = (Byte)utf8String[i];
            return Encoding.UTF8.GetString(c,0,c.Length);
        }
        /// <summary>
        /// Encodes with Encoding.Default and decodes the bytes as UTF-8. The result depends on the
        /// platform's default encoding: where that is UTF-8, the string comes back unchanged.
        /// </summary>
        public string DecodeFromUtf8(string utf8_String)
        {
            Byte[] c = Encoding.Default.GetBytes(utf8_String); 
            return Encoding.UTF8.GetString(c);
        }
        /// <summary>
        /// Same contract as Sql_Update_PZ: the value of nazwa_kolumny from the last row, Brak when
        /// there are no rows, and the exception text on failure. It logs before opening the
        /// connection and closes the reader explicitly.
        /// </summary>
        public string Sql_Update(string user, string g, string idurzadzenia, string komenda, string nazwa_kolumny)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            string wynik = "Brak";
            try
            {
                dologuIU(user, g, idurzadzenia, "Sql_Update:" + komenda, p);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    wynik = dataReader[nazwa_kolumny].ToString();
                }
                dataReader.Close();
                polonczenie.Close();
                dologuIU(user, g, idurzadzenia, "Sql_Update:odp:" + wynik, p);
                return wynik;
            }
            catch (Exception e)
            {
                try
                {
                    wynik = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:Sql_Update" + wynik, p);
                    polonczenie.Close();
                    return wynik;
                }
                catch (Exception ed)
                {
                    return "Błąd:" + ed.Message;
                }
            }
        }


        /// <summary>
        /// Only closes the shared connection. komenda is written to the log but not executed, and
        /// any exception comes back as text.
        /// </summary>
        public string Closedb(string user, string g, string idurzadzenia, string komenda)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            string wynik;
            try
            {
                dologuIU(user, g, idurzadzenia, "closedb:" + komenda,p);
                polonczenie.Close();
                wynik = "wykonano";
            }
            catch (Exception e)
            {
                wynik = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:closedb" + wynik,p);
            }
            return wynik;
        }
        /// <summary>
        /// Turns an empty result of WykonajDEL into !pusta!, as the other _pusta helpers do.
        /// </summary>
        public string WykonajDEL_pusta(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = WykonajDEL(user, g, idurzadzenia, komenda);
            if (wynik.Equals("")) wynik = "!pusta!";
            return wynik;
        }
        /// <summary>
        /// Runs komenda with ExecuteNonQuery. It returns wykonano when at least one row was
        /// affected, and Brak otherwise, which includes the -1 that ExecuteNonQuery gives when no
        /// count is reported. On failure it returns the exception text. The connection is closed
        /// after either outcome.
        /// </summary>
        public string WykonajDEL(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = "Brak";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda,p);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                if (zapytanie.ExecuteNonQuery() > 0)
                {
                    wynik = "wykonano";
                }
                dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + wynik,p);
            }
            catch (Exception e)
            {
                wynik = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + wynik,p);
            }
            polonczenie.Close();
            return wynik;
        }
        public string WykonajUPD_pusta(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = WykonajUPD(user, g, idurzadzenia, komenda);
            if (wynik.Equals("")) wynik = "!pusta!";
            return wynik;
        }
        /// <summary>
        /// Behaves like WykonajDEL and uses the same Wykonajdb log tag. The method name in each
        /// entry's header tells the two apart.
        /// </summary>
        public string WykonajUPD(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = "Brak";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda,p);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                if (zapytanie.ExecuteNonQuery() > 0)
                {
                    wynik = "wykonano";
                }
                dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + wynik,p);
            }
            catch (Exception e)
            {
                wynik = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + wynik,p);
            }
            polonczenie.Close();
            return wynik;
        }

        /// <summary>
        /// Returns the affected row count when it is positive, -2 when it is zero or negative, and
        /// -3 on any exception, without logging. E.g. an update that touches 3 rows returns 3.
        /// </summary>
        public int WykonajUPDLngSilent(string user, string g, string idurzadzenia, string komenda)
        {
            int wynik = -1;
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                int ile = (int)zapytanie.ExecuteNonQuery();
                if (ile > 0)
                {
                    // This return skips the Close below, so the connection stays open until the
                    // next helper closes it.
                    return ile;
                }
                wynik = -2;
            }
            catch (Exception)
            {
                wynik = -3;
            }
            polonczenie.Close();
            return wynik;
        }
        /// <summary>
        /// Returns the same codes as WykonajUPDLngSilent but logs the command and any non-positive
        /// result. The logged error holds only -3, not the exception.
        /// </summary>
        public int WykonajUPDLng(string user, string g, string idurzadzenia, string komenda)
        {
            int wynik = -1;
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "Wykonajdb:" + komenda,p);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                int ile = (int)zapytanie.ExecuteNonQuery();
                if (ile > 0)
                {
                    return ile;
                }
                wynik = -2;
                dologuIU(user, g, idurzadzenia, "Wykonajdb:odp:" + wynik,p);
            }
            catch (Exception)
            {
                wynik = -3;
                dologuIU(user, g, idurzadzenia, "BŁĄD:Wykonajdb" + wynik,p);
            }
            polonczenie.Close();
            return wynik;
        }
        public string WykonajIIN_pusta(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = WykonajIIN(user, g, idurzadzenia, komenda);
            if (wynik.Equals("")) wynik = "!pusta!";
            return wynik;
        }
        /// <summary>
        /// Same contract as WykonajDEL, logged under its own WykonajIIN tag.
        /// </summary>
        public string WykonajIIN(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = "Brak";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "WykonajIIN:" + komenda,p);
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                if (zapytanie.ExecuteNonQuery() > 0)
                {
                    wynik = "wykonano";
                }
                dologuIU(user, g, idurzadzenia, "WykonajIIN:odp:" + wynik,p);
            }
            catch (Exception e)
            {
                wynik = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:WykonajIIN" + wynik,p);
            }
            polonczenie.Close();
            return wynik;
        }
        /// <summary>
        /// WykonajIIN without log entries. Failures still come back as exception text.
        /// </summary>
        public string WykonajIINsilent(string user, string g, string idurzadzenia, string komenda)
        {
            string wynik = "Brak";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                if (zapytanie.ExecuteNonQuery() > 0)
                {
                    wynik = "wykonano";
                }
            }
            catch (Exception e)
            {
                wynik = e.ToString();
            }
            polonczenie.Close();
            return wynik;
        }
        /// <summary>
        /// Concatenates every requested value of every row with no separator, e.g. rows (1, 2) and
        /// (3, 4) give 1234, so callers need fixed widths or SQL_Select_ciag_Pocket to split it. On
        /// failure it returns the exception text.
        /// </summary>
        public string SQL_Select_ciag(string user,string g,string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string wynik = "";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag:" + komenda,p);

                List<string> lista = new List<string>();
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        if (wynik.Equals(""))
                            wynik = dataReader[nazwa_kolumny[i]].ToString();
                        else
                            wynik = wynik + dataReader[nazwa_kolumny[i]].ToString();
                    }
                }
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag:odp:" + wynik,p);
            }
            catch (Exception e)
            {
                wynik = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag" + wynik,p);
            }
            polonczenie.Close();
            return wynik;
        }
        /// <summary>
        /// Returns the first listed column of the first row as a byte array and closes the
        /// connection at once. No rows gives a one-byte array. A failure, such as a NULL value that
        /// cannot be cast, gives a two-byte array. If handling that failure throws as well, control
        /// falls through to the one-byte array.
        /// </summary>
        public byte[] SQL_Select_byte(string user,string g,string idurzadzenia, string komenda, string[] nazwa_kolumny)
        {
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "SQL_Select_byte:" + komenda,p);

                List<string> lista = new List<string>();
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    byte[] wynik = (Byte[])dataReader[nazwa_kolumny[0]];
                    polonczenie.Close();
                    return wynik;
                }
                dologuIU(user, g, idurzadzenia, "SQL_Select_byte:odp:tablica",p);
            }
            catch (Exception e)
            {
                try
                {
                    string wynik = e.ToString();
                    dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_byte" + wynik,p);
                    Byte[] bzb = new Byte[2];
                    polonczenie.Close();
                    return bzb;
                }
                catch
                {
                }
            }

            polonczenie.Close();
            return new byte[1];
        }
        /// <summary>
        /// Concatenates values as SQL_Select_ciag does and writes their lengths, comma-separated,
        /// into liczba_znakow_out so the caller can cut the string apart. E.g. values ab and cde
        /// give abcde and 2,3.
        /// </summary>
        public string SQL_Select_ciag_Pocket(string user, string g, string idurzadzenia, string komenda, string[] nazwa_kolumny, ref string liczba_znakow_out)
        {
            string wynik = "";
            string p = "";
            if (!k1.Debug.Equals("") && p.Equals("")) p = new StackFrame(1, true).GetMethod().Name;
            try
            {
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_Pocket:" + komenda,p);

                List<string> lista = new List<string>();
                polonczenie.Close();
                polonczenie.Open();
                SqlCommand zapytanie = new SqlCommand(komenda, polonczenie);
                SqlDataReader dataReader = zapytanie.ExecuteReader();
                while (dataReader.Read())
                {
                    for (int i = 0; i < nazwa_kolumny.Length; i++)
                    {
                        // The first branch runs while wynik is still empty, so a leading empty
                        // value's length is overwritten: values "" then ab give lengths 2, not
                        // 0,2. With no rows, liczba_znakow_out keeps the value the caller passed
                        // in.
                        if (wynik.Equals(""))
                        {
                            wynik = dataReader[nazwa_kolumny[i]].ToString();
                            liczba_znakow_out = dataReader[nazwa_kolumny[i]].ToString().Length.ToString();
                        }
                        else
                        {
                            wynik = wynik + dataReader[nazwa_kolumny[i]].ToString();
                            liczba_znakow_out = liczba_znakow_out + "," + dataReader[nazwa_kolumny[i]].ToString().Length.ToString() ;
                        }
                    }
                }
                dologuIU(user, g, idurzadzenia, "SQL_Select_ciag_Pocket:odp:" + wynik,p);
            }
            catch (Exception e)
            {
                // On failure wynik becomes the exception text, while liczba_znakow_out keeps
                // whatever lengths were gathered before the error.
                wynik = e.ToString();
                dologuIU(user, g, idurzadzenia, "BŁĄD:SQL_Select_ciag_Pocket" + wynik,p);
            }
            polonczenie.Close();
            return wynik;
        }
        /// <summary>
        /// Hands out k1's Pskr setting unchanged.
        /// </summary>
        public string Pskr()
        {
            return k1.Pskr;
        }
        /// <summary>
        /// Hands out k1's S_partie setting unchanged.
        /// </summary>
        public string Spartie()
        {
            return k1.S_partie;
        }
    }
}
