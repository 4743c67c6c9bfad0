namespace galvadex.Client.COMAddin.OL.Implementation.Reading
{
    public class MessageParticipant
    {
        /// <summary>
        /// CC, TO, SENDER or RECIPIENT
        /// </summary>
        public string ParticipantType { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}
