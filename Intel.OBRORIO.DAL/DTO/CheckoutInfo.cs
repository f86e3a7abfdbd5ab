/*
 * Holds a purchase request and the session token it returns; ZentarioAPI sends each non-null
 * property of the request as a parameter.
 */
using System.ComponentModel.DataAnnotations;
namespace Intel.OBRORIO.DAL.DTO
{
    public class CheckoutRequest
    {
        public CheckoutRequest()
        {
            // Defaults to one so an unset quantity goes out as 1, not 0.
            this.itemQuantity = 1;
        }
        public double itemPrice { get; set; }

        public long referenceId { get; set; }

        public string sessionToken { get; set; }

        public double itemQuantity { get; set; }

        public string msisdn { get; set; }

        public string client_id { get; set; }

        public string responseType { get; set; }

        public int storeId { get; set; }
    }
    public class CheckoutResponse
    {
        public string sessionToken { get; set; }
    }
}
