/*
 * Turns one field value, held as a string, into an editor control chosen by field type. It reports
 * each edit as a float through ValueChanged. Read-only fields and "-" values get a plain
 * TextBlock. Other types get a CheckBox, a NumericTextBox or a ComboBox.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LaserTableConfigurator;

class UIElem
{
    private bool mReadOnly;
    private EFieldType mType;
    private string mValue;

    public UIElem(EFieldType type, string value, bool iReadonly)
    {
        mType = type;
        mValue = value;
        mReadOnly = iReadonly;
    }

    /// <summary>
    /// Every read builds a new control. Each control raises the same ValueChanged event.
    /// </summary>
    internal FrameworkElement Element { get => GetElement(); }

    internal event Action<float> ValueChanged;

    private FrameworkElement GetElement()
    {
        if (mReadOnly || mValue == "-")
        {
            return new TextBlock { Text = mValue, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
        }//ReadOnly

        switch (mType)
        {
            case EFieldType.Boolean:
            {
                // Booleans are stored as an integer string, and any non-zero value shows as
                // checked.
                CheckBox chk = new() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsChecked = Convert.ToBoolean(int.Parse(mValue)) };
                chk.Click += (s, e) =>
                {
                    // Reports 1 for checked and 0 for unchecked.
                    ValueChanged?.Invoke((float)(chk.IsChecked.Value ? 1 : 0));
                };
                return chk;
            }
            case EFieldType.Integer:
            case EFieldType.Float:
            {
                double value = double.Parse(mValue);

                NumericTextBox numericEdit = new(value) { Background = Brushes.Transparent};
                numericEdit.TextChanged += (s, e) =>
                    {
                        string v = numericEdit.Text;
                        if (string.IsNullOrEmpty(v) || v == "-") return;
                        // Empty text and a lone "-" are not reported, matching how NumericTextBox
                        // leaves its value unchanged.
                        ValueChanged?.Invoke(float.Parse(v));
                    };

                numericEdit.LostFocus += (s, e) =>
                    {
                        numericEdit.Background = Brushes.Transparent;
                        e.Handled = true;
                    };

                return numericEdit;
            }
            case EFieldType.ContourTypes:
            case EFieldType.GasTypes:
            case EFieldType.PowerControlMethods:
            {
                ComboBox cbox = new();

                IEnumerable<string> t = null;
                // Skip(1) drops the first reflected field, the enum's underlying value field. Each
                // remaining member must carry a DescriptionAttribute.
                if (mType == EFieldType.PowerControlMethods) t = typeof(EPowerControlMethods).GetFields().Skip(1).Select(f => ((DescriptionAttribute)f.GetCustomAttribute(typeof(DescriptionAttribute))).Description);
                else if (mType == EFieldType.GasTypes) t = Enum.GetNames(typeof(EGasTypes));
                else t = typeof(EContourTypes).GetFields().Skip(1).Select(f => ((DescriptionAttribute)f.GetCustomAttribute(typeof(DescriptionAttribute))).Description);
                cbox.ItemsSource = t;
                // The stored value is used as the list index, so stored numbers must follow the
                // order of the enum members.
                cbox.SelectedIndex = int.Parse(mValue);
                cbox.SelectionChanged += (s, e) =>
                    {
                        // Reports the selected index as the new value.
                        ValueChanged?.Invoke(cbox.SelectedIndex);
                    };
                return cbox;
            }
        }//switch
        // Types not listed in the switch get no control.
        return null;
    }
}
