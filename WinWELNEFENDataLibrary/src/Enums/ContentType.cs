namespace WinWELNEFENDataLibrary.Enums
{
    public enum ContentType
    {
        /// <summary>
        /// Home is 0, so an unset content type reads as Home.
        /// </summary>
        Home = 0,
        Work = 1,
        Other = 2,
        Mobile = 3,
        Email = 4,
        // New member: the web address book sync switch lists OFFICE and WORK as separate cases.
        OFFICE = 5,

        // Other spellings used in the client, with the value of the member they name.
        HOME = Home,
        Main = Home,
        WORK = Work,
        Custom = Other,
        CELL = Mobile,
        TelephoneNumber = Mobile,
        SOCIAL = Email
    };
}
