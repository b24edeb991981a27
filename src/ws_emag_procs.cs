/*
 * Keeps warehouse documents, their lines and the stock movement table STANY_MAGAZYNOWE in step.
 * Dodaj_DOK_konh_naz_skrot finds or creates a document header in the table named by Tablica and
 * returns its DDOUT_ID. wew_Dodaj_Pozycje_naz_skrot_go and Dodaj_Pozycje_ean then insert or
 * increase a line in the matching Tablica_zawart table, post the change through the setmagazyn
 * methods, and finish with Licznag_, which recomputes line values and header totals. Line prices
 * come from GetCenaB, which tries promotional, customer and superior price lists resolved by
 * T_CENNIKI_IDC. All SQL is built as text and run through the shared pb1 object, and the methods
 * report failure by returning "Błąd" rather than by throwing.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Web.Services;
using System.Xml.XPath;
using System.Web.Script.Services;
using System.Web.Script.Serialization;

namespace solmevel
{
    /// <summary>
    /// Each instance holds its own helper objects, so every call on it shares the same pb1 object
    /// and the same newmag setting. The user, g and idurzadzenia arguments are passed through to
    /// the pb1, zmr and zmi calls.
    /// </summary>
    public class ws_emag_procs
    {
        /// <summary>
        /// Database helper used by every method here for SELECTs (SQL_Select), inserts
        /// (WykonajIIN), updates (WykonajUPD), token checks and log entries. Its NIP property also
        /// switches one invoice branch in both line-adding methods.
        /// </summary>
        private Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "emag_procs");
        /// <summary>
        /// Helper whose ReplaceAmrykany wraps the values spliced into SQL. DatS and Dat2 produce
        /// the date expressions and date-range conditions written into queries, and varlong and
        /// vardecimal convert numbers read back as strings.
        /// </summary>
        private Proste zmr = new Proste();
        /// <summary>
        /// Used only for the tryb "K" lookups, which replace GrupaProd with the product's own
        /// group.
        /// </summary>
        private ws_sys_procs zms = new ws_sys_procs();
        /// <summary>
        /// Supplies document keys: the lookup for an existing header (Get_DDOUT_ID,
        /// Get_DDOUT_IDNa), the next document number (Get_maxndok_ID) and the kier_id value
        /// (Get_KIER_ID).
        /// </summary>
        private getID zmi = new getID();
        /// <summary>
        /// Chooses how an edited line reaches STANY_MAGAZYNOWE. When false (the default),
        /// setmagazynDOKwyc_ first writes rows that reverse the whole line, and
        /// setmagazynDOK_ilosc_ then reposts the whole updated line. When true, nothing is reversed
        /// and only the added quantity is posted. Example: a line holding 3 that receives 2 more.
        /// In false mode the code reverses 3 and posts 5. In true mode it posts 2 on top of the 3
        /// posted when the line was created. Both modes end with a net 5.
        /// </summary>
        public bool newmag = false;

        #region Magazyny
        /// <summary>
        /// Public entry for the reversal step. It does nothing when newmag is true, because in that
        /// mode edits are posted as differences and the earlier rows must stay. The string result
        /// of setmagazynDOKwyc is dropped.
        /// </summary>
        public void setmagazynDOKwyc_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, Int32 id_poz)
        {
            if (!newmag)
            {
                setmagazynDOKwyc(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
            }
        }
        /// <summary>
        /// Posts a change to an existing line. With newmag set, only the quantity Ilosc is posted
        /// for that id_poz. Otherwise the whole line is reposted, which relies on setmagazynDOKwyc_
        /// having already reversed it. The two conditions are complementary, so exactly one branch
        /// runs.
        /// </summary>
        public void setmagazynDOK_ilosc_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, Int32 id_poz, string Ilosc)
        {
            if (newmag)
            {
                setmagazynDOK_ilosc(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, Ilosc);
            }
            if (!newmag)
            {
                setmagazynDOK(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
            }
        }
        /// <summary>
        /// Posts a newly inserted line in full. The same setmagazynDOK call is made whichever value
        /// newmag holds, since a new line has no earlier rows to reverse or to take a difference
        /// against.
        /// </summary>
        public void setmagazynDOK_(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, Int32 id_poz)
        {
            if (newmag)
            {
                setmagazynDOK(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
            }
            if (!newmag)
            {
                setmagazynDOK(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
            }
        }
        /// <summary>
        /// Writes the mirror image of what setmagazynDOK posted for the document, or only for line
        /// idpoz when idpoz is non-zero. It chooses the same movement column per document type,
        /// then flips both signs so that each column of the new row cancels the earlier one.
        /// Example for DOK_FAK with ILOSC_NA_MAGAZYN 5: setmagazynDOK wrote ilosc_razem -5 and
        /// Ilosc_rozch +5, and this method writes +5 and -5. It returns the last WykonajIIN status,
        /// or "Błąd" when anything throws.
        /// </summary>
        private string setmagazynDOKwyc(string user, string g, string idurzadzenia, string tablica, string dokid, Int32 idpoz)
        {
            try
            {
                string ilosc = "";
                string dodatnie = "";
                string result = "";
                string sql_filter = "";

                // An idpoz of 0 covers the whole document. Any other value narrows both inserts to
                // that single line through ID_POZ.
                if (idpoz != 0)
                {
                    sql_filter = " AND ID_POZ=" + idpoz;
                }

                pb1.dologuIU(user, g, idurzadzenia, "WYC uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz);
                string sql_dodat_filter = "";


                // The type table below must match the one in setmagazynDOK. ilosc names the
                // movement column, dodatnie "-" marks types whose posting lowered ilosc_razem, and
                // result "-" marks a movement column that was posted negative. The tests use
                // ToUpper, so any casing of the table name matches here.
                if ((tablica.ToUpper() == "DOK_PZ") || (tablica.ToUpper() == "DOK_ZAK"))
                {
                    ilosc = "ilosc_zak";
                }
                else if (tablica.ToUpper() == "DOK_WZ")
                {
                    // DOK_WZ is the only type whose forward posting makes both ilosc_razem and
                    // ilosc_zak negative, so its reversal makes both positive.
                    ilosc = "ilosc_zak";
                    dodatnie = "-";
                    result = "-";
                }
                else if (tablica.ToUpper() == "DOK_MMZ")
                {
                    // For a transfer the first reversal row is built against the source warehouse
                    // under ilosc_mmw, like the first forward row.
                    ilosc = "ilosc_mmw";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_REI")
                {
                    ilosc = "ilosc_mmw";
                }
                else if (tablica.ToUpper() == "DOK_PRS")
                {
                    ilosc = "Ilosc_RnP";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DZ")
                {
                    ilosc = "Ilosc_zwr";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DD")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DAR")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_FAK")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_RW")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_PW")
                {
                    ilosc = "Ilosc_zwr";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_PZS")
                {
                    ilosc = "Ilosc_RnpZwr";
                }
                else if (tablica.ToUpper() == "DOK_MP")
                {
                    ilosc = "ilosc_mmp";
                }
                else if (tablica.ToUpper() == "DOK_MW")
                {
                    ilosc = "ilosc_mmw";
                }
                // The reversal flips the sign of ilosc_razem: "-" becomes empty and empty becomes
                // "-". Example: DOK_PZ posted +4 and is now written -4, while DOK_RW posted -4 and
                // is now written +4. For DOK_MMZ the flip also means the first reversal row is
                // read from the tryb_kor '+' lines.
                if (dodatnie == "-")
                {
                    dodatnie = "";
                    if (tablica.ToUpper() == "DOK_MMZ")
                    {
                        sql_dodat_filter = " and tryb_kor='+'";
                    }
                }
                else
                {
                    dodatnie = "-";
                    if (tablica.ToUpper() == "DOK_MMZ")
                    {
                        sql_dodat_filter = " and tryb_kor='-'";
                    }
                }

                // The movement column's sign flips in the same way. Only DOK_WZ starts with "-",
                // so it is the only type whose reversal writes that column positive, and every
                // other type writes it negative.
                if (result == "-")
                {
                    result = "";
                }
                else
                {
                    result = "-";
                }

                // Builds one STANY_MAGAZYNOWE row per matching line of the document joined to its
                // header, and only for headers whose status_id is 0. {0} is the movement column.
                // {1} and {4} are the sign prefixes placed before ILOSC_NA_MAGAZYN for ilosc_razem
                // and for that column. {2} is the header table, whose _zawart sibling holds the
                // lines, and {3} is the document id. The dzien column takes the header's
                // ddout_data_sprz.
                string sql = string.Format(@"Insert into STANY_MAGAZYNOWE 
                            (PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,ilosc_razem
                            ,{0}
                            ,dzien)
                            select 
                             PROD_ID  
                            ,id_GrProd
                            ,id_sklepu
                            ,MAGAZYN_ID    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{1}ILOSC_NA_MAGAZYN  
                            ,{4}ILOSC_NA_MAGAZYN
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + sql_dodat_filter + zmr.ReplaceAmrykany(sql_filter), zmr.ReplaceAmrykany(ilosc), zmr.ReplaceAmrykany(dodatnie), zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(result));
                // The status string from WykonajIIN is logged and returned to the caller and is
                // not otherwise checked here. The second transfer insert below runs whatever this
                // status is.
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                pb1.dologuIU(user, g, idurzadzenia, "WYC uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz + ":" + wynik);

                // Second row for transfers, booked on the destination (na_id_Magazynu,
                // na_id_sklepu, na_id_GRProd) under ilosc_mmp. This test is exact-case, unlike the
                // ToUpper tests above, so only the literal name DOK_MMZ reaches it.
                if (tablica == "DOK_MMZ")
                {
                    // After the earlier flip dodatnie is empty, so the else branch runs.
                    // ilosc_razem is written negative and result is already "-", so ilosc_mmp is
                    // negative too. Example: a transfer of 6 posted +6/+6 at the destination and
                    // is reversed here with -6/-6.
                    if (dodatnie == "-")
                    {
                        dodatnie = "";
                        ilosc = "ilosc_mmp";
                        sql_dodat_filter = " and tryb_kor='+'";
                    }
                    else
                    {
                        dodatnie = "-";
                        ilosc = "ilosc_mmp";
                        sql_dodat_filter = " and tryb_kor='+'";
                    }

                    // This is the same statement as the first insert, except that the warehouse,
                    // shop and group come from the header's destination fields.
                    sql = string.Format(@"Insert into STANY_MAGAZYNOWE 
                            (PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,CENAMAG
                            ,id_parti
                            ,ilosc_razem
                            ,{0}
                            ,dzien)
                            select 
                             PROD_ID  
                            ,na_id_GRProd
                            ,na_id_sklepu
                            ,na_id_Magazynu    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{1}ILOSC_NA_MAGAZYN  
                            ,{4}ILOSC_NA_MAGAZYN
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + sql_dodat_filter + zmr.ReplaceAmrykany(sql_filter), zmr.ReplaceAmrykany(ilosc), zmr.ReplaceAmrykany(dodatnie), zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(result));
                    wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    pb1.dologuIU(user, g, idurzadzenia, "WYC MM-uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz + ":" + wynik);
                }
                return wynik;
            }
            catch (Exception f)
            {
                // An exception, such as the one thrown when tablica is null and ToUpper is called,
                // is logged with its full text and turned into the "Błąd" string.
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:setmagazynDOKwyc" + f.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Posts a document's lines, or only line idpoz when idpoz is non-zero, into
        /// STANY_MAGAZYNOWE. Each line gets one row: ilosc_razem carries the signed total change
        /// and one type-specific column carries the quantity. Example with ILOSC_NA_MAGAZYN 4:
        /// DOK_PZ writes ilosc_razem 4 and ilosc_zak 4; DOK_WZ writes -4 in both; DOK_RW writes
        /// ilosc_razem -4 and Ilosc_rozch 4. Called after a line is inserted, and for a changed
        /// line when newmag is false.
        /// </summary>
        private string setmagazynDOK(string user, string g, string idurzadzenia, string tablica, string dokid, Int32 idpoz)
        {
            try
            {
                string ilosc = "";
                string dodatnie = "";
                string result = "";
                string sql_filter = "";

                // Zero selects every line of the document, which is what setmagazynDOK_ passes
                // when the caller has no line number.
                if (idpoz != 0)
                {
                    sql_filter = " AND ID_POZ=" + idpoz;
                }

                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz);
                string sql_dodat_filter = "";

                // Column per type: PZ, ZAK and WZ use ilosc_zak; REI, MMZ and MW use ilosc_mmw; MP
                // uses ilosc_mmp; PRS uses Ilosc_RnP; DZ and PW use Ilosc_zwr; DD, DAR, FAK and RW
                // use Ilosc_rozch; PZS uses Ilosc_RnpZwr. Types marked dodatnie "-" lower
                // ilosc_razem, and the rest raise it.
                if ((tablica.ToUpper() == "DOK_PZ") || (tablica.ToUpper() == "DOK_ZAK"))
                {
                    ilosc = "ilosc_zak";
                }
                else if (tablica.ToUpper() == "DOK_WZ")
                {
                    ilosc = "ilosc_zak";
                    dodatnie = "-";
                    result = "-";
                }
                else if (tablica.ToUpper() == "DOK_REI")
                {
                    ilosc = "ilosc_mmw";
                }
                else if (tablica.ToUpper() == "DOK_MMZ")
                {
                    // A transfer is posted in two passes. This first pass takes only the tryb_kor
                    // '-' lines and books them against the source warehouse, with ilosc_razem
                    // negative and ilosc_mmw positive.
                    ilosc = "ilosc_mmw";
                    dodatnie = "-";
                    sql_dodat_filter = " and tryb_kor='-'";
                }
                else if (tablica.ToUpper() == "DOK_PRS")
                {
                    ilosc = "Ilosc_RnP";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DZ")
                {
                    ilosc = "Ilosc_zwr";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DD")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DAR")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_FAK")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_RW")
                {
                    ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_PW")
                {
                    ilosc = "Ilosc_zwr";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_PZS")
                {
                    ilosc = "Ilosc_RnpZwr";
                }
                else if (tablica.ToUpper() == "DOK_MP")
                {
                    ilosc = "ilosc_mmp";
                }
                else if (tablica.ToUpper() == "DOK_MW")
                {
                    ilosc = "ilosc_mmw";
                }
                else if (tablica.ToUpper() == "DOK_REI")
                {
                    ilosc = "ilosc_mmw";
                }

                // Same row shape as the reversal. The sign prefixes come straight from the type
                // table without flipping, and only headers with status_id 0 contribute rows.
                string sql = string.Format(@"Insert into STANY_MAGAZYNOWE 
                            (PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,ilosc_razem
                            ,{0}
                            ,dzien)
                            select 
                             PROD_ID  
                            ,id_GrProd
                            ,id_sklepu
                            ,MAGAZYN_ID    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{1}ILOSC_NA_MAGAZYN  
                            ,{4}ILOSC_NA_MAGAZYN
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + sql_dodat_filter + zmr.ReplaceAmrykany(sql_filter), zmr.ReplaceAmrykany(ilosc), zmr.ReplaceAmrykany(dodatnie), zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(result));
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz + ":" + wynik);

                // The destination half of a transfer is written only when the source half returned
                // "wykonano" and Tablica is exactly "DOK_MMZ".
                if (tablica == "DOK_MMZ" && wynik.Equals("wykonano"))
                {
                    // dodatnie is still "-" from the type table, so this branch runs. The tryb_kor
                    // '+' lines are booked to the destination with ilosc_razem and ilosc_mmp both
                    // positive. Example: a transfer of 6 ends as ilosc_razem -6 and ilosc_mmw +6
                    // at the source, and ilosc_razem +6 and ilosc_mmp +6 at the destination.
                    if (dodatnie == "-")
                    {
                        dodatnie = "";
                        ilosc = "ilosc_mmp";
                        sql_dodat_filter = " and tryb_kor='+'";
                    }
                    else
                    {
                        dodatnie = "-";
                        ilosc = "ilosc_mmw";
                        sql_dodat_filter = " and tryb_kor='-'";
                    }

                    // Destination version of the insert. The warehouse, shop and group come from
                    // na_id_Magazynu, na_id_sklepu and na_id_GRProd of the header.
                    sql = string.Format(@"Insert into STANY_MAGAZYNOWE 
                            (PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,CENAMAG
                            ,id_parti
                            ,ilosc_razem
                            ,{0}
                            ,dzien)
                            select 
                             PROD_ID  
                            ,na_id_GRProd
                            ,na_id_sklepu
                            ,na_id_Magazynu    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{1}ILOSC_NA_MAGAZYN  
                            ,{4}ILOSC_NA_MAGAZYN
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + sql_dodat_filter + zmr.ReplaceAmrykany(sql_filter), zmr.ReplaceAmrykany(ilosc), zmr.ReplaceAmrykany(dodatnie), zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(result));
                    wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    pb1.dologuIU(user, g, idurzadzenia, "uaktualniam MM- magazyn" + tablica + ":" + dokid + ":" + idpoz + ":" + wynik);
                }
                return wynik;
            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:setmagazynDOK" + f.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Works like setmagazynDOK but posts the given quantity ilosc instead of each line's
        /// ILOSC_NA_MAGAZYN, so it records only a change. It is reached through
        /// setmagazynDOK_ilosc_ when newmag is true. Unlike setmagazynDOK, it always adds the
        /// ID_POZ filter, so an idpoz of 0 matches only a line numbered 0.
        /// </summary>
        private string setmagazynDOK_ilosc(string user, string g, string idurzadzenia, string tablica, string dokid, Int32 idpoz, string ilosc)
        {
            try
            {
                string c_ilosc = "";
                string dodatnie = "";
                string result = "";
                string sql_filter = "";
                // A quantity difference belongs to one position, so the filter is set
                // unconditionally rather than only for a non-zero idpoz.
                sql_filter = " AND ID_POZ=" + idpoz;

                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz);
                // Same column and sign table as setmagazynDOK, kept in c_ilosc so that the ilosc
                // parameter can carry the quantity.
                if ((tablica.ToUpper() == "DOK_PZ") || (tablica.ToUpper() == "DOK_ZAK"))
                {
                    c_ilosc = "ilosc_zak";
                }
                else if (tablica.ToUpper() == "DOK_WZ")
                {
                    c_ilosc = "ilosc_zak";
                    dodatnie = "-";
                    result = "-";
                }
                else if (tablica.ToUpper() == "DOK_MMZ")
                {
                    c_ilosc = "ilosc_mmw";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_REI")
                {
                    c_ilosc = "ilosc_mmw";
                }
                else if (tablica.ToUpper() == "DOK_PRS")
                {
                    c_ilosc = "Ilosc_RnP";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DZ")
                {
                    c_ilosc = "Ilosc_zwr";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DD")
                {
                    c_ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_DAR")
                {
                    c_ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_FAK")
                {
                    c_ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_RW")
                {
                    c_ilosc = "Ilosc_rozch";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_PW")
                {
                    c_ilosc = "Ilosc_zwr";
                    dodatnie = "-";
                }
                else if (tablica.ToUpper() == "DOK_PZS")
                {
                    c_ilosc = "Ilosc_RnpZwr";
                }
                else if (tablica.ToUpper() == "DOK_MP")
                {
                    c_ilosc = "ilosc_mmp";
                }
                else if (tablica.ToUpper() == "DOK_MW")
                {
                    c_ilosc = "ilosc_mmw";
                }
                else if (tablica.ToUpper() == "DOK_REI")
                {
                    c_ilosc = "ilosc_mmw";
                }
                // {5} is the caller's quantity with any decimal comma changed to a dot, so "2,5"
                // is written as 2.5. The same amount goes to every matching line. For DOK_MMZ this
                // first pass takes the tryb_kor '-' lines, as in setmagazynDOK.
                string sql = string.Format(@"Insert into STANY_MAGAZYNOWE 
                            (PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,cenamag
                            ,id_parti
                            ,ilosc_razem
                            ,{0}
                            ,dzien)
                            select 
                             PROD_ID  
                            ,id_GrProd
                            ,id_sklepu
                            ,MAGAZYN_ID    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{1}{5}  
                            ,{4}{5}
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + (tablica.ToUpper() == "DOK_MMZ" ? " and tryb_kor='-'" : "") + zmr.ReplaceAmrykany(sql_filter), zmr.ReplaceAmrykany(c_ilosc), zmr.ReplaceAmrykany(dodatnie), zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(result), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                pb1.dologuIU(user, g, idurzadzenia, "uaktualniam magazyn" + tablica + ":" + dokid + ":" + idpoz + ":" + wynik);
                // Transfer destination half, gated on the source half returning "wykonano".
                // dodatnie is "-" here, so the tryb_kor '+' lines receive ilosc_razem and
                // ilosc_mmp at the destination, both positive.
                if (tablica == "DOK_MMZ" && wynik.Equals("wykonano"))
                {
                    string sql_dodat_filter = "";
                    if (dodatnie == "-")
                    {
                        dodatnie = "";
                        c_ilosc = "ilosc_mmp";
                        sql_dodat_filter = " and tryb_kor='+'";
                    }
                    else
                    {
                        dodatnie = "-";
                        c_ilosc = "ilosc_mmw";
                        sql_dodat_filter = " and tryb_kor='-'";
                    }
                    sql = string.Format(@"Insert into STANY_MAGAZYNOWE 
                            (PROD_ID   
                            ,id_GrProd
                            ,id_sklepu
                            ,magazyn_id
                            ,ALOKACJA_ID
                            ,CENAMAG
                            ,id_parti
                            ,ilosc_razem
                            ,{0}
                            ,dzien)
                            select 
                             PROD_ID  
                            ,na_id_GRProd
                            ,na_id_sklepu
                            ,na_id_Magazynu    
                            ,zALOKACJA_ID
                            ,CENAMAG  
                            ,zid_parti
                            ,{1}{5}  
                            ,{4}{5}
                            ,ddout_data_sprz
                            FROM {2} as t inner join {2}_zawart as tz on t.ddout_id=tz.ddout_id WHERE t.DDOUT_ID={3} and t.status_id=0 " + sql_dodat_filter + zmr.ReplaceAmrykany(sql_filter), zmr.ReplaceAmrykany(c_ilosc), zmr.ReplaceAmrykany(dodatnie), zmr.ReplaceAmrykany(tablica), zmr.ReplaceAmrykany(dokid), zmr.ReplaceAmrykany(result), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                    wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                    pb1.dologuIU(user, g, idurzadzenia, "uaktualniam MM- magazyn" + tablica + ":" + dokid + ":" + idpoz + ":" + wynik);
                }
                return wynik;
            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:setmagazynDOK_ilosc" + f.ToString());
                return "Błąd";
            }
        }
        #endregion


        /// <summary>
        /// Returns the DDOUT_ID of a document header for the given type, counterpart, warehouse and
        /// related keys. It reuses an existing header when zmi finds one and inserts a new header
        /// otherwise. The INSERT column list and the VALUES list are built in two passes over the
        /// same type tests, so a column added in one pass must be added at the same position in the
        /// other. It returns "Błąd" on a failed token check, on a Tablica that is not a single
        /// word, or on an exception. When the insert does not return "wykonano", it returns the
        /// WykonajIIN status instead.
        /// </summary>
        public string Dodaj_DOK_konh_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string kon_naz_skrot, string Magazyn, string NaMagazyn, string Sklep, string NaSklep, string GrupaProd, string NaGrupaProd, string Status, string LiniaNazwa, string id_dok_zalezny, DateTime ps, string kurs, string trasa, bool drukowano, string zamid)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot")) { return "Błąd"; }
            try
            {
                // Tablica is spliced into table names, so only word characters are accepted; an
                // empty name or one containing spaces or brackets is rejected before anything is
                // logged or written.
                if (!System.Text.RegularExpressions.Regex.IsMatch(Tablica, @"^\w+$")) return "Błąd";
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Magazyn:" + Magazyn);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:NaMagazyn:" + NaMagazyn);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Sklep:" + Sklep);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:NaSklep:" + NaSklep);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:GrupaProd:" + GrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:NaGrupaProd:" + NaGrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:Tablica:" + Tablica);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:zamid:" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:kon_naz_skrot:" + kon_naz_skrot);

                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_DOK_konh_naz_skrot:data:" + ps.ToString());

                // An empty destination warehouse is stored as "0". That value is passed to the
                // DOK_MMZ header lookup and used in the destination warehouse subquery.
                if (NaMagazyn.Equals(""))
                {
                    NaMagazyn = "0";
                }
                string i_DDOUT_ID = "";
                // A transfer has both a source and a destination, so its existing header is found
                // with the Na variant, which also takes NaSklep, NaMagazyn and NaGrupaProd. This
                // test is exact-case.
                if (Tablica.Equals("DOK_MMZ"))
                {
                    i_DDOUT_ID = zmi.Get_DDOUT_IDNa(user, g, idurzadzenia, pb1, ps, Tablica, kon_naz_skrot, Sklep, NaSklep, Magazyn, NaMagazyn, GrupaProd, NaGrupaProd, zamid, kurs, drukowano);
                }
                else
                {
                    i_DDOUT_ID = zmi.Get_DDOUT_ID(user, g, idurzadzenia, pb1, ps, Tablica, kon_naz_skrot, Sklep, Magazyn, GrupaProd, zamid, kurs, drukowano);
                }
                // A non-empty id means a matching header already exists. Returning it lets
                // repeated calls add lines to one document instead of creating another.
                if (!i_DDOUT_ID.Equals(""))
                {
                    return i_DDOUT_ID;
                }
                // maxdok is used twice in the insert: as num_ndok and as the leading part of
                // DDOUT_NUMER.
                string maxdok = zmi.Get_maxndok_ID(user, g, idurzadzenia, pb1, ps, "M", Tablica, kon_naz_skrot, Sklep, Magazyn, GrupaProd);
                if (Status.Equals("")) { Status = "1"; }
                // Whatever Status was passed, the header gets STATUS_ID "1" for DOK_REI and "0"
                // for every other type. Stock posting reads only headers with status_id 0, so
                // inventory documents produce no STANY_MAGAZYNOWE rows.
                if (Tablica.ToUpper() == "DOK_REI") { Status = "1"; } else { Status = "0"; }
                // An empty dependent document id becomes 0, so the PRS/PZS link column and the
                // DOK_ZPF update below always receive a number.
                if (id_dok_zalezny.Equals("")) { id_dok_zalezny = "0"; }
                // abbd is the suffix of the document number: the zmr.Magazyn2 result for the
                // warehouse, followed by "/" and LiniaNazwa when a line name is given.
                string abbd = zmr.Magazyn2(Magazyn);
                if (LiniaNazwa != "") { abbd = abbd + "/" + LiniaNazwa; }
                // The column list begins here. Every optional column appended in this pass needs a
                // value at the same position in the VALUES pass, or the insert fails on a column
                // count mismatch.
                string sql = string.Format(@"Insert into [{0}]", zmr.ReplaceAmrykany(Tablica));

                sql = sql + "(";
                pb1.dologuIU(user, g, idurzadzenia, "b");
                sql = sql + string.Format(@"DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST");
                pb1.dologuIU(user, g, idurzadzenia, "c");
                // DOK_REI has no counterpart column, and every other type stores konh_id, which is
                // filled from the short name below.
                if (!Tablica.ToUpper().Equals("DOK_REI"))
                {
                    sql = sql + ",konh_id";
                }
                // Type-specific columns. PZ and ZAK add data_mag. MMZ adds the destination
                // warehouse plus source and destination group and shop ids. PRS and PZS add the
                // destination warehouse, production line, due date and the id of the paired
                // document. The remaining non-REI types add six columns, from nr_wyjazdu to
                // smz_id.
                if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK"))
                {
                    sql = sql + ",data_mag";
                }
                else if (Tablica.ToUpper() == "DOK_MMZ")
                {
                    sql = sql + ",na_id_Magazynu,id_grprod,na_id_grprod,id_sklepu,na_id_sklepu";
                }
                else if ((Tablica.ToUpper() == "DOK_PRS") || (Tablica.ToUpper() == "DOK_PZS"))
                {
                    // PRS points to its PZS and PZS to its PRS. Either way the value written is
                    // id_dok_zalezny.
                    sql = sql + ",na_id_Magazynu,id_lini,DDOUT_TERMIN_ZAPLATY," + (Tablica.ToUpper() == "DOK_PRS" ? "id_dok_pzs" : "id_dok_prs");
                }
                else if (!(Tablica.ToUpper() == "DOK_REI"))
                {
                    sql = sql + string.Format(@",nr_wyjazdu,id_trasy,kier_id,fplat_nazwa_id,DDOUT_TERMIN_ZAPLATY,smz_id");
                }
                pb1.dologuIU(user, g, idurzadzenia, "d");
                // zmiany_nr and zam_id are appended last, in the same order and under the same
                // conditions as their values at the end of the VALUES list.
                if (!Tablica.ToLower().Equals("dok_rei"))
                {
                    if (!kurs.Equals(""))
                    {
                        sql = sql + ",zmiany_nr";
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "f");
                if (!zamid.Equals(""))
                {
                    sql = sql + ",zam_id";
                }
                sql = sql + ") ";
                pb1.dologuIU(user, g, idurzadzenia, "g");

                // Fixed values: both dates come from DatS(ps), then the status, the source
                // warehouse id looked up by name (0 if not found), the document number, num_ndok
                // set to maxdok, and FAKOUT_WYST set to user. The number is maxdok/month/year
                // followed directly by abbd. Example with maxdok 12, a March date and abbd "MG":
                // 12/3/<year>MG.
                sql = sql + string.Format(@"
                                    Values(
                                    {9}
                                    ,{9}
                                    ,'{5}'
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                  ,CONVERT(varchar(30),{13}) +'/'+'{1}'+'/'+'{2}'+'{4}'
                  ,{13}
                                    ,'{8}'
                  ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(abbd), zmr.ReplaceAmrykany(Status), "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.DatS(user, g, idurzadzenia, ps), "", "", "", maxdok);
                if (!Tablica.ToUpper().Equals("DOK_REI"))
                {
                    // Counterpart id looked up by short name, or 0 when no contractor matches, so
                    // the column never receives NULL.
                    sql = sql + string.Format(@",isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)", (zmr.ReplaceAmrykany(kon_naz_skrot)));
                }
                pb1.dologuIU(user, g, idurzadzenia, "h");
                // PZ and ZAK store DatS(ps) as data_mag, matching the extra column added for them.
                if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK"))
                {
                    sql = sql + "," + zmr.DatS(user, g, idurzadzenia, ps);
                    pb1.dologuIU(user, g, idurzadzenia, "h1");
                }
                else if (!(Tablica.ToUpper() == "DOK_REI"))
                {
                    // Five values for the transfer columns: the destination warehouse by name, the
                    // source and destination group by Grupa_w_Zam, and the source and destination
                    // shop looked up in KONTRAHENCI by short name. The <>'' tests stop empty names
                    // from matching, so those give 0.
                    if (Tablica.ToUpper() == "DOK_MMZ")
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "h2");
                        sql = sql + string.Format(@"
                                    ,isnull((select top 1 mag_id from s_magazyny where nazwa='{6}'),0)
                                    ,isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{11}'),0)
                                    ,isnull((select top 1 id_grprod from S_Grupy_Produkcyjne where Grupa_w_Zam<>'' and Grupa_w_Zam='{12}'),0)
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{13}'),0)
                                    ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT<>'' and KONH_NAZ_SKROT = '{14}'),0)
                                  ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(abbd), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(NaGrupaProd), zmr.ReplaceAmrykany(Sklep), zmr.ReplaceAmrykany(NaSklep));
                    }
                    else if ((Tablica.ToUpper() == "DOK_PRS") || (Tablica.ToUpper() == "DOK_PZS"))
                    {
                        // Values for the destination warehouse, the production line found by
                        // LiniaNazwa, a due date equal to the document date, and id_dok_zalezny.
                        // Lookups that find nothing give 0.
                        pb1.dologuIU(user, g, idurzadzenia, "h3"); pb1.dologuIU(user, g, idurzadzenia, "h33"); sql = sql + string.Format(@",isnull((select top 1 mag_id from s_magazyny where nazwa='{3}'),0),ISNULL((select top 1 l.id_lini from s_linieprodukcyjne as l where l.nazwa='{0}'),0),{4},{5}
                                    ", zmr.ReplaceAmrykany(LiniaNazwa), zmr.ReplaceAmrykany(@"0"), user, zmr.ReplaceAmrykany(NaMagazyn), zmr.DatS(user, g, idurzadzenia, ps), zmr.ReplaceAmrykany(id_dok_zalezny));
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "h4");
                        // kid comes from zmi for the route and kurs and is written quoted into
                        // kier_id.
                        string kid = zmi.Get_KIER_ID(user, g, idurzadzenia, pb1, trasa, kurs);

                        // nr_wyjazdu is always '1'. id_trasy comes from the route name, and
                        // fplat_nazwa_id and smz_id come from the counterpart. The due date is the
                        // document date plus the counterpart's FPLAT_DNI_ZWLOKI days: with 14 it
                        // falls 14 days after ps, and with an unknown counterpart it equals ps.
                        sql = sql + string.Format(@"
                    ,'1'
                    ,isnull((Select top 1 ID_KierTr from [s_trasyzam] WHERE nazwa_trasy = '{11}'),0)
                    ,'{12}'
                    ,isnull((Select top 1 fplat_nazwa_id from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),'')
                    ,DATEADD(day, isnull((Select top 1 FPLAT_DNI_ZWLOKI from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0), {9})
                    ,isnull((Select top 1 sm_id from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                    ", zmr.ReplaceAmrykany(kon_naz_skrot), ps.Month.ToString(), ps.Year.ToString(), zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(abbd), zmr.ReplaceAmrykany(Status), zmr.ReplaceAmrykany(NaMagazyn), zmr.ReplaceAmrykany(Magazyn), user, zmr.DatS(user, g, idurzadzenia, ps), zmr.ReplaceAmrykany(kurs), zmr.ReplaceAmrykany(trasa), zmr.ReplaceAmrykany(kid), maxdok);
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "i");
                // Values for zmiany_nr and zam_id, appended under the same conditions as their
                // columns so the two lists stay aligned.
                if (!Tablica.ToLower().Equals("dok_rei"))
                {
                    if (!kurs.Equals(""))
                    {
                        sql = sql + ",'" + zmr.ReplaceAmrykany(kurs) + "'";
                    }
                }
                if (!zamid.Equals(""))
                {
                    sql = sql + ",'" + zmr.ReplaceAmrykany(zamid) + "'";
                }
                sql = sql + ")";

                string wynik = pb1.WykonajIIN(user, g, idurzadzenia, sql);
                // On "wykonano" the new header is fetched back by the same keys through
                // Get_DDOUT_ID, with drukowano passed as false whatever the caller gave.
                if (wynik.Equals("wykonano"))
                {
                    string oo = zmi.Get_DDOUT_ID(user, g, idurzadzenia, pb1, ps, Tablica, kon_naz_skrot, Sklep, Magazyn, GrupaProd, zamid, kurs, false);
                    if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK"))
                    {
                        // For receipts, the DOK_ZPF row whose ddout_id is id_dok_zalezny is linked
                        // to the new header, but only while its id_PZ is still 0, so an existing
                        // link is kept. The WykonajUPD result is not checked.
                        string zr = string.Format("update t set id_PZ={1} ,data_operacji=getdate() from DOK_ZPF as t where ddout_id={2} and id_PZ=0", zmr.ReplaceAmrykany(Tablica), oo, zmr.ReplaceAmrykany(id_dok_zalezny));
                        pb1.WykonajUPD(user, g, idurzadzenia, zr);
                    }
                    return oo;
                }
                // When the insert fails, the status text from WykonajIIN is returned in place of
                // an id, so callers must tell ids apart from status strings.
                return wynik;
            }
            catch (Exception ff)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_DOK_konh_naz_skrot:" + ff.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Adds a line with an empty tryb. With an empty tryb, an existing line of most types has
        /// its quantities recomputed from ILOSC_zwazona.
        /// </summary>
        public string wew_Dodaj_Pozycje_naz_skrot(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string konh_naz_skrot, DateTime ps, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji)
        {
            return wew_Dodaj_Pozycje_naz_skrot_go(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc, konh_naz_skrot, ps, GrupaProd, IloscSzt, konh_naz_skrot_pozycji, "");
        }
        /// <summary>
        /// Same as above, but the caller chooses tryb. "K" also replaces GrupaProd with the
        /// product's group. Any non-empty value makes an existing line of a type other than DOK_REI
        /// add Ilosc and IloscSzt straight to all its quantity columns.
        /// </summary>
        public string wew_Dodaj_Pozycje_naz_skrot_bezilzważona(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string konh_naz_skrot, DateTime ps, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji, string tryb)
        {
            return wew_Dodaj_Pozycje_naz_skrot_go(user, g, idurzadzenia, Tablica, ZwrotId, naz_skrot, Ilosc, Partia, Cena, Producent, Termin, Sccc, konh_naz_skrot, ps, GrupaProd, IloscSzt, konh_naz_skrot_pozycji, tryb);
        }
        /// <summary>
        /// Adds quantity to document ZwrotId of type Tablica for the product whose pb1.Pskr()
        /// column equals naz_skrot. It resolves the product, finds or creates the batch from
        /// Partia, and looks for a line with the same product and batch. It then either inserts a
        /// new priced line and posts it with setmagazynDOK_, or increases the line and posts the
        /// change through setmagazynDOKwyc_ and setmagazynDOK_ilosc_. Licznag_ then refreshes the
        /// totals. It returns the status of the last line statement, or "Błąd".
        /// </summary>
        private string wew_Dodaj_Pozycje_naz_skrot_go(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string naz_skrot, string Ilosc, string Partia, string Cena, string Producent, string Termin, string Sccc, string konh_naz_skrot, DateTime ps, string GrupaProd, string IloscSzt, string konh_naz_skrot_pozycji, string tryb)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(" + pb1.Pskr() + "):" + naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(ILOSC):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IloscSzt):" + IloscSzt);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(partia):" + Partia);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(cena):" + Cena);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(producent):" + Producent);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(termin):" + Termin);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(sscc):" + Sccc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(konh_naz_skrot):" + konh_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(konh_naz_skrot_pozycji):" + konh_naz_skrot_pozycji);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(GrupaProd):" + GrupaProd);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(tryb):" + tryb);
                // Both the product name and the document id are required; without them the method
                // returns before anything is written.
                if (naz_skrot.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + naz_skrot);
                    return "Błąd";
                }
                if (ZwrotId.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak ZwrotId:" + ZwrotId);
                    return "Błąd";
                }

                // Only active products (prod_on<>0) are considered. The lookup column name comes
                // from pb1.Pskr(), and the first matching row is used.
                string sq = string.Format("Select top 1 P.PROD_ID,stvat_id from PRODUKTY as P Where P.prod_on<>0 and P." + pb1.Pskr() + " = '{0}'", zmr.ReplaceAmrykany(naz_skrot));
                string pid = "";
                string[] args = new string[] { "PROD_ID", "stvat_id" };

                string[] sqll = pb1.SQL_Select(user, g, idurzadzenia, sq, args);
                string vat = "0";
                try
                {
                    // SQL_Select reports a query error by putting "Błąd" in the first slot, which
                    // is passed back as is. A result shorter than two entries makes the indexing
                    // throw, and the catch below returns "Błąd".
                    if (sqll[0].Equals("Błąd"))
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + naz_skrot);
                        return sqll[0];
                    }
                    // Commas are swapped for dots so that the product id and the VAT value can be
                    // spliced into SQL as numbers.
                    pid = sqll[0].Replace(",", ".");
                    vat = sqll[1].Replace(",", ".");
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + naz_skrot + ":" + f.ToString());
                    return "Błąd";
                }
                // With tryb "K", the caller's GrupaProd is ignored and the product's own group is
                // used instead, which matters for the DOK_MP/DOK_MW price list lookup below.
                if (tryb.Equals("K"))
                {
                    string gpid = zms.SYS_ProdGrProdID(user, g, idurzadzenia, pid);
                    GrupaProd = zms.SYS_IDGrProd(user, g, idurzadzenia, gpid);
                    pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(GrupaProd-pid):" + GrupaProd);

                }
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(pid):" + pid);
                string idparti = "0";
                // Partia is either a plain batch number or a number followed by "(id)". In the
                // second form the whole text is matched against Numer_parti+'('+id_parti+')'.
                // Example: "AB12(345)" finds batch AB12 whose id_parti is 345, while "AB12" takes
                // the newest AB12 of this product. An empty Partia leaves idparti at 0.
                if (!Partia.Equals(""))
                {
                    string[] Partia2 = Partia.Split(new string[] { "(" }, StringSplitOptions.None);
                    string ssql;
                    pb1.dologuIU(user, g, idurzadzenia, "sZUKAM partii :" + Partia2[0]);
                    if (Partia == Partia2[0])
                    {
                        ssql = string.Format("SELECT top 1 id_parti FROM " + pb1.Spartie() + " as s_partie where Prod_id=" + zmr.ReplaceAmrykany(sqll[0].Replace(",", ".")) + " and Numer_parti='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                    }
                    else
                    {
                        ssql = string.Format("SELECT top 1 id_parti FROM " + pb1.Spartie() + " as s_partie where Prod_id=" + zmr.ReplaceAmrykany(sqll[0].Replace(",", ".")) + " and Numer_parti+'('+cast(id_parti as nvarchar)+')'='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                    }
                    string[] args0 = new string[] { "id_parti" };
                    string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, ssql, args0);
                    idparti = "0";
                    try
                    {
                        // A missing row makes the indexing throw. The catch leaves idparti at 0,
                        // and that leads to creating the batch below.
                        idparti = sqll0[0];
                    }
                    catch
                    {
                        idparti = "0";
                        pb1.dologuIU(user, g, idurzadzenia, "Brak parti");
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "Partia:" + idparti);

                    // For an unknown batch a new one is inserted for this product under the text
                    // before "(". It gets POJEMNOSC_OPAKOWNIA 1, an empty KODEan, and a Konh_id
                    // copied from the document header, or 0 when the header is not found.
                    if (idparti.Equals("0") || (idparti.Equals("")))
                    {
                        string sql000 = "";
                        // An empty or "0" Termin leaves Termin_waznosci out of the insert.
                        if ((Termin.Equals("")) || (Termin.Equals("0")))
                        {
                            sql000 = string.Format(@"Insert into " + pb1.Spartie() + @"(Numer_parti,Prod_id,KODEan,POJEMNOSC_OPAKOWNIA,Konh_id)
                                Values('{0}','{1}','{2}','{3}',isnull((SELECT top 1 dok.KONH_ID FROM [{4}] as dok WHERE dok.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + "), 0))", zmr.ReplaceAmrykany(Partia2[0]), zmr.ReplaceAmrykany(pid), "", 1, zmr.ReplaceAmrykany(Tablica));
                        }
                        else
                        {
                            sql000 = string.Format(@"Insert into " + pb1.Spartie() + @"(Numer_parti,Prod_id,Termin_waznosci,KODEan,POJEMNOSC_OPAKOWNIA,Konh_id)
                                Values('{0}','{1}','{2}','{3}','{4}',isnull((SELECT top 1 dok_pz.KONH_ID FROM [{5}] as dok_pz WHERE dok_pz.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + "), 0))", zmr.ReplaceAmrykany(Partia2[0]), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(Termin), "", 1, zmr.ReplaceAmrykany(Tablica));
                        }

                        pb1.WykonajIIN(user, g, idurzadzenia, sql000);
                        string sql1;
                        // The new batch is read back with the same matching rule as the first
                        // search, newest id first, so idparti ends as the row just inserted when
                        // the rule matches it.
                        if (Partia == Partia2[0])
                        {
                            sql1 = string.Format("SELECT top 1 id_parti FROM " + pb1.Spartie() + " where Prod_id=" + zmr.ReplaceAmrykany(sqll[0].Replace(",", ".")) + " and Numer_parti='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                        }
                        else
                        {
                            sql1 = string.Format("SELECT top 1 id_parti FROM " + pb1.Spartie() + " where Prod_id=" + zmr.ReplaceAmrykany(sqll[0].Replace(",", ".")) + " and Numer_parti+'('+cast(id_parti as nvarchar)+')'='" + zmr.ReplaceAmrykany(Partia) + "' order by id_parti desc");
                        }
                        string[] args1 = new string[] { "id_parti" };
                        string[] sqll1 = pb1.SQL_Select(user, g, idurzadzenia, sql1, args1);
                        idparti = "0";
                        try { idparti = sqll1[0]; }
                        catch
                        {
                            idparti = "0";
                            pb1.dologuIU(user, g, idurzadzenia, "Bład dodania Parti");
                        }
                        if (idparti.Equals("0"))
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Bład 2 dodania Parti");
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + idparti.ToString());

                        if (idparti.Equals(""))
                        {
                            idparti = "0";
                            pb1.dologuIU(user, g, idurzadzenia, "Partia-Nowe:" + idparti);
                        }
                    }
                }

                // An id_poz of 0 stands for "no existing line" in the test below.
                Int32 id_poz = 0;
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(id_poz):" + id_poz);

                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(Tablica):" + Tablica);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(ZwrotId):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(pid):" + pid);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IDPARTI):" + idparti);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(Ilosc):" + Ilosc);
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(IloscSzt):" + IloscSzt);
                // Looks for a line to add to: same document, product and batch. For PZ/ZAK/WZ,
                // WSP_PRZEL_WSP4 must also equal Ilosc, so the same product arriving with a
                // different quantity becomes a separate line. Example: 10 then 12 gives two lines,
                // while 10 then 10 again adds to the first. The extra format arguments after the
                // used placeholders are ignored.
                string komenda5 = "";
                if (Tablica.ToLower().Equals("dok_rei"))
                {
                    komenda5 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                }
                else if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK") || (Tablica.ToUpper() == "DOK_WZ"))
                {
                    komenda5 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} AND WSP_PRZEL_WSP4={4}  order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                }
                else
                {
                    komenda5 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                }
                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot(komenda5):" + komenda5);
                string[] args5 = new string[] { "id_poz" };
                // No row, or an unreadable value, leaves id_poz at 0, which sends the flow to
                // inserting a new line.
                string[] sqll5 = pb1.SQL_Select(user, g, idurzadzenia, komenda5, args5);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + sqll5[0]);
                    id_poz = zmr.varlong(sqll5[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz");
                }
                string sql2 = "";
                string sql222 = "";
                if (id_poz == 0)
                {
                    // PZ/ZAK/WZ lines are inserted without an id_poz. Ilosc goes to
                    // ilosc_na_magazyn and WSP_PRZEL_WSP4, IloscSzt to Zddout_ilosc, and Cena to
                    // CENAMAG. The line number is then read back as the document's highest id_poz,
                    // or -1 when that read fails.
                    if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK") || (Tablica.ToUpper() == "DOK_WZ"))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję PRZYJ");

                        sq = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,WSP_PRZEL_WSP4)
                        Values({0},{1},{2},{3},{4},{5},'{6}')", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica));
                        pb1.dologuIU(user, g, idurzadzenia, "komenda" + sq);
                        sql2 = pb1.WykonajIIN(user, g, idurzadzenia, sq);

                        string hlp1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] args0 = new string[] { "id_poz" };
                        string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, hlp1, args0);
                        id_poz = -1;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + sqll0[0]);
                            id_poz = zmr.varlong(sqll0[0]);
                        }
                        catch
                        {
                            id_poz = -1;
                            pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu max_id_poz");
                        }
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję WYD ns");
                        string hlp1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] args0 = new string[] { "id_poz" };
                        string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, hlp1, args0);
                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + sqll0[0]);
                            id_poz = zmr.varlong(sqll0[0]) + 1;
                        }
                        catch
                        {
                            id_poz = 1;
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());
                        // Inventory lines record only the counted quantity Ilosc_stanfaktyczny,
                        // together with the price Cena and the batch.
                        if (Tablica.ToLower().Equals("dok_rei"))
                        {
                            sq = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Ilosc_stanfaktyczny,zid_parti,id_poz)
                        Values({0},{1},{2},{3},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(Cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), (id_poz));
                        }
                        else
                        {
                            string cenaN_bezr = "0";
                            string cenaB_bezr = "0";
                            string sCeny5 = "0";
                            string sWN = "0";
                            string sWB = "0";
                            // GetCenaB is not called for DOK_MP and DOK_MW. Their prices stay "0"
                            // here and are taken from the group's price list below.
                            if (!Tablica.ToUpper().Equals("DOK_MP") && !Tablica.ToUpper().Equals("DOK_MW"))
                            {
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:GetCenaB:konh_naz_skrot:" + konh_naz_skrot);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:GetCenaB:pid:" + pid);
                                string sCeny = GetCenaB(user, g, idurzadzenia, konh_naz_skrot, zmr.ReplaceAmrykany(pid), ps);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny:" + sCeny);
                                // GetCenaB answers "cb;CenaB;rabat;cenaPoRabacie;iCena". Padding
                                // with semicolons guarantees at least five parts, so indexes 0 to
                                // 4 exist even for a short answer. The parts go to cenaN_bezr,
                                // cenaB_bezr, sCeny5, sWN and sWB, in that order.
                                string[] y = (sCeny + ";;;;;;;;;").Split(new string[] { ";" }, StringSplitOptions.None);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny0:" + y[0]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny1:" + y[1]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny2:" + y[2]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny3:" + y[3]);
                                pb1.dologuIU(user, g, idurzadzenia, "wew_Dodaj_Pozycje_naz_skrot:Ceny4:" + y[4]);
                                cenaN_bezr = y[0];
                                cenaB_bezr = y[1];
                                sCeny5 = y[2];
                                sWN = y[3];
                                sWB = y[4];
                            }
                            // Empty parts become "0", so every price slot in the INSERT receives a
                            // number.
                            if (cenaN_bezr.Equals("")) { cenaN_bezr = "0"; } if (cenaB_bezr.Equals("")) { cenaB_bezr = "0"; } if (sCeny5.Equals("")) { sCeny5 = "0"; } if (sWN.Equals("")) { sWN = "0"; } if (sWB.Equals("")) { sWB = "0"; }
                            // When sCeny5 holds no value, list and final prices are made equal. If
                            // the gross list price is 0, the list prices take the final ones;
                            // otherwise the final ones take the list prices. Example: "10;12.3;;;"
                            // gives cenaN_bezr and sWN 10, and cenaB_bezr and sWB 12.3.
                            if (sCeny5.Equals("0"))
                            {
                                if (cenaB_bezr.Equals("0")) { cenaN_bezr = sWN; cenaB_bezr = sWB; } else { sWN = cenaN_bezr; sWB = cenaB_bezr; }
                            }

                            // For DOK_MP/DOK_MW with no net price, the CENNIK of the product group
                            // named by GrupaProd is read first. Then cen_narzut for this product
                            // is read from the newest price list of that name valid on ps. That
                            // value, or 0 when none is found, becomes both zddout_cena_N and
                            // cenamag.
                            if (Tablica.ToUpper().Equals("DOK_MP") || Tablica.ToUpper().Equals("DOK_MW"))
                            {
                                if (sWN.Equals("") || sWN.Equals("0"))
                                {
                                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());
                                    pb1.dologuIU(user, g, idurzadzenia, "Pobierz cenę");
                                    string cennik_mag = "";
                                    string hlp2 = string.Format("select top 1 CENNIK FROM S_Grupy_Produkcyjne where Grupa_w_Zam='{0}'", zmr.ReplaceAmrykany(GrupaProd));
                                    pb1.dologuIU(user, g, idurzadzenia, "Zap:" + hlp2);
                                    string[] args2 = new string[] { "CENNIK" };
                                    string[] sqll2 = pb1.SQL_Select(user, g, idurzadzenia, hlp2, args2);
                                    try
                                    {
                                        cennik_mag = sqll2[0];
                                        pb1.dologuIU(user, g, idurzadzenia, "cennik mag:" + cennik_mag);
                                    }
                                    catch
                                    {
                                        cennik_mag = "";
                                        pb1.dologuIU(user, g, idurzadzenia, "mag cennik:" + cennik_mag);
                                    }
                                    if (!cennik_mag.Equals(""))
                                    {
                                        string mags = string.Format(@"SELECT top 1 cen_narzut FROM [cenniki_zawart] where 
                                        prod_id={0} and id_cennika=isnull((select top 1 precr.ID_CENNIKA from CENNIKI as precr  with (nolock) 
                                                            where precr.LCEN_NAZWA_ID='{3}' and {2} order by precr.lcen_data desc,precr.lcen_dataDO ASC),0)", pid.ToString(), GrupaProd, zmr.Dat2(user, g, idurzadzenia, ps.Date, "precr.lcen_data", "precr.lcen_dataDO"), cennik_mag);
                                        pb1.dologuIU(user, g, idurzadzenia, "Zap:" + mags);
                                        string[] args123 = new string[] { "cen_narzut" };
                                        string[] sqll123 = pb1.SQL_Select(user, g, idurzadzenia, mags, args123);
                                        try
                                        {
                                            pb1.dologuIU(user, g, idurzadzenia, "cena mag z cennika:" + sqll123[0]);
                                            sWN = sqll123[0];
                                        }
                                        catch
                                        {
                                        }
                                        pb1.dologuIU(user, g, idurzadzenia, "cena mag z cennika:" + sWN.ToString());
                                    }
                                }
                                // zkonh_id holds the counterpart of this line
                                // (konh_naz_skrot_pozycji); the update path filters on it when the
                                // line grows. Ilosc fills the three quantity columns and IloscSzt
                                // the piece count.
                                sq = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N,cenamag,zkonh_id)
                                Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(pid) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(idparti) + @"
                                ," + id_poz.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWN.Replace(",", ".")) + @"
                                ,isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot='" + zmr.ReplaceAmrykany(konh_naz_skrot_pozycji) + @"'),0)
                                )");
                            }
                            else if (Tablica.ToUpper().Equals("DOK_MMZ"))
                            {
                                // A transfer line is stored twice under the same id_poz: this row
                                // with tryb_kor '-' and the row in sql222 with '+'. setmagazynDOK
                                // posts the '-' rows to the source warehouse and the '+' rows to
                                // the destination.
                                sq = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat,tryb_kor)
                                Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(pid) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(idparti) + @"
                                ," + id_poz.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaN_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaB_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sCeny5.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWB.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(vat.Replace(",", ".")) + @"
                                ,'-'
                                )");
                                sql222 = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat,tryb_kor)
                                Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(pid) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(idparti) + @"
                                ," + id_poz.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaN_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaB_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sCeny5.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWB.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(vat.Replace(",", ".")) + @"
                                ,'+'
                                )");
                            }
                            else
                            {
                                // Ordinary line: quantities, batch, id_poz, list prices, rabat,
                                // final net and gross prices, and the product's stvat_id as
                                // zddout_vat. Licznag_ groups the per-code totals by zddout_vat.
                                sq = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat)
                                Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(pid) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(idparti) + @"
                                ," + id_poz.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaN_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaB_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sCeny5.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWB.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(vat.Replace(",", ".")) + @"
                                )");
                            }
                        }
                        // sql2 ends as the status of the last insert run, which for a transfer is
                        // the '+' row.
                        sql2 = pb1.WykonajIIN(user, g, idurzadzenia, sq);
                        if (!sql222.Equals(""))
                        {
                            sql2 = pb1.WykonajIIN(user, g, idurzadzenia, sql222);
                        }
                        // DOK_MP lines also get zdata_operacji stamped, matched by id_poz and by
                        // the line's counterpart.
                        if (Tablica.ToUpper().Equals("DOK_MP"))
                        {
                            string sqlw = string.Format(@"update t set zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz + " and zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot='{3}'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(@", ", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                            pb1.WykonajUPD(user, g, idurzadzenia, sqlw);
                        }

                    }
                    // The new line is posted to stock in full. For PZ/ZAK/WZ the line number is
                    // the one read back; a value of -1 matches no ID_POZ, so nothing is posted in
                    // that case.
                    setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);

                }
                else
                {
                    // For an existing line, the earlier stock rows are reversed first (only when
                    // newmag is false), then the line is increased, then it is posted again. The
                    // reversal reads ILOSC_NA_MAGAZYN, so it must run before the quantities
                    // change.
                    pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz.ToString());
                    //przywracam stany na magazynie przed zmiana!
                    setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);

                    string sql22 = "";
                    // For an inventory line, only the counted quantity grows by Ilosc.
                    if (Tablica.ToUpper() == "DOK_REI")
                    {
                        sql22 = string.Format(@"update t set ILOSC_STANFAKTYCZNY=ILOSC_STANFAKTYCZNY+{1}
                            ,zdata_operacji=getdate() from 
                            {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + @" and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                    }
                    else if ((Tablica.ToUpper().Equals("DOK_MP")) || (Tablica.ToUpper().Equals("DOK_MW")))
                    {
                        // Lines tied to a counterpart: all quantity columns grow by Ilosc and the
                        // piece count by IloscSzt, for the row with this id_poz and zkonh_id.
                        sql22 = string.Format(@"update t set 
                             Zddout_ilosc=Zddout_ilosc+{1}
                            ,ilosc_na_magazyn=ilosc_na_magazyn+{1}
                            ,ILOSC_zwazona=ILOSC_zwazona+{1}
                            ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+{2}
                            ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz + " and zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot='{3}'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        // With an empty tryb, the ordered and stock quantities are then set equal
                        // to the weighed quantity, so all three agree even if they differed
                        // before.
                        if (tryb.Equals(""))
                        {
                            sql22 = string.Format(@"update t set 
                               Zddout_ilosc=ILOSC_zwazona
                              ,ilosc_na_magazyn=ILOSC_zwazona
                              ,zdata_operacji=getdate() 
                              from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz + @"
                              and zkonh_id=isnull((select top 1 konh_id from kontrahenci where konh_naz_skrot='{3}'),0)", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(@", ", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")), zmr.ReplaceAmrykany(konh_naz_skrot_pozycji));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                    }
                    else if ((Tablica.ToUpper().Equals("DOK_FAK")) && (pb1.NIP.Equals("5491241016")))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "na fakturach nie zmianiamy zddout_ilosc bo u tego klienta tak ma być");
                        if (tryb.Equals(""))
                        {
                            sql22 = string.Format(@"update t set 
                               ILOSC_zwazona=ILOSC_zwazona+{1}
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+{2}
                              ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                            sql22 = string.Format(@"update t set 
                              ilosc_na_magazyn=ILOSC_zwazona
                              ,zdata_operacji=getdate() 
                              from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                        else
                        {
                            sql22 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+{1}
                              ,ilosc_na_magazyn=ilosc_na_magazyn+{1}
                              ,ILOSC_zwazona=ILOSC_zwazona+{1}
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+{2}
                              ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                    }
                    else if ((Tablica.ToUpper().Equals("DOK_DD")))
                    {
                        // With an empty tryb, DOK_DD copies the current ILOSC_zwazona into
                        // Zddout_ilosc and ilosc_na_magazyn without adding Ilosc. With a tryb set,
                        // all quantities grow.
                        if (tryb.Equals(""))
                        {
                            sql22 = string.Format(@"update t set 
                               Zddout_ilosc=ILOSC_zwazona
                              ,ilosc_na_magazyn=ILOSC_zwazona
                              ,zdata_operacji=getdate() 
                              from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                        else
                        {
                            sql22 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+{1}
                              ,ilosc_na_magazyn=ilosc_na_magazyn+{1}
                              ,ILOSC_zwazona=ILOSC_zwazona+{1}
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+{2}
                              ,zdata_operacji=getdate() 
                              from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                    }
                    else
                    {
                        // Default branch. An empty tryb adds to the weighed quantities and then
                        // sets Zddout_ilosc and ilosc_na_magazyn to the new ILOSC_zwazona.
                        // Example: weighed 2.5 plus Ilosc 1.2 gives 3.7 in all three columns. A
                        // non-empty tryb adds Ilosc to each column instead.
                        if (tryb.Equals(""))
                        {
                            sql22 = string.Format(@"update t set 
                               ILOSC_zwazona=ILOSC_zwazona+{1}
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+{2}
                              ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                            sql22 = string.Format(@"update t set 
                               Zddout_ilosc=ILOSC_zwazona
                              ,ilosc_na_magazyn=ILOSC_zwazona
                              ,zdata_operacji=getdate() 
                              from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                        else
                        {
                            sql22 = string.Format(@"update t set 
                               Zddout_ilosc=Zddout_ilosc+{1}
                              ,ilosc_na_magazyn=ilosc_na_magazyn+{1}
                              ,ILOSC_zwazona=ILOSC_zwazona+{1}
                              ,ILOSC_zwazonaszt=ILOSC_zwazonaszt+{2}
                              ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")));
                            sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        }
                    }
                    // Posts the change: the whole line again when newmag is false, since it was
                    // reversed above, or only Ilosc when newmag is true.
                    setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, Ilosc);
                }
                // Line values and header totals are recomputed after every add or change, and the
                // result of that call is not used.
                Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);
                return sql2;
            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:wew_Dodaj_Pozycje_naz_skrot:" + f.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Adds one scanned item to document ZwrotId by EAN. It finds the product by exact EAN,
        /// then by the first six characters, and checks it against order zamid when one is given.
        /// It derives the quantity from a weight barcode, the product weight or iloscdowyd. It then
        /// inserts or increases the line as wew_Dodaj_Pozycje_naz_skrot_go does, always with batch
        /// 0. It returns the last line statement's status, or "Błąd".
        /// </summary>
        public string Dodaj_Pozycje_ean(string user, string g, string idurzadzenia, string Tablica, string ZwrotId, string ean, string konh_naz_skrot, DateTime ps, string iloscdowyd, string zamid, string IloscSzt)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean")) { return "Błąd"; }
            try
            {
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(Tablica):" + Tablica);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(DDOUT_ID):" + ZwrotId);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ean):" + ean);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(konh_naz_skrot):" + konh_naz_skrot);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(iloscdowyd):" + iloscdowyd);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(zamid):" + zamid);
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(iloscszt):" + IloscSzt);
                // An empty piece count means one piece.
                if (IloscSzt.Equals(""))
                {
                    IloscSzt = "1";
                }
                if (ean.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Brak ean:" + ean);
                    return "Błąd";
                }

                Int32 id_poz = 0;
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(id_poz):" + id_poz);

                // Several active products can share an EAN. The loop below reads the result as a
                // flat array with four fields per row, in the order of args, stepping by four.
                string sq = string.Format("Select P.PROD_ID,stvat_id,JednostkaCeny,WAG_PROD from PRODUKTY as P Where P.prod_on<>0 and P.prod_kod_ean = '{0}'", zmr.ReplaceAmrykany(ean));
                string pid = "";
                string cv = "";
                string jeden = "";
                string waga = "";
                string[] args = new string[] { "PROD_ID", "stvat_id", "JednostkaCeny", "WAG_PROD" };
                string[] sqll = pb1.SQL_Select(user, g, idurzadzenia, sq, args);
                Int32 ii = 0;
                string zamprod = "";
                // Walks the rows until indexing past the end throws, which the outer catch turns
                // into a break. Without zamid the first row is taken. With zamid, the first row
                // whose product appears in dok_zam_zawart for that order wins and zamprod is set
                // to "!". If none matches, pid keeps the last row's id and the order check below
                // rejects the scan.
                while (true)
                {
                    try
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ii):" + ii);
                        // A query error puts "Błąd" where the first field would be, and that text
                        // is returned as is.
                        if (sqll[ii + 0].Equals("Błąd"))
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean);
                            return sqll[0];
                        }
                        pid = sqll[ii + 0];
                        cv = sqll[ii + 1];
                        jeden = sqll[ii + 2];
                        waga = sqll[ii + 3];
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(pid):" + pid);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(stvat):" + cv);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(jedn):" + jeden);
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(waga):" + waga);
                        if (zamid.Equals("")) { break; }
                        if (pid.Equals("")) { break; }
                        // Checks whether this candidate product is on order zamid. A hit stops the
                        // walk on this product, and a query error ends the method.
                        string sqlz = string.Format("Select top 1 1 as ok from dok_zam_zawart as dz where dz.zam_id={0} and dz.prod_id={1}", zmr.ReplaceAmrykany(zamid), pid);
                        string[] argsz = new string[] { "ok" };
                        string[] sqllz = pb1.SQL_Select(user, g, idurzadzenia, sqlz, argsz);
                        try
                        {
                            if (sqllz[0].Equals("Błąd"))
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean);
                                return sqllz[0];
                            }
                            if (sqllz[0] == "1")
                            {
                                zamprod = "!";
                                break;
                            }
                        }
                        catch (Exception f)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean + ":" + f.ToString());
                            return "Błąd";
                        }

                    }
                    catch (Exception f)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean + ":" + f.ToString());
                        break;
                    }
                    ii = ii + 4;
                }
                // With no exact match, the search is retried with products whose EAN starts with
                // the same six characters, using the same row walk. An ean shorter than six
                // characters makes Substring throw, and the method returns "Błąd".
                if (pid.Equals(""))
                {
                    string sqlh = string.Format("Select P.PROD_ID,stvat_id,JednostkaCeny,WAG_PROD from PRODUKTY as P Where P.prod_on<>0 and substring(P.prod_kod_ean,1,6) = '{0}'", zmr.ReplaceAmrykany(ean.Substring(0, 6)));
                    string[] argsh = new string[] { "PROD_ID", "stvat_id", "JednostkaCeny", "WAG_PROD" };
                    string[] sqllh = pb1.SQL_Select(user, g, idurzadzenia, sqlh, argsh);
                    ii = 0;
                    while (true)
                    {
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ii):" + ii);
                            if (sqllh[ii + 0].Equals("Błąd"))
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean);
                                return sqllh[ii + 0];
                            }
                            pid = sqllh[ii + 0];
                            cv = sqllh[ii + 1];
                            jeden = sqllh[ii + 2];
                            waga = sqllh[ii + 3];
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(pid):" + pid);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(stvat):" + cv);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(jedn):" + jeden);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(waga):" + waga);
                            if (zamid.Equals("")) { break; }
                            if (pid.Equals("")) { break; }
                            string sqlz = string.Format("Select top 1 1 as ok from dok_zam_zawart as dz where dz.zam_id={0} and dz.prod_id={1}", zmr.ReplaceAmrykany(zamid), pid);
                            string[] argsz = new string[] { "ok" };
                            string[] sqllz = pb1.SQL_Select(user, g, idurzadzenia, sqlz, argsz);
                            try
                            {
                                if (sqllz[0].Equals("Błąd"))
                                {
                                    pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean);
                                    return sqllz[0];
                                }
                                if (sqllz[0] == "1")
                                {
                                    zamprod = "!";
                                    break;
                                }
                            }
                            catch (Exception f)
                            {
                                pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean + ":" + f.ToString());
                                return "Błąd";
                            }
                        }
                        catch (Exception f)
                        {
                            pb1.dologuBłądIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Bład - Bład w zapytaniu odczyt produkty:" + ean + ":" + f.ToString());
                            break;
                        }
                        ii = ii + 4;
                    }
                }


                // The scan is rejected when no product was found at all, or when an order was
                // given and no candidate is on it.
                if (pid.Equals(""))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_ean:nie znaleziono pid");
                    return "Błąd";
                }
                if ((!zamid.Equals("")) && (!zamprod.Equals("!")))
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_ean:brak asortymentu w zamówieniu");
                    return "Błąd";
                }
                // EAN scans never carry a batch, so idparti stays 0 for the line search and for
                // the insert.
                string idparti = "0";
                string ilosc = iloscdowyd;
                // Barcodes starting with "2" carry a weight. The zero-based characters 7 and 8
                // form the part before the decimal point and characters 9 to 11 the part after it,
                // and the scan counts as one piece. Example: "2000001012507" gives "01.250".
                if (ean.Substring(0, 1).Equals("2"))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(waga 1):" + ean.Substring(7, 2));
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(waga 2):" + ean.Substring(9, 3));
                    ilosc = ean.Substring(7, 2) + "." + ean.Substring(9, 3);
                    IloscSzt = "1";
                }
                else if (iloscdowyd.Equals(""))
                {
                    // When no quantity is given, a product whose JednostkaCeny is "kg" and whose
                    // WAG_PROD is neither 1 nor empty gets that weight, for example 0.5; if it
                    // does not parse, the default 1 stays. Any other product counts as 1.
                    if ((jeden.Equals("kg")) && (!waga.Equals("1")) && (!waga.Equals("")))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):waga");
                        decimal ss = 1;
                        try
                        {
                            ss = zmr.vardecimal(waga);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):waga:" + waga);
                        }
                        catch
                        {
                        }
                        ilosc = ss.ToString();
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):waga:ilosc:" + ilosc);
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):jeden");
                        ilosc = "1";
                    }
                }
                else
                {
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):wagawyd");
                    // When a quantity is given, a "kg" product with a weight gets pieces times
                    // weight, and its piece count becomes iloscdowyd. Example: 3 × 0.5 = 1.5.
                    // Other products use iloscdowyd for both. When parsing fails, the values not
                    // yet parsed stay 1.
                    if ((jeden.Equals("kg")) && (!waga.Equals("1")) && (!waga.Equals("")))
                    {
                        decimal ss = 1;
                        decimal ll = 1;
                        try
                        {
                            ss = zmr.vardecimal(waga);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):waga:" + waga);
                            ll = zmr.vardecimal(iloscdowyd);
                        }
                        catch
                        {
                        }
                        ilosc = (ll * ss).ToString();
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):waga:ilosc:" + ilosc);
                        IloscSzt = iloscdowyd;
                    }
                    else
                    {
                        ilosc = iloscdowyd;
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(ilość):ilosc" + ilosc);
                        IloscSzt = iloscdowyd;
                    }
                }
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(waga liczba):" + ilosc);

                // Finds the line to increase. For PZ/ZAK/WZ the quantity must also equal
                // WSP_PRZEL_WSP4, so each distinct weight becomes its own line.
                string komenda5 = "";
                if (Tablica.ToLower().Equals("dok_rei"))
                {
                    komenda5 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                }
                else if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK") || (Tablica.ToUpper() == "DOK_WZ"))
                {
                    komenda5 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} AND WSP_PRZEL_WSP4={4}  order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                }
                else
                {
                    komenda5 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id={1} and Prod_id ={2} and zid_parti={3} order by id_poz desc", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                }
                pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean(komenda5):" + komenda5);
                string[] args5 = new string[] { "id_poz" };
                string[] sqll5 = pb1.SQL_Select(user, g, idurzadzenia, komenda5, args5);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + sqll5[0]);
                    id_poz = zmr.varlong(sqll5[0]);
                }
                catch
                {
                    id_poz = 0;
                    pb1.dologuIU(user, g, idurzadzenia, "Bład (Dodaj_Pozycje_ean) odczytu id_poz");
                }

                string sql2 = "";
                string cb = "0.00";
                if (id_poz == 0)
                {
                    if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK") || (Tablica.ToUpper() == "DOK_WZ"))
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję PRZYJ");
                        // On their first scan, receipts scanned by EAN get CENAMAG 0.00 and a
                        // literal Zddout_ilosc of 1. The derived quantity goes to ilosc_na_magazyn
                        // and WSP_PRZEL_WSP4.
                        sq = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,WSP_PRZEL_WSP4)
                        Values({0},{1},{2},{3},{4},{5},'{6}')", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cb.Replace(",", ".")), 1, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica));
                        pb1.dologuIU(user, g, idurzadzenia, "komenda" + sq);
                        sql2 = pb1.WykonajIIN(user, g, idurzadzenia, sq);

                        // The insert sets no id_poz, so the new line is taken as the document's
                        // highest id_poz, or -1 when that read fails.
                        string hlp1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] args0 = new string[] { "id_poz" };
                        string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, hlp1, args0);
                        id_poz = -1;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + sqll0[0]);
                            id_poz = zmr.varlong(sqll0[0]);
                        }
                        catch
                        {
                            id_poz = -1;
                            pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu max_id_poz");
                        }
                    }
                    else
                    {
                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Dodaję nową pozycję WYD");
                        // The next id_poz is the document's highest plus one. When nothing can be
                        // read, numbering starts at 1.
                        string hlp1 = string.Format("SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(Tablica));
                        string[] args0 = new string[] { "id_poz" };
                        string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, hlp1, args0);
                        id_poz = 0;
                        try
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + sqll0[0]);
                            id_poz = zmr.varlong(sqll0[0]);
                        }
                        catch
                        {
                            id_poz = 0;
                        }
                        id_poz++;
                        if (Tablica.ToLower().Equals("dok_rei"))
                        {
                            sq = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Ilosc_stanfaktyczny,zid_parti,id_poz)
                        Values({0},{1},{2},{3},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cb.Replace(",", ".")), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(idparti), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Tablica), (id_poz));
                        }
                        else
                        {
                            // Prices are fetched for the document's counterpart and split the same
                            // way as in wew_Dodaj_Pozycje_naz_skrot_go; the product's stvat_id
                            // (cv) becomes zddout_vat. Unlike that method, DOK_MP and DOK_MW are
                            // priced here through GetCenaB as well.
                            string sCeny = GetCenaB(user, g, idurzadzenia, konh_naz_skrot, zmr.ReplaceAmrykany(pid), ps);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Ceny:" + sCeny);
                            string[] y = (sCeny + ";;;;;;;;;").Split(new string[] { ";" }, StringSplitOptions.None);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Ceny0:" + y[0]);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Ceny1:" + y[1]);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Ceny2:" + y[2]);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Ceny3:" + y[3]);
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Ceny4:" + y[4]);
                            string cenaN_bezr = y[0];
                            if (cenaN_bezr.Equals("")) { cenaN_bezr = "0"; }
                            string cenaB_bezr = y[1];
                            if (cenaB_bezr.Equals("")) { cenaB_bezr = "0"; }
                            string sCeny5 = y[2];
                            if (sCeny5.Equals("")) { sCeny5 = "0"; }
                            string sWN = y[3];
                            if (sWN.Equals("")) { sWN = "0"; }
                            string sWB = y[4];
                            if (sWB.Equals("")) { sWB = "0"; }
                            if (sCeny5.Equals("0"))
                            {
                                if (cenaB_bezr.Equals("0")) { cenaN_bezr = sWN; cenaB_bezr = sWB; } else { sWN = cenaN_bezr; sWB = cenaB_bezr; }
                            }
                            sq = string.Format(@"Insert into [" + zmr.ReplaceAmrykany(Tablica) + @"_ZAWART](
                                DDOUT_ID
                                ,PROD_ID
                                ,Zddout_ilosc,ilosc_na_magazyn,ILOSC_zwazona
                                ,zid_parti,id_poz,ILOSC_zwazonaszt
                                ,zddout_cena_N_bezr,zddout_cena_B_bezr,RABAT_CEN,zddout_cena_N,zddout_cena_B,zddout_vat)

                                Values(
                                 " + zmr.ReplaceAmrykany(ZwrotId) + @"
                                ," + zmr.ReplaceAmrykany(pid) + @"
                                ," + zmr.ReplaceAmrykany(ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(ilosc.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(idparti) + @"
                                ," + id_poz.ToString() + @"
                                ," + zmr.ReplaceAmrykany(IloscSzt.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaN_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cenaB_bezr.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sCeny5.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWN.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(sWB.Replace(",", ".")) + @"
                                ," + zmr.ReplaceAmrykany(cv.Replace(",", ".")) + @"
                                )");
                        }
                        pb1.dologuIU(user, g, idurzadzenia, "1komenda" + sq);
                        sql2 = pb1.WykonajIIN(user, g, idurzadzenia, sq);
                    }
                    // Posts the new line to stock in full, as for lines added by name.
                    setmagazynDOK_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);
                }
                else
                {
                    // Rescan of an existing line. The earlier stock rows are reversed before the
                    // quantities change, for the same reason as in wew_Dodaj_Pozycje_naz_skrot_go.
                    pb1.dologuIU(user, g, idurzadzenia, "Dodaj_Pozycje_ean:Poprawiam pozycję id_poz:" + id_poz.ToString());
                    //przywracam stany na magazynie przed zmiana!
                    setmagazynDOKwyc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz);

                    string sql22 = "";
                    if (Tablica.ToUpper() == "DOK_REI")
                    {
                        sql22 = string.Format(@"update t set ILOSC_STANFAKTYCZNY=ILOSC_STANFAKTYCZNY+{1} 
                                ,zdata_operacji=getdate() 
                                from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                    }
                    else if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK") || (Tablica.ToUpper() == "DOK_WZ"))
                    {
                        // Receipts add the scanned quantity to Zddout_ilosc and ilosc_na_magazyn
                        // and leave the piece count alone.
                        sql22 = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+{1}
                                ,ilosc_na_magazyn=ilosc_na_magazyn+{1} 
                                ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                    }
                    else if ((Tablica.ToUpper().Equals("DOK_FAK")) && (pb1.NIP.Equals("5491241016")))
                    {

                        pb1.dologuIU(user, g, idurzadzenia, "na fakturach nie zmianiamy zddout_ilosc bo u tego klienta tak ma być");
                        // For the same fixed NIP value, invoices leave Zddout_ilosc alone. Two
                        // updates run, and only one can match, depending on whether the header's
                        // zbiorczy_id is 0. A standalone invoice also counts one more piece; a
                        // grouped one does not. sql2 takes the second result only when it is
                        // "wykonano".
                        sql22 = string.Format(@"update t set 
                            t.ilosc_na_magazyn=t.ilosc_na_magazyn+{1}
                            ,t.ilosc_zwazona=t.ilosc_zwazona+{1}
                            ,t.ilosc_zwazonaszt=t.ilosc_zwazonaszt+1 
                            ,t.zdata_operacji=getdate() 
                            from {0}_ZAWART as t inner join {0} as td on t.ddout_id=td.ddout_id where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and t.id_poz=" + id_poz + " and td.zbiorczy_id=0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);

                        sql22 = string.Format(@"update t set t.ilosc_na_magazyn=t.ilosc_na_magazyn+{1}
                            ,t.ilosc_zwazona=t.ilosc_zwazona+{1}
                            ,t.zdata_operacji=getdate() 
                            from {0}_ZAWART as t inner join {0} as td on t.ddout_id=td.ddout_id where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and t.id_poz=" + id_poz + " and td.zbiorczy_id<>0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        string sql222 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        if (sql222.Equals("wykonano"))
                        {
                            sql2 = sql222;
                        }
                    }
                    else if ((Tablica.ToUpper().Equals("DOK_DD")))
                    {
                        // Same split for DOK_DD, which also adds to Zddout_ilosc when zbiorczy_id
                        // is 0.
                        sql22 = string.Format(@"update t set 
                             t.Zddout_ilosc=t.Zddout_ilosc+{1}
                            ,t.ilosc_na_magazyn=t.ilosc_na_magazyn+{1}
                            ,t.ilosc_zwazona=t.ilosc_zwazona+{1}
                            ,t.ilosc_zwazonaszt=t.ilosc_zwazonaszt+1 
                            ,t.zdata_operacji=getdate() 
                            from {0}_ZAWART as t inner join {0} as td on t.ddout_id=td.ddout_id where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and t.id_poz=" + id_poz + " and td.zbiorczy_id=0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);

                        sql22 = string.Format(@"update t set 
                             t.ilosc_na_magazyn=t.ilosc_na_magazyn+{1}
                            ,t.ilosc_zwazona=t.ilosc_zwazona+{1}
                            ,t.zdata_operacji=getdate() 
                            from {0}_ZAWART as t inner join {0} as td on t.ddout_id=td.ddout_id where t.ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and t.id_poz=" + id_poz + " and td.zbiorczy_id<>0", zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        string sql222 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                        if (sql222.Equals("wykonano"))
                        {
                            sql2 = sql222;
                        }
                    }
                    else
                    {
                        // Every other type adds the quantity to all quantity columns and counts
                        // one piece per scan, whatever IloscSzt holds.
                        sql22 = string.Format(@"update t set Zddout_ilosc=Zddout_ilosc+{1}
                            ,ilosc_na_magazyn=ilosc_na_magazyn+{1}
                            ,ilosc_zwazona=ilosc_zwazona+{1}
                            ,ilosc_zwazonaszt=ilosc_zwazonaszt+1 
                            ,zdata_operacji=getdate() from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(Tablica), zmr.ReplaceAmrykany(ilosc.Replace(",", ".")));
                        sql2 = pb1.WykonajUPD(user, g, idurzadzenia, sql22);
                    }
                    // Posts either the scanned quantity (when newmag is set) or the whole updated
                    // line.
                    setmagazynDOK_ilosc_(user, g, idurzadzenia, Tablica, ZwrotId, id_poz, ilosc);
                }
                Licznag_(user, g, idurzadzenia, Tablica, ZwrotId);

                return sql2;
            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:Dodaj_Pozycje_ean:" + f.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Recomputes line values and header totals for one document. ddout_id must parse as a long
        /// and Tablica must be a single word; otherwise "Błąd" is returned and nothing runs. The id
        /// is rewritten from the parsed number, so " 007" becomes "7". It returns "ok" whatever the
        /// updates report.
        /// </summary>
        public string Licznag_(string user, string g, string idurzadzenia, string Tablica, string ddout_id)
        {
            long id;
            if (!long.TryParse(ddout_id, out id) || !System.Text.RegularExpressions.Regex.IsMatch(Tablica ?? "", @"^\w+$")) return "Błąd";
            ddout_id = id.ToString();
            string sql2 = "";

            // These types keep both net and gross values. Each line's value is price times
            // Zddout_ilosc rounded to 2 places, and the header's net total and VAT are sums of
            // those rounded line values. The other types keep only a net line value and a net
            // header total.
            if ((Tablica.ToUpper() == "DOK_PZ") || (Tablica.ToUpper() == "DOK_ZAK") || (Tablica.ToUpper() == "DOK_WZ") || (Tablica.ToUpper() == "DOK_FAK") || (Tablica.ToUpper() == "DOK_DD") || (Tablica.ToUpper() == "DOK_DZ") || (Tablica.ToUpper() == "DOK_RW") || (Tablica.ToUpper() == "DOK_PW") || (Tablica.ToUpper() == "DOK_PAR"))
            {
                sql2 = string.Format("Update t set ZDDOUT_WART_N=round(zddout_cena_N*Zddout_ilosc,2),ZDDOUT_WART_B=round(ZDDOUT_CENA_B*Zddout_ilosc,2) from {0}_zawart as t where t.ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, sql2);
                // drukowano is reset to 0 on every recount. Example: lines of 10.00/12.30 and
                // 5.00/6.15 give ddout_wart_n 15.00 and ddout_wart_vat 18.45 - 15.00 = 3.45.
                sql2 = string.Format(@"Update t set drukowano=0,data_operacji=getdate(),
        ddout_wart_vat  =round(isnull((select sum( round(ZDDOUT_CENA_B*Zddout_ilosc,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0)
                    -isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0) ,2)
        ,ddout_wart_n=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                        from {0} as t Where ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, sql2);

                // Runs after the totals update so that it reads the values just written: b_rabat_n
                // gets ddout_wart_vat and b_rabat_v gets ddout_wart_n.
                sql2 = string.Format(@"Update t set 
                rabat=0,b_rabat_n=ddout_wart_vat ,b_rabat_v=ddout_wart_n 
                    from {0} as t Where ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, sql2);

                // Per-code totals. Each code is matched as text against zddout_vat and fills
                // n<code>, plus vat<code> for every code except "0", "np" and "zw". Example: lines
                // coded "23" with net 15.00 and gross 18.45 give n23 15.00 and vat23 3.45. A code
                // with no lines gets 0.
                string[] args0 = new string[] { "23", "8", "5", "0", "np", "zw" };
                for (int ii0 = 0; ii0 < args0.Length; ii0++)
                {
                    if ((args0[ii0].Equals("0")) || (args0[ii0].Equals("zw")) || (args0[ii0].Equals("np")))
                    {
                        sql2 = string.Format(@"Update t set 
                                            n{0}=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                from {1} as t Where ddout_id=" + ddout_id, args0[ii0].ToString(), Tablica);
                    }
                    else
                    {
                        sql2 = string.Format(@"Update t set 
                                                vat{0}  =round(isnull((select sum( round(ZDDOUT_CENA_B*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                            -isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0) ,2)
                                            ,n{0}=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                from {1} as t Where ddout_id=" + ddout_id, args0[ii0].ToString(), Tablica);
                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, sql2);
                }
            }
            else
            {
                // For net-only types, the line value and header total use net prices only. The
                // per-code loop below still fills vat<code> from gross prices.
                sql2 = string.Format("Update t set ZDDOUT_WART_N=round(zddout_cena_N*Zddout_ilosc,2) from {0}_zawart as t where t.ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, sql2);
                sql2 = string.Format(@"Update t set drukowano=0,data_operacji=getdate()
            ,ddout_wart_n=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {0}_zawart as t2 where t2.ddout_id=t.ddout_id),0),2) 
                            from {0} as t Where ddout_id=" + ddout_id, Tablica);
                pb1.WykonajUPD(user, g, idurzadzenia, sql2);
                string[] args0 = new string[] { "23", "8", "5", "0", "np", "zw" };
                for (int ii0 = 0; ii0 < args0.Length; ii0++)
                {
                    if ((args0[ii0].Equals("0")) || (args0[ii0].Equals("zw")) || (args0[ii0].Equals("np")))
                    {
                        sql2 = string.Format(@"Update t set 
                                                    n{0}=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and      t2.zddout_vat='{0}'),0),2) 
                                                                        from {1} as t Where ddout_id=" + ddout_id, args0[ii0].ToString(), Tablica);
                    }
                    else
                    {
                        sql2 = string.Format(@"Update t set 
                                                        vat{0}  =round(isnull((select sum( round(ZDDOUT_CENA_B*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0)
                                                                    -isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0) ,2)
                                                    ,n{0}=round(isnull((select sum( round(ZDDOUT_CENA_N*Zddout_ilosc,2) ) from {1}_zawart as t2 where t2.ddout_id=t.ddout_id and t2.zddout_vat='{0}'),0),2) 
                                                                        from {1} as t Where ddout_id=" + ddout_id, args0[ii0].ToString(), Tablica);
                    }
                    pb1.WykonajUPD(user, g, idurzadzenia, sql2);
                }
            }
            pb1.WykonajUPD(user, g, idurzadzenia, sql2);
            return "ok";
        }
        /// <summary>
        /// Returns "cb;CenaB;rabat;cenaPoRabacie;iCena" for a product and counterpart on date ps.
        /// cb is CEN_Narzut and CenaB is cen_brutto, taken from the first price list with a priced
        /// row: the promotional list, then the counterpart's own list, then its superior list. Each
        /// list name is resolved to its newest valid id through T_CENNIKI_IDC. Errors return a text
        /// starting with "Błąd".
        /// </summary>
        private string GetCenaB(string user, string g, string idurzadzenia, string konh_naz_skrot, string prod_id, DateTime ps)
        {
            string CenaB = "";
            string cb = "";
            string iCena = "";
            string rabat = "";
            string cenaPoRabacie = "";
            string Ceny3 = "";
            string IDC = "0";
            // An empty counterpart leaves Ceny3 empty and IDC at "0", so the lists are looked up
            // under an empty name.
            if (!konh_naz_skrot.Equals(""))
            {
                string sql2 = string.Format("Select top 1 lcen_nazwa_id,konh_id from kontrahenci where KONH_NAZ_SKROT='{0}'", zmr.ReplaceAmrykany(konh_naz_skrot));
                try
                {
                    string[] args = new string[] { "lcen_nazwa_id", "konh_id" };
                    string[] sqll = pb1.SQL_Select(user, g, idurzadzenia, sql2, args);
                    Ceny3 = sqll[0];
                    IDC = sqll[1];
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:NAZWA(" + konh_naz_skrot + "):" + Ceny3);
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:nazwa:" + f.ToString());
                    return "Błąd-odczyt kontrahenta";
                }
            }

            string filter = "";
            int iiii = 0;
            bool iid_grprod = false;
            bool f3 = false;
            string WARuneknacountt = "";
            int Godzina = 0;
            if (iiii != 0)
            {
                string WARuneknacount;
                if (iid_grprod)
                {
                    WARuneknacount = "(krc.id_grprod<>0 and krc.id_grprod=(select top 1 produkty0.id_grprod from produkty as produkty0  with (nolock) where produkty0.prod_id=" + prod_id + "))";
                    WARuneknacount = WARuneknacount + " or (rtrim(krc.grupaaso1)<>'' and krc.grupaaso1=(select top 1 produkty1.grupa from produkty as produkty1  with (nolock) where produkty1.prod_id=" + prod_id + "))";
                    for (int i1 = 2; i1 <= 5; i1++)
                    {
                        WARuneknacount = WARuneknacount + " or (rtrim(krc.grupaaso" + (i1).ToString() + ")<>'' and krc.grupaaso" + (i1).ToString() + "=(select top 1 produkty" + (i1).ToString() + ".grupa" + (i1).ToString() + " from produkty as produkty" + (i1).ToString() + "  with (nolock) where produkty" + (i1).ToString() + ".prod_id=" + prod_id + "))";
                    }

                }
                else
                {
                    WARuneknacount = "1=0";
                }
                string sql3b = "top 1 prod_id,rabat,ZLRABAT_B,CENA_PO_RABACIE_B AS CEN_BRUTTO,ZLRABAT,CENA_PO_RABACIE,ILOSC_GROD,ILOSC_GRDO,DataOD,DataDO,WARTOSC_GROD,WARTOSC_GRDO,krc.id_grprod,krc.grupaaso1,krc.grupaaso2,krc.grupaaso3,krc.grupaaso4,krc.grupaaso5,krc.grupaaso6,krc.grupaaso7,CENA_PO_RABACIE_n2,CENA_PO_RABACIE_b2,krc.id_gr_konh,krc.id_gr_konh2,krc.nazwaCennika,krc.DzienTygodnia,krc.ZablokujPrzyjZwr,krc.zeznazamnp,krc.ProcentPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien,krc.IloscPodwyzszeniazamowien1,krc.IloscPodwyzszeniazamowien2,krc.IloscPodwyzszeniazamowien3,krc.IloscPodwyzszeniazamowien4,krc.IloscPodwyzszeniazamowien5,krc.IloscPodwyzszeniazamowien6,krc.IloscPodwyzszeniazamowien7,krc.konh_id,krc.odgodziny,krc.dogodziny,CENA_PO_RABACIE_P1_B,CENA_PO_RABACIE_P2_B,CENA_PO_RABACIE_P1,CENA_PO_RABACIE_P2 ";

                sql3b = sql3b + " from " + GetKrcTable_KONTRAHENCI4(user, g, idurzadzenia, IDC, ps, ps, ps, ps, Godzina, f3, WARuneknacountt) + " as krc  ";
                sql3b = sql3b + " where 1=1 ";
                if (!f3)
                {
                    sql3b = sql3b + " and " + zmr.Dat2(user, g, idurzadzenia, ps, "DataOD", "DataDO");
                    if (Godzina > 0)
                    {
                        sql3b = sql3b + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina + " and dogodziny>=" + Godzina + "))";
                    }
                    sql3b = sql3b + " and (DzienTygodnia='' or DzienTygodnia='" + ps.ToString("dddd").ToUpper() + "') ";
                }

                sql3b = sql3b + filter + "";
                sql3b = sql3b + " and ((prod_id=0 and id_grprod=0 and grupaaso1='' and grupaaso2='' and grupaaso3='' and grupaaso4='' and grupaaso5='' and grupaaso6='' and grupaaso7='') or prod_id=" + prod_id + " or (" + WARuneknacount + "))";

                sql3b = sql3b + " order by krc.prod_id desc,krc.konh_id desc,krc.id_grprod, krc.grupaaso1 desc,krc.grupaaso2 desc,krc.grupaaso3 desc,krc.grupaaso4 desc,krc.grupaaso5 desc,krc.grupaaso6 desc,krc.grupaaso7 desc,krc.id_gr_konh desc,krc.id_gr_konh2 desc,KRC.ID_GRKO_INSTR DESC,krc.nazwaCennika desc,krc.DzienTygodnia desc,krc.DataOD desc,krc.DataDO desc";


                try
                {
                    string[] args2 = new string[] { "CENA_PO_RABACIE", "CENA_PO_RABACIE_B", "rabat" };
                    string[] sqll22 = pb1.SQL_Select(user, g, idurzadzenia, sql3b, args2);
                    cenaPoRabacie = sqll22[0].Trim();
                    if (!cenaPoRabacie.Equals(""))
                    {
                        iCena = sqll22[1].Trim(); rabat = sqll22[2].Trim();
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:CenaRabatyCen:" + iCena);
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:CenaRabatyCen:" + f.ToString());
                    return "Błąd";
                }
            }
            pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:00:" + iCena);
            string cennik_nadrzedny = "";
            string cennik_promocyjny = "";
            // The names of the promotional and superior lists are read from the counterpart's list
            // valid on ps. A read that throws returns "Błąd".
            string sql9 = string.Format("Select top 1 [CennikNadrzedny],[CennikPromocyjny] from cenniki where id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, Ceny3));
            try
            {
                string[] args1 = new string[] { "CennikNadrzedny", "CennikPromocyjny" };
                string[] sqll1 = pb1.SQL_Select(user, g, idurzadzenia, sql9, args1);
                cennik_nadrzedny = sqll1[0];
                cennik_promocyjny = sqll1[1];
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nad:" + cennik_nadrzedny + ".prom:" + cennik_promocyjny);

            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:nadprom:" + f.ToString());
                return "Błąd";
            }

            // A named promotional list wins when it has a row for the product. cen_brutto is read
            // only when CEN_Narzut is non-empty, and the answer is returned only when that gross
            // price is non-empty.
            if (!cennik_promocyjny.Equals(""))
            {
                string sql5 = string.Format("Select top 1 CEN_Narzut,cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, cennik_promocyjny), prod_id);
                try
                {
                    string[] args0 = new string[] { "CEN_Narzut", "cen_brutto" };
                    string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, sql5, args0);
                    cb = sqll0[0];
                    if (!cb.Equals(""))
                    {
                        CenaB = sqll0[1];
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cenaprom:" + cb + "," + CenaB);
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:prom:" + f.ToString());
                    return "Błąd";
                }
                if (!CenaB.Equals(""))
                {
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam3:" + iCena);
                    return cb + ";" + CenaB + ";" + rabat + ";" + cenaPoRabacie + ";" + iCena;
                }
            }

            // Otherwise the counterpart's own list is tried in the same way, and it returns as
            // soon as it yields a gross price.
            string sql6 = string.Format("Select top 1 CEN_Narzut,cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, Ceny3), prod_id);
            try
            {
                string[] args0 = new string[] { "CEN_Narzut", "cen_brutto" };
                string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, sql6, args0);
                cb = sqll0[0];
                if (!cb.Equals(""))
                {
                    CenaB = sqll0[1];
                }
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:cennik:" + cb + "," + CenaB);
            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenacenn:" + f.ToString());
                return "Błąd";
            }
            if (!CenaB.Equals(""))
            {
                pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:zwracam4:" + iCena);
                return cb + ";" + CenaB + ";" + rabat + ";" + cenaPoRabacie + ";" + iCena;
            }

            // Last resort is the superior list. Its result is returned even when empty, and cb is
            // then whatever the last query read.
            if ((!cennik_nadrzedny.Equals("")) && (CenaB.Equals("")))
            {
                string sql7 = string.Format("Select top 1 CEN_Narzut,cen_brutto from cenniki_zawart where PROD_ID={1} AND id_cennika={0}", T_CENNIKI_IDC(user, g, idurzadzenia, ps, cennik_nadrzedny), prod_id);
                try
                {
                    string[] args0 = new string[] { "CEN_Narzut", "cen_brutto" };
                    string[] sqll0 = pb1.SQL_Select(user, g, idurzadzenia, sql7, args0);
                    cb = sqll0[0];
                    if (!cb.Equals(""))
                    {
                        CenaB = sqll0[1];
                    }
                    pb1.dologuIU(user, g, idurzadzenia, "GetCenaB:nadrzędny:" + cb + "," + CenaB);
                }
                catch (Exception f)
                {
                    pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:GetCenaB:cenanad:" + f.ToString());
                    return "Błąd";
                }

            }

            // The last three fields carry rabat, cenaPoRabacie and iCena, which stay empty unless
            // the discount block above assigns them.
            return cb + ";" + CenaB + ";" + rabat + ";" + cenaPoRabacie + ";" + iCena;
        }
        /// <summary>
        /// Builds, without running it, a scalar SQL subquery for the ID_CENNIKA of the list named
        /// cennik that is valid on Dzień according to zmr.Dat2. When several lists are valid, the
        /// latest lcen_data wins, then the earliest lcen_dataDO. With none valid, the expression
        /// gives 0. Callers splice the text after id_cennika=.
        /// </summary>
        private string T_CENNIKI_IDC(string user, string g, string idurzadzenia, DateTime Dzień, string cennik)
        {
            try
            {
                string filter = "";
                filter = "isnull((select top 1 p1r.ID_CENNIKA from CENNIKI as p1r  with (nolock) where p1r.LCEN_NAZWA_ID='";
                filter = filter + cennik;
                filter = filter + "' and ";
                filter = filter + zmr.Dat2(user, g, idurzadzenia, Dzień, "p1r.lcen_data", "p1r.lcen_dataDO");
                filter = filter + " order by p1r.lcen_data desc,p1r.lcen_dataDO ASC),0)";
                pb1.dologuIU(user, g, idurzadzenia, "T_CENNIKI_IDC:" + filter);

                return filter;

            }
            catch (Exception f)
            {
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:T_CENNIKI_IDC:" + f.ToString());
                return ("Błąd");
            }

        }
        /// <summary>
        /// Builds a derived table of KONTRAHENCI_RABATY_CEN rows for a caller's FROM clause. It
        /// first selects candidate discount rows ordered from most to least specific, takes the
        /// countT of the first one, and returns "(select ... where countt IN (that value))". With
        /// f3 the candidates come from the caller's countT condition; otherwise they come from
        /// counterpart kid and the dates. It returns "Błąd" when the select throws.
        /// </summary>
        private string GetKrcTable_KONTRAHENCI4(string user, string g, string idurzadzenia, string kid, DateTime nadzień, DateTime nadzień1, DateTime nadzień2, DateTime nadzień3, int Godzina, bool f3, string WARuneknacountt)
        {
            string sql3ff1 = "";
            string filter2 = "";
            string WARuneknacount = "";
            if (f3)
            {
                WARuneknacount = "(";
                WARuneknacount = WARuneknacount + " tkrc.countT " + WARuneknacountt;
                WARuneknacount = WARuneknacount + " )";
                filter2 = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + WARuneknacount + ")";
                filter2 = filter2 + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                filter2 = filter2 + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,TKRC.ID_GRKO_INSTR DESC,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            else
            {
                // A row applies to counterpart kid when it names kid directly, or names kid's
                // group id_gr_konh or id_gr_konh2 and carries no price list name. It also applies
                // when it names kid's LCEN_NAZWA_ID with no counterpart or group, or when it names
                // none of these.
                WARuneknacount = "(";
                WARuneknacount = WARuneknacount + "(Tkrc.konh_id=" + kid + " )";
                WARuneknacount = WARuneknacount + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh    =Tkrc.id_gr_konh    and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh<>0  AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARuneknacount = WARuneknacount + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.id_gr_konh2   =Tkrc.id_gr_konh2   and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh2<>0 AND (nazwaCennika=''   OR nazwaCennika IS NULL)  AND (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARuneknacount = WARuneknacount + " or ((select top 1 't' from kontrahenci  with (nolock) where kontrahenci.LCEN_NAZWA_ID=Tkrc.nazwaCennika and kontrahenci.konh_id=" + kid + " )='t' and Tkrc.konh_id=0 and Tkrc.id_gr_konh=0  and Tkrc.id_gr_konh2=0  AND (nazwaCennika<>'' AND NOT nazwaCennika IS NULL))";
                WARuneknacount = WARuneknacount + " or (Tkrc.konh_id=0 and Tkrc.id_gr_konh=0 AND Tkrc.id_gr_konh2=0 and (Tkrc.nazwaCennika='' OR Tkrc.nazwaCennika IS NULL))";
                WARuneknacount = WARuneknacount + " )";
                filter2 = "Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where (" + WARuneknacount + ")";
                // When the dates differ, a row valid on any of them qualifies. When they are
                // equal, only nadzień is checked, and only if its year is after 2000, so a default
                // DateTime adds no date filter.
                if (nadzień.Date != nadzień1.Date)
                {
                    filter2 = filter2 + " and (";
                    filter2 = filter2 + " " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO") + "";
                    if (nadzień.Date != nadzień1.Date)
                    {
                        filter2 = filter2 + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień1.Date, "Tkrc.DataOD", "Tkrc.DataDO") + "";
                    }
                    if (nadzień.Date != nadzień2.Date)
                    {
                        filter2 = filter2 + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień2.Date, "Tkrc.DataOD", "Tkrc.DataDO") + "";
                    }
                    if (nadzień.Date != nadzień3.Date)
                    {
                        filter2 = filter2 + " OR " + zmr.Dat2(user, g, idurzadzenia, nadzień3.Date, "Tkrc.DataOD", "Tkrc.DataDO") + "";
                    }
                    filter2 = filter2 + ")";
                }
                else if (nadzień.Year > 2000)
                {
                    filter2 = filter2 + " and " + zmr.Dat2(user, g, idurzadzenia, nadzień.Date, "Tkrc.DataOD", "Tkrc.DataDO") + "";
                }
                // A Godzina of 0 disables the hour filter. Otherwise, rows with both hours at 0,
                // or with a range containing Godzina, pass.
                if (Godzina > 0)
                {
                    filter2 = filter2 + " and ((odgodziny=0 and dogodziny=0) or (odgodziny<=" + Godzina.ToString() + " and dogodziny>=" + Godzina.ToString() + "))";
                }
                // The weekday column must be blank or name one of the dates' days. Day names come
                // from ToString("dddd") in the current culture and are upper-cased.
                if (nadzień.Date != nadzień1.Date)
                {
                    filter2 = filter2 + " and (";
                    filter2 = filter2 + " tkrc.DzienTygodnia=''";
                    filter2 = filter2 + " or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "'";
                    if (nadzień.Date != nadzień1.Date)
                    {
                        filter2 = filter2 + " or tkrc.DzienTygodnia='" + nadzień1.ToString("dddd").ToUpper() + "'";
                    }
                    if (nadzień.Date != nadzień2.Date)
                    {
                        filter2 = filter2 + " or tkrc.DzienTygodnia='" + nadzień2.ToString("dddd").ToUpper() + "'";
                    }
                    if (nadzień.Date != nadzień3.Date)
                    {
                        filter2 = filter2 + " or tkrc.DzienTygodnia='" + nadzień3.ToString("dddd").ToUpper() + "'";
                    }
                    filter2 = filter2 + " )";
                }
                else if (nadzień.Year > 2000)
                {
                    filter2 = filter2 + " and (tkrc.DzienTygodnia='' or tkrc.DzienTygodnia='" + nadzień.ToString("dddd").ToUpper() + "') ";
                }
                // Only rows with no quantity or value thresholds are candidates.
                filter2 = filter2 + " and (Tkrc.ILOSC_GROD=0 and Tkrc.ILOSC_GRDO=0 and Tkrc.WARTOSC_GROD=0 and Tkrc.WARTOSC_GRDO=0)";
                // The order decides which countT is used. A product-specific row comes first, then
                // a counterpart-specific one, then the group and price-list rows, with dates as
                // the final tie-breakers.
                filter2 = filter2 + " order by Tkrc.prod_id desc,Tkrc.konh_id desc,Tkrc.grupaaso1 desc,Tkrc.grupaaso2 desc,Tkrc.grupaaso3 desc,Tkrc.grupaaso4 desc,Tkrc.grupaaso5 desc,Tkrc.grupaaso6 desc,Tkrc.grupaaso7 desc,Tkrc.id_gr_konh desc,Tkrc.id_gr_konh2 desc,Tkrc.ID_GRKO_INSTR,Tkrc.nazwaCennika desc,Tkrc.DzienTygodnia desc,Tkrc.DataOD desc,Tkrc.DataDO desc ";
            }
            string filter12 = "";
            string test123 = "";
            try
            {
                string[] args0 = new string[] { "COUNTT" };
                // Only the first value returned is used, so the derived table keeps just the rows
                // that share the countT of the most specific candidate.
                filter12 = pb1.SQL_Select(user, g, idurzadzenia, filter2, args0)[0];
                if (!filter12.Equals(""))
                    test123 = " IN (" + filter12 + ")";


                pb1.dologuIU(user, g, idurzadzenia, "WARuneknacountt3:" + test123);

            }
            catch (Exception f)
            {
                test123 = " IN (-1)";
                pb1.dologuBłądIU(user, g, idurzadzenia, "Bład:ID_CENNIKA_2:" + f.ToString());
                return "Błąd";
            }
            // The chosen rows are wrapped as a parenthesised subquery without an alias, for the
            // caller to place in its FROM clause.
            sql3ff1 = "(select top 9999999 Tkrc.* from KONTRAHENCI_RABATY_CEN as Tkrc  with (nolock) where  countt " + test123 + ")";
            return sql3ff1;
        }
    }
}
