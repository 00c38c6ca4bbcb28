/*
 * Reads startup options once, in the static constructor, from an INI file into read-only fields.
 * Each section is read only if it exists, so a missing section leaves its fields at null or false.
 * Each entry under "File details" is appended to UILib.FilesInfo as a key/value pair.
 */
using System;
using System.Runtime.CompilerServices;
using CAMLib;
using Flux;

namespace CUILib;

public static class Experimental
{
  static Experimental()
  {
    IniFile ini = new(Lib.EXperimentalIniPath);

    if (ini.SetSection("Settings"))
    {
      PraxisLink = ini.GetS("PraxisLink");
      IsSingleBorderActive = ini.GetB("IsSingleBorderActive");
      IsTestMode = ini.GetB(nameof(IsTestMode));
      ShowPLCServiceMsgs = ini.GetB(nameof(ShowPLCServiceMsgs));
      IsTraceGathererActive = ini.GetB(nameof(IsTraceGathererActive));
    }

    if (ini.SetSection("File details"))
    {
      ini.GetSection("File details").ForEach(x => UILib.FilesInfo.Add(new Tuple<string, string>(x.Key, x.Value)));
    }

    if (ini.SetSection("Basic"))
      LicenseServer = ini.GetS("LicenseServer");
  }

  public static readonly string PraxisLink;

  public static readonly bool IsTestMode;

  public static readonly bool IsSingleBorderActive;
  public static readonly string LicenseServer;
  public static readonly bool ShowPLCServiceMsgs;
  public static readonly bool IsTraceGathererActive;
}
