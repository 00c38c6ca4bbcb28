/*
 * Gives an NCDrawingControl pan and zoom handling for mouse, keyboard and touch by editing its Xfm
 * matrix. Attach subscribes the handlers and Detach removes them, so each Attach should be paired
 * with one Detach. Every handler copies Xfm, changes the copy and assigns it back. A middle-button
 * press stores mLastPanPoint and captures the mouse; each later move pans by the distance from
 * that point until a button is released.
 */
namespace CAMLib;
//--------------------------------------------------------------------------------

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

//--------------------------------------------------------------------------------

public class DwgWidget
{
  // ===========================================================================

  private NCDrawingControl mDrawingControl;

  // ===========================================================================

  public DwgWidget(NCDrawingControl ncDrawingControl)
  {
    mDrawingControl = ncDrawingControl;
    // Without this, WPF raises no ManipulationDelta events, so touch pinch and pan would do
    // nothing.
    mDrawingControl.IsManipulationEnabled = true;
  }

  // ===========================================================================

  public void Attach()
  {
    // Calling Attach twice without Detach subscribes each handler twice, so every pan or zoom step
    // would be applied twice.
    mDrawingControl.MouseDown += OnMouseDown;
    mDrawingControl.MouseMove += OnMouseMove;
    mDrawingControl.MouseUp += OnMouseUp;
    mDrawingControl.MouseWheel += OnMouseWheel;
    mDrawingControl.KeyDown += OnKeyDown;
    mDrawingControl.ManipulationDelta += OnManipulationDelta;
  }

  // ===========================================================================

  public void Detach()
  {
    mDrawingControl.MouseDown -= OnMouseDown;
    mDrawingControl.MouseMove -= OnMouseMove;
    mDrawingControl.MouseUp -= OnMouseUp;
    mDrawingControl.MouseWheel -= OnMouseWheel;
    mDrawingControl.KeyDown -= OnKeyDown;
    mDrawingControl.ManipulationDelta -= OnManipulationDelta;
  }

  // ===========================================================================

  private void OnKeyDown(object sender, KeyEventArgs e)
  {
    // Ctrl+E fits the whole drawing into view.
    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      if (e.Key == Key.E)
        mDrawingControl.ZoomExtents();
  }

  // ===========================================================================

  private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
  {
    if (mDrawingControl == null)
      return;

    // Matrix is a value type, so the edits below change only this copy until it is assigned back
    // to Xfm.
    Matrix xform = mDrawingControl.Xfm;

    Point pt = e.ManipulationOrigin;
    Vector scale = e.DeltaManipulation.Scale;
    Vector trans = e.DeltaManipulation.Translation;

    xform.Translate(trans.X, trans.Y);
    // Scaling about the gesture origin keeps that point fixed: with a scale of 2 at (100,100), the
    // point (110,100) moves to (120,100).
    xform.ScaleAt(scale.X, scale.Y, pt.X, pt.Y);

    mDrawingControl.Xfm = xform;
  }

  // ===========================================================================

  private void OnMouseDown(object sender, MouseButtonEventArgs e)
  {
    // The control needs focus to receive KeyDown, so Ctrl+E works only after it has been clicked.
    if (mDrawingControl.IsFocused == false)
      mDrawingControl.Focus();

    if (e.ChangedButton != MouseButton.Middle)
      return;

    // A double click zooms to extents and then still starts a pan.
    if (e.ClickCount == 2)
      mDrawingControl.ZoomExtents();

    // The point is mapped through Xfm so it is in the same space as the translation applied in
    // OnMouseMove.
    mLastPanPoint = mDrawingControl.Xfm.Transform(e.GetPosition(mDrawingControl.DwgElement));

    mDrawingControl.CaptureMouse();
  }

  private Point mLastPanPoint;
  // ===========================================================================

  private void OnMouseMove(object sender, MouseEventArgs e)
  {
    // Moves count only while the control holds capture, which is taken only after a middle-button
    // press.
    if (Mouse.Captured != mDrawingControl)
      return;

    Matrix xform = mDrawingControl.Xfm;

    Point pt = xform.Transform(e.GetPosition(mDrawingControl.DwgElement));
    // If the last point was (50,50) and the cursor is now at (60,45), the view moves by (10,-5).
    Vector v = pt - mLastPanPoint;

    xform.Translate(v.X, v.Y);

    mDrawingControl.Xfm = xform;
    mLastPanPoint = pt;
  }

  // ===========================================================================

  private void OnMouseUp(object sender, MouseButtonEventArgs e)
  {
    // Any button release ends the pan.
    mDrawingControl.ReleaseMouseCapture();
  }

  // ===========================================================================

  private void OnMouseWheel(object sender, MouseWheelEventArgs e)
  {
    Matrix xform = mDrawingControl.Xfm;
    Point pt = xform.Transform(e.GetPosition(mDrawingControl.DwgElement));

    // Wheel up zooms in by Lib.ZoomFactor around the cursor. Wheel down, or a delta of zero, zooms
    // out by its reciprocal.
    if (e.Delta > 0)
      xform.ScaleAt(Lib.ZoomFactor, Lib.ZoomFactor, pt.X, pt.Y);
    else
      xform.ScaleAt(1 / Lib.ZoomFactor, 1 / Lib.ZoomFactor, pt.X, pt.Y);

    mDrawingControl.Xfm = xform;
  }

  // ===========================================================================
}
