using System.ComponentModel.DataAnnotations;
namespace Intel.OBRORIO.DAL.DTO
{
    /// <summary>
    /// The shared shape behind ItemResponse; item_category_id is a string here but an int on the
    /// library item.
    /// </summary>
    public class ItemBase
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
        public string item_category_id { get; set; }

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
        /// The local currency code (ISO Standard Codes)
        /// </summary>
        public string currency { get; set; }

        /// <summary>
        /// The cost of the digital good
        /// </summary>
        public double price { get; set; }

        /// <summary>
        /// The Owner of the item
        /// </summary>
        public string owner { get; set; }

        /// <summary>
        /// The image
        /// </summary>
        public ImageBase image { get; set; }

        /// <summary>
        /// The browsable URL to the item
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// The name of the applications store calling the API 
        /// </summary>
        public string store { get; set; }

        /// <summary>
        /// The type or content of the digital good
        /// </summary>
        public string item_mime_type { get; set; }

        /// <summary>
        /// The size of the digital good
        /// </summary>
        public string file_size { get; set; }

        public ItemBase() { }
    
    }
    public class ItemResponse : ItemBase
    {
        /// <summary>
        /// The date the item was added
        /// </summary>
        public string added_date { get; set; }

        /// <summary>
        /// Used to determine if item is a featured item or not (true/false)
        /// </summary>
        public string featured { get; set; }

        /// <summary>
        /// The ID of the digital good category the item belongs to
        /// </summary>
        public string item_category_code { get; set; }

        /// <summary>
        /// the Merchant id
        /// </summary>
        public string merchant_id { get; set; }

        /// <summary>
        /// the merchant name
        /// </summary>
        public string merchant_name { get; set; }
        /// <summary>
        /// the previews of the merchant
        /// </summary>
        public string previews { get; set; }
        /// <summary>
        /// Rating, size and weight are kept as strings, so any parsing is left to the caller.
        /// </summary>
        public string rating { get; set; }
        public string size { get; set; }
        public string weight { get; set; }
    }
    public class ItemRequest
    {

        public int storeId { get; set; }

        /// <summary>
        /// The ID of the API Client/Store that is calling the request
        /// </summary>
        public string client_id { get; set; }

        /// <summary>
        /// The unique ID of the item
        /// </summary>
        public long itemId { get; set; }
    }  
    /// <summary>
    /// Posted to the validate endpoint; the response type has no properties, so nothing from the
    /// reply reaches the caller.
    /// </summary>
    public class DownloadlinkRequest
    {
        /// <summary>
        /// The ID of the Transaction that will be validated/verified
        /// </summary>
        public string sessionToken { get; set; }

        /// <summary>
        /// The MSISDN of the User
        /// </summary>
        public string msisdn { get; set; }

        /// <summary>
        /// The means that the user is using to pay
        /// </summary>
        public string payWith { get; set; }
    }
    public class DownloadlinkResponse
    {
     
    }
}
