/*
 * Keeps an in-memory list of the user's saved certificates, each wrapped together with the content
 * decoded from its QR string, and mirrors the entries held in secure user settings. The
 * constructor loads every persisted entry, and add and remove update both the list and the
 * settings, matching entries by QR hash. Services are resolved from ShinyHost at each use, so the
 * container must be ready before this class is constructed.
 */
using DGC.Client.Contract.Settings;
using DGC.Contract;
using DGC.Contract.Model;
using Shiny;
using System.Collections.Generic;
using System.Linq;

namespace DGC.Client.Services
{
    public class UserDGCStorageService : IUserDGCStorageService
    {
        /// <summary>
        /// AllSavedUserDGC exposes this list directly rather than a copy.
        /// </summary>
        private readonly List<UserDGCWrapper> data = new List<UserDGCWrapper>();
        public IEnumerable<UserDGCWrapper> AllSavedUserDGC => data;

        public UserDGCStorageService()
        {
            var securesUserSettings = ShinyHost.Resolve<ISecureUserSettings>();
            if (securesUserSettings.SavedUserDGCs != null)
            {
                foreach(var item in securesUserSettings.SavedUserDGCs)
                {
                    var w = getWrapper(item);
                    data.Add(w);
                }
            }
        }

        private UserDGCWrapper getWrapper(UserDGCStorage dgc)
        {
            var validation = ShinyHost.Resolve<IDGCValidation>();
            var decoded = validation.GetContent(QRCode.Create(dgc.QRString));
            var wrapper = new UserDGCWrapper(dgc, decoded);
            return wrapper;
        }

        public void AddUserDGC(UserDGCStorage dgc)
        {
            // Adding a hash that is already present first removes the old entry from both stores,
            // so each hash is stored at most once.
            var exists = CheckExists(dgc);
            var securesUserSettings = ShinyHost.Resolve<ISecureUserSettings>();
            if (exists)
            {
                this.RemoveDGC(dgc);
            }
            var wrapper = getWrapper(dgc);
            this.data.Add(wrapper);
            securesUserSettings.SaveUserDGC(dgc);
        }

        public bool CheckExists(UserDGCStorage dgc)
        {
            var exists = this.data.Exists(x => x.Source.QRHash == dgc.QRHash);
            return exists;
        }

        public void RemoveDGC(UserDGCStorage dgc)
        {
            var securesUserSettings = ShinyHost.Resolve<ISecureUserSettings>();

            // Entries are matched by QRHash, and a store that lacks the entry is simply skipped.
            var savedOne = securesUserSettings.SavedUserDGCs.FirstOrDefault(x => x.QRHash == dgc.QRHash);
            if (savedOne != null)
                securesUserSettings.DeleteUserDGC(savedOne);
            var cached = this.data.FirstOrDefault(x => x.Source.QRHash == dgc.QRHash);
            if (cached != null)
                this.data.Remove(cached);
        }
    }
}
