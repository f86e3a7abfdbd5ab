using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Intel.OBRORIO.LocalData.Model
{
    /// <summary>
    /// Maps to the Download table. File is stored as INTEGER with a default of 0.
    /// </summary>
    public class DownloadItem : baseItem
    {
        /// <summary>
        /// Intact value if Url is file after local download
        /// For UI check to see if the file is available before display option
        /// such as open in Reloader
        /// </summary>
        public bool File { get; set; }
        public string Name { get; set; }
    }
}
