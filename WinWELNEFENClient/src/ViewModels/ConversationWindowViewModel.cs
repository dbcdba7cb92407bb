namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// The data of a ConversationWindow: the conversation or compose view it holds, the message
    /// whose info it shows, and through Command the view to show.
    /// </summary>
    public class ConversationWindowViewModel : BaseViewModel
    {
        public ConversationViewModel ConversationViewModel { get; set; }

        public ComposeViewModel ComposeViewModel { get; set; }

        public MessageViewModel MessageViewModel { get; set; }

        private ConversationWindowCommands _command;
        /// <summary>
        /// Raised on every set, so showing the same view again refreshes it.
        /// </summary>
        public ConversationWindowCommands Command
        {
            get { return _command; }
            set
            {
                _command = value;
                RaisePropertyChanged(() => Command);
            }
        }

        /// <summary>
        /// The window holds no handlers on the view-models it names.
        /// </summary>
        public void ReleaseEventHandlers()
        {
        }
    }
}
