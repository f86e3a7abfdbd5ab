using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Intel.OBRORIO.LocalData.Model
{
    /// <summary>
    /// Maps to the Library table. Its Download flag is stored as INTEGER with a default of 0.
    /// </summary>
    public class LibraryItem : baseItem
    {
        /// <summary>
        /// Non-nullable here although the column allows NULL.
        /// </summary>
        public DateTime Date_completed { get; set; }

        /// <summary>
        /// Download Thumbnail.url
        /// </summary>
        public string Thumbnail { get; set; }
        /// <summary>
        /// Download Thumbnail.mime_type
        /// </summary>

        public string Thumbnail_mime_type { get; set; }
   
        /// <summary>
        /// Download(true) or Store(false)
        /// Run = Download
        /// </summary>
        public bool Download { get; set; }

        /// <summary>
        /// USD currency
        /// </summary>
        public string Currency { get; set; }

        public double Price { get; set; }
    }
}
