/*
 * Static helpers of SharedDataService: adding and deleting message UIDs in the shared
 * XUpdateMessagesList, choosing an attachment type from a file name, and listing conversation ids
 * from the main view model. The add and delete methods call Wait on _LockXUpdateMessageList before
 * touching the list and call Release in a finally block, so an exception inside still frees it for
 * the next caller. Exceptions in those methods are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using WinWELNEFENCommon.Helpers;
using WinWELNEFENCommon.Utilities;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Utilities;
using WinWELNEFENClient.ViewModels;

namespace WinWELNEFENClient.Utilities
{
	public partial class SharedDataService : NotificationObject
	{
		#region Read-only MessageList to be used by core and UI

        public SharedDataService()
		{
		}

		#endregion Friend Properites

		#region Public Methods


        public static void AddToXUpdateMessagesList(int messageUID)
        {
            _LockXUpdateMessageList.Wait();
            try
            {
                // A failed add is only logged, so the caller is not told that the UID was not
                // added.
                XUpdateMessagesList.Add(messageUID);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            finally
            {
                _LockXUpdateMessageList.Release();
            }
        }
        public static void AddToXUpdateMessagesList(List<int> messageUIDList)
        {
            _LockXUpdateMessageList.Wait();
            try
            {
                XUpdateMessagesList.AddRange(messageUIDList);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            finally
            {
                _LockXUpdateMessageList.Release();
            }
        }

        public static void DeleteXUpdateMessage(int messageUID)
        {
            _LockXUpdateMessageList.Wait();
            try
            {
                // The Contains test makes removing an absent UID do nothing.
                if (XUpdateMessagesList.Contains(messageUID))
                {
                    XUpdateMessagesList.Remove(messageUID);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "Stacktrace: " + ex.StackTrace));
            }
            finally
            {
                _LockXUpdateMessageList.Release();
            }
        }

        public static bool XUpdateMessageExists(int messageUID)
        {
            return XUpdateMessagesList.Contains(messageUID);
        }



		/// <summary>
		/// Checks image, then audio, video and vcard, and the first test that matches wins; a name
		/// that none of them accepts stays AttachmentType.unknown.
		/// </summary>
		public static AttachmentType GetMediaType(string filename)
		{
			AttachmentType atmType = AttachmentType.unknown;

			if (IsImage(filename))
			{
				atmType = AttachmentType.image;
			}
			else if (IsAudio(filename))
			{
				atmType = AttachmentType.audio;
			}
			else if (IsVideo(filename))
			{
				atmType = AttachmentType.video;
			}
			else if (IsVcard(filename))
			{                          // vcard
				atmType = AttachmentType.vcard;
			}
			return atmType;
		}

		#endregion Public Methods





		#region Internal Methods


		/// <summary>
		/// Returns the ids in the order of ConversationViewModels at the moment of the call, in a
		/// new list that later changes to the conversations do not alter. _welneFenMainViewModel
		/// and its ConversationListViewModel must be set, or the loop throws
		/// NullReferenceException.
		/// </summary>
		internal static List<string> GetAllConversationIds()
		{
			List<string> conversations = new List<string>();
			foreach (ConversationViewModel cvm in _welneFenMainViewModel.ConversationListViewModel.ConversationViewModels)
			{
				conversations.Add(cvm.Conversation.ConversationId);
			}
			
			return conversations;
		}
		#endregion Internal Methods
	}
}
