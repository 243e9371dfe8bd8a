/*
 * Declares seller handling on top of the base CRUD. It offers search and term search, a selling
 * commission log, and commission totals, either as an object or printed to a string. It also
 * recalculates sales commissions over a date range.
 */
using ClientModel.SellerSection;
using Core.Model;
using Model.SellerSection;
using System;
using System.Threading.Tasks;

namespace ClientService.SellerSection;

public interface ISellerService : IBaseBusinessService<Seller, SellerViewModel>
{
    Task<SearchResponseViewModel> Search(SellerSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
    Task<SearchResponseViewModel> SellingCommissionLog(SellingCommissionSearchModel model, int clientId, string clientUserId);
    Task<object> SellingCommissionTotal(SellingCommissionSearchModel model, int clientId, string clientUserId);
    Task<string> PrintSellingCommissionTotal(SellingCommissionSearchModel model, int clientId, string clientUserId);
    /// <summary>
    /// Both range bounds are nullable DateTime values.
    /// </summary>
    Task<bool> RecalculatingSalesCommission(DateTime? dateFrom, DateTime? dateTo, int clientId, string clientUserId);
}
