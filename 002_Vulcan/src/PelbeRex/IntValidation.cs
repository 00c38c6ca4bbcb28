/*
 * Validates text as an int for a WPF binding. It checks the parse, then the inclusive Min-Max
 * range, then optional parity, and returns the first failure it finds. Min and Max raise
 * PropertyChanged when set, but IsEven does not.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.ComponentModel;

namespace PelbeRex
{
    public class IntValidation : ValidationRule, INotifyPropertyChanged
    {
        /// <summary>
        /// Null means parity is not checked; true demands even numbers and false demands odd ones.
        /// </summary>
        private bool? miEven;
        private int mnMin = int.MinValue;
        private int mnMax = int.MaxValue;

        /// <summary>
        /// Without arguments the range spans all of int, so only parsing and parity can fail.
        /// </summary>
        public IntValidation() { }
        public IntValidation(int nMin, int nMax)
        {
            mnMin = nMin;
            mnMax = nMax;
        }

        public int Min
        {
            get
            { return mnMin; }
            set
            {
                mnMin = value;
                OnModified("Min");
            }
        }

        public int Max
        {
            get
            { return mnMax; }
            set
            {
                mnMax = value;
                OnModified("Max");
            }
        }

        public bool? IsEven
        {
            get
            { return miEven; }
            set
            {
                miEven = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // int.TryParse with no style argument uses the current culture and allows only an
            // optional sign and surrounding white space, so "1.5" or "1,000" fail here.
            if (!int.TryParse(value.ToString(), out int num))
            {
                return new ValidationResult(false, "Requires integer input.");
            }

            if (num < mnMin || num > mnMax)
            {
                return new ValidationResult(false, string.Format("Range : {0} to {1} ", mnMin.ToString(), mnMax.ToString()));
            }

            if (miEven != null)
            {
                // Also works for negatives: -3 % 2 is -1, which is not 0, so -3 counts as odd.
                if (miEven == true && num % 2 != 0)
                {
                    return new ValidationResult(false, "Value must be even");
                }
                if (miEven == false && num % 2 == 0)
                {
                    return new ValidationResult(false, "Value must be odd");
                }
            }

            return ValidationResult.ValidResult;
        }

        protected void OnModified(string str)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(str));
        }
    }

}
