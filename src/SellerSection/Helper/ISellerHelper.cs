/*
 * Declares a selling commission lookup by product price type and product unit, returned as a
 * decimal.
 */
using System.Threading.Tasks;

namespace ClientService.SellerSection.Helper;

public interface ISellerHelper
{
    Task<decimal> GetSellingCommission(int productPriceTypeId, int productUnitId);
}
