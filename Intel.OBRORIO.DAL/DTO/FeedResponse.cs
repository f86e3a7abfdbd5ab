namespace Intel.OBRORIO.DAL.DTO
{
    /// <summary>
    /// Shared fields of feed results; file_size is an int here, while the item DTOs use a string.
    /// </summary>
    public abstract class baseFeedResponse
	{
		/// <summary>
		/// purchased boolean response
		/// </summary>
		public  bool purchased {get;set;}
		
		
		/// <summary>
		/// result id
		/// </summary>
        
public  string id {get;set;}

		/// <summary>
		/// result author
		/// </summary>
        public  string author {get;set;}

		/// <summary>
		/// result title
		/// </summary>
        public  string title {get;set;}

		/// <summary>
		/// result descriptions
		/// </summary>
        public  string desc {get;set;}

		/// <summary>
		/// result price
		/// </summary>
        public  double price {get;set;}

		/// <summary>
		/// result file size
		/// </summary>
        public  int file_size {get;set;}

		/// <summary>
		/// result image url
		/// </summary>
        public  string image {get;set;}

		/// <summary>
		/// type
		/// </summary>
        public  string type {get;set;}
		
		/// <summary>
		/// item type
		/// </summary>
        public  string item_type {get;set;}
	
        public  string currency {get;set;}
	}//end
	
	public class FeedResponse : baseFeedResponse
	{
		/// <summary>
		/// ranking
		/// </summary>
        public int ranking {get;set;}
	
		/// <summary>
		/// critics
		/// </summary>
		public  string critics {get;set;}
	}//end
	
	/// <summary>
	/// Age bounds come back as ints, so a missing value reads as 0.
	/// </summary>
	public class FeedSearchResponse : baseFeedResponse
	{
		/// <summary>
        /// maximum age
		/// </summary>
        public int maxAge {get;set;}

		/// <summary>
		/// minimum age
		/// </summary>
        public int minAge {get;set;}
	}//end
	
	public class FeedPopularResponse : baseFeedResponse
	{
     
	}//end
}
