/*
 * Wraps an Attachment for display and turns its MIMEDescription into the Tittle and Description
 * strings of a link preview. Assigning Attachment runs ParseLinkContent. When the description
 * yields neither text, a BackgroundWorker calls CommandManager.SaveLinkPreviewInfoWithId off the
 * calling thread. The completion handler then parses MIMEDescription again and falls back to "No
 * Preview Available". Other properties expose size options and visibility for binding, and Equals
 * and GetHashCode defer to the wrapped Attachment.
 */
using System;
using System.Linq;
using WinWELNEFENDataLibrary.Models;
using WinWELNEFENDataLibrary.Enums;
using System.Windows;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENCommon.Utilities;
using System.ComponentModel;

namespace WinWELNEFENClient.ViewModels
{
    public class AttachmentViewModel : BaseViewModel,IDragable
    {
        #region Fields
        private Attachment _attachment;
        private AttachmentSize _selectedAttachmentSize;
        private long _attachmentFileSize;
        private string _tittle=string.Empty;
        private string _description=string.Empty;
        private Visibility _isAttachmentSizeVisible;
        /// <summary>
        /// Cached result of Enum.GetValues for AttachmentSize, filled on the first read of
        /// AttachmentTypes.
        /// </summary>
        private Array _attachmentTypes;
        /// <summary>
        /// Backing field of the Command property.
        /// </summary>
        private AttachmentViewModelCommands _removeCommand;
        #endregion
        #region Constructor
        public AttachmentViewModel(Attachment attachment)
        {			
			// Assigning through the property rather than the field makes parsing run during
			// construction.
			this.Attachment = attachment;
        }
        #endregion

        #region Public Properties
        public int ConversationId
        {
            get;
            set;
        }

        public Attachment Attachment
        {
            get
            {
                return _attachment;
            }
            set
            {
                _attachment = value;
                RaisePropertyChanged(() => Attachment);
                // A null attachment clears both texts instead of parsing.
                if (_attachment != null)
                {
                    ParseLinkContent();
                }
                else
                {
                    Tittle = string.Empty;
                    Description = string.Empty;
                }
            }
        }
        private void ParseLinkContent()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_attachment.MIMEDescription))
                {
                    // Both texts are cleared first, so values from a previous attachment cannot
                    // survive a parse that finds nothing.
                    Tittle = string.Empty;
                    Description = string.Empty;
                    string title1 = _attachment.MIMEDescription;
                    // Expected format is "Title=" at the very start, since the first 6 characters
                    // are always skipped, followed later by "Description=" (12 characters). For
                    // "Title=FooDescription=Bar", indexDes is 9, so Tittle is the 3 characters
                    // from index 6 ("Foo") and Description is the 3 characters from index 21
                    // ("Bar").
                    if (title1.Contains("Title=") && title1.Contains("Description="))
                    {
                        int indexDes = title1.IndexOf("Description=");
                        Tittle = title1.Substring(6, indexDes - 6);
                        Description = title1.Substring(indexDes + 12, title1.Length - indexDes - 12);
                    }
                    // The background fetch starts only when parsing produced nothing. The worker
                    // is held by no field once started.
                    if (string.IsNullOrWhiteSpace(Tittle) && string.IsNullOrWhiteSpace(Description))
                    {
                        BackgroundWorker linksLoadBw = new BackgroundWorker();
                        linksLoadBw.DoWork += new DoWorkEventHandler(linksLoadBw_DoWork);
                        linksLoadBw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(linksLoadBw_RunWorkerCompleted);
                        linksLoadBw.RunWorkerAsync();
                    }
                }
                else
                {
                    // An empty or whitespace MIMEDescription skips the background fetch entirely.
                    Tittle = "No Preview Available";
                    Description = string.Empty;
                }
            }
            catch (Exception e)
            {
                // A parse error is logged and leaves whatever texts were set so far. One example
                // is Substring going out of range when "Description=" starts before index 6.
                Logger.Log(new LogEntry(e.Message + "StackTrace :  " + e.StackTrace));
            }
        }

        /// <summary>
        /// Runs after DoWork. If the starting thread has a synchronization context, as the WPF UI
        /// thread does, it runs on that thread. It re-reads MIMEDescription from the attachment, so
        /// a value changed during DoWork is parsed with the same rules as ParseLinkContent.
        /// </summary>
        void linksLoadBw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                string title1 = _attachment.MIMEDescription;
                if (title1.Contains("Title=") && title1.Contains("Description="))
                {
                    int indexDes = title1.IndexOf("Description=");
                    Tittle = title1.Substring(6, indexDes - 6);
                    Description = title1.Substring(indexDes + 12, title1.Length - indexDes - 12);
                }
                // If parsing still yields nothing, the placeholder title is shown and Description
                // stays empty.
                if (string.IsNullOrWhiteSpace(Tittle) && string.IsNullOrWhiteSpace(Description))
                    Tittle = "No Preview Available";
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        void linksLoadBw_DoWork(object sender, DoWorkEventArgs e)
        {

            try
            {
                // Passes the attachment itself along with its ids and file path. Exceptions are
                // logged here, so the completed handler always receives a run without an error
                // result.
                CommandManager.SaveLinkPreviewInfoWithId(_attachment.MIMEId, _attachment.FilePath, _attachment.MessageID, _attachment);
            }
            catch (Exception ex)
            {
                Logger.Log(new LogEntry(ex.Message + "StackTrace :  " + ex.StackTrace));
            }
        }

        public AttachmentSize SelectedAttachmentSize
        {
            get
            {
                return _selectedAttachmentSize;
            }
            set
            {
                _selectedAttachmentSize = value;
                RaisePropertyChanged(() => SelectedAttachmentSize);
            }
        }

        public long AttachmentFileSize
        {
            get
            {
                return _attachmentFileSize;
            }
            set
            {
                _attachmentFileSize = value;
                RaisePropertyChanged(() => AttachmentFileSize);
            }
        }

        public Visibility IsAttachmentSizeVisible
        {
            get
            {
                // Recomputed from MIMEType on every read: only PDF and Other make the size picker
                // visible, and every other type collapses it. A value assigned through the setter
                // is replaced on the next read.
                if (_attachment.MIMEType == WinWELNEFENDataLibrary.Enums.AttachmentType.PDF || _attachment.MIMEType == WinWELNEFENDataLibrary.Enums.AttachmentType.Other)
                {
                    _isAttachmentSizeVisible = Visibility.Visible;
                }
                else
                {
                    _isAttachmentSizeVisible = Visibility.Collapsed;
                }
                return _isAttachmentSizeVisible;
            }
            set
            {
                _isAttachmentSizeVisible = value;
                RaisePropertyChanged(() => IsAttachmentSizeVisible);
            }
        }
        public Array AttachmentTypes
        {
            get
            {
                // Loaded once, so later reads return the same array instance.
                if (_attachmentTypes == null)
                {
                    _attachmentTypes = Enum.GetValues(typeof(AttachmentSize));
                }
                return _attachmentTypes;
            }
            set
            {
                _attachmentTypes = value;
                RaisePropertyChanged(() => _attachmentTypes);
            }
        }
        public string Tittle
        {
            get
            {
                return _tittle;
            }
            set
            {
                _tittle = value;
                RaisePropertyChanged(() => Tittle);
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }
        /// <summary>
        /// Exposes the command stored in _removeCommand and raises change notification, so bindings
        /// pick up a replaced instance.
        /// </summary>
        public AttachmentViewModelCommands Command
        {
            get
            {
                return _removeCommand;
            }
            set
            {
                _removeCommand = value;
                RaisePropertyChanged(() => Command);
            }
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Two view models are equal when their wrapped attachments are equal by Attachment.Equals,
        /// matching the hash code below.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is AttachmentViewModel))
            {
                return false;
            }

            AttachmentViewModel avm = (AttachmentViewModel)obj;
            return Attachment.Equals(avm.Attachment);
        }

        public override int GetHashCode()
        {
            return Attachment.GetHashCode();
        }

        #region IDragable Members

        public Type ObjectType
        {
            // Reports the runtime type, so a derived class returns its own type to drag-and-drop
            // code that reads IDragable.
            get { return this.GetType(); }
        }

        #endregion

        #endregion
    }
}
