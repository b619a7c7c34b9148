/*
 * Background job that refreshes cached data at most once per configured interval. Each run first
 * compares the running assembly version with the stored one and clears the secure cache on a
 * mismatch. It then skips the refresh while the cache timestamp is still inside the interval.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DGC.Client.Contract;
using DGC.Client.Contract.Settings;
using Shiny.Jobs;

namespace DGC.Client.Mobile.Services.Jobs
{
    public class DGCRefreshDataJob : IJob
    {
        private readonly IDGCDataRefresher _refresher;
        private readonly ISecureUserSettings _secureUserSettings;
        private readonly IUserSettings _userSettings;
        private readonly IAppSettings _appSettings;

        public DGCRefreshDataJob(ISecureUserSettings secureUserSettings, IUserSettings userSettings, IAppSettings appSettings, IDGCDataRefresher refresher)
        {
            _secureUserSettings = secureUserSettings;
            _userSettings = userSettings;
            _appSettings = appSettings;
            _refresher = refresher;
        }

        public async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            CheckVersion();

            // With RefreshIntervalHours 24, a cache stamped 10 hours ago counts as fresh and the
            // run returns; one stamped 30 hours ago is refreshed.
            if (_secureUserSettings.CacheTimestampUtc >= DateTime.UtcNow.Subtract(TimeSpan.FromHours(_appSettings.DGCGateway.RefreshIntervalHours)))
            {
                return;
            }

            await _refresher.RefreshDataAsync(cancelToken: cancelToken);
        }

        private void CheckVersion()
        {
            // ToString(3) keeps major.minor.build, so a change only in the revision is not a new
            // version.
            var runningVersion = Assembly.GetAssembly(typeof(DGCRefreshDataJob)).GetName().Version.ToString(3);
            // ClearCache gets true when no version was stored yet, as on first run.
            if (_userSettings.CurrentVersion != runningVersion)
            {
                // Update user settings accordingly
                _secureUserSettings.ClearCache(string.IsNullOrEmpty(_userSettings.CurrentVersion));
                _userSettings.CurrentVersion = runningVersion;
            }
        }
    }
}
