/*
 * Lays out children in a grid whose size depends on how many cells, each at least MinItemWidth by
 * MinItemHeight and separated by CellGap, fit the available space. The cells are then stretched to
 * fill that space exactly. Children fill the cells row by row, and OnRender paints CellBackground
 * behind every cell slot, whether filled or not. Until a subclass sets the three NaN fields,
 * arrangement places nothing.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;

namespace CUILib
{
    public class FolderViewPanel : Panel
    {
        protected int Rows = 0;
        protected int Columns = 0;

        protected Size Constraint;

        protected Brush CellBackground = Brushes.Transparent;

        /// <summary>
        /// These start as NaN; subclasses must set them before layout has any effect.
        /// </summary>
        protected double MinItemWidth = double.NaN;
        protected double MinItemHeight = double.NaN;
        protected double CellGap = double.NaN;

        public FolderViewPanel() => ClipToBounds = true;

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (double.IsNaN(MinItemWidth) || double.IsNaN(MinItemHeight) || double.IsNaN(CellGap)) return finalSize;

            // Adding one gap to both sides accounts for n cells having n - 1 gaps. Width 500,
            // minimum 100 and gap 10 give 510 / 110, truncated to 4 columns, each (500 - 30) / 4 =
            // 117.5 wide.
            Rows = (int)((finalSize.Height + CellGap) / (MinItemHeight + CellGap));
            Columns = (int)((finalSize.Width + CellGap) / (MinItemWidth + CellGap));

            double widthSize = (finalSize.Width - (Columns - 1) * CellGap) / Columns;
            double heightSize = (finalSize.Height - (Rows - 1) * CellGap) / Rows;

            // When not even one cell fits, nothing is arranged.
            if (Rows == 0 || Columns == 0) return new Size(MinItemWidth, MinItemHeight);

            Size s = new Size(widthSize, heightSize);

            // Children beyond Rows times Columns land below the last row, where the ClipToBounds
            // set in the constructor hides them.
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                int row = i / Columns;
                int col = i % Columns;

                InternalChildren[i].Arrange(new Rect(new Point(col * (widthSize + CellGap), row * (heightSize + CellGap)), s));
            }

            return new Size((Columns * (widthSize + CellGap)) - CellGap, (Rows * (heightSize + CellGap)) - CellGap);
        }

        /// <summary>
        /// Accepts whatever size is offered and records it in Constraint.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) => Constraint = constraint;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double x = 0;
            double y = 0;

            // Repeats the grid arithmetic of ArrangeOverride using the rendered size, so the
            // painted cells line up with the arranged children.
            int rows = (int)((ActualHeight + CellGap) / (MinItemHeight + CellGap));
            int columns = (int)((ActualWidth + CellGap) / (MinItemWidth + CellGap));

            double widthSize = (ActualWidth - (columns - 1) * CellGap) / columns;
            double heightSize = (ActualHeight - (rows - 1) * CellGap) / rows;

            Size s = new Size(widthSize, heightSize);

            for (int i = 0; i < rows; i++)
            {
                x = 0;

                for (int j = 0; j < columns; j++)
                {
                    dc.DrawRectangle(CellBackground, null, new Rect(new Point(x, y), s)); 
                    x += CellGap + widthSize;
                }

                y += CellGap + heightSize;
            }
        }
    }
}
