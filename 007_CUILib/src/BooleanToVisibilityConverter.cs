/*
 * Maps a boolean binding to Visible when true and to Collapsed otherwise, including null or
 * non-bool input; converting back yields true only for Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CUILib;

public class BooleanToVisibilityConverter : IValueConverter
{
  public object Convert
  (object value, Type targetType, object parameter, CultureInfo culture)
  {
    return value is bool val && val ? Visibility.Visible : Visibility.Collapsed;
  }

  public object ConvertBack
  (object value, Type targetType, object parameter, CultureInfo culture)
  {
    return value is Visibility v && v == Visibility.Visible;
  }
}
