/*
 * Provides a settings window that edits a layout's part gap, sheet size, margins, grain direction
 * and vaporization mode. The window is its own DataContext, so its XAML binds to the margin and
 * sheet-size wrapper properties and, through Layout, to nested settings. Each wrapper setter
 * replaces the layout's whole Margin2 or Size2 value with only one component changed. PFieldsDatum
 * is a separate index/value pair that raises change notifications.
 */
using CUILib;
using Flux.API;
using Flux.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Vulcan
{
	/// <summary>
	/// Interaction logic for PartSettings.xaml
	/// </summary>
	public partial class PartSettings : Window
	{
		public PartSettings(Layout lyt) 
		{
			InitializeComponent();

			// The single-border style is read once and reused by the Loaded handler to adjust the
			// offset.
			var singleBorderActive = Experimental.IsSingleBorderActive;
			if (singleBorderActive) WindowStyle = WindowStyle.SingleBorderWindow;

			Layout = lyt;
			DataContext = this;

			Loaded += (s, t) =>
			{
				// Once its size is known, the window shifts left by its full width (10 less with a
				// single border) and up by half its height, so it opens beside and vertically
				// centred on its initial position.
				Left -= (ActualWidth - (singleBorderActive ? 10 : 0));
				Top -= ActualHeight / 2;
			};
			
			mPartGap.Text = EMsg.PartGap.X();
			mSheetSize.Text = EMsg.SheetSize.X();
			mSheetMargin.Text = EMsg.SheetMargin.X();
			mRolling.Text = EMsg.SheetGrain.X();
			mVaporize.Text = EMsg.Vaporize.X();

			mRollingDir.ItemsSource = Enum.GetValues(typeof(EGrain));

			// Each key is the localized display text and each value is the enum member, so the
			// combo shows text but selects by value.
			var dict = new Dictionary<string, EVaporization>() 
				{ { EVaporization.ON.X(), EVaporization.ON }, { EVaporization.CONTACT.X(), EVaporization.CONTACT },
				{ EVaporization.FIRST_PASS.X(), EVaporization.FIRST_PASS}, { EVaporization.OFF.X(), EVaporization.OFF } };
			
			mVaporizeOptions.DisplayMemberPath = "Key"; mVaporizeOptions.SelectedValuePath = "Value";
			mVaporizeOptions.ItemsSource = dict;
			// The current value is selected before the handler is attached, so this initial
			// selection does not write back to the layout.
			mVaporizeOptions.SelectedValue = lyt.SettingsCAM.Laser.Vaporize;
			mVaporizeOptions.SelectionChanged += (s, e) =>
			{
				lyt.SettingsCAM.Laser.Vaporize = (EVaporization)mVaporizeOptions.SelectedValue;
			};
			// The path resolves Layout.Settings.Nest.PartGap on this window, and the rule rejects
			// values outside 0 to 50 before they reach the settings.
			var partGapBinding = new Binding { Path = new PropertyPath(nameof(Layout) + "." + nameof(Layout.Settings) 
				+ "." + nameof(Layout.Settings.Nest) + "." + nameof(NestSettings.PartGap)), Mode = BindingMode.TwoWay };
			partGapBinding.ValidationRules.Add(new PelbeRex.DoubleValidation(0, 50));
			mPartGapVal.SetBinding(SpinControlTextBox.ValueProperty, partGapBinding);
			MouseManager.CloseOnClickOutside(this);
		}

		public double MarginBottom
		{
			get => Layout.SheetMargin.Bottom;
			set 
			{
				var margin = Layout.SheetMargin;
				// The Margin2 constructor takes left, bottom, right, top, and each setter copies
				// the other three sides.
				Layout.SheetMargin = new Margin2(margin.Left, value, margin.Right, margin.Top);

			}
		}
		public double MarginLeft
		{
			get => Layout.SheetMargin.Left;
			set
			{
				var margin = Layout.SheetMargin;
				Layout.SheetMargin = new Margin2(value, margin.Bottom, margin.Right, margin.Top);
			}
		}
		public double MarginRight
		{
			get => Layout.SheetMargin.Right;
			set
			{
				var margin = Layout.SheetMargin;
				Layout.SheetMargin = new Margin2(margin.Left, margin.Bottom, value, margin.Top);
			}
		}
		public double MarginTop
		{
			get => Layout.SheetMargin.Top;
			set
			{
				var margin = Layout.SheetMargin;
				Layout.SheetMargin = new Margin2(margin.Left, margin.Bottom, margin.Right, value);
			}
		}

		public float SheetsizeX
		{
			get => Layout.SheetSize.X;
			set
			{
				var sz = Layout.SheetSize;
				// An equal value, as judged by EQ, returns early and leaves SheetSize unassigned.
				if (sz.X.EQ(value)) return;
				Layout.SheetSize = new Size2(value, sz.Y);
			}
				
		}
		public float SheetsizeY
		{
			get => Layout.SheetSize.Y;
			set
			{
				var sz = Layout.SheetSize;
				if (sz.Y.EQ(value)) return;
				Layout.SheetSize = new Size2(sz.X, value);
			}
		}

		public Layout Layout { get; set; }
	}

	public class PFieldsDatum : INotifyPropertyChanged
	{
		private ushort mPFieldIdx;
		private double mPFieldVal;

		public ushort PFieldIdx
		{
			get => mPFieldIdx;
			set 
			{ 
				// Returning early on an equal value means PropertyChanged is raised only for real
				// changes.
				if (mPFieldIdx == value) return;
				mPFieldIdx = value; OnPropChanged(nameof(PFieldIdx));
			}
		}
		public double PFieldValue
		{
			get => mPFieldVal;
			set 
			{ 
				if (mPFieldVal == value) return;
				mPFieldVal = value; OnPropChanged(nameof(PFieldValue));
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;
		private void OnPropChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
