/*
 * Outcome codes for a COSE check: Success, or one of seven Invalid values.
 */
namespace DGC.Validation.Models.Results
{
    public enum COSEStatus
    {
        Success,
        InvalidObject,
        InvalidTags,
        InvalidSection1,
        InvalidSection2,
        InvalidSection3,
        InvalidSection4,
        InvalidSignatureAlgorithm
    }
}
