using System;

namespace galvadex.Client.COMAddin.OL.Legacy.Utils
{
    /// <summary>
    /// The first-action tips. Each tip is one bit of Preferences.FirstTimeActions
    /// (CConfig.CheckFirstAction), so every value but fatNone is a distinct power of two.
    /// </summary>
    [Flags]
    public enum EFirstActionTutorial
    {
        fatNone = 0,
        fatWelcome = 1,
        fatOpenE2m = 2,
        fatReplyE2m = 4,
        fatNewE2m = 8,
        fatReplyE1m = 16,
        fatNewE1m = 32,
        fatFirstVideoCreate = 64,
        fatFirstVideoView = 128,
        fatRecallMessage = 256
    }
}
