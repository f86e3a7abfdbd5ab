namespace Intel.OBRORIO.DTO
{
    /// <summary>
    /// The outcome of a login: built with no message on success, with the reason on failure.
    /// </summary>
    public class LoginResponseDto
    {
        public LoginResponseDto()
        {
        }

        public LoginResponseDto(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
