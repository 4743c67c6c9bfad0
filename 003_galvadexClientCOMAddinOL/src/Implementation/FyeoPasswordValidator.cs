/*
 * Looks up the activation for the given GUID, discards the result and returns false for every
 * input.
 */
using System;

namespace galvadex.Client.COMAddin.OL.Implementation
{
    internal class FyeoPasswordValidator
    {
        [Obsolete("Not sure if this does anything.")]
        public bool Validate(string activationGuid, string msgGuid, string password)
        {
            _ = CConfig.GetActivationByGUID(activationGuid);
            return false;
        }
    }
}
