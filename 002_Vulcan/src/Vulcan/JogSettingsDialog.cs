/*
 * Shows a small jog-settings popup in one of two layouts, chosen by the constructor flag. The
 * external layout has mode radio buttons and a step-size spin box bound two-way to the static
 * StepSize. The other layout is a grid of six numeric edits for fast, medium and slow step (mm)
 * and speed (%). Presets and the current mode and step live in statics, so they outlast each
 * dialog instance. Only the Mode and StepSize setters forward changes to Settings.Machine. Every
 * edit and radio button is recorded in mCtrls so OnClosed can detach handlers. On load the window
 * moves left by its width and up by half its height.
 */
using Flux.API;
using CAMLib;
using CUILib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Text.RegularExpressions ;

namespace Vulcan
{
  public class JogSettingsDialog : Window
  {
    public JogSettingsDialog (bool iExternal)
    {
      // mCtrls must exist before either Init method runs, because CreateEdit and InitModesUI both
      // add to it.
      mCtrls = new List<UIElement> () ;
      Name = UILib.EVNames.JogSettingsDialog.ToString () ;
      miSingleBorder = Experimental.IsSingleBorderActive ;

      if (miSingleBorder)
        WindowStyle = WindowStyle.None ;

      // Manual placement keeps the Left and Top set before showing; SetMargin offsets them once
      // the size is known.
      WindowStartupLocation = WindowStartupLocation.Manual ;
      Style         = ResUtils.GetResource ("VulcanDialog") as Style ;
     
      if (iExternal)
        InitModesUI () ;
      else
        InitSpeedStepUI () ;

      // Loaded comes after layout, so ActualWidth and ActualHeight are valid when SetMargin reads
      // them.
      Loaded += SetMargin ;
      MouseManager.CloseOnClickOutside (this) ;
    }

    protected override void OnClosed (EventArgs e)
    {
      base.OnClosed (e) ;

      Loaded -= SetMargin ;

      if (mFastStep != null)
        mFastStep.LostFocus -= OnFastStep ;

      if (mFastSpeed != null)
        mFastSpeed.LostFocus -= OnFastSpeed ;

      if (mMediumStep != null)
        mMediumStep.LostFocus -= OnMediumStep ;

      if (mMediumSpeed != null)
        mMediumSpeed.LostFocus -= OnMediumSpeed ;

      if (mSlowStep != null)
        mSlowStep.LostFocus -= OnSlowStep ;

      if (mSlowSpeed != null)
        mSlowSpeed.LostFocus -= OnSlowSpeed ;

      mCtrls?.ForEach
      (
        a =>
        {
          if (a is CheckBox check)
            check.Checked -= SetMode ;

          if (a is TextBox txtBox)
            txtBox.PreviewTextInput -= OnPreviewTextInput ;
        }
      ) ;
    }

    //+ public static  properties  ..................................................

    public static EJogMode  Mode  { get => mMode ;
      // Only a real change reaches the machine. Step, Modal and TargetPoint map to 1, 2 and 3;
      // switching from Modal to Step calls SetJogState(1). Any other value is stored in mMode but
      // nothing is sent.
      set
      {
        if (mMode != value)
        {
          mMode = value ;
          int iMode ;

          switch (mMode)
          {
            case EJogMode.Step:
              iMode = 1 ;
            break ;
            case EJogMode.Modal:
              iMode = 2 ;
            break ;
            case EJogMode.TargetPoint:
              iMode = 3 ;
            break ;
            default:
            return ;
          }

          Settings.Machine.SetJogState (iMode) ;
        }
      }
    }

    public static  double  StepSize  { get => mStep ;
      set
      {
        // Assigning a value EQ to the current one sends nothing. Otherwise the value is stored and
        // passed to SetStepValue in one expression.
        if (!mStep.EQ (value))
        {
          Settings.Machine.SetStepValue (mStep = value) ;
        }

      }
    }

    /// <summary>
    /// Public statics, so values typed in one dialog instance are shown by the next. They are only
    /// stored here, not forwarded to Settings.Machine.
    /// </summary>
    public static double FastSpeed = 100 ;
    public static double MediumSpeed = 50 ;
    public static double SlowSpeed   = 10 ;

    public static double FastStep   = 10 ;
    public static double MediumStep = 5 ;
    public static double SlowStep   = 1 ;

    //+ private static properties  .......................................................

    private static  EJogMode  mMode  = EJogMode.Modal ;
    private static  double    mStep  = 1.0 ;

    //+ Private variables  .........................................................

    private Regex mRegex = new Regex ("[^0-9.-]+") ;

    private NumericEdit mFastSpeed ;
    private NumericEdit mFastStep ;

    private NumericEdit mMediumSpeed ;
    private NumericEdit mMediumStep ;

    private NumericEdit mSlowSpeed ;
    private NumericEdit mSlowStep ;

    private List<UIElement>  mCtrls ;

    private  bool miSingleBorder ;

    /// <summary>
    /// Places a NumericEdit in the given grid cell and records it in mCtrls for cleanup. It also
    /// attaches the character filter; each caller attaches its own LostFocus handler.
    /// </summary>
    private NumericEdit CreateEdit (string name, double val, int row, int column, Grid panel)
    {
      var edit = new NumericEdit (val)
                 {
                   Name            = name,
                   FontSize        = UILib.Size17,
                   Margin          = new Thickness (5),
                   TextAlignment   = TextAlignment.Left,
                   MinWidth        = 70,
                   Height          = 30
                 } ;

      Grid.SetRow    (edit, row) ;
      Grid.SetColumn (edit, column) ;

      mCtrls.Add (edit) ;

      edit.PreviewTextInput += OnPreviewTextInput ;
      panel.Children.Add (edit) ;

      return (edit) ;
    }

    /// <summary>
    /// Draws the dashed separator that sits between the arrow image and a row's edits.
    /// </summary>
    private void AddDashLine (int row, int column, Grid panel)
    {
      var rect = new Rectangle
                  {
                    StrokeThickness = 1.5,
                    Stroke          = UILib.MacSettingsInnerTxt,
                    Height          = 1.5,
                    StrokeDashArray = new DoubleCollection { 4, 4 }
                  }  ;

      Grid.SetRow    (rect, row) ;
      Grid.SetColumn (rect, column) ;
      panel.Children.Add (rect) ;
    }

    /// <summary>
    /// unit selects the lighter unit colour for "mm" and "%"; headings pass false. panel defaults
    /// to null, so every caller must pass it.
    /// </summary>
    private void AddText (string txt, int row, int column, bool unit = true, Grid panel = null)
    {
      var box = new TextBlock
                {
                  FontSize           = UILib.Size19,
                  TextAlignment      = TextAlignment.Left,
                  Text               = txt,
                  FontFamily         = UILib.BigFont,
                  Margin             =  new Thickness (5),
                  MinWidth           = 150,
                  Foreground         = unit ? UILib.MacSettingsUnitTxt: UILib.MacSettingsInnerTxt
                } ;

      Grid.SetRow (box, row) ;
      Grid.SetColumn (box, column) ;
      panel.Children.Add (box) ;
    }

    /// <summary>
    /// Builds a 4 by 6 grid. Row 0 holds the Step and Speed headings over columns 2 and 4, and rows
    /// 1 to 3 are fast, medium and slow. Column 0 has the arrow image spanning rows 1 to 3, column
    /// 1 a dash, column 2 the step edit, column 3 "mm", column 4 the speed edit and column 5 "%".
    /// </summary>
    private void  InitSpeedStepUI ()
    {
      var dlg = this ;
      var panel = new Grid () { Width = 500, Height = 200 } ;

      for (int ii = 0 ; ii < 4 ; ii++)
        panel.RowDefinitions.Add (new RowDefinition ()) ;

      for (int ii = 0 ; ii < 6 ; ii++)
        panel.ColumnDefinitions.Add (new ColumnDefinition ()) ;

      var image = new Image { Source = ResUtils.GetImage ("JogArrow.png") } ;
      var arrow = new Viewbox { Child  = image} ;

      Grid.SetRow     (arrow, 1) ;
      Grid.SetRowSpan (arrow, 3) ;
      panel.Children.Add (arrow) ;

      AddDashLine (1, 1, panel) ;
      AddText (EMsg.Step.X (), 0, 2, false, panel) ;
      AddText (EMsg.Speed.X (), 0, 4, false, panel) ;

      mFastStep = CreateEdit (UILib.EVNames.NEditFastStep.ToString (), FastStep, 1, 2, panel) ;
      mFastStep.LostFocus += OnFastStep ;
      AddText ("mm", 1, 3, panel : panel) ;

      mFastSpeed = CreateEdit (UILib.EVNames.NEditFastSpeed.ToString (), FastSpeed, 1, 4, panel) ;
      mFastSpeed.LostFocus += OnFastSpeed ;
      AddText ("%", 1, 5, panel : panel) ;

      AddDashLine (2, 1, panel) ;

      mMediumStep = CreateEdit (UILib.EVNames.NEditMediumStep.ToString (), MediumStep, 2, 2, panel) ;
      mMediumStep.LostFocus += OnMediumStep ;
      AddText ("mm", 2, 3, panel : panel) ;

      mMediumSpeed = CreateEdit (UILib.EVNames.NEditMediumSpeed.ToString (), MediumSpeed, 2, 4, panel) ;
      mMediumSpeed.LostFocus += OnMediumSpeed ;
      AddText ("%", 2, 5, panel : panel) ;

      AddDashLine (3, 1, panel) ;

      mSlowStep = CreateEdit (UILib.EVNames.NEditSlowStep.ToString (), SlowStep, 3, 2, panel) ;
      mSlowStep.LostFocus += OnSlowStep ;
      AddText ("mm", 3, 3, panel : panel) ;

      mSlowSpeed = CreateEdit (UILib.EVNames.NEditSlowSpeed.ToString (), SlowSpeed, 3, 4, panel) ;
      mSlowSpeed.LostFocus += OnSlowSpeed ;
      AddText ("%", 3, 5, panel : panel) ;

      dlg.Content = panel ;
    }

    private void OnFastSpeed (object sender, RoutedEventArgs e)
    {
      var txt = sender as TextBox ;
      FastSpeed = txt.Text.ToDouble () ;
    }

    private void OnFastStep (object sender, RoutedEventArgs e)
    {
      var txt = sender as TextBox ;
      FastStep = txt.Text.ToDouble () ;
    }

    private void OnMediumSpeed (object sender, RoutedEventArgs e)
    {
      var txt = sender as TextBox ;
      MediumSpeed= txt.Text.ToDouble () ;
    }

    private void OnMediumStep (object sender, RoutedEventArgs e)
    {
      var txt = sender as TextBox ;
      MediumStep = txt.Text.ToDouble () ;
    }

    private void OnSlowSpeed (object sender, RoutedEventArgs e)
    {
      var txt = sender as TextBox ;
      SlowSpeed = txt.Text.ToDouble () ;
    }

    private void OnSlowStep (object sender, RoutedEventArgs e)
    {
      var txt = sender as TextBox ;
      SlowStep = txt.Text.ToDouble () ;
    }

    /// <summary>
    /// Setting Handled cancels the typed text whenever it contains a character outside digits, dot
    /// and minus.
    /// </summary>
    private void OnPreviewTextInput (object sender, TextCompositionEventArgs e)
    {
      e.Handled = mRegex.IsMatch (e.Text);
    }

    /// <summary>
    /// For a window 300 wide and 200 tall first placed at Left 800, Top 400, this gives Left 500
    /// (510 with a single border) and Top 300. The window then sits left of its start point and is
    /// vertically centred on it.
    /// </summary>
    private void  SetMargin (object sender, RoutedEventArgs e)
    {
      Left -= ActualWidth - (miSingleBorder ? 10 : 0);

      Top -= ActualHeight / 2 ;
    }

    /// <summary>
    /// The data context is the dialog itself, so the StepSize binding path is resolved against this
    /// window.
    /// </summary>
    private void InitModesUI ()
    {
      var panel = new DockPanel { Margin = new Thickness (10), LastChildFill = false } ;

      DataContext = this ;

      var grp = new GroupBox
                {
                  Header   = EMsg.JogMode.X (),
                  FontSize = UILib.Size20,
                  Margin   = new Thickness(0, 0, 0, 15),
                } ;

      var stack = new StackPanel () ;

      // Only the first three declared EJogMode values get a radio button; the one equal to the
      // current Mode starts checked.
      var modes = Enum.GetValues (typeof (EJogMode)).Cast<EJogMode> ().Take (3) ;

      foreach (var mode in modes)
      {
        var rdo = new RadioButton
                  {
                    Content  = mode.X (),
                    Margin   = new Thickness (10),
                    Tag      = mode,
                    FontSize = UILib.Size17,
                    IsChecked = mode == Mode
                  } ;

        mCtrls.Add (rdo) ;

        // Radio buttons in one panel uncheck each other, and Checked fires for the newly chosen
        // one, so SetMode receives the new mode.
        rdo.Checked += SetMode ;
        stack.Children.Add (rdo) ;
      }

      grp.Content = stack ;
      panel.Children.Add (grp) ;
      DockPanel.SetDock (grp, Dock.Top) ;

      panel.Children.Add (new TextBlock
                          {
                            Text      = ECmd.StepSize.X (),
                            FontSize  = UILib.Size17,
                            Padding   = new Thickness (0, 3, 0, 0),
                            Height    = 30,
                            TextAlignment = TextAlignment.Left
                          }) ;

      var edit = new SpinControlTextBox
                 {
                   MinWidth   = 150,
                   FontSize   = UILib.Size17,
                   Height     = 30,
                   Margin     = new Thickness (10, 0, 0, 0)
                 } ;

      // A two-way binding with a PropertyChanged trigger pushes each spin change into StepSize at
      // once, and the setter forwards it to the machine when it differs.
      edit.SetBinding (SpinControlTextBox.ValueProperty, new Binding ("StepSize")
                                                         {
                                                           Mode                 = BindingMode.TwoWay,
                                                           UpdateSourceTrigger  =  UpdateSourceTrigger.PropertyChanged
                                                         }) ;

      panel.Children.Add (edit) ;

      this.Content = panel ;
    }

    /// <summary>
    /// Tag holds the enum value set in InitModesUI. Assigning Mode runs the setter, which informs
    /// the machine on change.
    /// </summary>
    private void SetMode (object s, RoutedEventArgs e)
    {
      Mode = (EJogMode)((RadioButton)s).Tag;
    }
  }
}
