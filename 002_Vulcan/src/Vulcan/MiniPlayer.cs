/*
 * Shows an NC program's drawing in a small window that stays on top in the bottom-right screen
 * corner. The caller keeps it current by calling UpdateLaserHeadPos, UpdateRotation and setting
 * Progress.
 */
using CAMLib;
using CUILib;
using Flux.API;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Vulcan
{
public class MiniPlayer : Window
{
NCDrawingControl    mDwgCtrl;
NCCodeFile          mNCCode;

public MiniPlayer(NCCodeFile nc)
{
Style = ResUtils.GetResource("VulcanDialog") as Style;
Topmost = true;
Background = (Brush)UILib.DlgBgrdBrush;
Name = "MiniPlayer";

mNCCode = nc;

var size = Settings.ScreenSize;
var ht = 200;
var wd = 300;
// Puts the window in the bottom-right corner: on a 1920 by 1080 screen, Left is 1620 and Top is
// 880.
Left = size.Width - wd;
Top = size.Height - ht;

mDwgCtrl = new NCDrawingControl(nc.Drawing, nc.SheetSize, Settings.WorkArea, false, true)
{
Height = ht,
Width = wd,
ShowLaserHead = false,
Background = UILib.DwgCtrlBackground
};

Content = mDwgCtrl;
this.AllowDrag();
}

protected override void OnClosed(System.EventArgs e)
{
base.OnClosed(e);
// Removes the drag handling that the constructor attached.
this.DetachDrag();
}

public void UpdateRotation()
{
// When the program does not rotate its geometry, the drawing keeps its current rotation.
if (!mNCCode.RotateGeometry) return;

double rot = Settings.Machine.ReadPField((ushort)ESysPF.PF_SHEET_ANGLE);
mDwgCtrl.GeometryRotation = rot;
}

public void UpdateLaserHeadPos()
{
if (mDwgCtrl == null) return;
var machine = Settings.Machine;
// The work-area transform is applied only while a program is running.
mDwgCtrl.TransformWorkArea = machine.IsProgramRunning;
var pt = machine.GetCurrentPosition();
var x = pt.X;
var y = pt.Y;
mDwgCtrl.UpdateLaserHeadPos(new System.Windows.Point(x,y));
}

public double Progress
{
set { mDwgCtrl.Progress = value; }
}
}
}
