/*
 * Exposes SOAP web methods through which devices exchange files, messages, positions and product
 * data with a central server, each gated first by pb1.IsTokenOkIU on user, g and idurzadzenia.
 * File exchange uses fixed folder trees on drive C: uploads are appended to files in import
 * folders, and downloads read one file from an export folder, delete it and return its name and
 * content joined by a separator. The message, stock, image and catalogue methods build SQL text
 * with string.Format, pass most user values through zmr.ReplaceAmrykany, and run it through pb1's
 * select and execute helpers. Failures are logged through pb1.dologuBłądIU and turned into short
 * status strings such as "Błąd", "błąd" or "Brak". The two fields are created once per service
 * instance and every method on that instance shares them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;


namespace solmevel
{
    /// <summary>
    /// Summary description for ws_ap
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_ap : System.Web.Services.WebService
    {
        /// <summary>
        /// Built from three fixed strings; the methods below use it for the token check, every SQL
        /// call and error logging.
        /// </summary>
        Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "ap");
        /// <summary>
        /// Its ReplaceAmrykany wraps almost every caller value before it is placed into SQL text
        /// below.
        /// </summary>
        Proste zmr = new Proste();

        // TALTAVIO_POCKET IMPORT
        [WebMethod]
        public string AP_WyslijDoCentrali(string user, string g, string idurzadzenia, string plikdane, string pliknazwa, string kier_kod)
        {
            // The check runs before the try, so an exception thrown inside it is not caught or
            // logged here; this overload also gets the method's own name as a fourth argument.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AP_WyslijDoCentrali")) { return "Błąd"; }
            try
            {
                // A_BezpiecznaNazwa accepts null or empty, so an empty kier_kod passes and leaves
                // that path segment empty; an empty pliknazwa makes the path name a folder,
                // AppendText throws, and the catch returns "Błąd".
                if (!A_BezpiecznaNazwa(kier_kod) || !A_BezpiecznaNazwa(pliknazwa)) { return "Błąd"; }
                // AppendText creates the file if it is missing and appends otherwise, so several
                // calls with the same pliknazwa concatenate their chunks in call order; the folder
                // must already exist, or DirectoryNotFoundException goes to the catch.
                using (StreamWriter sw = File.AppendText(@"C:\TALTAVIO_POCKET\" + kier_kod + @"\ANDROID\IMP" + "\\" + pliknazwa))
                {
                    // plikdane is written as text in AppendText's UTF-8 encoding; the content gets
                    // no decoding or checks.
                    sw.Write(plikdane);
                }
                return "OK";
            }
            catch (Exception e)
            {
                // The full exception text goes only to the log; the caller sees just "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:AP_WyslijDoCentrali" + e.ToString());
                return "Błąd";
            }
        }
        // TALTAVIO_SHOP IMPORT
        [WebMethod]
        public string AS_WyslijDoCentrali(string user, string g, string idurzadzenia, string plikdane, string pliknazwa, string sklep_kod, string kasa_kod)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AS_WyslijDoCentrali")) { return "Błąd"; }
            try
            {
                // Empty codes fall back to defaults before validation, so "" and "" give the
                // folder sklepy\kasa\ZeSklepu; a null code throws on Equals and ends in the catch.
                if (sklep_kod.Equals("")) { sklep_kod = "sklepy"; }
                if (kasa_kod.Equals("")) { kasa_kod = "kasa"; }
                if (!A_BezpiecznaNazwa(sklep_kod) || !A_BezpiecznaNazwa(kasa_kod) || !A_BezpiecznaNazwa(pliknazwa)) { return "Błąd"; }
                using (StreamWriter sw = File.AppendText(@"C:\TALTAVIO_WYMIANA\" + sklep_kod + @"\" + kasa_kod + @"\ZeSklepu\" + pliknazwa))
                {
                    sw.Write(plikdane);
                }
                return "OK";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:AS_WyslijDoCentrali" + e.ToString());
                return "Błąd";
            }
        }

        // TALTAVIO_POCKET EXPORT
        [WebMethod]
        public string AP_PobierzZcentrali(string user, string g, string idurzadzenia, string kier_kod)
        {
            // The export methods answer in lowercase "błąd", unlike the import methods' "Błąd", so
            // a caller comparing strings must match the case.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AP_PobierzZcentrali")) { return "błąd"; }
            if (!A_BezpiecznaNazwa(kier_kod)) { return "błąd"; }
            string sciezka = @"C:\TALTAVIO_POCKET\" + kier_kod + @"\ANDROID\EXP\";
            DirectoryInfo dir = new DirectoryInfo(sciezka);
            // The listing runs outside the try, so a missing export folder throws to the SOAP
            // caller instead of being logged.
            IEnumerable<FileInfo> fileList = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            try
            {
                // The loop returns on the first file, so one call hands out at most one file: with
                // three files, three calls return one each and the fourth gets "!pusta!".
                foreach (FileInfo file in fileList)
                {
                    // Re-checks existence so that a file removed between listing and reading is
                    // skipped rather than opened.
                    if (File.Exists(file.FullName))
                    {
                        string plik;
                        using (BinaryReader b = new BinaryReader(File.Open(file.FullName, FileMode.Open, FileAccess.Read)))
                        {
                            // BinaryReader.ReadString expects a length-prefixed string, as
                            // BinaryWriter.Write(string) produces, so a file in plain text is
                            // misread or raises EndOfStreamException into the catch.
                            plik = b.ReadString();
                            b.Close();
                        }
                        // The file is deleted before the response is sent, so it is gone from the
                        // folder even if the reply never reaches the caller.
                        file.Delete();
                        // The file name and the content are joined by a fixed marker string that
                        // the receiver has to split on.
                        return file.Name + "!@JJH1l210!0#" + plik;
                    }
                }
                return "!pusta!";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_Download_from_Taltavio:" + e.ToString());
                return "błąd";
            }
        }
        // TALTAVIO_SHOP EXPORT
        [WebMethod]
        public string AS_PobierzZcentrali(string user, string g, string idurzadzenia, string sklep_kod, string kasa_kod)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AS_PobierzZcentrali")) { return "błąd"; }
            // The same defaults as the upload method, so both sides of a shop exchange resolve to
            // the same sklepy\kasa tree.
            if (sklep_kod.Equals("")) { sklep_kod = "sklepy"; }
            if (kasa_kod.Equals("")) { kasa_kod = "kasa"; }
            if (!A_BezpiecznaNazwa(sklep_kod) || !A_BezpiecznaNazwa(kasa_kod)) { return "błąd"; }
            string sciezka = @"C:\TALTAVIO_WYMIANA\" + sklep_kod + @"\" + kasa_kod + @"\DoSklepu\";
            DirectoryInfo dir = new DirectoryInfo(sciezka);
            // Only these extensions are handed out, compared after ToLowerInvariant, so "A.XML" is
            // returned while "a.csv" stays in DoSklepu.
            string[] rozszerzenia = new string[] { ".xml", ".7z", ".txt" };
            IEnumerable<FileInfo> fileList = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly)
                .Where(f => rozszerzenia.Contains(f.Extension.ToLowerInvariant()));
            try
            {
                foreach (FileInfo file in fileList)
                {
                    if (File.Exists(file.FullName))
                    {
                        string plik;
                        using (BinaryReader b = new BinaryReader(File.Open(file.FullName, FileMode.Open, FileAccess.Read)))
                        {
                            plik = b.ReadString();
                            b.Close();
                        }
                        file.Delete();
                        return file.Name + "!@JJH1l210!0#" + plik;
                    }
                }
                return "!pusta!";
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:AS_PobierzZcentrali:" + e.ToString());
                return "błąd";
            }
        }

        // TALTAVIO_POCKET
        [WebMethod]
        public string AP_Lista_Kontrahentow(string user, string g, string idurzadzenia, string data, string kierowca, out string liczba_kontrahentow, string znacznik, out string zw_znacznik, out string liczba_liter)
        {
            string customersNames;

            // The marker is returned unchanged; every out value is set before any return, as C#
            // requires for out parameters.
            zw_znacznik = znacznik;
            liczba_liter = ""; liczba_kontrahentow = "";

            // The path is built before kierowca is validated, but nothing reads it until after the
            // check.
            string sciezka = @"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP\"; ;

            try
            {
                // Unlike the upload methods, the token check here sits inside the try, and it uses
                // the three-argument overload.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                if (!A_BezpiecznaNazwa(kierowca)) { return "Błąd"; }

                DirectoryInfo dir = new DirectoryInfo(sciezka); // Wczytuję rozmiar i zawartosc katalogu
                // AllDirectories includes subfolders, so files in nested folders also contribute
                // customer prefixes.
                IEnumerable<FileInfo> fileList = dir.GetFiles("*.*", SearchOption.AllDirectories);

                // Gets the customer names glued together plus their lengths in liczba_liter as
                // "n;n;...", which the caller uses to cut them apart.
                customersNames = A_Wydziel_Kontrahentow_wewnetrzna_metoda(user, g, idurzadzenia, fileList, out liczba_liter);

                // Split count minus one equals the number of ';' in liczba_liter, which is one per
                // segment that A_Wydziel_Kontrahentow_wewnetrzna_metoda produced.
                liczba_kontrahentow = (liczba_liter.Split(';').Count() - 1).ToString();

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_Lista_Kontrahentow:" + e.ToString());
                liczba_kontrahentow = "Błąd 1008";
                liczba_liter = "Błąd 1009";

                // On failure the exception text itself becomes the main return value, and the two
                // counts carry the codes 1008 and 1009.
                return e.ToString();
            }
            return customersNames;
        }

        // TALTAVIO_SHOP
        [WebMethod]
        public string AS_Lista_Kontrahentow(string user, string g, string idurzadzenia, string data, string kierowca, out string liczba_kontrahentow, string znacznik, out string zw_znacznik, out string liczba_liter)
        {
            string customersNames;

            zw_znacznik = znacznik;
            liczba_liter = ""; liczba_kontrahentow = "";

            // Same flow as AP_Lista_Kontrahentow, but it uses a different root folder with no
            // ANDROID segment.
            string sciezka = @"C:\TALTAVIO_POCKET_SKLEPY\" + kierowca + @"\EXP\"; ;

            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                if (!A_BezpiecznaNazwa(kierowca)) { return "Błąd"; }

                DirectoryInfo dir = new DirectoryInfo(sciezka); // Wczytuję rozmiar i zawartosc katalogu
                IEnumerable<FileInfo> fileList = dir.GetFiles("*.*", SearchOption.AllDirectories);

                customersNames = A_Wydziel_Kontrahentow_wewnetrzna_metoda(user, g, idurzadzenia, fileList, out liczba_liter);

                liczba_kontrahentow = (liczba_liter.Split(';').Count() - 1).ToString();

            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:FF_Lista_Kontrahentow:" + e.ToString());
                liczba_kontrahentow = "Błąd 1008";
                liczba_liter = "Błąd 1009";

                return e.ToString();
            }
            return customersNames;
        }

        /// <summary>
        /// Splits the marker-joined output of A_CustomerName, concatenates the pieces with no
        /// separator and records each piece's length followed by ';'. For example, "Ann 1///\\\Bo
        /// 2///\\\" gives "Ann 1Bo 2" with "5;4;0;", the trailing marker adding an empty piece. If
        /// A_CustomerName returns "Błąd", the result is "Błąd" with "4;".
        /// </summary>
        private string A_Wydziel_Kontrahentow_wewnetrzna_metoda(string user, string g, string idurzadzenia, IEnumerable<FileInfo> fileList, out string numberOfLetters)
        {
            try
            {
                string customerName = ""; numberOfLetters = "";


                string textt = A_CustomerName(user, g, idurzadzenia, fileList);

                // With its escaped backslashes, this literal equals the verbatim @"///\\\" that
                // A_CustomerName appends after each row, so the split undoes that join.
                foreach (string a in textt.Split(new string[] { "///\\\\\\" }, StringSplitOptions.None))
                {
                    customerName = customerName + a;
                    numberOfLetters = numberOfLetters + a.Length + ";";
                }
                return customerName;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Wydziel_Kontrahentow_wewnetrzna_metoda"+ e.ToString());
                // On failure both outputs are reset to empty, so the callers count no customers.
                string customerName = ""; numberOfLetters = "";
                return customerName;
            }
        }

        /// <summary>
        /// Returns true for null or empty. Otherwise it returns true only when the value has none
        /// of Path.GetInvalidFileNameChars (on Windows these include '\', '/' and ':') and no "..".
        /// For example, "K01" passes while "a\b" and "x..y" fail.
        /// </summary>
        private static bool A_BezpiecznaNazwa(string nazwa)
        {
            return string.IsNullOrEmpty(nazwa) || (nazwa.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !nazwa.Contains(".."));
        }

        /// <summary>
        /// Reads the whole file at sciezka into memory; when the file does not exist it returns a
        /// one-byte array instead of an empty one.
        /// </summary>
        private byte[] A_Pobierz_Wskazany_Plik(string sciezka)
        {
            if (File.Exists(sciezka))
            {
                FileInfo file21 = new FileInfo(sciezka);
                long dlugoscpliku = file21.Length;
                double rozmiarMB = Convert.ToDouble(file21.Length / 1000000);
                string nazwapliku = Path.GetFileName(sciezka);
                byte[] plik;
                using (BinaryReader b = new BinaryReader(File.Open(sciezka, FileMode.Open, FileAccess.Read)))
                {
                    // The length is cast to int for ReadBytes, so the file has to be smaller than
                    // Int32.MaxValue bytes.
                    plik = b.ReadBytes((int)dlugoscpliku);
                    b.Close();
                }
                return plik;
            }
            else
            {
                byte[] plik2 = new byte[1];
                return plik2;
            }
        }

        /// <summary>
        /// For each file it takes the text before the first '_' of the name (for example,
        /// "K123_abc.xml" gives "K123"; a name without '_' is used whole, extension included). It
        /// ORs LIKE conditions on KONH_NAZ_SKROT and KONH_KOD, selects KONH_NAZWA + ' ' + KONH_KOD,
        /// and puts the marker after every returned row.
        /// </summary>
        private string A_CustomerName(string user, string g, string idurzadzenia, IEnumerable<FileInfo> fileList)
        {
            try
            {
                string tableName = "";

                string temp = "";
                string[] kolumny; string sql1;
                foreach (FileInfo file in fileList)
                {
                    string[] str = file.Name.Split(new char[] { '_' });
                    // The first condition has no leading "or" and each later one does, so the
                    // clause reads "c1 or c2 or c3"; duplicate prefixes repeat the same condition.
                    if (temp.Equals(""))
                        temp = temp + string.Format(" KONH_NAZ_SKROT like '{0}' or KONH_KOD like '{0}' ", zmr.ReplaceAmrykany(str[0]));
                    else
                        temp = temp + string.Format("or KONH_NAZ_SKROT like '{0}' or KONH_KOD like  '{0}'", zmr.ReplaceAmrykany(str[0]));
                }

                kolumny = new string[] { "test" };

                sql1 = string.Format("Select KONH_NAZWA+' '+KONH_KOD as test from KONTRAHENCI where {0}", temp);

                // A one-entry column array, so every returned value is one combined name-and-code
                // row.
                foreach (string a in pb1.SQL_Select(user, g, idurzadzenia, sql1, kolumny))
                {
                    tableName = tableName + a + @"///\\\";
                }
                return tableName;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:CustomerName"+e.ToString());
                // The "Błąd" returned here is split and counted by the caller as if it were a
                // single name.
                return "Błąd";
            }
        }

        /// <summary>
        /// A second SOAP name for the same lookup; it passes every argument straight to
        /// ReturnWarehouseState.
        /// </summary>
        [WebMethod]
        public Product A_StanMagazynuGlownegoCentrali(string user, string g, string idurzadzenia, string productName, string sign)
        {
            return ReturnWarehouseState(user, g, idurzadzenia, productName, sign);
        }

        /// <summary>
        /// Returns a Product whose Quantity is the summed stock text, "Błąd" when the token is
        /// rejected, or "Brak" when an exception occurs; Sign always echoes the input.
        /// </summary>
        [WebMethod]
        public Product ReturnWarehouseState(string user, string g, string idurzadzenia, string productName, string sign)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) 
                {
                    Product p1 = new Product();
                    p1.Quantity = "Błąd";
                    p1.Sign = sign;
                    return p1;
                }

                // Sums ILOSC_RAZEM over the rows with ID_SKLEPU, ID_GRPROD and MAGAZYN_ID all 0
                // for the product whose PROD_NAZWA_ID matches, as decimal(19,3), so 12.5 comes
                // back as "12.500"; grouping by PROD_ID gives one row per matching product.
                string sql = string.Format("Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM\r\n                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID\r\n                        Where P.PROD_NAZWA_ID = '{0}' and SM.ID_SKLEPU=0  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID",
                    zmr.ReplaceAmrykany(productName));
                string[] kolumna = new string[] { "Ilosc" };
                string[] toSend1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumna);

                Product p = new Product();

                // Only the first returned value is used, so when several products share a
                // PROD_NAZWA_ID the later sums are dropped.
                p.Quantity = toSend1[0];

                p.Sign = sign;

                return p;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:ReturnWarehouseState:" + e.ToString());

                Product p = new Product();
                
                p.Quantity = "Brak";

                p.Sign = sign;
                return p;
            }
        }

        /// <summary>
        /// Fetches the IMGD bytes for the product named Nazwa_Towaru. On a rejected token it
        /// returns the initial one-byte array and the echoed name unchanged.
        /// </summary>
        [WebMethod]
        public byte[] A_Obrazek_Produkt(string user, string g, string idurzadzenia, string Nazwa_Towaru, string znacznik, out string zw_znacznik, out string Nazwa_Towaru_zw)
        {
            byte[] plik = new byte[1];
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;

            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            if (pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                string sql = string.Format("Select IMGD from PRODUKTY_PARAMETRY where PROD_ID=(Select PROD_ID from produkty Where PROD_NAZWA_ID='{0}')", zmr.ReplaceAmrykany(Nazwa_Towaru));
                string[] kolumna = new string[] { "IMGD" };
                plik = pb1.SQL_Select_byte(user, g, idurzadzenia, sql, kolumna);
                // Array lengths 1 and 2 from SQL_Select_byte are read as status: length 1 sets the
                // name output to "Brak" and length 2 to "Błąd 1010"; any other length leaves the
                // echoed name.
                switch (plik.Length)
                {
                    case 1:
                        Nazwa_Towaru_zw = "Brak";
                        break;
                    case 2:
                        Nazwa_Towaru_zw = "Błąd 1010";
                        break;
                }
            }
            return plik;
        }

        /// <summary>
        /// The thumbnail version of A_Obrazek_Produkt: it reads IMGM instead of IMGD and reports
        /// length 2 as "Błąd 1011".
        /// </summary>
        [WebMethod]
        public byte[] A_Obrazek_Produkt_Miniatura(string user, string g, string idurzadzenia, string Nazwa_Towaru, string znacznik, out string zw_znacznik, out string Nazwa_Towaru_zw)
        {
            zw_znacznik = znacznik;
            Nazwa_Towaru_zw = Nazwa_Towaru;
            byte[] plik = new byte[1];
            if (pb1.IsTokenOkIU(user, g, idurzadzenia))
            {
                zw_znacznik = znacznik;
                Nazwa_Towaru_zw = Nazwa_Towaru;
                string sql = string.Format("Select IMGM from PRODUKTY_PARAMETRY where PROD_ID=(Select PROD_ID from produkty Where PROD_NAZWA_ID='{0}')", zmr.ReplaceAmrykany(Nazwa_Towaru));
                string[] kolumna = new string[] { "IMGM" };
                plik = pb1.SQL_Select_byte(user, g, idurzadzenia, sql, kolumna);
                switch (plik.Length)
                {
                    case 1:
                        Nazwa_Towaru_zw = "Brak";
                        break;
                    case 2:
                        Nazwa_Towaru_zw = "Błąd 1011";
                        break;
                }
            }
            return plik;
        }

        /// <summary>
        /// Returns the unread messages for the customer whose KONH_NAZWA equals kierowca, excluding
        /// rows addressed to that same name, and then marks them read. It first fixes a cutoff at
        /// the current highest id_sprawy; both the select and the update are limited to ids up to
        /// that cutoff, so a row added between them with a higher id stays unread for the next
        /// call.
        /// </summary>
        [WebMethod]
        public string A_SMSToCustomerPOCKET(string user, string g, string idurzadzenia, string kierowca, out string numberOfLetters)
        {
            numberOfLetters = "";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
            // isnull(max, 0) makes the cutoff "0" when there are no rows; only the first value of
            // the result is used.
            string ostatni = pb1.SQL_Select(user, g, idurzadzenia, string.Format("Select isnull(max(KS.id_sprawy),0) as ostatni from KONTRAHENCI_SPRAWY KS inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID where DOKOGO != '{0}' and K.KONH_NAZWA = '{0}'", zmr.ReplaceAmrykany(kierowca)), new string[] { "ostatni" })[0];
            if (ostatni.Equals("Błąd")) { return ostatni; }
            string sql = string.Format("Select KS.OPIS,KS.DATA,KS.DOKOGO from KONTRAHENCI_SPRAWY KS\r\n                inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID\r\n                where DOKOGO != '{0}' and(data_odczytu is null  or data_odczytu = '') and\r\n                K.KONH_NAZWA = '{0}' and KS.id_sprawy<={1} ", zmr.ReplaceAmrykany(kierowca), ostatni);
            // A_TakeDate looks only at the array length, three here, to decide that values come in
            // triples and the third is placed after the marker.
            string[] kolumny = new string[] { "Data", "OPIS", "DOKOGO" };
            string sendDateToSender = A_TakeDate(user, g, idurzadzenia, sql, out numberOfLetters, kolumny);


            if (sendDateToSender.Equals("Błąd")) { return sendDateToSender; }
            // Sets data_odczytu to the server's getdate() for the same customer and cutoff; the
            // result of WykonajUPD is not checked, so the messages are returned even if the
            // marking fails.
            sql = string.Format("Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() \r\n                                        Where DOKOGO != '{1}' and KONH_ID = (Select KONH_ID from KONTRAHENCI\r\n                                        WHERE KONH_NAZWA = '{1}') and id_sprawy<={2}", "", zmr.ReplaceAmrykany(kierowca), ostatni);
            pb1.WykonajUPD(user, g, idurzadzenia, sql);

            return sendDateToSender;
        }

        /// <summary>
        /// Runs komenda and walks the flat result in groups of two or three values, depending on
        /// tabela.Length, concatenating each group. Each group is placed in front of the previous
        /// output, so the row order is reversed, and the lengths are prepended the same way so they
        /// stay aligned. For example, pairs "a","bb","c","d" give "cdabb" with "2;3;", and a triple
        /// "x","y","z" gives "xy///\\\z" of length 9.
        /// </summary>
        private string A_TakeDate(string user, string g, string idurzadzenia, string komenda, out string numberOfLetters, string[] tabela)
        {
            string text = ""; numberOfLetters = "";
            string sendDateToSender = "";
            try
            {
                string[] toSend1 = pb1.SQL_Select(user, g, idurzadzenia, komenda, tabela);
                // A single "Błąd" value is the failure signal from SQL_Select; an empty array
                // returns "" with an empty length list.
                if (toSend1.Length == 1 && toSend1[0].Equals("Błąd")) { return "Błąd"; }


                if (tabela.Length == 2)
                {
                    // i points at the second value of each pair, so an odd value left over at the
                    // end is ignored.
                    for (int i = 1; i < toSend1.Length; i = i + 2)
                    {
                        text = toSend1[i - 1] + toSend1[i];
                        sendDateToSender = text + sendDateToSender;
                        numberOfLetters = text.Length + ";" + numberOfLetters;
                    }
                }
                else
                    for (int i = 2; i < toSend1.Length; i = i + 3)
                    {
                        text = toSend1[i - 2] + toSend1[i - 1] + @"///\\\" + toSend1[i];
                        sendDateToSender = text + sendDateToSender;
                        numberOfLetters = text.Length + ";" + numberOfLetters;
                    }
                return sendDateToSender;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:TakeDate" + e.ToString());
                return "Błąd";
            }
        }

        /// <summary>
        /// Inserts one message from kierowca (ODKOGO) to kontrahent (DOKOGO). It looks up ID_TRASY
        /// by a route name equal to kierowca and KONH_ID by the customer name, and returns
        /// "Wyslano" only when WykonajIIN reports "wykonano".
        /// </summary>
        [WebMethod]
        public string A_SMSToServerPOCKET(string user, string g, string idurzadzenia, string kierowca, string kontrahent, string tresc_sms)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }

            // DateTime.Now is formatted with the server's current culture, so SQL Server must be
            // able to parse that text for the DATA column.
            string sql = string.Format("Insert into KONTRAHENCI_SPRAWY(ID_TRASY,ODKOGO,DOKOGO,OPIS,DATA,KONH_ID) " +
                "VALUES((Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}'),'{0}','{1}','{2}','{3}'," +
                "(Select KONH_ID from KONTRAHENCI WHERE KONH_NAZWA='{1}'))", zmr.ReplaceAmrykany(kierowca), zmr.ReplaceAmrykany(kontrahent), zmr.ReplaceAmrykany(tresc_sms), DateTime.Now);
            if (pb1.WykonajIIN(user, g, idurzadzenia, sql).Equals("wykonano"))
            {
                return "Wyslano";
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:SMSToServerPOCKET");
                return "Błąd";
            }
        }

        /// <summary>
        /// Same cutoff, read and mark sequence as A_SMSToCustomerPOCKET, but for rows addressed to
        /// kierowca itself, with no join and pairs of values.
        /// </summary>
        [WebMethod]
        public string A_SMSToDriverPOCKET(string user, string g, string idurzadzenia, string kierowca, out string numberOfLetters)
        {
            numberOfLetters = "";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }

            string ostatni = pb1.SQL_Select(user, g, idurzadzenia, string.Format("Select isnull(max(id_sprawy),0) as ostatni from KONTRAHENCI_SPRAWY where DOKOGO='{0}'", zmr.ReplaceAmrykany(kierowca)), new string[] { "ostatni" })[0];
            if (ostatni.Equals("Błąd")) { return ostatni; }
            string sql = string.Format("Select OPIS,DATA from KONTRAHENCI_SPRAWY where DOKOGO='{0}' and (data_odczytu is null  or data_odczytu='') and id_sprawy<={1}", zmr.ReplaceAmrykany(kierowca), ostatni);
            string[] kolumny = new string[] { "Data", "OPIS" };
            string sendDateToSender = A_TakeDate(user, g, idurzadzenia, sql, out numberOfLetters, kolumny);

            if (sendDateToSender.Equals("Błąd")) { return sendDateToSender; }
            // The update uses the same DOKOGO and cutoff as the select, so it marks exactly the
            // rows that existed when the cutoff was taken.
            sql = string.Format("Update KONTRAHENCI_SPRAWY set data_odczytu=getdate() Where DOKOGO='{1}' and id_sprawy<={2}", "", zmr.ReplaceAmrykany(kierowca), ostatni);
            pb1.WykonajUPD(user, g, idurzadzenia, sql);
            return sendDateToSender;
        }

        /// <summary>
        /// Reports without marking anything read: three comma-separated slots, each "brak" or a
        /// name. For example, unread customer messages plus export files give
        /// "SMSToCustomerPOCKET,brak,Kontrahent". The queries match the two message methods but
        /// have no cutoff.
        /// </summary>
        [WebMethod]
        public string AP_NoweDanePOCKET(string user, string g, string idurzadzenia, string znacznik, string kierowca)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
            if (!A_BezpiecznaNazwa(kierowca)) { return "Błąd"; }

            string dataFromServer = "";
            string[] resultArray = new string[3] { "brak", "brak", "brak" };

            string sql = string.Format("Select KS.OPIS,KS.DATA,KS.DOKOGO from KONTRAHENCI_SPRAWY KS\r\n                inner join KONTRAHENCI K on K.KONH_ID = KS.KONH_ID\r\n                where DOKOGO != '{0}' and(data_odczytu is null  or data_odczytu = '') and\r\n                K.KONH_NAZWA = '{0}' ", zmr.ReplaceAmrykany(kierowca));
            string[] kolumny = new string[] { "Data", "OPIS", "DOKOGO" };
            dataFromServer = pb1.SQL_Select_ciag(user, g, idurzadzenia, sql, kolumny);
            // Any non-empty string from SQL_Select_ciag counts as data being present.
            if (dataFromServer != "")
                resultArray[0] = "SMSToCustomerPOCKET";

            sql = string.Format("Select OPIS,DATA from KONTRAHENCI_SPRAWY where DOKOGO='{0}' and (data_odczytu is null  or data_odczytu='')", zmr.ReplaceAmrykany(kierowca));
            string[] kolumny1 = new string[] { "Data", "OPIS" };
            dataFromServer = pb1.SQL_Select_ciag(user, g, idurzadzenia, sql, kolumny1);
            if (dataFromServer != "")
                resultArray[1] = "SMSToDriverPOCKET";

            // The listing has no try around it, so a missing export folder throws to the caller;
            // AllDirectories means files in subfolders also set the third flag.
            DirectoryInfo dir0 = new DirectoryInfo(@"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP"); // Wczytuję rozmiar i zawartosc katalogu
            IEnumerable<FileInfo> fileList0 = dir0.GetFiles("*.*", SearchOption.AllDirectories);
            if (fileList0.Count() != 0)
                resultArray[2] = "Kontrahent";

            return (resultArray[0] + "," + resultArray[1] + "," + resultArray[2]);
        }

        /// <summary>
        /// Keeps a single current-position row per route by deleting the old row and then inserting
        /// the new one. The delete result is not checked, so if the insert fails the route is left
        /// with no row and the method logs and returns "Błąd".
        /// </summary>
        [WebMethod]
        public string A_Monitorowanie_trasy_Pocket(string user, string g, string idurzadzenia, string pozycja, string kierowca)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
            string sql = string.Format("Delete from kierowca_pozycja_aktualna where ID_TRASY=(Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}')", zmr.ReplaceAmrykany(kierowca));
            pb1.WykonajDEL(user, g, idurzadzenia, sql);
            // Both pozycja and the timestamp are stored as text; DateTime.Now is formatted in the
            // server culture.
            sql = string.Format("Insert into kierowca_pozycja_aktualna(id_trasy,pozycja,data) values((Select ID_TRASY from S_TRASYZAM Where NAZWA_TRASY='{0}'),'{1}','{2}')", zmr.ReplaceAmrykany(kierowca), zmr.ReplaceAmrykany(pozycja), DateTime.Now);
            //Jeżeli nie zostanie dokonana zmiana w row, to poniższe wyrażenie warunkowe zwraca wartość false
            if (pb1.WykonajIIN(user, g, idurzadzenia, sql).Equals("wykonano"))
            {
                return "Wyslano";
            }
            else
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Monitorowanie_trasy_Pocket");
                return "Błąd";
            }
        }

        /// <summary>
        /// Returns the raw bytes of every export file whose name prefix belongs to the customer and
        /// whose last write date equals data. The customer is looked up by KONH_NAZWA + ' ' +
        /// KONH_KOD LIKE kontrahent, the same combined text that A_CustomerName returns, so a name
        /// from the customer list can be passed back here.
        /// </summary>
        [WebMethod]
        public byte[][] AP_FF_Kontrahent_Dzien(string user, string g, string idurzadzenia, string kontrahent, string kierowca, string data, string znacznik, out string pliki_do_wyslania, out string zw_znacznik)
        {
            zw_znacznik = znacznik;
            // Stays "błąd 1015" when the token or name check fails or when no file matches.
            pliki_do_wyslania = "błąd 1015";

            //Dzięki poniższemu wyrażeniu sprawdzam, czy hasło jest prawidłowe. Wpp. zwracana jest wartość false i program nie opuszcza pierwszego wyrażenia if
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "AP_FF_Kontrahent_Dzien")) { return new byte[0][]; }
            if (!A_BezpiecznaNazwa(kierowca)) { return new byte[0][]; }
            string sciezka = @"C:\TALTAVIO_POCKET\" + kierowca + @"\ANDROID\EXP"; ;
            DirectoryInfo dir = new DirectoryInfo(sciezka); // Wczytuję rozmiar i zawartosc katalogu
            IEnumerable<FileInfo> fileList = dir.GetFiles("*.*", SearchOption.AllDirectories);
            int filelenght = fileList.Count();
            List<byte[]> wrapper = new List<byte[]>();


            int numerek = 0;


            string sql3 = string.Format("Select KONH_NAZ_SKROT,KONH_KOD  from KONTRAHENCI where KONH_NAZWA+' '+KONH_KOD like '{0}'", zmr.ReplaceAmrykany(kontrahent));
            string[] kolumny3 = new string[] { "KONH_NAZ_SKROT", "KONH_KOD" };
            // Indexes 0 and 1 are read as the short name and code of the first row; with fewer
            // than two values the indexing throws, and this method has no try to catch it.
            string[] customerName = pb1.SQL_Select(user, g, idurzadzenia, sql3, kolumny3);

            foreach (FileInfo file in fileList)
            {
                if (File.Exists(file.FullName))
                {
                    string[] str = file.Name.Split(new char[] { '_' });
                    string[] dostarka2 = file.Name.Split(new char[] { '.' });

                    // Uses the same prefix-before-'_' rule as A_CustomerName and accepts a match
                    // on either the short name or the code.
                    if (str[0] == customerName[0] || str[0] == customerName[1])
                    {
                        string sciezkax = file.FullName;
                        string modifiedDate = File.GetLastWriteTime(sciezkax).ToShortDateString();
                        // Compares text, so data must be in the server culture's short date format
                        // exactly as ToShortDateString writes it.
                        if (modifiedDate == data)
                        {
                            // Overwritten on each match, so it ends up holding the part before the
                            // first '.' of the last matching file only.
                            pliki_do_wyslania = dostarka2[0];
                            string nazwapliku = Path.GetFileName("EXP");
                            FileInfo file21 = new FileInfo(sciezkax);
                            long dlugoscpliku = file21.Length;
                            double rozmiarMB = Convert.ToDouble(file21.Length / 1000000);
                            BinaryReader b = new BinaryReader(File.Open(sciezkax, FileMode.Open, FileAccess.Read));
                            byte[] plik = b.ReadBytes((int)dlugoscpliku);
                            wrapper.Add(plik);
                            numerek++;
                            b.Close();
                        }
                    }
                }
            }
            return wrapper.ToArray();
        }
        // KATALOGOWY UPLOAD DOWNLOAD
        [WebMethod]
        public string DB_UploadFile_kolejka(string user, string g, string idurzadzenia, string file, string katalog, string plik, string Utworzyl)
        {
            // Queues the content as text in Wymiana_Kolejka under a fixed Serwis value and returns
            // WykonajIIN's status plus ":" and the file name, for example "wykonano:a.txt".
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string sql = string.Format(@"Insert into [Wymiana_Kolejka](Serwis,NazwaKatalogu,NazwaPliku,ZawartoscPlik,Utworzył)
                            Values('{0}','{1}','{2}','{3}','{4}')"
                            , "taltavio_ws", zmr.ReplaceAmrykany(katalog), zmr.ReplaceAmrykany(plik), zmr.ReplaceAmrykany(file), zmr.ReplaceAmrykany(Utworzyl));
                return pb1.WykonajIIN(user, g, idurzadzenia, sql) + ":" + plik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DB_UploadFile_kolejka" + e.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string DB_UploadFile(string user, string g, string idurzadzenia, string file, string katalog, string plik, string Utworzyl)
        {
            // Same insert as DB_UploadFile_kolejka, but into Wymiana_Katalogi, the table that
            // DB_Download, DB_DelFile and DB_ListaPlikow read and change.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                string sql = string.Format(@"Insert into [Wymiana_Katalogi](Serwis,NazwaKatalogu,NazwaPliku,ZawartoscPlik,Utworzył)
                            Values('{0}','{1}','{2}','{3}','{4}')"
                            , "taltavio_ws", zmr.ReplaceAmrykany(katalog), zmr.ReplaceAmrykany(plik), zmr.ReplaceAmrykany(file), zmr.ReplaceAmrykany(Utworzyl));
                return pb1.WykonajIIN(user, g, idurzadzenia, sql) + ":" + plik;
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DB_UploadFile" + e.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string DB_Download(string user, string g, string idurzadzenia, string katalog, string plik)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                // With several rows for the same folder and file name, "top 1 ... order by countt"
                // returns the one with the lowest countt.
                string sql = string.Format(@"SELECT top 1 ZawartoscPlik FROM [Wymiana_Katalogi] where Serwis='taltavio_ws'"
                                                                                                    + " and NazwaKatalogu='" + zmr.ReplaceAmrykany(katalog) + "'"
                                                                                                    + " and NazwaPliku='" + zmr.ReplaceAmrykany(plik) + "'"
                                                                                                    + " order by countt");
                string[] kolumna = new string[] { "ZawartoscPlik" };
                return pb1.SQL_Select(user, g, idurzadzenia, sql, kolumna)[0];
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DB_Download" + e.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string DB_DelFile(string user, string g, string idurzadzenia, string katalog, string plik)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }
                // Removes every row that matches the folder and file name, not only one.
                string sql = string.Format(@"Delete from [Wymiana_Katalogi] where Serwis='taltavio_ws'"
                                                                                                + " and NazwaKatalogu='" + zmr.ReplaceAmrykany(katalog) + "'"
                                                                                                + " and NazwaPliku='" + zmr.ReplaceAmrykany(plik) + "'");
                return pb1.WykonajDEL_pusta(user, g, idurzadzenia, sql);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:DB_DelFile" + e.ToString());
                return "Błąd";
            }
        }

        [WebMethod]
        public string DB_ListaPlikow(string user, string g, string idurzadzenia, string katalog)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) { return "Błąd"; }

                // File names come back ordered by countt, joined into one string by
                // SQL_Select_ciag_PZ_pusta.
                string sql = string.Format(@"SELECT NazwaPliku FROM [Wymiana_Katalogi] where Serwis='taltavio_ws'"
                                                                                                    + " and NazwaKatalogu='" + zmr.ReplaceAmrykany(katalog) + "'"
                                                                                                    + " order by countt");
                string[] kolumna = new string[] { "NazwaPliku" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, sql, kolumna);
            }
            catch (Exception e)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:FF_UploadFileFromMobile" + e.ToString());
                return "Błąd";
            }
        }

        // SERWER DO URZĄDZENIA SERWER Z URZĄDZENIA

        //programy pisane bezpośrednio w androidzie
        [WebMethod]
        public string sk_WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane)
        {
            // The token is checked here, in the wrapper, and WyslijDoSerwera does no check of its
            // own, so any new caller must check first; the table name passed is a fixed string.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "sk_WyslijDoSerwera")) { return "błąd"; }
            return WyslijDoSerwera(user, g, idurzadzenia, licencja, nazwa, wersja, dane, "sk_dane_do_serwera");
        }
        //programy pisane bezpośrednio w androidzie
        [WebMethod]
        public string em_WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "em_WyslijDoSerwera")) { return "błąd"; }
            return WyslijDoSerwera(user, g, idurzadzenia, licencja, nazwa, wersja, dane, "em_dane_do_serwera");
        }

        /// <summary>
        /// Inserts one record into the table named by tablica, which is placed into the SQL as is,
        /// and returns "Wyslano" only on "wykonano".
        /// </summary>
        public string WyslijDoSerwera(string user, string g, string idurzadzenia, string licencja, string nazwa, string wersja, string dane, string tablica)
        {
            try
            {
                string sql = string.Format("Insert into {4}(licencja,nazwa,wersja,dane) VALUES('{0}','{1}','{2}','{3}')",
                        zmr.ReplaceAmrykany(licencja), zmr.ReplaceAmrykany(nazwa), zmr.ReplaceAmrykany(wersja), zmr.ReplaceAmrykany(dane), tablica);

                if (pb1.WykonajIIN(user, g, idurzadzenia, sql).Equals("wykonano"))
                    return "Wyslano";
                else
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WyslijDoSerwera:" + tablica);
                    return "błąd";
                }
            }
            catch (Exception e)
            {
                string message = "Bład:sk_WyslijDoSerwera:" + tablica + ":" + e.ToString();
                pb1.dologuBłądIU(user, g, idurzadzenia, message);
                return "błąd";
            }
        }

        //programy pisane bezpośrednio w androidzie
        [WebMethod]
        public string sk_PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "sk_PobierzDoUrzadzenia")) { return "błąd"; }
            return PobierzDoUrzadzenia(user, g, idurzadzenia, licencja, "sk_dane_do_urzadzenia");
        }

        //programy pisane bezpośrednio w androidzie
        [WebMethod]
        public string em_PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "em_PobierzDoUrzadzenia")) { return "błąd"; }
            return PobierzDoUrzadzenia(user, g, idurzadzenia, licencja, "em_dane_do_urzadzenia");
        }

        /// <summary>
        /// Takes the record with the highest countt for the licence, copies it to the table with
        /// "_archiwum" appended, deletes it from the source, and returns nazwa, wersja and dane
        /// joined by a marker. Each call therefore hands out one record, newest first, and returns
        /// "!pusta!" once none are left.
        /// </summary>
        public string PobierzDoUrzadzenia(string user, string g, string idurzadzenia, string licencja, string tablica)
        {
            try
            {
                string sql = string.Format("Select top 1 nazwa,wersja,dane,countt from {1} where licencja='{0}' order by countt desc", zmr.ReplaceAmrykany(licencja), tablica);
                string[] kolumna = new string[] { "nazwa", "wersja", "dane", "countt" };
                string[] toSend1 = pb1.SQL_Select(user, g, idurzadzenia, sql, kolumna);

                // An empty first value means no row matched; "Błąd" is the failure signal from
                // SQL_Select.
                if (toSend1[0].Equals(""))
                    return "!pusta!";

                if (toSend1[0].Equals("Błąd"))
                    return "błąd";

                sql = string.Format("Insert into {1}_archiwum(licencja,nazwa,wersja,dane) select licencja,nazwa,wersja,dane from {1} where countt='{0}'", zmr.ReplaceAmrykany(toSend1[3]), tablica);

                // The delete runs only after the archive copy succeeds; if the delete then fails,
                // the record exists in both tables and the caller gets "błąd".
                if (pb1.WykonajIIN(user, g, idurzadzenia, sql).Equals("wykonano"))
                {
                    sql = string.Format("Delete from {1} where countt={0}", zmr.ReplaceAmrykany(toSend1[3]), tablica);
                    if (pb1.WykonajDEL(user, g, idurzadzenia, sql).Equals("wykonano"))
                        return toSend1[0] + "!nmjk$12*" + toSend1[1] + "!nmjk$12*" + toSend1[2];
                    else
                        return "błąd";
                }
                else
                    return "błąd";
            }
            catch (Exception e)
            {
                string message = "błąd:PobierzDoUrzadzenia:" + tablica + ":" + e.ToString();
                pb1.dologuBłądIU(user, g, idurzadzenia, message);
                return "błąd";
            }
        }

    }
}
