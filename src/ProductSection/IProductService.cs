/*
 * Declares product handling on top of the base CRUD. It offers search, and a term search that can
 * be narrowed by an optional category and stock and can include prices. It also offers the last
 * barcode for a category and lock removal by product id.
 */
using ClientModel.ProductSection;
using Core.Model;
using Model.ProductSection;
using System.Threading.Tasks;

namespace ClientService.ProductSection;

public interface IProductService : IBaseBusinessService<Product, ProductViewModel>
{
    Task<SearchResponseViewModel> Search(ProductSearchModel model, int clientId, string clientUserId);
    /// <summary>
    /// Both productCategoryId and clientStockId are nullable, includeIds is passed as one string,
    /// and includePrices is a plain bool flag.
    /// </summary>
    Task<object> SearchByTrem(string term, int? productCategoryId, string includeIds, int? clientStockId, bool includePrices, int clientId, string clientUserId);
    Task<string> GetLastBarCode(int productCategoryId, int clientId, string clientUserId);
    Task<bool> RemoveLock(int id, int clientId, string clientUserId);
}
