/*
 * Reactive user settings storing the last recorded app version and which permissions have been
 * asked, each assignment raising a change notification.
 */
using System.Collections.Generic;
using DGC.Client.Contract.Settings;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Shiny.Stores;

namespace DGC.Client.Mobile.UI.Settings.UserSettings
{
    public class UserSettings : ReactiveObject, IUserSettings
    {
        [Reactive]
        public string CurrentVersion { get; set; }

        [Reactive]
        public Dictionary<string, bool> PermissionsAsked { get; set; }
    }
}
