/*
 * Lists the supported UI cultures, picks a default from the installed one, and looks up resource
 * strings for a given culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;

namespace FTP.Managers
{
  public static class LocalizationManager
  {
    public static List<CultureInfo> AvailableCultures {
      get {
        return new List<CultureInfo> { new CultureInfo("en-US"), new CultureInfo("fr-FR"), new CultureInfo("de-DE") }.OrderBy(o => o.NativeName).ToList();
      }
    }

    public static CultureInfo DefaultUICulture {
      get {
        // Contains compares cultures by name, so an installed en-GB does not match en-US. It then
        // falls through to the first entry, German, whose native name Deutsch sorts ahead of
        // English and français.
        if (AvailableCultures.Contains(CultureInfo.InstalledUICulture)) {
          return CultureInfo.InstalledUICulture;
        } else {
          return AvailableCultures[0];
        }
      }
    }

    public static CultureInfo CurrentUICulture {
      get { return Thread.CurrentThread.CurrentUICulture; }
      set { Thread.CurrentThread.CurrentUICulture = value; }
    }

    public static string GetString(string key, CultureInfo culture) {
      return new ResourceManager("FTP.Resources.Local.Strings", typeof(Resources.Local.Strings).Assembly).GetString(key, culture);
    }
  }
}
