/*
 * Builds a topmost window, centred on its owner, that lists log entries in a grid and closes when
 * its button bar reports a click. The constructor flag picks between two logs and layouts. With
 * the flag set, the list binds to Log.LumiMeasureLogs and shows only date-time and message
 * columns. Otherwise it binds to Log.NCErrors and adds class and number columns. The list sits in
 * a bordered scroll viewer that pans by touch, and OnClosed detaches the two handlers the
 * constructor attached.
 */
using System ;
using System.Collections.Generic ;
using System.Windows ;
using System.Windows.Controls ;
using System.Windows.Media ;
using System.Windows.Data ;
using CUILib ;
using CAMLib ;
using System.Windows.Controls.Primitives ;

namespace Vulcan
{
  class ErrorLogDlg : Window
  {
    public ErrorLogDlg (bool iLumiMeasure = false)
    {
      if (Experimental.IsSingleBorderActive)
        WindowStyle = WindowStyle.None ;

      Style = ResUtils.GetResource ("VulcanDialog") as Style ;
      Topmost = true ;
      WindowStartupLocation = WindowStartupLocation.CenterOwner ;

      var panel = new DockPanel { Width = 840, MaxHeight = 600 } ;
      var label = new Label
                  {
                    Content = iLumiMeasure ? (ECmd.LumiMeasureLogBook.X()) : (ECmd.ErrorLogBook.X()),
                    Style   = ResUtils.GetResource ("DlgCaptionLabel") as Style 
                  } ;

      // Error List View.

      panel.Children.Add (label) ;
      DockPanel.SetDock (label, Dock.Top) ;

      // The style key follows the same flag as the caption and the bound collection, so each log
      // kind gets its own look.
      var list = new ListView { Style = ResUtils.GetResource (iLumiMeasure ? "LumiMeasureLogView" : "ErrorLogView") as Style, MaxHeight = 460 } ;
      var grid = new GridView () ;

      var colDT = new GridViewColumn
                  {
                    Header             = EMsg.DateTime.X (),
                    Width              = 200,
                    DisplayMemberBinding = new Binding ("DateTime")
                  } ;
      grid.Columns.Add (colDT) ;
      // Class and number columns exist only for the error log. The measurement log's columns total
      // 200 + 430 = 630 units of width, against 800 for the error log, both inside the 840-wide
      // panel.
      if (!iLumiMeasure)
      {
        var colErr = new GridViewColumn
                     {
                       Header               = EMsg.ErrClass.X (),
                       Width                = 70,
                       DisplayMemberBinding = new Binding ("Id")
                     } ;
        grid.Columns.Add (colErr) ;

        var colErrNum = new GridViewColumn
                        {
                          Header               = EMsg.ErrNum.X (),
                          Width                = 100,
                          DisplayMemberBinding = new Binding ("ErrorNumber")
                        } ;
        grid.Columns.Add (colErrNum) ;
      }

      var colErrMsg = new GridViewColumn
                      {
                        Header               = EMsg.ErrMsg.X (),
                        Width                = 430,
                        DisplayMemberBinding = new Binding ("ErrorMsg")
                      } ;
      grid.Columns.Add (colErrMsg) ;

      list.View       = grid ;
      // Columns bind to DateTime, Id, ErrorNumber and ErrorMsg by name on each item, so a row item
      // lacking one of these properties shows an empty cell rather than failing.
      list.ItemsSource = iLumiMeasure ? Log.LumiMeasureLogs : Log.NCErrors;

      var  dlg    = this ;

      mScroll = new ScrollViewer () 
      {
        Content = new Border { Margin = new Thickness (5), BorderBrush = UILib.ListViewBorder, BorderThickness = new Thickness (1), Child  = list}, 
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalAlignment = VerticalAlignment.Stretch,
        Style = ResUtils.GetResource ("ScrollViewerStyle") as Style
      };

      // Marking boundary feedback handled stops the window itself from being dragged when a touch
      // pan reaches the end of the scroll range.
      mScroll.ManipulationBoundaryFeedback += OnBoundaryFeedback;
      ScrollViewer.SetPanningMode(mScroll, PanningMode.Both);

      panel.Children.Add (mScroll) ;
      DockPanel.SetDock (mScroll, Dock.Top) ;

      // Ok button.

      mOKCancel = new OKCancel (false) { Height = 60 } ;

      // Both button results close the window; the bool passed to CloseDlg is not read.
      mOKCancel.Clicked += CloseDlg ;

      panel.Children.Add (mOKCancel) ;
      dlg.Content = panel ;
    }

    /// <summary>
    /// Unhooks the constructor's handlers once the base close has run. The null checks cover fields
    /// that are only assigned in the constructor.
    /// </summary>
    protected override void  OnClosed (EventArgs e)
    {
      base.OnClosed (e) ;
      if (mOKCancel != null)
      {
        mOKCancel.Clicked -= CloseDlg ;
      }

      if (mScroll != null)
      {
        mScroll.ManipulationBoundaryFeedback -= OnBoundaryFeedback;
      }
    }

    //+ Event handling  ...................................................

    private void  CloseDlg (bool iOK)
    {
      Close () ;
    }

    //+ UI variables  ....................................................

    private  OKCancel          mOKCancel ;
    private ScrollViewer       mScroll;

    /// <summary>
    /// Swallows the feedback event so that panning past the list's edge does not move the window.
    /// </summary>
    private void OnBoundaryFeedback(object s, RoutedEventArgs e)
    {
      e.Handled = true;
    }
  }
}
