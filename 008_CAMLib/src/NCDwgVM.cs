/*
 * Root view model of the NC drawing: it fills the machine area and the sheet, labels the sheet's
 * width and height with text outlines, and holds child view models for contours and overlays.
 * Setting NCCode rebuilds one ContourVM per contour and keeps LaserPosVM and ProgressVM children.
 * SelectVM replaces the whole child list with selection-aware contour models. In portrait mode its
 * transform turns the drawing 90° about the center of DwgBound, and while shown it forwards
 * GLMouse events through OnMouseEvent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Flux;
using Flux.API;
using static CAMLib.NCDrawing;
using Brushes = System.Windows.Media.Brushes;
using Color = Flux.API.Color32;
using FlowDirection = System.Windows.FlowDirection;
using Point = System.Windows.Point;

namespace CAMLib
{
    public class NCDwgVM : IVModel
    {
        Bound2 mDwgBound;
        double mGeometryRotation;
        NCCodeFile mNCCode;
        bool mNoMacSheetVisible;
        bool mNoTooling;
        List<IVModel> mChildren;
        Bound2 mSheet;
        Bound2 mMachineSize;
        NCContour[] mContours;
        bool miPortrait;

        internal Bound2 DwgBound { get => mDwgBound; set => mDwgBound = value; }
        internal double GeometryRotation { get => mGeometryRotation; set => mGeometryRotation = value; }
        internal NCCodeFile NCCode
        {
            get => mNCCode;
            set
            {
                // 기존 Child 지움..
                if (mChildren != null && mChildren.Count > 0)
                {
                    // Walks backwards so removals don't shift indices still to visit. Surviving
                    // overlays stay at the front of the list, and the new contour models are
                    // appended after them.
                    for (int i = mChildren.Count - 1; i >= 0; i--)
                    {
                        IVModel vm = mChildren[i];
                        if (!(vm is LaserPosVM) && !(vm is ProgressVM))
                            RemoveVM(vm);
                    }
                }

                mNCCode = value;

                bool noNCCode = mNCCode == null;

                // Sheet, machine size, portrait flag and contours are cached here; a null code
                // file gives an empty sheet and no contours.
                mSheet = noNCCode ? Bound2.Zero : new Bound2(mNCCode.SheetSize);
                mMachineSize = new Bound2(Lib.WorkArea);
                miPortrait = Lib.IsPortraitMode;
                mContours = noNCCode || mNCCode.Contours == null ? Array.Empty<NCContour>() : mNCCode.Contours;
                
                if (mChildren == null)
                    mChildren = new List<IVModel>();

                // Contour models get no selection polylines, so none of them draws a highlight.
                mChildren.AddRange(mContours.Select(a => new ContourVM(a, null, mGeometryRotation, mNoTooling)).ToList());

                base.ChildAdded();
                base.Redraw();
            }
        }
        internal bool NoMacSheetVisible { get => mNoMacSheetVisible; set => mNoMacSheetVisible = value; }
        internal bool NoTooling { get => mNoTooling; set => mNoTooling = value; }

        public Action<EMouse> OnMouseEvent;

        public void AddVM(IVModel vm)
        {
            mChildren.Add(vm);
            base.ChildAdded();
        }

        public void RemoveProgressVMs(int idx)
        {
            // cnt starts at the number of ProgressVM children minus idx. Walking from the end,
            // each ProgressVM is removed while cnt is not negative.
            int cnt = mChildren.Where(x => x is ProgressVM).Count() - idx;
            for (int i = mChildren.Count - 1; i >= 0; i--)
            {
                IVModel vm = mChildren[i];
                if (cnt >= 0 && vm is ProgressVM)
                {
                    RemoveVM(vm);
                    --cnt;
                }
            }
        }

        public void RemoveVM(IVModel vm)
        {
            mChildren.Remove(vm);
            // Removed is called with this root as the parent it leaves.
            vm.Removed(this);
        }

        public void RemoveVMs()
        {
            for (int i = mChildren.Count - 1; i >= 0; i--)
                this.RemoveVM(mChildren[i]);

            mChildren.Clear();
        }

        public void SelectVM(NCContour[] contours, IEnumerable<Pline> plines)
        {
            // The old list is dropped without Removed being called on its members, and overlays
            // are not carried over. The editor calls RemoveVMs first and clears its overlay
            // references.
            mChildren = contours.Select(a => (IVModel)new ContourVM(a, plines, mGeometryRotation, mNoTooling)).ToList();
            base.ChildAdded();
        }

        #region Private

        /// <summary>
        /// Turns a string into closed outline polylines using WPF text of size 80 in Segoe UI, and
        /// returns the text's width and height through the out parameters.
        /// </summary>
        List<Pline> GetTextPlines(string str, out double txtWidth, out double txtHeight)
        {
            List<Pline> ptList = new List<Pline>();
            Typeface typeface = new FontFamily("Segoe UI").GetTypefaces().FirstOrDefault();
            FormattedText ft = new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.RightToLeft, typeface, 80, Brushes.Black, 1.0);
            txtWidth = ft.Width;
            txtHeight = ft.Height;

            // Flattening with a 0.5 tolerance leaves only line and polyline segments, the two
            // kinds read below.
            PathGeometry pathGeometry = ft.BuildGeometry(new Point(0, 0)).GetFlattenedPathGeometry(0.5, ToleranceType.Absolute);
            foreach (PathFigure pathFigure in pathGeometry.Figures)
            {
                List<Point2> allPoints = new List<Point2>() { pathFigure.StartPoint.ToPoint2() };
                foreach (PathSegment segment in pathFigure.Segments)
                {
                    // LineSegment 처리
                    if (segment is LineSegment lineSegment)
                        allPoints.Add(lineSegment.Point.ToPoint2());

                    // PolyLineSegment 처리
                    else if (segment is PolyLineSegment polyLineSegment)
                        allPoints.AddRange(polyLineSegment.Points.Select(a => a.ToPoint2()));
                }

                // Runs backwards so RemoveAt doesn't disturb indices still to compare; each point
                // equal to the one before it is dropped.
                for (int i = allPoints.Count - 1; i >= 1; --i)
                    if (allPoints[i].EQ(allPoints[i - 1]))
                        allPoints.RemoveAt(i);

                // WPF text geometry has y growing downward, so each outline is mirrored with
                // VMirror.
                ptList.Add(new Pline(allPoints) { IsClosed = true }.Xform(Matrix2.VMirror));
            }

            return ptList;
        }

        void OnMouse(EMouse em)
        {
            this.OnMouseEvent?.Invoke(em);
        }

        #endregion

        public override void Draw()
        {
            base.Draw();
            // With NoMacSheetVisible set, neither the machine area nor the sheet is drawn.
            if (mNoMacSheetVisible)
                return;

            // machine size
            if (Lib.MachineVisibility)
            {
                Lux.Color = new Color(88, 88, 88);
                // The machine size is reread from Lib.WorkArea on every draw and shifted by the
                // negated work offset, as in the editor's bound.
                mMachineSize = new Bound2(Lib.WorkArea);
                Pline machine = Pline.MakeRectangle(mMachineSize);
                var t = Lib.WorkOffset;
                machine = machine.Xform(Matrix2.Translation(-t.Item1, -t.Item2));
                Lux.FillPline(machine, 0);
            }

            if (Lib.SheetVisibility)
            {
                double w = mSheet.Width;
                double h = mSheet.Height;
                Matrix2 sheetRotaionXfm = Matrix2.Rotation(Point2.Zero, mGeometryRotation.D2R());
                // A zero or NaN width skips the sheet fill and the width label, but not the height
                // label.
                if (!w.IsNaN() && w != 0)
                {
                    Lux.Color = new Color(178, 178, 187);
                    Pline sheet = Pline.MakeRectangle(mSheet);
                    Lux.FillPline(sheet.Xform(sheetRotaionXfm), 0);

                    Lux.Color = Color.Black;
                    // text
                    double txtWidth = 0.0, txtHeight = 0.0;
                    List<Pline> ptList = GetTextPlines($"{Math.Round(w, 2)}mm", out txtWidth, out txtHeight);
                    // The width label is moved to x = w/2 on the sheet's bottom edge, then rotated
                    // with the sheet.
                    Matrix2 xfm = Matrix2.Translation(w / 2, 0) * sheetRotaionXfm;
                    ptList.ForEach(a => Lux.DrawPline(a.Xform(xfm)));
                }

                // This return ends Draw when the height is zero or NaN.
                if (h.IsNaN() || h == 0)
                    return;
                {
                    double txtWidth = 0.0, txtHeight = 0.0;
                    List<Pline> ptList = GetTextPlines($"{Math.Round(h, 2)}mm", out txtWidth, out txtHeight);
                    double rotation = Math.PI / 2;
                    double yPos = h / 2;
                    Point2 focus = Point2.Zero;
                    // The height label is turned 90° and placed at x = w, about mid-height. In
                    // portrait it is turned the other way and shifted by half its width and down
                    // by its full height.
                    Matrix2 xfm = miPortrait ?
                    Matrix2.Rotation(focus, -rotation) * Matrix2.Translation(w + txtWidth / 2, yPos - txtHeight) :
                    Matrix2.Rotation(focus, rotation) * Matrix2.Translation(w, yPos + txtHeight / 2);
                    ptList.ForEach(a => Lux.DrawPline(a.Xform(xfm * sheetRotaionXfm)));
                }
            }
        }

        /// <summary>
        /// An index past the end gives null.
        /// </summary>
        public override IVModel GetChildVM(int n) => n < mChildren.Count ? mChildren[n] : null;

        public override Matrix3 GetXfm()
        {
            // Landscape uses no transform.
            if (!miPortrait)
                return Matrix3.Identity;

            Point2 center = new Point2((mDwgBound.XMin + mDwgBound.XMax) / 2, (mDwgBound.YMin + mDwgBound.YMax) / 2);
            return Matrix2.Rotation(center, Math.PI / 2).ToMatrix3();
        }
        protected override void OnHide()
        {
            base.OnHide();
            // Unregistering on hide stops mouse events while the root is not shown.
            GLMouse.Unregister(OnMouse);
        }

        protected override void OnShow()
        {
            base.OnShow();
            GLMouse.Register(OnMouse, EMouse.LeftAllAndMove);
        }
    }
}
