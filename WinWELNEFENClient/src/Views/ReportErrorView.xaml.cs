using System;
using System.Windows;
using WinWELNEFENClient.Utilities;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Views
{
    /// <summary>
    /// The "Report a Problem" window, which the tray menu opens on a thread of its own
    /// (WELNEFENMainView.ReportErrorClick).
    /// </summary>
    public partial class ReportErrorView : Window
    {
        public ReportErrorView()
        {
            InitializeComponent();
            ReportErrorViewModel viewModel = new ReportErrorViewModel();
            viewModel.OnCloseRequest += viewModel_OnCloseRequest;
            DataContext = viewModel;
        }

        /// <summary>
        /// A report that could not be sent keeps the window open, with the reason shown.
        /// </summary>
        private void viewModel_OnCloseRequest(bool cancelled, bool hasError, string errorMessage)
        {
            if (cancelled || !hasError)
                Close();
        }

        /// <summary>
        /// Lets the tray open a report window again, and ends the dispatcher loop of this thread.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            SharedDataService.IsReportErrorWindowShowing = false;
            Dispatcher.InvokeShutdown();
        }
    }
}
