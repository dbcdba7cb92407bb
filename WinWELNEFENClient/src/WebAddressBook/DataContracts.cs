using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WinWELNEFENClient.WebAddressBook
{
    /// <summary>
    /// For the web address book listContacts API
    /// Contains a list of all contacts in an user's address book and the status of the retrieve.
    /// status (values: ok, servicedown, unavailable, error) indicate whether the retrieve was successful;
    /// if the status is ok, the Contacts value will be list of WebContacts. If the status is not ok,
    /// the Contacts value will be null. The Last-Modified property indicates the last time the cloud address book was updated
    /// </summary>
    [DataContract]
    public class WebAddressBookResult
    {
        [DataMember]
        public string status { get; set; }
        [DataMember]
        public string mdn { get; set; }
        [DataMember]
        public List<WebContact> contacts { get; set; }
        /// <summary>
        /// Not marked DataMember, so DataContractSerializer neither reads nor writes it; it stays
        /// null after deserialization unless set separately.
        /// </summary>
        public string LastUpdateDateTime { get; set; }

        /// <summary>
        /// Returns only the status, so a logged result shows e.g. "ok" and nothing about mdn or the
        /// contacts.
        /// </summary>
        public override string ToString()
        {
            return status;
        }
    }
    /// <summary>
    /// A contact as stored in the cloud address book store, including its id and photo.
    /// </summary>
    public class WebContact
    {
        public string id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public List<string> mobiles { get; set; }   //up to 3 items
        public List<string> telHome { get; set; }   //one items
        public List<string> telWork { get; set; }   //one items
        /// <summary>
        /// Only this class has photo; NewWebContact and EditWebContact cannot carry one.
        /// </summary>
        public string photo { get; set; }
    }

    /// <summary>
    /// For creating a new object in the cloud address book store. The format is similar to the WebContact,
    /// but does not contain the contact id or photo (added later) properties.
    /// </summary>
    public class NewWebContact
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        public List<string> mobiles { get; set; }   //up to 3 items
        public List<string> telHome { get; set; }   //one items
        public List<string> telWork { get; set; }   //one items
    }
    /// <summary>
    /// For editing an object in the cloud address book store. The format is similar to the WebContact.
    /// Just a little different from the NewWebContact.
    /// </summary>
    public class EditWebContact
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
        /// <summary>
        /// Unlike NewWebContact, the edit shape carries the id of the record being changed.
        /// </summary>
        public string id { get; set; }
        public List<string> mobiles { get; set; }   //up to 3 items
        public List<string> telHome { get; set; }   //one items
        public List<string> telWork { get; set; }   //one items
    }

}
