/*
 * Pairs a message GUID with an activation GUID, both kept as strings; New builds one from two Guid
 * values using ToString(), which gives the hyphenated default form.
 */
using System;

namespace galvadex.Client.COMAddin.OL.Implementation.Reading
{
    public class ReadingMessageKey
    {
        public string MessageGuid { get; set; }
        public string ActivationGuid { get; set; }

        public static ReadingMessageKey New(Guid messageGuid, Guid activationGuid)
        {
            return new ReadingMessageKey
            {
                MessageGuid = messageGuid.ToString(),
                ActivationGuid = activationGuid.ToString()
            };
        }
    }
}
