/*
 * Holds the state of a download-all flow as independent flags, two integer progress values, a link
 * string and an optional zip identifier. Nothing here ties the flags to each other or to the
 * progress values; callers set them. Every flag starts false, both progress values start at 0 and
 * the link starts empty.
 */
using System;

namespace torvelia.Client.ToolbarUi.ViewModels {
    public class DownloadAllAttachment: ViewModelBase {

        public bool ShowDownloadAllButtonCombineFiles {
            get => Get((false), "ShowDownloadAllButtonCombineFiles");
            set => Set(value, "ShowDownloadAllButtonCombineFiles");
        }

        public bool ShowDownloadAllPreparing {
            get => Get((false), "ShowDownloadAllPreparing");
            set => Set(value, "ShowDownloadAllPreparing");
        }

        /// <summary>
        /// No range is checked here on either progress value.
        /// </summary>
        public int DownloadAllPreparingProgressValue {
            get => Get((0), "DownloadAllPreparingProgressValue");
            set => Set(value, "DownloadAllPreparingProgressValue");
        }

        public bool ShowDownloadAllButtonDownload {
            get => Get((false), "ShowDownloadAllButtonDownload");
            set => Set(value, "ShowDownloadAllButtonDownload");
        }

        public bool ShowDownloadAllDownloadingSection {
            get => Get((false), "ShowDownloadAllDownloadingSection");
            set => Set(value, "ShowDownloadAllDownloadingSection");
        }

        public bool ShowDownloadAllDownloading {
            get => Get((false), "ShowDownloadAllDownloading");
            set => Set(value, "ShowDownloadAllDownloading");
        }

        public bool ShowDownloadAllDownloadComplete {
            get => Get((false), "ShowDownloadAllDownloadComplete");
            set => Set(value, "ShowDownloadAllDownloadComplete");
        }

        public int DownloadAllDownloadingProgressValue {
            get => Get((0), "DownloadAllDownloadingProgressValue");
            set => Set(value, "DownloadAllDownloadingProgressValue");
        }

        /// <summary>
        /// The link defaults to an empty string rather than null before anything is assigned.
        /// </summary>
        public string DownloadLink {
            get => Get(("") ,"DownloadLink");
            set => Set(value, "DownloadLink");
        }

        /// <summary>
        /// new Guid?() is a null Guid?, so this property reads null until a value is assigned.
        /// </summary>
        public Guid? DownloadAllZipFileGuid {
            get => Get(new Guid?(), "DownloadAllZipFileGuid");
            set => Set(value, "DownloadAllZipFileGuid");
        }
    }
} 
