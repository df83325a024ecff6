/*
 * Pairs the current user with a generated Documents instance as event data, set once through the
 * constructor; both fields stay public and writable.
 */
using DaltaNia.Data;
using DaltaNia.Model;
using GalreTor.Utils;
using Spectre.MicroMVVM;
using System;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    public class ReportClientReportBillsViewModelEventArgs : EventArgs
    {
        public User CurrentUser;
        public Documents Document;

        public ReportClientReportBillsViewModelEventArgs(User currentUser, Documents document)
        {
            this.CurrentUser = currentUser;
            this.Document = document;
        }
    }
}
