namespace Intel.OBRORIO.DTO
{
    /// <summary>
    /// The account details shown and edited on the account screens; MobileNumber is the profile's
    /// msisdn.
    /// </summary>
    public class ProfileDto
    {
        public string MobileNumber { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }
}
