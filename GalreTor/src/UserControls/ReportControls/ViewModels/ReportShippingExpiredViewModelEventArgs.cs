/*
 * Event data for a report's completion event: the requesting user and the built document, held in
 * public fields set once by the constructor.
 */
using DaltaNia;
using DaltaNia.Data;
using DaltaNia.Model;
using Spectre.MicroMVVM;
using System;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    public class ReportShippingExpiredViewModelEventArgs : EventArgs
    {
        #region Properties
        public User CurrentUser;
        public Documents Document;
        #endregion

        public ReportShippingExpiredViewModelEventArgs(User currentUser, Documents document)
        {
            CurrentUser = currentUser;
            Document = document;
        }
    }
}
