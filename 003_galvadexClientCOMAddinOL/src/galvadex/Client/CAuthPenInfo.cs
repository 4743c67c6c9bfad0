/*
 * Holds one PEN lookup result: GUID, name, URLs, certification level and lookup state. Derived
 * properties build a short code and a banner image URL from homeUrl. Static helpers classify a
 * possibly-null instance, keeping the Unavailable state apart from unknown or invalid entries.
 */
using System;
using System.Collections.Generic;

namespace galvadex.Client
{
    public class CAuthPenInfo
    {
        /// <summary>
        /// The default instance has empty strings, certLevel 0 and the Unavailable state.
        /// </summary>
        public CAuthPenInfo() : this("", "", "", "", 0, AuthPenInfoState.Unavailable)
        {
        }

        public CAuthPenInfo(string sID, AuthPenInfoState state) : this(sID, "", "", "", 0, state)
        {
        }

        public CAuthPenInfo(string guid, string name, string servicesUrl, string homeUrl, int certLevel, AuthPenInfoState state)
        {
            penDirState = state;
            penGUID = guid;
            penName = name;
            this.servicesUrl = servicesUrl;
            this.homeUrl = homeUrl;
            this.certLevel = certLevel;
        }

        public object Service { get; set; }
        public AuthPenInfoState penDirState { get; set; }
        public string penGUID { get; set; }
        public string penName { get; set; }
        public string servicesUrl { get; set; }
        public string homeUrl { get; set; }
        public int certLevel { get; set; }

        public string penCode
        {
            get 
            {
                if (string.IsNullOrEmpty(homeUrl))
                    return string.Empty;

                string url = homeUrl;

                int index = url.LastIndexOf("/web");
                if (index <= 0)
                    return string.Empty;

                url = url.Remove(index);
                return url.Substring(url.LastIndexOf("/") + 1);
            }
        }
        /// <summary>
        /// Trailing slashes are trimmed first so the joined path has a single "/"; penCode may be
        /// empty here.
        /// </summary>
        public string bannerUrl
        {
            get
            {
                if (string.IsNullOrEmpty(homeUrl))
                    return string.Empty;

                string url = homeUrl.TrimEnd(new char[] { '/' });
                return string.Format("{0}/_assets/banner_{1}.jpg", url, penCode);
            }
        }
        /// <summary>
        /// Requires the Complete state and a positive certLevel, so certLevel 0 is never valid.
        /// </summary>
        public bool isValid
        {
            get
            {
                return this.penDirState == AuthPenInfoState.Complete && this.certLevel > 0;
            }
        }
        public bool isUnknown
        {
            get
            {
                return this.penDirState == AuthPenInfoState.Unknown;
            }
        }
        public bool isUnavailable
        {
            get
            {
                return this.penDirState == AuthPenInfoState.Unavailable;
            }
        }
        /// <summary>
        /// Unavailable is checked first and gives false. Null gives true, and otherwise the result
        /// is true unless IsValidPEN holds.
        /// </summary>
        public static bool IsInvalidOrUnknownPEN(CAuthPenInfo penInfo)
        {
            // Pen Directory service is down return false
            if (CAuthPenInfo.IsUnavailablePENInfo(penInfo))
                return false;

            return ((penInfo == null) || (((penInfo.penDirState != AuthPenInfoState.Complete) || penInfo.isUnknown) || !CAuthPenInfo.IsValidPEN(penInfo)));
        }
        public static bool IsUnavailablePENInfo(CAuthPenInfo penInfo)
        {
            return ((penInfo != null) && (penInfo.penDirState == AuthPenInfoState.Unavailable));
        }
        /// <summary>
        /// Null counts as unknown here.
        /// </summary>
        public static bool IsUnknownPEN(CAuthPenInfo penInfo)
        {
            return ((penInfo == null) || (penInfo.penDirState == AuthPenInfoState.Unknown));
        }

        public static bool IsValidPEN(CAuthPenInfo penInfo)
        {
            return ((penInfo != null) && penInfo.isValid);
        }

        /// <summary>
        /// Unavailable is the first member, so it is the enum's default value.
        /// </summary>
        public enum AuthPenInfoState
        {
            Unavailable,
            Unknown,
            Complete
        }
    }
}
