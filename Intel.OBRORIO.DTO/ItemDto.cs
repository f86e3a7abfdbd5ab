/*
 * Plain property bag for one item: identifiers, descriptive text, media fields, age bounds, flags,
 * and a price with its currency, with no validation.
 */
using System;

namespace Intel.OBRORIO.DTO
{
    public class ItemDto
    {
        public long Id { get; set; }
        public string Msisdn { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public long Type { get; set; }
        public string Tags { get; set; }
        public string Mime { get; set; }
        public string Image { get; set; }
        public string Owner { get; set; }
        public string Genre { get; set; }
        /// <summary>
        /// Minage and Maxage are independent values, so nothing here keeps Minage at or below
        /// Maxage.
        /// </summary>
        public long Minage { get; set; }
        public long Maxage { get; set; }
        public string ClaimCode { get; set; }
        public string Desc { get; set; }
        public string Size { get; set; }
        public string BtnName { get; set; }
        public string Thumbnail { get; set; }
        public string Thumbnail_mime_type { get; set; }
        public bool Download { get; set; }
        public bool File { get; set; }
        public string Name { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Price is a double and Currency a separate string, so no rounding or pairing check
        /// happens here.
        /// </summary>
        public double Price { get; set; }
    }
}
