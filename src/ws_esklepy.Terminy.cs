/*
 * Checks, for a web-service caller, whether an order, inventory or return may be entered for a
 * given day, and answers with a status string instead of throwing. Every web method first
 * validates the caller's token through pb1 and writes its inputs and steps to pb1's log.
 * mk_Dodaj_zam_weryfikacja_daty parses the day and looks up the product group's type through zms.
 * It then applies hour-based cut-offs that depend on Saturday and on that type, but only for two
 * NIP values. The three mk_czy_moge_wpr_* methods pass a setup key and a label to
 * wew_mk_czy_moge_wpr. That method compares the current time with the store's closing time minus a
 * configured lead time.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
namespace solmevel
{
  /// <summary>
  /// Web Service Description
  /// </summary>
  [WebService(Namespace = "http://tempuri.org/")]
  [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
  [System.ComponentModel.ToolboxItem(false)]
  public partial class ws_esklepy : System.Web.Services.WebService
  {
    /// <summary>
    /// Shared by every method here for token checks, logging and the NIP that gates the cut-off
    /// rules; it is created with each service instance.
    /// </summary>
    Polaczenie_Baza pb1 = new Polaczenie_Baza("mainsub", "SQL_Authentication", "esklepy");
    Proste zmr = new Proste();
    getID zmi = new getID();
    ws_sys_procs zms = new ws_sys_procs();
    ws_emag_procs zmm = new ws_emag_procs();

    /// <summary>
    /// Worked example for a non-Saturday, non-bakery order: at 16:30, a day two days ahead is
    /// neither before today+2 nor past 17:00, so it returns OK. At 17:05 the same request returns
    /// message 6.
    /// </summary>
    [WebMethod]
    public string mk_Dodaj_zam_weryfikacja_daty(string user, string g, string idurzadzenia, string dzienYYYYMMDD, string odbiorca, string trybppd, string kurs, string grupaPr) 
    { try
        { if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty"))
          { return "mk_Dodaj_zam_weryfikacja_daty-Błąd(1):"; }
          pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty");
          pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:odbiorca:" + odbiorca);
          pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:kurs:" + kurs);
          pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:dzienYYYYMMDD:" + dzienYYYYMMDD);
          pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty:trybppd:" + trybppd);
          DateTime data1;
          try
          { data1 = zmr.ToDateTimeYYYYMMDD(dzienYYYYMMDD);
            pb1.dologuIU(user, g, idurzadzenia, "data:" + data1.ToString());
          }
          catch (Exception ex)
          {
            // Only a parse failure of the day returns from here. Any other exception reaches the
            // outer catch and comes back as Błąd(2).
            return "mk_Dodaj_zam_weryfikacja_daty-Błąd odczytu daty:" + dzienYYYYMMDD + ":" + ex.ToString();
          }

          string typplppd;
          // The group name passes through ReplaceAmrykany before the lookup. An empty result
          // becomes "0", so it can never equal "10" and falls into the two-day rule.
          typplppd = zms.SYS_GrProdID(user, g, idurzadzenia, zmr.ReplaceAmrykany(grupaPr));
          if (typplppd.Equals("")) { typplppd = "0"; }

          // The date rules below run only when pb1.NIP equals one of these two values. Any other
          // NIP gets the OK string without any date check.
          if (pb1.NIP.Equals("9441860268") || pb1.NIP.Equals("9442182089"))
          {
            pb1.dologuIU(user, g, idurzadzenia, "Godzina:" + DateTime.Now.Hour);
            if (zmr.dzieńTyg(data1).Equals("so")) // jeżeli sobota to:
            {
              pb1.dologuIU(user, g, idurzadzenia, "Sprawdzam:Jest sobota");
              pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + data1.ToString() + "<?>" + DateTime.Today.Date.AddDays(2).ToString());
              // Today and the offsets are midnight values, so a Saturday must be at least
              // tomorrow. Anything earlier is refused with code 1.
              if (data1 < DateTime.Today.Date.AddDays(1))
              { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.1.Zakaz wprowadzania zamówień na dzień:" + data1.ToString());
                return "1.Zakaz wprowadzania zamówień na dzień:" + data1.ToString();
              }
              // DateTime.Now.Hour >= 10 refuses tomorrow's Saturday from 10:00:00 on. At 9:59 the
              // request still passes.
              if (data1 == DateTime.Today.Date.AddDays(1) && DateTime.Now.Hour >= 10)
              { pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.2.Zakaz wprowadzania zamówień na dzień:" +data1.ToString() + ", po 10.");
                return "2.Zakaz wprowadzania zamówień na dzień:"+ data1.ToString() + ", po 10.";
              }
              pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
              return "mk_Dodaj_zam_weryfikacja_daty-OK";
            }
            else
            {
              pb1.dologuIU(user, g, idurzadzenia, "jest nie sobota");
              // Group type "10" needs only one day of lead time with a 12:00 cut-off. Every other
              // type needs two days with a 17:00 cut-off.
              if (typplppd.Equals("10")) // piekarnia
              { pb1.dologuIU(user, g, idurzadzenia, "piekarnia");
                pb1.dologuIU(user, g, idurzadzenia, "Dzień:" + data1.ToString() + "<?>" + DateTime.Today.Date.AddDays(1).ToString());
                if (data1 < DateTime.Today.Date.AddDays(1))
                {
                  pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.3.Zakaz wprowadzania zamówień na dzień:" + data1.ToString());
                  return "3.Zakaz wprowadzania zamówień na dzień:" + data1.ToString();
                }
                if (data1 == DateTime.Today.Date.AddDays(1) && DateTime.Now.Hour >= 12)
                {
                  pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.4.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 12.");
                  return "4.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 12.";
                }
              }
              else // nie piekarnia 
              {
                pb1.dologuIU(user, g, idurzadzenia, "nie piekarnia");
                pb1.dologuIU(user, g, idurzadzenia, "Dzień:"+data1.ToString()+"<?>"+DateTime.Today.Date.AddDays(2).ToString());
                // Example: today is Monday, so today+2 is Wednesday. A Tuesday date is refused
                // with code 5, whatever the hour.
                if (data1 < DateTime.Today.Date.AddDays(2))
                {
                  pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.5.Zakaz wprowadzania zamówień na dzień:" + data1.ToString());
                  return "5.Zakaz wprowadzania zamówień na dzień:" + data1.ToString();
                }
                if (data1 == DateTime.Today.Date.AddDays(2) && DateTime.Now.Hour >= 17)
                {
                  pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty.6.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 17.");
                  return "6.Zakaz wprowadzania zamówień na dzień:" + data1.ToString() + ", po 17.";
                }
              }
              // Reached when the non-Saturday branch that applied refused nothing.
              pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
              return "mk_Dodaj_zam_weryfikacja_daty-OK";
            }
          }
          else pb1.dologuIU(user, g, idurzadzenia, "mk_Dodaj_zam_weryfikacja_daty-OK");
              return "mk_Dodaj_zam_weryfikacja_daty-OK";
        }
      catch (Exception ex)
        { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_Dodaj_zam_weryfikacja_daty:" + ex.ToString());
          // Callers tell outcomes apart by the returned text. Success is exactly the "-OK" string,
          // and refusals start with the codes 1 to 6.
          return "mk_Dodaj_zam_weryfikacja_daty-Błąd(2):" + ex.ToString(); }
    }
    /// <summary>
    /// Orders read their lead time from setup key psp987. Inventory uses psp1028 and returns use
    /// psp1029, and the label only appears in the refusal message.
    /// </summary>
    [WebMethod]
    public string mk_czy_moge_wpr_zam(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
    { return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp987", "zamówienie"); }

    [WebMethod]
    public string mk_czy_moge_wpr_inw(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
    { return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1028", "inwentaryzację"); }
    [WebMethod]
    public string mk_czy_moge_wpr_zwr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD)
    { return wew_mk_czy_moge_wpr(user, g, idurzadzenia, sklep_skrot, grupaPr, dzienYYYYMMDD, "psp1029","zwroty"); }


    /// <summary>
    /// Returns "ok" when entry is allowed, a "from hour" message when it is too early, and "Błąd"
    /// on a token or runtime failure.
    /// </summary>
    public string wew_mk_czy_moge_wpr(string user, string g, string idurzadzenia, string sklep_skrot, string grupaPr, string dzienYYYYMMDD, string zmienna, string nazwa) 
      {
       try
       { if (!pb1.IsTokenOkIU(user, g, idurzadzenia, "mk_czy_moge_wpr"))
             return "Błąd";
          DateTime Data026;
          pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzienYYYYMMDD:" + dzienYYYYMMDD);
          // An empty day string means today.
          if (dzienYYYYMMDD.Equals("")) { Data026 = DateTime.Today.Date; }
          else { Data026 = zmr.ToDateTimeMMDDYYYY(dzienYYYYMMDD, '/', ':', ','); }
          pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:dzień:" + Data026);
          // sprawdzanie daty otwarcia -------------------------------
          String strDataZam;
          // An empty closing time allows entry at once.
          strDataZam = zms.SYS_OTWARTEDO(user, g, idurzadzenia, Data026, sklep_skrot); 
          // na wszelki wypadek, Gdy nie ma wpisanej daty zamknięcia
          if (strDataZam.Equals(""))
          {return "ok"; }

          // sprawdzanie możliwości wprowadzania --------------------
          String datawedlugprogramu;
          datawedlugprogramu = zms.SYS_Setup_Progr_READ_bezzm(user, g, idurzadzenia, zmienna).ToString().Trim();
          pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:" + zmienna + ":" + datawedlugprogramu);
          // An empty lead-time setting also allows entry, so the window is never enforced without
          // it.
          if (datawedlugprogramu.Equals("")) { return "ok"; }
          // The closing moment used as the reference point is derived from DateTime.Now and the
          // stored closing value.
          DateTime dzisDataZam = zmr.str2time(DateTime.Now, strDataZam);
          pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:zamknięcie:" + dzisDataZam);

          // The setting is "H" or "H:M". Example: closing 18:00 with "2:30" gives 15:30, so at
          // 15:10 the caller is told entry opens at 15:30. Parts after the second one are ignored.
          string[] tab = datawedlugprogramu.Split(new[] { ":" }, StringSplitOptions.None);
          int godz;
          godz = zmr.varlong(tab[0]);
          DateTime dzis2;
          if (tab.Count() > 1)
          {
            int minu;
            minu = zmr.varlong(tab[1]);
            dzis2 = dzisDataZam.AddHours(-godz).AddMinutes(-minu);
          }
          else
          {
            dzis2 = dzisDataZam.AddHours(-godz);
          }

          pb1.dologuIU(user, g, idurzadzenia, "mk_czy_moge_wpr:kiedy:" + dzis2);
          // This sets an earliest time rather than a deadline: entry opens once the lead time
          // before closing is reached.
          if (DateTime.Now >= dzis2)
          {
            return "ok";
          }
          else
          { return nazwa+" można wprowadzać od godziny:" + dzis2.Hour + ":" + dzis2.Minute; }
        }
        catch (Exception ex)
        { pb1.dologuBłądIU(user, g, idurzadzenia, "Błąd:mk_czy_moge_wpr:" + ex.ToString());
          // The full exception text goes both to the error log and back to the caller.
          return "Błąd:" + ex.ToString(); }
    }
  }
}
