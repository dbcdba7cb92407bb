namespace WinWELNEFENCommon.Parsers.vCard
{
    /// <summary>
    /// A picture embedded in a contact card.
    /// </summary>
    public class vCardPhoto
    {
        private readonly byte[] _bytes;

        public vCardPhoto(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>
        /// The decoded image file bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            return _bytes;
        }
    }
}
