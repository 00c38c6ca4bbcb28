/*
 * Renames a file through a one-line dialog that starts with the name minus its extension. The new
 * name keeps the original folder and extension. A name with a forbidden character, or one whose
 * target file already exists, is rejected. On a confirmed click the file is moved, along with its
 * thumbnail image if one exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Flux;

namespace CUILib;

public class FileRenameDlg : SmallDlg
{
  public FileRenameDlg(string fileName)
    : base(Path.GetFileNameWithoutExtension(fileName))
  {
    mInitialFileName = fileName;
  }

  public string TargetFileName =>
    Path.Combine(Path.GetDirectoryName(mInitialFileName),
                 Text + Path.GetExtension(mInitialFileName));

  public override bool IsValid
  {
    get
    {
      if (Text.Any(a => "*.$:\\/?\"<>|".Contains(a)))
      {
        Toast.Error(string.Format(EMsg.InvalidName.X(), " *$:\\/?.\"<>| "));
        return false;
      }

      if (TargetFileName is not null && File.Exists(TargetFileName))
      {
        Toast.Error(EMsg.FileExists.X());
        return false;
      }

      return true;
    }
  }

  protected override void OnMouseDown(MouseButtonEventArgs e)
  {
    base.OnMouseDown(e);
    // The base handler sets DialogResult just above, so the move runs only after a confirmed click
    // that passed IsValid.
    if (DialogResult.GetValueOrDefault())
    {
      try
      {
        File.Move(mInitialFileName, TargetFileName);
        var importedThumbnail = Settings.GetImagePath(mInitialFileName);
        if (!File.Exists(importedThumbnail))
          return;
        var appThumbnail = Settings.GetImagePath(TargetFileName);
        File.Move(importedThumbnail, appThumbnail);
      }
      catch (Exception xc)
      {
        Toast.Error(xc.Message);
      }
    }
  }

  private string mInitialFileName;
}
