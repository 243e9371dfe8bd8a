/*
 * Search result: a Total count and the found items as untyped Data.
 */
namespace Core.Model
{
    public class SearchResponseViewModel
    {
        public int Total { get; set; }
        public object? Data { get; set; }
    }
}
