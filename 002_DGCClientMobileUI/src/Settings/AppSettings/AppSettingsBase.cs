/*
 * Base for app settings that picks the entry for the current device platform out of a packed
 * setting string, resolving the device-info service lazily on first use.
 */
using System;
using Shiny;
using System.Linq;

using Xamarin.Essentials.Interfaces;

namespace DGC.Client.Mobile.UI.Settings.AppSettings
{
    public abstract class AppSettingsBase
    {
        private readonly Lazy<IDeviceInfo> _lazyDeviceService;
        protected AppSettingsBase()
        {
            _lazyDeviceService = ShinyHost.LazyResolve<IDeviceInfo>();
        }

        protected string GetPlatformValue(string sourceValue)
        {
            // Only strings containing both ';' and '=' are parsed; e.g. "android=a;ios=b" on
            // Android gives "a", a platform with no entry gives null, and "android=a" alone is
            // returned unchanged.
            if (!string.IsNullOrWhiteSpace(sourceValue) && sourceValue.Contains(";") && sourceValue.Contains("="))
            {
                var platformValue = sourceValue.Split(';')
                    .Select(x => x.Split('='))
                    .FirstOrDefault(x => x[0] == _lazyDeviceService.Value.Platform.ToString().ToLower())?[1];

                sourceValue = platformValue;

                return platformValue;
            }

            return sourceValue;
        }
    }
}
