/*
 * Declares product price operations keyed by product. It offers an untyped lookup, saving one
 * ProductSheetViewModel or a list of them, search, and a barcode lookup. It also offers a bulk
 * upload of SellingCommissionExcelModel rows that returns a bool.
 */
using ClientModel.ProductSection;
using Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService.ProductSection;

public interface IProductPriceService : IBaseService
{
    Task<object> GetById(int productId, int clientId, string clientUserId);
    Task<object> Save(ProductSheetViewModel model, int clientId, string clientUserId);
    Task<List<object>> SaveList(List<ProductSheetViewModel> list, int clientId, string clientUserId);
    Task<SearchResponseViewModel> Search(ProductSearchModel model, int clientId, string clientUserId);
    Task<object> GetProductByBarCode(string barCode, int clientId, string clientUserId);
    Task<bool> UploadSellingCommission(List<ClientModel.SellerSection.SellingCommissionExcelModel> list, int clientId, string clientUserId);
}
