/*
 * Adds order lines and creates inventory and return document headers for callers whose user, g and
 * device identifier pass pb1.IsTokenOkIU. mk_Dodaj_zam_pozycje either updates the dok_zam_zawart
 * line already holding the product or appends a new one with the next id_poz. It also writes audit
 * rows to usunieto and usunieto_zawart, and an optional recipient row to dok_zam_komentarze.
 * mk_Dodaj_inw and mk_Dodaj_zwr first look for today's document in the caller-named table and
 * return its DDOUT_ID; otherwise they insert a header and reread the newest id with the same
 * filter. All three report outcomes as strings, and pb1.NIP switches several rules.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using solmevel;

namespace solmevel
{
    public partial class ws_esklepy : System.Web.Services.WebService
    {

        /// <summary>
        /// Steps run in a fixed order: input checks, the optional date cutoff, the packaging check
        /// via zmi.Wielkosc_opak, product lookup, audit header, then either update or insert. After
        /// the packaging check, errors caught by the inner try blocks are only logged, so the
        /// success string can still be returned. Only an exception reaching the outer catch yields
        /// the Błąd(2) text.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zam_pozycje(string user, string g, string idurzadzenia,
            string zamid
,           string prod_skrot
,           string ilosc
,           string opis
,           string sklep_skrot
                , string odbiorca
                ,string trybppd
                ,string kurs
            )
        {
            // Turns a decimal comma into a dot before ilosc is spliced into SQL, e.g. "1,5"
            // becomes "1.5". This runs before any check, so a null ilosc throws here and the
            // exception leaves the method uncaught.
            ilosc = ilosc.Replace(",", ".");
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje"))
            {
                return "mk_Dodaj_zam_pozycje-Błąd(1):";
            }
            // zamid is placed unquoted into several queries, so it must parse as a whole number. A
            // failure returns the same text as a failed token.
            if (!long.TryParse(zamid, out _)) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // kurs becomes part of a column name (ilosc{kurs}), so only letters, digits and
            // underscores pass. For example, "2" targets ilosc2 and "" targets ilosc. A null kurs
            // passes this check.
            if (kurs != null && !kurs.All(c => char.IsLetterOrDigit(c) || c == '_')) { return "mk_Dodaj_zam_pozycje-Błąd(1):"; }
            // For these two NIP values, orders need a two-day lead, with an hour cutoff on the
            // last allowed day. Other NIP values go straight to the second token check.
            if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
            {
                
                string sql = string.Format("Select top 1 data,id_grprod FROM [dok_zam] where zam_id={0}",zmr.ReplaceAmrykany(zamid));
                string[] str1 ={ "data", "id_grprod"};
                string[] ret = pb1.SQL_Select(user, g, idurzadzenia, sql, str1);
                // The first ten characters must read as yyyy-MM-dd. A value shorter than ten
                // characters throws here, outside any try in this method, while a badly formatted
                // one is caught below and returned as text.
                string dat1 = ret[0].Substring(0,10);
                DateTime datas_zam;
                string typ;
                try
                {
                    datas_zam = DateTime.ParseExact(dat1, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    typ = ret[1];
                    pb1.dologuIU(user, g, idurzadzenia, "data:"+datas_zam.ToString());
                } catch(Exception ex2)
                {
                    return "Dodaj_zam_pozycje-Błąd odczytu daty:"+dat1+":"+ex2.ToString();
                }
                // Orders dated on a day for which zmr.dzieńTyg returns "so" close at 10:00 two
                // days before. Example: at 09:30 an order dated today+2 passes, but at 10:05 it is
                // refused. Any date before today+2 is refused at any hour.
                if(zmr.dzieńTyg(datas_zam).Equals("so"))
                {
                    if (datas_zam < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:"+datas_zam.ToString();
                    } else
                    {
                        if (datas_zam == DateTime.Today.Date.AddDays(2))
                        {
                            if (DateTime.Now.Hour>=10)
                            {
                                return "Zakaz wprowadzania zamówień na dzień:" + datas_zam.ToString() + ", po 10.";
                            }
                        }
                    }
                } else
                {
                    // Other days follow the same two-day rule with a later cutoff: 20:00 when
                    // id_grprod is "10", 17:00 otherwise. Example: at 18:00 an order dated today+2
                    // passes for group "10" and is refused for any other group.
                    if (datas_zam < DateTime.Today.Date.AddDays(2))
                    {
                        return "Zakaz wprowadzania zamówień na dzień:"+ datas_zam.ToString();
                    }
                    else
                    {
                        if (datas_zam == DateTime.Today.Date.AddDays(2))
                        {
                            if (typ.Equals("10"))
                            {
                                if (DateTime.Now.Hour >= 20)
                                {
                                    return "Zakaz wprowadzania zamówień na dzień:" + datas_zam.ToString() + ", po 20.";
                                }
                            } else
                            {
                                if (DateTime.Now.Hour >= 17)
                                {
                                    return "Zakaz wprowadzania zamówień na dzień:" + datas_zam.ToString() + ", po 17.";
                                }
                            }
                        }
                    }
                }
            }
            try
            {
                // Checked again here in the three-argument form; the earlier check passed the
                // method name.
                if (!pb1.IsTokenOkIU(user, g, idurzadzenia))
                {
                    return "Dodaj_zam_pozycje-Błąd(1):";
                }

                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje");
                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje:zamid:"+zamid);
                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje:prod_skrot:"+prod_skrot);
                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje:ilosc:"+ilosc);
                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje:opis:"+opis);
                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje:sklep_skrot:"+sklep_skrot);
                pb1.dologuIU(user,g,idurzadzenia, "Dodaj_zam_pozycje:odbiorca:"+odbiorca);

                // Any result other than "OK" stops the call before anything is written, and the
                // text is passed back with a "Błąd:" prefix.
                string ret0 = zmi.Wielkosc_opak(user, g, idurzadzenia, pb1, prod_skrot,ilosc);
                if (!ret0.Equals("OK"))
                {
                    return "Błąd:" + ret0;
                }

                // idkontrola is the id written to login_id in usunieto and to zlogin_id in
                // dok_zam_zawart. It is inserted unquoted into the later SQL.
                string idkontrola = zms.SYS_userID(user, g, idurzadzenia, zmr.ReplaceAmrykany(sklep_skrot));

                string pid = "0";
                string iddokpoz = "";
                
                // Looks up the product by short name. If reading the result throws, pid falls back
                // to "0". The insert branch selects from produkty by prod_id, so it adds a line
                // only when produkty holds a row with that id.
                string sql1 = string.Format(@"
                        select top 1 prod_id from PRODUKTY where prod_naz_skrot='{0}'",zmr.ReplaceAmrykany(prod_skrot));
                string[] str1 ={ "prod_id" };
                string[] ret = pb1.SQL_Select(user,g,idurzadzenia, sql1, str1);
                try {
                    pb1.dologuIU(user,g,idurzadzenia,"pid:"+ret[0]);
                    pid = ret[0];
                }
                catch {
                    pid = "0";
                    pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid");
                }
				// Ensures an audit header exists for this order, user, device and login before any
				// line is touched. Each pass reads the newest matching usunieto id; a positive id
				// ends the loop, otherwise a 'popraw' row is inserted and the next pass reads it
				// back. Example: pass 0 finds nothing and inserts, then pass 1 reads id 57 and
				// breaks. Errors are logged and the loop tries again. After four passes,
				// OLDpoprawiano_id keeps the last value read, or "0".
				string OLDpoprawiano_id = "0";
				for(int i=0;i<4;i++)
				{
					try{
						string sql2 = string.Format("SELECT top 1 poprawiano_id FROM [usunieto] where id_dokumentu={0} and rodzaj='zamowienia' and login_id={1} and kto_usunol='{2}' and komp='ANDR:'+'{3}' order by poprawiano_id desc",zmr.ReplaceAmrykany(zamid), idkontrola,zmr.ReplaceAmrykany(user),zmr.ReplaceAmrykany(idurzadzenia));
						string[] str2 ={ "poprawiano_id"};
						OLDpoprawiano_id = pb1.SQL_Select(user, g, idurzadzenia, sql2, str2)[0];
						pb1.dologuIU(user,g,idurzadzenia,"poprawiano_id:"+OLDpoprawiano_id);
						if(zmr.varlong(OLDpoprawiano_id)>0)
						{
							break;
						}
						string sqls="Insert into usunieto (\r\n"+
								"rodzaj,id_dokumentu,id_kontrahenta,data_dokumentu,data_usuniecia,operacja,login_id,kto_usunol,komp,ip\r\n"+
								") select top 1 'zamowienia',zam_id,konh_id,data,getdate(),'popraw',"+idkontrola+",'"+zmr.ReplaceAmrykany(user)+"','ANDR:'+'"+zmr.ReplaceAmrykany(idurzadzenia)+"',''\r\n"+
								"from dok_zam where zam_id="+zmr.ReplaceAmrykany(zamid);
						pb1.WykonajIIN(user,g,idurzadzenia,sqls);
					} catch(Exception ex)
					{
						pb1.dologuIU(user,g,idurzadzenia,"Bład ododania usunieto:"+ex.ToString());
					}
				}
				// Finds an existing line for the same product in this order. Any exception sets
				// countt to "0" and iddokpoz to "-1", which sends the call into the insert branch.
				string countt = "0";
				try{
					string sql2 = string.Format("SELECT top 1 countt,id_poz FROM [dok_zam_zawart] where zam_id={0} and prod_id={1}",zmr.ReplaceAmrykany(zamid), pid);
					string[] str2 ={ "countt", "id_poz"};
					string[] ret2 = pb1.SQL_Select(user,g,idurzadzenia,sql2, str2);
					countt = ret2[0];
					iddokpoz = ret2[1];
					pb1.dologuIU(user,g,idurzadzenia,"countt:"+countt);
					pb1.dologuIU(user,g,idurzadzenia,"id_poz:"+iddokpoz);
				}
				catch (Exception ex)
				{
					
					pb1.dologuBłądIU(user,g, idurzadzenia,"Błąd:mk_Dodaj_zam_pozycje(countt):"+ex.ToString());
					countt="0";
					iddokpoz="-1";
				}
				pb1.dologuIU(user,g,idurzadzenia,"0countt:"+countt);
				pb1.dologuIU(user,g,idurzadzenia,"0countt:"+trybppd);

                bool ppdt1 = false;

                // For this NIP value, the quantity sent is added to the stored one instead of
                // replacing it.
                if (pb1.NIP.Equals("5751893745"))
                {
                    ppdt1 = true;
                }

                // An existing line is updated unless trybppd is "Dodaj", which forces a new line
                // even when one exists. trybppd is read only when countt is non-empty and
                // non-zero, so a null trybppd throws only then and ends in the outer catch.
                if(!countt.Equals("0") && !countt.Equals("") && !trybppd.Equals("Dodaj"))
				{
					pb1.dologuIU(user,g,idurzadzenia,"1countt:"+countt);
                    string sqlu="";
                    if(ppdt1)
                    {
                        // Additive form: with 3 already in ilosc{kurs} and ilosc "2", the column
                        // becomes 5. Both forms set ilosc_wds to 1 and zlogin_id to idkontrola,
                        // matching on zam_id, prod_id and countt.
                        sqlu = string.Format(@"update t set 
                        [ilosc{7}]=[ilosc{7}]+{0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}", zmr.ReplaceAmrykany(ilosc.Replace(", ",".")),1,"",zmr.ReplaceAmrykany(zamid), pid,countt, idkontrola , zmr.ReplaceAmrykany(kurs));
                    } 
                    else
                    {
                        sqlu = string.Format(@"update t set 
                        [ilosc{7}]={0}
                        ,[ilosc_wds]={1}
                        ,[zlogin_id]={6}
                        from dok_zam_zawart as t where zam_id={3} and prod_id={4} and countt={5}", zmr.ReplaceAmrykany(ilosc.Replace(", ", ".")), 1, "", zmr.ReplaceAmrykany(zamid), pid, countt, idkontrola, zmr.ReplaceAmrykany(kurs));
                    }
					pb1.WykonajUPD(user, g, idurzadzenia, sqlu);
					// Copies the line into usunieto_zawart under the audit header found above. It
					// runs after the update, so zddout_ilosc holds the value just written.
					if(!OLDpoprawiano_id.Equals(""))
					{
						string sql3=string.Format(@"Insert into usunieto_zawart (
                        ddout_ID,poprawiano_id,id_poz                   
                        ,[zddout_ilosc]
                        ,prod_id
                        ,[ilosc_wds]
                        ) select top 1 
                        zam_id,{0},id_poz
                        ,ilosc{4}
                        ,prod_id
                        ,ilosc_wds
                        from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}", OLDpoprawiano_id,zmr.ReplaceAmrykany(zamid), pid, countt, zmr.ReplaceAmrykany(kurs));
						pb1.WykonajIIN(user,g,idurzadzenia,sql3);
					}
					// Only the exact string "0" triggers this; "0,0" becomes "0.0" and does not.
					// The delete covers every line of the order whose nine quantity columns are
					// all zero, not just this product's line.
					if(ilosc.Equals("0"))
					{
						sqlu=string.Format(@"delete from dok_zam_zawart where zam_id={0} and ilosc1=0 and ilosc2=0 and ilosc3=0 and ilosc4=0 and ilosc5=0 and ilosc6=0 and ilosc7=0 and ilosc8=0 and ilosc9=0", zmr.ReplaceAmrykany(zamid));
						pb1.WykonajDEL(user,g,idurzadzenia,sqlu);	
					}
					
					// A non-empty odbiorca adds a comment row tied to the updated line through
					// countt. A null odbiorca throws here and ends in the outer catch.
					if(!odbiorca.Equals(""))
					{
                        string sql3 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and countt={3}",
                            zmr.ReplaceAmrykany(odbiorca),
                            zmr.ReplaceAmrykany(zamid),
                            pid,
                            countt);

                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:odb:" + sql3);

                        pb1.WykonajIIN(user, g, idurzadzenia, sql3);
					}
				}
				else
				{
					pb1.dologuIU(user,g,idurzadzenia,"2countt:"+countt);
					try {
						// New lines take the highest id_poz in the order plus one. When the order
						// has no lines or the read fails, numbering starts at 1. Example: a
						// highest id_poz of 4 gives 5.
						string sql2 = string.Format("SELECT top 1 id_poz FROM [dok_zam_zawart] where zam_id={0} order by id_poz desc",zmr.ReplaceAmrykany(zamid));
						string[] str2 ={ "id_poz"};
						string[] ret2 = pb1.SQL_Select(user,g,idurzadzenia,sql2,str2);
						pb1.dologuIU(user,g,idurzadzenia,"id_poz:" + ret2[0]);
						iddokpoz = ret2[0];
						try {
							iddokpoz = (zmr.varlong(iddokpoz) + 1).ToString();
						}
						catch {
							iddokpoz = "1";
						}
					}
					catch {
						iddokpoz = "1";
					}
					// A quantity of "0" adds no line, but the audit row below is still written.
					if(!ilosc.Equals("0"))
					{
						// Selecting from produkty by prod_id yields at most one row, and none when
						// pid matches no product, in which case nothing is inserted and no error
						// is raised.
						string sql3=string.Format(@"Insert into dok_zam_zawart (
                        zam_id,[id_poz]
                        ,[ilosc{6}]
                        ,prod_id
                        ,[ilosc_wds]
                        ,zlogin_id
                        ) select top 1 
                        {0},{1}
                        ,{2}
                        ,{3}
                        ,{4}
                        ,{5}
                        from produkty where prod_id={3}", zmr.ReplaceAmrykany(zamid), iddokpoz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, idkontrola , zmr.ReplaceAmrykany(kurs));
						pb1.WykonajIIN(user,g,idurzadzenia,sql3);
					}
					// Records the new line's quantity and product under the audit header from the
					// loop above, with ilosc_wds fixed at 1.
					string sql4=string.Format(@"Insert into usunieto_zawart (
                    ddout_ID,poprawiano_id,id_poz                   
                    ,[zddout_ilosc]
                    ,prod_id
                    ,[ilosc_wds]
                    ) select top 1 
                    {0},{5},{1}
                    ,{2}
                    ,{3}
                    ,{4}
                    from produkty where prod_id={3}", zmr.ReplaceAmrykany(zamid), iddokpoz, zmr.ReplaceAmrykany(ilosc.Replace(",", ".")), pid, 1, OLDpoprawiano_id);

					pb1.WykonajIIN(user,g,idurzadzenia,sql4);

					if (!odbiorca.Equals(""))
					{
                        // Here the comment row is tied to the new line by id_poz rather than
                        // countt. If no line was inserted, the select finds nothing.
                        string sql5 = string.Format(@"Insert into dok_zam_komentarze (zam_id,prod_id,id_poz,wyjazd,OdbiorcaStr1) 
                            select top 1 
                            zam_id,prod_id,id_poz,0
                            ,'{0}'
                            from dok_zam_zawart as t where zam_id={1} and prod_id={2} and id_poz={3}",
                            zmr.ReplaceAmrykany(odbiorca),
                            zmr.ReplaceAmrykany(zamid),
                            pid,
                            iddokpoz);

                        pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zam_pozycje:odb:" + sql5);


                        pb1.WykonajIIN(user, g, idurzadzenia, sql5);
					}
				}
                // On success, the reply is the prefix followed by the order id as sent.
                return "Dodaj_zam_pozycje:"+zamid;
            } catch(Exception ex)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,"Błąd:mk_Dodaj_zam_pozycje:"+ex.ToString());
                // The full exception text, stack trace included, goes back to the caller.
                return "Dodaj_zam_pozycje-Błąd(2):"+ex.ToString();
            }
        }

        /// <summary>
        /// Returns the DDOUT_ID of today's document in the table named by Tablica for the given
        /// store, warehouse and product group, creating the header first when none exists. Tablica
        /// is bracket-quoted with any ] doubled before it is used as a table name.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_inw(string user, string g, string idurzadzenia,
            string Tablica
,           string kon_naz_skrot
,           string Magazyn
,           string Sklep
,           string GrupaProd
            )
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw"))
            {
                return "Błąd";
            }
            try
            {
                pb1.dologuIU(user,g, idurzadzenia,"Dodaj_inw:" + kon_naz_skrot);
                string sql = "";
				
				// Names that match nothing fall back to 0 through isnull, so the lookup then
				// compares against id 0. The last condition comes from zmr.Dat for today on
				// D.ddout_data_wyst.
				sql = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as d
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   id_sklepu = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and {4}
                        ", "[" + Tablica.Replace("]", "]]") + "]", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user,g,idurzadzenia,DateTime.Today,"D.ddout_data_wyst",DateTime.Today));
                

                string[] str = { "DDOUT_ID" };
                string[] ret = pb1.SQL_Select(user, g, idurzadzenia, sql, str);
                try
                {
                    pb1.dologuIU(user,g, idurzadzenia,"jest już dokument:"+ret[0]);
                    // An existing non-empty id is returned at once. If reading the result throws,
                    // the error is logged and a new header is created.
                    if (!ret[0].Equals(""))
                    {
                        return ret[0];
                    }
                }
                catch(Exception ex)
                {
                    pb1.dologuBłądIU(user,g, idurzadzenia,"Bład odczytu numeru dodanego dokumentu (1029a):"+ex.ToString());
                }
                
                pb1.dologuIU(user,g, idurzadzenia,Magazyn);
                string sqlu = "";
				// num_ndok is one more than the highest num_ndok this year for the warehouse among
				// rows with smz_id 0. DDOUT_NUMER is that number followed by /month/year and the
				// zmr.Magazyn2 suffix. Example: a highest num_ndok of 41 gives 42 and
				// "42/<month>/<year><suffix>". STATUS_ID is set to '1'.
				sqlu = string.Format(@"
                                Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,id_sklepu,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,id_grprod) 
                                Values(
                                getdate()
                                ,getdate()
                                ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                                ,'{5}'
                                ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                                ,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
                                ,isnull((select max(num_ndok) from [{3}] where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
                                ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{9}'), 0)
                                )", zmr.ReplaceAmrykany(kon_naz_skrot),DateTime.Now.Month.ToString(),DateTime.Now.Year.ToString(),Tablica.Replace("]", "]]"),zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)),"1","", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), zmr.ReplaceAmrykany(GrupaProd));

                // Only "wykonano" counts as success; any other text is returned to the caller
                // unchanged.
                string ret0 = pb1.WykonajIIN_pusta(user,g, idurzadzenia,sqlu);
                if (ret0.Equals("wykonano"))
                {
                    // The new id is reread with the same filter, newest first, so the new header
                    // must itself satisfy the date condition built for today.
                    string sql1 = sql + " order by DDOUT_ID desc";

                    string[] str1 = { "DDOUT_ID" };
                    string[] ret1 = pb1.SQL_Select(user,g,idurzadzenia, sql1, str1);
                    try
                    {
                        string r1 = ret1[0];
                        pb1.dologuIU(user, g, idurzadzenia,"Dodaj_inw:" + r1);
                        return r1;
                    }
                    catch(Exception ex)
                    {
                        pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                        return "Błąd";
                    }
                } else
                {
                    return ret0;
                }
            } catch(Exception ex)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,"Błąd:mk_Dodaj_inw:" + ex.ToString());
                return "Błąd";
            }
        }
        /// <summary>
        /// Works like mk_Dodaj_inw but for return documents. It filters on konh_id and
        /// numer_dok_wis, and takes its numbers from zmr helpers.
        /// </summary>
        [WebMethod]
        public string mk_Dodaj_zwr(string user, string g, string idurzadzenia,
            string Tablica
,           string kon_naz_skrot
,           string Magazyn
,           string Sklep
,           string GrupaProd
,           string BrakiNadwyzki)
        {
            if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zwr"))
            {
                return "Błąd";
            }
            pb1.dologuIU(user,g, idurzadzenia,"Dodaj_zwr:" + kon_naz_skrot);
            try
            {
                string sql = "";
                string numdokwis = "";
                string nr2 = "";
                string and2 = "";
                // An empty BrakiNadwyzki marks a "Z" document and anything else a "B" one. A null
                // value throws, and the outer catch returns "Błąd".
                if(BrakiNadwyzki.Equals(""))
                {
                    numdokwis = "Z";
                } else
                {
                    numdokwis = "B";
                }
                if (nr2.Equals("") || nr2.Equals("0"))
                {
                    and2 = " and substring(numer_dok_wis,1,1) = '" + numdokwis + "'";
                }
                else
                {
                    numdokwis = numdokwis + nr2;
                    and2 = " and numer_dok_wis = '" + numdokwis + "'";
                }
                // Whatever the branches above set, and2 ends as an exact match on numer_dok_wis,
                // e.g. " and numer_dok_wis = 'Z'".
                and2 = " and numer_dok_wis = '" + numdokwis + "'";

                // Both branches build the same filter: warehouse, group, konh_id, today's date via
                // zmr.Dat on t.ddout_data_wyst, and the numer_dok_wis match.
                if (BrakiNadwyzki.Equals(""))
                {
                    sql = string.Format(@"SELECT top 1 DDOUT_ID FROM {0}  as t
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id   = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   {4}
                        {5}
                        ", "[" + Tablica.Replace("]", "]]") + "]", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user, g, idurzadzenia, DateTime.Today, "t.ddout_data_wyst", DateTime.Today), and2);
                } else
                {
                    sql = @"SELECT top 1 DDOUT_ID FROM {0}  as t 
                        where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
                        and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
                        and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
                        and   {4}
                        {5}
                        ";
                    sql = string.Format(sql,"[" + Tablica.Replace("]", "]]") + "]",zmr.ReplaceAmrykany(Magazyn),zmr.ReplaceAmrykany(GrupaProd),zmr.ReplaceAmrykany(kon_naz_skrot), zmr.Dat(user,g,idurzadzenia,DateTime.Today.AddDays(0),"t.ddout_data_wyst",DateTime.Today.AddDays(0)), and2);
                }

                string[] str = { "DDOUT_ID" };
                string[] ret = pb1.SQL_Select(user, g, idurzadzenia, sql, str);
                try
                {
                    pb1.dologuIU(user, g, idurzadzenia,"Dodaj_zwr:jest już dokument:" + ret[0]);
                    if (!ret[0].Equals(""))
                    {
                        return ret[0];
                    }
                }
                catch (Exception ex)
                {
                    pb1.dologuIU(user, g, idurzadzenia,"Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString());
                }

                pb1.dologuIU(user, g, idurzadzenia,Magazyn);

                // nr and nr3 come from zmr helpers given the quoted table, store, warehouse and
                // group, plus a flag that is true for the two NIP values. They are inserted
                // unquoted as num_ndok and DDOUT_NUMER.
                string nr = zmr.numer_numndok(zmr.ReplaceAmrykany(kon_naz_skrot),"[" + Tablica.Replace("]", "]]") + "]",zmr.ReplaceAmrykany(Magazyn),zmr.ReplaceAmrykany(GrupaProd), pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                string nr3 = zmr.numer_str(zmr.ReplaceAmrykany(kon_naz_skrot), "[" + Tablica.Replace("]", "]]") + "]", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"));
                // FakWyst1 fills STATUS_ID through {5}, while {8}, the user name, fills
                // FAKOUT_WYST.
                string FakWyst1 = "1";
                if(pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
                {
                    FakWyst1 = "0";
                }
                string sqlu = "";

                sqlu = string.Format(@"
                            Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,id_grprod,numer_dok_wis) 
                            Values(
                            getdate()
                            ,getdate()
                            ,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
                            ,'{5}'
                            ,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
                            ,{10}
                            ,{9}
                            ,'{8}'
                            ,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{11}'), 0)
                            ,'{12}'
                            )", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), Tablica.Replace("]", "]]"), zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)),FakWyst1,"", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user),nr,nr3, zmr.ReplaceAmrykany(GrupaProd), numdokwis);

                string ret0 = pb1.WykonajIIN_pusta(user, g, idurzadzenia,sqlu);
                if (ret0.Equals("wykonano"))
                {
                    string ret1num = "";
                    // Rereads the newest matching id up to ten times with no pause, stopping at
                    // the first non-empty value. If every try throws, the method returns the last
                    // error text instead of an id.
                    for (int j = 0; j < 10; j++)
                    {
                        string sql1 = sql + " order by DDOUT_ID desc";

                        string[] str1 = { "DDOUT_ID" };
                        string[] ret1 = pb1.SQL_Select(user, g, idurzadzenia,sql1, str1);
                        try
                        {
                            ret1num = ret1[0];
                            pb1.dologuIU(user, g, idurzadzenia,"Dodaj_zwr:(" + j + ")" + ret1num);
                            if(!ret1num.Equals(""))
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            pb1.dologuIU(user, g, idurzadzenia, "Dodaj_zwr:Bład odczytu numeru dodanego dokumentu (1029a):(" + j + ")" + ex.ToString());
                            ret1num = "Dodaj_zwr:Błąd:" + ex.ToString();
                        }
                    }
                    return ret1num;
                } else
                {
                    // An empty result from the insert is reported as "Dodaj_zwr:Brak informacji";
                    // other text is returned as is.
                    if (ret0.Equals(""))
                    {
                        return "Dodaj_zwr:Brak informacji";
                    } else
                    {
                        return ret0;
                    }
                }
            } catch(Exception ex)
            {
                pb1.dologuBłądIU(user,g, idurzadzenia,"Błąd:mk_Dodaj_zwr:" + ex.ToString());
                return "Błąd";
            }
        }
    }
}
