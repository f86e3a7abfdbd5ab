namespace Intel.OBRORIO.Infrastructure
{
    /// <summary>
    /// Not a decoder: the program's own decoding of its hidden values is not part of this code, so
    /// Decrypt hands its argument back unchanged.
    /// </summary>
    public static class AppSecurity
    {
        public static string Decrypt(string value)
        {
            return value;
        }
    }
}
