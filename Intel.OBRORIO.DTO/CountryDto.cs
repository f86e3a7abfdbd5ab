/*
 * Holds a country's store id, value, display text and code, with no logic.
 */
namespace Intel.OBRORIO.DTO
{
    public class CountryDto
    {
        
        public int StoreId { get; set; }
        public string Value { get; set; }
        public string Display { get; set; }
        public string Code { get; set; }
    }
}
