/*
 * Converts a CBOR epoch timestamp into a UTC DateTime, returning null instead of throwing for
 * anything it cannot read.
 */
using System;
using PeterO.Cbor;

namespace DGC.Validation.Extensions
{
    public static class CBORObjectExtension
    {
        public static DateTime? ToDateTime(this CBORObject obj)
        {
            if (obj == null)
                return null;

            var cbor = obj;
            // Tags 0 and 1 are the CBOR date tags. After untagging, only numeric content carries
            // on, so a tag 0 text date ends as null.
            if (cbor.HasMostOuterTag(0) || obj.HasMostOuterTag(1))
                cbor = cbor.UntagOne();

            if (!cbor.IsNumber)
                return null;

            var seconds = cbor.AsNumber();

            if (!seconds.IsFinite() || seconds.IsNaN())
                return null;

            if (seconds.IsNegative())
                return null;

            // Negative, fractional, infinite and NaN values all give null. For example, 60 becomes
            // one minute past the Unix epoch.
            if (!seconds.IsInteger())
                return null;

            var longTime = seconds.ToInt64Unchecked();
            var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            date = date.AddSeconds(longTime).ToUniversalTime();
            return date;
        }
    }
}
