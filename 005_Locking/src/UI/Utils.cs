using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Locking.API;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Locking.UI;

static class Utils
  {
  //Define these for non WPF usage (when the application already provides these resources, they are kept).
  public static void ApplyTheme(this Window win)
    {
    var res = Application.Current?.Resources ?? win.Resources;
    var bg = SetThemeResource( res, "SoftLockBackground", Brushes.Transparent );
    var fg = SetThemeResource( res, "SoftLockForeground", Brushes.Black );
    // Setup default styles
    AddStyle( win.Resources, typeof( TextBlock ), TextBlock.ForegroundProperty, fg );
    AddStyle( win.Resources, typeof( Border ), Border.BackgroundProperty, bg );
    AddStyle( win.Resources, typeof( Label ), Control.ForegroundProperty, fg );
    }
  private static void AddStyle( ResourceDictionary res, Type tControl, System.Windows.DependencyProperty dp, object value )
    {
    var s = new Style { TargetType = tControl };
    s.Setters.Add( new Setter { Property = dp, Value = value } );
    res.Add( tControl, s );
    }
  private static object SetThemeResource(ResourceDictionary res, string key, object value )
    {
    if (res.Contains(key))
      {
      return res[key];
      }
    //else
    res[key] = value; 
    return value;
    }


  /// <summary> Given the name of a file, this will return the Windows 
  /// location for the file, which is the same directory that contains
  /// this executable.
  /// </summary>
  /// <param name="file"></param>
  /// <returns></returns>
  public static string GetLocalFile( string file ) => System.IO.Path.Combine(
#if NETSTANDARD
    AppContext.BaseDirectory
#else
    System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetEntryAssembly().Location )
#endif
    , file );



  public static bool Ask( string prompt, string caption = "" )
    => System.Windows.MessageBox.Show( System.Windows.Application.Current?.MainWindow, prompt, caption, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question )
    == System.Windows.MessageBoxResult.Yes;



  public static string GetOpenFilename( Window owner, string filter ) => GetOpenFilenames( owner, filter, false ).FirstOrDefault();
  public static string[] GetOpenFilenames( Window owner, string filter, bool Multiselect = false )
    {
    OpenFileDialog dlg = new OpenFileDialog()
      {
      Filter = filter,
      InitialDirectory = InitialPaths.FirstOrDefault( kv => kv.Key == filter ).Value,
      Multiselect = Multiselect
      };

    if (!string.IsNullOrEmpty( dlg.InitialDirectory ) && !System.IO.Directory.Exists( System.IO.Path.GetPathRoot( dlg.InitialDirectory ) ))
      dlg.InitialDirectory = "";

    if (dlg.ShowDialog( owner ) == true)
      {
      if (InitialPaths.ContainsKey( filter )) InitialPaths[filter] = System.IO.Path.GetDirectoryName( dlg.FileName );
      else                                    InitialPaths.Add( filter, System.IO.Path.GetDirectoryName( dlg.FileName ) );
      return dlg.FileNames;
      }
    return Multiselect ? Array.Empty<string>() : new string[] { string.Empty };
    }



  static string SaveAsFilenameHint;



  public static void SetSaveAsFilenameHint(string suggestedFilename, string desiredExtension)
    {
    // The extension is appended only when the suggested name already contains a '.'.
    if (suggestedFilename.Contains('.')) suggestedFilename += desiredExtension;
    SaveAsFilenameHint = suggestedFilename; 
    }



  public static string DirectoryUsed;



  public static string GetSaveAsFilename( Window owner, string filter )
    {

    SaveFileDialog dlg = new SaveFileDialog()
      {
      Filter = filter,
      InitialDirectory = InitialPaths.FirstOrDefault( kv => kv.Key == filter ).Value
      };
    if (!string.IsNullOrEmpty( SaveAsFilenameHint ))
      {
      dlg.FileName = SaveAsFilenameHint;
      SaveAsFilenameHint = null;
      }

    if (dlg.ShowDialog( owner ) == true)
      {
      DirectoryUsed = System.IO.Path.GetDirectoryName( dlg.FileName );
      if (InitialPaths.ContainsKey( filter )) InitialPaths[filter] = System.IO.Path.GetDirectoryName( dlg.FileName );
      else                                    InitialPaths.Add( filter, System.IO.Path.GetDirectoryName( dlg.FileName ) );
      return dlg.FileName;
      }
    return string.Empty;
    }



  /// <summary> This is convenience method that allows you to
  /// fire a PropertyChanged for a single property.
  /// This approach can be used to update the UI when an
  /// operation is completed in code behind.
  /// </summary>
  public static void Fire( this System.ComponentModel.PropertyChangedEventHandler ev,
                           object sender, string prop )
    {
    if (ev != null)
      {
      ev.Invoke( sender, new System.ComponentModel.PropertyChangedEventArgs( prop ) );
      }
    }



  /// <summary> This is convenience method that allows you to
  /// fire a PropertyChanged for every property in a list of
  /// properties at one call. This approach can be used to
  /// update the UI when an operation is completed in code behind.
  /// </summary>
  public static void Fire( this System.ComponentModel.PropertyChangedEventHandler ev,
                           object sender, params string[] props )
    {
    if (ev != null && props != null && props.Length != 0)
      {
      props.ToList().ForEach( ( prop =>
      {
        ev.Invoke( sender, new System.ComponentModel.PropertyChangedEventArgs( prop ) );
      } ) );
      }
    }



  /// <summary> Store the initial filenames to show on file dialogs.
  /// </summary>
  public static Dictionary<string, string> InitialPaths = new Dictionary<string, string>();
  }//end class Util
