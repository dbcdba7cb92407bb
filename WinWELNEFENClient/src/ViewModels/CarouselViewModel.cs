/*
 * Backs a media carousel shown inside a conversation. It holds the media list, the selected item
 * and a full-screen flag, and its close command sends the owning conversation back to the media
 * gallery. Conversation must be set before the close command runs, because the handler writes
 * straight to it.
 */
#region Using Directives

using System.Collections.Generic;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENClient.Helpers;
using WinWELNEFENClient.Views;
using System.Windows;
using System.Windows.Controls;
using WinWELNEFENCommon.Utilities;
using System.Windows.Interactivity;
using WinWELNEFENClient.Utilities;

#endregion

namespace WinWELNEFENClient.ViewModels
{
    class CarouselViewModel : BaseViewModel
    {
        private ConversationViewModel _conversation;

        public ConversationViewModel Conversation
        {
            get { return _conversation; }
            set
            {
                _conversation = value;
                RaisePropertyChanged(() => Conversation);
            }
        }

        /// <summary>
        /// Neither the list nor the selected item raises change notification, so bindings only see
        /// values assigned before they first read them.
        /// </summary>
        private IList<MediaItem> _AllMediaItems;

        public IList<MediaItem> AllMediaItems
        {
            get { return _AllMediaItems; }
            set { _AllMediaItems = value; }
        }

        private MediaItem _SelectedMediaItem;

        public MediaItem SelectedMediaItem
        {
            get { return _SelectedMediaItem; }
            set { _SelectedMediaItem = value; }
        }

        private bool _IsInFullScreen;

        public bool IsInFullScreen
        {
            get { return _IsInFullScreen; }
            set
            {
                _IsInFullScreen = value;
                RaisePropertyChanged("IsInFullScreen");
            }
        }

        private DelegateCommand _closeCarouselViewCommand;

        public DelegateCommand CloseCarouselViewCommand
        {
            get
            {
                // The command is created on first read and can always execute; assigning a
                // replacement notifies bindings.
                return _closeCarouselViewCommand
                       ?? (_closeCarouselViewCommand = new DelegateCommand(OnCloseCarouselView, () => true));
            }
            set
            {
                _closeCarouselViewCommand = value;
                RaisePropertyChanged(() => CloseCarouselViewCommand);
            }
        }

        public void OnCloseCarouselView()
        {
            // Hands the ShowMediaGallery command value to the conversation view model; a
            // NullReferenceException is thrown if Conversation was never assigned.
            Conversation.Command = ConversationViewModelCommands.ShowMediaGallery;
        }
    }
}
