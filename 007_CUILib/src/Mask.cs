using System.Windows;
using System.Windows.Controls;

namespace CUILib {
    ///<summary>Window that covers whole window. Used when displaying new windows: info and progress.</summary>
    public class Mask : Window {
        /// <summary>Constructor</summary>
        public Mask() {
            // AllowsTransparency must be set before the window is shown and needs WindowStyle None;
            // it works here because the constructor runs first.
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Background = UILib.MaskClr;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Owner = Settings.WindowOwner;
            Opacity = 0.75;
            //size to whole windows
            Top = Left = 0;
            // The canvas is sized from the owner once, so the mask does not follow later resizing
            // of the owner.
            Content = new Canvas { Width = Owner.Width, Height = Owner.Height };
        }
    }
}
