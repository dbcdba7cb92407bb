/*
 * Drives the login window. The displayed number comes from the stored user settings. The login
 * command opens the main window and then asks the login window to close through RequestClose. The
 * cancel command shuts the whole application down, and both commands can always execute.
 */
using System;

namespace WinWELNEFENClient.ViewModels
{
    using System.Windows;
    using WinWELNEFENCommon.Enums;
    using WinWELNEFENCommon.Helpers;
    using WinWELNEFENCommon.Utilities;
    using WinWELNEFENDataLibrary.Enums;
    using WinWELNEFENDataLibrary.Models;

    public class LoginViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Readonly and only ever set to null in the constructor, so Number always reads
        /// UserSettings.MDN.
        /// </summary>
        private readonly Address contact;
        #endregion

        public LoginViewModel()
        {
            LoginCommand = new Helpers.DelegateCommand(Login, CanExecuteLogin);
            CancelCommand = new Helpers.DelegateCommand(OnCancel, CanExecuteCancel);
            contact = null;
        }

        public string Number
        {
            get
            {
                if (this.contact == null)
                    return global::WinWELNEFENDataLibrary.Models.UserSettings.MDN;
                return this.contact == null ? string.Empty : this.contact.Content;
            }
            set
            {
                // While contact is null the setter only raises the change notification, so a
                // binding re-reads MDN.
                if (this.contact != null)
                    if (this.contact != null)
                        this.contact.Content = value;
                RaisePropertyChanged(() => Number);
            }
        }

        private Helpers.DelegateCommand _loginCommand;
        public Helpers.DelegateCommand LoginCommand
        {
            get
            {
                return _loginCommand;
            }
            set
            {
                _loginCommand = value;
            }
        }

        private Helpers.DelegateCommand _cancelCommand;
        public Helpers.DelegateCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                _cancelCommand = value;
            }
        }

        private void Login()
        {
            try
            {
                Views.WELNEFENMainView main = new Views.WELNEFENMainView();
                main.Show();
            }
            catch (Exception ex)
            {
                // A failure to open the main window is reported through the shared handler instead
                // of escaping the command.
                ExceptionHandler.HandleException(ex, "Login Failed", ExceptionPriority.MEDIUM);
            }
            finally
            {
                // Runs on success and on failure alike, so the login window always asks to close,
                // even when no main window was shown.
                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            // Skipped when nothing has subscribed, so the view model can run without a window
            // attached.
            if (this.RequestClose != null)
            {
                this.RequestClose(this, EventArgs.Empty);
            }
        }

        private bool CanExecuteLogin()
        {
            return true;
        }
        
        private void OnCancel()
        {
            // Ends the whole application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        private bool CanExecuteCancel()
        {
            return true;
        }


        /// <summary>
        /// Raised after every login attempt; the subscriber decides how the window closes.
        /// </summary>
        public event EventHandler RequestClose;
    }
}
