/*
 * Session settings base that applies default values when constructed and restores them on Clear.
 */
using ReactiveUI;

namespace DGC.Client.Mobile.UI.Settings.SessionSettings
{
    public abstract class SessionSettingsBase : EditableSettingsBase
    {
        #region Constructors

        protected SessionSettingsBase()
        {
            // Runs during base construction, before any derived constructor body, so properties
            // start at their defaults.
            Init();
        }
        #endregion

        #region Implementable Methods

        protected sealed override void Init()
        {
            SetDefaultValues();
        }

        public override void Clear(bool includeUnclearables = false)
        {
            var props = GetEditableProperties(includeUnclearables);
            SetDefaultValues(props);
        }

        #endregion
    }
}
