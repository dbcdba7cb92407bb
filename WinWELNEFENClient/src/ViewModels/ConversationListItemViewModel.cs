/*
 * View model for one entry in a conversation list, holding a single Conversation object that the
 * list can bind to.
 */
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Converters;
using System.Windows;
using WinWELNEFENCommon.Helpers;

namespace WinWELNEFENClient.ViewModels
{
    public class ConversationListItemViewModel : BaseViewModel
    {
        #region Fields

        private Conversation _conversation;
        #endregion
         
        #region Constructor
        public ConversationListItemViewModel()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// A plain get and set that raises no change notification, so replacing the Conversation
        /// after binding does not refresh bound views.
        /// </summary>
        public Conversation Conversation
        {
            get
            {
                return _conversation;
            }
            set
            {
                _conversation = value;
            }
        }
        #endregion

    }
}
