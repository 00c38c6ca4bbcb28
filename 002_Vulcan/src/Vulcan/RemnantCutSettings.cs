/*
 * Builds a small settings window with one spin box per remnant-cut value. Each spin box is bound
 * two-way to a public static property that reads and writes a static field. Because the values
 * live in static fields, every instance shares them, and edits persist across openings for as long
 * as the process runs. The constructor sets the window itself as data context, then SetContent
 * builds the rows through reflection. After loading, SetMargin shifts the window away from its
 * centred start position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;

using CUILib;

using PelbeRex;

namespace Vulcan
{
    [PStatic]
    internal class RemnantCutSettings : Window
    {
        #region Private Fields

        /// <summary>
        /// Defaults used until a spin box or other code changes them through the static properties
        /// below.
        /// </summary>
        [PStatic] 
        static float sCutMeasureDist = 10;
        [PStatic] 
        static float sCutOffset = 5;
        [PStatic] 
        static float sMinRemnantSheetWidth = 500;
        [PStatic]
        static float sPierceDist = 5;

        DockPanel mPanel;
        bool miSingleBorder;
        #endregion

        #region Constructor
        public RemnantCutSettings()
        {
            miSingleBorder = Experimental.IsSingleBorderActive;
            if (miSingleBorder) WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Background = UILib.CtrlsPageBgrd;
            Style = ResUtils.GetResource("VulcanDialog") as Style;
            Name = UILib.EVNames.RemnantCutSettingsWnd.ToString();
         
            Loaded += SetMargin;

            // Bindings created in AddControl have no explicit source, so they resolve their
            // property path against this window through the data context.
            DataContext = this;
            SetContent();

            MouseManager.CloseOnClickOutside(this);
        }
        #endregion

        #region Event Handlers

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Loaded -= SetMargin;
        }
        #endregion

        #region Public Properties
        public static float CutMeasureDist
        {
            get { return sCutMeasureDist; }
            set { sCutMeasureDist = value; }
        }
        public static float CutOffset
        {
            get { return sCutOffset; }
            set { sCutOffset = value; }
        }
        public static float MinRemnantSheetWidth
        {
            get { return sMinRemnantSheetWidth; }
            set { sMinRemnantSheetWidth = value; }
        }
        public static float PierceDist
        {
            get { return sPierceDist; }
            set { sPierceDist = value; }
        }
        #endregion 

        #region Private Methods

        /// <summary>
        /// Adds one row docked to the top of mPanel: a spin box bound two-way to the property named
        /// by pInfo, updating the source on every value change, followed by the label text in key.
        /// The control name is looked up in UILib.EVNames as "NEdit" plus the property name, so
        /// Enum.Parse throws ArgumentException if that member is missing.
        /// </summary>
        void AddControl(string key, PropertyInfo pInfo)
        {
            var panel = new DockPanel()
                            {
                                Margin = new Thickness(UILib.Size10),
            };
            var binding = new Binding(pInfo.Name)
                              {
                                  Mode = BindingMode.TwoWay,
                                  UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            var nec = new SpinControlTextBox()
                          {
                              HorizontalAlignment = HorizontalAlignment.Left,
                              Height = UILib.Size30,
                              Width = 150,
                              Name = Enum.Parse(typeof(UILib.EVNames), "NEdit" + pInfo.Name).ToString()
            };
            nec.SetBinding(SpinControlTextBox.ValueProperty, binding);
            panel.Children.Add(nec);

            panel.Children.Add(new TextBlock()
                                   {
                                       Text = key,
                                       Margin=new(UILib.Size10,0,0,0),
                                       FontSize = UILib.Size17
                                   });

            mPanel.Children.Add(panel);
            // Rows are docked to the top in call order, so the first property added appears
            // uppermost.
            DockPanel.SetDock(panel, Dock.Top);
        }

        void SetContent()
        {
            Content = mPanel = new DockPanel();
            // Label i is paired with the property at index i of this array, so labels only match
            // their spin boxes if reflection lists the four static properties first and in the
            // same order as exProps.
            var props = GetType().GetProperties();

            var exProps = new[]
                              {
                                  EMsg.CutMeasureDist, EMsg.CutOffset, EMsg.MinRemainderSheetWidth, EMsg.PierceDist
                              };
            for(int i = 0; i<exProps.Length; i++)
                AddControl(exProps[i].X(), props[i]);
        }

        void SetMargin(object sender, RoutedEventArgs e)
        {
            // Runs once the window has its size. From the centred position it moves left by its
            // full width, less UILib.Size10 when single border is active, and up by half its
            // height. For example, Left 800, ActualWidth 400 and ActualHeight 300 without single
            // border give Left 400 and Top reduced by 150.
            Left -= ActualWidth - (miSingleBorder ? UILib.Size10 : 0);
            Top -= ActualHeight/2;
        }
        #endregion

    }
}
