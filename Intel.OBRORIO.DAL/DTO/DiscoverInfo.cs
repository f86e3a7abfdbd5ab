using System.ComponentModel.DataAnnotations;
namespace Intel.OBRORIO.DAL.DTO
{
    /// <summary>
    /// max is nullable, so leaving it null omits it from the request entirely.
    /// </summary>
    public abstract class baseFeedRequest
	{    
	
		/// <summary>
		/// the storeid
		/// </summary>
        public  int storeId {get;set;}
		/// <summary>
		/// maximum number of results default:10
		/// </summary>
        public int? max {get;set;}   
	
	}//end
	
	public class RecommendedPopularRequest : baseFeedRequest
	{
        public RecommendedPopularRequest()
        {
            // Defaults to 10; setting it to null drops the limit parameter.
            max=10;
        }
        
        /// <summary>
        /// The MSISDN of the user making the request
        /// </summary>
		
       [Required]  public string msisdn {get;set;}
        

	}//end
	
	public class FeedRequest : RecommendedPopularRequest
	{
	
			
		/// <summary>
		/// result return format text or json
		/// </summary>
        public string fmt {get;set;}
	}//end
	
	
	public class FeedSearchRequest : RecommendedPopularRequest
	{
        public FeedSearchRequest()
        {
            // Search starts with a larger page of 50 and json format.
            max=50;
            // This assigns the fmt declared in this class, which hides the one on FeedRequest; the
            // two are separate fields.
            fmt="json";
        }
	
	
	
		
		/// <summary>
		/// the text to be searched for
		/// </summary>
        public string query {get;set;}
		
		/// <summary>
		/// this field is a boolean either value is default from method
		/// </summary>
        public string filter {get;set;}

		/// <summary>
		/// apply filter based age lower bound
		/// </summary>
        public int? minage {get;set;}
		
		/// <summary>
		/// user age suppied apply filter
		/// </summary>
        public int? maxage {get;set;}
		
		/// <summary>
		/// result return format text or json default json
		/// </summary>
        public string fmt {get;set;}
	}//end
}
