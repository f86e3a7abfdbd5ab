using System.ComponentModel.DataAnnotations;

namespace Intel.OBRORIO.DAL.DTO
{
    /// <summary>
    /// Login Request
    /// </summary>
    public class LoginRequest
    {
        /// <summary>
        ///  The user msisdn
        /// </summary>
       [Required] public string msisdn {get;set;}
    
        /// <summary>
        ///  password
        /// </summary>
       [Required] public string password {get;set;}
    }

    /// <summary>
    /// Login Response
    /// </summary>
    public class LoginResponse
    {

        /// <summary>
        ///  The user msisdn
        /// </summary>
        public string msisdn { get; set; }

        /// <summary>
        ///   users session token unique
        /// </summary>
        public string sessionToken { get; set; }

        /// <summary>
        ///  user registration status
        /// </summary>
        public  int status {get;set;}

        /// <summary>
        ///  user email
        /// </summary>
        public  string email {get;set;}

		/// <summary>
		///  user avatar url uri
		/// </summary>
        public  string avatarUrl {get;set;}

		/// <summary>
		///  the network operator
		/// </summary>
        public  string mobileNetwork {get;set;}
	
		/// <summary>
		///  boolean response for user state
		/// </summary>
        public  bool isExistingUser {get;set;}
    }
}
