using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VzMessagingClientLib;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENCommon.Parsers.vCard;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using Xunit;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// The media gallery on B's database filled by a sync from the stand-in server. Under Mono the
    /// gallery's Init and DoFilterAction post to Application.Current, its delete asks in a modal
    /// box, and the conversation, message and attachment view-models hold WPF values, so the tests
    /// take the steps under them: Init's media queries, DoFilterAction's worker steps
    /// (FilterMediaItems, ProcessMediaItems), SenMessageHelper.Link_Worker_DoWork's link save and
    /// ConversationViewModel.DeleteMessage for a message its conversation has not loaded. The
    /// test's own database is the senders'.
    /// </summary>
    public class MediaTests : TempDatabase
    {
        private const string A = "2125550101", B = "2125550102", C = "2125550103";

        private static readonly MethodInfo Filter = typeof(MediaGalleryViewModel).GetMethod("FilterMediaItems", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo Process = typeof(MediaGalleryViewModel).GetMethod("ProcessMediaItems", BindingFlags.Instance | BindingFlags.NonPublic);

        private static string Write(string name, string text)
        {
            string path = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Stores an outgoing message as SenMessageHelper does; returns its event.
        /// </summary>
        private static int Store(Message message, string to, Attachment attachment = null)
        {
            message.Date = DateTime.Now;
            message.ConversationId = to;
            message.StorageLocation = MessageStorageLocation.OutBox;
            message.Status = MessageStatus.Sending;
            return CommandManager.InsertMessageWithAttachment(message, attachment, new List<DeliveryStatus> { new DeliveryStatus { MDN = to, Status = MessageStatus.ToBeDelivered } }, to);
        }

        private static void Send(StandInServer server, string from, string body, string file = null, AttachmentType type = AttachmentType.None)
        {
            Send(server, from, B, body, file == null ? null : new Attachment { FileName = Path.GetFileName(file), FilePath = file, MIMEType = type });
        }

        /// <summary>
        /// B's database after a sync of A's picture, card and "here" and C's picture, with a location
        /// on "here" and B's own message to A with a link.
        /// </summary>
        private static OtherDatabase Gallery(StandInServer server)
        {
            Send(server, A, "pic", Write("pic.png", "1"), AttachmentType.Image);
            Send(server, A, "card", Write("card.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann Lee\r\nTEL:2125550104\r\nEND:VCARD\r\n"), AttachmentType.VCard);
            Send(server, C, "pic2", Write("pic2.png", "2"), AttachmentType.Image);
            Send(server, A, "here");
            var db = new OtherDatabase();
            UserSettings.RootAttachmentPath = Path.Combine(Path.GetDirectoryName(DBManager.GetDbPath()), "Attachments");
            Assert.Equal(SyncManager.CMD_SUCCESS, server.Manager(B).PerformSync());
            Assert.True(SpinWait.SpinUntil(() => QueryManager.GetAllMediaItems().Count == 3, 10000));

            // A location part arrives as Maps only by its MIME subtype (SyncEngine.TypeOf), so it is
            // saved here as the sync saves a part.
            int here = QueryManager.GetMessagesByconversationId(QueryManager.GetConversationLocalIDByConversationID(A)).Single(m => m.Body == "here").UID;
            Assert.True(CommandManager.SaveAttachment(new Attachment { MessageUID = here, ServerAttachmentID = "1", SequenceNumber = 1, MIMEType = AttachmentType.Maps, FileName = "here.vcf", FilePath = Write("here.vcf", "BEGIN:VCARD\r\nADR:;;1 Main St;Springfield;;;\r\nEND:VCARD\r\n") }));

            // Link_Worker_DoWork for a message B sends (the page is not served: a preview with no title).
            var sent = new Message { Body = "see http://localhost:1/x", SenderMDN = B, LocalConversationId = QueryManager.GetConversationLocalIDByConversationID(A) };
            Store(sent, A);
            Assert.Equal(new[] { "http://localhost:1/x" }, CommandManager.GetLinks(sent.Body));
            Assert.True(CommandManager.SaveLinkPreviewInfoWithId(CommandManager.GetLinks(sent.Body)[0], UserSettings.RootAttachmentPath + "\\Link\\" + sent.Id + "_LINKICON_1.ico", sent.Id));
            return db;
        }

        private static AttachmentType[] Mode(MediaGalleryViewModel gallery, string mediaType)
        {
            gallery.CurrentMediaType = mediaType;
            var items = (List<MediaItem>)Filter.Invoke(gallery, null);
            Process.Invoke(gallery, new object[] { items });
            return items.Select(i => i.MediaType).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void GalleryListsEachModesItemsOfAllConversationsOrOne()
        {
            using (var server = new StandInServer(A, B, C))
            using (Gallery(server))
            {
                List<MediaItem> all = QueryManager.GetAllMediaItems();
                List<MediaItem> ofA = QueryManager.GetMediaItems(QueryManager.GetConversationByConversationId(A).Id);
                Assert.Equal(5, all.Count);
                // A bubble's AttachmentViewModel fetches any described attachment as a link page.
                Assert.All(all.Where(i => i.MediaType != AttachmentType.Link), i => Assert.True(string.IsNullOrEmpty(i.MIMEDescription)));
                Assert.Equal(new[] { "card", "here", "pic", "see http://localhost:1/x" }, ofA.Select(i => QueryManager.GetMessageById(i.MessageId).Body).OrderBy(b => b));
                // ShowInConversation finds the conversation by ConversationID, DeleteMessage the message by MessageId.
                Assert.All(ofA, i => Assert.Equal(A, i.ConversationID));

                var ann = new Contact { FirstName = "Ann", LastName = "Lee" };
                Assert.True(ann.Save());
                Address a = QueryManager.GetAddressByContent(A);
                a.ContactID = ann.Id;
                Assert.True(a.Save());
                // Init's FillContacts for all conversations (it names ConversationViewModel, which Mono cannot load).
                var gallery = new MediaGalleryViewModel(false) { AllMediaItems = all, AllContacts = QueryManager.GetContactsInAllConversations().Where(x => !string.IsNullOrEmpty(x.Name)).ToList() };
                gallery.Contacts = gallery.AllContacts.Prepend(new ContactDetails { Content = "Everyone", Name = "Everyone" }).ToList();
                Assert.Equal(new[] { AttachmentType.Image, AttachmentType.Image }, Mode(gallery, "Photos and Videos"));
                Assert.Equal(new[] { AttachmentType.VCard }, Mode(gallery, "Contact Info"));
                Assert.Equal(new[] { AttachmentType.Maps }, Mode(gallery, "Locations"));
                Assert.Equal(new[] { AttachmentType.Link }, Mode(gallery, "Links"));
                Assert.Empty(Mode(gallery, "Audio"));
                Assert.Equal(2, gallery.CarouselMediaItems.Count);

                // A contact chosen in the contact popup (ApplyContactFilterCommand) keeps its items.
                gallery.CurrentContactText = "Ann Lee";
                Assert.Equal(new[] { AttachmentType.Image, AttachmentType.Maps, AttachmentType.VCard }, Mode(gallery, "Everything"));
                gallery.CurrentContactText = "Everyone";

                // A one-to-one conversation's gallery, labelled with her name, keeps B's own link too.
                var ofAnn = new MediaGalleryViewModel(false) { AllMediaItems = ofA, CurrentContactText = "Ann Lee" };
                ofAnn.AllContacts = ofAnn.Contacts = QueryManager.GetContactDetailsInConversation(ofA[0].LocalConversationID);
                Assert.Equal(new[] { AttachmentType.Image, AttachmentType.Link, AttachmentType.Maps, AttachmentType.VCard }, Mode(ofAnn, "Everything"));

                // An item whose file is gone is dropped; a link has no file and stays.
                File.Delete(all.Single(i => i.ConversationID == C).FilePath);
                Assert.Equal(new[] { AttachmentType.Image, AttachmentType.Link, AttachmentType.Maps, AttachmentType.VCard }, Mode(gallery, "Everything"));
                // From the carousel as well, and the filter leaves AllMediaItems as it is.
                Assert.Single(gallery.CarouselMediaItems);
                Assert.Equal(5, all.Count);
                // A gallery not yet loaded shows nothing.
                Assert.Empty(Mode(new MediaGalleryViewModel(false), "Everything"));
            }
        }

        [Fact]
        public void VCardGivesTheContactsNameNumbersAndAddresses()
        {
            string v3 = Write("v3.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann Lee\r\nN:Lee;Ann;;;\r\nTEL;TYPE=CELL:(212) 555-0101\r\nTEL;TYPE=WORK:212-555-0102\r\n" +
                "EMAIL;TYPE=HOME,PREF:ann@home.example\r\nEMAIL;TYPE=WORK:ann@work.example\r\nEND:VCARD\r\n");
            string v21 = Write("v21.vcf", "BEGIN:VCARD\r\nVERSION:2.1\r\nN;CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE:M=C3=BCller;J=\r\nens\r\nEMAIL;INTERNET:jens@example.org\r\nEND:VCARD\r\n");

            // The bubble's and the gallery's card, and what Add Contact copies from it.
            var card = new vCardViewModel(new MediaItem { MediaType = AttachmentType.VCard, FilePath = v3 });
            Assert.Equal("Ann Lee", card.ContactName);
            Assert.Equal("2125550101", card.ContactPhone);
            card = new vCardViewModel(new MediaItem { MediaType = AttachmentType.VCard, FilePath = v21 });
            Assert.Equal("Jens Müller", card.ContactName);
            Assert.Equal("jens@example.org", card.ContactPhone);
            // An email is shown and copied as it is, hyphen and all.
            card = new vCardViewModel(new MediaItem { MediaType = AttachmentType.VCard, FilePath = Write("email.vcf", "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Eva Ross\r\nEMAIL:eva-ross@example.org\r\nEND:VCARD\r\n") });
            Assert.Equal("eva-ross@example.org", card.ContactPhone);

            var parsed = new vCard(v3);
            Assert.Equal(new[] { "(212) 555-0101", "212-555-0102" }, parsed.Phones.Select(p => p.PhoneNumber));
            Assert.Equal(new[] { "ann@home.example", "ann@work.example" }, parsed.EmailAddresses.Select(e => e.Email));
            Assert.True(parsed.EmailAddresses[0].IsPreferred && parsed.EmailAddresses[0].EmailType == WinWELNEFENCommon.Parsers.vCard.Enums.vCardEmailAddressType.Home);
        }

        [Fact]
        public void DeletingFromTheGalleryDeletesTheMessage()
        {
            using (var server = new StandInServer(A, B, C))
            using (Gallery(server))
            {
                MediaItem card = QueryManager.GetAllMediaItems().Single(i => i.MediaType == AttachmentType.VCard);
                Assert.True(File.Exists(card.FilePath));

                Assert.True(CommandManager.SetMessageDeleteFlag(card.MessageId, true));
                Assert.True(CommandManager.DeleteAttachment(card.MessageId));

                Assert.DoesNotContain(QueryManager.GetAllMediaItems(), i => i.MessageId == card.MessageId);
                Assert.Equal(3, QueryManager.GetMediaItems(card.LocalConversationID).Count);
                Assert.False(File.Exists(card.FilePath));
                Assert.True(QueryManager.GetMessageById(card.MessageId).IsDeleting);
            }
        }
    }
}
