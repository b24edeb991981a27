/*
 * Web service operations that add or change lines on warehouse documents (inventory, delivery and
 * return) and create the delivery header those lines belong to. Each operation starts with
 * pb1.IsTokenOkIU and answers "Błąd" when it fails. It then builds SQL text, reads with
 * pb1.SQL_Select and writes with pb1.WykonajIIN/WykonajUPD variants. Line operations share one
 * pattern: find the product's highest id_poz in the document's "_zawart" table, update that line
 * if found, otherwise insert a new line numbered one past the document's current maximum. Results
 * are flattened to strings: "wykonano" becomes "<operation>:<ZwrotId>", an empty result becomes
 * "!pusta!", and an exception becomes "Błąd".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;



namespace solmevel
{
	public partial class ws_esklep : System.Web.Services.WebService
	{
		/// <summary>
		/// Sets the ilosc_stanfaktyczny quantity of product pid on inventory document ZwrotId in
		/// table [TablDST]_zawart. If a line for that product exists, the quantity replaces the
		/// stored one. Otherwise a new line is inserted with CENAMAG 0 and zid_parti 0.
		/// </summary>
		[WebMethod]
		public string mk_Dodaj_inw_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string pid, string Ilosc)
		{
			// Turns a decimal comma into a point so that invariant-culture parsing below accepts
			// "1,5" as 1.5.
			Ilosc = Ilosc.Replace(",", ".");
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid")) { return "Błąd"; }
			try
			{
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc);
				// An empty pid is rejected before the CzyLiczba checks and before any SQL is
				// built.
				if (pid.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid); return "Błąd"; }
				// ZwrotId and pid go into the SQL text unquoted and TablDST becomes part of a
				// table name, so all three are checked first; any failure returns "Błąd".
				if (!CzyLiczba(ZwrotId) || !CzyLiczba(pid) || !CzyNazwa(TablDST)) { return "Błąd"; }
				// Normalises the quantity by a round trip through decimal: "1.50" stays "1.50" and
				// "2" stays "2". Text that is not a number throws here and is caught by the outer
				// handler, which returns "Błąd".
				Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
				int id_poz = 0;
				// Ordering by id_poz descending with top 1 picks the newest line for this product
				// when it appears more than once in the document.
				string komenda = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
				string[] queryColumns = { "id_poz" };
				string[] resa = pb1.SQL_Select(user, g, idurzadzenia, komenda, queryColumns);
				// When there is no row, SQL_Select's result may be empty or unparsable; either way
				// the catch treats it as id_poz 0, meaning "no existing line".
				try { pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + resa[0]); id_poz = zmr.varlong(resa[0]); } catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }
				string resulta = "";
				// id_poz 0 selects the insert branch; any other value is the line that gets
				// updated.
				if (id_poz == 0)
				{
					pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
					// Same query without the product filter, giving the document's highest line
					// number across all products.
					string komenda1 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
					string[] queryColumns1 = { "id_poz" };
					string[] reso = pb1.SQL_Select(user, g, idurzadzenia, komenda1, queryColumns1);
					id_poz = 0;
					try { pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + reso[0]); id_poz = zmr.varlong(reso[0]); } catch { id_poz = 0; }
					id_poz = id_poz + 1;
					pb1.dologuIU(user, g, idurzadzenia, "aaaakomenda" + id_poz);
					string cena = "0";
					pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(DDOUT_ID):" + ZwrotId);
					pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(pid):" + pid);
					pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(Cena):" + cena.Replace(",", "."));
					pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(ILOSC):" + Ilosc.Replace(",", "."));
					pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_inw_pozycje_pid(id_poz):" + id_poz);
					// Placeholders {0}..{6} map to table, document, product, price "0", quantity,
					// zid_parti 0 and the new id_poz.
					string komenda3 = string.Format(@"Insert into [{0}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,ilosc_stanfaktyczny,zid_parti,id_poz)Values({1},{2},{3},{4},{5},{6})", zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), 0, id_poz);
					pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda3);
					resulta = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda3);
					pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda3);
				}
				else
				{
					string komenda5 = "";
					// Only ilosc_stanfaktyczny changes on the existing line, so a second scan of
					// the same product overwrites the count instead of adding to it.
					komenda5 = string.Format("update t set ilosc_stanfaktyczny={1} " +
							"from {0}_ZAWART as t " +
							"where ddout_id={2} and id_poz={3} ", zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(ZwrotId), id_poz);
					resulta = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda5);
				}
				// Success is signalled by the text "wykonano". The caller then receives
				// "mk_Dodaj_inw_pozycje:" plus the document id; any other text from the executor
				// is passed through as is.
				if (resulta.Equals("wykonano"))
				{
					resulta = "mk_Dodaj_inw_pozycje:" + ZwrotId;
				}
				if (resulta.Equals(""))
				{
					resulta = "!pusta!";
				}
				return resulta;
			}
			catch (Exception ex)
			{
				// Any exception inside the try, including a parse failure above, is logged with
				// its full text and reported to the client only as "Błąd".
				pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_inw_pozycje_pid:" + ex.ToString());
				return "Błąd";
			}
		}
		/// <summary>
		/// Sets the delivered quantity of one product on delivery document ZwrotId, resolving the
		/// product from its short name prod_skrot. Zddout_ilosc and ilosc_na_magazyn always receive
		/// the same value. Each write is paired with zmm calls keyed by table, document and line
		/// number.
		/// </summary>
		[WebMethod]
		public string mk_Dodaj_dost_pozycje(string user, string g, string idurzadzenia, string TablDST, string ZwrotId, string prod_skrot, string Ilosc)
		{
			Ilosc = Ilosc.Replace(",", ".");
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje")) { return "Błąd"; }
			try
			{
				// Round-tripping through long rejects non-numeric ids, which throw into the outer
				// catch, and strips surrounding whitespace and leading zeros: " 007" becomes "7".
				ZwrotId = long.Parse(ZwrotId).ToString();
				Ilosc = decimal.Parse(Ilosc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(DDOUT_ID):" + ZwrotId);
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(prod_naz_skrot):" + prod_skrot);
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost_pozycje(ILOSC):" + Ilosc);

				// An empty short name is rejected before any lookup.
				if (prod_skrot.Equals("")) { pb1.dologuIU(user, g, idurzadzenia, "Brak naz_skrot:" + prod_skrot); return "Błąd"; }
				// The first product whose prod_naz_skrot equals the given text supplies PROD_ID;
				// duplicates beyond the first are ignored.
				string sql1 = string.Format(@"Select top 1 P.PROD_ID from PRODUKTY as P Where P.prod_naz_skrot = '{0}'", zmr.ReplaceAmrykany(prod_skrot));
				string[] quColumns1 = { "PROD_ID" };
				string[] prod_ids = pb1.SQL_Select(user, g, idurzadzenia, sql1, quColumns1);
				try
				{
					// A "Błąd" first element from SQL_Select is returned to the client as is. An
					// empty result throws on the index and also ends in "Błąd" through the catch
					// below.
					if (prod_ids[0].Equals("Błąd")) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot); return prod_ids[0]; }
				}
				catch (Exception ex)
				{
					pb1.dologuBłądIU(user, g, idurzadzenia, "Bład - Bład w zapytaniu odczyt produkty:" + prod_skrot + ":" + ex.ToString());
					return "Błąd";
				}
				// pid is used unquoted in later SQL, so any comma in the returned text is turned
				// into a point first.
				string pid = prod_ids[0].Replace(",", ".");
				int id_poz = 0;
				string komenda = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
				string[] queryColumns = { "id_poz" };
				string[] resa = pb1.SQL_Select(user, g, idurzadzenia, komenda, queryColumns);
				// As in the inventory operation, an unreadable or missing id_poz counts as 0 and
				// leads to a new line.
				try { pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + resa[0]); id_poz = zmr.varlong(resa[0]); } catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }
				string resulta = "";
				if (id_poz == 0)
				{
					pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
					string komenda1 = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(TablDST));
					string[] queryColumns1 = { "id_poz" };
					string[] reso = pb1.SQL_Select(user, g, idurzadzenia, komenda1, queryColumns1);
					id_poz = 0;
					try { pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + reso[0]); id_poz = zmr.varlong(reso[0]); } catch { id_poz = 0; }
					// New line number is the document's current maximum id_poz plus one, starting
					// at 1 for an empty document.
					id_poz = id_poz + 1;
					string cena = "0";
					// Columns get, in order: document, product, CENAMAG 0, the quantity for both
					// Zddout_ilosc and ilosc_na_magazyn, zid_parti "0" and the new id_poz; the
					// table name is placeholder {7}.
					string komenda3 = string.Format(@"Insert into [{7}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,ilosc_na_magazyn,zid_parti,id_poz)
					Values({0},{1},{2},{3},{4},{5},{8})", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")),
					 zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), "0", zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")), zmr.ReplaceAmrykany(TablDST), id_poz);
					pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda3);
					resulta = pb1.WykonajIIN_pusta(user, g, idurzadzenia, komenda3);
					// Runs after the insert, using the id_poz just assigned to the new line.
					zmm.setmagazynDOK_(user, g, idurzadzenia, TablDST, ZwrotId, id_poz);
				}
				else
				{
					pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
					// Order matters here: zmm.setmagazynDOKwyc_ runs while the line still holds
					// its old quantity, before the update below.
					zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablDST, ZwrotId, id_poz);
					string komenda5 = "";
					// Both quantity columns are overwritten with the new value, not increased.
					komenda5 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1} from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz, zmr.ReplaceAmrykany(TablDST), zmr.ReplaceAmrykany(Ilosc.Replace(",", ".")));
					resulta = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda5);
					// Runs after the update and is given the new Ilosc for the same line.
					zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablDST, ZwrotId, id_poz, Ilosc);
				}
				// "wykonano" is reported as "mk_Dodaj_dost_pozycje:" plus the normalised document
				// id.
				if (resulta.Equals("wykonano"))
				{
					resulta = "mk_Dodaj_dost_pozycje:" + ZwrotId;
				}
				if (resulta.Equals(""))
				{
					resulta = "!pusta!";
				}
				return resulta;
			}
			catch (Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_dost_pozycje:" + ex.ToString());
				return "Błąd";
			}
		}
		/// <summary>
		/// Returns the DDOUT_ID of a delivery header in table TablDST that matches warehouse name
		/// Magazyn, production group GrupaProd and contractor short name kon_naz_skrot. It reuses
		/// today's matching header when one exists and otherwise inserts a new header and returns
		/// its id. Sklep is not read by this code.
		/// </summary>
		[WebMethod]
		public string mk_Dodaj_dost(string user, string g, string idurzadzenia, string TablDST, string kon_naz_skrot, string Magazyn, string Sklep, string GrupaProd)
		{
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_dost")) { return "Błąd"; }
			try
			{
				pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + kon_naz_skrot);
				pb1.dologuIU(user, g, idurzadzenia, Magazyn);
				string swys_string = "";
				string nwys_string = "";
				string magsym = "B";
				string nwys = "";
				// As written magsym is "B" and nwys is empty, so swys_string is "B" and the filter
				// below keeps headers whose numer_dok_wis starts with "B".
				if (magsym.Equals("")) { swys_string = "Z"; } else { swys_string = "B"; }
				// An empty or "0" nwys filters on the first character only; any other value would
				// require numer_dok_wis to equal the prefix plus nwys exactly.
				if (nwys.Equals("") || nwys.Equals("0")) { nwys_string = " and substring(numer_dok_wis,1,1) = '" + swys_string + "'"; }
				else
				{
					swys_string += nwys;
					nwys_string = " and numer_dok_wis = '" + swys_string + "'";
				}
				string komenda1 = "";
				// Each name is resolved to its id with a subquery wrapped in isnull(...,0), so an
				// unknown name compares against 0 rather than failing. Doubling ']' keeps a
				// bracket inside TablDST from ending the bracketed table name.
				komenda1 = string.Format(@"SELECT top 1 DDOUT_ID FROM [{0}] as d 
						where magazyn_id= isnull((select top 1 mag_id from s_magazyny where nazwa='{1}'),0) 
						and   id_grprod = isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{2}'), 0)
						and   konh_id = isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{3}'),0)
						{5}
						and {4}
						", TablDST.Replace("]", "]]"), zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(GrupaProd), zmr.ReplaceAmrykany(kon_naz_skrot),
						zmr.Dat(user, g, idurzadzenia, DateTime.Today, "D.ddout_data_wyst", DateTime.Today), nwys_string);

				string[] queryColumns1 = { "DDOUT_ID" };
				// The date condition inserted as {4} comes from zmr.Dat, built for column
				// D.ddout_data_wyst and DateTime.Today.
				string[] reso1 = pb1.SQL_Select(user, g, idurzadzenia, komenda1, queryColumns1);
				try
				{
					pb1.dologuIU(user, g, idurzadzenia, "jest już dokument:" + reso1[0]);
					// A non-empty id means a matching header already exists and is reused. An
					// empty value or an exception on the index falls through to creating a new
					// header.
					if (!reso1[0].Equals("")) { return reso1[0]; }
				}
				catch (Exception ex) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString()); }
				pb1.dologuIU(user, g, idurzadzenia, "dodaje dokument");
				string queryString = "";
				// Document number = (highest num_ndok this year for the same warehouse with smz_id
				// 0, or 0) + 1, then "/month/year" and zmr.Magazyn2's text. With a highest value
				// of 41 in March this gives "42/3/<year>..." and num_ndok 42. Other fixed values
				// are STATUS_ID '1', rodzdok 29, FAKOUT_WYST set to user, and numer_dok_wis set to
				// swys_string.
				queryString = string.Format(@"
								Insert into [{3}](DDOUT_DATA_WYST,DDOUT_DATA_SPRZ,KONH_ID,STATUS_ID,MAGAZYN_ID,DDOUT_NUMER,num_ndok,FAKOUT_WYST,rodzdok,numer_dok_wis,id_grprod) 
								Values(
								getdate()
								,getdate()
								,isnull((Select top 1 KONH_ID from [KONTRAHENCI] WHERE KONH_NAZ_SKROT = '{0}'),0)
								,'{5}'
								,isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0)
								,CONVERT(varchar(30),(isnull((select max(num_ndok) from [{3}] where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and smz_id=0),0)+1)) +'/'+'{1}'+'/'+'{2}'+'{4}'
								,isnull((select max(num_ndok) from [{3}] where year(ddout_data_wyst)={2} and magazyn_id=isnull((select top 1 mag_id from s_magazyny where nazwa='{7}'),0) and  smz_id=0),0)+1
								,'{8}'
								,29
								,'{9}'
								,isnull((select top 1 id_grprod from s_grupy_produkcyjne where Grupa_w_Zam = '{10}'), 0)
								)", zmr.ReplaceAmrykany(kon_naz_skrot), DateTime.Now.Month.ToString(), DateTime.Now.Year.ToString(), TablDST.Replace("]", "]]"),
								 zmr.ReplaceAmrykany(zmr.Magazyn2(Magazyn)), "1", "", zmr.ReplaceAmrykany(Magazyn), zmr.ReplaceAmrykany(user), swys_string, zmr.ReplaceAmrykany(GrupaProd));
				string resulta = pb1.WykonajIIN_pusta(user, g, idurzadzenia, queryString);
				if (resulta.Equals("wykonano"))
				{
					// Reuses the lookup's filters so that the row just inserted matches.
					// Descending DDOUT_ID order then returns the newest matching header.
					string komenda2 = komenda1 + " order by DDOUT_ID desc";
					string[] queryColumns2 = { "DDOUT_ID" };
					string[] reso = pb1.SQL_Select(user, g, idurzadzenia, komenda2, queryColumns2);
					// An empty id becomes "!pusta!". A failed read after a successful insert is
					// logged and reported as "Błąd".
					try { string rr = reso[0]; pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_dost:" + rr); if (rr.Equals("")) { rr = "!pusta!"; } return rr; }
					catch (Exception ex) { pb1.dologuBłądIU(user, g, idurzadzenia, "Bład odczytu numeru dodanego dokumentu (1029a):" + ex.ToString()); return "Błąd"; }
				}
				// When the insert does not report "wykonano", its own result text is returned,
				// with empty mapped to "!pusta!".
				if (resulta.Equals("")) { resulta = "!pusta!"; }
				return resulta;
			}
			catch (Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:emk_Dodaj_dost:" + ex.ToString());
				return "Błąd";
			}
		}
		/// <summary>
		/// Resolves a product by its code and forwards to mk_Dodaj_zwr_pozycje_pid. The token check
		/// runs only inside wew_mk_Dodaj_zwr_pozycje_pid, after this lookup has already queried
		/// PRODUKTY.
		/// </summary>
		[WebMethod]
		public string mk_Dodaj_zwr_pozycje_pkod(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_kod, string Ilosc, string Opis, string NazwaZadania)
		{
			Ilosc = Ilosc.Replace(",", ".");
			pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_pkod:prod_kod:" + prod_kod);
			string pid = "0";
			// Products with an empty prod_kod or with DOZAM equal to 0 are never matched.
			string komenda = string.Format(@"
					select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_kod='{0}' AND DOZAM<>0", zmr.ReplaceAmrykany(prod_kod));
			string[] queryColumns = { "prod_id" };
			string[] reso = pb1.SQL_Select(user, g, idurzadzenia, komenda, queryColumns);
			try { pb1.dologuIU(user, g, idurzadzenia, "pid:" + reso[0]); pid = reso[0]; } catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid"); }
			// No match, or an unreadable result, returns "Brak ASORTYMENTU :" followed by the code
			// instead of "Błąd".
			if (pid.Equals("0") || pid.Equals("")) { return "Brak ASORTYMENTU :" + prod_kod; }
			string rez = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
			if (rez.Equals("")) { rez = "!pusta!"; }
			return rez;
		}
		/// <summary>
		/// Same as the code-based variant but matches prod_naz_skrot, still skipping products with
		/// an empty prod_kod; DOZAM is not checked here.
		/// </summary>
		[WebMethod]
		public string mk_Dodaj_zwr_pozycje(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string prod_skrot, string Ilosc, string Opis, string NazwaZadania)
		{
			Ilosc = Ilosc.Replace(",", ".");
			pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_pozycje_prod_skrot:prod_skrot:" + prod_skrot);
			string pid = "0";
			string komenda = string.Format(@"
					select top 1 prod_id from PRODUKTY where prod_kod<>'' and prod_naz_skrot='{0}'", zmr.ReplaceAmrykany(prod_skrot));
			string[] queryColumns = { "prod_id" };
			string[] reso = pb1.SQL_Select(user, g, idurzadzenia, komenda, queryColumns);
			try { pb1.dologuIU(user, g, idurzadzenia, "pid:" + reso[0]); pid = reso[0]; } catch { pid = "0"; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu pid"); }
			if (pid.Equals("0") || pid.Equals("")) { return "Brak ASORTYMENTU :" + prod_skrot; }
			// An empty answer from the forwarded call is mapped to "!pusta!" here as well.
			string rez = mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
			if (rez.Equals("")) { rez = "!pusta!"; }
			return rez;
		}
		/// <summary>
		/// Exposed wrapper around wew_mk_Dodaj_zwr_pozycje_pid that only maps an empty result to
		/// "!pusta!".
		/// </summary>
		[WebMethod]
		public string mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
		{
			Ilosc = Ilosc.Replace(",", ".");
			string rez = wew_mk_Dodaj_zwr_pozycje_pid(user, g, idurzadzenia, TablDST, TablZWR, ZwrotId, pid, Ilosc, Opis, NazwaZadania);
			if (rez.Equals("")) { rez = "!pusta!"; }
			return rez;
		}
		/// <summary>
		/// Adds or corrects one product line on return document ZwrotId in table [TablZWR]_zawart.
		/// NazwaZadania decides which quantity column receives Ilosc. A new line copies its prices
		/// from the contractor's latest line for the same product in [TablDST]_zawart. It is public
		/// but has no [WebMethod], so it is only reachable through the methods above.
		/// </summary>
		public string wew_mk_Dodaj_zwr_pozycje_pid(string user, string g, string idurzadzenia, string TablDST, string TablZWR, string ZwrotId, string pid, string Ilosc, string Opis, string NazwaZadania)
		{
			Ilosc = Ilosc.Replace(",", ".");
			if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid")) { return "Błąd"; }
			try
			{
				pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ZWROT_ID):" + ZwrotId);
				pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(pid):" + pid);
				pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(ILOSC):" + Ilosc);
				pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(Opis):" + Opis);
				pb1.dologuIU(user, g, idurzadzenia, "wew_mk_Dodaj_zwr_pozycje_pid(NazwaZadania):" + NazwaZadania);
				// A pid that zmr.varlong reads as 0 is rejected, and that check covers empty text
				// too.
				if (zmr.varlong(pid) == 0) { pb1.dologuIU(user, g, idurzadzenia, "Brak pid:" + pid); return "Błąd"; }
				ZwrotId = long.Parse(ZwrotId).ToString();
				if (!CzyNazwa(TablZWR)) { return "Błąd"; }
				int konh_id = 0;
				// The contractor of the return document is needed later to find its previous
				// prices; a missing row leaves konh_id at 0.
				string komenda6 = string.Format(@"SELECT top 1 konh_id FROM [{0}] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " ", zmr.ReplaceAmrykany(TablZWR));
				string[] queryColumns6 = { "konh_id" };
				string[] resa6 = pb1.SQL_Select(user, g, idurzadzenia, komenda6, queryColumns6);
				try { pb1.dologuIU(user, g, idurzadzenia, "konh_id:" + resa6[0]); konh_id = zmr.varlong(resa6[0]); } catch { konh_id = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu konh_id"); }

				int id_poz = 0;
				string komenda = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and Prod_id = " + zmr.ReplaceAmrykany(pid) + " order by id_poz desc", zmr.ReplaceAmrykany(TablZWR));
				string[] queryColumns = { "id_poz" };
				string[] resa = pb1.SQL_Select(user, g, idurzadzenia, komenda, queryColumns);
				try { pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + resa[0]); id_poz = zmr.varlong(resa[0]); } catch { id_poz = 0; pb1.dologuIU(user, g, idurzadzenia, "Bład odczytu id_poz"); }
				string Zddout_ilosc_inwe = "";
				string Zddout_ilosc_braki = "";
				string Zddout_ilosc_wybraki = "";
				string Zddout_ilosc_zwrot = "";
				// Exactly one of the four quantity strings receives Ilosc, so the sum below equals
				// that quantity. The "NADWYŻKI" cases store it as negative braki, and any
				// NazwaZadania not listed counts as a plain return.
				switch (NazwaZadania)
				{
					case "DEGUSTACJE":
					case "DEGUSTACJE NA GRUPY":
						Zddout_ilosc_inwe = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
						break;
					case "ZWROT JAKOŚCIOWY WYBRAKÓW":
					case "ZWROT JAKOŚCIOWY WYBRAKÓW NA GRUPY":
						Zddout_ilosc_wybraki = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
						break;
					case "BN":
						Zddout_ilosc_braki = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
						break;
					case "NADWYŻKI W DOSTAWIE":
					case "NADWYŻKI W DOSTAWIE NA GRUPY":
						Zddout_ilosc_braki = "-" + zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
						break;
					case "BRAKI W DOSTAWIE":
					case "BRAKI W DOSTAWIE NA GRUPY":
						Zddout_ilosc_braki = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
						break;
					default:
						Zddout_ilosc_zwrot = zmr.ReplaceAmrykany(Ilosc).Replace(",", ".");
						break;
				}
				// Unset quantities become "0" so each one is a valid SQL literal and can be
				// summed.
				if (Zddout_ilosc_inwe.Equals("")) { Zddout_ilosc_inwe = "0"; }
				if (Zddout_ilosc_braki.Equals("")) { Zddout_ilosc_braki = "0"; }
				if (Zddout_ilosc_wybraki.Equals("")) { Zddout_ilosc_wybraki = "0"; }
				if (Zddout_ilosc_zwrot.Equals("")) { Zddout_ilosc_zwrot = "0"; }
				// Total of all four parts, as read by zmr.vardecimal. With Ilosc "3" and "NADWYŻKI
				// W DOSTAWIE", braki is "-3", the rest are "0", and Zddout_ilosc is "-3".
				string Zddout_ilosc = (zmr.vardecimal(Zddout_ilosc_zwrot) + zmr.vardecimal(Zddout_ilosc_braki) + zmr.vardecimal(Zddout_ilosc_wybraki) + zmr.vardecimal(Zddout_ilosc_inwe)).ToString().Replace(",", ".");

				string resulta = "";
				if (id_poz == 0)
				{
					pb1.dologuIU(user, g, idurzadzenia, "Dodaję nową pozycję");
					// New line number is the document's highest id_poz plus one, or 1 for an empty
					// document.
					komenda = string.Format(@"SELECT top 1 id_poz FROM [{0}_zawart] where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " order by id_poz desc", zmr.ReplaceAmrykany(TablZWR));
					string[] queryColumns1 = { "id_poz" };
					string[] reso = pb1.SQL_Select(user, g, idurzadzenia, komenda, queryColumns1);
					id_poz = 0;
					try { pb1.dologuIU(user, g, idurzadzenia, "max_id_poz:" + reso[0]); id_poz = zmr.varlong(reso[0]); } catch { id_poz = 0; }
					id_poz = id_poz + 1;
					string cena = "0";
					pb1.dologuIU(user, g, idurzadzenia, "id_poz:" + id_poz.ToString());
					// The delivery table name goes inside brackets in the price subqueries, so ']'
					// is doubled there.
					string TablDST_producenta = TablDST.Replace("]", "]]");

					// Each subquery takes one price field from the latest delivery line (highest
					// ddout_id, then id_poz) for this contractor and product. isnull turns "no
					// earlier delivery" into 0.
					string kw_zwr_ZDDOUT_CENA_n_BEZR = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_n_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_ZDDOUT_CENA_B_BEZR = string.Format(@"isnull((SELECT top 1 ZDDOUT_CENA_B_BEZR  FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_RABAT_CEN = string.Format(@"isnull((SELECT top 1 RABAT_CEN           FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_zddout_vat = string.Format(@"isnull((SELECT top 1 zddout_vat          FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_zddout_cena_n = string.Format(@"isnull((SELECT top 1 zddout_cena_n       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_zddout_cena_b = string.Format(@"isnull((SELECT top 1 zddout_cena_b       FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_zddout_cena_n2 = string.Format(@"isnull((SELECT top 1 zddout_cena_n2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);
					string kw_zwr_zddout_cena_b2 = string.Format(@"isnull((SELECT top 1 zddout_cena_b2      FROM [{0}_zawart] as tz inner join [{0}] as t on tz.ddout_id=t.ddout_id where t.konh_id={1} and tz.prod_id={2} order by t.ddout_id desc,id_poz desc),0)", TablDST_producenta, konh_id, pid);

					string komenda_ = "";
					pb1.dologuIU(user, g, idurzadzenia, "k_zwr");
					// The price subqueries are placed as expressions, so the database evaluates
					// them during the insert. Zddout_ilosc and ilosc_na_magazyn both get the
					// signed total. Opis is the only value placed inside quotes.
					komenda_ = string.Format(@"Insert into [{8}_ZAWART](DDOUT_ID,PROD_ID,CENAMAG,Zddout_ilosc,Zddout_ilosc_braki,ilosc_na_magazyn,zid_parti,id_poz
							,ZDDOUT_CENA_n_BEZR ,ZDDOUT_CENA_B_BEZR ,RABAT_CEN,zddout_vat,zddout_cena_n,zddout_cena_b,zddout_cena_n2,zddout_cena_b2,ZDDOUT_ILOSC_WYBRAKI,zOpisWybr,Zddout_ilosc_degustacje)
					Values({0},{1},{2},{3},{4},{5},{6},{9}
							,{10},{11},{12},{13},{14},{15},{16},{17},{18},'{19}',{20}
							)", zmr.ReplaceAmrykany(ZwrotId), zmr.ReplaceAmrykany(pid), zmr.ReplaceAmrykany(cena.Replace(",", ".")),
					Zddout_ilosc, Zddout_ilosc_braki, Zddout_ilosc, "0", "", zmr.ReplaceAmrykany(TablZWR), id_poz
					, kw_zwr_ZDDOUT_CENA_n_BEZR, kw_zwr_ZDDOUT_CENA_B_BEZR, kw_zwr_RABAT_CEN, kw_zwr_zddout_vat, kw_zwr_zddout_cena_n, kw_zwr_zddout_cena_b, kw_zwr_zddout_cena_n2, kw_zwr_zddout_cena_b2, Zddout_ilosc_wybraki, zmr.ReplaceAmrykany(Opis), Zddout_ilosc_inwe);
					pb1.dologuIU(user, g, idurzadzenia, "1komenda" + komenda_);
					resulta = pb1.WykonajIIN(user, g, idurzadzenia, komenda_);
					// Runs for the new line after the insert, mirroring the delivery operation.
					zmm.setmagazynDOK_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz);
				}
				else
				{
					pb1.dologuIU(user, g, idurzadzenia, "Poprawiam pozycję id_poz:" + id_poz);
					// Runs before the line is changed, so it still sees the old quantities.
					zmm.setmagazynDOKwyc_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz);
					// Overwrites every quantity column and the description from this call, so
					// parts set by an earlier call with another NazwaZadania return to "0".
					string komenda_poprawa1 = string.Format(@"update t set Zddout_ilosc={1},ilosc_na_magazyn={1},Zddout_ilosc_BRAKI={2},Zddout_ilosc_wyBRAKI={3},zOpisWybr='{4}',Zddout_ilosc_degustacje={5} from {0}_ZAWART as t where ddout_id=" + zmr.ReplaceAmrykany(ZwrotId) + " and id_poz=" + id_poz
					, zmr.ReplaceAmrykany(TablZWR), Zddout_ilosc, Zddout_ilosc_braki, Zddout_ilosc_wybraki, zmr.ReplaceAmrykany(Opis), Zddout_ilosc_inwe);
					resulta = pb1.WykonajUPD_pusta(user, g, idurzadzenia, komenda_poprawa1);
					// Receives Ilosc as passed in, after the update has been applied.
					zmm.setmagazynDOK_ilosc_(user, g, idurzadzenia, TablZWR, ZwrotId, id_poz, Ilosc);
				}
				if (resulta.Equals("wykonano"))
				{
					// zmm.Licznag_ runs on the whole return document only after a reported
					// "wykonano", and runs after both insert and update.
					zmm.Licznag_(user, g, idurzadzenia, TablZWR, ZwrotId);
					resulta = "mk_Dodaj_zwr_pozycje:" + ZwrotId;
				}
				if (resulta.Equals(""))
				{
					resulta = "!pusta!";
				}
				return resulta;
			}
			catch (Exception ex)
			{
				pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zwr_pozycje:" + ex.ToString());
				return "Błąd";
			}
		}
	}
}
