/*
 * Sends feature performance records to Application Insights as JSON traces through one shared
 * instance, and also writes each one to the local NLog log. The telemetry client is built lazily,
 * and only while logging is enabled and the instrumentation key parses as a GUID. Changing either
 * setting drops the client so that the next check rebuilds it. Records that arrive before the
 * first successful setup are buffered, up to 100, and replayed once the client exists; records
 * past that limit go only to the local log. A record's own ServiceSettings are applied before it
 * is logged, so logging a record can itself start setup.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Office.Interop.Outlook;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using _Application = Microsoft.Office.Interop.Outlook._Application;
using COMAddIn = Microsoft.Office.Core.COMAddIn;
using Exception = System.Exception;
using galvadex.Client.COMAddin.OL.Implementation.Models;
using galvadex.Client.COMAddin.OL.Implementation.Utilities.FeaturesPerformanceDataObjects;

namespace galvadex.Client.COMAddin.OL.Implementation.Utilities
{
    public sealed class PerformanceLogger
    {
        private string _instrumentationKey = string.Empty;
        private bool _initComplete;
        private readonly List<FeaturePerformanceAbstractDataObject> _preInitLogDetails = new List<FeaturePerformanceAbstractDataObject>();
        private bool? _performanceLoggingEnabled;
        private TelemetryClient _telemetryClient;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly TelemetryConfiguration _configuration = TelemetryConfiguration.CreateDefault();
        private List<InstalledAddInDetail> _installedAddInDetails;
        private bool _checkedOutlookAddIns;
        private const int OfflineMessageLimit = 100;

        static PerformanceLogger() {}

        private PerformanceLogger() {}

        public static PerformanceLogger Instance { get; } = new PerformanceLogger();

        /// <summary>
        /// Every read runs the setup check first, so callers get a client whenever the settings
        /// allow one, or null.
        /// </summary>
        private TelemetryClient TelemetryClient
        {
            get
            {
                this.CheckAndInitializeTelemetryClient();
                return this._telemetryClient;
            }
        }

        /// <summary>
        /// A key such as "abc" fails Guid.TryParse, so no client is built and only a warning is
        /// logged. An exception from the constructor leaves the client null, and the next check
        /// tries again.
        /// </summary>
        private void CheckAndInitializeTelemetryClient()
        {
            var isValid = Guid.TryParse(this.InstrumentationKey, out _);
            if (this._telemetryClient == null && isValid && this.PerformanceLoggingEnabled)
            {
                // This captures whether setup had already finished once, so buffered records
                // replay only on the first successful build. A rebuild after a key change does not
                // replay them.
                var initDone = this._initComplete;
                try
                {
                    this._configuration.InstrumentationKey = this.InstrumentationKey;
                    this._telemetryClient = new TelemetryClient(this._configuration);
                    this._telemetryClient.Context.Component.Version = COlState.toolbarVersionStr;
                }
                catch (Exception ex)
                {
                    this._logger.Error(ex, $@"Error Constructing TeletryClient with Key: {this.InstrumentationKey}");
                    return;
                }
                // This must be set before the replay below. Each buffered item is sent straight to
                // telemetry without re-applying its old settings or adding it back to the same
                // list during the foreach.
                this._initComplete = true;

                if (!initDone)
                {
                    foreach (var detail in this._preInitLogDetails ?? Enumerable.Empty<FeaturePerformanceAbstractDataObject>())
                    {
                        this.InternalLogPerformanceEventDetails(detail);
                    }
                    this._preInitLogDetails?.Clear();
                    // Because _initComplete is now true, this session record goes straight to
                    // telemetry and is not buffered.
                    this.LogPerformanceEventDetails(new FeatureOutlookSessionDetailsDataObject());
                }
            }

            if (!isValid && this.PerformanceLoggingEnabled)
            {
                this._logger.Warn($@"PerformanceLoggingEnabled but Invalid PerformanceLog InstrumentationKey: '{this.InstrumentationKey}' is stopping initialization of the TelemetryClient");
            }
        }

        public bool PerformanceLoggingEnabled
        {
            get { return this._performanceLoggingEnabled ?? false; }
            set
            {
                // The client is dropped only on a real change of an already-set value. The first
                // assignment, from null, leaves it alone.
                if (this._performanceLoggingEnabled != null && this._performanceLoggingEnabled != value)
                    this._telemetryClient = null;

                this._performanceLoggingEnabled = value;
                this.CheckAndInitializeTelemetryClient();
            }
        }

        public string InstrumentationKey
        {
            get
            {
                // The setter can receive null from ServiceSettings, so it is normalized here. An
                // empty key fails the GUID check.
                if (this._instrumentationKey == null)
                    this._instrumentationKey = string.Empty;

                return this._instrumentationKey;
            }
            set
            {
                if (this._instrumentationKey != value)
                {
                    this._telemetryClient = null;
                }

                this._instrumentationKey = value;
                this.CheckAndInitializeTelemetryClient();
            }
        }

        public List<InstalledAddInDetail> InstalledAddInDetails
        {
            // The flag set by GetOutlookAddInDetails keeps the add-in list from being
            // re-enumerated once a scan has completed.
            get
            {
                if (this._installedAddInDetails == null && !_checkedOutlookAddIns)
                    this._installedAddInDetails = this.GetOutlookAddInDetails();

                return this._installedAddInDetails;
            }
        }

        public void LogPerformanceEventDetails(FeaturePerformanceAbstractDataObject logDetail)
        {
            if (logDetail.ServiceSettings != null)
            {
                // Applying these settings can build the client and set _initComplete before the
                // check below, so the record is then sent directly.
                this.PerformanceLoggingEnabled = (bool) logDetail.ServiceSettings?.OutlookPerformanceLoggingEnabled;
                this.InstrumentationKey = logDetail.ServiceSettings?.PerformanceLoggingInstrumentationKey;
            }

            if (!this._initComplete)
            {
                // With a limit of 100, records 1–100 are kept for replay. Record 101 and later are
                // serialized to the local log only and are never sent to telemetry.
                if (this._preInitLogDetails != null && this._preInitLogDetails.Count < OfflineMessageLimit)
                {
                    this._preInitLogDetails.Add(logDetail);
                }
                else
                {
                    try
                    {
                        var logJson = JsonConvert.SerializeObject(logDetail);
                        if (!string.IsNullOrWhiteSpace(logJson))
                            this._logger.Info(logJson);
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error(ex, @"Error serializing logdetails");
                    }
                }
            }
            else
            {
                this.InternalLogPerformanceEventDetails(logDetail);
            }
        }

        /// <summary>
        /// Reading TelemetryClient here may build the client just before flushing. The shared
        /// configuration is disposed afterwards, and any client created later reuses that same
        /// configuration object.
        /// </summary>
        public void FlushEvents()
        {
            try
            {
                this.TelemetryClient?.Flush();
                this._configuration?.Dispose();
            }
            catch (Exception ex)
            {
                this._logger.Error(ex);
            }
        }

        /// <summary>
        /// While logging is disabled, records are dropped here rather than buffered.
        /// </summary>
        private void InternalLogPerformanceEventDetails(FeaturePerformanceAbstractDataObject logDetail)
        {
            if (this.PerformanceLoggingEnabled)
            {
                string logJson = string.Empty;
                try
                {
                    logJson = JsonConvert.SerializeObject(logDetail);
                    this.TelemetryClient?.TrackTrace(logJson);
                }
                catch (Exception ex)
                {                    
                    this._logger.Error(ex);
                }
                finally
                {
                    // This runs even when TrackTrace throws, so serialized JSON still reaches the
                    // local log. If serialization itself failed, logJson stays empty and nothing
                    // is written.
                    if(!string.IsNullOrWhiteSpace(logJson))
                        this._logger.Info(logJson);
                }
            }
        }

        /// <summary>
        /// COMAddIns is 1-based, and Count is re-read on each pass. If outlookApp is null, the
        /// lifted comparison is false, and the result is an empty list.
        /// </summary>
        private List<InstalledAddInDetail> GetOutlookAddInDetails()
        {
            var installedComAddInDetails = new List<InstalledAddInDetail>();

            var outlookApp = AddinModule.CurrentInstance.outlookApp;
            for (var addInComItemIndex = 1; addInComItemIndex <= outlookApp?.COMAddIns.Count; addInComItemIndex++)
            {
                object itemIndex = addInComItemIndex;
                var addInComItem = outlookApp.COMAddIns.Item(ref itemIndex);
                installedComAddInDetails.Add(new InstalledAddInDetail
                {
                    Enabled = addInComItem.Connect,
                    Name = addInComItem.Description,
                    ProgId = addInComItem.ProgId,
                    Guid = addInComItem.Guid
                });

                // Each COM item is released once its fields have been copied into the detail
                // object.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(addInComItem);
            }

            this._checkedOutlookAddIns = true;

            return installedComAddInDetails;
        }
    }
}
