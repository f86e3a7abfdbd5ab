using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
namespace Intel.OBRORIO.DAL.DTO
{
    public class ImageBase
    {
        /// <summary>
        /// the thumbnail of the transaction
        /// </summary>
        public string thumbnail { get; set; }

        /// <summary>
        /// big of the transaction
        /// </summary>
        public string big { get; set; }
    }
    /// <summary>
    /// Paging defaults are 100 records on page 1, so an unset request still sends both values.
    /// </summary>
    public class LibraryRequest
    {
        public LibraryRequest()
        {
            this.limit = 100;
            this.page = 1;
        }
        /// <summary>
        /// The MSISDN of the user making the request
        /// </summary>
        [Required]
        public string msisdn { get; set; }


        /// <summary>
        /// The store id
        /// </summary>
        public int storeId { get; set; }

        /// <summary>
        /// The number of records you wish to retrieve
        /// </summary>
        public int limit { get; set; }

        /// <summary>
        /// The number of times the data will be retrieved from the data source
        /// </summary>
        public int page { get; set; }

        /// <summary>
        /// The string to filter the transactions by ex 3gp
        /// </summary>
        public string searchBy { get; set; }
        /// <summary>
        /// The ID of the API Client/Store that is calling the request
        /// </summary>
        [Required]
        public string client_id { get; set; }
    }
    public class LibraryResponse
    {
        /// <summary>
        /// the items stored in this library 
        /// </summary>
        public int item_count { get; set; }
      
        /// <summary>
        /// the digital stuff
        /// </summary>
        public List<item> items { get; set; }
    }
    
    /// <summary>
    /// A purchase-library entry; the lowercase name must stay paired with LibraryResponse.items,
    /// and item_type is an int here while feed results carry strings.
    /// </summary>
    public class item
        {
            /// <summary>
            /// The ID of the digital good
            /// </summary>
            public long item_id { get; set; }

            /// <summary>
            /// The category of the digital good
            /// </summary>
            public string item_category { get; set; }

            /// <summary>
            /// The ID of the he Digital good category the item belongs to
            /// </summary>
            public int item_category_id { get; set; }

            /// <summary>
            /// The name of the respective item being paid for
            /// </summary>
            public string name { get; set; }

            /// <summary>
            /// The description of the respective item
            /// </summary>
            public string description { get; set; }
            /// <summary>
            /// The MSISDN of the user initiating the payment request
            /// </summary>
            public string msisdn { get; set; }


            /// <summary>
            /// Transaction ID of the request
            /// </summary>
            public string transaction_reference{ get; set; }

            /// <summary>
            /// The local currency code (ISO Standard Codes)
            /// </summary>
            public string currency { get; set; }

            /// <summary>
            /// The cost of the digital good
            /// </summary>
            public double price { get; set; }

            /// <summary>
            /// The date the transaction was logged
            /// </summary>
            public string log_date { get; set; }

            /// <summary>
            /// Used to determine if user has been billed/charged for the transaction
            /// </summary>
            public bool billed { get; set; }

            /// <summary>
            /// used to determine if a transaction is complete
            /// </summary>
            public bool complete { get; set; }

            /// <summary>
            /// The effective date the transaction was completed and the item made available
            /// </summary>
            public string date_completed { get; set; }

            /// <summary>
            /// The payee for the digital good
            /// </summary>
            public string owner { get; set; }

            /// <summary>
            /// The representative image for the digital good
            /// </summary>
            public image image { get; set; }

            /// <summary>
            /// The browsable URL to the digital good
            /// </summary>
            public string url { get; set; }

            /// <summary>
            /// The name of the applications store calling the API 
            /// </summary>
            public string store { get; set; }

            /// <summary>
            /// The transactionID of the item used to redeem the purchase
            /// </summary>
            public string claim_code { get; set; }

            /// <summary>
            /// The digital storage format of the digital good
            /// </summary>
            public int item_type { get; set; }

            /// <summary>
            /// The type or content of the digital good
            /// </summary>
            public string item_mime_type { get; set; }

            /// <summary>
            /// The size of the digital good
            /// </summary>
            public string file_size { get; set; }

            public string item_tags { get; set; }

            public string age_range { get; set; }

            public bool is_new { get; set; }
        }
    /// <summary>
    /// Adds the thumbnail's MIME type to the base image links used by ItemBase.
    /// </summary>
    public class image : ImageBase
    {
        public string thumbnail_mime_type { get; set; }
    }
}
