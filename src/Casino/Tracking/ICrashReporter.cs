using System;
using System.Collections.Generic;

namespace Wellezo.Casino.Tracking
{
    /// <summary>
    /// One crash/log reporting service (device log, online tracker) that CrashReporter drives.
    /// </summary>
    public interface ICrashReporter : IDisposable
    {
        bool enabled { set; }
        void Init();
        void SetUserMetaData(string key, string value);
        void SetUserMetaData(Dictionary<string, string> metaData);
        void SetUserId(string id);
        void FilterUrls(List<string> urls);
        void LeaveBreadcrumb(string breadcrumb);
    }
}
