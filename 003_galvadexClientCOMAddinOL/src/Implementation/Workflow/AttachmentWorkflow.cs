/*
 * Decides whether a message's attachments qualify for a specific handling path. `IsAllowed` runs
 * the subclass check, logs the outcome and turns any exception into false. The large-file variant
 * sums the declared attachment sizes when the profile enables async upload and compares the total
 * with the profile threshold.
 */
using galvadex.Client.COMAddin.OL.Legacy;
using galvadex.Client.COMAddin.OL.Legacy.Utils;
using NLog;
using System;
namespace galvadex.Client.COMAddin.OL.Implementation.Workflow
{
    public abstract class AttachmentWorkflow
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public AttachmentWorkflow()
        {
        }

        public bool IsAllowed(CActivation activation, CEncoding encAttachsToUpload)
        {
            try
            {
                bool isAllowed = IsAllowedImpl(activation, encAttachsToUpload);
                logger.Info($"AttachmentWorkFlow (Implementation: {GetType().Name}, Activation: {activation.email}) :: IsAllowed {isAllowed}");
                return isAllowed;
            }
            catch (Exception e)
            {
                logger.Info("IsAllowed failed. Will return false.");
                logger.Info(e);
            }
            return false;
        }

        protected abstract bool IsAllowedImpl(CActivation activation, CEncoding encAttachments);
    }

    public class LargeFileAttachmentWorkFlow : AttachmentWorkflow
    {
        protected override bool IsAllowedImpl(CActivation activation, CEncoding attachments)
        {
            if (activation.pen.penProfile.useAsyncUpload)
            {
                long filesize = 0;

                // Children are named enc-attach1 through enc-attach{length}, counted from 1;
                // missing children add nothing.
                for (int i = 1; i <= attachments.length; i++)
                {
                    CEncoding attachment = attachments.GetValueAsChild(string.Format("enc-attach{0}", i));
                    if (attachment != null)
                    {
                        filesize += attachment.GetValueAsLong("int-fileSize");
                    }
                }
                // The total must exceed the threshold: with a threshold of 10000, sizes 6000 and
                // 4000 total 10000 and give false.
                return filesize > activation.pen.penProfile.useAsyncUploadThreshold;
            }
            else return false;
        }
    }
}
