/*
 * Builds a program-folder browser with four parts: a title showing the folder path relative to its
 * root, a search button and box, a vertical toolbar, and a FolderView holding the files. The
 * toolbar shows one of two command sets. The normal set is the caller's commands from
 * VerticalBarCmds plus default scroll buttons, and without the repository link a file manager
 * button. The files set is shown while FilesMode is true. Search state is held by the button
 * image, which switches between the search and cancel icons, and by whether the search box is
 * enabled.
 */
using CAMLib;
using Flux.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CUILib
{
   public class ProgList : UserControl
   {
      public FolderView FolderView;

      public event Action<int> VerticalToolBarClicked;

      const double ToolBarSideMargin = 10;
      const double ToolBarTopMargin = 20;
      const double TitleLeftMargin = 15;
      const double TitleRightMargin = 30;
      const double TitleBottomMargin = 5;
      const double TitleHeight = 25;

      /// <summary>
      /// The caller's toolbar commands with the defaults appended. It is null until VerticalBarCmds
      /// is assigned.
      /// </summary>
      List<string> mCmds;
      /// <summary>
      /// Buttons appended after the caller's commands. Their order decides how OnVerticalBarClicked
      /// maps a button index back to a command.
      /// </summary>
      ECmd[] mDefaultCmds = new[] { ECmd.FileManager, ECmd.ScrollUp, ECmd.ScrollDown };
      bool miDXF;
      TextBlock mProgram;
      TextBox mSearchEdit;
      Image mImg;
      ImageSource mSearchImgSrc, mCancelImgSrc;
      bool mFilesMode = false;
      /// <summary>
      /// Files-mode commands, indexed directly by the toolbar button index. The DXF list has no
      /// Clone or Export.
      /// </summary>
      ECmd[] mFileCmds;
      bool miPraxisLink;

      public ProgList(bool iDXFList = false)
      {
         miDXF = iDXFList;
         miPraxisLink = Settings.IsPraxisLinkActive;
         var dp = new DockPanel { Margin = new Thickness(0, 0, 0, TitleHeight) };
         var dp2 = new DockPanel { Margin = new Thickness(0, 0, 350, ToolBarSideMargin) };

         mProgram = new TextBlock
         {
            Text = GetTitle(),
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = 20,
            Margin = new Thickness(TitleLeftMargin, 0, TitleRightMargin, TitleBottomMargin),
            Foreground = UILib.HeaderText,
            FontFamily = UILib.BigFont,
            Height = TitleHeight
         };
         SetToolTip();
         // PrgFolder starts as the configured folder, read back from the tooltip that SetToolTip
         // just set.
         PrgFolder = mProgram.ToolTip.ToString();

         mFileCmds = miDXF ?
            new[] { ECmd.Rename, ECmd.Delete, ECmd.Organize, ECmd.Back, ECmd._unused_, ECmd.ScrollUp, ECmd.ScrollDown } :
            new[] { ECmd.Rename, ECmd.Delete, ECmd.Clone, ECmd.Export, ECmd.Organize, ECmd.Back, ECmd._unused_, ECmd.ScrollUp, ECmd.ScrollDown };

         // Placed 5 units left of the title text and centred on its height; with the margins above
         // this is (10, 12.5).
         ConnectionPt = new Point(mProgram.Margin.Left - 5, mProgram.Margin.Top + mProgram.Height / 2);

         dp2.Children.Add(mProgram); DockPanel.SetDock(mProgram, Dock.Left);

         mSearchImgSrc = ResUtils.GetImage("search.png");
         mCancelImgSrc = ResUtils.GetImage("VerySmallCancel.png");
         mImg = new Image { Source = mSearchImgSrc, Width = mSearchImgSrc.Width, Height = mSearchImgSrc.Height };
         var b = new Button
         {
            Name = UILib.EVNames.SearchBtn.ToString(),
            Style = ResUtils.GetResource("Res_ExpandOnClick") as Style,
            Content = mImg,
            Margin = new Thickness(3, 0, 3, 0),
         };

         dp2.Children.Add(b); DockPanel.SetDock(b, Dock.Right);


         mSearchEdit = new TextBox { Name = UILib.EVNames.SearchTB.ToString(), FontFamily = UILib.MonospacedFont, Height = 30 };
         // The handler is attached to a static keyboard event, so Enter on the on-screen keyboard
         // runs OnSearchClick in every ProgList created.
         AlphaNumericKeyboard.OnEnterClick += () => OnSearchClick();
         b.Click += (object a, RoutedEventArgs b) => OnSearchClick();

         // Clicking the title opens the folder organizer. It does nothing when the repository link
         // is active, or while search results are shown, because the search box is disabled then.
         mProgram.MouseDown += (s, e) 
            => { if (miPraxisLink) return; if (mSearchEdit.IsEnabled) Organize(miDXF); };

         dp2.Children.Add(mSearchEdit); DockPanel.SetDock(mSearchEdit, Dock.Right);
         DockPanel.SetDock(dp2, Dock.Top);
         dp.Children.Add(dp2);

         ToolBar = new VerticalToolbar
         {
            Name = UILib.EVNames.CreateVertBar.ToString(),
            VerticalContentAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(ToolBarSideMargin, ToolBarTopMargin, ToolBarSideMargin, 0)
         };
         ToolBar.Click += i => OnVerticalBarClicked(i);
         dp.Children.Add(ToolBar);
         DockPanel.SetDock(ToolBar, Dock.Right);

         var bdr = new Border { Background = UILib.FolderViewBgrd };
         this.FolderView = new FolderView(miDXF);
         this.FolderView.SelectionChanged += OnSelectionChanged;
         // A finished search writes its result text into the title, replacing the Searching
         // message.
         this.FolderView.SearchCompleted += (string s) => { mProgram.Text = s; UpdateScrollBtns(); };
         DockPanel.SetDock(this.FolderView, Dock.Right);
         bdr.Child = FolderView;
         dp.Children.Add(bdr);

         Content = dp;
         Loaded += (s, t) => UpdateScrollBtns();
         // Leaving the view while results are shown cancels the search and restores the folder
         // title; typed text that was not searched starts nothing.
         Unloaded += (s, e) => { if (mImg.Source == mCancelImgSrc) OnSearchClick(); };

         // Only the tooltip follows folder setting changes. The title is rebuilt by Organize and
         // when a search is cancelled, and PrgFolder only by Organize.
         Settings.PropertyChanged += (s, e) => { if (e.PropertyName.EndsWith("ProgramFolder")) SetToolTip(); };
      }

      public void Refresh(bool iCreate = false) => this.FolderView.Refill(null, iCreate);

      /// <summary>
      /// Toolbar buttons are found by command name, so the scroll buttons must exist in whichever
      /// command set is showing; both sets include them.
      /// </summary>
      public void UpdateScrollBtns()
      {
         string s = ECmd.ScrollUp.ToS();
         string s2 = ECmd.ScrollDown.ToS();
         if (!this.FolderView.CanScrollUp()) this.ToolBar.Disable(s); else ToolBar.Enable(s);
         if (!this.FolderView.CanScrollDown()) this.ToolBar.Disable(s2); else ToolBar.Enable(s2);
      }

      string GetTitle()
      {
         // Example: root C:\Progs splits to [C:, Progs] and folder C:\Progs\A\B to [C:, Progs, A,
         // B]. The title starts as Progs and adds each segment past the root's length, giving
         // Progs  •  A  •  B. A folder no deeper than the root gives just the root's last segment.
         var parts = Path.GetFullPath(miDXF ? Settings.DXFProgramFolder : Settings.ProgramFolder).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
         var root = Path.GetFullPath(miDXF ? Settings.DXFProgramRootFolder : Settings.ProgramRootFolder).Split('\\');
         var s = root.Last();
         for (int i = root.Length; i < parts.Length; i++)
         {
            if (s.Length > 0) s += "  •  ";
            s += parts[i];
         }

         return s;
      }

      void SetToolTip() => mProgram.ToolTip = miDXF ? Settings.DXFProgramFolder : Settings.ProgramFolder;

      void OnVerticalBarClicked(int id)
      {
         ECmd iToolCmd;
         // In files mode the button index maps straight into mFileCmds.
         if (FilesMode)
            iToolCmd = mFileCmds[id];
         else
         {
            // The default commands are the last buttons (with the link active, without
            // FileManager). Indices below the defaults belong to the caller and are raised
            // through VerticalToolBarClicked.
            int i = id - (VerticalBarCmds.Count - mDefaultCmds.Length);
            // Example: two caller commands and three defaults give a count of five. Button 3 gives
            // i = 1, which is ScrollUp, while button 1 gives -1 and is passed to the caller
            // unchanged.
            if (i < 0) { VerticalToolBarClicked?.Invoke(id); return; }
            iToolCmd = mDefaultCmds[i];
         }
         switch (iToolCmd)
         {
            case ECmd.Rename:
               FolderView.Rename(ToolBar.Position);
               break;

            case ECmd.Delete:
               this.FolderView.Delete();
               UpdateScrollBtns();
               UpdateStatus();
               break;

            // Switching modes replaces the toolbar commands through the FilesMode setter.
            case ECmd.FileManager:
               FilesMode = true;
               break;

            case ECmd.Back:
               FilesMode = false;
               break;

            case ECmd.Export:
               string s = this.FolderView.DoExport();
               // An empty result leaves the previous export folder in place.
               if (!String.IsNullOrEmpty(s)) Settings.ExportFolder = s;
               break;

            case ECmd.Clone:
               FolderView.DoClone();
               UpdateScrollBtns();
               break;

            case ECmd.Organize:
               Organize(miDXF);
               break;

            case ECmd.ScrollDown:
               this.FolderView.Scroll(false);
               UpdateScrollBtns();
               break;

            case ECmd.ScrollUp:
               this.FolderView.Scroll(true);
               UpdateScrollBtns();
               break;

            case ECmd._unused_:
               break;

            case ECmd.Cancel:
               break;
         }
      }

      void OnSearchClick()
      {
         // An empty box returns here whether a search is being started or cancelled.
         if (string.IsNullOrEmpty(mSearchEdit.Text)) return;
         // The assignment both records and tests the state. The cancel icon means results are
         // shown, so the box is re-enabled and the search ends. Otherwise the box is disabled
         // while the new search runs, which also blocks title clicks.
         if ((mSearchEdit.IsEnabled = mImg.Source == mCancelImgSrc))
         {
            FolderView.StopSearch();
            mProgram.Text = GetTitle();
            FolderView.Reset(true);
            // In files mode the selection count is shown again; otherwise the status line is
            // cleared.
            if (FilesMode) UpdateStatus(); else ResetStatus();
            mSearchEdit.Clear();
            mSearchEdit.IsEnabled = true;
            mImg.Source = mSearchImgSrc;
            UpdateScrollBtns();
         }
         else
         {
            mProgram.Text = EMsg.Searching.X();
            mImg.Source = mCancelImgSrc;
            FolderView.StartSearch(mSearchEdit.Text);
         }
      }

      void Organize(bool iDXF)
      {
         FolderOrganizer.Run(iDXF);
         // The organizer may change the configured folder, so PrgFolder and the title are read
         // again afterwards.
         PrgFolder = iDXF ? Settings.DXFProgramFolder : Settings.ProgramFolder;
         UpdateScrollBtns();
         mProgram.Text = GetTitle();
         if (FilesMode)
            UpdateStatus();
      }

      public void ResetStatus() { UILib.UpdateStatus?.Invoke(""); }

      void OnSelectionChanged() { if (FolderView.AllowMultipleSelection) UpdateStatus(); }

      void UpdateStatus()
      {
         int i = FolderView.SelectedFiles.Count();
         // The count picks the message. Zero gives the no-files text, and one or more fill the
         // count into the matching format.
         UILib.UpdateStatus?.Invoke(i switch
         {
            0 => EMsg.NoFilesSelected.X(),
            1 => String.Format(EMsg.OneFileSelected.X(), i),
            _ => String.Format(EMsg.FilesSelected.X(), i),
         });
      }

      public Point ConnectionPt { get; private set; }
      public string PrgFolder { get; private set; }
      public string SelectedFile { get => FolderView.SelectedFile; }
      public double VerticalBarWidth { set => ToolBar.Width = value; }
      public VerticalToolbar ToolBar { get; private set; }

      public bool FilesMode
      {
         get { return mFilesMode; }

         set
         {
            if (mFilesMode == value) return; // no change
            // For program lists, files mode also turns multiple selection in the FolderView on or
            // off. DXF lists keep their selection mode.
            if (!miDXF) mFilesMode = FolderView.AllowMultipleSelection = value; else mFilesMode = value;
            // Leaving files mode shows mCmds, so VerticalBarCmds must be assigned before FilesMode
            // is set back to false.
            ToolBar.Cmds = (mFilesMode ? mFileCmds.Select(a => a.ToS()) : mCmds).ToArray();

            if (FilesMode)
               UpdateStatus();
            else if (!miDXF)
               FolderView.UpdateStatus();
            UpdateScrollBtns();
         }
      }

      public List<string> VerticalBarCmds
      {
         get => mCmds;
         set
         {
            mCmds = value;
            // With the repository link active, the file manager button is dropped permanently.
            // This also shrinks the offset used in OnVerticalBarClicked.
            if (miPraxisLink) mDefaultCmds = new[] { ECmd.ScrollUp, ECmd.ScrollDown };
            // The defaults are appended to the list the caller passed in, so that list grows too,
            // and assigning the same list twice adds the defaults twice.
            mCmds.AddRange(mDefaultCmds.Select(a => a.ToS()));
            ToolBar.Cmds = mCmds.ToArray();
         }
      }
   }
}
