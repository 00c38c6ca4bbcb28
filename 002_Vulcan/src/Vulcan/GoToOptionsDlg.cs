/*
 * Moves an NC drawing editor's Progress forward or backward by one segment, contour or part when
 * the user picks a radio option and clicks Next or Previous. The whole part of Progress is read as
 * the current segment index. A jump writes the target segment's Index plus the fixed offset mLie,
 * or writes 0 or the segment count at either end. Each jump also updates LineNum and
 * CurrentSegment for the caller to read. The constructor copies the contours and parts and builds
 * the controls. Loaded then shifts the window next to its start position, and OnClosed undoes
 * every handler and the drag support.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CAMLib;
using CUILib;

namespace Vulcan
{
    public class GoToOptionsDlg : Window
    {
        private RadioButton mSegBtn, mContourBtn, mPartBtn;
        /// <summary>
        /// Fractional offset added to a segment Index when writing Progress, so a jump to segment 7
        /// with 0.5 sets 7.5, and (int)Progress still gives 7 on the next click.
        /// </summary>
        private double mLie = 0;
        private bool miSingleBorder = false;
        private NCDrawing.NCSegment[] mSegs;
        /// <summary>
        /// Copies of the code file's contours and parts taken at construction. Navigation uses
        /// their order: the position in mContours decides the next and previous contour.
        /// </summary>
        private List<NCContour> mContours;
        private List<NCPart> mParts;
        private NCDwgEditor mNCDwgEditor;
        private NCCodeFile mNCCodeFile;
        private List<Button> mButtons = new List<Button>();

        public GoToOptionsDlg( NCCodeFile nCCode, NCDwgEditor ncDwgEditor, double lie )
        {
            miSingleBorder = CUILib.Experimental.IsSingleBorderActive;

            if (miSingleBorder)
            {
                this.WindowStyle = WindowStyle.None;
            }

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Topmost = true;
            this.mLie = lie;
            this.Style = CUILib.ResUtils.GetResource("VulcanDialog") as Style;
            this.AllowDrag();

            mNCCodeFile = nCCode;
            mSegs = mNCCodeFile.Drawing.Segs;
            mContours = new List<NCContour>(mNCCodeFile.Contours);
            mParts = new List<NCPart>(mNCCodeFile.Parts);
            mNCDwgEditor = ncDwgEditor;
            Init();

            Loaded += SetMargin;

            MouseManager.CloseOnClickOutside(this);
        }

        override protected void OnClosed( EventArgs e )
        {
            base.OnClosed(e);
            Loaded -= SetMargin;
            mButtons?.ForEach(a => a.Click -= OnBtnClick);
            this.DetachDrag();
        }

        void Init()
        {
            var dpParent = new DockPanel()
            {
                Width = 250,
                Height = 140
            };
            Content = dpParent;
            StackPanel parent = new StackPanel
            {
                Margin = new Thickness(10)
            };

            StackPanel spOptions = new StackPanel();
            mSegBtn = new RadioButton()
            {
                Content = ((ECmd)ECmd.Segment).X(),
                Margin = new Thickness(5, 5, 5, 5),
                IsChecked = true,
                FontSize = 17.0,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            spOptions.Children.Add(mSegBtn);

            mContourBtn = new RadioButton()
            {
                Content = ((ECmd)ECmd.Contour).X(),
                Margin = new Thickness(5, 5, 5, 5),
                FontSize = 17.0,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            spOptions.Children.Add(mContourBtn);

            // The part option is collapsed, so it can only be checked from code.
            mPartBtn = new RadioButton()
            {
                Content = ((ECmd)ECmd.Part).X(),
                Margin = new Thickness(5, 5, 5, 5),
                FontSize = 17.0,
                Visibility = Visibility.Collapsed
            };
            spOptions.Children.Add(mPartBtn);

            parent.Children.Add(spOptions);

            //add next prev
            var dpNEXTnPREV = new DockPanel()
            {
                LastChildFill = false,
                Background = UILib.PromptBoxFooter
            };
            // The button Tag holds these strings, and OnBtnClick compares it with the Next string
            // to choose a direction.
            var vals = new string[] { ECmd.Next.ToS(), ECmd.Previous.ToS() };

            for ( int i = 0 ; i < vals.Length ; i++ )
            {
                var Img = new Image()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Stretch = Stretch.Uniform,
                    Height = 35,
                    Width = 35,
                    Source = ResUtils.GetImage(ResUtils.GetImageName(vals[i])),
                };
                var btn = new Button()
                {
                    Content = Img,
                    Padding = new Thickness(0),
                    Style = CUILib.ResUtils.GetResource("Res_ExpandOnClick") as Style,
                    Tag = vals[i]
                };
                if (i == 1)
                {
                    btn.Margin = new Thickness(0, 0, 5, 0);
                }
                mButtons.Add(btn);
                btn.Click += OnBtnClick;
                dpNEXTnPREV.Children.Add(btn);
                // Docking each button to the right in turn puts Next at the far right with
                // Previous to its left.
                DockPanel.SetDock(btn, Dock.Right);
            }
            dpParent.Children.Add(dpNEXTnPREV);
            // The footer and then the separator line are docked to the bottom before the options
            // panel is added, so the options take the remaining space above them.
            DockPanel.SetDock(dpNEXTnPREV, Dock.Bottom);
            var line = new RLine(Brushes.Gray, 1, false);
            dpParent.Children.Add(line);
            DockPanel.SetDock(line, Dock.Bottom);

            dpParent.Children.Add(parent);
        }

        /// <summary>
        /// Reads the checked radio option and the direction from the clicked button and moves
        /// Progress. If no target is found, the state is left as it was.
        /// </summary>
        private void OnBtnClick( object sender, RoutedEventArgs e )
        {
            var senderBtn = sender as Button;
            var isNEXT = senderBtn.Tag.ToString() == ECmd.Next.ToS();
            var segBtnChecked = mSegBtn.IsChecked.GetValueOrDefault();
            var ctrBtnChecked = mContourBtn.IsChecked.GetValueOrDefault();
            var prtBtnChecked = mPartBtn.IsChecked.GetValueOrDefault();

            if (isNEXT)
            {
                if (segBtnChecked)
                {
                    NCDrawing.NCSegment seg = null;
                    var segIdx = (int)mNCDwgEditor.Progress;
                    // Takes the next part-contour segment after the current one. With Progress
                    // 4.3, segIdx is 4 and the first PartContour segment with Index above 4, say
                    // 7, becomes current.
                    seg = mSegs.FirstOrDefault(x => x.Index > segIdx && x.SegType == NCDrawing.ESegmentType.PartContour);
                    if(seg != null)
                    {
                        mNCDwgEditor.Progress = seg.Index + mLie;
                        LineNum = seg.CallStack.LineNo;
                        CurrentSegment = seg;
                    }
                }
                else if (ctrBtnChecked)
                {
                    NCDrawing.NCSegment seg = null;
                    var segIdx = (int)mNCDwgEditor.Progress;
                    // At the very start there is no current contour, so the jump goes to the last
                    // part-contour segment of the first contour.
                    if (segIdx == 0)
                    {
                        // With no contours there is nothing to go to.
                        seg = mContours.FirstOrDefault()?.Segments.LastOrDefault(x => x.SegType == NCDrawing.ESegmentType.PartContour);
                        if(seg != null)
                        {
                            mNCDwgEditor.Progress = seg.Index + mLie;
                            LineNum = seg.CallStack.LineNo;
                            CurrentSegment = seg;
                        }
                        return;
                    }
                    else
                        seg = mSegs.FirstOrDefault(x => x.Index == segIdx);
                    if (seg != null)
                    {
                        var contourIdx = mContours.IndexOf(x => x.Id == seg.ContourID);
                        if (contourIdx != -1)
                        {
                            if (contourIdx < (mContours.Count - 1))
                            {
                                var c = mContours[contourIdx + 1];
                                // Scans the next contour from its end and takes the first non-null
                                // segment, so the view lands on that contour's last segment.
                                for (int i = c.Segments.Length - 1 ; i >= 0 ; i--)
                                {
                                    seg = c.Segments[i];
                                    if(seg != null)
                                    {
                                        mNCDwgEditor.Progress = seg.Index + mLie;
                                        LineNum = seg.CallStack.LineNo;
                                        CurrentSegment = seg;
                                        return;
                                    }
                                }
                            }
                            else if (contourIdx == (mContours.Count - 1))
                            {
                                // From the last contour, Next moves Progress to the segment count,
                                // past every segment. The Previous branches check for this end
                                // value.
                                mNCDwgEditor.Progress = mSegs.Length;
                                LineNum = seg.CallStack.LineNo;
                                CurrentSegment = seg;
                            }
                        }
                    }
                }
                else if (prtBtnChecked)
                {
                    NCDrawing.NCSegment seg = null;
                    int segIdx = (int)mNCDwgEditor.Progress;
                    if (segIdx == 0)
                    {
                        // With a single part, segIdx is moved to that part's last part-contour
                        // segment, and the normal lookup below continues from there. With several
                        // parts, the first part's first contour is the target.
                        if (mParts.Count == 1)
                        {
                            seg = mParts[0].Contours.Last().Segments.LastOrDefault(x => x.SegType == NCDrawing.ESegmentType.PartContour);
                            if (seg == null)
                            {
                                return;
                            }
                            else
                            {
                                segIdx = seg.Index;
                            }
                        }
                        else
                        {
                            seg = mParts.FirstOrDefault()?.Contours[0].Segments.LastOrDefault(x => x.SegType == NCDrawing.ESegmentType.PartContour);
                            if (seg != null)
                            {
                                mNCDwgEditor.Progress = seg.Index + mLie;
                                LineNum = seg.CallStack.LineNo;
                                CurrentSegment = seg;
                            }
                            return;
                        }
                    }
                    seg = mSegs.FirstOrDefault(x => x.Index == segIdx);
                    if (seg != null)
                    {
                        var contourIdx = mContours.IndexOf(x => x.Id == seg.ContourID);
                        if (contourIdx != -1)
                        {
                            if (contourIdx < (mContours.Count - 1))
                            {
                                var contour = mContours[contourIdx + 1];
                                // Finds the part that owns the next contour and jumps to that
                                // part's last contour, so a whole part is skipped at once.
                                var idx = mParts.FindIndex(x => x.Contours.Contains(contour));
                                contour = mParts[idx].Contours.Last();
                                // Walks segment indices from the contour's last segment down to
                                // its first and reads mSegs by index. This needs each segment to
                                // sit in mSegs at the position equal to its Index.
                                for (int i = contour.Segments.Last().Index ; i >= contour.Segments[0].Index ; i--)
                                {
                                    seg = mSegs[i];
                                    if(seg != null)
                                    {
                                        mNCDwgEditor.Progress = seg.Index + mLie;
                                        LineNum = seg.CallStack.LineNo;
                                        CurrentSegment = seg;
                                        return;
                                    }
                                }
                            }
                            else if (contourIdx == (mContours.Count - 1))
                            {
                                mNCDwgEditor.Progress = mSegs.Length;
                                LineNum = seg.CallStack.LineNo;
                                CurrentSegment = seg;
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // Previous does nothing while Progress is below 1, because there is nothing before
                // the start.
                if (mNCDwgEditor.Progress >= 1)
                {
                    if (segBtnChecked)
                    {
                        NCDrawing.NCSegment seg = null;
                        var segIdx = (int)mNCDwgEditor.Progress;
                        bool foundSeg = false;
                        seg = mSegs.LastOrDefault(x => x.Index < segIdx && x.SegType == NCDrawing.ESegmentType.PartContour);
                        if(seg != null)
                        {
                            foundSeg = true;
                            mNCDwgEditor.Progress = seg.Index + mLie;
                            LineNum = seg.CallStack.LineNo;
                            CurrentSegment = seg;
                        }
                        if (!foundSeg)
                        {
                            mNCDwgEditor.Progress = 0.0;
                            LineNum = 0;
                            CurrentSegment = mSegs[0];
                            return;
                        }
                    }
                    else if (ctrBtnChecked)
                    {
                        NCDrawing.NCSegment seg = null;
                        var segIdx = (int)mNCDwgEditor.Progress;
                        // At the end position set by Next, no segment has that Index, so the last
                        // part-contour segment stands in as the current one.
                        if (segIdx == mSegs.Length)
                        {
                            seg = mSegs.LastOrDefault(x => x.Index < segIdx && x.SegType == NCDrawing.ESegmentType.PartContour);
                        }
                        else
                            seg = mSegs.FirstOrDefault(x => x.Index == segIdx);
                        if (seg != null)
                        {
                            var contourIdx = mContours.IndexOf(x => x.Id == seg.ContourID);
                            if (contourIdx != -1)
                            {
                                // Jumps to the previous contour's last non-null segment. From the
                                // first contour, it resets to the start instead.
                                if (contourIdx >= 1)
                                {
                                    var c = mContours[contourIdx - 1];
                                    for (int i = c.Segments.Length - 1 ; i >= 0 ; i--)
                                    {
                                        seg = c.Segments[i];
                                        if(seg != null)
                                        {
                                            mNCDwgEditor.Progress = seg.Index + mLie;
                                            LineNum = seg.CallStack.LineNo;
                                            CurrentSegment = seg;
                                            return;
                                        }
                                    }
                                }
                                else if (contourIdx == 0)
                                {
                                    mNCDwgEditor.Progress = 0.0;
                                    LineNum = 0;
                                    CurrentSegment = mSegs[0];
                                    return;
                                }
                            }
                        }
                    }
                    else if (prtBtnChecked)
                    {
                        NCDrawing.NCSegment seg = null;
                        var segIdx = (int)mNCDwgEditor.Progress;
                        // At the end with only one part, Previous goes straight back to the start.
                        if (segIdx == mSegs.Length)
                        {
                            if (mParts.Count == 1)
                            {
                                mNCDwgEditor.Progress = 0.0;
                                LineNum = 0;
                                CurrentSegment = mSegs[0];
                                return;
                            }
                            else
                            {
                                seg = mSegs.LastOrDefault(x => x.Index < segIdx && x.SegType == NCDrawing.ESegmentType.PartContour);
                            }
                        }
                        else
                        {
                            seg = mSegs.FirstOrDefault(x => x.Index == segIdx);
                        }
                        if (seg != null)
                        {
                            var contourIdx = mContours.IndexOf(x => x.Id == seg.ContourID);
                            if (contourIdx != -1)
                            {
                                if (contourIdx >= 1)
                                {
                                    // Looks up the part that owns the previous contour. For the
                                    // first part, it lands on that part's own last contour;
                                    // otherwise it lands on the preceding part's last contour.
                                    // With parts P0{C0,C1} and P1{C2,C3}, a click from C3 looks at
                                    // C2 in P1 and so lands on C1.
                                    var contour = mContours[contourIdx - 1];
                                    var idx = mParts.FindIndex(x => x.Contours.Contains(contour));
                                    if (idx >= 0)
                                    {
                                        if (idx == 0)
                                        {
                                            contour = mParts[idx].Contours.Last();
                                        }
                                        else
                                        {
                                            contour = mParts[idx - 1].Contours.Last();
                                        }
                                        for (int i = contour.Segments.Last().Index ; i >= contour.Segments[0].Index ; i--)
                                        {
                                            seg = mSegs[i];
                                            if(seg != null)
                                            {
                                                mNCDwgEditor.Progress = seg.Index + mLie;
                                                LineNum = seg.CallStack.LineNo;
                                                CurrentSegment = seg;
                                                return;
                                            }
                                        }
                                    }
                                }
                                else if (contourIdx == 0)
                                {
                                    mNCDwgEditor.Progress = 0.0;
                                    LineNum = 0;
                                    CurrentSegment = mSegs[0];
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once the size is known. It moves the window left by its own width, 10 less with the
        /// single border, and up by half its height. The window then ends just right of the
        /// position it had before loading and is vertically centred on it.
        /// </summary>
        private void SetMargin( object sender, System.Windows.RoutedEventArgs e )
        {
            Left = Left - (ActualWidth - (miSingleBorder ? 10 : 0));
            Top = Top - (ActualHeight / 2.0);
        }

        /// <summary>
        /// Program line of the segment last jumped to, read from its call stack. It is 0 after a
        /// reset to the start.
        /// </summary>
        public int LineNum { get; private set; } = 0;

        public NCDrawing.NCSegment CurrentSegment { get; private set; }
    }
}
