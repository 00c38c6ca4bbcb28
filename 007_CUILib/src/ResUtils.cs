using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using UserControl = System.Windows.Controls.UserControl;

namespace CUILib
{
  /// <summary>  Resource Utilities. E.g., resource dictionaries, embedded compressed app data (eg. icons)
  /// </summary>
  public static class ResUtils
  {
    #region public static readonly

    /// <summary>  Gets the resource dictionary containing Control Styles and other static resources;
    /// it is joined to the application's resources so its implicit styles apply
    /// </summary>
    public static ResourceDictionary ResDict { get; } = Join(new ResourceDictionary() { Source = new Uri("/CUILib;component/Styles.xaml", UriKind.Relative) });

    #endregion

    #region Public

    /// <summary>
    /// Adds to the built-in map; a key already present throws, so existing commands cannot be
    /// remapped.
    /// </summary>
    public static Dictionary<string, string> ImageMap { set => value.ForEach(a => { if (sImageMap.ContainsKey(a.Key)) throw new Exception($"\"{a.Key}\" key already exists"); sImageMap.Add(a.Key, a.Value); }); }

    /// <summary>  Sets the Wad file
    /// </summary>
    public static string WadPath { set => sZipResource = new ZipResource(value); }

    /// <summary>
    /// Returns the name unchanged when free, otherwise appends or bumps a "~n" suffix: "a.txt"
    /// becomes "a~1.txt", and "a~4.txt" tries "a~5.txt" and up.
    /// </summary>
    public static string GenerateNextFilename(string fileName)
    {
      if (!File.Exists(fileName)) return fileName;

      string dir = Path.GetDirectoryName(fileName);
      string ext = Path.GetExtension(fileName);
      string filename = Path.GetFileNameWithoutExtension(fileName);
      int pos = filename.LastIndexOf('~');
      int prevval = 0;

      // if it is of form {something}.~{##}, pos indexes ~, else -1
      if (pos != -1 && !int.TryParse(filename.Substring(pos + 1), out prevval))
        pos = -1;

      // if no previous, pos is -1. Next chars appended to filename 'nn', 
      if (pos == -1) filename += "~";
      else filename = filename.Substring(0, pos + 1);

      int val = prevval + 1;

      while (true)
      {
        // Past 99 the previous number and a new '~' are appended and counting restarts, e.g.
        // "a~99.txt" goes on to "a~99~0.txt".
        if (val > 99)
        {
          filename += $"{prevval}~";
          val = 0;
        }
        else
        {
          string sfile = Path.Combine(dir, filename + val.ToString() + ext);
          if (!File.Exists(sfile)) return sfile;
        }

        val++;
      }
    }

    public static BitmapImage GetBitmapImg(this System.IO.Stream stm)
    {
      // Copies other streams into memory and rewinds, so the image decodes from position 0 of a
      // seekable stream.
      if (!(stm is MemoryStream))
      {
        MemoryStream ms = new MemoryStream();
        stm.CopyTo(ms);
        ms.Position = 0;
        stm = ms;
      }

      var bmp = new BitmapImage();
      bmp.BeginInit();
      bmp.StreamSource = stm;
      // OnLoad decodes everything during EndInit, so the stream is no longer needed once loading
      // is done.
      bmp.CacheOption = BitmapCacheOption.OnLoad;
      bmp.DownloadCompleted += (s, e) => { stm.Dispose(); bmp.Freeze(); };
      bmp.EndInit();

      return bmp;
    }

    /// <summary>  Gets an image from the wad file
    /// </summary>
    public static System.Windows.Media.ImageSource GetImage(string filename)
    {
      // Cache keys and lookups are lower-cased and placed under "Img"; a missing image returns
      // null and is not cached, so it is looked up again next time.
      filename = Path.Combine("Img", filename.ToLower());

      if (!sImages.TryGetValue(filename, out BitmapImage bmp))
      {
        Stream stm = OpenRead(filename);
        if (stm == null) return null;
        bmp = GetBitmapImg(stm);
        sImages.Add(filename, bmp);
      }
      
      return bmp;
    }

    /// <summary>  Gets the File Name of the image associated that we want to go w/ a particular command 
    /// </summary>
    public static string GetImageName(string cmd) => sImageMap.TryGetValue(cmd, out string s) ? s + ".png" : string.Empty;

    /// <summary>  Gets a path to a local file--main assembly, executing assembly, or calling assembly
    /// </summary>
    public static string GetLocalFile(string file)
    {
      // The base directory is worked out once and reused; the entry assembly comes first and is
      // absent in some hosts.
      if (sCodeBase == null)
      {
        string s = Assembly.GetEntryAssembly()?.Location;

        if (string.IsNullOrEmpty(s))
        {
          s = GetAssemblyPath(Assembly.GetExecutingAssembly());
          if (string.IsNullOrEmpty(s)) s = GetAssemblyPath(Assembly.GetCallingAssembly());
        }

        sCodeBase = Path.GetDirectoryName(s);
      }

      // Relative names resolve against the assembly directory; ".." segments are normalised by
      // GetFullPath.
      return sCodeBase == null ? null : Path.GetFullPath(Path.Combine(sCodeBase, file));
    }

    /// <summary>  Lookup a resource
    /// </summary>
    public static object GetResource(object key) => ResDict[key];

    /// <summary>  Opens a resource for reading
    /// </summary>
    public static Stream OpenRead(string filename) => sZipResource?.Open(Path.Combine("Res", filename));

    /// <summary>  Converts points to pixels at 96 DPI.
    /// </summary>
    /// <remarks>  Assumes 72 pts to inch.....  This is the point size you use in Word or design space
    /// </remarks>
    public static double PointsToPixels(double fontsize) => fontsize * 96 / 72;

    #endregion

    #region internal

    // Gets the local path of an assembly
    internal static string GetAssemblyPath(Assembly asm) => asm == null ? null : new Uri(asm.Location).LocalPath;

    // Merges the dictionary into the running application's resources
    static ResourceDictionary Join(ResourceDictionary rd)
    {
      Application.Current?.Resources.MergedDictionaries.Add(rd);
      return rd;
    }

    #endregion

    #region private

    // sCodeBase:   the pathway of the assembly. Initialized in GetLocalFile
    private static string sCodeBase = null;

    // sImageMap:   maps commands to image names
    private static Dictionary<string, string> sImageMap = new Dictionary<string, string>
    {
      { "ECmd.Rename",        "rename" },
      { "ECmd.Delete",        "delete" },
      { "ECmd.Search",        "search" },
      { "ECmd.StopSearch",    "Stop" },
      { "ECmd.Transfer",      "transfer" },
      { "ECmd.Organize",      "organize" },
      { "ECmd.ScrollUp",      "uparrow" },
      { "ECmd.ScrollDown",    "downarrow" },
      { "ECmd.Cancel",        "cancel" },
      { "ECmd.Back",          "prev" },
      { "ECmd.Clone",         "clone" },
      { "ECmd.Export",        "export" },
      { "ECmd.Import",        "import" },
      { "ECmd.Done",          "done" },
      { "ECmd.NewFolder",     "organize" },
      { "ECmd.OK",            "done" },
      { "ECmd.Play",          "play" },
      { "ECmd.Pause",         "pause" },
      { "ECmd.Rewind",        "rewind" },
      { "ECmd.Start",         "start" },
      { "ECmd.Stop",          "Stop" },
      { "ECmd.Display",       "display" },
      { "ECmd.PLCKeys",       "PLCKeys" },
      { "ECmd.PLCMsg",        "PLCMsg" },
      { "ECmd.FileManager",   "organize" },
      { "ECmd.Renest",        "renest" },
      { "ECmd.Abort",         "stop" },
      { "ECmd.Continue",      "Continue" },
      { "ECmd.Restart",       "Restart" }
    };


    // sImages: cache of loaded images
    private static Dictionary<string, BitmapImage> sImages = new Dictionary<string, BitmapImage>();

    // sZipResource: our unique compressed file
    private static ZipResource sZipResource;
    #endregion
  }

  #region ZipResource

  /// <summary>  Compressed assets file reader
  /// </summary>
  public sealed class ZipResource : IDisposable
  {
    #region Public

    /// <summary>  Initializes a resource object given a filename
    /// </summary>
    public ZipResource(string zipFileName) => mZipFile = zipFileName;

    /// <summary>  Opens the specified file if it exists
    /// </summary>
    public Stream Open(string name)
    {
      // The archive is opened on first use and the file stays open until Dispose.
      if (mArchive == null)
        mArchive = new ZipArchive(File.OpenRead(mZipFile));  // System.IO.Compression

      // Zip entry names use '/', so paths built with Path.Combine are converted first.
      string subname = name.Replace('\\', '/');
      // Tries an exact match first, then scans every entry ignoring case.
      var entry = mArchive.GetEntry(subname) // case-sensitive
                  ?? mArchive.Entries.FirstOrDefault(a => a.FullName.Equals(subname, StringComparison.OrdinalIgnoreCase));

      // Null when no entry matches; the caller owns the returned stream.
      return entry?.Open();
    }

    public void Dispose()
    {
      if (mArchive != null)
      {
        mArchive.Dispose();
        mArchive = null;
      }
    }

    #endregion

    #region Private

    private ZipArchive mArchive;
    private string mZipFile;

    #endregion
  }
  #endregion


  internal class AngleToPointConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double angleDegrees = (double)value;

      double radius = 50;  // Size of the pie chart
      double angleRadians = angleDegrees * Math.PI / 180;  // Convert degrees to radians

      // Angle 0 is at the top and grows clockwise in a 100x100 box: 90 degrees gives (100,50), 180
      // gives (50,100).
      double pointX = (Math.Sin(angleRadians) * radius) + radius;  // Horizontal offset from center
      double pointY = (-Math.Cos(angleRadians) * radius) + radius; // Vertical offset from center

      return new Point(pointX, pointY);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  internal class AngleToIsLargeConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double angleDegrees = (double)value;
      // An arc past 180 degrees needs the large-arc flag, otherwise the shorter arc would be
      // drawn.
      return angleDegrees > 180; // This is the rule: Big slice if > 180 degrees
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
