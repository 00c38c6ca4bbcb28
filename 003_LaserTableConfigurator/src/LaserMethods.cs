/*
 * Builds a three-column panel for the pierce, cut and end methods, and each column encodes its
 * choices as a digit code shown in its title, such as "Cut Method : 000.000". MakeItems creates
 * the title, then one combo box per dictionary entry and one checkbox per string, and tags each
 * control with the text before its colon. When a control changes, UpdateValue finds the title of
 * its column and rewrites the digits that the tag points to. Combo boxes replace a digit before
 * the dot, and checkboxes set one bit of a digit after the dot. The title text is the only place
 * the code is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace LaserTableConfigurator
{
    internal class LaserMethods : UserControl
    {
        public LaserMethods()
        {
            Background = Brushes.LightGray;
            Grid g = new Grid { Margin = new System.Windows.Thickness(10.0) };

            var items = new List<StackPanel>
            {
                GetPierceInfoPanel(),
                GetCutInfoPanel(),
                GetEndInfoPanel()
            };

            for (int i = 0; i < items.Count; ++i) {
                g.ColumnDefinitions.Add(new ColumnDefinition());
                var panel = items[i];
                g.Children.Add(panel);
                Grid.SetColumn(panel, i);
            }

            Content = g;

        }

        /// <summary>
        /// title is "tag:label"; the tag says which digit after the dot, and which bit of it, this
        /// checkbox drives, e.g. "1,3".
        /// </summary>
        private StackPanel GetCheckBox(string title) {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Height = 40 };
            string[] info = title.Split(':');
            panel.Children.Add(GetTextBlock(info[1]));
            CheckBox cb = new CheckBox() { Margin = new System.Windows.Thickness(0,10,0,0), Tag = info[0] };
            cb.Click += (s, e) => UpdateValue(s);
            panel.Children.Add(cb);
            return panel;
        }

        /// <summary>
        /// title is "position:label", where position counts digits from the start of the code; each
        /// item is "value:label", and its value is what gets written into the code.
        /// </summary>
        private StackPanel GetComboBox(string title, string[] items)
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Height = 40 };
            string[] info = title.Split(':');
            panel.Children.Add(GetTextBlock(info[1]));
            var cb = new ComboBox { Height = 30, Width = 370, FontSize = 17, SelectedIndex = 0, Tag = info[0] };
            foreach (string item in items)
            {
                string[] si = item.Split(':');
                cb.Items.Add(new ComboBoxItem { Tag = si[0], Content = si[1] });
            }
            cb.SelectionChanged += (s, e) => UpdateValue(s);
            panel.Children.Add(cb);
            return panel;
        }
        private StackPanel GetCutInfoPanel()
        {
            // Cut Method
            List<Dictionary<string, string[]>> comBoxItems = new List<Dictionary<string, string[]>>();

            Dictionary<string, string[]> dic = new Dictionary<string, string[]>
            {
                {"1:Process", new string[] { "0:No process", "1:Cut", "2:Special cut", "3:Marking", "4:Special marking", "5:Vaporization" } },
                {"2:Contour", new string[] { "0:Large", "1:Medium", "2:Small" } },
                {"3:Distance regulation", new string[] { "0:Height control(HC) ON" , "1:HC freeze in Lead-IN & ON in cut", "2:HC ON +ve & OFF -ve direction", "3:HC OFF" } }
            };
            comBoxItems.Add(dic);

            // Each entry is "digit,bit:label": digit counts from the dot and bit 1 is the lowest
            // of three bits, so "2,1" is the lowest bit of the second digit after the dot.
            string[] checkBoxItems = {
                "1,1:Lead IN",
                "1,2:Pre hole",
                "1,3:Fly control",
                "2,1:Lead-in retrace"
            };

            // The code has three digits before the dot, one per combo position 1 to 3, and three
            // after the dot for the checkboxes.
            return MakeItems("Cut Method : 000.000",comBoxItems, checkBoxItems);
        }
        private StackPanel GetEndInfoPanel()
        {
            // Laser End Method
            List<Dictionary<string, string[]>> comBoxItems = new List<Dictionary<string, string[]>>();

            Dictionary<string, string[]> dic = new Dictionary<string, string[]>
            {
                {"1:End ID", new string[] { "1:Z-axis retract", "2:High voltage OFF & Z-axis to home position", "3:Z-axis at same height" }},
            };
            comBoxItems.Add(dic);

            string[] checkBoxItems = {
                "1,1:Frog Jump",
                "1,2:Freeze HC",
                "1,3:End param",
                "2,1:Beam OFF"
            };

            // Only one digit comes before the dot here, and every End ID value is a single digit.
            return MakeItems("Laser End Method : 1.000",comBoxItems, checkBoxItems);
        }
        private StackPanel GetPierceInfoPanel()
        {
            // Pierce Method
            List<Dictionary<string, string[]>> comBoxItems = new List<Dictionary<string, string[]>>();
           
            Dictionary<string, string[]> dic = new Dictionary<string, string[]>
            {
                {"1:Pierce ID", new string[] { "0:No pierce", "1:Normal pierce", "2:Gentle pierce","3:Peck-Pierce(PP) - varied power", "20:Multiple step pierce", "21:Multiple step pierce & PP","22:Power varied ramp pierce","23:Duty varied ramp pierce" ,"24:Nozzle height varied ramp pierce","30:Dot punch marking"}}
            };
            comBoxItems.Add(dic);

            string[] checkBoxItems = {
                "1,1:Height control ON",
                "1,2:Beam ON",
                "1,3:Cool time OFF",
                "2,1:Side air blow ON",
                "2,2:Burr clean ON"
            };

            // The pierce code starts with a single digit, but Pierce ID values reach two digits;
            // UpdateValue handles this by replacing everything before the dot.
            return MakeItems("Pierce Method : 0.000",comBoxItems, checkBoxItems);
        }
        private TextBlock GetTextBlock( string text)
        {
            return new TextBlock { Text = text, TextAlignment = System.Windows.TextAlignment.Right, FontSize = 17, Margin = new System.Windows.Thickness(0, 0, 20, 0), Height = 30, Width = 150 };
        }

        private StackPanel MakeItems(string title, List<Dictionary<string, string[]>> comBoxItems, string[] checkBoxItems)
        {
            StackPanel panel = new StackPanel { Margin = new System.Windows.Thickness(10, 0, 10, 0) };
            // The title must be the first TextBlock directly inside this panel, because
            // UpdateValue looks it up that way; the labels sit one level deeper, inside the row
            // panels.
            panel.Children.Add(new TextBlock { Text = title, FontSize = 17, FontWeight = System.Windows.FontWeights.Bold });
            panel.Children.Add(new Separator());
            foreach (var com in comBoxItems)
            {
                foreach (var items in com)
                    panel.Children.Add(GetComboBox(items.Key, items.Value));
            }

            foreach (var items in checkBoxItems)
                panel.Children.Add(GetCheckBox(items));
            return panel;
        }

        /// <summary>
        /// Walks from the changed control to its row panel and on to the column panel to find the
        /// title, then splices new digits into the title text.
        /// </summary>
        private void UpdateValue(object o) {
            var txBlock = (((((o as Control).Parent as StackPanel).Parent) as StackPanel).Children).OfType<TextBlock>().First();
            string txt = txBlock.Text.Trim();
            int idx = -1, delNum = 1;
            string newVal = "";

            // pos is the index of the dot: digits before it belong to combo boxes and digits after
            // it to checkboxes.
            int pos = txt.LastIndexOf('.');
            if (o is ComboBox cb)
            {
                // The combo tag counts from the last space, which sits just before the code: in
                // "Cut Method : 000.000" the last space is at index 12, so tag 2 gives index 14,
                // the second digit.
                idx = txt.LastIndexOf(" ") + int.Parse(cb.Tag.ToString());
                // For pierce the whole integer part is replaced: in "Pierce Method : 20.000" the
                // dot is at 18 and idx is 16, so two characters are removed before the new ID is
                // inserted.
                if (txt.StartsWith("Pierce")) delNum = pos - idx;
                newVal = (cb.SelectedItem as ComboBoxItem).Tag.ToString();
            }
            else if (o is CheckBox chb)
            {
                // order[0] picks the digit after the dot and order[1] picks the bit within it.
                var order = chb.Tag.ToString().Split(',').Select(a=>int.Parse(a)).ToList();
                var loc = order[0];
                idx = pos + loc;
                var len = 3;
                // The digit is expanded to three binary characters, most significant first, so bit
                // 1 is at index 2 and bit 3 is at index 0.
                var localValue = Convert.ToString(int.Parse(txt[idx].ToString()), 2).PadLeft(len, '0').ToArray();
                localValue[len - order[1]] = chb.IsChecked == true ? '1': '0';
                // Example: digit 5 is "101"; unchecking bit 3 gives "001", which is written back
                // as 1.
                newVal = Convert.ToInt32(new string(localValue), 2).ToString();
            }
            // Removes delNum characters at idx and inserts the new value, which may be longer, as
            // with two-digit pierce IDs.
            txBlock.Text = txt.Remove(idx, delNum).Insert(idx, newVal);
        }
    }

}
