/*
 * A dialog for editing a list of named numbers, shown as one label and one NumericEdit per entry
 * under a "Dimensions" heading, with an OKCancel footer. The caller passes the list in and reads
 * the results back from Parameters, which holds that same list object. Each edit writes its value
 * back when it loses focus, matched to its entry by its position in mEdits. The footer's Clicked
 * sets DialogResult.
 */
using CAMLib;
using CUILib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Vulcan
{
   public class ParamsDlg : Window
   {
      public ParamsDlg(List<(string, double)> parameters)
      {
         WindowStartupLocation = WindowStartupLocation.CenterOwner;
         Background = UILib.CtrlBgrd;
         Style = ResUtils.GetResource("VulcanDialog") as Style;
         // Set before Init, because Init builds one row for each entry.
         Parameters = parameters;
         Init();
      }

      protected override void OnClosed(EventArgs e)
      {
         base.OnClosed(e);

         if (mOKCancel != null)
            mOKCancel.Clicked -= SetDlgRes;

         // mEdits is created where it is declared, so it is normally present here.
         mEdits?.ForEach((a) => a.LostFocus -= OnLostFocus);
      }

      #region Functions
      void Init()
      {
         DockPanel doc = new() { Width = 200 };

         void AddChild(UIElement elem)
         {
            doc.Children.Add(elem);
            DockPanel.SetDock(elem, Dock.Top);
         }

         Content = doc;

         AddChild(new TextBlock()
         {
            Text = "Dimensions",
            FontSize = UILib.Size20,
            Margin = new Thickness(5)
         });

         // Rows are added in list order, so mEdits[i] pairs with Parameters[i].
         foreach ((string, double) tuple in Parameters)
         {
            StackPanel column = new()
            {
               Orientation = Orientation.Horizontal,
               Height = 40,
               Margin = new Thickness(5)
            };

            // mTxtBlock is overwritten on each pass and ends up holding the last row's label.
            mTxtBlock = new TextBlock()
            {
               Text = tuple.Item1,
               Margin = new Thickness(0, 0, 10, 0),
               FontSize = 17,
               Width = 50,
               TextAlignment = TextAlignment.Right
            };

            column.Children.Add(mTxtBlock);

            NumericEdit numEdit = new(tuple.Item2)
            {
               FontSize = 17,
               Width = 120,
               Height = 30,
               TextAlignment = TextAlignment.Left
            };
            numEdit.LostFocus += OnLostFocus;

            mEdits.Add(numEdit);
            column.Children.Add(numEdit);
            AddChild(column);
         }

         mOKCancel = new OKCancel();
         mOKCancel.Clicked += SetDlgRes;
         AddChild(mOKCancel);
      }

      private void OnLostFocus(object s, RoutedEventArgs t)
      {
         // The row index comes from the edit's position; a sender that is not in mEdits gives -1
         // and is ignored.
         int index = mEdits.IndexOf(s as NumericEdit);
         if (index < 0)
            return;
         Parameters[index] = (Parameters[index].Item1, Convert.ToDouble((s as TextBox).Text));
      }

      /// <summary>
      /// In a dialog shown with ShowDialog, setting DialogResult closes it: true for Done, false
      /// for Cancel.
      /// </summary>
      void SetDlgRes(bool iOK) => DialogResult = iOK;
      #endregion

      #region Data
      TextBlock mTxtBlock;
      List<NumericEdit> mEdits = new();
      OKCancel mOKCancel;
      public List<(string, double)> Parameters;
      #endregion
   }
}
