/*
 * Shows a modal window with a lock's serial, flags, version and expiry, plus a usage summary when
 * the lock is an LUtil.LocalLock. The Refresh button reads the same ILock again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Locking.API;

namespace Locking.UI
{
    /// <summary>
    /// Interaction logic for DetailsDlg.xaml
    /// </summary>
    internal partial class DetailsDlg : Window
    {
        ILock mLic;

        public DetailsDlg(ILock lic)
        {
            Utils.ApplyTheme(this);
            InitializeComponent();
            btnCancel.Click += (a, b) => Close();
            btnRefresh.Click += (a, b) => Refresh();
            mLic = lic;
            Refresh();
        }

        void Refresh()
        {
            if (mLic == null)
            {
                return;
            }

            // Any status other than OK shows only the title message and leaves the other fields as
            // they were.
            if (mLic.Status != ELockError.OK)
            {
                lblTitle.Content = "Invalid or expired license";
                return;
            }

            lblTitle.Content = "Serial: " + mLic.Serial;
            lblKind.Text = mLic.Flags == 0 ? "" : (mLic.Flags.ToString() + ". ");
            if (mLic.ProductVersion > 0)
            {
                lblKind.Text += "Version: " + mLic.ProductVersion + ". ";
            }

            // Zero or negative day counts show "Today". For example, an expiry three days ahead
            // gives " (3 more days)".
            var days = (mLic.Expiry-DateTime.Today).Days;
            string sRem = "Today";
            if (days == 1)
            {
                sRem = "Tomorrow";
            }
            else if (days > 1)
            {
                sRem = days + " more days";
            }
            sRem = " (" + sRem + ")";

            // A gap of 9999 days or more is shown as a permanent license rather than as a date.
            if (days < 9999)
            {
                lblExpiry.Text = "Expires on " + mLic.Expiry.ToShortDateString() + sRem;
            }
            else
            {
                lblExpiry.Text = "Permanent license";
            }

            // Only LocalLock provides a usage summary; other lock types leave lblText unchanged.
            if (mLic is LUtil.LocalLock)
            {
                lblText.Text = (mLic as LUtil.LocalLock).UsageSummary;
            }
        }

        public static void Run(ILock lic, Window owner)
        {
            var dlg = new DetailsDlg(lic) { Owner = owner };
            if (owner is not null)
            {
                // The dialog takes the owner's current rendered height, and ShowDialog blocks
                // until it closes.
                dlg.Height = owner.ActualHeight;
            }

            dlg.ShowDialog();
        }
    }
}
