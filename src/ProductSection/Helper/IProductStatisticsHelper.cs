/*
 * Declares client-scoped product statistics operations: searching, refreshing statistics for a
 * client, one product, a stock-item collection or an id list, and reading one product's
 * statistics.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientModel.ProductSection;
using Core.Model;
using Mongo.Precalculated.Product;

namespace ClientService.ProductSection.Helper
{
    public interface IProductStatisticsHelper
    {
        Task<SearchResponseViewModel> Search(ProductSearchModel model, int clientId, string clientUserId);
        Task<bool?> Update(int clientId, string clientUserId);
        Task<object> Update(int productId, int clientId, string clientUserId);
        /// <summary>
        /// Accepts any collection whose items implement IStockItemInterface.
        /// </summary>
        Task Update<T>(ICollection<T> list, int clientId, string clientUserId) where T : class, Core.Interface.IStockItemInterface;
        Task Update(List<int> list, int clientId, string clientUserId);
        Task<object> GetById(int productId, int clientId, string clientUserId);
        /// <summary>
        /// Unlike the overload above, this one takes no client user id and returns the typed
        /// ProductStatistics.
        /// </summary>
        Task<ProductStatistics> GetById(int productId, int clientId);
    }
}
