/*
 * Refuses a P-field address that already appears in the shared address list. A value of "-1" or
 * null always passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace LaserTableConfigurator;

public class PFieldValidationRule : ValidationRule
{
    #region Properties
    public IEnumerable<int> PFieldAdress { get; set; }
    #endregion

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        try
        {
            if (value != null && value.ToString() != "-1" && PFieldAdress != null)
            {
                foreach (int p in PFieldAdress)
                {
                    // The value is converted only inside the loop, so with an empty list anything
                    // passes. Otherwise a value that Convert.ToUInt32 cannot take, such as "-5" or
                    // "abc", throws and fails below.
                    if (p == Convert.ToUInt32(value)) return new ValidationResult(false, "");
                }
            }
            return new ValidationResult(true, null);
        }
        catch (Exception)
        {
            return new ValidationResult(false, "");
        }
    }
}
