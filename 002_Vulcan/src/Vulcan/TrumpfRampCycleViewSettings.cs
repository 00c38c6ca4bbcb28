/*
 * Builds a read-only panel that shows a six-stage ramp cycle from the `RampCycleData` passed to
 * the constructor. The left cell lists each stage's power and frequency, with an arrow and the
 * time to the next stage between stages. A 1 px divider follows, and the right cell plots power
 * against cumulative time. Everything is created once in the constructor, and no state is kept
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CUILib;
using Flux;
using Flux.API;
namespace Vulcan
{
	public class TrumpfRampCycleViewSettings : Grid
	{
		public TrumpfRampCycleViewSettings(RampCycleData rampCycleData)
		{
			base.Background = UILib.MacSettingsOuterBgrd;
			// Traced per index: i=0 gives a 400 px column for the step list, i=1 a 5 px column for
			// the divider, and i=2 an Auto column for the graph.
			for (int i = 0; i < 3; i++)
			{
				base.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = ((i != 0) ? ((i == 1) ? new GridLength(5.0) : GridLength.Auto) : new GridLength(400.0))
				});
			}
			Grid grid = new Grid
			{
				Height = 550.0,
				Margin = new Thickness(5.0),
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Top
			};
			// Eleven rows hold the six power entries on the even rows 0–10 and the five arrow/time
			// pairs on the odd rows between them.
			for (int j = 0; j < 11; j++)
			{
				grid.RowDefinitions.Add(new RowDefinition());
			}
			for (int k = 0; k < 2; k++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition());
			}
			// Entries come in groups of three: a power line, a blank placeholder that becomes an
			// arrow, then a time line. The list ends with the sixth power line, so there are 16
			// entries.
			List<string> list = new List<string>
			{
				$"{rampCycleData.Power1} W - {rampCycleData.GatingFrequency} HZ",
				" ",
				$"{rampCycleData.Time12} ms",
				$"{rampCycleData.Power2} W - {rampCycleData.Frequency2} HZ",
				" ",
				$"{rampCycleData.Time23} ms",
				$"{rampCycleData.Power3} W - {rampCycleData.Frequency3} HZ",
				" ",
				$"{rampCycleData.Time34} ms",
				$"{rampCycleData.Power4} W - {rampCycleData.Frequency4} HZ",
				" ",
				$"{rampCycleData.Time45} ms",
				$"{rampCycleData.Power5} W - {rampCycleData.Frequency5} HZ",
				" ",
				$"{rampCycleData.Time56} ms",
				$"{rampCycleData.Power6} W - {rampCycleData.Frequency6} HZ"
			};
			int row = 0;
			int posInGroup = 0;
			// posInGroup is the position within each group of three. After the second entry row
			// steps back, so the time label lands beside the arrow in column 1.
			// The sequence goes power row 0, arrow row 1, time row 1, power row 2, and so on up to
			// row 10.
			foreach (string item in list)
			{
				// Blank text selects the down-arrow icon, and position 2 in a group selects the
				// time icon. Arrow and time icons are drawn at 40 px, power icons at 32 px.
				bool isArrow = string.IsNullOrWhiteSpace(item);
				bool isTime = posInGroup == 2;
				int width = (isArrow || isTime) ? 40 : 32;
				Image child = new Image
				{
					HorizontalAlignment = HorizontalAlignment.Center,
					Width = width,
					Height = width,
					Stretch = Stretch.Uniform,
					Source = ResUtils.GetImage(ResUtils.GetImageName(isArrow ? ECmd.Down.ToS() : isTime ? ECmd.Time.ToS() : ECmd.Power.ToS()))
				};
				TextBlock textBlock = new TextBlock
				{
					Text = item,
					TextWrapping = TextWrapping.Wrap,
					TextAlignment = TextAlignment.Center,
					Foreground = UILib.TextBrush,
					HorizontalAlignment = HorizontalAlignment.Center,
					Margin = (isTime ? new Thickness(5.0) : new Thickness(5.0, -20.0, 0.0, 0.0)),
					FontSize = 17.0
				};
				// The time panel sits in column 1 but is shifted 140 px left and 20 px up, so it
				// overlaps the space beside its arrow.
				StackPanel stackPanel = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Margin = (isTime ? new Thickness(-140.0, -20.0, 0.0, 0.0) : ((posInGroup == 1) ? new Thickness(0.0, 0.0, 0.0, 0.0) : new Thickness(5.0, 0.0, 0.0, 0.0)))
				};
				stackPanel.Children.Add(child);
				stackPanel.Children.Add(textBlock);
				Grid.SetRow(stackPanel, row);
				if (isTime)
				{
					Grid.SetColumn(stackPanel, 1);
				}
				grid.Children.Add(stackPanel);
				row++;
				posInGroup++;
				if (posInGroup == 2)
				{
					row--;
				}
				else if (posInGroup == 3)
				{
					posInGroup = 0;
				}
			}
			base.Children.Add(grid);
			Border border = new Border
			{
				Width = 1.0,
				Background = UILib.TextBrush,
				Margin = new Thickness(-300.0, 0.0, 0.0, 0.0)
			};
			Grid.SetColumn(border, 1);
			base.Children.Add(border);
			// The graph's X values are running totals of the stage times. For example, Time12=100
			// and Time23=50 put the first three points at 0, 100 and 150 ms.
			double time2 = Convert.ToDouble(rampCycleData.Time12);
			double time3 = time2 + Convert.ToDouble(rampCycleData.Time23);
			double time4 = time3 + Convert.ToDouble(rampCycleData.Time34);
			double time5 = time4 + Convert.ToDouble(rampCycleData.Time45);
			double time6 = time5 + Convert.ToDouble(rampCycleData.Time56);
			List<Point2> data = new List<Point2>
			{
				new Point2(0.0, Convert.ToDouble(rampCycleData.Power1)),
				new Point2(time2, Convert.ToDouble(rampCycleData.Power2)),
				new Point2(time3, Convert.ToDouble(rampCycleData.Power3)),
				new Point2(time4, Convert.ToDouble(rampCycleData.Power4)),
				new Point2(time5, Convert.ToDouble(rampCycleData.Power5)),
				new Point2(time6, Convert.ToDouble(rampCycleData.Power6))
			};
			// The graph takes the six (time, power) points and spans all 11 rows of the outer grid
			// in column 2.
			BasicGraph basicGraph = new BasicGraph(data, null)
			{
				Margin = new Thickness(-150.0, 0.0, 0.0, 0.0),
				XLabel = EMsg.Time.X() + " (ms)",
				YLabel = EMsg.Power.X() + " (W)"
			};
			Grid.SetColumn(basicGraph, 2);
			Grid.SetRowSpan(basicGraph, 11);
			base.Children.Add(basicGraph);
		}
	}
}
