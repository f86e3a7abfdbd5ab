/*
 * Holds the columns shared by DownloadItem and LibraryItem, which map to the Download and Library
 * tables. Id and Msisdn form the composite key, and the Column orders set the order of key values
 * for Find, so Get(id, msisdn) in the repositories passes Id first.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Intel.OBRORIO.LocalData.Model
{
    public abstract class baseItem : baseEntity
    {
        [Key]
        [Column(Order = 0)]
        public long Id { get; set; }
        [Key]
        [Column(Order = 1)]
        public string Msisdn { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public long Type { get; set; }
        public string  Tags { get; set; }
        public string  Mime { get; set; }
        public string  Image { get; set; }
        public string  Owner { get; set; }
        public string  Genre { get; set; }

        public long Minage { get; set; }
        public long Maxage { get; set; }

        public string  ClaimCode { get; set; }
        public string  Desc { get; set; }
        public string  Size { get; set; }
        public string  BtnName { get; set; }
    
    }
}
