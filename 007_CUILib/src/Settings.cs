/*
 * Holds application-wide UI settings as static properties. Most setters ignore an unchanged value
 * and otherwise raise the static PropertyChanged event with a null sender, so listeners subscribe
 * to the class event rather than to an instance. ProgramFolder also creates its directory when it
 * is missing. PgmSrc picks a program source lazily on first access. GetImagePath maps a file to
 * its thumbnail name inside ImageFolder.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using CAMLib;
using Flux;
using PelbeRex;

namespace CUILib;

[PStatic]
public static class Settings
{
  public static string DXFProgramFolder
  {
    get => mDXFFolder;
    set
    {
      if (mDXFFolder == value)
        return;

      mDXFFolder = value;
      Changed(nameof(DXFProgramFolder));
    }
  }

  public static string DXFProgramRootFolder
  {
    get => mDXFRootFolder;
    set
    {
      if (mDXFRootFolder == value)
        return;

      mDXFRootFolder = value;
      Changed(nameof(DXFProgramRootFolder));
    }
  }

  /// <summary>
  /// Unlike the other folder properties, ExportFolder and ImportFolder raise no change
  /// notification.
  /// </summary>
  public static string ExportFolder
  {
    get => sExportFolder;
    set => sExportFolder = value;
  }

  public static string[] FileExtension
  {
    get => mFileExtn;
    set
    {
      // Arrays compare by reference here, so assigning a new array with the same contents still
      // raises the change.
      if (mFileExtn == value)
        return;

      mFileExtn = value;
      Changed(nameof(FileExtension));
    }
  }

  public static string ImportFolder
  {
    get => sImportFolder;
    set => sImportFolder = value;
  }

  public static string ImageFolder { get; set; }

  public static bool IsPortraitMode
  {
    get => mIsPortaritMode;
    set
    {
      if (mIsPortaritMode == value)
        return;

      mIsPortaritMode = value;
      Changed(nameof(IsPortraitMode));
    }
  }

  public static IProgramSrc PgmSrc
  {
    get
    {
      // The source is chosen once; a later change to PX.Repo does not replace the cached source.
      if (sPgmSrc is null)
        sPgmSrc = PX.Repo is null ? new FileSystemSrc(FileSystemSrc.EPgmType.Program)
          : new PraxisPrograms();
      return sPgmSrc;
    }
  }

  public static bool IsPraxisLinkActive => !string.IsNullOrWhiteSpace(PraxisLink);

  public static string PraxisLink => Experimental.PraxisLink;

  public static string ProgramFolder
  {
    get => mFolder;
    set
    {
      if (mFolder == value)
        return;

      mFolder = value;
      if (!Directory.Exists(mFolder))
        Directory.CreateDirectory(mFolder);

      Changed(nameof(ProgramFolder));
    }
  }

  public static string ProgramRootFolder
  {
    get => mRootFolder;
    set
    {
      if (mRootFolder == value)
        return;

      mRootFolder = value;
      Changed(nameof(ProgramRootFolder));
    }
  }

  public static ESortBy ProgramSortBy
  {
    get => mSortBy;
    set
    {
      if (mSortBy == value)
        return;

      mSortBy = value;
      Changed(nameof(ProgramSortBy));
    }
  }

  public static bool ShowThumbnails
  {
    get => mShowThumbnails;
    set
    {
      if (mShowThumbnails == value)
        return;

      mShowThumbnails = value;
      Changed(nameof(ShowThumbnails));
    }
  }

  public static Window WindowOwner { get; set; }

  public static bool TurnOffCaptions { get; set; }

  public static event PropertyChangedEventHandler PropertyChanged;

  public static string GetImagePath(string file)
  {
    // Builds name_ext.png; for example, "C:\p\part.nc" gives "part_nc.png" in ImageFolder. The
    // file must have an extension, since Substring(1) on an empty extension throws.
    var imageFile = Path.GetFileNameWithoutExtension(file) + "_" +
                    Path.GetExtension(file).Substring(1) + ".png";
    return Path.Combine(ImageFolder, imageFile);
  }

  private static void Changed(string name)
  {
    PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(name));
  }

  private static string mDXFFolder = Lib.DXFProgramsPath;
  private static string mDXFRootFolder = Lib.DXFProgramsPath;

  private static string[] mFileExtn;

  private static bool mIsPortaritMode;

  [PStatic]
  private static string sExportFolder = Lib.ProgramsPath;

  [PStatic]
  private static string sImportFolder = Lib.ProgramsPath;

  private static IProgramSrc sPgmSrc;

  private static string mFolder = Lib.ProgramsPath;
  private static string mRootFolder = Lib.ProgramsPath;
  private static ESortBy mSortBy = ESortBy.Newest;
  private static bool mShowThumbnails = true;
}
