/*
 * Groups login input: an Msisdn string, a nested CountryDto and a password string.
 */
namespace Intel.OBRORIO.DTO
{
    public class LoginDto
    {
        public string Msisdn { get; set; }
        public CountryDto Country { get; set; }
        public string Password { get; set; }
    }
}
