/*
 * Declares a conversion, for one product, from a productUnitId and an optional productUnitFinishId
 * into a double small-unit amount.
 */
using System.Threading.Tasks;

namespace ClientService.ProductSection.Helper;

public interface IProductHelper
{
    Task<double> ConvertToSmallUnit(int clientId, int productId, int productUnitId, int? productUnitFinishId = null);
}
