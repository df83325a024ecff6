/*
 * Event arguments pairing the requesting user with a generated Documents object, for handlers
 * notified after a report is built.
 */
using System;
using Spectre.MicroMVVM;
using DaltaNia.Data;

namespace GalreTor.UserControls.ReportControls.ViewModels
{
    public class ReportPayByReciverViewModelEventArgs : EventArgs
    {
        public User CurrentUser;
        public Documents Document;

        public ReportPayByReciverViewModelEventArgs(User currentUser, Documents document)
        {
            CurrentUser = currentUser;
            Document = document;
        }
    }
}
