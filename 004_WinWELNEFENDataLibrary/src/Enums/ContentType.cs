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
        Email = 4
    };
}
