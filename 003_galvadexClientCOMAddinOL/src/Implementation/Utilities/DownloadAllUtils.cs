using System.Runtime.CompilerServices;
using NLog;
using SecureMessaging.Messaging.API.ServiceModel.Enumerations;
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.ViewModels;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    /// <summary>
    /// Moves a "download all" section of the slip from one status to the next and shows the
    /// matching part of it: the combine button, the preparing bar, the download button, the
    /// download bar or the thank-you note.
    /// </summary>
    public static class DownloadAllUtils
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The status each section was last moved to.
        /// </summary>
        private static readonly ConditionalWeakTable<DownloadAllAttachment, StatusHolder> statuses = new ConditionalWeakTable<DownloadAllAttachment, StatusHolder>();

        private class StatusHolder
        {
            public DownloadAllStatusEnum Status;
        }

        /// <summary>
        /// The move happens only when the section is in the expected status. Unknown and
        /// NotAvailable count as one ("no archive yet"), as do Available, Completed and Pending
        /// ("archive ready"), so a repeated move (a second "finished" report of the same download)
        /// changes nothing. Downloading means preparing the archive when it comes from "no archive
        /// yet", and fetching it when it comes from "archive ready".
        /// </summary>
        public static void UpdateStatus(SecureMessageViewModel message, string name, DownloadAllAttachment attachment, DownloadAllStatusEnum from, DownloadAllStatusEnum to)
        {
            if (attachment == null)
            {
                logger.Warn($"{name}: no download-all section on message {message?.MessageGuid}; status {to} not shown.");
                return;
            }

            StatusHolder holder;
            lock (statuses)
            {
                if (statuses.TryGetValue(attachment, out holder))
                {
                    if (Group(holder.Status) != Group(from))
                    {
                        logger.Info($"{name}: download-all status is {holder.Status}, not {from}; ignoring move to {to}.");
                        return;
                    }
                }
                else
                {
                    holder = statuses.GetValue(attachment, a => new StatusHolder());
                }
                holder.Status = to;
            }

            logger.Info($"{name}: download-all status of message {message?.MessageGuid} {from} -> {to}.");

            var preparing = false;
            var downloading = false;
            var ready = false;
            var complete = false;
            switch (Group(to))
            {
                case StatusGroup.NoArchive:
                    attachment.DownloadAllPreparingProgressValue = 0;
                    break;
                case StatusGroup.Ready:
                    ready = true;
                    break;
                case StatusGroup.Busy:
                    if (Group(from) == StatusGroup.NoArchive)
                    {
                        preparing = true;
                        attachment.DownloadAllPreparingProgressValue = 0;
                    }
                    else
                    {
                        downloading = true;
                        attachment.DownloadAllDownloadingProgressValue = 0;
                    }
                    break;
                case StatusGroup.Done:
                    complete = true;
                    break;
            }

            attachment.ShowDownloadAllButtonCombineFiles = Group(to) == StatusGroup.NoArchive;
            attachment.ShowDownloadAllPreparing = preparing;
            attachment.ShowDownloadAllButtonDownload = ready;
            attachment.ShowDownloadAllDownloadingSection = downloading || complete;
            attachment.ShowDownloadAllDownloading = downloading;
            attachment.ShowDownloadAllDownloadComplete = complete;
        }

        private enum StatusGroup { NoArchive, Busy, Ready, Done }

        private static StatusGroup Group(DownloadAllStatusEnum status)
        {
            switch (status)
            {
                case DownloadAllStatusEnum.Downloading:
                    return StatusGroup.Busy;
                case DownloadAllStatusEnum.Available:
                case DownloadAllStatusEnum.Completed:
                case DownloadAllStatusEnum.Pending:
                    return StatusGroup.Ready;
                case DownloadAllStatusEnum.ThankYou:
                    return StatusGroup.Done;
                default:
                    return StatusGroup.NoArchive;
            }
        }
    }
}
