using System.ComponentModel.DataAnnotations;
namespace Intel.OBRORIO.DAL.DTO
{ 
	/// <summary>
	/// The session token property uses an underscore here, while the responses use sessionToken;
	/// the name sent is the property name exactly.
	/// </summary>
	public class CurrentUserRequest
	{
	
	
		/// <summary>
		///  the user msisdn
		/// </summary>
        [Required]
        public string msisdn {get;set;}
	
		/// <summary>
		///  is the sessiontoken holder
		/// </summary>
        [Required]
        public string session_token {get;set;}
	}//end
	
	public class CurrentUserResponse
	{ 
		/// <summary>
		///  the user msisdn
		/// </summary>
        public string msisdn {get;set;}
	
		/// <summary>
		///  sessiontoken
		/// </summary>
        public string sessionToken {get;set;}
	
		/// <summary>
		///  user email
		/// </summary>
        public  string email {get;set;}

		/// <summary>
		///  users server side generate avatar
		/// </summary>
        public  string avatarUrl {get;set;}
		
		/// <summary>
		///  the users mobile networks json serialized
		/// </summary>
        public  string mobileNetwork {get;set;}
		
		/// <summary>
		///  the users full name
		/// </summary>
        public string fullname {get;set;}
		
		/// <summary>
		///  boolean response
		/// </summary>
        public string response {get;set;}
	
	}//end

	/// <summary>
	/// itemId is a string here, while ItemRequest uses a long.
	/// </summary>
	public class CheckUserDownloadRequest
	{	
	    
        /// <summary>
		///  the user msisdn
		/// </summary>
		[Required]
        public string msisdn {get;set;}
	
		/// <summary>
		///  the item id
		/// </summary>
		[Required]
        public string itemId {get;set;}
	
		/// <summary>
		///  the client id
		/// </summary>
		[Required]
        public string client_id {get;set;}
		
		/// <summary>
		///  the store id
		/// </summary>
        public int storeId {get;set;}

	}//end 

	/// <summary>
	/// status and downloadCount default to false and 0 when missing from the reply, so a zero count
	/// can mean either no downloads or no data.
	/// </summary>
	public class CheckUserDownloadResponse
	{	
	  
		/// <summary>
		///  status response
		/// </summary>
        public bool status {get;set;}
		
		/// <summary>
		///  count response
		/// </summary>
        public int downloadCount {get;set;}
	
		/// <summary>
		///  the item id
		/// </summary>
        public string itemId {get;set;}

	}//end 

	/// <summary>
	/// Only msisdn is required; any other field left null is not sent at all.
	/// </summary>
	public class UpdateUserRequest
	{
	
		/// <summary>
		///  The user msisdn
		/// </summary>
		[Required]
        public  string msisdn {get;set;}
		
		/// <summary>
		///  user email
		/// </summary>
        public string email {get;set;}
		
		/// <summary>
		///  users fullname
		/// </summary>
        public string fullName {get;set;}
		
		/// <summary>
		///  users displayname
		/// </summary>
        public string displayName {get;set;}
	
		/// <summary>
		///  resp data return format
		/// </summary>
        public string fmt {get;set;}
	}//end
	
	public class UpdateUserResponse
	{

		/// <summary>
		///  user msisdn
		/// </summary>
        public string user_msisdn {get;set;}
	
		/// <summary>
		///  user email
		/// </summary>
        public string user_email {get;set;}
	
		/// <summary>
		///  request id
		/// </summary>
        public string request_id {get;set;}
		
		/// <summary>
		///  event success
		/// </summary>
        public string Event {get;set;}

		/// <summary>
		///  status code
		/// </summary>
        public string status_code {get;set;}
	}//end


	/// <summary>
	/// The request carries both newPassword and confirmPassword, and nothing in this code checks
	/// that they match.
	/// </summary>
	public class ChangePasswordRequest
	{
        /// <summary>
		///  user msisdn
		/// </summary>
        [Required]
        public string msisdn {get;set;}

        /// <summary>
        ///  oldpassword
        /// </summary>
        [Required]
        public string oldPassword {get;set;}
	
	
		/// <summary>
		///  new password
		/// </summary>
        [Required]
        public string newPassword {get;set;}
		
		/// <summary>
		///  confirm password
		/// </summary>
        [Required]
        public string confirmPassword {get;set;}
	
		/// <summary>
		///  resp return format
		/// </summary>
        public string fmt {get;set;}
	}//end 
	
	/// <summary>
	/// The reply includes a user_password field, so instances of this type can hold password data.
	/// </summary>
	public class ChangePasswordResponse
	{
        /// <summary>
        ///  user msisdn
        /// </summary>
        public string user_msisdn { get; set; }

        /// <summary>
        ///  user password
        /// </summary>
        public string user_password { get; set; }

        /// <summary>
        ///  request id
        /// </summary>
        public string request_id { get; set; }

        /// <summary>
        ///  event success
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        ///  status code
        /// </summary>
        public string status_code { get; set; }
	}//end
	
	public class ResetPasswordRequest
	{
        /// <summary>
        ///  user msisdn
        /// </summary>
        [Required]
        public string msisdn { get; set; }
	}//end
	
	public class ResetPasswordResponse
	{ 
		/// <summary>
		///  user msisdn
		/// </summary>
        public string msisdn {get;set;}
		
		/// <summary>
		///  boolean response
		/// </summary>
        public  bool response { get; set; }
	}//end
	
	/// <summary>
	/// storeId is an int and is therefore always sent, as 0 when unset.
	/// </summary>
	public class LogActionRequest
	{   
    
		/// <summary>
		///  user msisdn
		/// </summary>
		[Required]
        public string msisdn {get;set;}
		
		/// <summary>
		///  the item id
		/// </summary>
		[Required]
        public string itemId {get;set;}
	
		/// <summary>
		///  the store id
		/// </summary>
        public int storeId {get;set;}
	
		/// <summary>
		///  the action
		/// </summary>
        public string  action {get;set;}
	}//end 
	
	public class LogActionResponse
	{
	   
	}//end 

	/// <summary>
	/// Declared with no properties and used by no call in the API class.
	/// </summary>
	public class ValidateRequest
	{
	
	}//end
}
