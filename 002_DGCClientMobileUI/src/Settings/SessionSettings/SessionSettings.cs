/*
 * Concrete session settings; SessionSettingsBase applies the defaults during construction.
 */
using DGC.Client.Contract.Settings;

namespace DGC.Client.Mobile.UI.Settings.SessionSettings
{
    public class SessionSettings : SessionSettingsBase, ISessionSettings
    {
        #region Constructors

        public SessionSettings() { }

        #endregion

    }
}
