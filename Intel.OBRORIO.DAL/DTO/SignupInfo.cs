using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Intel.OBRORIO.DAL.DTO
{
    /// <summary>
    /// SignUp Request
    /// </summary>
    public class SignUpRequest
    {

        /// <summary>
        ///  The user msisdn
        /// </summary>
       [Required] public string msisdn {get;set;}
    
        /// <summary>
        ///  user fullname
        /// </summary>
      [Required] public  string name {get;set;}
    
        /// <summary>
        ///  password
        /// </summary>
       [Required] public string password {get;set;}
    
        /// <summary>
        ///  user email
        /// </summary>
        public string email {get;set;}
    }

    /// <summary>
    /// SignUp Response
    /// </summary>
    public class SignUpResponse
    { 
    
        /// <summary>
        ///  The user msisdn
        /// </summary>
       public string msisdn {get;set;}

        /// <summary>
        ///  boolean response from the services
        /// </summary>
        public  bool response { get; set; }

        /// <summary>
        ///  user registration state new or recents 
        /// </summary>
        public  string state {get;set;}	
	}
}
