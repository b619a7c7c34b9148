/*
 * Declares plain user settings: a version string and a map from string keys to flags.
 */
using System.Collections.Generic;

namespace DGC.Client.Contract.Settings
{
    public interface IUserSettings
    {
        string CurrentVersion { get; set; }

        Dictionary<string, bool> PermissionsAsked { get; set; }
    }
}
