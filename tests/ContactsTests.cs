using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using WinWELNEFENClient.ViewModels;
using WinWELNEFENClient.WebAddressBook;
using WinWELNEFENDataLibrary.DataLayer;
using WinWELNEFENDataLibrary.Enums;
using WinWELNEFENDataLibrary.Models;
using Xunit;
using Book = WinWELNEFENClient.WebAddressBook.WebAddressBook;

namespace WinWELNEFEN.Tests
{
    /// <summary>
    /// Contacts and groups against the stand-in web address book. The view-models' own save steps
    /// (SaveContact, SaveGroup) and WELNEFENMainViewModel name WPF types Mono cannot load, so the
    /// tests take the steps under them: SaveAddress, the stores, SnycToWebAddressBook, GetAddressBook.
    /// </summary>
    public class ContactsTests : TempDatabase
    {
        private const string A = "2125550101";

        static ContactsTests()
        {
            // Mono cannot load SharedDataService (it has WPF window fields): the first method it
            // compiles that names it fails as a whole; later ones fail only where they call it.
            try
            {
                new ContactViewModel(new Contact { Id = 1 }).AssociatedAddresses.Clear();
            }
            catch (TypeLoadException)
            {
            }
        }

        private static StandInServer Start(string mdn)
        {
            var server = new StandInServer(true, mdn);
            UserSettings.AddressBookServerURL = server.Host;
            UserSettings.MDN = mdn;
            UserSettings.LoginToken = StandInServer.Token;
            return server;
        }

        /// <summary>
        /// A new contact's view-model. Its address list starts empty, as the getter finds none for
        /// a contact not yet stored; the getter asks SharedDataService, which Mono cannot load.
        /// </summary>
        private static ContactViewModel New(Contact contact)
        {
            return new ContactViewModel(contact) { AssociatedAddresses = new ObservableCollection<AddressViewModel>() };
        }

        /// <summary>
        /// What ContactViewModel.SaveContact stores once its checks pass.
        /// </summary>
        private static void Store(ContactViewModel vm)
        {
            vm.Contact.FirstName = vm.FirstName;
            vm.Contact.LastName = vm.LastName;
            Assert.True(vm.Contact.Save());
            foreach (AddressViewModel added in vm.AddedAddresses)
            {
                added.Address.ContactID = vm.Contact.Id;
                added.Address.Save();
            }
            vm.AddedAddresses.Clear();
        }

        private static WebContact WaitForContact(Func<WebContact, bool> match)
        {
            var watch = Stopwatch.StartNew();
            WebContact found;
            while ((found = (Book.GetAddressBook(null).contacts ?? new List<WebContact>()).FirstOrDefault(match)) == null && watch.Elapsed.TotalSeconds < 20)
                Thread.Sleep(200);
            return found;
        }

        [Fact]
        public void SavedEditedAndDeletedContactReachesTheDatabaseAndTheWebAddressBook()
        {
            using (Start(A))
            {
                var vm = New(new Contact());
                vm.FirstName = "Ann";
                vm.LastName = "Lee";
                vm.AddressContent = "2125550111";
                vm.SaveAddress();
                vm.AddressContent = "ann@example.com";
                vm.SaveAddress();
                Store(vm);
                Assert.Equal(vm.Contact.Id, QueryManager.GetAddressByContent("2125550111").ContactID);
                Assert.Equal(ContentType.SOCIAL, QueryManager.GetAddressByContent("ann@example.com").ContentType);

                vm.SnycToWebAddressBook();
                WebContact web = WaitForContact(c => c.firstName == "Ann");
                Assert.Equal(new[] { "2125550111" }, web.mobiles);
                Assert.Equal(new[] { "ann@example.com" }, web.telWork);

                // The address book sync gives the contact its web id; a later save is an edit.
                vm.Contact.WebContactId = web.id;
                vm.FirstName = "Anna";
                Store(vm);
                vm.SnycToWebAddressBook();
                Assert.Equal(web.id, WaitForContact(c => c.firstName == "Anna").id);
                Assert.Single(Book.GetAddressBook(null).contacts);
                Assert.Equal("Anna", QueryManager.GetContactById(vm.Contact.Id).FirstName);

                // ContactGroupsWindowViewModel.DeleteContact once the user agrees: a new PC's sync
                // does not bring the contact back.
                Assert.True(vm.Contact.Delete());
                vm.DeleteFromWebAddressBook();
                Assert.True(SpinWait.SpinUntil(() => Book.GetAddressBook(null).contacts.Count == 0, 20000));
            }
        }

        [Fact]
        public void AddressBookFetchBringsServerContactsAndThenOnlyTheirChanges()
        {
            using (Start(A))
            {
                Assert.True(Book.AddNewContact(new WebContact { firstName = "Bob", mobiles = new List<string> { "2125550122" } }));
                Assert.True(Book.AddNewContact(new WebContact { firstName = "Cy", mobiles = new List<string> { "2125550133" } }));
                var contacts = new ContactsViewModel();
                WebAddressBookResult full = Book.GetAddressBook(null);
                Assert.Equal("OK", full.status);
                full.contacts.ForEach(web => SaveLikeTheSync(contacts, web));

                contacts.ReloadContacts();
                WebContact bob = full.contacts.Single(c => c.firstName == "Bob");
                ContactViewModel bobVM = contacts.GetContactVM(bob.id);
                Assert.Equal(bobVM.Contact.Id, QueryManager.GetAddressByContent("2125550122").ContactID);
                Assert.Equal(2, contacts.ContactViewModels.Count);
                // The contacts window's search falls back to Contact.ToString(), the name.
                Assert.Equal(new[] { bob.id }, contacts.ContactViewModels.Where(c => c.Contact.ToString().ToLower().Contains("bob")).Select(c => c.Contact.WebContactId));

                Thread.Sleep(1100);
                Assert.True(Book.EditContact(new EditWebContact { id = bob.id, firstName = "Bobby", mobiles = bob.mobiles }));
                WebAddressBookResult changes = Book.GetAddressBook(full.LastUpdateDateTime);
                Assert.Equal("Bobby", changes.contacts.Single().firstName);
                // A stored contact's addresses come through WELNEFENMainViewModel, which Mono cannot
                // load, so only the name is taken over here.
                Assert.Same(bobVM, contacts.GetContactVM(changes.contacts[0].id));
                bobVM.FirstName = changes.contacts[0].firstName;
                Store(bobVM);
                Assert.Equal("Bobby", QueryManager.GetContactById(bobVM.Contact.Id).FirstName);
            }
        }

        /// <summary>
        /// WELNEFENMainViewModel.SaveContacts for one new web contact.
        /// </summary>
        private static void SaveLikeTheSync(ContactsViewModel contacts, WebContact web)
        {
            Assert.Null(contacts.GetContactVM(web.id) ?? contacts.GetContactVM(web.firstName, web.lastName));
            var vm = New(new Contact { WebContactId = web.id });
            vm.FirstName = web.firstName;
            vm.LastName = web.lastName;
            foreach (string phone in web.mobiles)
            {
                vm.AddressContent = phone;
                vm.SelectedContentType = ContentType.Mobile.ToString();
                vm.SaveAddress();
            }
            Assert.False(contacts.IsContactNamePresent(vm));
            Store(vm);
        }

        [Fact]
        public void NumberWithoutAnAddressBookGetsTheBackupAssistantStatus()
        {
            using (Start(A))
            {
                // GetAddressBook_HandleResult shows GetBackUpAssistantView for "NotFound".
                Assert.Equal("NotFound", Book.GetAddressBook(null).status);
                UserSettings.LoginToken = "other";
                Assert.Equal("Unauthorized", Book.GetAddressBook(null).status);
            }
        }

        [Fact]
        public void ContactEditorRefusesAnEmptyNameAndABadNumber()
        {
            var vm = new ContactViewModel(new Contact { FirstName = "Ann" });
            Assert.True(vm.IsSaveContactCommandEnbaled);
            vm.FirstName = "  ";
            Assert.False(vm.IsSaveContactCommandEnbaled);

            vm.AddressContent = "555-0100";
            vm.SaveAddress();
            Assert.Empty(vm.AddedAddresses);

            // Each type once, the default among them.
            Assert.Equal(Enum.GetValues(typeof(ContentType)).Cast<int>().Distinct().Count(), vm.ContentTypes.Count);
            Assert.Contains(vm.SelectedContentType, vm.ContentTypes);
        }

        [Fact]
        public void GroupOfTwoIsSavedFoundByNameAndDeletedWithItsMembers()
        {
            // GroupCreationViewModel.SaveGroup's steps: a stored address is linked, a new one inserted.
            var known = new Address { Content = "2125550144" };
            Assert.True(known.Insert());
            Assert.False(CommandManager.IsGroupExists("Team"));
            var group = new ContactGroup { Name = "Team" };
            Assert.True(group.Save());
            group.Id = CommandManager.GetGroupIdByName("Team");
            var added = new Address { Content = "bo@example.com" };
            Assert.True(CommandManager.InsertAddress(added));
            Assert.True(CommandManager.InsertContactGroup_Address(group.Id, added.Id));
            Assert.True(CommandManager.InsertContactGroup_Address(group.Id, QueryManager.GetAddressByContent("2125550144").Id));

            Assert.True(CommandManager.IsGroupExists("Team"));
            var vm = new ContactGroupViewModel(QueryManager.GetAllContactGroups().Single());
            Assert.Equal(new[] { "2125550144", "bo@example.com" }, vm.GroupMembers.Select(m => m.Name).OrderBy(n => n));

            Assert.True(CommandManager.DeleteContactGroup(vm.ContactGroup));
            Assert.False(CommandManager.IsGroupExists("Team"));
            Assert.Empty(vm.GroupMembers);
        }
    }
}
