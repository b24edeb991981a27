/*
 * Serves a warehouse client over ASMX. Most operations first validate the caller with
 * pb1.IsTokenOkIU. They then splice caller values, each passed through zmr.ReplaceAmrykany, into a
 * T-SQL text, run it with one of pb1's select or execute helpers, and return a flat string, with
 * "Błąd" for a failed check or a caught exception. Barcode lookups turn a scanned code into
 * '#'-separated product and batch fields, listing methods return the rows behind the client's pick
 * lists, and stock queries sum STANY_MAGAZYNOWE rows. The Dodaj_DOK methods return the new
 * header's DDOUT_ID, which callers pass as ZwrotId to Dodaj_PZ_PozycjeEAN so lines land in the
 * matching "_ZAWART" table, with zmm's setmagazyn calls run around each line change. The four
 * helper fields are the only instance state, and several operations hand their work straight to
 * zms or zmm.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace solmevel
{
    /// <summary>
    /// Opis podsumowujący dla ws_emag
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ws_emag : System.Web.Services.WebService
    {
        /// <summary>
        /// Database gateway used by almost every method: token checks, the dologuIU/dologuBłądIU
        /// log calls, the select helpers and the execute helpers. SQL_Select returns a string array
        /// in column-list order, the "ciag" variants return one string, and a "wykonano" result
        /// from an execute helper is what the code treats as success. Pskr() names the product
        /// short-name column and Spartie() the batch table spliced into many queries. As instance
        /// field initializers, all four helpers are built anew for every ws_emag instance.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "emag");
        /// <summary>
        /// zmr supplies ReplaceAmrykany, which wraps caller values before they are placed in query
        /// text. It also supplies Magazyn2 for document-number suffixes, Dat for the date-range
        /// condition in Zwroc_Dok and varlong for turning id_poz text into a number.
        /// </summary>
        private Proste zmr = new Proste();
        /// <summary>
        /// zms handles login, logout, user lists and device-kind lookups, plus the program and user
        /// settings that are read or saved by Drukuj, Wypisz_rodzaje_dokumentow and the shop sales
        /// report.
        /// </summary>
        private ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// zmm receives delegated document and line creation from Dodaj_DOK_konh_naz_skrot and
        /// Dodaj_Pozycje_naz_skrot. It also receives the setmagazyn calls that Dodaj_PZ_PozycjeEAN
        /// makes around each line change.
        /// </summary>
        private ws_emag_procs zmm = new ws_emag_procs();

        /// <summary>
        /// Login is delegated to zms with the module tag "ActEMagazyn". SYS_Wyloguj and
        /// SYS_ListaUserow pass the same tag, so all three address one module. Unlike most methods
        /// here, this one does no token check of its own.
        /// </summary>
        [WebMethod]
        public string SYS_CzyLogowanieOk(string user, string g, string stanowisko, string Password)
        {
            return zms.SYS_CzyLogowanieOk_prv(user, g, stanowisko, Password, "ActEMagazyn");
        }
        /// <summary>
        /// Has no [WebMethod] attribute, so ASMX does not publish it as an operation. It resolves a
        /// scanned code to product fields or, failing that, batch fields. It returns "Brak" when
        /// both lookups come back empty or when an exception is caught.
        /// </summary>
        public string Nazawa_Produktu_Po_EAN(string user, string g, string idurzadzenia, string EAN)
        {
            // The token check sits outside the try, so a rejection returns "Błąd" without this
            // method writing an error log entry.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            try
            {
                String prod = "";
                pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:" + EAN);
                // Stripping Environment.NewLine and spaces means the length test below counts only
                // code characters. A lone trailing CR or LF that survives is cut later by
                // TrimEnd('\r','\n').
                EAN = EAN.Replace(Environment.NewLine,"");
                EAN = EAN.Replace(" ","");
                // Codes longer than 13 characters are treated as a chain of prefix-plus-field
                // blocks. Anything shorter is treated as a plain product code and matched
                // directly.
                if (EAN.Length > 13)
                {
                    string Pean = "";
                    int poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Len(" + EAN.Length + ") > 13:"+EAN);
                    // dl keeps the real length for the loop bound. The 21 padding spaces keep
                    // Substring reads near the end (up to 4 prefix characters or 14 field
                    // characters past a jump) inside the string instead of throwing.
                    int dl = EAN.Length;
                    EAN = EAN + "                     ";
                    // Walks the code one prefix at a time: a recognised prefix jumps past itself
                    // plus a fixed field width, and any other character advances by one. Only the
                    // "02" block is kept, in Pean. Example: "0205901234567890" (16 chars) matches
                    // "02" at 0, so Pean becomes "05901234567890", poz jumps to 16 and the loop
                    // ends.
                    while (poz < dl)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "poz:" + poz + ":wyc:" + EAN.Substring(poz, 2));
                        // Two-character prefixes are tested before the three- and four-character
                        // ones. "412", "240" and "3302" reach their branches because no
                        // two-character prefix shares their first two digits. The "10" and "37"
                        // blocks are skipped here by fixed widths of 10 and 5, unlike the boundary
                        // scanning in Nazawa_Produktu_Po_EAN_NEPI.
                        if (EAN.Substring(poz, 2).Equals("00"))
                        {poz += 2; poz += 18;}
                        else if (EAN.Substring(poz, 2).Equals("01"))
                        { poz += 2; poz += 14;}
                        else if (EAN.Substring(poz, 2).Equals("02"))
                        { poz += 2; pb1.dologuIU(user, g, idurzadzenia, "Pean:" + EAN.Substring(poz, 14).Trim()); Pean = EAN.Substring(poz, 14).Trim(); poz += 14;}
                        else if (EAN.Substring(poz, 2).Equals("11"))
                        { poz += 2; poz += 6;}
                        else if (EAN.Substring(poz, 2).Equals("13"))
                        { poz += 2; poz += 6;}
                        else if (EAN.Substring(poz, 2).Equals("15"))
                        { poz += 2; poz += 6;}
                        else if (EAN.Substring(poz, 2).Equals("17"))
                        { poz += 2; poz += 6;}
                        else if (EAN.Substring(poz, 2).Equals("10"))
                        { poz += 2; poz += 10;}
                        else if (EAN.Substring(poz, 2).Equals("37"))
                        { poz += 2; poz += 5;}
                        else if (EAN.Substring(poz, 3).Equals("412"))
                        { poz += 3; poz += 13;}
                        else if (EAN.Substring(poz, 3).Equals("240"))
                        { poz += 3; poz += 10;}
                        else if (EAN.Substring(poz, 4).Equals("3302"))
                        { poz += 4; poz += 6;}
                        else
                            poz++;
                    }
                    // Drops the padding again. The full composite code, not Pean, is what the
                    // batch fallback below compares with KODEan.
                    EAN = EAN.Substring(0, dl);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:KON:" + Pean);
                    // Looks the product up by the extracted Pean using LIKE, with a constant 0 in
                    // the id_parti slot. This gives a product hit and a batch hit the same
                    // three-field shape.
                    string byc1 = string.Format("Select top 1 PROD_NAZWA_ID,PROD_ID,0 as id_parti from PRODUKTY Where PROD_kod_ean like '{0}'"
                        , zmr.ReplaceAmrykany(Pean));
                    string[] wyn1 = { "PROD_NAZWA_ID", "PROD_ID", "id_parti" };
                    prod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc1, wyn1);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:prod:" + prod);
                }
                else
                {
                    // Short-code path: the code itself, with trailing CR/LF trimmed, is matched
                    // against prod_kod_ean.
                    string byc1 = string.Format("Select top 1 PROD_NAZWA_ID,PROD_ID,0 as id_parti from PRODUKTY where prod_kod_ean like '{0}'"
                        , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                    string[] wyn1 = { "PROD_NAZWA_ID", "PROD_ID", "id_parti" };
                    prod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc1, wyn1);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN:prod:" + prod);
                }
                // A product hit ends the method. Otherwise the batch table named by pb1.Spartie()
                // is searched by exact KODEan equality, newest id_parti first.
                if (!prod.Equals("")) return prod;
                string byc = string.Format("SELECT top 1 id_parti,prod_id,Numer_parti,POJEMNOSC_OPAKOWNIA,Konh_id,Termin_waznosci,(Select TOP 1 PROD_NAZWA_ID from PRODUKTY where PRODUKTY.PROD_ID=s_partie.prod_id) as PROD_NAZWA_ID FROM "+pb1.Spartie()+" as s_partie where KODEan='{0}' order by id_parti desc"
                    , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                // The requested order (name, product id, batch id) differs from the SELECT column
                // order. The output therefore mirrors the product lookup's name, id, 0 layout,
                // with the real batch id in third place.
                string[] wyn = { "PROD_NAZWA_ID", "prod_id", "id_parti" };
                prod = pb1.SQL_Select_ciag(user, g, idurzadzenia, byc, wyn);
                pb1.dologuIU(user, g, idurzadzenia, "prod:" + prod);
                if (!prod.Equals("")) return prod;

            }
            catch (Exception ep)
            {
                // Exceptions are logged, and the method then falls through to "Brak" rather than
                // returning "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Nazawa_Produktu_Po_EAN:" +
                ep);
            }
            return "Brak";
        }
        /// <summary>
        /// Published variant that always returns a fixed '#'-separated record:
        /// name#prodid#code#batch#quantity#expiry#sscc#counts#id_parti#, where the first two fields
        /// come from prod. Barcode blocks are parsed first. The values are then replaced by the
        /// batch-table row whenever a batch exists for the resolved product code.
        /// </summary>
        [WebMethod]
        public String Nazawa_Produktu_Po_EAN_NEPI(string user, string g, string idurzadzenia, string EAN,string iddpz)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia,"    I")) return "Błąd";
            try
            {
                // Each P-variable keeps the first occurrence of its block. Later repeats in the
                // same scan are logged but ignored because of the Equals("") guards.
                String prod = "";
                string PEan = "";
                string Pparti = "";
                string Pilo = "";
                string Pter = "";
                string Psscc = "";
                pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:" + EAN);
                EAN = EAN.Replace(Environment.NewLine, "");
                EAN = EAN.Replace(" ", "");
                if (EAN.Length > 13)
                {
                    int poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Len(" + EAN.Length + ") > 13:" + EAN);
                    // EAN is never padded in place here. Every read uses EAN plus 21 spaces, so
                    // reads past the end return spaces that Trim removes, while the loop bound
                    // stays the real length.
                    while (poz < EAN.Length)
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "poz:" + poz + ":wyc:" + (EAN+ "                     ").Substring(poz, 2));
                        // The "00" prefix carries an 18-character field, which is stored in Psscc.
                        if ((EAN + "                     ").Substring(poz, 2).Equals("00"))
                        { 
                            poz += 2;
                            pb1.dologuIU(user, g, idurzadzenia, "Sccc:" + (EAN + "                     ").Substring(poz, 18).Trim());
                            if (Psscc.Equals("")) Psscc = (EAN + "                     ").Substring(poz, 18).Trim();
                            poz += 18; 
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("01"))
                        {
                            poz += 2; poz += 14;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("02"))
                        {
                            // The "02" prefix carries a 14-character field. A 14-character value
                            // starting with '0' loses that zero: "05901234567890" becomes the
                            // 13-character "5901234567890", which then feeds both the product and
                            // batch lookups.
                            poz += 2; pb1.dologuIU(user, g, idurzadzenia, "Pean:" + (EAN + "                     ").Substring(poz, 14).Trim());
                            if (PEan.Equals(""))
                            {
                                PEan = (EAN + "                     ").Substring(poz, 14).Trim();
                                if (PEan.Length == 14 && (PEan+"      ").Substring(0, 1).Equals("0"))
                                {
                                    PEan = PEan.Substring(1, 13);
                                }
                            }
                            poz += 14;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("11"))
                        {
                            poz += 2; poz += 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("13"))
                        {
                            poz += 2; poz += 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("15"))
                        {
                            poz += 2; poz += 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("17"))
                        {
                            // The "17" prefix carries a 6-character field, stored in Pter as raw
                            // text with no date parsing.
                            poz += 2;pb1.dologuIU(user, g, idurzadzenia, "ZuzycDo:" + (EAN + "                     ").Substring(poz, 6).Trim());
                            if (Pter.Equals("")) Pter = (EAN + "                     ").Substring(poz, 6).Trim();
                            poz += 6;
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("10"))
                        {
                            // The "10" block is variable length. After the prefix, at least 4
                            // characters are taken, then the scan stops at the first listed prefix
                            // (or "99"), at the end of the code, or after 20 characters. Example:
                            // for "10LOT1217250630", p1 = 2 and checking starts at 6 ("21", no
                            // match) and stops at 7 ("17"). Pparti becomes "LOT12", and the main
                            // loop resumes at "17", giving Pter = "250630".
                            poz += 2; 
                            int p1 = poz;
                            poz += 4; 
                            while (poz < EAN.Length && (poz - p1) < 20)
                            {
                                // The stop list holds the prefixes handled by the main loop plus
                                // "99", without "01" and "10".
                                if ((EAN + "                     ").Substring(poz, 2).Equals("00") || (EAN + "                     ").Substring(poz, 2).Equals("02")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("11") || (EAN + "                     ").Substring(poz, 2).Equals("13")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("15") || (EAN + "                     ").Substring(poz, 2).Equals("17")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("37")
                                    || (EAN + "                     ").Substring(poz, 3).Equals("412") || (EAN + "                     ").Substring(poz, 3).Equals("240")
                                    || (EAN + "                     ").Substring(poz, 4).Equals("3302")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("99"))
                                    break;
                                pb1.dologuIU(user, g, idurzadzenia, "Partia:liczę:"+poz);
                                poz++;
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:i-gg" + (poz - p1));
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:"+(EAN + "                     ").Substring(p1, poz - p1).Trim());
                            // Only the first "10" block is stored. poz is left at the stop
                            // position, so the main loop resumes on the next prefix.
                            if (Pparti.Equals("")) Pparti = (EAN + "                     ").Substring(p1, poz - p1).Trim();
                            pb1.dologuIU(user, g, idurzadzenia, "Partia:i:" + poz);
                        }
                        else if ((EAN + "                     ").Substring(poz, 2).Equals("37"))
                        {
                            // The "37" block works the same way, with a minimum of 3 characters
                            // and a cap of 8, and fills Pilo.
                            poz += 2;
                            int p1 = poz;
                            poz += 3;
                            while (poz < EAN.Length && (poz - p1) < 8)
                            {
                                if ((EAN + "                     ").Substring(poz, 2).Equals("00") || (EAN + "                     ").Substring(poz, 2).Equals("02")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("11") || (EAN + "                     ").Substring(poz, 2).Equals("13")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("15") || (EAN + "                     ").Substring(poz, 2).Equals("17")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("37")
                                    || (EAN + "                     ").Substring(poz, 3).Equals("412") || (EAN + "                     ").Substring(poz, 3).Equals("240")
                                    || (EAN + "                     ").Substring(poz, 4).Equals("3302")
                                    || (EAN + "                     ").Substring(poz, 2).Equals("99"))
                                    break;
                                pb1.dologuIU(user, g, idurzadzenia, "liczę:"+poz);
                                poz++;
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "liczę:i-gg"+(poz - p1));
                            pb1.dologuIU(user, g, idurzadzenia, "Ilość:" + (EAN + "                     ").Substring(p1, poz - p1).Trim());
                        if (Pilo.Equals("")) Pilo = (EAN + "                     ").Substring(p1, poz - p1).Trim();
                            pb1.dologuIU(user, g, idurzadzenia, "liczę:i:" + poz);
                        }
                        else if ((EAN + "                     ").Substring(poz, 3).Equals("412"))
                        {
                            // The "412", "240" and "3302" blocks are skipped by fixed widths of
                            // 13, 10 and 6 characters and are not stored.
                            poz += 3;
                            poz += 13;
                        }
                        else if ((EAN + "                     ").Substring(poz, 3).Equals("240"))
                        {
                            poz += 3;
                            poz += 10;
                        }
                        else if ((EAN + "                     ").Substring(poz, 4).Equals("3302"))
                        {
                            poz += 4;
                            poz += 6;
                        }
                        else
                            poz++;
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:EAN:" + PEan);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:PAR:" + Pparti);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:ILO:" + Pilo);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:TER:" + Pter);
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:SSCC:" + Psscc);


                    // The product lookup runs only when a "02" block was found. Without one, prod
                    // stays empty unless the batch lookup below fills it.
                    if (PEan != "")
                    {
                        string byc1 = string.Format("Select top 1 PROD_NAZWA_ID,PROD_ID from PRODUKTY Where PROD_kod_ean like '{0}'"
                            , zmr.ReplaceAmrykany(PEan));
                        string[] wyn1 = { "PROD_NAZWA_ID", "PROD_ID" };
                        prod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc1, wyn1);
                        pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:NAZ:" + prod);
                    }
                }
                else
                {
                    // For a short code, the code itself becomes PEan, so the batch lookup and the
                    // second output field use it unchanged.
                    PEan = EAN;
                    if (EAN.TrimEnd('\r', '\n') != "")
                    {
                        string byc1 = string.Format("Select TOP 1 PROD_NAZWA_ID,PROD_ID from PRODUKTY where prod_kod_ean like '{0}'"
                            , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                        string[] wyn1 = { "PROD_NAZWA_ID", "PROD_ID" };
                        prod = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc1, wyn1);
                        pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:prod:" + prod);

                    }

                }
                // Looks up the batch by PEan with exact KODEan equality, newest batch first.
                // Konh_id is selected but not requested, so the helper's array holds six values in
                // wyn order.
                string id_parti = "";
                string byc = string.Format("SELECT top 1 id_parti,prod_id,Numer_parti,POJEMNOSC_OPAKOWNIA,Konh_id,Termin_waznosci,(Select TOP 1 PROD_NAZWA_ID from PRODUKTY where PRODUKTY.PROD_ID=s_partie.prod_id) as PROD_NAZWA_ID FROM "+pb1.Spartie()+" as s_partie where KODEan='{0}' order by id_parti desc"
                    , zmr.ReplaceAmrykany(PEan));
                string[] wyn = { "id_parti", "prod_id", "Numer_parti", "POJEMNOSC_OPAKOWNIA", "Termin_waznosci","PROD_NAZWA_ID" };
                string[] wynik=pb1.SQL_Select(user, g, idurzadzenia, byc, wyn);
                try
                {
                    // An empty first value is turned into an exception. Like an index failure on a
                    // short array, it lands in the catch and leaves the parsed barcode values in
                    // place.
                    if (wynik[0].Equals("")) throw new IndexOutOfRangeException();
                    // A found batch overrides the scanned data: Pparti, Pilo and Pter take
                    // Numer_parti, POJEMNOSC_OPAKOWNIA and Termin_waznosci, and prod becomes
                    // name#prod_id from that row.
                    id_parti = wynik[0];
                    Pparti = wynik[2];
                    Pilo = wynik[3];
                    Pter = wynik[4];
                    prod = wynik[5]+"#"+wynik[1];
                }
                catch
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + byc);
                }
                string ppodpis = "";
                if (!prod.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Nazawa_Produktu_Po_EAN_nepi:ODP:"+prod+"#"+ PEan+"#"+ Pparti+"#"+ Pilo+"#"+ Pter+"#"+ Psscc+"#"+ id_parti+"#");
                    // With a product found and a non-empty iddpz, the counts field becomes the
                    // package total and stock total of that DOK_PZ document's lines. For example,
                    // sums of 3 and 36 give "3/36".
                    if (iddpz != "")
                    {
                        ppodpis = Zwroc_Dok_PZ_ZAWART_sumailoscopakowan(user, g, idurzadzenia, iddpz) + "/" +
                            Zwroc_Dok_PZ_ZAWART_sumailoscmag(user, g, idurzadzenia, iddpz);
                    }

                }
                // prod normally holds two '#'-separated fields, so "#" keeps the field count when
                // nothing matched. Example: an unknown short code "123" returns "##123#######".
                if (prod.Equals("")) prod = "#";
                return prod + "#" + PEan + "#" + Pparti + "#" + Pilo + "#" + Pter + "#" + Psscc+"#"+ ppodpis+"#"+id_parti+"#";
            }
            catch (Exception ep)
            {
                // Unlike the plain variant, a caught exception here returns "Błąd".
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Nazawa_Produktu_Po_EAN_NEPI:" +
                ep);
                return "Błąd";
            }
        }

        /// <summary>
        /// Not published. Returns ZDDOUT_CENA_N from a DOK_PZ line whose product's EAN matches with
        /// LIKE. With TOP 1 and no ORDER BY, the query does not fix which matching line supplies
        /// the price.
        /// </summary>
        public string Pobierz_Cene_Produktu(string user, string g, string idurzadzenia, string EAN)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            string byc = string.Format("Select top 1 PZZ.[ZDDOUT_CENA_N] from DOK_PZ_ZAWART AS PZZ inner join PRODUKTY AS P on P.PROD_ID=PZZ.PROD_ID WHERE [prod_kod_ean] like '{0}'"
                , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
            string[] wyn = { "ZDDOUT_CENA_N" };
            String Cena = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            return Cena;
        }

        /// <summary>
        /// Not published. Inserts a product numbered after the current maximum. The first select
        /// only tests whether PRODUKTY has any row: a non-empty result uses max(prod_numer_id)+1,
        /// and an empty one starts numbering at 1.
        /// </summary>
        public string Dodaj_nowy_produkt_do_bazy(string user, string g, string idurzadzenia, string vat, string nazwa, string jednostka, string EAN, string Nazwa_Skrocona)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
            string sql;
            sql = "Select * from PRODUKTY";
            string[] wyn = { "Prod_Numer_ID" };
            if (pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, sql, wyn) != "")
            { sql = string.Format("Insert into Produkty(Prod_Numer_ID,STVAT_ID,PROD_JED,PROD_NAZWA_ID,PROD_KOD_EAN,PROD_KOD) Values((Select max(prod_numer_id)+1 from Produkty),'{0}','{1}','{2}','{3}','{4}')", zmr.ReplaceAmrykany(vat), zmr.ReplaceAmrykany(jednostka), zmr.ReplaceAmrykany(nazwa), zmr.ReplaceAmrykany(EAN), zmr.ReplaceAmrykany(Nazwa_Skrocona)); }
            else
            { sql = string.Format("Insert into Produkty(Prod_Numer_ID,STVAT_ID,PROD_JED,PROD_NAZWA_ID,PROD_KOD_EAN,PROD_KOD) Values(1,'{0}','{1}','{2}','{3}','{4}')", zmr.ReplaceAmrykany(vat), zmr.ReplaceAmrykany(jednostka), zmr.ReplaceAmrykany(nazwa), zmr.ReplaceAmrykany(EAN), zmr.ReplaceAmrykany(Nazwa_Skrocona)); }
            // The execute helper's "wykonano" is translated to "Produkt dodany". Any other text is
            // returned to the caller unchanged.
            string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, sql);
            if (wynik.Equals("wykonano")) { wynik = "Produkt dodany"; }
            return wynik;
        }
        ////////////////////////////////////
        ///PRODUKTY
        //////////////////////////////////////////////////


        //--------Surowce------------
        //surowce
        [WebMethod]
        public string Wypisz_Surowce(string user, string g, string idurzadzenia)
        {
            // Lists the distinct short names (column chosen by pb1.Pskr()) of products with both
            // prod_on and act_buy set, sorted by that name. The ?? "" keeps the requested column
            // list free of null if Pskr() returns null.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce")) return "Błąd";
            string byc = string.Format("SELECT DISTINCT p." + pb1.Pskr() + " FROM produkty as p where p.prod_on<>0 and p.act_buy<>0 order by p." + pb1.Pskr()
                );
            string[] wyn = { pb1.Pskr() ?? "" };
            return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
        }

        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynie(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "eMAG_Wypisz_Surowce_skrot_na_magazynie")) return "Błąd";
                // Short names of products owning at least one batch with a non-empty Numer_parti
                // and a positive stock total (rounded to 3 decimals) in the warehouse named mag.
                // isnull turns "no stock rows" into 0, so such batches are excluded.
                string byc = string.Format(@"SELECT DISTINCT 
                        p." + pb1.Pskr() + @" FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id where Numer_parti<>'' 
                     and isnull((Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc FROM[STANY_MAGAZYNOWE] as SM 
                    inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id 
                    WHERE sm.id_parti = sp.id_parti 
                    and sm.prod_id = sp.prod_id 
                    and m.[nazwa] = '{0}'),0)> 0
                 order by p." + pb1.Pskr()
                    , zmr.ReplaceAmrykany(mag));
                string[] wyn = { pb1.Pskr() ?? "" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Surowce_skrot_na_magazynie:" +
                ep);
                return "Błąd";
            }
        }

        /// <summary>
        /// Not published. Builds a one-row report card for a shop and a product: yesterday's and
        /// today's orders, yesterday's and today's sales, yesterday's returns, the last sales time
        /// and the current shop stock, each as a labelled text field.
        /// </summary>
        public string Wypisz_Produkty_skrot_na_sklepie_odp(string user, string g, string idurzadzenia, string sklep_skrot, string prod_skrot)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie_odp")) return "Błąd";
                string byc0 = "";
                string byc1 = "";
                string byc2 = "";


                // The setting "sklepywosobnejbazie" lists other databases holding sales documents,
                // separated by ';'. An empty value means sales are read from local tables.
                string ss =
                    zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "sklepywosobnejbazie");
                if (!ss.Equals(""))
                {
                    // For each listed database, three fragments are appended: byc0 sums
                    // yesterday's sales, byc1 today's, and byc2 gives the latest operation time.
                    // Example: "A;B" yields byc0 =
                    // replace(cast((0+isnull(..A..,0)+isnull(..B..,0)) as nvarchar), '.000000',
                    // ''), adding both databases' totals.
                    string[] baza = ss.Split(';');
                    int ii = 0;
                    // Opening with "(0" lets every loop pass append "+isnull(...)" and still form
                    // a valid sum. The matching ") as nvarchar), ..." tail is added after the
                    // loop.
                    byc0 = string.Format("replace(cast((0");
                    byc1 = string.Format("replace(cast((0");
                    // byc2 starts as '' and joins strings. With several databases, each one's
                    // latest time (or '-') is concatenated back to back.
                    byc2 = string.Format("''");
                    for (ii = 0; ii < baza.Count(); ii++)
                    {
                        // The "+ 1" on the document date selects yesterday: a document from
                        // yesterday, plus one day, has today's year, month and day. Remote shops
                        // are tied to the local shop through matching konh_kod, and remote
                        // products through the short-name column, rather than through ids.
                        byc0 +=
                            string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and p." + pb1.Pskr() + @" = p2." + pb1.Pskr() + @") ,0)", zmr.ReplaceAmrykany(sklep_skrot), baza[ii]);
                        byc1 +=
                            string.Format(@"+isnull((select round(sum(dzz.zddout_ilosc), 3)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and p." + pb1.Pskr() + @" = p2." + pb1.Pskr() + @") ,0)", zmr.ReplaceAmrykany(sklep_skrot), baza[ii]);
                        byc2 +=
                            string.Format(@"+isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                    from [{1}].dbo.[dok_par] as dz inner join [{1}].dbo.[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join [{1}].dbo.kontrahenci as s2 on dz.id_sklepu = s2.konh_id
                                    inner join [{1}].dbo.produkty    as p2 on dzz.prod_id = p2.prod_id
                                    inner join kontrahenci           as s  on s.konh_kod = s2.konh_kod
                                     where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                      and p." + pb1.Pskr() + @" = p2." + pb1.Pskr() + @"
                                      order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot), baza[ii]);
                    }
                    byc0 +=
                        @")  as nvarchar), '.000000', '')";
                    byc1 +=
                        @")  as nvarchar), '.000000', '')";
                    byc2 +=
                        @"+''";
                }
                else
                {
                    // Single-database case: the same three values come straight from the local
                    // dok_par tables, each already wrapped to show '-' when no document matched.
                    byc0 =
                    string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst + 1) = year(getdate()) and month(dz.ddout_data_wyst + 1) = month(getdate())  and day(dz.ddout_data_wyst + 1) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                    byc1 =
        string.Format(@"isnull((select replace(cast(round(sum(dzz.zddout_ilosc), 3) as nvarchar), '.000000', '')
                                    from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                    inner join kontrahenci as s on dz.id_sklepu = s.konh_id
                                    where s.[konh_naz_skrot] = '{0}'
                                      and year(dz.ddout_data_wyst ) = year(getdate()) and month(dz.ddout_data_wyst ) = month(getdate())  and day(dz.ddout_data_wyst ) = day(getdate())
                                      and dzz.prod_id = p.prod_id) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                    byc2 =
        string.Format(@"isnull((select top 1 cast(dzz.zdata_operacji as nvarchar)
                                     from[dok_par] as dz inner join[dok_par_zawart] as dzz on dz.ddout_id = dzz.ddout_id
                                     inner join kontrahenci as s on dz.konh_id = s.konh_id
                                     where s.[konh_naz_skrot] = '{0}'
                                       and year(dz.ddout_data_wyst) = year(getdate()) and month(dz.ddout_data_wyst) = month(getdate())  and day(dz.ddout_data_wyst) = day(getdate())
                                       and dzz.prod_id = p.prod_id
                                     order by dzz.zdata_operacji desc) ,'-')", zmr.ReplaceAmrykany(sklep_skrot));
                }
                // {0} and {1} are the shop and product short names; {2} to {4} receive the sales
                // fragments. replace(..., '.000000', '') trims whole-number totals, so "5.000000"
                // prints as "5" while "5.500000" stays as is.
                string byc = string.Format(@"SELECT 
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
                        where P.[" + pb1.Pskr() + @"] = '{1}'
                 "
                    , zmr.ReplaceAmrykany(sklep_skrot)
                    , zmr.ReplaceAmrykany(prod_skrot)
                    , byc0
                    , byc1
                    , byc2);
                // Pole5 is left out of the requested columns, so its "Stan początkowy:" label
                // never reaches the output.
                string[] wyn = { "Pole1", "Pole2", "Pole3", "Pole4", "Pole6", "Pole7", "Pole8", "Pole9" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądeMAG_Wypisz_Produkty_skrot_na_sklepie_odp:" +
                ep);
                return "Błąd";
            }
        }
        //surowce ponownie wydane na produkcję zwrot z produkcji
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji(string user, string g, string idurzadzenia, string idzwr)
        {
            // For a production return document (the dok_pzs with id idzwr), lists each
            // product-batch line as short name ~ batch(id) ~ expiry ~ remaining quantity ~ price.
            // Only lines with quantity still available to issue again are kept.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji")) return "Błąd";
                // An empty id becomes "0", so the quoted comparison still receives a value.
                if (idzwr.Equals("")) idzwr = "0";
                pb1.dologuIU(user, g, idurzadzenia, "idzwr:" + idzwr);

                // byc11 computes the remaining quantity: the line total on the return, minus what
                // dok_prs documents linked back through id_dok_pzs already took for the same
                // batch, product and warehouse. Example: 10 returned and 4 re-issued leaves 6. The
                // same text fills {1} three times.
                string byc11 = @"round(
                            SUM(dz.zddout_ilosc) 
                            -
                            (isnull(
                            (Select round(sum(dz3.zddout_ilosc), 3)
                            FROM [dok_prs_zawart] as dz3
                            inner join [dok_prs] as d3 on dz3.ddout_id = d3.ddout_id
                            WHERE   dz3.zid_parti   =dz.zid_parti  
                                and dz3.prod_id     =dz.prod_id 
                                and d3.MAGAZYN_ID   =d.MAGAZYN_ID
                                and d3.id_dok_pzs   =d.ddout_id)
                            ,0)
                            )  
                            ,3)";

                // HAVING keeps lines whose remaining amount is positive and no larger than the
                // warehouse's current stock of that batch. Style 120, cut to characters 1-10,
                // renders the expiry as yyyy-mm-dd.
                string byc = string.Format(@"SELECT 
                              p." + pb1.Pskr() + @"
                              +' ~ '+sp.numer_parti+'('+cast(dz.zid_parti as nvarchar)+')'
                              +' ~ '+isnull(substring(convert(nvarchar,sp.Termin_waznosci,120),1,10),'')
                              +' ~ '+cast({1} as nvarchar)
                              +' ~ '+cast(zddout_cena_n as nvarchar) as dane 
                            FROM [dok_pzs_zawart] as dz 
                            inner join [dok_pzs]  as d on dz.ddout_id=d.ddout_id 
                            inner join " + pb1.Spartie() + @" as sp on dz.zid_parti = sp.id_parti 
                            inner join produkty as p on dz.prod_id=p.prod_id 
                            where sp.Numer_parti<>'' 
                            and dz.prod_id = sp.prod_id 
                            and d.ddout_id = '{0}'
                            GROUP BY  d.MAGAZYN_ID,dz.zid_parti,d.ddout_id,dz.prod_id,d.data_utworzenia,p." + pb1.Pskr() + @",sp.Numer_parti,sp.Termin_waznosci,zddout_cena_n
                            HAVING {1}>0
                            and isnull(
                              (Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc 
                                FROM [STANY_MAGAZYNOWE] as SM 
                                WHERE sm.MAGAZYN_ID = d.MAGAZYN_ID  
                                  and sm.id_parti = dz.zid_parti 
                                  and sm.prod_id = dz.prod_id)
                              ,0)>= {1}"
                    , zmr.ReplaceAmrykany(idzwr)
                    , byc11);
                string[] wyn = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Surowce_skrot_na_magazynieponownewydaniedoZwrotzProdukcji:" + ep);
                return "Błąd";
            }
        }
        //surowce ponownie wydane do zpf i tryb edycji
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_zpf(string user, string g, string idurzadzenia, string ID_Zpf, string ID_Pz, string tryb)
        {
            // Lists "short name~~~quantity" for lines of the dok_zpf document ID_Zpf whose product
            // still has a positive balance. The balance is the ZPF's ilosc_na_magazyn minus that
            // of the DOK_PZ document ID_Pz. Example: 10 on the ZPF and 4 on the PZ give 6, so the
            // product is listed.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_zpf")) return "Błąd";
                if (ID_Pz.Equals("")) ID_Pz = "0";
                if (ID_Zpf.Equals("")) ID_Zpf = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_zpf:ID_Pz" + ID_Pz+" ID_Zpf:"+ID_Zpf);

                string byc11 = string.Format(@"
                            and (
                            Select isnull(
                            (
                            select  sum(-dz.ilosc_na_magazyn) as ile from [dok_pz_zawart] as dz inner join [dok_pz]  as d on dz.ddout_id=d.ddout_id 
                            WHERE dz.prod_id = p.prod_id 
                                 AND D.DDOUT_ID={0} 
                            ),0) + isnull((
                            Select sum(dz.ilosc_na_magazyn) as ile FROM [dok_zpf_zawart] as dz inner join [dok_zpf] as d on dz.ddout_id = d.ddout_id 
                            WHERE dz.prod_id = p.prod_id 
                                 and d.ddout_id={1}
                            ),0)
                            ) >0 ", zmr.ReplaceAmrykany(ID_Pz), zmr.ReplaceAmrykany(ID_Zpf));

                // The arguments are passed as (byc11, ID_Zpf), matching {0} for the extra
                // condition and {1} for the document id.
                string byc = string.Format(@"SELECT DISTINCT p." + pb1.Pskr() + @" + '~~~' +cast(dz.zddout_ilosc  as nvarchar) as Dane
                    FROM produkty as p inner join [dok_zpf_zawart] as dz on p.prod_id=dz.prod_id inner join [dok_zpf] as d on dz.ddout_id = d.ddout_id 
                    where 1=1 and d.ddout_id={1} 
                    {0}
                    order by p." + pb1.Pskr() + @" + '~~~' +cast(dz.zddout_ilosc  as nvarchar)"
                    , byc11, zmr.ReplaceAmrykany(ID_Zpf));
                string[] wyn = { "Dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Surowce_skrot_na_magazynieZwrotzProdukcji:" + ep);
                return "Błąd";
            }
        }

        //surowce ponownie wydane do zwrotu z produkcji i odwrotnie
        [WebMethod]
        public string Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji(string user, string g, string idurzadzenia,string ID_Rs,string ID_Zs)
        {
            // Lists distinct short names for batches where the production issue ID_Rs (dok_prs)
            // still exceeds the return ID_Zs (dok_pzs) for the same batch and product. Example: 5
            // issued and 2 returned give 3 > 0, so the name appears. Empty ids become "0".
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji")) return "Błąd";
                if (ID_Zs.Equals("")) ID_Zs = "0";
                if (ID_Rs.Equals("")) ID_Rs = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_Surowce_skrot_na_magazynieZwrotzProdukcji:ID_ZS" + ID_Zs + " ID_RS:" + ID_Rs);

                string byc11 = string.Format(@"
                            and (
                            Select isnull(
                            (
                            select  sum(dz.zddout_ilosc) as ile from [dok_prs_zawart] as dz inner join [dok_prs]  as d on dz.ddout_id=d.ddout_id 
                            WHERE dz.prod_id = sp.prod_id 
                                 and dz.zid_parti=sp.id_parti 
                                 AND D.DDOUT_ID={0} 
                            ),0) + isnull((
                            Select sum(-dz.zddout_ilosc) as ile FROM [dok_pzs_zawart] as dz inner join [dok_pzs] as d on dz.ddout_id = d.ddout_id 
                            WHERE dz.prod_id = sp.prod_id 
                                 and dz.zid_parti=sp.id_parti 
                                 and d.ddout_id={1}
                            ),0)
                            ) >0 ", zmr.ReplaceAmrykany(ID_Rs), zmr.ReplaceAmrykany(ID_Zs));

                string byc = string.Format(@"SELECT DISTINCT p." + pb1.Pskr() + @" 
                    FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id 
                    where 1=1 
                    {0}
                    order by p." + pb1.Pskr()
                    , byc11);
                string[] wyn = { pb1.Pskr() ?? "" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądWypisz_Surowce_skrot_na_magazynieZwrotzProdukcji:" + ep);
                return "Błąd";
            }
        }

        //partie dla produkty ponownie wydane do zwrotu z produkcji i odwrotnie
        [WebMethod]
        public string Wypisz_partie_dla_produktyZwrotzProdukcji(string user, string g, string idurzadzenia, string naz_skrot, string ID_Rs, string ID_Zs)
        {
            // Applies the same balance rule to one product's short name and returns batch labels
            // as "Numer_parti(id_parti)", ordered by expiry. Here the document ids are compared as
            // quoted strings.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyZwrotzProdukcji")) return "Błąd";
                if (ID_Zs.Equals("")) ID_Zs = "0";
                if (ID_Rs.Equals("")) ID_Rs = "0";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyZwrotzProdukcji1");

                string byc11 = string.Format(@"
                            and (
                            Select isnull(
                            (
                            select  sum(dz.zddout_ilosc) as ile from [dok_prs_zawart] as dz inner join [dok_prs]  as d on dz.ddout_id=d.ddout_id 
                            WHERE dz.prod_id = sp.prod_id 
                                 and dz.zid_parti=sp.id_parti 
                                 AND D.DDOUT_ID='{0}' 
                            ),0) + isnull((
                            Select sum(-dz.zddout_ilosc) as ile FROM [dok_pzs_zawart] as dz inner join [dok_pzs] as d on dz.ddout_id = d.ddout_id 
                            WHERE dz.prod_id = sp.prod_id 
                                 and dz.zid_parti=sp.id_parti 
                                 and d.ddout_id='{1}'
                            ),0)
                            ) >0 ", zmr.ReplaceAmrykany(ID_Rs), zmr.ReplaceAmrykany(ID_Zs));

                // The "Numer_parti(id_parti)" label is the form that
                // Get_id_parti_termin_MagNskrPart later turns back into an id.
                string byc = string.Format(@"SELECT DISTINCT Numer_parti+'('+cast(id_parti as nvarchar)+')' as Numer_parti,Termin_waznosci 
                    FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id 
                    where p." + pb1.Pskr() + @"='{1}' 
                    {0}
                    order by Termin_waznosci,Numer_parti"
                    , byc11, zmr.ReplaceAmrykany(naz_skrot));
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_partie_dla_produktyZwrotzProdukcji2");

                string[] wyn = { "Numer_parti" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produktyZwrotzProdukcji:" + ep);
                return "Błąd";
            }
        }

        //stan partie dla produkty ponownie wydane do zwrotu z produkcji i odwrotnie
        [WebMethod]
        public string Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji(string user, string g, string idurzadzenia, string naz_skrot, string id_parti, string ID_Rs, string ID_Zs)
        {
            // Returns the issue-minus-return balance for one batch of one product. PRS quantities
            // count as positive and PZS quantities as negative, and the union-all sum is cast to
            // decimal(19,3), so 5 and -2 give "3.000".
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji")) return "Błąd";
                if (ID_Zs.Equals("")) ID_Zs = "0";
                if (ID_Rs.Equals("")) ID_Rs = "0";
                string byc = string.Format(@"
                            (
                            Select replace(CAST(sum(ff.ile)  AS decimal(19,3)),'.','.') as Ilosc   FROM 
                            (
                            select  dz.zddout_ilosc as ile from [dok_prs_zawart] as dz inner join [dok_prs]  as d on dz.ddout_id=d.ddout_id  inner join produkty as p on dz.prod_id=p.prod_id 
                            WHERE d.ddout_id='{0}'
                                 and dz.zid_parti='{3}'
                                 and p." + pb1.Pskr() + @"='{2}' 
                            union all 
                            Select -dz.zddout_ilosc as ile FROM [dok_pzs_zawart] as dz inner join [dok_pzs] as d on dz.ddout_id = d.ddout_id inner join produkty as p on dz.prod_id=p.prod_id  
                            WHERE d.ddout_id='{1}'
                                 and dz.zid_parti='{3}'
                                 and p." + pb1.Pskr() + @"='{2}' 
                            
                            ) as ff
                            ) "
                    , zmr.ReplaceAmrykany(ID_Rs), zmr.ReplaceAmrykany(ID_Zs), zmr.ReplaceAmrykany(naz_skrot), zmr.ReplaceAmrykany(id_parti));
                string[] wyn = { "Ilosc" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_stan_dla_partie_dla_produktyZwrotzProdukcji:" + ep);
                return "Błąd";
            }
        }

        [WebMethod]
        //partie dla produktw
        public string Wypisz_partie_dla_produkty(string user, string g, string idurzadzenia, string mag, string naz_skrot)
        {
            // Lists batches of one product holding positive stock in warehouse mag, as
            // "Numer~id~expiry~". The inner join to stock rows can repeat a batch, which DISTINCT
            // collapses, and the latest expiry comes first.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_partie_dla_produkty")) return "Błąd";
                string byc = string.Format(@"SELECT DISTINCT sp.Numer_parti+'~'+cast(sp.id_parti as nvarchar)+'~'+cast(isnull(sp.Termin_waznosci,'') as nvarchar)+'~' as dane,sp.Termin_waznosci,sp.Numer_parti
                  FROM " + pb1.Spartie() + @" as sp 
                  inner join produkty as p on sp.prod_id=p.prod_id 
                  inner join [STANY_MAGAZYNOWE] as SM 
                          on sm.id_parti = sp.id_parti 
                          and sm.prod_id = sp.prod_id 
                 inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id
                          and m.[nazwa] = '{1}'
                  where p." + pb1.Pskr() + @"='{0}' 
                 and isnull(
                    (Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc 
                        FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id 
                        WHERE sm.id_parti = sp.id_parti 
                          and sm.prod_id = sp.prod_id 
                          and m.[nazwa] = '{1}'),0
                    )> 0
                 order by sp.Termin_waznosci desc,sp.Numer_parti"
                    , zmr.ReplaceAmrykany(naz_skrot), zmr.ReplaceAmrykany(mag));
                string[] wyn = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_partie_dla_produkty:" + ep);
                return "Błąd";
            }
        }
        /// <summary>
        /// Turns a "Numer_parti(id_parti)" label back into id_parti and expiry by rebuilding the
        /// same label in SQL and comparing it with the argument.
        /// </summary>
        [WebMethod]
        //partie ID dla produktow
        public string Get_id_parti_termin_MagNskrPart(string user, string g, string idurzadzenia, string naz_skrot, string partia)
        {
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Get_id_parti_termin_MagNskrPart")) return "Błąd";
                string byc = string.Format(@"SELECT top 1 
                        id_parti
                        ,Termin_waznosci 
                      FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id where 
                      p." + pb1.Pskr() + @"='{0}' 
                      and sp.Numer_parti+'('+cast(id_parti as nvarchar)+')'='{1}' 
                      order by Termin_waznosci,id_parti desc"
                    , zmr.ReplaceAmrykany(naz_skrot), zmr.ReplaceAmrykany(partia));
                string[] wyn = { "id_parti", "Termin_waznosci" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Get_id_parti_termin_MagNskrPart:" + ep);
                return "Błąd";
            }
        }

        //partie last id dla produkty
        public string Get_last_id_parti_dla_parti(string user, string g, string idurzadzenia, string mag, string naz_skrot, string partia)
        {
            // Not published. Performs the same label-to-id lookup as
            // Get_id_parti_termin_MagNskrPart, but also requires positive stock of the batch in
            // warehouse mag.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = string.Format(@"SELECT top 1 id_parti,Termin_waznosci FROM " + pb1.Spartie() + @" as sp inner join produkty as p on sp.prod_id=p.prod_id where p." + pb1.Pskr() + @"='{0}' 
                 and isnull((Select round(sum(SM.ILOSC_RAZEM),3) as Ilosc FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id WHERE sm.id_parti = sp.id_parti and sm.prod_id = sp.prod_id and m.[nazwa] = '{1}'),0)> 0
                 and sp.Numer_parti+'('+cast(id_parti as nvarchar)+')'='{2}' order by Termin_waznosci,id_parti desc"
                    , zmr.ReplaceAmrykany(naz_skrot), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(partia));
                string[] wyn = { "id_parti", "Termin_waznosci" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Get_last_id_parti_dla_parti:" + ep);
                return "Błąd";
            }
        }

        //stan partie dla produktw
        [WebMethod]
        public string Wypisz_stan_dla_partie_dla_produkty(string user, string g, string idurzadzenia, string mag, string naz_skrot, string id_parti)
        {
            try
            {
                // Returns one batch's stock in warehouse mag as decimal(19,3). The batch id is
                // spliced outside the format string, while mag and the short name go through {0}
                // and {1}.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_stan_dla_partie_dla_produkty")) return "Błąd";
                string byc = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc FROM [STANY_MAGAZYNOWE] as SM inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id inner join produkty as p on sm.prod_id=p.prod_id 
                            WHERE m.[nazwa] = '{0}' and p." + pb1.Pskr() + @"='{1}' and sm.id_parti='" + zmr.ReplaceAmrykany(id_parti) + "'"
                    , zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(naz_skrot));
                string[] wyn = { "Ilosc" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_stan_dla_partie_dla_produkty:" + ep);
                return "Błąd";
            }
        }

        [WebMethod]
        //ean dla asortu
        public string wpisz_ean_dla_asortymentu(string user, string g, string idurzadzenia, string naz_skrot, string Kod_EAN)
        {
            // Writes Kod_EAN, with trailing CR/LF trimmed, to every product whose short-name
            // column equals naz_skrot. Returns WykonajUPD's result text.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wpisz_ean_dla_asortymentu")) return "Błąd";
            try
            {
                string byc = string.Format("Update PRODUKTY set prod_kod_ean='{0}' from produkty where " + pb1.Pskr() + " = '{1}'"
                    , zmr.ReplaceAmrykany(Kod_EAN.TrimEnd('\r', '\n')), zmr.ReplaceAmrykany(naz_skrot));
                return pb1.WykonajUPD(user, g, idurzadzenia, byc);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_wpisz_ean_dla_asortymentu:" + ep);
                return "Błąd";
            }
        }
        /// <summary>
        /// Not published. Accepts only the print name "EMAG:KIER:WYDRUK", compared after ToUpper,
        /// and records its parameters as program settings under "Drukuj:Na:Serwerze:" keys rather
        /// than printing here. Any other name returns "Drukuj-BrakWydruku" with the name quoted.
        /// </summary>
        public string Drukuj(string user, string g, string idurzadzenia, string wydruk, string mag, string kier_naz_skrot, string grupa_produkcyjna, string kurs)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Drukuj")) return "Błąd";
            string b;
            if (wydruk.ToUpper().Equals("EMAG:KIER:WYDRUK"))
            {
                try
                {
                    // Device kind "3" takes its production group from the user setting
                    // "TylkoGrPr". The NIP check runs afterwards, so for that one fixed NIP "P2"
                    // wins over both the argument and the setting.
                    if (zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia).Equals("3"))
                    {
                        grupa_produkcyjna = zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia,
                            "TylkoGrPr");
                    }
                    if (pb1.NIP.Equals("6570387909"))
                    {
                        grupa_produkcyjna = "P2";
                    }
                    // An empty kurs defaults to "1", one of the values listed by
                    // Magazyn_Wypisz_Kursy.
                    if (kurs.Equals(""))
                        kurs = "1";

                    // Eight settings are saved one by one, with the shop key cleared. A failure
                    // partway is caught and returns "Błąd", leaving the keys already saved in
                    // place.
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:", wydruk);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:user", user);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:idurzadzenia",
                        idurzadzenia);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:mag", mag);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:kier_naz_skrot",
                        kier_naz_skrot);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:grupa_produkcyjna",
                        grupa_produkcyjna);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:kurs", kurs);
                    zms.SYS_Setup_zm_Progr_SAVE(user, g, idurzadzenia, "Drukuj:Na:Serwerze:sklep", "");
                    b = "Drukuj-OK:'" + wydruk + "'";
                }
                catch (Exception ep)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:Drukuj:" +
                    ep);
                    b = "Błąd";
                }
            }
            else
            {
                return "Drukuj-BrakWydruku:'" + wydruk + "'";
            }
            return b;
        }
        [WebMethod]
        public string Wypisz_rodzaje_dokumentow(string user, string g, string idurzadzenia, string mag)
        {
            // Returns the client's '#'-separated menu of document kinds for warehouse mag. A
            // non-empty "pma186" setting replaces the built-in lists. Otherwise, fixed user names
            // get fixed lists and other users get a list chosen by the warehouse's type.
            try
            {
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow")) return "Błąd";
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + mag);
                string byc = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, "pma186");
                if (byc.Equals(""))
                {
                    if (user.ToLower().Equals("administrator"))
                    {
                        byc = "STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#PRZYJĘCIE WG ZAMÓWIENIA#WYDANIE ZEWNĘTRZNE#WYDANIE DO INNEGO MAGAZYNU#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#PONOWNE WYDANIE NA PRODUKCJĘ#WYDANIE NA PRODUKCJĘ WCZORAJSZĄ#INWENTARYZACJA";
                    }
                    else if (user.ToLower().Equals("magazyniera") || user.ToLower().Equals("magazynierb") || user.ToLower().Equals("magazynierc"))
                    {
                        byc = "STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#WYDANIE ZEWNĘTRZNE#WYDANIE DO INNEGO MAGAZYNU#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#WYDANIE NA PRODUKCJĘ WCZORAJSZĄ";
                    }
                    else
                    {
                        // For other users, a raw-material warehouse that is neither production nor
                        // trial gets the purchase and transfer list. Failing that, a production
                        // warehouse gets the production list, and anything else gets "brak
                        // uprawnień". Names are compared lower-cased against the query result, so
                        // a missing row simply fails the comparison.
                        string[] wyn1 = { "NAZWA" };
                        string byc1 = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa='" + zmr.ReplaceAmrykany(mag) + "' and MAGProdukcyjny=0 AND MAGPROBY=0 and MAGSurowcowy<>0";
                        string magprin = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc1, wyn1);
                        if (mag.ToLower() == magprin.ToLower())
                        {
                            byc = "STAN MAGAZYNU#PRZYJĘCIE ZEWNĘTRZNE#PRZYJĘCIE WG ZAMÓWIENIA#WYDANIE ZEWNĘTRZNE#PRZYJĘCIE Z INNEGO MAGAZYNU#WYDANIE DO INNEGO MAGAZYNU";
                        }
                        else
                        {
                            byc1 = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa='" + zmr.ReplaceAmrykany(mag) + "' and MAGProdukcyjny<>0 AND MAGPROBY=0  ";
                            magprin = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc1, wyn1);
                            if (mag.ToLower() == magprin.ToLower())
                            {
                                byc = "STAN MAGAZYNU#WYDANIE NA PRODUKCJĘ#ZWROT Z PRODUKCJI#PONOWNE WYDANIE NA PRODUKCJĘ";
                            }
                            else
                            {
                                byc = "brak uprawnień";
                            }
                        }
                    }
                }


                // addmenu holds extra entries per user and warehouse from Uzytkownicy_magazyny. A
                // non-empty value is appended after a '#', even to "brak uprawnień".
                string[] wyn = { "addmenu" };
                string byc3 = string.Format(@"
                                        select top 1 addmenu from Uzytkownicy_magazyny as um 
                                                       inner join Uzytkownicy as u on um.user_id=u.user_id 
                                                       inner join S_magazyny  as m on m.mag_id  =um.Magazyn_id 
                                                        where u.[NAZWISKO_UZYTKOWNIKA]='" + zmr.ReplaceAmrykany(user) + @"' 
                                                            and m.nazwa='" + zmr.ReplaceAmrykany(mag) + @"'
                                                            and addmenu<>'' and not addmenu is null
                                                    ");

              
                string byc2 = pb1.SQL_Select_ciag_PZ(user, g, idurzadzenia, byc3, wyn);
                // A result containing "invalid column name" is ignored, so a database whose table
                // has no addmenu column keeps the base menu.
                if (!byc2.Equals("") && !byc2.ToLower().Contains("invalid column name"))
                {
                    byc += "#" + byc2;
                }
                pb1.dologuIU(user, g, idurzadzenia, "Wypisz_rodzaje_dokumentow:" + byc);
                return byc;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_rodzaje_dokumentow:" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string czy_sa_linie_produkcyjne(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // Returns "tak" when at least one active line with act_mag set belongs to the
                // active warehouse named mag. Otherwise it returns whatever the helper gives for
                // no rows.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "czy_sa_linie_produkcyjne")) return "Błąd";
                string byc = "Select top 1 'tak' as nazwa from S_linieprodukcyjne as l inner join s_magazyny as m on l.mag_id=m.mag_id WHERE l.Active<>0 and l.act_mag<>0 and m.Active<>0  and m.nazwa='" + zmr.ReplaceAmrykany(mag) + "'";
                string[] wyn = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_czy_sa_linie_produkcyjne:" +
                ep);
                return "Błąd";
            }
        }

        [WebMethod]
        public string Wypisz_Linie(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // Returns the names of the same active lines that czy_sa_linie_produkcyjne tests
                // for.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Linie")) return "Błąd";
                string byc = "Select l.[nazwa] from S_linieprodukcyjne as l inner join s_magazyny as m on l.mag_id=m.mag_id WHERE l.Active<>0 and l.act_mag<>0 and m.Active<>0  and m.nazwa='" + zmr.ReplaceAmrykany(mag) + "'";
                string[] wyn = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_Linie:" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PRS_ID(string user, string g, string idurzadzenia, string Tablica, string DDOUT_id)
        {
            try
            {
                // Tablica is used as a bracketed table name, so any "]" is doubled to keep it one
                // identifier. The ddout_id is compared as quoted text, and the document's
                // id_dok_prs is returned.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PRS_ID")) return "Błąd";
                string byc = string.Format(@"Select top 1 ID_DOK_PRS from [{0}] as t where t.ddout_id='{1}'",
                    zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_id));
                string[] wyn = { "ID_DOK_PRS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PRS_ID:" + ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PZS_ID(string user, string g, string idurzadzenia, string Tablica, string DDOUT_id)
        {
            try
            {
                // Same lookup for id_dok_pzs. PRS and PZS documents point at each other through
                // these two columns, which the Dodaj_DOK methods fill from id_dok_zalezny.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PZS_ID")) return "Błąd";
                string byc = string.Format(@"Select top 1 ID_DOK_PZS from [{0}] as t where t.ddout_id='{1}'",
                    zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_id));
                string[] wyn = { "ID_DOK_PZS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PRS_ID:" + ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PRS(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                // Same as Zwroc_z_dok_ID_DOK_PRS_ID, but locates the document by its DDOUT_numer
                // text.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PRS")) return "Błąd";
                string byc = string.Format(@"Select top 1 ID_DOK_PRS from [{0}] as t where t.DDOUT_numer='{1}'",
                    zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_numer));
                string[] wyn = { "ID_DOK_PRS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PRS:" + ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_ID_DOK_PZS(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                // The DDOUT_numer-based counterpart for id_dok_pzs.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_ID_DOK_PZS")) return "Błąd";
                string byc = string.Format(@"Select top 1 ID_DOK_PZS from [{0}] as t where t.DDOUT_numer='{1}'",
                    zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_numer));
                string[] wyn = { "ID_DOK_PZS" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_ID_DOK_PZS:" + ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_Linieprodukcyjna_Nazwa(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                // Returns the production-line name of the document numbered DDOUT_numer. The left
                // join lets a document without a matching line still return a row, with a null
                // name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_Linieprodukcyjna_Nazwa")) return "Błąd";
                string byc = string.Format(@"Select top 1 l.nazwa from [{0}] as t left join S_linieprodukcyjne as l on t.id_lini=l.id_lini where t.DDOUT_numer='{1}'",
                   zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_numer));
                string[] wyn = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_Linieprodukcyjna_Nazwa:" + ep);
                return "Błąd";
            }
        }
        public string Zwroc_z_dok_magazyn(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                // Not published. Returns the source warehouse name through MAGAZYN_ID, using the
                // same left-join pattern.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_magazyn")) return "Błąd";
                string byc = string.Format(@"Select top 1 l.nazwa from [{0}] as t left join S_magazyny as l on l.mag_id=t.MAGAZYN_ID where t.DDOUT_numer='{1}'",
                   zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_numer));
                string[] wyn = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_magazyn:" + ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Zwroc_z_dok_magazyn_na(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                // Returns the destination warehouse name through na_id_Magazynu, which the
                // Dodaj_DOK methods fill for DOK_MMZ, DOK_PRS and DOK_PZS headers.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_z_dok_magazyn_na")) return "Błąd";
                string byc = string.Format(@"Select top 1 l.nazwa from [{0}] as t left join S_magazyny as l on l.mag_id=t.na_id_Magazynu where t.DDOUT_numer='{1}'",
                   zmr.ReplaceAmrykany(Tablica).Replace("]", "]]"), zmr.ReplaceAmrykany(DDOUT_numer));
                string[] wyn = { "nazwa" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_z_dok_magazyn_na:" + ep);
                return "Błąd";
            }
        }
        [WebMethod]
        //magazyny na
        public string Wypisz_MagazynyNA(string user, string g, string idurzadzenia, string mag, string rodzajDokumentu)
        {
            try
            {
                // Lists destination warehouses other than mag. For one fixed NIP, it returns plain
                // names of active, non-trial raw-material warehouses. Otherwise it pairs
                // warehouses with production groups.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_MagazynyNA")) return "Błąd";
                string byc = "";
                string rurz = SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
                string[] wyn = { "NAZWA" };
                string magprin = "!pusta!";
                if (zms.SYS_NIP(user, g, idurzadzenia).Equals("6270015196"))
                {
                    byc = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa<>'" + zmr.ReplaceAmrykany(mag) + "' AND MAGPROBY=0 and MAGSurowcowy<>0";
                    magprin = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
                }
                else
                {
                    // The comma join is a cross product: every qualifying warehouse is paired with
                    // every active group as "warehouse;group". For example, 2 warehouses and 3
                    // groups give 6 entries.
                    byc = string.Format(@"Select m.[nazwa]+';'+g.[Grupa_w_Zam] as nazwa from S_magazyny as m,s_grupy_produkcyjne as G  WHERE m.Active<>0 and g.Active<>0 and m.MAGPROBY=0 and m.MAGSurowcowy<>0 and g.id_grprod>0 and m.wggruppordukcyjnych in(0,1,5) and m.nazwa<>'" + zmr.ReplaceAmrykany(mag) + "'");
                    magprin = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
                    // "!pusta!" is treated as the empty-result marker. Only then are warehouses
                    // outside wggruppordukcyjnych 0, 1 and 5 listed by plain name.
                    if (magprin.Equals("!pusta!"))
                    {
                        byc = "Select [nazwa] from S_magazyny WHERE Active<>0 and nazwa<>'" + zmr.ReplaceAmrykany(mag) + "' and not wggruppordukcyjnych in(0,1,5)  AND MAGPROBY=0 and MAGSurowcowy<>0";
                        magprin = pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);

                    }
                }
                return magprin;

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_MagazynyNA:" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        //magazyny
        public string Wypisz_Magazyny(string user, string g, string idurzadzenia)
        {
            try
            {
                // Lists all active non-trial warehouses, with no per-user filter.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Magazyny")) return "Błąd";
                string byc = "";
                string rurz = zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
                byc = string.Format("Select [nazwa] from S_magazyny as m WHERE Active<>0 and MAGPROBY=0", zmr.ReplaceAmrykany(user));
                string[] wyn = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Magazyny:" + ep);
                return "Błąd";
            }
        }
        //magazyny
        [WebMethod]
        public string Wypisz_MagazynyPROD(string user, string g, string idurzadzenia)
        {
            try
            {


                // Restricted to warehouses linked to this user in Uzytkownicy_magazyny. The
                // "(select top 1 1 ...) = 1" form acts as an existence test.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_MagazynyPROD")) return "Błąd";
                string byc = "";
                byc = string.Format("Select [nazwa] from S_magazyny as m WHERE Active<>0 and MAGPROBY=0 and (select top 1 1 from Uzytkownicy_magazyny as um inner join Uzytkownicy as u on um.user_id=u.user_id where um.Magazyn_id=m.mag_id and u.[NAZWISKO_UZYTKOWNIKA]='{0}') =1", zmr.ReplaceAmrykany(user));
                string[] wyn = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Wypisz_MagazynyPROD:" + ep);
                return "Błąd";
            }
        }
        //magazyny
        public string Wypisz_Magazyny_Nie_produkcyjne(string user, string g, string idurzadzenia)
        {
            try
            {
                // Not published. Lists the user's non-production warehouses, using the same
                // existence test.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "";
                byc = string.Format("Select [nazwa] from S_magazyny as m WHERE Active<>0 and MAGProdukcyjny=0 and MAGPROBY=0 and (select top 1 1 from Uzytkownicy_magazyny as um inner join Uzytkownicy as u on um.user_id=u.user_id where um.Magazyn_id=m.mag_id and u.[NAZWISKO_UZYTKOWNIKA]='{0}') =1", zmr.ReplaceAmrykany(user));
                string[] wyn = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Magazyny_Nie_produkcyjne:" +
                ep);
                return "Błąd";
            }
        }
        //magazyny
        public string Wypisz_Magazyny_produkcyjne(string user, string g, string idurzadzenia)
        {
            try
            {
                // Not published. Lists the user's production warehouses.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "";
                byc = string.Format("Select [nazwa] from S_magazyny as m WHERE Active<>0 and MAGProdukcyjny<>0 and MAGPROBY=0 and (select top 1 1 from Uzytkownicy_magazyny as um inner join Uzytkownicy as u on um.user_id=u.user_id where um.Magazyn_id=m.mag_id and u.[NAZWISKO_UZYTKOWNIKA]='{0}') =1", zmr.ReplaceAmrykany(user));
                string[] wyn = { "NAZWA" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Magazyny_produkcyjne:" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        //dostawcy
        public string Wypisz_Dostawcy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                // Suppliers are active contractors whose KONTRAHENCI_parametry row has ActMagazyn
                // set. The existence test drops contractors that have no parameters row.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "";
                byc = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE konh_activ<>0 and (select top 1 1 from [KONTRAHENCI_parametry] where [KONTRAHENCI_parametry].konh_id=[KONTRAHENCI].konh_id and [KONTRAHENCI_parametry].ActMagazyn<>0)=1 order by KONH_NAZ_skrot";
                string[] wyn = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Dostawcy_KONH_NAZ_skrot:" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string Wypisz_Sklepy_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                // Shops are active contractors with KartotekaKH 'ks', sorted by short name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ks' and konh_activ<>0  order by KONH_NAZ_skrot";
                string[] wyn = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Sklepy:" +
                ep);
                return "Błąd";
            }
        }

        public string Zwroc_Dok_PZ_ZAWART(string user, string g, string idurzadzenia, int idd)
        {
            try
            {
                // Not published. Lists names and quantities of one DOK_PZ document's lines. idd is
                // an int, so it is concatenated as a number without quotes.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "Select";
                byc += " (select top 1 prod_nazwa_id from produkty where produkty.prod_id=dzz.prod_id) as nazwa";
                byc += ",zddout_ilosc as ilosc";
                byc += " from DOK_PZ_zawart as dzz where ddout_id=" + idd;
                string[] wyn = { "nazwa", "ilosc" };
                return pb1.SQL_SelectStr_pusta(user, g, idurzadzenia, byc, wyn, ";;;;;;;;;;;!;;;;;", "-!!!-!!!!!-!ddddd");
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_PZ_ZAWART:" +
                ep);
                return "Błąd";
            }
        }

        public string Zwroc_Dok_PZ_ZAWART_sumailoscopakowan(string user, string g, string idurzadzenia, string idd)
        {
            try
            {
                // Returns the total package count of a DOK_PZ document. decimal(19,0) rounds to a
                // whole number, so 12.6 becomes 13. Paired with Zwroc_Dok_PZ_ZAWART_sumailoscmag,
                // it builds the "packages/stock" field of Nazawa_Produktu_Po_EAN_NEPI.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "Select replace(CAST(sum(zddout_ilosc) AS decimal(19,0)),'.',',') as ilosc";
                byc += " from DOK_PZ_zawart as dzz where ddout_id='" + zmr.ReplaceAmrykany(idd) + "'";
                string[] wyn = { "ilosc" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_PZ_ZAWART_sumailoscopakowan:" +
                ep);
                return "Błąd";
            }
        }

        public string Zwroc_Dok_PZ_ZAWART_sumailoscmag(string user, string g, string idurzadzenia, string idd)
        {
            try
            {
                // Returns the total ilosc_na_magazyn of the same document, rounded the same way.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "Select replace(CAST(sum(ilosc_na_magazyn) AS decimal(19,0)),'.',',') as ilosc";
                byc += " from DOK_PZ_zawart as dzz where ddout_id='" + zmr.ReplaceAmrykany(idd) + "'";
                string[] wyn = { "ilosc" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_PZ_ZAWART_sumailoscmag:" +
                ep);
                return "Błąd";
            }
        }

        //pobierz dost z dzis z nr zewn
        [WebMethod]
        public string Zwroc_Dok_dzisNRZ(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                // Lists documents of Tablica for warehouse mag dated today or up to four days
                // earlier: adding k = 0 to 4 days to the issue date must give today's year, month
                // and day. Today here is the web server's date, not getdate() on the database
                // server. The id_dok_pzs condition requires Tablica to have that column. Entries
                // are "DDOUT_numer ~~ data_operacji", newest id first.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_dzisNRZ")) return "Błąd";
                string byc = string.Format(@"Select DDOUT_numer + ' ~~ ' + cast(t.data_operacji as nvarchar) as DDOUT_numer from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id where m.nazwa='{1}' 
                        and (
                        (year(ddout_data_wyst)={2} and month(ddout_data_wyst)={3} and day(ddout_data_wyst)={4}) 
                        OR
                        (year(ddout_data_wyst+1)={2} and month(ddout_data_wyst+1)={3} and day(ddout_data_wyst+1)={4})
                            OR
                            (year(ddout_data_wyst+2)={2} and month(ddout_data_wyst+2)={3} and day(ddout_data_wyst+2)={4})
                            OR
                            (year(ddout_data_wyst+3)={2} and month(ddout_data_wyst+3)={3} and day(ddout_data_wyst+3)={4})
                            OR
                            (year(ddout_data_wyst+4)={2} and month(ddout_data_wyst+4)={3} and day(ddout_data_wyst+4)={4})
                        )
                        and 
                        (
                            id_dok_pzs<>0 
                            or
                            id_dok_pzs=0 
                            or
                            (year(ddout_data_wyst)={2} and month(ddout_data_wyst)={3} and day(ddout_data_wyst)={4}) 
                        )
                        ORDER BY DDOUT_ID DESC", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag)
                                                ,DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                

                string[] wyn = { "DDOUT_numer" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok_dzisNRZ:" +
                ep);
                return "Błąd";
            }
        }
        //pobierz dost z dzis
        [WebMethod]
        public string Zwroc_Dok_dzis(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                // Same listing, limited to documents issued on the web server's current date.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_dzis")) return "Błąd";
                string byc = string.Format(@"Select DDOUT_numer+ ' ~~ ' + cast(t.data_operacji as nvarchar) as DDOUT_numer from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id where m.nazwa='{1}' and year(ddout_data_wyst)={2} and month(ddout_data_wyst)={3} and (day(ddout_data_wyst)={4})"
                + "  ORDER BY DDOUT_ID DESC", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                string[] wyn = { "DDOUT_numer" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok_dzis:" +
                ep);
                return "Błąd";
            }
        }
        //pobierz dost
        [WebMethod]
        public string Zwroc_Dok(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                // Lists documents of Tablica for warehouse mag. DOK_ZPF gets its own filter:
                // issued within the last 250 days (range built by zmr.Dat), UZNAJZASPAROWANY = 0,
                // and ZPF quantity still exceeding that of its linked PZ (t.id_pz). Other tables
                // list documents issued today or yesterday.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok")) return "Błąd";
                string zak = "";
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    zak = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "ddout_data_wyst", DateTime.Today);
                    zak += " and UZNAJZASPAROWANY=0 ";
                    zak += @"  
                            and (Select isnull(
                            (
                                              select  sum(-dz.ilosc_na_magazyn) as ile from [dok_pz_zawart] as dz inner join [dok_pz]  as d on dz.ddout_id=d.ddout_id 
                                              WHERE D.DDOUT_ID=t.id_pz
                            ),0) + isnull((
                                              Select sum(dz.ilosc_na_magazyn) as ile FROM [dok_zpf_zawart] as dz inner join [dok_zpf] as d on dz.ddout_id = d.ddout_id 
                                              WHERE d.ddout_id=t.ddout_id
                                              ),0)
                                              ) >0 ";

                }
                else
                {
                    zak = string.Format(@"
                        and (
                        (year(ddout_data_wyst)={0} and month(ddout_data_wyst)={1} and day(ddout_data_wyst)={2}) 
                        OR
                        (year(ddout_data_wyst+1)={0} and month(ddout_data_wyst+1)={1} and day(ddout_data_wyst+1)={2})
                        )", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day
                        );

                }
                // Every label starts "DDOUT_numer ~~ data_operacji". DOK_ZPF also appends the
                // contractor's short name, which needs the kontrahenci join added below, and the
                // alias stays DDOUT_numer to match the requested column.
                string byc = "Select DDOUT_numer+ ' ~~ ' + cast(t.data_operacji as nvarchar) ";
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    byc += " +' ~~ '+konh_naz_skrot";
                }
                byc += " as DDOUT_numer ";
                byc += string.Format(" from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id ", zmr.ReplaceAmrykany(Tablica));
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    byc += " inner join kontrahenci on kontrahenci.konh_id=t.konh_id ";
                }
                byc += string.Format(@" where m.nazwa='{1}' {2} ORDER BY DDOUT_ID DESC",
                    "", zmr.ReplaceAmrykany(mag), zak);
                string[] wyn = { "DDOUT_numer" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok:" +
                ep);
                return "Błąd";
            }
        }
        //pobierz dost w rokw ubiegłym
        [WebMethod]
        public string Zwroc_Dok_poza(string user, string g, string idurzadzenia, string Tablica, string mag)
        {
            try
            {
                // Same as Zwroc_Dok, but covers every warehouse except mag. It passes "Zwroc_Dok"
                // to the token check.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok")) return "Błąd";
                string zak = "";
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    zak = " and " + zmr.Dat(user, g, idurzadzenia, DateTime.Today.AddDays(-250), "ddout_data_wyst", DateTime.Today);
                    zak += " and UZNAJZASPAROWANY=0 ";
                    zak += @"  
                            and (Select isnull(
                            (
                                              select  sum(-dz.ilosc_na_magazyn) as ile from [dok_pz_zawart] as dz inner join [dok_pz]  as d on dz.ddout_id=d.ddout_id 
                                              WHERE D.DDOUT_ID=t.id_pz
                            ),0) + isnull((
                                              Select sum(dz.ilosc_na_magazyn) as ile FROM [dok_zpf_zawart] as dz inner join [dok_zpf] as d on dz.ddout_id = d.ddout_id 
                                              WHERE d.ddout_id=t.ddout_id
                                              ),0)
                                              ) >0 ";

                }
                else
                {
                    zak = string.Format(@"
                        and (
                        (year(ddout_data_wyst)={0} and month(ddout_data_wyst)={1} and day(ddout_data_wyst)={2}) 
                        OR
                        (year(ddout_data_wyst+1)={0} and month(ddout_data_wyst+1)={1} and day(ddout_data_wyst+1)={2})
                        )", DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day
                        );

                }
                string byc = "Select DDOUT_numer+ ' ~~ ' + cast(t.data_operacji as nvarchar) ";
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    byc += " +' ~~ '+konh_naz_skrot";
                }
                byc += " as DDOUT_numer ";
                byc += string.Format(" from {0} as t inner join s_magazyny as m on t.magazyn_id=m.mag_id ", zmr.ReplaceAmrykany(Tablica));
                if (Tablica.ToUpper().Equals("DOK_ZPF"))
                {
                    byc += " inner join kontrahenci on kontrahenci.konh_id=t.konh_id ";
                }
                byc += string.Format(@" where m.nazwa<>'{1}' {2} ORDER BY DDOUT_ID DESC",
                    "", zmr.ReplaceAmrykany(mag), zak);
                string[] wyn = { "DDOUT_numer" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Zwroc_Dok:" +
                ep);
                return "Błąd";
            }
        }
        //pobierz dost
        [WebMethod]
        public string Zwroc_Dok_zawart(string user, string g, string idurzadzenia, string Tablica, string ddoutid)
        {
            try
            {
                // Lists a document's lines as "short name ~ quantity ~ Numer_parti(id) ~ price",
                // reading from Tablica + "_zawart" in id_poz order. A line without a batch shows
                // an empty batch field, and an empty id becomes "0".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_zawart")) return "Błąd";
                if (ddoutid.Equals("")) ddoutid = "0";
                string byc = "";
                if (Tablica.ToUpper().Equals("DOK_REI"))
                {
                    // Inventory (DOK_REI) lines show the counted quantity ILOSC_STANFAKTYCZNY and
                    // cenamag.
                    byc = string.Format(@"Select 
                        (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                        +' ~ '+cast(ILOSC_STANFAKTYCZNY as nvarchar) 
                        +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM " + pb1.Spartie() + @" as s_partie where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti),'')
                        +' ~ '+cast(cenamag as nvarchar) 
                        AS dane 
                      from {0}_zawart as tz where tz.ddout_id={1} ORDER BY id_poz"
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ddoutid));
                }
                else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                {
                    // DOK_MMZ keeps only tryb_kor '-' rows. Dodaj_PZ_PozycjeEAN stores each
                    // transfer line as a '-' and '+' pair sharing one id_poz, so this shows each
                    // line once.
                    byc = string.Format(@"Select 
                        (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                        +' ~ '+cast(zddout_ilosc as nvarchar) 
                        +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM " + pb1.Spartie() + @" as s_partie where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti),'') 
                        +' ~ '+cast(zddout_cena_n as nvarchar) 
                        AS dane 
                        from {0}_zawart as tz where tz.tryb_kor='-' and tz.ddout_id={1} ORDER BY id_poz"
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ddoutid));
                }
                else
                {
                    byc = string.Format(@"Select 
                      (select p." + pb1.Pskr() + @" from produkty as p where p.prod_id=tz.prod_id) 
                      +' ~ '+cast(zddout_ilosc as nvarchar) 
                      +' ~ '+isnull((SELECT top 1 Numer_parti+'('+cast(s_partie.id_parti as nvarchar)+')' FROM " + pb1.Spartie() + @" as s_partie where s_partie.Prod_id=tz.prod_id and s_partie.id_parti=tz.zid_parti) ,'')
                        +' ~ '+cast(zddout_cena_n as nvarchar) 
                      AS dane 
                      from {0}_zawart as tz where tz.ddout_id={1} ORDER BY id_poz"
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ddoutid));
                }

                string[] wyn = { "dane" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok:" +
                ep);
                return "Błąd";
            }
        }

        //ID dostawy
        [WebMethod]
        public string Zwroc_Dok_id(string user, string g, string idurzadzenia, string Tablica, string DDOUT_numer)
        {
            try
            {
                // Returns ddout_id, id_pz and the issue date as yyyy-mm-dd for a document number.
                // Only DOK_ZPF reads a real id_pz; the listed tables return 0 for it, and any
                // other table returns 0 for the date too.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_Dok_id")) return "Błąd";
                string byc = "";
                if (zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_ZPF"))
                {
                    byc = string.Format(@"Select top 1 ddout_id,id_pz,isnull(substring(convert(nvarchar,ddout_data_wyst,120),1,10),'') as ddout_data_wyst from {0} as t where DDOUT_numer='{1}'",
                    zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(DDOUT_numer));
                }
                else if (zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_MMZ") ||
                    zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_PZ")
                    || zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_REI") ||
                    zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_PRS") ||
                    zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_WZ") ||
                    zmr.ReplaceAmrykany(Tablica).ToUpper().Equals("DOK_PZS"))
                {
                    byc = string.Format(@"Select top 1 ddout_id,0 as id_pz,isnull(substring(convert(nvarchar,ddout_data_wyst,120),1,10),'') as ddout_data_wyst from {0} as t where DDOUT_numer='{1}'",
                    zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(DDOUT_numer));
                }
                else
                {
                    byc = string.Format(@"Select top 1 ddout_id, 0 as id_pz,0 as ddout_data_wyst from {0} as t where DDOUT_numer='{1}'",
                    zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(DDOUT_numer));
                }
                string[] wyn1 = { "ddout_id", "id_pz", "ddout_data_wyst" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn1);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_Dok_id:" +
                ep);
                return "Błąd";
            }
        }
        //Dodaj nowy produkt do bazy EAN z naciskiem
        public string Dodaj_nowy_produkt_do_bazy_EAN(string user, string g, string idurzadzenia, string vat, string nazwa, string jednostka, string EAN, string Nazwa_Skrocona)
        {
            try
            {
                // Not published. A single-statement product insert numbered by isnull(max,0)+1: a
                // maximum of 41 gives 42, and an empty table gives 1.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = string.Format("Insert into Produkty(Prod_Numer_ID,STVAT_ID,PROD_JED,PROD_NAZWA_ID,PROD_KOD_EAN,PROD_KOD) Values(isnull((Select max(prod_numer_id) from Produkty),0)+1,'{0}','{1}','{2}','{3}','{4}')"
                    , zmr.ReplaceAmrykany(vat), zmr.ReplaceAmrykany(jednostka), zmr.ReplaceAmrykany(nazwa), zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')), zmr.ReplaceAmrykany(Nazwa_Skrocona));

                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, byc);
                if (wynik.Equals("wykonano")) { wynik = "Produkt dodany"; }
                return wynik;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_nowy_produkt_do_bazy_EAN:" +
                ep);
                return "Błąd";
            }
        }
        public string Nazawa_Produktu_Po_EAN_Pocket(string user, string g, string idurzadzenia, string EAN)
        {
            try
            {


                // Not published. Plain-code lookup: first the product by prod_kod_ean LIKE, with 0
                // in the batch slot, then the newest batch by exact KODEan, otherwise "Brak".
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = string.Format("Select top 1 PROD_NAZWA_ID,PROD_ID,0 as id_parti from PRODUKTY where prod_kod_ean like '{0}'"
                        , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                string[] wyn = { "PROD_NAZWA_ID", "PROD_ID", "id_parti" };
                String prod = pb1.SQL_Select_ciag(user, g, idurzadzenia, byc, wyn);
                pb1.dologuIU(user, g, idurzadzenia, "prod:" + prod);
                if (!prod.Equals("")) return prod;
                string byc1 = string.Format(@"SELECT top 1 id_parti,prod_id,Numer_parti,POJEMNOSC_OPAKOWNIA,Konh_id,Termin_waznosci,(Select TOP 1 PROD_NAZWA_ID from PRODUKTY where PRODUKTY.PROD_ID=s_partie.prod_id) as PROD_NAZWA_ID FROM " + pb1.Spartie() + @" as s_partie where KODEan='{0}' order by id_parti desc"
                    , zmr.ReplaceAmrykany(EAN.TrimEnd('\r', '\n')));
                string[] wyn1 = { "PROD_NAZWA_ID", "prod_id", "id_parti" };
                prod = pb1.SQL_Select_ciag(user, g, idurzadzenia, byc1, wyn1);
                pb1.dologuIU(user, g, idurzadzenia, "prod:" + prod);
                if (!prod.Equals("")) return prod;
                return "Brak";
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Nazawa_Produktu_Po_EAN_Pocket:" +
                 ep);
                return "Błąd";
            }
        }
        [WebMethod]
        //Dodaj nowy dokument
        public string Dodaj_DOK_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string NaGrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny)
        {
            // Creates a document dated today by delegating to zmm. Sklep is passed both as the
            // shop and as the course value, and the remaining trailing arguments are fixed.
            DateTime Dzien = DateTime.Today.Date;
            string Kurs = Sklep;
            return zmm.Dodaj_DOK_konh_naz_skrot(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, NaMagazyn, Sklep, Kurs, GrupaProd, NaGrupaProd, Status, LiniaNazwa, id_dok_zalezny, Dzien, "1", "0", false, "");
        }
        [WebMethod]
        public string Dodaj_DOK_data_wczorajsza_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny)
        {
            // Yesterday's-date variant, routed through Dodaj_DOK_data_konh_naz_skrot rather than
            // zmm, with the date taken from the web server's clock.
            return Dodaj_DOK_data_konh_naz_skrot(user, g, idurzadzenia, Tablica, kon_naz_skrot, Magazyn, NaMagazyn, Sklep, GrupaProd, Status, LiniaNazwa, id_dok_zalezny,
                DateTime.Now.Date.AddDays(-1));
        }
        public string Dodaj_DOK_data_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny, DateTime Dzien)
        {
            // Inserts a document header dated Dzien into Tablica and returns its DDOUT_ID. The
            // table name is spliced into the SQL, so it must match ^\w+$ before anything runs.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_data_konh_naz_skrot")) return "Błąd";
            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_data_konh_naz_skrot:" + kon_naz_skrot);
                if (!System.Text.RegularExpressions.Regex.IsMatch(Tablica, @"^\w+$")) return "Błąd";
                if (Status.Equals("")) Status = "1";
                Status = "0";
                // mag becomes the document-number suffix: zmr.Magazyn2 of the warehouse, plus "/"
                // and the line name when one is given.
                string mag = zmr.Magazyn2(Magazyn);
                if (LiniaNazwa != "")
                {
                    mag = mag + "/" + LiniaNazwa;
                }
                pb1.dologuIU(user, g, idurzadzenia, mag);
                string byc = "";
                if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK"))
                {
                    // All branches share one numbering scheme. num_ndok is the highest num_ndok in
                    // the table for the same year and warehouse with smz_id = 0, plus 1, and
                    // DDOUT_NUMER is "num_ndok/month/year" followed by mag. For example, a highest
                    // value of 41 gives 42 and "42/M/Y" plus the suffix. Contractor and warehouse
                    // ids fall back to 0 when their names are not found. Dzien is sent as
                    // dd-MM-yyyy text with style 105, which SQL Server reads as day-month-year.
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                         {9}
                                        ,{9}
                                        ,{9}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), Dzien.Month.ToString(), Dzien.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), "convert(date,'"+Dzien.ToString("dd-MM-yyyy")+"',105)");
                }
                else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                {
                    // Transfers also store the destination warehouse in na_id_Magazynu and have no
                    // data_mag column.
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST) 
                                        Values(
                                        {9}
                                        ,{9}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                        )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), Dzien.Month.ToString(), Dzien.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)");
                }
                else if (Tablica.ToUpper().Equals("DOK_PRS"))
                {
                    // Production issues add the destination warehouse, the line id resolved from
                    // LiniaNazwa, and id_dok_pzs from id_dok_zalezny. That id defaults to "0" and
                    // is spliced unquoted as a number.
                    if (id_dok_zalezny.Equals("")) id_dok_zalezny = "0";
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST) 
                                        Values(
                                        {11}
                                        ,{11}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )"
                       , zmr.ReplaceAmrykany(kon_naz_skrot), Dzien.Month.ToString(), Dzien.Year.ToString()
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                       , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa)
                       , zmr.ReplaceAmrykany(id_dok_zalezny), zmr.ReplaceAmrykany(user), "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)");
                }
                else if (Tablica.ToUpper().Equals("DOK_PZS"))
                {
                    // Production returns mirror the issue branch but store the dependent id in
                    // id_dok_prs.
                    if (id_dok_zalezny.Equals("")) id_dok_zalezny = "0";
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST) 
                                        Values(
                                        {11}
                                        , {11}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )"
                       , zmr.ReplaceAmrykany(kon_naz_skrot), Dzien.Month.ToString(), Dzien.Year.ToString()
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                       , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa)
                       , zmr.ReplaceAmrykany(id_dok_zalezny), zmr.ReplaceAmrykany(user), "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)");
                }
                else
                {
                    // Any other table gets only the basic header columns.
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                        {9}
                                        ,{9}
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), Dzien.Month.ToString(), Dzien.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), "convert(date,'" + Dzien.ToString("dd-MM-yyyy") + "',105)");
                }
                // On "wykonano", the new id is taken as the highest DDOUT_ID in the table, which
                // assumes no other insert into that table happened in between. Any other execute
                // result is returned as is.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, byc);
                if (wynik.Equals("wykonano"))
                {
                    string zap1 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} order by DDOUT_ID desc", Tablica);
                    string[] wyn1 = { "DDOUT_ID" };
                    // Reading element 0 can throw if the helper returns no values. The catch logs
                    // it and returns "Błąd".
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, zap1, wyn1);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "!" + wynik1[0]);
                        try
                        {
                            string numdok = wynik1[0];
                            pb1.dologuIU(user, g, idurzadzenia, "!!" + numdok);
                            return numdok;
                        }
                        catch (Exception ep)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029b1):" +
                            ep);
                            return "Błąd";
                        }
                    }
                    catch (Exception ep)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029b):" +
                        ep);
                        return "Błąd";
                    }
                }
                return wynik;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK_data_konh_naz_skrot:" +
                ep);
                return "Błąd";
            }
        }
        //Dodaj nowy dokument
        public string Dodaj_DOK(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string GrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny)
        {
            // Not published. Performs the same header insert as Dodaj_DOK_data_konh_naz_skrot, but
            // dated with getdate() and numbered by DateTime.Now. The contractor is found by
            // KONH_NAZWA LIKE rather than by short name.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK")) return "Błąd";
            try
            {

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK:" + kon_naz_skrot);
                if (!System.Text.RegularExpressions.Regex.IsMatch(Tablica, @"^\w+$")) return "Błąd";
                if (Status.Equals("")) Status = "1";
                Status = "0";
                string mag = zmr.Magazyn2(Magazyn);
                if (LiniaNazwa != "")
                {
                    mag = mag + "/" + LiniaNazwa;
                }
                pb1.dologuIU(user, g, idurzadzenia, mag);
                string byc = "";
                if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK"))
                {
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,data_mag,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                         getdate()
                                        ,getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user));
                }
                else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                {
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,'{8}'
                                        )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user));
                }
                else if (Tablica.ToUpper().Equals("DOK_PRS"))
                {
                    if (id_dok_zalezny.Equals("")) id_dok_zalezny = "0";
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_pzs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )"
                       , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                       , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa)
                       , zmr.ReplaceAmrykany(id_dok_zalezny), zmr.ReplaceAmrykany(user));
                }
                else if (Tablica.ToUpper().Equals("DOK_PZS"))
                {
                    if (id_dok_zalezny.Equals("")) id_dok_zalezny = "0";
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,na_id_Magazynu,id_lini,id_dok_prs,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        , getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                        ,ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{8}'),0)
                                        ,{9}
                                        ,'{10}'
                                        )"
                       , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                       , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                       , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(LiniaNazwa)
                       , zmr.ReplaceAmrykany(id_dok_zalezny), zmr.ReplaceAmrykany(user));
                }
                else
                {
                    byc = string.Format(@"
                                        Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST) 
                                        Values(
                                        getdate()
                                        ,getdate()
                                        ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZWA like '{0}'),0)
                                        ,'{5}'
                                        ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                        ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                        ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                        ,'{8}'
                                        )"
                        , zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(mag), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user));
                }
                // Reads back the highest DDOUT_ID after a successful insert, in the same way.
                string wynik = pb1.WykonajIIN_pusta(user, g, idurzadzenia, byc);
                if (wynik.Equals("wykonano"))
                {
                    string zap1 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} order by DDOUT_ID desc", Tablica);
                    string[] wyn1 = { "DDOUT_ID" };
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, zap1, wyn1);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, wynik1[0]);
                        return wynik1[0];
                    }
                    catch (Exception ep)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029c):" +
                        ep);
                        return "Błąd";
                    }
                }
                return wynik;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eMAG_Dodaj_DOK:" +
                ep);
                return "Błąd";
            }
        }
        /// <summary>
        /// Adds one scan to document ZwrotId. It first settles the product id and batch id. It then
        /// either inserts a new line or raises the quantities of a matching one, calling zmm's
        /// setmagazyn methods around the change. Returns the execute helper's text or an error
        /// string.
        /// </summary>
        [WebMethod]
        //dodaj pozycje dla pz ean
        public string Dodaj_PZ_PozycjeEAN(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string Ean, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IDPARTI)
        {
            // Commas become dots so quantity and price splice as SQL numeric literals ("2,5"
            // becomes "2.5"), and an empty price becomes 0. This runs before the token check.
            Ilosc = Ilosc.Replace(",", ".");
            Cena = Cena.Replace(",", ".");
            if (Cena.Equals("")) Cena = "0";
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN")) return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(EAN):" + Ean);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(partia):" + Partia);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(cena):" + Cena);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(producent):" + Producent);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(termin):" + Termin);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(sscc):" + Sccc);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_PZ_PozycjeEAN(IDPARTI):" + IDPARTI);
                // An empty code is logged and rejected with "Błąd".
                if (Ean.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak PEan dla Ean:" + Ean);
                    return "Błąd";
                }
                // Despite its name, PEan carries the PROD_ID from here on; "0" means unresolved.
                string PEan = "0";

                // Three ways to settle the batch. An explicit IDPARTI is verified against the
                // batch table. A code starting with '9' is looked up as a batch code, newest
                // first. Anything else is treated as a product code, with the batch found or
                // created from Partia.
                if (!IDPARTI.Equals(""))
                {
                    string byc1 = string.Format(@"SELECT top 1 id_parti,prod_id FROM " + pb1.Spartie() + @" as s_partie where id_parti='{0}'"
                   , zmr.ReplaceAmrykany(IDPARTI));
                    string[] wyn = { "id_parti", "prod_id" };

                    // For an explicit IDPARTI, a failed read leaves IDPARTI as passed but PEan at
                    // "0", so the call ends with "Błąd:Brak pid".
                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn);

                    try
                    {
                        IDPARTI = wynik[0];
                        PEan = wynik[1];
                    }
                    catch
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + byc1);
                    }
                    // Either value still "0" or empty after the lookup ends the call with a
                    // specific error text.
                    if (IDPARTI.Equals("0") || IDPARTI.Equals(""))
                    {
                        return "Błąd:Brak parti";
                    }
                    if (PEan.Equals("0") || PEan.Equals(""))
                    {
                        return "Błąd:Brak pid";
                    }
                }
                else
                if ((Ean+" ").Substring(0, 1).Equals("9"))
                {
                    // A '9' code that matches no batch leaves IDPARTI empty, so the call ends with
                    // "Błąd:Brak parti".
                    string byc1 = string.Format(@"SELECT top 1 id_parti,prod_id FROM " + pb1.Spartie() + @" as s_partie where KODEan='{0}' order by id_parti desc"
                        , zmr.ReplaceAmrykany(Ean));
                    string[] wyn = { "id_parti", "prod_id" };

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn);

                    try
                    {
                        IDPARTI = wynik[0];
                        PEan = wynik[1];
                    }
                    catch
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + byc1);
                    }
                    if (IDPARTI.Equals("0") || IDPARTI.Equals(""))
                    {
                        return "Błąd:Brak parti";
                    }
                    if (PEan.Equals("0") || PEan.Equals(""))
                    {
                        return "Błąd:Brak pid";
                    }
                }
                else
                {
                    // Product path: takes the first product whose prod_kod_ean matches with LIKE.
                    // A "Błąd" value from the helper is passed back, and a failure to read the
                    // result is logged and returns "Błąd".
                    string byc = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.PROD_kod_Ean like '{0}'"
                        , zmr.ReplaceAmrykany(Ean));
                    string[] wyn = { "PROD_ID" };

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, byc, wyn);
                    try
                    {
                        if (wynik[0].Equals("Błąd"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + Ean);
                            return wynik[0];
                        }
                    }
                    catch (Exception ey)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + Ean + ":" + ey);
                        return "Błąd";
                    }
                    PEan = wynik[0].Replace(",", ".");

                    // With a batch number, the newest batch of that product and number is reused,
                    // or created if absent. With no batch number, IDPARTI becomes "0" and the line
                    // carries no batch.
                    if (Partia != "")
                    {
                        string byc1 = string.Format(@"SELECT top 1 id_parti FROM " + pb1.Spartie() + @" as s_partie where Prod_id={0} and Numer_parti='{1}' order by id_parti desc"
                            , zmr.ReplaceAmrykany(wynik[0].Replace(",", ".")), zmr.ReplaceAmrykany(Partia));
                        string[] wyn1 = { "id_parti" };

                        string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1);

                        try
                        {
                            IDPARTI = wynik1[0];
                        }
                        catch
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Brak parti:" + byc1);
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "Partia:" + IDPARTI);
                        // A new batch is inserted with POJEMNOSC_OPAKOWNIA 1, KODEan set to the
                        // scanned code, and Konh_id copied from the header row of Tablica with
                        // ddout_id = ZwrotId. The Termin_waznosci column is left out when Termin
                        // is empty or "0".
                        if (IDPARTI.Equals("0") || IDPARTI.Equals(""))
                        {
                            string exec = "";
                            if (Termin.Equals("") || Termin.Equals("0"))
                            {
                                exec = string.Format(@"Insert into " + pb1.Spartie() + @"(Numer_parti,Prod_id,KODEan,POJEMNOSC_OPAKOWNIA,Konh_id)
                              Values('{0}','{1}'      ,'{3}','{4}',isnull((SELECT top 1 dok_pz.KONH_ID FROM [{5}] as dok_pz WHERE dok_pz.ddout_id={6}), 0))"
                                            , zmr.ReplaceAmrykany(Partia), zmr.ReplaceAmrykany(PEan)
                                            , zmr.ReplaceAmrykany(Termin), zmr.ReplaceAmrykany(Ean), 1, zmr.ReplaceAmrykany(Tablica),
                                            zmr.ReplaceAmrykany(ZwrotId));
                            }
                            else
                            {
                                exec = string.Format(@"Insert into " + pb1.Spartie() + @"(Numer_parti,Prod_id,Termin_waznosci,KODEan,POJEMNOSC_OPAKOWNIA,Konh_id)
                              Values('{0}','{1}','{2}','{3}','{4}',isnull((SELECT top 1 dok_pz.KONH_ID FROM [{5}] as dok_pz WHERE dok_pz.ddout_id={6}), 0))"
                                            , zmr.ReplaceAmrykany(Partia), zmr.ReplaceAmrykany(PEan)
                                            , zmr.ReplaceAmrykany(Termin), zmr.ReplaceAmrykany(Ean), 1, zmr.ReplaceAmrykany(Tablica),
                                            zmr.ReplaceAmrykany(ZwrotId));
                            }

                            pb1.WykonajIIN(user, g, idurzadzenia, exec);
                            // The new batch id is read back by product and number. If that read
                            // fails, IDPARTI ends as "0".
                            string byc2 = string.Format(@"SELECT top 1 id_parti FROM " + pb1.Spartie() + @" where Prod_id={0} and Numer_parti='{1}' order by id_parti desc"
                                , zmr.ReplaceAmrykany(wynik[0].Replace(",", ".")), zmr.ReplaceAmrykany(Partia));
                            string[] wyn2 = { "id_parti" };

                            string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, byc2, wyn2);

                            try
                            {
                                IDPARTI = wynik2[0];
                            }
                            catch
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "Bład dodania Parti:" + byc2);
                            }
                            pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + IDPARTI);
                            if (IDPARTI.Equals("")) { IDPARTI = "0"; pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + IDPARTI); }
                        }
                    }
                    else IDPARTI = "0";
                }
                int id_poz = 0;
                string byc3 = "";
                // For DOK_PZ, DOK_ZAK and DOK_WZ, a scan merges into a line only when
                // WSP_PRZEL_WSP4 equals this scan's Ilosc as well as the product and batch, so
                // different package sizes stay separate lines. Other tables merge on product and
                // batch alone.
                if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_WZ"))
                {
                    byc3 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} AND WSP_PRZEL_WSP4={4} order by id_poz desc"
                        , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PEan)
                        , zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                }
                else { 
                byc3 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc"
                    , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PEan)
                    , zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                }
                    string[] wyn3 = { "id_poz" };

                string[] wynik3 = pb1.SQL_Select(user, g, idurzadzenia, byc3, wyn3);

                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + wynik3[0]);
                    // id_poz stays 0 when no line matched or the read failed, which selects the
                    // insert path.
                    id_poz = zmr.varlong(wynik3[0]);
                }
                catch
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz:" + byc3);
                }
                string naw = "";
                if (id_poz == 0)
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
                    // For these three tables, each scan counts as one package: Zddout_ilosc starts
                    // at 1, ilosc_na_magazyn at Ilosc, and Ilosc is stored as the package size.
                    // Example: a 12-unit scan inserts 1 and 12, and a second identical scan
                    // updates the line to 2 and 24.
                    if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_WZ"))
                    {
                        string exec = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,WSP_PRZEL_WSP4)
                        Values({0},{1},{2},{3},{4},{5},'{6}')"
                            , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PEan), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), 1
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica));
                        naw = pb1.WykonajIIN(user, g, idurzadzenia, exec);

                        // No id_poz is supplied on this insert, so the document's newest id_poz is
                        // read back for the setmagazyn call. A failed read sets -1.
                        string byc4 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc"
                                , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        string[] wyn4 = { "id_poz" };

                        string[] wynik4 = pb1.SQL_Select(user, g, idurzadzenia, byc4, wyn4);

                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik4[0]);
                            id_poz = zmr.varlong(wynik4[0]);
                        }
                        catch(Exception ey)
                        {
                            id_poz = -1;
                            pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu max_id_poz:" + byc4 + ":" + ey);
                        }

                    }
                    else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                    {
                        // Transfers take the next id_poz and insert two rows with it, tryb_kor '-'
                        // and '+', each with Ilosc in both quantity columns.
                        string byc5 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc"
                            , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        string[] wyn5 = { "id_poz" };

                        string[] wynik5 = pb1.SQL_Select(user, g, idurzadzenia, byc5, wyn5);
                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik5[0]);
                            id_poz = zmr.varlong(wynik5[0]);
                        }
                        catch
                        {
                        }
                        // When the read fails or the document has no lines, id_poz stays 0, so the
                        // first line gets 1. Otherwise, for example, a highest of 4 gives 5.
                        id_poz++;
                        string exec = string.Format(@"Insert into [{7}_ZAWART]( DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz,tryb_kor)
                        Values({0},{1},{2},{3},{4},{5},{8},'-')"
                            , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PEan), zmr.ReplaceAmrykany(Cena.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Tablica), id_poz);
                        naw = pb1.WykonajIIN(user, g, idurzadzenia, exec);
                        exec = string.Format(@"Insert into [{7}_ZAWART]( DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz,tryb_kor)
                        Values({0},{1},{2},{3},{4},{5},{8},'+')"
                            , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PEan), zmr.ReplaceAmrykany(Cena.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Tablica), id_poz);
                        naw = pb1.WykonajIIN(user, g, idurzadzenia, exec);

                    }
                    else
                    {
                        // Other tables also number lines by highest id_poz + 1 and insert a single
                        // row with Ilosc in both quantity columns.
                        string byc6 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} order by id_poz desc"
                            , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId));
                        string[] wyn6 = { "id_poz" };

                        string[] wynik6 = pb1.SQL_Select(user, g, idurzadzenia, byc6, wyn6);
                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + wynik6[0]);
                            id_poz = zmr.varlong(wynik6[0]);
                        }
                        catch
                        {
                        }
                        id_poz++;
                        string exec = string.Format(@"Insert into [{7}_ZAWART]( DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
                        Values({0},{1},{2},{3},{4},{5},{8})"
                            , zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(PEan), zmr.ReplaceAmrykany(Cena.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(IDPARTI), zmr.ReplaceAmrykany(Ilosc.Replace(",", "."))
                            , zmr.ReplaceAmrykany(Tablica), id_poz);
                        naw = pb1.WykonajIIN(user, g, idurzadzenia, exec);

                    }
                    // After an insert, zmm.setmagazynDOK_ is called with id_poz, so id_poz must
                    // hold the inserted line's number at this point.
                    zmm.setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
                    // For an existing line, zmm.setmagazynDOKwyc_ runs before the quantities
                    // change and zmm.setmagazynDOK_ilosc_ runs after, with the added Ilosc. Keep
                    // that order when changing the update.
                    zmm.setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
                    string exec = "";
                    if (Tablica.ToUpper().Equals("DOK_PZ") || Tablica.ToUpper().Equals("DOK_ZAK") || Tablica.ToUpper().Equals("DOK_WZ"))
                    {
                        // Adds one package and Ilosc units, and stamps zdata_operacji with the
                        // database time.
                        exec = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+ 1 ,ilosc_na_magazyn=ilosc_na_magazyn+{1} ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id={2} and id_poz={3}"
                            , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
                    }
                    else if (Tablica.ToUpper().Equals("DOK_REI"))
                    {
                        // Inventory lines add Ilosc only to the counted quantity.
                        exec = string.Format(@"update t set ILOSC_STANFAKTYCZNY=ILOSC_STANFAKTYCZNY+{1} ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id={2} and id_poz={3}"
                            , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
                    }
                    else
                    {
                        // Other tables add Ilosc to both quantity columns. For DOK_MMZ, the shared
                        // id_poz makes this update hit both the '-' and '+' rows.
                        exec = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+{1},ilosc_na_magazyn=ilosc_na_magazyn+{1} from {0}_ZAWART as t where ddout_id="
                            + zmr.ReplaceAmrykany(ZwrotId)+" and id_poz="+id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                    }
                    naw = pb1.WykonajUPD_pusta(user, g, idurzadzenia, exec);
                    zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, Ilosc);
                }
                // The returned text is the result of the last execute call made on the chosen
                // path.
                return naw;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_PZ_PozycjeEAN" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        //Dodaj pozycje nazwa skrocona
        public string Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string IloscOP)
        {
            // Normalises decimal commas and turns an empty price or package count into "0". Then
            // delegates to zmm with today's date and fixed empty arguments.
            Ilosc = Ilosc.Replace(",", ".");
            IloscOP = IloscOP.Replace(",", ".");
            Cena = Cena.Replace(",", ".");
            if (Cena.Equals("")) Cena = "0";
            if (IloscOP.Equals("")) IloscOP = "0";
            DateTime datan = DateTime.Today.Date;
            return zmm.wew_Dodaj_Pozycje_naz_skrot(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc, "", datan, "", IloscOP, "");

        }

        public string Zwroc_List_Sklepy(string user, string g, string idurzadzenia)
        {
            // Not published. Shops are active contractors with kartotekakh 'KS' or a parameters
            // row flagged jestsklepStacionarny.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Zwroc_List_Sklepy")) return "Błąd";
            try
            {


                string byc = "Select Konh_naz_skrot from KOntrahenci where konh_activ<>0 " +
                    "and (kartotekakh='KS' or " +
                    "(select top 1 1 from Kontrahenci_parametry where Kontrahenci_parametry.konh_id=kontrahenci.konh_id and Kontrahenci_parametry.jestsklepStacionarny<>0)=1)";
                string[] wyn = { "Konh_naz_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Sklepy:" + ep);
                return "Błąd";
            }
        }
        public string Zwroc_List_Produktow(string user, string g, string idurzadzenia)
        {
            try
            {
                // Not published. Lists the names of products with prod_on set.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "Select PROD_NAZWA_ID from PRODUKTY where prod_on<>0";
                string[] wyn = { "PROD_NAZWA_ID" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Zwroc_List_Produktow:" + ep);
                return "Błąd";
            }
        }
        public string Wypisz_kierowcy_konh_skrot(string user, string g, string idurzadzenia)
        {
            try
            {
                // Not published. Drivers are active contractors with KartotekaKH 'ki'; their short
                // names are what WydaiaPrzyjeciaMWMP and Dodaj_DOK_kier_naz_skrot take as the
                // driver.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = "Select [KONH_NAZ_skrot] from KONTRAHENCI WHERE KartotekaKH='ki' and konh_activ<>0 order by KONH_NAZ_skrot";
                string[] wyn = { "KONH_NAZ_skrot" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Wypisz_Odbiorcy_KONH_NAZ_skrot:" +
                ep);
                return "Błąd";
            }
        }
        public string WydaiaPrzyjeciaMWMP(string user, string g, string idurzadzenia, string kier_skrot
            , string rodzaj, string Magazyn, string Sklep, string GrupaProd, string kurs)
        {
            try
            {
                // Not published. For each product, gives today's issued (dok_mw) and received
                // (dok_mp) totals for one driver, warehouse, shop, production group and shift
                // (zmiany_nr = kurs), as "short ~~ name~~wyd:~~ X~~przyj:~~ Y". Products with both
                // totals zero are dropped, and an empty total prints as ''.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP")) return "Błąd";
                // Device kind "3" replaces GrupaProd with the user setting "TylkoGrPr", in the
                // same way as Drukuj and Dodaj_DOK_kier_naz_skrot.
                if (zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia).Equals("3"))
                {
                    GrupaProd = zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "TylkoGrPr");
                    pb1.dologuBłądIU(user, g, idurzadzenia, "WydaiaPrzyjeciaMWMP:GrupaProd :" + GrupaProd);
                }

                // The outer query builds the label and orders rows by prod_numer_id. Products must
                // have p.Rodzaj equal to rodzaj and belong to the same production group.
                string byc = string.Format(@"Select " + pb1.Pskr() + @" +' ~~ ' +prod_nazwa_id + '~~wyd:~~ ' + wyd + '~~przyj:~~ ' + prz  as opis 
                        From
                        (Select top 99999 p." + pb1.Pskr() + @" 
                        ,p.prod_nazwa_id
                        ,p.prod_numer_id
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                            and k.konh_naz_skrot= '{0}' 
                            and zmiany_nr='{5}' 
                            and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                            and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                        ),'') as wyd
                        ,isnull((select replace(CAST(sum(dz.zddout_ilosc)  AS decimal(19,3)),'.','.') as Ilosc FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                        and k.konh_naz_skrot= '{0}' 
                        and zmiany_nr='{5}' 
                        and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                        and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                        and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                        and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                        ),'') as prz
                        from Produkty as P 
                        Where p.prod_on<>0 
                            and p.Rodzaj='{1}' 
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0)
                            and (
                                   isnull((
                                        select sum(dz.zddout_ilosc) FROM [dok_mw_zawart] as dz inner join dok_mw as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                                        and k.konh_naz_skrot= '{0}' 
                                        and zmiany_nr='{5}' 
                                        and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                                        and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                                        and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                                        and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                                    ),0)<>0 
                                or isnull((
                                    select sum(dz.zddout_ilosc) FROM [dok_mp_zawart] as dz inner join dok_mp as d on dz.ddout_id=d.ddout_id inner join Kontrahenci as K on K.konh_id=d.kier_id where dz.prod_id=p.Prod_id 
                                    and k.konh_naz_skrot= '{0}' 
                                    and zmiany_nr='{5}' 
                                    and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{2}'),0) 
                                    and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)  
                                    and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{4}'),0) 
                                    and year(ddout_data_wyst)=year(getdate()) 
                                    and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                                    ),0)<>0
                                )
                        group by p.prod_numer_id,p." + pb1.Pskr() + @",p.prod_id,p.prod_nazwa_id
                        ) as ttt
                        order by prod_numer_id", zmr.ReplaceAmrykany(kier_skrot), zmr.ReplaceAmrykany(rodzaj)
                        , zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kurs));
                string[] wyn = { "opis" };
                try
                {
                    // A failure in this helper call returns "Błąd" without an error log entry,
                    // unlike the outer catch.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
                }
                catch
                {
                    return "Błąd";
                }
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:WydaiaPrzyjeciaMWMP:" +
                ep);
                return "Błąd";
            }
        }
        //Dodaj nowy dokument kier nas
        public string Dodaj_DOK_kier_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kier_naz_skrot, string Magazyn, string Sklep, string GrupaProd, string Status, string kurs)
        {
            // Not published. Returns the id of today's DOK_MW or DOK_MP header for the same
            // driver, warehouse, shop, production group and shift, creating one only when none is
            // found.
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_kier_naz_skrot")) return "Błąd";
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, kier_naz_skrot);
                if (Status.Equals("")) Status = "1";
                Status = "0";
                // The group overrides run in order, device kind "3" first and the fixed NIP last,
                // so "P2" wins for that NIP.
                if (zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia).Equals("3"))
                {
                    GrupaProd = zms.SYS_Setup_uzytkownia_READ_BN(user, g, idurzadzenia, "TylkoGrPr");
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_DOK_kier_naz_skrot:GrupaProd :" + GrupaProd);
                }
                if (pb1.NIP.Equals("6570387909"))
                {
                    GrupaProd = "P2";
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_DOK_kier_naz_skrot:GrupaProd :" + GrupaProd);
                }
                pb1.dologuIU(user, g, idurzadzenia, Magazyn);

                // Reuse check: the newest matching header dated today by the database clock is
                // returned directly. Only placeholders {0}, {3}, {6}, {7}, {9} and {10} appear in
                // this text.
                string byc = string.Format(@"SELECT top 1 DDOUT_ID FROM {3} 
                            where kier_id=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0) 
                            and year(ddout_data_wyst)=year(getdate()) and month(ddout_data_wyst)=month(getdate())  and day(ddout_data_wyst)=day(getdate())
                            and MAGAZYN_ID=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            and id_sklepu=isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0) 
                            and ID_GRPROD =isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}'),0)
                            and  zmiany_nr='{9}'
                            order by DDOUT_ID desc", zmr.ReplaceAmrykany(kier_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(),
                             zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), zmr.ReplaceAmrykany(Status)
                        , zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user)
                        ,zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(Sklep));
                string[] wyn = { "DDOUT_ID" };
                string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, byc, wyn);
                // If reading element 0 fails, the empty catch lets execution go on to create a new
                // header.
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, wynik[0]);
                    return wynik[0];
                }
                catch
                {
                }
                    string byc1 = "";
                if (Tablica.ToUpper().Equals("DOK_MW") || Tablica.ToUpper().Equals("DOK_MP"))
                {

                    // mwp_id is fixed at "0", and smz_id is looked up in S_RODZAJ_MWP for that
                    // same value, falling back to 0. Numbering counts only headers with smz_id =
                    // 0.
                    string mwpid = "0";
                    
                    byc1 = string.Format(@"
                                    Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,Kier_ID,STATUS_ID,MAGAZYN_ID,ID_GRPROD,DDOUT_NUMER,num_ndok,FAKOUT_WYST,zmiany_nr,id_sklepu,mwp_id,smz_id) 
                                    Values(
                                    getdate()
                                    ,getdate()
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                    ,(select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam='{6}')
                                    ,CONVERT(varchar(30),(isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                    ,isnull((select max(num_ndok) from {3} where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                    ,'{8}'
                                    ,'{9}'
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{10}'),0) 
                                    ,{11}
                                    ,isnull((Select top 1 sm_id from [S_RODZAJ_MWP] WHERE S_RODZAJ_MWP.ID_MWP='{11}'),0) 
                                    )"
                     , zmr.ReplaceAmrykany(kier_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString()
                     , zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), zmr.ReplaceAmrykany(Status)
                     , zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user),
                     zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(mwpid));
                }
                // Applies the same "wykonano" check and newest-DDOUT_ID read-back as the other
                // header creators.
                string wynik1 = pb1.WykonajIIN_pusta(user, g, idurzadzenia, byc1);
                if (wynik1.Equals("wykonano"))
                {
                    string zap1 = string.Format(@"SELECT top 1 DDOUT_ID FROM {0} order by DDOUT_ID desc", Tablica);
                    string[] wyn1 = { "DDOUT_ID" };
                    string[] wynik2 = pb1.SQL_Select(user, g, idurzadzenia, zap1, wyn1);
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, wynik2[0]);
                        return wynik2[0];
                    }
                    catch (Exception ep)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029j):" +
                        ep);
                        return "Błąd";
                    }
                }
                return wynik1;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK:" +
                ep);
                return "Błąd";
            }
        }
        public string Magazyn_Wypisz_Kursy(string user, string g, string idurzadzenia)
        {
            try
            {
                // Not published. The shift/course list is fixed at 1, 2 and 3: the values Drukuj
                // defaults to and WydaiaPrzyjeciaMWMP matches against zmiany_nr.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Magazyn_Wypisz_Kursy")) return "Błąd";
                return "1#2#3#";
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądeMag_Magazyn_Wypisz_Kursy:" +
                ep);
                return "Błąd";
            }
        }

        [WebMethod]
        public string SYS_Wyloguj(string user, string g, string idurzadzenia)
        {
            try
            {
                // Logout is delegated to zms under "ActEMagazyn". An empty result is reported as
                // "!pusta!", so the client gets a non-empty value.
                string wynik = zms.SYS_Wyloguj_prv(user, g, idurzadzenia, "ActEMagazyn");
                if (wynik.Equals("")) wynik = "!pusta!";
                return wynik;
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:eSYS_Wyloguj" +
                             ep);
                return "Błąd";
            }
        }
        [WebMethod]
        public string SYS_ListaUserow(string user, string g, string idurzadzenia, string stanowisko, string Lokalizacja)
        {

            // There is no token check here; zms handles the request with the same module tag.
            return zms.SYS_ListaUserow(user, g, idurzadzenia, stanowisko, Lokalizacja, "ActEMagazyn");
        }
        [WebMethod]
        public string SYS_rodzaj_z_ID_urzadzenia(string user, string g, string idurzadzenia)
        {
            // Wypisz_MagazynyNA calls this method. Drukuj, WydaiaPrzyjeciaMWMP and
            // Dodaj_DOK_kier_naz_skrot call zms directly and switch production-group handling when
            // it returns "3".
            return zms.SYS_rodzaj_z_ID_urzadzenia(user, g, idurzadzenia);
        }
        ///////Produkty

        public string Wypisz_Produkty_skrot_na_sklepie(string user, string g, string idurzadzenia, string sklep_skrot)
        {
            try
            {
                // Not published. Short names of active products flagged act_sale_sklep, ordered by
                // prod_numer_id rather than by name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Wypisz_Produkty_skrot_na_sklepie")) return "Błąd";
                string byc = string.Format(@"SELECT 
                            p." + pb1.Pskr() + @" FROM produkty as p  
                        where prod_on<>0 and act_sale_sklep<>0 
                     order by p.prod_numer_id", zmr.ReplaceAmrykany(sklep_skrot));
                string[] wyn = { pb1.Pskr() ?? "" };
                return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "BłądeMAG_Wypisz_Produkty_skrot_na_sklepie:" + ep);
                return "Błąd";
            }
        }
        public Product MAG_StanMagazynuGlowny(string user, string g, string idurzadzenia, string prodKod, string sign)
        {
            try
            {
                // Not published. Returns a Product whose Quantity is the total stock of product
                // code prodKod in rows where the shop, group and warehouse ids are all 0, with
                // Sign echoed back. "Brak" marks a failed read; "Błąd" marks a failed check or an
                // exception.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                return new Product(){Quantity="Błąd",Sign=sign};

                string byc1 = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                    inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                    Where P.prod_kod = '{0}' and SM.ID_SKLEPU=0  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID"
                    , zmr.ReplaceAmrykany(prodKod));
                string[] wyn1 = { "Ilosc" };

                try
                {
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1);

                    return new Product(){Quantity=wynik1[0],Sign=sign};
                }
                catch
                {
                    return new Product(){Quantity="Brak",Sign=sign};
                }
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:MAG_StanMagazynuGlowny:" +
                ep);
                return new Product(){Quantity="Błąd",Sign=sign};
            }
        }

        //StanyMagazynu
        [WebMethod]
        public string StanyMagazynu(string user, string g, string idurzadzenia, string mag)
        {
            try
            {
                // Lists "short name ~~ quantity" for products with a positive total in warehouse
                // mag, summing only rows whose shop and group ids are 0. It passes no method name
                // to the token check.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc = string.Format(@"Select p." + pb1.Pskr() + @" + ' ~~ ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join S_magazyny as m on sm.MAGAZYN_ID = m.mag_id 
                        Where   m.nazwa='{0}' 
                                and p.prod_on<>0 
                                and SM.ID_SKLEPU=0 
                                and SM.ID_GRPROD=0 
                        group by p." + pb1.Pskr() + @",P.PROD_ID
                        having sum(SM.ILOSC_RAZEM)>0                        
                        order by p." + pb1.Pskr()
                        , zmr.ReplaceAmrykany(mag));
                string[] wyn = { "Ilosc" };
                try
                {
                    // A failure in this helper call returns "Brak" rather than "Błąd" and is not
                    // logged.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
                }
                catch
                {
                    return "Brak";
                }

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:eMAG_StanyMagazynu" +
                ep);
                return "Błąd";
            }
        }
        public String MAG_StanMagazynuProduktdlaSklepow(string user, string g, string idurzadzenia, string prodnazskrot)
        {
            try
            {
                // Not published. Gives one product's stock per shop as "shop quantity", using shop
                // rows with group and warehouse id 0. Returns element 0 of the helper's array.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc1 = string.Format(@"Select konh_naz_skrot + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join kontrahenci as k on k.konh_id=sm.id_sklepu
                        Where p." + pb1.Pskr() + "='{0}' and SM.ID_SKLEPU<>0 and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID,konh_naz_skrot"
                    , zmr.ReplaceAmrykany(prodnazskrot));
                string[] wyn1 = { "Iloscop" };

                try
                {
                    string wynik = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1)[0];
                    return wynik;
                }
                catch
                {
                    return "Brak";
                }

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuProduktdlaSklepow" +
                ep);
                return "Błąd";
            }
        }
        [WebMethod]
        //StanyMagazynu
        public string StanMagazynuProduktdlaSklepow(string user, string g, string idurzadzenia, string prodnazskrot)
        {
            try
            {
                // Published twin of MAG_StanMagazynuProduktdlaSklepow; it differs only in the name
                // given to the token check.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "StanMagazynuProduktdlaSklepow")) return "Błąd";
                string byc1 = string.Format(@"Select konh_naz_skrot + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join kontrahenci as k on k.konh_id=sm.id_sklepu
                        Where p." + pb1.Pskr() + "='{0}' and SM.ID_SKLEPU<>0 and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID,konh_naz_skrot"
                    , zmr.ReplaceAmrykany(prodnazskrot));
                string[] wyn1 = { "Iloscop" };

                try
                {
                    string wynik = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1)[0];
                    return wynik;
                }
                catch
                {
                    return "Brak";
                }

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuProduktdlaSklepow" +
                ep);
                return "Błąd";
            }
        }
        public String MAG_StanMagazynuSklepu(string user, string g, string idurzadzenia, string NazskrotSklepu)
        {
            try
            {
                // Not published. Gives a shop's positive stock per product as "short name
                // quantity". An unknown shop short name becomes -1 through isnull, keeping the
                // comparison numeric.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia)) return "Błąd";
                string byc1 = string.Format(@"Select " + pb1.Pskr() + @" + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where SM.ID_SKLEPU=isnull((select top 1 k.konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),-1)  
                                and SM.ID_GRPROD=0 
                                and SM.MAGAZYN_ID=0  
                                group by p." + pb1.Pskr() + @",P.PROD_ID
                                having sum(SM.ILOSC_RAZEM)>0
                                order by p." + pb1.Pskr() + @"
                                ", zmr.ReplaceAmrykany(NazskrotSklepu));
                string[] wyn1 = { "Iloscop" };

                try
                {
                    string wynik = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1)[0];
                    return wynik;
                }
                catch
                {
                    return "Brak";
                }

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuSklepu" +
                             ep);
                return "Błąd";
            }
        }
        //StanyMagazynu
        public string StanMagazynuSklepu(string user, string g, string idurzadzenia, string NazskrotSklepu)
        {
            try
            {
                // Twin of MAG_StanMagazynuSklepu that passes its method name to the token check.
                // It carries no [WebMethod] either.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "StanMagazynuSklepu")) return "Błąd";
                string byc1 = string.Format(@"Select " + pb1.Pskr() + @" + ' ' + replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Iloscop  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where SM.ID_SKLEPU=isnull((select top 1 k.konh_id from kontrahenci as k where k.konh_naz_skrot='{0}'),-1)  
                                and SM.ID_GRPROD=0 
                                and SM.MAGAZYN_ID=0  
                                group by p." + pb1.Pskr() + @",P.PROD_ID
                                having sum(SM.ILOSC_RAZEM)>0
                                order by p." + pb1.Pskr() + @"
                                ", zmr.ReplaceAmrykany(NazskrotSklepu));
                string[] wyn1 = { "Iloscop" };

                try
                {
                    string wynik = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1)[0];
                    return wynik;
                }
                catch
                {
                    return "Brak";
                }

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuSklepu" +
                            ep);
                return "Błąd";
            }
        }
        public Product MAG_StanMagazynuSklep(string user, string g, string idurzadzenia, string prodKod, string KodSKlepu, string sign)
        {
            try
            {
                // Not published. Like MAG_StanMagazynuGlowny, but for the shop whose konh_kod is
                // KodSKlepu, with the shop code spliced outside the format string.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))                    return new Product(){Quantity="Błąd",Sign=sign};
               
                string byc1 = string.Format(@"Select replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join  Produkty as P on P.PROD_ID = SM.PROD_ID
                        Where P.prod_kod = '{0}' and SM.ID_SKLEPU=isnull((select top 1 k.konh_id from kontrahenci as k where k.konh_kod='" + zmr.ReplaceAmrykany(KodSKlepu) + "'),-1)  and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  group by P.PROD_ID"
                    , zmr.ReplaceAmrykany(prodKod));
                string[] wyn1 = { "Ilosc" };

                try
                {
                    string[] wynik1 = pb1.SQL_Select(user, g, idurzadzenia, byc1, wyn1);

                    return new Product(){Quantity=wynik1[0],Sign=sign};
                }
                catch
                {
                    return new Product(){Quantity="Brak",Sign=sign};
                }
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuSklep" +
                ep);
                return new Product(){Quantity="Błąd",Sign=sign};
            }
        }
        //SklepProdukt
        [WebMethod]
        //StanyMagazynu
        public string StanMagazynuSklepow(string user, string g, string idurzadzenia, string prod_naz_skrot)
        {
            try
            {
                // Lists each active 'KS' shop's stock of the product, found by short name. The
                // shop name and total are requested in that order.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "StanMagazynuSklepow")) return "Błąd";
                string byc = string.Format(@"Select K.konh_naz_skrot,replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join Kontrahenci as K on K.konh_id=SM.ID_SKLEPU
                        Where P." + pb1.Pskr() + " = '{0}' and k.konh_activ<>0 and k.kartotekakh='KS' and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  \r\n                        group by K.konh_naz_skrot\r\n                        order by K.konh_naz_skrot"
                     , zmr.ReplaceAmrykany(prod_naz_skrot));
                string[] wyn = { "konh_naz_skrot", "Ilosc" };
                try
                {

                    // A failure in this helper call returns "Błąd" without an error log entry.
                    return pb1.SQL_Select_ciag_PZ_pusta(user, g, idurzadzenia, byc, wyn);
                }
                catch
                {
                    return "Błąd";
                }

            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuSklepow" +
                ep);
                return "Błąd";
            }
        }
        public SklepProdukt MAG_StanMagazynuSklepow(string user, string g, string idurzadzenia, string prodKod)
        {
            try
            {
                // Not published. Fills a SklepProdukt from the first two values the helper
                // returns, with "Brak" in SKlep when they cannot be read.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                return new SklepProdukt(){SKlep="Błąd",Produkt=prodKod,Stan=""};
                string byc = string.Format(@"Select K.konh_naz_skrot,replace(CAST(sum(SM.ILOSC_RAZEM)  AS decimal(19,3)),'.','.') as Ilosc  FROM [STANY_MAGAZYNOWE] as SM
                        inner join Produkty as P on P.PROD_ID = SM.PROD_ID
                        inner join Kontrahenci as K on K.konh_id=SM.ID_SKLEPU
                        Where P.prod_kod = '{0}' and k.konh_activ<>0 and k.kartotekakh='KS' and SM.ID_GRPROD=0 and SM.MAGAZYN_ID=0  \r\n                        group by K.konh_naz_skrot\r\n                        order by K.konh_naz_skrot"
                     , zmr.ReplaceAmrykany(prodKod));
                string[] wyn = { "konh_naz_skrot", "Ilosc" };
                try
                {

                    string[] wynik = pb1.SQL_Select(user, g, idurzadzenia, byc, wyn);
                    return new SklepProdukt(){SKlep=wynik[0],Produkt=prodKod,Stan=wynik[1]};
                }
                catch
                {
                    return new SklepProdukt(){SKlep="Brak",Produkt=prodKod,Stan=""};
                }
            }
            catch (Exception ep)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:MAG_StanMagazynuSklepow" +
                            ep);
                return new SklepProdukt(){SKlep="Błąd",Produkt=prodKod,Stan=""};
            }
        }
    }
}
