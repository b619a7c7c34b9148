/*
 * Settings object exposing configuration info and gateway configuration as settable properties,
 * and inheriting platform-specific value selection from AppSettingsBase.
 */
using DGC.Client.Contract.Settings;
using DGC.Contract.Settings.Model;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using ReactiveUI;
using Shiny.Stores;
using Xamarin.Essentials.Interfaces;

namespace DGC.Client.Mobile.UI.Settings.AppSettings
{
    public class AppSettings : AppSettingsBase, IAppSettings
    {
        #region Implementation of IAppSettings

        public ConfigurationInfo Info { get; set; }

        public DGCGatewayConfiguration DGCGateway { get; set; }

        #endregion
    }
}
