/*
 * Wraps an NCDrawingElement in a clipped, focusable Border and passes its properties and methods
 * straight through to that element. The element sits inside a Grid. In the full player an axis
 * indicator panel is layered over it in a bottom corner, bottom-left normally and bottom-right in
 * portrait mode. In mini-player mode the axis panel is left out and sheet dimension labels are
 * switched off.
 */
using Flux.API;
using static System.Math;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;

namespace CAMLib
{
    public class NCDrawingControl : Border
    {
        private Grid mPanel;

        public NCDrawingControl(NCDrawing drawing, Size2 sheetSize, Size2 machineSize, bool displayContourClr = false, bool isMiniPlayer = false)
        {
            // Clipping keeps the zoomed and panned drawing inside the border's bounds.
            ClipToBounds = true;
            Focusable = true;
            Child = mPanel = new Grid();

            // The negated isMiniPlayer flag is passed as displaySheetDim, so only the full player
            // shows sheet dimensions.
            DwgElement = new NCDrawingElement(drawing, sheetSize, machineSize, !isMiniPlayer, displayContourClr);
            mPanel.Children.Add(DwgElement);

            if (!isMiniPlayer) DrawAxisPanel();
        }

        /// <summary>
        /// Crta panel prikaza osi
        /// </summary>
        private void DrawAxisPanel()
        {
            var panel = new DockPanel() { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(5) };
            bool isPortraitMode = Lib.IsPortraitMode;
            // Portrait mode moves the panel to the right, and the negative right margin pushes it
            // slightly past the edge to make room for the rotated arrows.
            if (isPortraitMode)
            {
                panel.HorizontalAlignment = HorizontalAlignment.Right;
                panel.Margin = new Thickness(5, 5, -5, 5);
            }

            Path arrow = new Path() { Stroke = Brushes.Black, Data = Geometry.Parse("M 5,5 L 30,5 L 25,0 M 30,5 L 25,10 M 5,5 L 5,-20 L 0,-15 M 5,-20 L 10,-15 ") };
            if (isPortraitMode)
            {
                // The arrows are turned by -90 degrees to match the -90 degree view rotation that
                // ZoomExtents applies in portrait mode.
                arrow.RenderTransform = new RotateTransform(-90);
                arrow.Margin = new Thickness(30, 0, 0, 0);

            }
            panel.Children.Add(arrow);
            DockPanel.SetDock(arrow, Dock.Bottom);

            // Because the view is rotated in portrait, the axis labels swap: the upper label
            // becomes X and the lower one Y.
            TextBlock text = new TextBlock()
            {
                Margin = isPortraitMode ? new Thickness(32, 0, 0, 18) : new Thickness(2, 0, 0, 15),
                Text = isPortraitMode ? "X" : "Y",
                Foreground = Brushes.Black
            };
            panel.Children.Add(text);
            DockPanel.SetDock(text, Dock.Top);

            TextBlock text1 = new TextBlock()
            {
                Margin = isPortraitMode ? new Thickness(-2, 0, 0, -2) : new Thickness(35, 0, 0, -10),
                Text = isPortraitMode ? "Y" : "X",
                Foreground = Brushes.Black
            };
            // The lower label is added without a dock setting, so the DockPanel places it as its
            // last, filling child.
            panel.Children.Add(text1);
            mPanel.Children.Add(panel);
        }


        public NCDrawingElement DwgElement { get; private set; }

        public double Progress { get => DwgElement.Progress; set => DwgElement.Progress = value; }

        public bool ShowLaserHead { get => DwgElement.ShowLaserHead; set => DwgElement.ShowLaserHead = value; }

        public double GeometryRotation
        {
            get => DwgElement.GeometryRotation; 
            set
            {
                if (DwgElement.GeometryRotation == value) return;
                DwgElement.GeometryRotation = value;
            }
        }

        /// <summary>
        /// Write-only, since callers only switch the work-area offset on or off.
        /// </summary>
        public bool TransformWorkArea { set => DwgElement.TransformWorkArea = value; }

        public Matrix Xfm { get => DwgElement.Xfm; set => DwgElement.Xfm = value; }

        //==================================================================       
        //==================================================================       
        //==================================================================       
        //Public Methods

        /// <summary>
        /// Obojava outline segmenta u zelenu
        /// </summary>
        public void HighlightSegment(NCDrawing.NCSegment segment)
        {
            // A null segment is passed on as a null list, which clears the current highlight.
            List<NCDrawing.NCSegment> segs = null;
            if (segment is not null)
            {
                segs = new List<NCDrawing.NCSegment>();
                segs.Add(segment);
            }
            HighlightSegments(segs);
        }

        /// <summary>
        /// Obojava outline segmenta u zelenu
        /// </summary>
        public void HighlightSegments(IEnumerable<NCDrawing.NCSegment> segments)
            => DwgElement.HighlightSegments(segments);

        /// <summary>
        /// Crtanje novog drawinga
        /// </summary>
        public void Redraw(NCDrawing drawing) => DwgElement.Redraw(drawing);

        /// <summary>
        /// Poništavanje crtanja sheet-a i work area-e
        /// </summary>
        public void RedrawSheetAndWorkArea() => DwgElement.RedrawSheetAndWorkArea();

        /// <summary>
        /// Mjestimično prikazuje laser head na točki point
        /// </summary>
        public void UpdateLaserHeadPos(Point point) => DwgElement.UpdateLaserHeadPos(point);

        /// <summary>
        /// Obnova crtanja traversa
        /// </summary>
        public void UpdateTraverse() => DwgElement.DrawTraverse();

        /// <summary>
        /// Prilagodba veličine crteža veličini kontrola
        /// </summary>
        public void ZoomExtents() => DwgElement.ZoomExtents();
    }
}
