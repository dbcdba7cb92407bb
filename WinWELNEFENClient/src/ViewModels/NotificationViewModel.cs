/*
 * Holds the client's received notifications and exposes the three newest for display. New items
 * arrive through AddNewNotification or AddNewNotifications. Each reads the receive-message sound
 * setting from the shared main view model, appends to the list and plays a sound when that setting
 * is on. Both then raise change notifications for Notifications and NotificationsToDisplay so
 * bound views re-read the derived list. Exceptions while adding are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinWELNEFENClient.Utilities;
using System.Windows.Threading;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Utilities;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using WinWELNEFENClient.Views;

namespace WinWELNEFENClient.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        private List<Notification> _Notifications;
        private Notification _SelectedNotification;
        public List<Notification> Notifications { get { return _Notifications; } set { _Notifications = value; } }
        public List<Notification> NotificationsToDisplay
        {
            get
            {
                // Recomputed on every read: sorted newest first by MessageDate, then cut to three.
                // For example, items dated days 1 to 5 give days 5, 4, 3, and fewer than three
                // items are returned as they are.
                return Notifications.OrderByDescending(x => x.MessageDate).Take(3).ToList();
            }
        }
        public Notification SelectedNotification
        {
            get
            {
                return _SelectedNotification;
            }
            set
            {
                _SelectedNotification = value;
                RaisePropertyChanged(() => SelectedNotification);
            }
        }
        public bool IsShowing { get; set; }

        public bool ShowAll { get; set; }

        public NotificationViewModel()
        {
            Notifications = new List<Notification>();
        }

        public void AddNewNotification(Notification notification)
        {
            try
            {
                // The setting is read before anything is added, so if this lookup throws, the
                // notification is not added and the error is only logged.
                var makeSound = WinWELNEFENClient.Utilities.SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.NotificationSettingsVM.IsReceiveMsgSoundOn;

                Notifications.Add(notification);

                if (makeSound)
                {
                    WinWELNEFENClient.Utilities.CommonUtility.PlaySound();
                }

                // Both are raised because NotificationsToDisplay has no backing field or setter of
                // its own to signal that it changed.
                RaisePropertyChanged(() => Notifications);
                RaisePropertyChanged(() => NotificationsToDisplay);


            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
        }

        public void AddNewNotifications(List<Notification> notifications)
        {
            try
            {
                var makeSound = WinWELNEFENClient.Utilities.SharedDataService.GetWELNEFENMainViewModel().SettingsMainVM.NotificationSettingsVM.IsReceiveMsgSoundOn;

                // A sound plays once per item, so a batch of four plays four times with sound on.
                // An exception mid-loop keeps the earlier items but skips both change
                // notifications.
                foreach (var notification in notifications)
                {
                    Notifications.Add(notification);

                    if (makeSound)
                    {
                        WinWELNEFENClient.Utilities.CommonUtility.PlaySound();
                    }
                }

                RaisePropertyChanged(() => Notifications);
                RaisePropertyChanged(() => NotificationsToDisplay);


            }
            catch (Exception ex)
            {
                WinWELNEFENCommon.Utilities.Logger.Log(new WinWELNEFENCommon.Utilities.LogEntry(ex.Message.ToString()));
            }
        }

        public void ClearNotifications()
        {
            // Empties the same list instance in place, so anything holding a reference to
            // Notifications sees it empty.
            Notifications.Clear();
        }
    }
}
