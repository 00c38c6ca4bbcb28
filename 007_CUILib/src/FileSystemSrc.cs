/*
 * Serves program files from the local file system through IProgramSrc. Enumerate lists and filters
 * one Settings folder, Sort orders that list, and the other methods act on single paths. Folder
 * and extension choices come from the shared Settings values. Checkout, Checkin, SyncConfig and
 * ReportProgress do no work here and report success where a result is expected.
 */
using CAMLib;
using Flux;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CUILib {
   public class FileSystemSrc(FileSystemSrc.EPgmType type) : IProgramSrc {
      private readonly EPgmType mType = type;

      public enum EPgmType { Program, }

      public IEnumerable<string> Enumerate() {
         string[] exts = Settings.FileExtension;
         // The DXF folder is scanned instead of the program folder whenever the extension list
         // contains "*.dxf".
         IEnumerable<string> files = Directory.EnumerateFiles(exts.Contains("*.dxf") ? Settings.DXFProgramFolder : Settings.ProgramFolder);
         List<string> filtered = [];
         foreach(string pgm in files) {
            // The extension is lower-cased and prefixed with "*" to match the Settings patterns,
            // so "Part.NC" becomes "*.nc". The Contains test is exact, so patterns must be lower
            // case to match.
            string filext = "*" + new FileInfo(pgm).Extension.ToLower();
            if(exts.Contains(filext)) filtered.Add(pgm);
         }
         return filtered;
      }
      /// <summary>
      /// OrderBy is deferred, so names or write times are read only when the caller enumerates the
      /// result. Any other sort value returns the input order.
      /// </summary>
      public IEnumerable<string> Sort(IEnumerable<string> files, ESortBy sort) {
         switch(sort) {
         case ESortBy.AtoZ: files = files.OrderBy(a => Path.GetFileNameWithoutExtension(a), AltelorOrder.It); break;
         case ESortBy.ZtoA: files = files.OrderByDescending(a => Path.GetFileNameWithoutExtension(a), AltelorOrder.It); break;
         case ESortBy.Newest: files = files.OrderByDescending(a => File.GetLastWriteTime(a)); break;
         case ESortBy.Oldest: files = files.OrderBy(a => File.GetLastWriteTime(a)); break;
         }
         return files;
      }

      public IEnumerable<string> Search(string searchString) => [];

      public Stream Open(string pathOrUrl) => File.Exists(pathOrUrl) ? File.OpenRead(pathOrUrl) : null;
      public bool Checkout(string fileName, ECheckoutReason reason) => true;
      public void Checkin(string fileName) { }
      public void Delete(string pathOrUrl) => File.Delete(pathOrUrl);

      public void Init() { if(!Directory.Exists(Settings.ProgramFolder)) Directory.CreateDirectory(Settings.ProgramFolder); }
      public PgmInfo GetFileDetails(string pathOrUrl) {
         // Path.Combine returns pathOrUrl unchanged when it is already rooted. FileSize is whole
         // kilobytes, truncated: 1500 bytes gives 1.
         pathOrUrl = Path.Combine(Settings.ProgramFolder, pathOrUrl);
         FileInfo info = new FileInfo(pathOrUrl);
         if(!info.Exists)
            return new() { Name = "ExceptionThrown" };
         else
            return new() { Name = info.Name, Extension = info.Extension, Filepath = info.FullName, 
               FileSize = (int)(info.Length / 1024), LastWriteTime = info.LastWriteTime };
      }
      public void SaveFX(Flux.API.Layout lyt) {
         string name = lyt.Filename;
         // An existing file is reopened with FileMode.Create, which truncates it before Save
         // writes. The using disposes the stream once Save returns.
         using var stm = name != null && File.Exists(name) ? new FileStream(name, FileMode.Create) : BA.OpenWrite(name);
         lyt.Save(stm);
      }
      public void SyncConfig() { }
      public string GetProgramName(string pathOrUrl) => Path.Combine(Settings.ProgramFolder, pathOrUrl);
      public bool ReportProgress(string pathOrUrl, int done, int damaged = 0) => true;
   }
}
