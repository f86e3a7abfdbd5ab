/*
 * Maps a row of the Profile table keyed by Msisdn; the properties match the script columns, and
 * StoreId is nullable like its column. ProfileRepository.GetCurrent picks the first profile with
 * LoggedIn set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Intel.OBRORIO.LocalData.Model
{
    public class Profile : baseEntity
    {
        [Key]
        public string Msisdn { get; set; }
        public string Fullname { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }

        public bool LoggedIn { get; set; }
        public string SessionToken { get; set; }

        public string ZipCode { get; set; }

        //
        //Optional
        //
        public long? StoreId { get; set; }
        public string Country { get; set; }
    }
}
