/*
 * Turns a decoded certificate into an identifier and a list of labelled display rows.
 * GetCertificateId takes the ci field from the first vaccination, test or recovery entry, in that
 * order of preference. GetDetails loads the value-set lookups once. It then builds rows from the
 * first entry of each section that is present, checking vaccination, then recovery, then test.
 * Each later section overwrites result, so when several are present the test rows are returned.
 * The result is null when no section has an entry.
 */
using DGC.Contract;
using DGC.Contract.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DGC.Client.Mobile.ViewModel.Models
{
    internal class DGCDetailsExtractor
    {
        public static string GetCertificateId(DGCJson dgc)
        {
            string certificateId = null;
            // A null dgc, a null or empty list or a null Ci makes the lookup fall through to the
            // next section.
            certificateId = dgc?.V?.FirstOrDefault()?.Ci;
            certificateId ??= dgc?.T?.FirstOrDefault()?.Ci;
            certificateId ??= dgc?.R?.FirstOrDefault()?.Ci;

            return certificateId;
        }

        /// <summary>
        /// Unlike GetCertificateId, dgc must not be null here, because dgc.V is read without a
        /// null-conditional.
        /// </summary>
        public static async Task<IEnumerable<CertificateDetail>> GetDetails(DGCJson dgc)
        {
            // Awaited on every call, before any section is examined.
            var valueSetData = await ValueSetExtractor.Create();

            IEnumerable<CertificateDetail> result = null;


            var v = dgc.V?.FirstOrDefault();
            if (v != null)
                result = extractVaccine(v, valueSetData);


            var r = dgc.R?.FirstOrDefault();
            if (r != null)
                result = extractRecovery(r, valueSetData);


            var t = dgc.T?.FirstOrDefault();
            if (t != null)
                result = extractTest(t, valueSetData);

            return result;
        }

        /// <summary>
        /// Coded fields Tg, Vp and Ma are translated through the value sets, while Mp, Co, Is and
        /// Ci are shown raw. Dn and Sd are rendered with ToString, so dose 2 of 2 gives the rows
        /// "2" and "2".
        /// </summary>
        private static IEnumerable<CertificateDetail> extractVaccine(SectionV v, ValueSetExtractor valueSetData)
        {
            var details = new List<CertificateDetail>();
            // Local helper that appends one row, with the label first and the value second.
            var CreateAndAdd = new System.Action<string, string>((s1, s2) => details.Add(new CertificateDetail(s1, s2)));

            CreateAndAdd("Disease or agent targeted: COVID - 19 (SARS - CoV or one of its variants)",
                valueSetData.GetTG(v.Tg));

            CreateAndAdd("COVID-19 vaccine or prophylaxis",
                valueSetData.GetVP(v.Vp));

            CreateAndAdd("COVID-19 vaccine product",
                v.Mp);

            CreateAndAdd("COVID-19 vaccine marketing authorisation holder or manufacturer",
                valueSetData.GetMA_Vaccine(v.Ma));

            CreateAndAdd("Number in a series of doses",
                v.Dn.ToString());

            CreateAndAdd("The overall number of doses in the series",
                v.Sd.ToString());

            CreateAndAdd("Date of vaccination",
                v.Dt.ToDGCString());

            CreateAndAdd("Member State or third country in which the vaccine was administered",
                v.Co);

            CreateAndAdd("Certificate issuer",
                v.Is);

            CreateAndAdd("Unique certificate identifier",
                v.Ci);

            return details;
        }

        /// <summary>
        /// Fr, Df and Du are dates formatted with ToDGCString; Co, Is and Ci are shown raw.
        /// </summary>
        private static IEnumerable<CertificateDetail> extractRecovery(SectionR r, ValueSetExtractor valueSetData)
        {
            var details = new List<CertificateDetail>();
            var CreateAndAdd = new System.Action<string, string>((s1, s2) => details.Add(new CertificateDetail(s1, s2)));

            CreateAndAdd("Disease or agent from which the holder has recovered: COVID-19 (SARS-CoV2 or one of its variants)",
                valueSetData.GetTG(r.Tg));

            CreateAndAdd("Date of the holder’s first positive NAAT test result",
                r.Fr.ToDGCString());

            CreateAndAdd("Member State or third country in which test was carried out",
                r.Co);

            CreateAndAdd("Certificate issuer",
                r.Is);

            CreateAndAdd("Certificate valid from",
                r.Df.ToDGCString());

            CreateAndAdd("Certificate valid until",
                r.Du.ToDGCString());

            CreateAndAdd("Unique certificate identifier",
                r.Ci);

            return details;
        }

        /// <summary>
        /// Nm and Tc are shown raw; Tt, Ma and Tr go through the value sets. Both the test-name row
        /// and the device row are always added, even if the entry fills only one.
        /// </summary>
        private static IEnumerable<CertificateDetail> extractTest(SectionT t, ValueSetExtractor valueSetData)
        {
            var details = new List<CertificateDetail>();
            var CreateAndAdd = new System.Action<string, string>((s1, s2) => details.Add(new CertificateDetail(s1, s2)));

            CreateAndAdd("Disease or agent targeted: COVID-19 (SARS-CoV or one of its variants)",
                valueSetData.GetTG(t.Tg));

            CreateAndAdd("The type of test",
                valueSetData.GetTT(t.Tt));

            CreateAndAdd("Test name (nucleic acid amplification tests only)",
                t.Nm);

            CreateAndAdd("Test device identifier (rapid antigen tests only)",
                valueSetData.GetMA_Test(t.Ma));

            CreateAndAdd("Date and time of the test sample collection",
                t.Sc.ToDGCString());

            CreateAndAdd("Result of the test",
                valueSetData.GetTr(t.Tr));

            CreateAndAdd("Testing centre or facility",
                t.Tc);

            CreateAndAdd("Member State or third country in which the test was carried out",
                t.Co);

            CreateAndAdd("Certificate issuer",
                t.Is);

            CreateAndAdd("Unique certificate identifier",
                t.Ci);

            return details;
        }
    }
}
