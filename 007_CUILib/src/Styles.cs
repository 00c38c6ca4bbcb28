/*
 * Provides event handlers for controls defined in the Styles resource dictionary. Text and
 * password boxes highlight their background on focus and open or hide the on-screen alphanumeric
 * keyboard, while NumericEdit controls commit through the numeric keyboard on Enter. The remaining
 * handlers manage the production plans in UILib.ProductionPlans. They auto-expand one plan, keep a
 * single selected info row in UILib.PlanInfo, toggle whole plans, and limit quantity edits to
 * inactive plans. They also refuse to activate a plan while another is active and save all plans
 * after each state change.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Flux;
using Flux.API;
using PelbeRex;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;

namespace CUILib;

public partial class Styles : ResourceDictionary
{
  private void CheckMark_Loaded(object sender, RoutedEventArgs e) =>
    (sender as Image).Source = ResUtils.GetImage(UILib.CheckMark);

  /// <summary>
  /// Marking boundary feedback handled stops the window from bouncing when a touch pan reaches a
  /// scroll limit.
  /// </summary>
  private void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e) =>
    e.Handled = true;

  private void OnNEditLostFocus(object sender, RoutedEventArgs e)
  {
    NumericEdit textBox = sender as NumericEdit;
    // Only a background still showing the focus color is reset, so any other color set in the
    // meantime is kept.
    if (textBox.Background == UILib.FocusBgrd)
      textBox.Background = UILib.InnerFrameBgrd;
    e.Handled = true;
  }

  private void OnTextBoxFocus(object sender, RoutedEventArgs e)
  {
    TextBox textBox = sender as TextBox;
    if (textBox.IsReadOnly)
      return;
    textBox.SelectAll();
    textBox.Background = UILib.FocusBgrd;
    if (textBox is not NumericEdit && !AlphaNumericKeyboard.IsKeyboardVisible)
      AlphaNumericKeyboard.Show(textBox);
  }

  private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
  {
    TextBox textBox = sender as TextBox;
    textBox.Background = UILib.LostFocusBgrd;
    if (textBox is not NumericEdit && AlphaNumericKeyboard.IsKeyboardVisible)
      AlphaNumericKeyboard.Show(textBox, false);
  }

  private void OnPwdBoxFocus(object sender, RoutedEventArgs e)
  {
    PasswordBox pwdBox = sender as PasswordBox;
    pwdBox.SelectAll();
    pwdBox.Background = UILib.FocusBgrd;
    if (!AlphaNumericKeyboard.IsKeyboardVisible)
      AlphaNumericKeyboard.Show(pwdBox);
  }

  private void OnPwdBoxLostFocus(object sender, RoutedEventArgs e)
  {
    PasswordBox pwdBox = sender as PasswordBox;
    pwdBox.Background = UILib.LostFocusBgrd;
    if (AlphaNumericKeyboard.IsKeyboardVisible)
      AlphaNumericKeyboard.Show(pwdBox, false);
  }

  private void OnPreviewKeyDown(object sender, KeyEventArgs e)
  {
    TextBox textBox = sender as TextBox;
    if (e.Key == Key.Enter)
    {
      // Enter on a NumericEdit commits the numeric keyboard's value before hiding it; on other
      // text boxes it hides the alphanumeric keyboard with an extra true flag.
      if (textBox as NumericEdit is { } numEdit && NumericKeyboard.IsKeyboardVisible && NumericKeyboard.It is { } nk)
      {
        nk.UpdateValue();
        NumericKeyboard.Show(numEdit, false);
      }
      else if (textBox as NumericEdit is null && AlphaNumericKeyboard.IsKeyboardVisible)
        AlphaNumericKeyboard.Show(textBox, false , true);
    }
  }

  private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
  {
    TextBox textBox = sender as TextBox;
    if (textBox is not NumericEdit && !textBox.IsReadOnly && !AlphaNumericKeyboard.IsKeyboardVisible)
      AlphaNumericKeyboard.Show(textBox);
  }

  private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
  {
    if (sender is Expander expander)
    {
      // expander inside two stackpanels in scrollviewer
      // expander -> stackpanel -> stackpanel -> maybe another stackpanel -> scrollviewer
      if ((expander.Parent as StackPanel) is { } sp)
      {
        // Walks up at most three StackPanel levels; a parent that is neither StackPanel nor
        // ScrollViewer leaves the event unhandled for the outer scroll viewer.
        for (int i = 0; i < 3; i++)
        {
          StackPanel p = sp.Parent as StackPanel;
          // break if not sp
          if (p is null && sp.Parent is not ScrollViewer)
            return; // let it go to main scrollviewer

          // assign
          if (p is not null)
            sp = p;
        }
        // now sp must be scrollviewer parent
        if (sp.Parent is ScrollViewer sw)
        {
          // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
          // up; for example, Delta 120 moves the offset back 120 units.
          sw.ScrollToVerticalOffset(sw.VerticalOffset - e.Delta);
          e.Handled = true;
        }
      }
    }
  }

  private void OnPwdBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
  {
    PasswordBox pwdBox = sender as PasswordBox;
    if (pwdBox is not null && !AlphaNumericKeyboard.IsKeyboardVisible)
      AlphaNumericKeyboard.Show(pwdBox);
  }

  private void OnWndLoaded(object sender, EventArgs e)
  {
    if ((sender as Window).Content is null)
      (sender as Window).Close();
  }

  private void OnExpanderLoaded(object sender, RoutedEventArgs e)
  {
    // The shared flag lets only the first qualifying expander open; expanders loaded later stay
    // collapsed.
    if (UILib.IsProdPlanExpanded)
      return;
    Expander ex = sender as Expander;
    ProductionPlan pp = ex.DataContext as ProductionPlan;
    // expand this only if no other production plan is active - avoid looking at that
    if (pp.State == ProductionPlan.EState.NotActive)
    {
      bool anyPpActive = UILib.ProductionPlans.Any(x => x.State == ProductionPlan.EState.Active);
      if (anyPpActive)
        return;
    }

    (sender as Expander).IsExpanded = true;
    UILib.IsProdPlanExpanded = true;
  }

  private void OnMouseDown(object sender, MouseButtonEventArgs e)
  {
    StackPanel sp = sender as StackPanel;

    if (sp.DataContext is not ProductionPlanInfo pi)
      return;

    // 1) first removing - not to complicate
    foreach (var x in UILib.ProductionPlans)
    {
      x.IsSelected = false;
      x.Info.ForEach(a => a.IsSelected = false);
    }

    var gridPi = UILib.PlanInfo;

    if (gridPi is not null)
      gridPi.IsSelected = false;

    // 2) now changing
    if (gridPi == pi)
    {
      UILib.PlanInfo = null;
    }
    else
    {
      pi.IsSelected = true;
      UILib.PlanInfo = pi;
    }
  }

  private void OnContentPresenterMouseDown(object sender, MouseButtonEventArgs e)
  {
    var pi = UILib.PlanInfo;
    if (pi is not null)
    {
      pi.IsSelected = false;
      UILib.PlanInfo = null;
    }

    // production plan
    var pp = ((sender as ContentPresenter)?.DataContext as ProductionPlan)!;
    if (pp is null)
      return;
    if (pp.State == ProductionPlan.EState.Active)
      return;

    // Selects every row unless all rows are already selected, in which case it deselects them all;
    // active plans are never toggled.
    bool select = !pp.Info.All(x => x.IsSelected);
    pp.IsSelected = select;
    foreach (var item in pp.Info)
      item.IsSelected = select;
  }

  private void OnGotFocus(object sender, RoutedEventArgs e)
  {
    NumericEdit ne = sender as NumericEdit;
    if (ne?.DataContext is not ProductionPlanInfo ppi)
      return;

    ProductionPlan pp = null;
    // Finds the plan owning this info row by matching Program, and the outer loop stops once one
    // is found.
    foreach (var x in UILib.ProductionPlans)
    {
      if (pp is not null)
        break;
      foreach (var a in x.Info)
      {
        if (a.Program == ppi.Program)
        {
          pp = x;
          break;
        }
      }
    }

    if (pp is null || pp.State == ProductionPlan.EState.Active)
      return;

    ne.IsReadOnly = false;

    // The Tag tells the target field from the actual field. Target may range from the actual count
    // to 999, so actual 5 gives 5..999, while actual ranges from 0 to the target.
    bool isTarget = ne.Tag.ToString() == "Target";
    ne.Min = isTarget ? ppi.Actual : 0;
    ne.Max = isTarget ? 999 : ppi.Target;
  }

  private void OnLostFocus(object sender, RoutedEventArgs e)
  {
    NumericEdit ne = sender as NumericEdit;
    ne.IsReadOnly = true;
    if (ne?.DataContext is not ProductionPlanInfo ppi)
      return;
    // Reports the edited row to UpdateQuantity, if a handler is set.
    UILib.UpdateQuantity?.Invoke(ppi);
  }

  private void OnLockBtnClick(object sender, RoutedEventArgs e)
  {
    var pp = (sender as Button).DataContext as ProductionPlan;
    bool makeActive = pp is not null && pp.State == ProductionPlan.EState.NotActive;
    var ppActive = UILib.ProductionPlans.FirstOrDefault(x => x.State == ProductionPlan.EState.Active);

    // Activation is refused while another plan is active. Otherwise the state flips, UpdateLTT
    // runs on activation, and all plans are saved to a fixed file.
    if (makeActive && ppActive is not null)
      Toast.Error(EMsg.OnePPShouldBeActive.X());
    else
    {
      pp.State = makeActive ? ProductionPlan.EState.Active : ProductionPlan.EState.NotActive;
      if (makeActive)
        UILib.UpdateLTT?.Invoke();

      Sys.SaveCurl(UILib.ProductionPlans, @"C:\ProgramData\Lanmetec\Vulcan\Data\ProductionPlan.curl");
    }
  }
}
