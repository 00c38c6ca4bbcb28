/*
 * Validates text as a uint for a WPF binding. It parses the text, then checks the inclusive
 * Min-Max range, and it raises PropertyChanged when Min or Max is set.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.ComponentModel;

namespace PelbeRex
{
    public class UIntValidation : ValidationRule, INotifyPropertyChanged
    {
        private uint mnMin = uint.MinValue;
        private uint mnMax = uint.MaxValue;

        /// <summary>
        /// The default bounds span all of uint, so with this constructor only parsing can fail.
        /// </summary>
        public UIntValidation() { }
        public UIntValidation(uint nMin, uint nMax)
        {
            mnMin = nMin;
            mnMax = nMax;
        }

        public uint Min
        {
            get
            { return mnMin; }
            set
            {
                mnMin = value;
                OnModified("Min");
            }
        }

        public uint Max
        {
            get
            { return mnMax; }
            set
            {
                mnMax = value;
                OnModified("Max");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // uint.TryParse fails for negatives such as "-1" and for values above 4294967295, so
            // both get the integer-input message rather than the range message.
            if (!uint.TryParse(value.ToString(), out uint num))
            {
                return new ValidationResult(false, "Requires integer input.");
            }

            if (num < mnMin || num > mnMax)
            {
                return new ValidationResult(false, string.Format("Range : {0} to {1} ", mnMin.ToString(), mnMax.ToString()));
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
