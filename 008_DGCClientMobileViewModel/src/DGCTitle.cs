/*
 * Builds a short display title for a certificate by checking its vaccination, test and recovery
 * lists in that order and using the first one whose first entry is present; with none, it returns
 * "--".
 */
using System.Linq;
using DGC.Contract.Model;

namespace DGC.Client.Mobile.ViewModel
{
    public class DGCTitle
    {
        public static string GetName(DGCJson dgc)
        {
            var vac = dgc.V?.FirstOrDefault();
            if (vac != null)
            {
                // Shows the dose number over the series total: Dn 2 and Sd 3 give "2/3".
                return "Доза вакцинације " + $"{vac.Dn}/{vac.Sd}";
            }
            var test = dgc.T?.FirstOrDefault();
            if (test != null)
            {
                // Only this test type code selects the first label; any other type gets the
                // second.
                if (test.Tt == "LP6464-4") return "ПЦР тест";
                else return "Антигенски тест";
            }

            var rec = dgc.R?.FirstOrDefault();
            if (rec != null)
            {
                return "Прележана болест";
            }
            return "--";
        }
    }
}
