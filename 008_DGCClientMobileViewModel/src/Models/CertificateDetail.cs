/*
 * Holds one labelled value for display. A null or empty value is stored as a dash, so every row
 * shows some text.
 */
namespace DGC.Client.Mobile.ViewModel.Models
{
    public class CertificateDetail
    {
        public string Description { get; set; }
        public string Value { get; set; }
        public CertificateDetail(string description, string value)
        {
            Description = description;
            var res = value;
            if (string.IsNullOrEmpty(res))
                res = "-";
            Value = res;
        }
    }
}
