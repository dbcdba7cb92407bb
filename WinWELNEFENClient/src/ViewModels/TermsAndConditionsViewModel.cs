using System;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// The terms and conditions page; TermsAndConditionsView passes RequestHide on to its host.
    /// </summary>
    public class TermsAndConditionsViewModel : BaseViewModel
    {
        public event EventHandler RequestHide;
    }
}
