/*
 * A plain value record of one program file's details and job statistics, filled by GetFileDetails.
 */
using Flux;
using Flux.API;
using System;

namespace CUILib {
   public struct PgmInfo {
      public string Name, Filepath, Extension;
      public int FileSize;
      public DateTime LastWriteTime;

      public string RawMaterial;
      public int QtyTotal, QtyDone, RunTime; // job stats
      public Size2 SheetSize;

      /// <summary>
      /// default(PgmInfo) and array elements skip this constructor, which leaves the strings null.
      /// </summary>
      public PgmInfo() { Extension = Name = Filepath = RawMaterial = ""; QtyTotal = QtyDone = RunTime = FileSize = 0; LastWriteTime = DateTime.MinValue; SheetSize = Size2.Zero; }
   }
}
