/*
 * Read-only display model for one certificate, built through the async Create factory, which runs
 * InitializeData before returning. With a null DGC every derived property stays null.
 */
using DGC.Contract.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DGC.Client.Mobile.ViewModel.Models
{
    public class DGCViewModel
    {
        public AppType AppType { get; }
        public string HolderName { get; private set; }
        public string Birthdate { get; private set; }
        public string CertificateId { get; private set; }
        public IEnumerable<CertificateDetail> CertificateDetails { get; private set; }
        public DGCJson DGC { get; }

        public static async Task<DGCViewModel> Create(DGCJson dgc, AppType appType)
        {
            var model = new DGCViewModel(dgc, appType);
            await model.InitializeData();
            return model;
        }

        private DGCViewModel(DGCJson dgc, AppType appType)
        {
            DGC = dgc;
            AppType = appType;
        }

        /// <summary>
        /// Public and can run again, although Create has already called it once.
        /// </summary>
        public async Task InitializeData()
        {
            if (DGC != null)
            {
                // Given name, then family name. A null Nam yields a single space.
                HolderName = DGC.Nam?.Gn + " " + DGC.Nam?.Fn;

                setBirthday();

                CertificateId = DGCDetailsExtractor.GetCertificateId(DGC);

                CertificateDetails = await DGCDetailsExtractor.GetDetails(DGC);
            }
        }

        /// <summary>
        /// On parse success, present parts are zero-padded as day/month/year, so 1990-05-07 gives
        /// "07/05/1990" and a year-only date gives "1990". If formatting throws, for example on a
        /// null year, the raw Dob is used, as it is when parsing fails.
        /// </summary>
        private void setBirthday()
        {
            bool success = DGC.DobParse(out var year, out var month, out var day);

            if (success)
            {
                var dob = string.Empty;
                try
                {
                    if (day.HasValue)
                        dob += day.Value.ToString("00") + "/";
                    if (month.HasValue)
                        dob += month.Value.ToString("00") + "/";
                    dob += year.Value.ToString("0000");
                }
                catch
                {
                    dob = DGC.Dob;
                }
                Birthdate = dob;
            }
            else
                Birthdate = DGC.Dob;
        }
    }
}
