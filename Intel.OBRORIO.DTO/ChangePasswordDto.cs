namespace Intel.OBRORIO.DTO
{
    /// <summary>
    /// Carries the old, new and confirmed passwords of one user as plain text.
    /// </summary>
    public class ChangePasswordDto
    {
        public string Msisdn { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
