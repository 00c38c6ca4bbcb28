/*
 * Serves the program list from a repository loaded at run time from PMonitor.dll in the
 * Settings.PraxisLink folder, and falls back to a local program-folder source where the repository
 * gives no answer. PraxisPrograms keeps a case-insensitive map from each local file back to the
 * repository URL it came from. GetFileDetails and Open fill that map, and Checkout, Checkin,
 * ReportProgress and SaveFX use it to turn local paths back into URLs. PX creates the repository
 * once, on the first Repo access, and turns its change events into UI refreshes.
 */
using CAMLib;
using Flux;
using Flux.API;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace CUILib
{
   public class PraxisPrograms : IProgramSrc
   {
      readonly FileSystemSrc mFS = new(FileSystemSrc.EPgmType.Program);
      /// <summary>
      /// Maps a local file path to its repository URL. Only GetFileDetails and Open add entries,
      /// and paths that differ only in case share one entry.
      /// </summary>
      Dictionary<string, string> mPathToUrl = new(StringComparer.OrdinalIgnoreCase);

      public bool Checkout(string pathOrUrl, ECheckoutReason reason) => Exec("DoCheckout", Url(pathOrUrl), reason.ToString());

      public void Checkin(string pathOrUrl) => PX.Repo.Checkin(Url(pathOrUrl), null);

      public void Delete(string pathOrUrl) => Checkin(pathOrUrl);

      public IEnumerable<string> Enumerate()
      {
         try
         {
            // Lists the programs for this machine. If the repository is missing or throws, the
            // result is a single blank entry rather than an exception.
            var x = PX.Repo.EnumFiles(@"CutPrograms?MC=" + Lib.MachineID);
            return x;
         }
         catch (Exception)
         {
            return new[] { "" };
         }
      }

      public PgmInfo GetFileDetails(string pathOrUrl)
      {
         try
         {
            // The repository answers with the path of an INI file describing the program. A null
            // answer becomes an empty name, which sends the call to the local source below.
            var fn = Query<object>("GetFileInfo", pathOrUrl)?.ToString() ?? "";
            if (fn.Length > 0 && File.Exists(fn))
            {
               var ini = new IniFile(fn, "Basic");
               // The base details come from the local copy named by pxFilePath. The INI values
               // then overwrite the name, quantities, date, material, run time and sheet size.
               var info = mFS.GetFileDetails(ini.GetS("pxFilePath"));

               info.Name = ini.GetS("pxFileName");
               if (File.Exists(info.Filepath))
               {
                  // Recorded only for an existing local file, so a later save or checkout of that
                  // path goes back to the same URL.
                  mPathToUrl[info.Filepath] = pathOrUrl;
               }

               info.QtyTotal = ini.GetN("pxQtyTotal");
               info.QtyDone = ini.GetN("pxQtyDone");
               // A missing or unparsable pxModified value throws here, and the catch turns that
               // into a PgmInfo named ExceptionThrown.
               info.LastWriteTime = DateTime.Parse(ini.GetS("pxModified"));
               info.RawMaterial = ini.GetS("pxRawMaterial");
               info.RunTime = ini.GetN("pxRunTime");
               info.SheetSize = new Size2(ini.GetS("pxSheetSize"));

               return info;
            }

            return mFS.GetFileDetails(pathOrUrl);
         }
         catch (Exception)
         {
            return new PgmInfo { Name = "ExceptionThrown" };
         }
      }

      public void Init()
      {

      }

      public Stream Open(string pathOrUrl)
      {
         if (pathOrUrl.IsBlank()) return null;
         if (mPathToUrl.TryGetValue(pathOrUrl, out string url)) pathOrUrl = url;
         var s = PX.Repo.Open(pathOrUrl, FileAccess.Read);
         if (s != null)
         {
            // The stream's file name is remembered, so SaveFX later checks a layout with that
            // filename in to this URL.
            if (s is FileStream fs) mPathToUrl[fs.Name] = pathOrUrl;
            return s;
         }
         else return mFS.Open(pathOrUrl);
      }

      public IEnumerable<string> Search(string searchString) => PX.Repo.EnumFiles(@"CutPrograms?MC=" + Lib.MachineID + "&term=" + searchString);

      public IEnumerable<string> Sort(IEnumerable<string> pathsorUrls, ESortBy sort) => pathsorUrls;

      public void SaveFX(Layout lyt)
      {
         if (mPathToUrl.TryGetValue(lyt.Filename, out string url))
         {
            PX.Repo.Checkin(url, lyt);
         }
         else mFS.SaveFX(lyt);
      }

      public void SyncConfig() => Exec("SyncFluxConfig");

      public string GetProgramName(string pathOrUrl)
      {
         var (num, n) = PX.Repo.Do("GetFile", pathOrUrl);
         if (n != null) return n?.ToString() ?? "";
         else return pathOrUrl;
      }

      public bool ReportProgress(string pathOrUrl, int done, int damaged = 0) => Exec("ReportProgress", Url(pathOrUrl), done, damaged);

      /// <summary>
      /// Casts the second item of the repository reply to T. Unlike Exec it catches nothing, so
      /// exceptions reach the caller.
      /// </summary>
      static T Query<T>(string query, params object[] args) => (T)PX.Repo.Do(query, args).Item2;

      static bool Exec(string cmd, params object[] args)
      {
         try
         {
            var (err, result) = PX.Repo.Do(cmd, args);
            return err == 0;
         }
         catch (Exception ex)
         {
            Console.WriteLine("Exception message: " + ex.Message);
            Console.WriteLine("Exception stacktrace: " + ex.StackTrace);
            return false;
         }
      }

      string Url(string pathOrUrl)
      {
         // Input that is not in the map is treated as a URL already and passed through unchanged.
         if (!mPathToUrl.TryGetValue(pathOrUrl, out string url)) url = pathOrUrl;
         return url;
      }
   }

   static class PX
   {
      static bool sInitialized;
      static Repository sRepo;
      /// <summary>
      /// Every access runs Init, which only works the first time. Repo therefore stays null when
      /// the link is not configured or loading failed.
      /// </summary>
      public static Repository Repo { get { Init(); return sRepo; } }

      public static bool IsPraxisFile(this string filename) => Settings.IsPraxisLinkActive && (filename?.StartsWith("px:") ?? false);

      public static void Init()
      {
         if (sInitialized) return;
         // Set before any loading happens, so a failed attempt is not retried on later accesses.
         sInitialized = true;
         try
         {
            var pxInstallLoc = Settings.PraxisLink ?? "";
            if (pxInstallLoc.IsBlank()) return;
            var s = System.IO.Path.Combine(pxInstallLoc, "PMonitor.dll");
            if (s is null || !System.IO.File.Exists(s)) return;
            var ass = System.Reflection.Assembly.LoadFile(s);
            // Exported types are checked in order, and the loop stops at the first instance
            // created as a Repository. An exception at any step leaves the repository null.
            foreach (var type in ass.ExportedTypes)
            {
               if (typeof(Repository).IsAssignableFrom(type))
               {
                  if (Activator.CreateInstance(type, "Vulcan") is Repository r)
                  {
                     sRepo = r;
                     r.Do("SetFluxDir", Sys.DataDir);
                     r.DbChanged += OnRepoChanged;
                     break;
                  }
               }
            }
         }
         catch
         {
            sRepo = null;
         }
      }

      static void OnRepoChanged(int e, string args)
      {
         // Bit 1 refreshes the program list and bit 2 reloads configuration; both are
         // marshalled to the UI thread because the event may be raised elsewhere.
         if ((e & 1) > 0) Lib.UIExec(() => Lib.IssueCmd(CAMLib.ECmd.RefreshPrograms));
         if ((e & 2) > 0) Lib.UIExec(() => Lib.RefreshConfig());
      }
   }
}
