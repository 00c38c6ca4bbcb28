/*
 * Renders a CNC cutting drawing as a stack of WPF DrawingVisuals hosted directly by a
 * FrameworkElement, with a shared MatrixTransform that fits everything to the control. The
 * constructor builds the segment layout and traverse visuals, and the Loaded handler then fits the
 * view and inserts the machine work area and sheet beneath them. The Progress setter adds one
 * visual per processed segment on top of the layout, plus a partial visual for the current segment
 * and a laser-head marker. Those visuals are removed again when progress moves backwards. Zoom
 * changes only replace the transform matrix and rescale pen widths and font size, so the visuals
 * are not rebuilt; rotation changes reassign a RotateTransform on each child.
 */
using Flux.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using static System.Math;
using Point = System.Windows.Point;
using Matrix = System.Windows.Media.Matrix;
using LSTParser;

namespace CAMLib
{
    /// <summary>
    /// Hosts its own visuals in a VisualCollection, so WPF reaches them only through the
    /// GetVisualChild and VisualChildrenCount overrides at the end of the class.
    /// </summary>
    public class NCDrawingElement : FrameworkElement
    {
        /// <summary>
        /// Integer part is the number of fully drawn segments; the fractional part is how far along
        /// the next segment has been drawn.
        /// </summary>
        private double mProgress;
        private double mGeometryRotation;
        private bool mTransformWorkArea;

        /// <summary>
        /// Assigned as the element's RenderTransform; the Xfm property reads and writes its Matrix,
        /// so panning and zooming never redraw the visuals.
        /// </summary>
        private readonly MatrixTransform mRenderTransform;

        #region UI Refs
        /// <summary>
        /// Child order is the drawing order, with later children painted on top; Progress and
        /// RedrawSheetAndWorkArea both rely on the sheet and work area sitting below the layout
        /// visual.
        /// </summary>
        private readonly VisualCollection _children;
        #endregion

        #region Pens and Brushes

        private readonly Pen mProcessedPen;
        private readonly Pen mTraversePen;
        private readonly Pen mTraverseHighlightPen;
        private readonly Pen mHighlightPen;

        private readonly Pen mSheetPen;
        private readonly Pen mMarkingPen;
        private readonly Pen mLargeContourPen;
        private readonly Pen mMediumContourPen;
        private readonly Pen mSmallContourPen;
        private readonly Pen mVaporizePen;
        private readonly Pen mLaserPen;

        #endregion

        #region Drawing Fields 
        private double mFontSize;
        private bool mDisplayContourColor;
        private bool mDisplaySheetDim;

        private DrawingVisual mHighlightedSegments;
        private DrawingVisual mLaserHead;
        /// <summary>
        /// Frozen traverse geometry kept from DrawLayout, so DrawTraverse can rebuild the traverse
        /// visual without walking the segments again.
        /// </summary>
        private StreamGeometry mTraverseGeo;
        private DrawingVisual mSheet;
        private DrawingVisual mSheetDim;
        private DrawingVisual mTraverseSegs;
        private DrawingVisual mWorkArea;

        /// <summary>
        /// Holds one entry per visual that Progress adds, each storing the integer target that was
        /// active when that visual was added; moving backwards keeps the entries below the new
        /// target and removes the matching visuals.
        /// </summary>
        private List<int> mProgressTrack;

        #endregion

        #region Machine and Drawing
        private Size2 mSheetSize;
        private Size2 mMachineSize;
        private Typeface mTypeface;
        /// <summary>
        /// Set only for thumbnails; otherwise it keeps its default value and is used as-is for the
        /// sheet fill and glow.
        /// </summary>
        private Color mSheetBgrdColor;
        private NCDrawing mDrawing; 
        #endregion

        public NCDrawingElement(NCDrawing drawing, Size2 sheetSize, Size2 machineSize,
            bool displaySheetDim = true, bool displayContourClr = false, bool iThumbnail = false)
        {
            mDrawing = drawing;
            mSheetSize = sheetSize;
            mMachineSize = machineSize;
            mDisplayContourColor = displayContourClr;
            mDisplaySheetDim = displaySheetDim;

            mRenderTransform = new MatrixTransform();
            RenderTransform = mRenderTransform;

            _children = new VisualCollection(this);
            mProgressTrack = new List<int>();
            mTypeface = new Typeface("Segoe UI");

            // Contour colours as Lib.GetColor, highlight as ContourVM, processed traverse as ProgressVM.
            Pen NewPen(byte r, byte g, byte b) => new Pen(new SolidColorBrush(Color.FromRgb(r, g, b)), 1.0);
            mLargeContourPen = NewPen(0, 80, 0);
            mMediumContourPen = NewPen(192, 0, 87);
            mSmallContourPen = NewPen(255, 87, 87);
            mMarkingPen = NewPen(80, 0, 0);
            mVaporizePen = NewPen(128, 128, 180);
            mLaserPen = NewPen(89, 89, 89);
            mTraversePen = NewPen(105, 105, 105);
            mTraverseHighlightPen = NewPen(255, 255, 0);
            mProcessedPen = NewPen(255, 255, 0);
            mHighlightPen = Lib.IsLORMETORTheme ? NewPen(234, 104, 23) : NewPen(0, 191, 255);
            mSheetPen = NewPen(0, 0, 0);

            // Thumbnails get a dark sheet background and a light-grey pen for unclassified cut
            // segments.
            if (iThumbnail)
            {
                mSheetBgrdColor = Color.FromRgb(0x40, 0x40, 0x40);
                mLaserPen = new Pen(Brushes.LightGray, 1.0);
            }

            // The layout and traverse visuals are built immediately, but fitting has to wait for
            // Loaded because ZoomExtents divides ActualWidth and ActualHeight, which are zero
            // before layout.
            DrawLayout();
            Loaded += (object s, RoutedEventArgs e) => Draw();
        }

        //==================================================================       
        //==================================================================       
        //==================================================================       
        //Public Props

        public double Progress
        {
            get => mProgress;
            set
            {
                int segCount = mDrawing.SegCount;
                // Values equal to the current progress or beyond the segment count are ignored, so
                // setting progress to exactly SegCount is the furthest allowed.
                if (value == mProgress || value > segCount) return;

                int current = (int)mProgress;
                int target = (int)value;

                //Odredi index prvog segmenta
                if (value < mProgress)
                {
                    // Going backwards, only the tracked entries below the new integer target
                    // survive; the tracking list is in ascending order, so the scan stops at the
                    // first entry that is too large.
                    List<int> ts = new List<int>();
                    for (int i = 0; i < mProgressTrack.Count; i++)
                        if (mProgressTrack[i] < target) ts.Add(mProgressTrack[i]);
                        else break;

                    // The count of children to keep is the kept progress entries plus one, plus
                    // the traverse, the sheet (and its dimensions if shown) and the work area when
                    // those are visible. The RemoveRange below removes everything after that count.
                    int n = ts.Count + 1 + (Lib.TraverseVisibility ? 1 : 0);
                    n += Lib.SheetVisibility && !mSheetSize.IsZero ? mDisplaySheetDim ? 2 : 1 : 0;
                    n += Lib.MachineVisibility && !mMachineSize.IsZero ? 1 : 0;

                    // Example with traverse, sheet, dimensions and work area all visible and two
                    // kept entries: n = 2 + 1 + 1 + 2 + 1 = 7, so children from index 7 onward
                    // (later progress visuals, the highlight and the laser head) are removed.
                    _children.RemoveRange(n, _children.Count - n);

                    mProgressTrack = ts;
                    // Resumes drawing from the last kept entry, or from segment 0 when nothing was
                    // kept.
                    current = ts.LastOrDefault();
                }

                //Crtanje skopilatih segmenta
                for (; target > current; AddChild(DrawSegment(mDrawing[current++])), mProgressTrack.Add(target)) ;

                // The loop above leaves current equal to target, so fraction is the fractional
                // part of value; e.g. going from 0 to 2.5 adds whole segments 0 and 1 and leaves
                // fraction 0.5 for segment 2.
                double fraction = value - current;
                // When value equals SegCount there is no next segment, so the last segment is used
                // with fraction 0 and the laser head goes to its end point.
                bool last = current == segCount;
                if (last) current--;
                var seg = mDrawing[current];
                // Clockwise circles measure the fraction from the other end, so 0.3 of a clockwise
                // circle is drawn as 0.7 here.
                if (seg.IsCWCircle) fraction = 1.0 - fraction;
                // A partial visual is added and tracked only when some part of the segment is
                // covered.
                if (fraction.EQ(0d) == false)
                {
                    AddChild(DrawPartialSegment(seg, fraction));
                    mProgressTrack.Add(target);
                }

                // DrawLaserHead removes the previous marker first, so only one laser head stays in
                // the children.
                if (ShowLaserHead)
                {
                    Segment segment = seg.Seg;
                    AddChild(DrawLaserHead(segment.GetPointAt(last ? 1 : fraction).ToPoint()));
                }

                mProgress = value;
                // Triggers a re-render; the new visuals were added directly without a layout pass.
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Crtež rotiran za kut GeometryRotation
        /// </summary>
        public double GeometryRotation
        {
            get => mGeometryRotation;
            set
            {
                // Rotation is applied to the existing children and the fit is recomputed, because
                // the rotated drawing and sheet bounds change the extents.
                if (mGeometryRotation == value) return;
                mGeometryRotation = value;
                ApplyTransform();
                ZoomExtents();
            }
        }

        public double Scale { get; private set; }
        public bool ShowLaserHead { get; internal set; } = true;

        /// <summary>
        /// Transformira radni prostor obzirom na Flux workoffset
        /// </summary>
        public bool TransformWorkArea
        {
            get => mTransformWorkArea;
            set
            {
                if (mTransformWorkArea == value) return;
                mTransformWorkArea = value;
                RedrawSheetAndWorkArea();
            }
        }

        /// <summary>
        /// Postavlja transformacijsku matricu i oznaku crtanje
        /// </summary>
        public Matrix Xfm {
            get => mRenderTransform.Matrix;
            set
            {
                mRenderTransform.Matrix = value;
                // Scale is the on-screen length of a one-unit X vector, e.g. 4 when one drawing
                // unit spans four pixels.
                Scale = value.Transform(new Vector(1, 0)).Length;
                // Keeps text about 17 pixels high on screen; with Scale 4 the font size becomes
                // 4.25 drawing units. A zero scale leaves the previous size.
                if (Scale != 0) mFontSize = 17 / Scale;

                // Pen widths are in drawing units, so 1 / Scale keeps every outline one pixel wide
                // at any zoom; with Scale 4 each pen is 0.25 units thick.
                mSheetPen.Thickness = mLaserPen.Thickness = mTraversePen.Thickness = mVaporizePen.Thickness
                = mHighlightPen.Thickness = mMarkingPen.Thickness = mLargeContourPen.Thickness
                = mMediumContourPen.Thickness = mSmallContourPen.Thickness = mTraverseHighlightPen.Thickness = 1 / Scale;

                // The processed pen stays half again as wide as the others.
                mProcessedPen.Thickness = 1.5 / Scale;
            }
        }

        //==================================================================       
        //==================================================================       
        //==================================================================       
        //Public Methods

        /// <summary>
        /// Crta drawing
        /// </summary>
        public void Draw()
        {
            // Fitting must come first, because the sheet dimension text uses the font size set
            // when ZoomExtents assigns Xfm.
            ZoomExtents();
            RedrawSheetAndWorkArea();
        }

        /// <summary>
        /// Crtanje traversa
        /// </summary>
        internal void DrawTraverse()
        {
            if (Lib.TraverseVisibility)
            {
                // A new traverse visual is built from the stored geometry and appended on top;
                // when traverses are hidden, the last one built is removed instead.
                mTraverseSegs = new DrawingVisual();
                DrawingContext dc = mTraverseSegs.RenderOpen();
                dc.DrawGeometry(null, mTraversePen, mTraverseGeo);
                dc.Close();
                AddChild(mTraverseSegs);
            }
            else _children.Remove(mTraverseSegs);
        }

        /// <summary>
        /// Obojava segmente u zelenu boju
        /// </summary>
        public void HighlightSegments(IEnumerable<NCDrawing.NCSegment> segments)
        {
            // The selection is also stored on the drawing, so it is kept alongside the segment
            // data.
            mDrawing.HighlightedSegments = segments;

            if (mHighlightedSegments is not null)
            {
                // Only one highlight visual exists at a time; the previous one is removed before
                // anything else.
                _children.Remove(mHighlightedSegments);
                mHighlightedSegments = null;
            }

            // Passing null therefore just clears the current highlight.
            if (segments is null) return;

            // All highlighted segments share one visual, appended last so it paints over the
            // layout and progress visuals.
            mHighlightedSegments = new DrawingVisual();
            DrawingContext dc = mHighlightedSegments.RenderOpen();
            foreach (var segment in segments)
                dc.DrawGeometry(null, mHighlightPen, segment.Geometry);
            dc.Close();
            AddChild(mHighlightedSegments);
        }

        /// <summary>
        /// Crtanje novog drawing-a
        /// </summary>
        public void Redraw(NCDrawing drawing)
        {
            mDrawing = drawing;
            // Every visual is dropped, including progress visuals, highlight and laser head; the
            // sheet and work area are then drawn first so the new layout paints over them.
            _children.Clear();

            DrawMachineAndSheet();
            DrawLayout();
        }

        /// <summary>
        /// Redraw radnog prostor i sheeta
        /// </summary>
        public void RedrawSheetAndWorkArea()
        {
            ZoomExtents();
            // The three background visuals are taken out so the rest can be saved in their current
            // order.
            _children.Remove(mSheet);
            _children.Remove(mSheetDim);
            _children.Remove(mWorkArea);

            // The copy assumes every remaining child is a DrawingVisual, which holds because every
            // visual this class adds is one.
            var visuals = new DrawingVisual[_children.Count];
            _children.CopyTo(visuals, 0);

            // Clearing first and redrawing the machine and sheet puts them at the bottom of the
            // z-order; the saved visuals are then appended back on top in their original order.
            _children.Clear();
            DrawMachineAndSheet();

            foreach (var dv in visuals)
                _children.Add(dv);
        }

        /// <summary>
        /// Mjestimično prikazuje laser head na točki pt
        /// </summary>
        internal void UpdateLaserHeadPos(Point pos) => _children.Add(DrawLaserHead(pos));
        
        /// <summary>
        /// Postavlja transformacijsku matricu kako bi se crtanje uklopilo u dostupni prostor
        /// </summary>
        public void ZoomExtents()
        {
            // Extents are collected from the visible machine area, the sheet and the drawing, and
            // their union is fitted to the control.
            List<Bound2> extents = new List<Bound2>();
            // Sheet and drawing bounds are rotated by GeometryRotation; the machine bound is not,
            // matching ApplyTransform, which never rotates the work area.
            Matrix3 m = Matrix3.Rotation(EAxis.Z, GeometryRotation.D2R());

            if (Lib.MachineVisibility && !mMachineSize.IsZero)
            {
                var wo = Lib.WorkOffset;
                double workOffsetX = wo.Item1, workOffsetY = wo.Item2;
                // The machine bound is shifted by the negated work offset.
                extents.Add(new Bound2(-workOffsetX, -workOffsetY, mMachineSize.X, mMachineSize.Y));
            }

            if (Lib.SheetVisibility && !mSheetSize.IsZero)
                extents.Add(new Bound2(0, 0, mSheetSize.X, mSheetSize.Y) * m);
            extents.Add(mDrawing.Bound * m);

            float mnX = extents.Select(a => a.XMin).Min();
            float mnY = extents.Select(a => a.YMin).Min();
            float mxX = extents.Select(a => a.XMax).Max();
            float mxY = extents.Select(a => a.YMax).Max();
            Bound2 bound = new Bound2(mnX, mnY, mxX, mxY);
            // InflatedF(1.1) is applied to the union before fitting.
            bound = bound.InflatedF(1.1);

            double actWidth = ActualWidth, actHeight = ActualHeight;

            bool isPortraitMode = Lib.IsPortraitMode;

            // Portrait mode rotates the view by 90 degrees, so the bound's height is fitted to the
            // control's width and its width to the height; e.g. an 800 x 600 control and a 400 x
            // 200 landscape bound give min(2, 3) = 2.
            double scale = isPortraitMode
                ? Min(actWidth / bound.Height, actHeight / bound.Width)
                : Min(actWidth / bound.Width, actHeight / bound.Height);

            Matrix workXfm = Matrix.Identity;
            // Moves the bound's centre to the control's centre; scaling then happens about that
            // centre.
            workXfm.Translate(actWidth / 2 - (bound.XMin + bound.XMax) / 2, actHeight / 2 - (bound.YMin + bound.YMax) / 2);
            // The negative Y factor flips the axis so drawing Y points up on screen, which is why
            // the text visuals push their own vertical flip.
            workXfm.ScaleAt(scale, -scale, actWidth / 2, actHeight / 2);

            if (isPortraitMode)
            {
                workXfm.RotateAt(-90, actWidth / 2, actHeight / 2);
                workXfm.ScaleAt(1, 1, actWidth / 2, actHeight / 2);
            }

            // Assigning through Xfm also updates Scale, the font size and every pen width.
            Xfm = workXfm;
        }

        //==================================================================       
        //==================================================================       
        //==================================================================       
        //Private Methods

        /// <summary>
        /// Dodavanje dr visual child-a u visual collection
        /// </summary>
        private void AddChild(DrawingVisual dv)
        {
            // Each visual gets a rotation about the drawing origin; the work area and
            // UpdateLaserHeadPos add visuals through _children.Add instead and get no rotation.
            dv.Transform = new RotateTransform(GeometryRotation);
            _children.Add(dv);
        }

        /// <summary>
        /// Rotira offsetni element za kut GeometryRotation
        /// </summary>
        private void ApplyTransform()
        {
            foreach (DrawingVisual dv in _children)
            {
                // The work area never rotates. The sheet, its dimensions and the traverse are
                // skipped when their visibility flag is off.
                if (dv == mWorkArea || ((dv == mSheet || dv == mSheetDim) && !Lib.SheetVisibility)) continue;
                if (dv == mTraverseSegs && !Lib.TraverseVisibility) continue;
                dv.Transform = new RotateTransform(GeometryRotation);
            }
        }

        /// <summary>
        /// Kreira laser Head visual 
        /// </summary>
        private DrawingVisual DrawLaserHead(Point pt)
        {
            // The earlier marker is removed here; the caller is responsible for adding the
            // returned visual.
            _children.Remove(mLaserHead);
            mLaserHead = new DrawingVisual();
            DrawingContext dc = mLaserHead.RenderOpen();
            // Before the first Xfm assignment with a non-zero scale the font size may be unusable,
            // so 17 is used as a fallback when it is NaN.
            if (mFontSize.IsNaN()) mFontSize = 17; 
            FormattedText text = new("X", System.Globalization.CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, mTypeface, mFontSize, Brushes.DarkOrange, 5);
            // Centres the "X" glyph on the point by offsetting half the text width and height.
            dc.DrawText(text, new Point(pt.X - text.Width / 2, pt.Y - text.Height / 2));
            dc.Close();
            return mLaserHead;
        }

        /// <summary>
        /// Kreira novi layout
        /// </summary>
        private void DrawLayout()
        {
            // A drawing without segments produces no layout or traverse visual.
            if (mDrawing.Segs is null) return;

            StreamGeometry geoSegs = new StreamGeometry();
            StreamGeometry geoTraverse = new StreamGeometry();
            StreamGeometry geoMarking = new StreamGeometry();
            StreamGeometry geoVaporize = new StreamGeometry();
            StreamGeometry geoLargeContour = new StreamGeometry();
            StreamGeometry geoMediumContour = new StreamGeometry();
            StreamGeometry geoSmallContour = new StreamGeometry();

            using (StreamGeometryContext ctxNorm = geoSegs.Open())
            using (StreamGeometryContext ctxTraverse = geoTraverse.Open())
            using (StreamGeometryContext ctxMarking = geoMarking.Open())
            using (StreamGeometryContext ctxVaporize = geoVaporize.Open())
            using (StreamGeometryContext ctxLargeContour = geoLargeContour.Open())
            using (StreamGeometryContext ctxMediumContour = geoMediumContour.Open())
            using (StreamGeometryContext ctxSmallContour = geoSmallContour.Open())
            {
                foreach (var seg in mDrawing.Segs)
                {
                    StreamGeometryContext ctx = null;
                    // Each segment is routed into one of seven geometries by type, process and
                    // contour size, so a whole class of segments is drawn with a single
                    // DrawGeometry call.
                    if (seg.SegType == NCDrawing.ESegmentType.Traverse) ctx = ctxTraverse;
                    else if (mDisplayContourColor)
                    {
                        switch (seg.CutProcess)
                        {
                            case ECutProcess.Cutting:
                            case ECutProcess.SpecialCutting:
                                // A cutting segment whose contour type is not Large, Medium or
                                // Small leaves ctx null and is not added to any geometry.
                                switch (seg.ContourType)
                                {
                                    case EContourType.Large: ctx = ctxLargeContour; break;
                                    case EContourType.Medium: ctx = ctxMediumContour; break;
                                    case EContourType.Small: ctx = ctxSmallContour; break;
                                }
                                break;
                            case ECutProcess.Marking:
                            case ECutProcess.SpecialMarking: ctx = ctxMarking; break;
                            case ECutProcess.Evapourating: ctx = ctxVaporize; break;
                            // Without contour colours, every non-traverse segment goes into the
                            // plain geometry drawn with the laser pen.
                            default: ctx = ctxNorm; break;
                        }
                    }
                    else ctx = ctxNorm;

                    ctx?.Add(seg.Seg, seg.IsCWCircle);
                }
            }

            // Freezing makes the geometries read-only, so WPF can render them without change
            // tracking.
            geoSegs.Freeze();
            geoTraverse.Freeze();
            geoMarking.Freeze();
            geoVaporize.Freeze();
            geoLargeContour.Freeze();
            geoMediumContour.Freeze();
            geoSmallContour.Freeze();

            var dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();

            // All geometries except the traverse share one visual; the traverse gets its own so
            // its visibility can be toggled.
            dc.DrawGeometry(null, mLargeContourPen, geoLargeContour);
            dc.DrawGeometry(null, mMediumContourPen, geoMediumContour);
            dc.DrawGeometry(null, mSmallContourPen, geoSmallContour);
            dc.DrawGeometry(null, mMarkingPen, geoMarking);
            dc.DrawGeometry(null, mVaporizePen, geoVaporize);
            dc.DrawGeometry(null, mLaserPen, geoSegs);

            // Kept for later calls to DrawTraverse.
            mTraverseGeo = geoTraverse;
            dc.Close();
            AddChild(dv);

            // The traverse visual is added after the layout, so it paints over the cut segments.
            DrawTraverse();
        }

        /// <summary>
        /// Crta machine prostor i radni prostor
        /// </summary>
        private void DrawMachineAndSheet()
        {
            //Radni prostor   
            if (Lib.MachineVisibility && !mMachineSize.IsZero)
            {
                // The work area is the machine rectangle from the origin to the machine size,
                // filled with a tiled pattern of crossed lines.
                mWorkArea = new DrawingVisual();
                DrawingContext dc = mWorkArea.RenderOpen();

                Rect rec = new Rect(new Point(0, 0), new Point(mMachineSize.X, mMachineSize.Y));
                var wo = Lib.WorkOffset;
                // With TransformWorkArea set, the rectangle is shifted by the negated Flux work
                // offset, the same shift ZoomExtents uses for the machine bound.
                mWorkArea.Transform = TransformWorkArea ? new TranslateTransform(-wo.Item1, -wo.Item2) : null;
                // Viewport and Viewbox are both 15 x 15 absolute units, so each tile is 15 drawing
                // units wide and the crosses scale with zoom.
                VisualBrush brush = new() { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 15, 15),
                    ViewportUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, 15, 15), ViewboxUnits = BrushMappingMode.Absolute };

                var grid = new System.Windows.Controls.Grid();
                SolidColorBrush crossBrush = new SolidColorBrush(Color.FromRgb(0x60, 0x60, 0x60));
                grid.Children.Add(new System.Windows.Shapes.Path() { Stroke = crossBrush, Data = Geometry.Parse("M 0 0 l 15 15") });
                grid.Children.Add(new System.Windows.Shapes.Path() { Stroke = crossBrush, Data = Geometry.Parse("M 0 15 l 15 -15") });          
                brush.Visual = grid;

                dc.DrawRectangle(brush, new Pen(crossBrush, 1), rec);
                dc.Close();
                // Added without AddChild, so the work area gets no rotation transform.
                _children.Add(mWorkArea);
            }

            //Sheet
            if (Lib.SheetVisibility && !mSheetSize.IsZero)
            {               
                mSheet = new DrawingVisual();
                DrawingContext dc = mSheet.RenderOpen();

                double X = mSheetSize.X, Y = mSheetSize.Y;
                Rect rec = new Rect(new Point(0, 0), new Point(X, Y));
                // The sheet spans from the origin to the sheet size in drawing units.
                dc.DrawRectangle(new SolidColorBrush(mSheetBgrdColor), mSheetPen, rec);

                DropShadowEffect glow = new DropShadowEffect { ShadowDepth = 2, BlurRadius = 20, Color = mSheetBgrdColor };
                // The glow effect is skipped when Lib.IsTesting is set.
                if (!Lib.IsTesting) mSheet.Effect = glow;
                dc.Close();
                AddChild(mSheet);

                //Dimensions Visual
                if (mDisplaySheetDim == false) return;
                mSheetDim = new DrawingVisual();
                dc = mSheetDim.RenderOpen();
                // The label size uses the current mFontSize, so it depends on the last Xfm
                // assignment.
                FormattedText text = new FormattedText($"{Round(rec.Width, 2)} mm", System.Globalization.CultureInfo.CurrentCulture,
                                       FlowDirection.LeftToRight, mTypeface, mFontSize, Brushes.Black, 1);

                // The vertical flip pushed below cancels the negative Y scale from ZoomExtents, so
                // the labels read upright.
                bool isPortraitMode = Lib.IsPortraitMode;
                //Flips vertical
                dc.PushTransform(new ScaleTransform(1, -1, 0, 0));

                //Odredi red prikaza
                Point pos = new Point(X / 2 - text.Width / 2, Y < 0 ? -text.Height : 0);
                // The width label is centred along the sheet edge; a negative sheet height moves
                // it up by one text height.
                dc.DrawText(text, pos);

                //Odredi red prikaza
                text = new FormattedText($"{Round(rec.Height, 2)} mm", System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, mTypeface, mFontSize, Brushes.Black, 1);
                // The height label is rotated by -90 degrees, or by +90 degrees in portrait mode,
                // where X is also negated so the label lands on the other side of the sheet.
                int angle = -90;
                double x = Y / 2 - text.Width / 2;
                if (isPortraitMode == true)
                {
                    x = -(Y / 2 + text.Width / 2);
                    X = -X;
                    angle = -angle;
                }

                // Example: X = 1000 in landscape places the label at y = 1000 in the rotated
                // frame; a negated X of -1000 gives -1000 minus the text height.
                pos = new Point(x, X > 0 ? X : X - text.Height);
                dc.PushTransform(new RotateTransform(angle));
                dc.DrawText(text, pos);
                // Two pops undo the rotation and then the vertical flip, leaving the context
                // balanced before Close.
                dc.Pop();
                dc.Pop();

                dc.Close();
                AddChild(mSheetDim);
            }
        }

        private DrawingVisual DrawSegment(NCDrawing.NCSegment seg)
        {
            // Progress visuals use GetContourPen, which colours by cut process even when the
            // layout was drawn without contour colours.
            var dv = new DrawingVisual();
            var dc = dv.RenderOpen();
            dc.DrawGeometry(null, GetContourPen(seg), seg.Geometry);
            dc.Close();
            return dv;
        }

        private DrawingVisual DrawPartialSegment(NCDrawing.NCSegment seg, double fraction)
        {
            var dv = new DrawingVisual();
            var dc = dv.RenderOpen();

            Segment segment = seg.Seg;
            var pen = GetContourPen(seg);
            // Arcs are rebuilt as a one-segment polyline from the start point to the point at the
            // given fraction, keeping the original centre. For full circles the direction comes
            // from the segment's clockwise flag instead of IsCCW.
            if (segment.IsCurved)
            {
                Pline pl = new Pline();
                pl.Add(segment.A, segment.Center, segment.IsCircle ? !seg.IsCWCircle : segment.IsCCW);
                pl.Add(segment.GetPointAt(fraction));
                // Only the first polyline segment, the partial arc, is turned into geometry and
                // drawn.
                dc.DrawGeometry(null, pen, pl[0].GetGeometry(true, seg.IsCWCircle));
            }
            else dc.DrawLine(pen, segment.A.ToPoint(), segment.GetPointAt(fraction).ToPoint());

            dc.Close();
            return dv;
        }

        private Pen GetContourPen(NCDrawing.NCSegment seg)
        {
            // Traverse segments are drawn with the traverse highlight pen while progress is being
            // shown.
            if (seg.SegType == NCDrawing.ESegmentType.Traverse) return mTraverseHighlightPen;
            // The laser pen is the fallback for processes not listed below and for cutting
            // segments with another contour type.
            Pen pen = mLaserPen;
            switch (seg.CutProcess)
            {
                case ECutProcess.Cutting:
                case ECutProcess.SpecialCutting:
                    switch (seg.ContourType)
                    {
                        case EContourType.Large: pen = mLargeContourPen; break;
                        case EContourType.Medium: pen = mMediumContourPen; break;
                        case EContourType.Small: pen = mSmallContourPen; break;
                    }
                    break;
                case ECutProcess.Marking:
                case ECutProcess.SpecialMarking: pen = mMarkingPen; break;
                case ECutProcess.Evapourating: pen = mVaporizePen; break;
                default: break;
            }
            return pen;
        }

        //==================================================================       
        //==================================================================       
        //==================================================================       
        //Overrides

        protected override Visual GetVisualChild(int index)
        {
            // Lets WPF enumerate the hosted visuals; indices outside the collection throw.
            if (index < 0 || index >= _children.Count) throw new ArgumentOutOfRangeException();
            return _children[index];
        }

        /// <summary>
        /// Reports a hit for any point passed in, so the element takes mouse input over its whole
        /// area, even where nothing is drawn.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParams) => 
            new PointHitTestResult(this, hitTestParams.HitPoint);
        protected override int VisualChildrenCount => _children.Count;
    }
}
