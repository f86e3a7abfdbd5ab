using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Intel.OBRORIO.DAL.DTO
{
    /// <summary>
    /// Every public property is sent as a query or form parameter under its exact name, so the
    /// lowercase and underscore names must match the server's.
    /// </summary>
    public class CategoriesRequest
    {
        public CategoriesRequest()
        {
            // Defaults to json so the response format is always sent, even when the caller never
            // sets it.
            this.responseType = "json";
        }
        /// <summary>
        /// The format of the response: json or xml
        /// </summary>
        public string responseType { get; set; }

        /// <summary>
        /// The ID of the store calling the API
        /// </summary>
        [Required]
        public string client_id { get; set; }

        /// <summary>
        /// The storeid 
        /// </summary>
        public int storeId { get; set; }

    }
    public class CategoriesResponse
    {
        public List<CategoryResponse> categories { get; set; }
    }
    public class CategoryResponse
    {
        public Category category { get; set; }
    }

    public class Category
    {
        public int id { get; set; }

        public string title { get; set; }

        /// <summary>
        /// Each genre is wrapped in its own object, mirroring the nesting of CategoryResponse.
        /// </summary>
        public List<GenreResponse> genres { get; set; }
    }
    public class GenreResponse
    {
        public Genre genre { get; set; }
    }

    public class Genre
    {
        public int id { get; set; }

        public string title { get; set; }
    }

}
