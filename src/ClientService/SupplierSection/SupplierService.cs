/*
 * Looks up one client's suppliers. It offers a paged, filtered search that returns a total plus
 * one page of projected rows, and a type-ahead search capped at 20 matches that can also pull in
 * chosen ids. It also reads a code-edit flag from the client's supplier configuration. Every query
 * filters by clientId and runs without tracking. Both searches catch any exception, log it with
 * the method name, client, user and input, and return null.
 */
using AutoMapper;
using Core.Model;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.SupplierSection;
using Mongo;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ClientService.SupplierSection
{
    public class SupplierService : BaseBusinessService<Supplier, ClientModel.SupplierSection.SupplierViewModel>, ISupplierService
    {
        public SupplierService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// Yields true only when a supplier configuration exists and its EnableCodeEdit is set; a
        /// missing configuration gives false.
        /// </summary>
        public async override Task<bool> EnableCodeEdit(int clientId)
        {
            var supplierConfig = await ClientConfig<SupplierConfig>(clientId, Core.Enum.Table.ClientConfigurationTypeEnum.Supplier);
            return supplierConfig != null && supplierConfig.EnableCodeEdit;
        }

        public async Task<SearchResponseViewModel> Search(ClientModel.SupplierSection.SupplierSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Each null or empty filter is skipped. A set Mobile or Email filter also excludes
                // rows whose value is empty. Results are sorted by name descending.
                var q = db.Suppliers.Include(s => s.SupplierCompany).Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(model.SupplierName) || s.Name.Contains(model.SupplierName)) && (string.IsNullOrEmpty(model.Mobile) || (!string.IsNullOrEmpty(s.Mobile) && s.Mobile.Contains(model.Mobile))) && (string.IsNullOrEmpty(model.Email) || (!string.IsNullOrEmpty(s.Email) && s.Email.Contains(model.Email))) && (model.GenderId == null || s.GenderId == model.GenderId) && (model.Code == null || s.Code == model.Code)).AsNoTracking().OrderByDescending(s => s.Name);
                int count = model.RecordPerPage;
                // Page is 1-based: Page 3 with 10 records per page skips 20 rows and takes 10.
                int skip = (model.Page - 1) * model.RecordPerPage;
                // Total counts every match before paging, so callers can compute the page count.
                SearchResponseViewModel searchResponseViewModel = new SearchResponseViewModel
                {
                    Total = await q.CountAsync()
                };
                // The supplier company's name is projected only when a company is linked;
                // otherwise SupplierCompany is null.
                searchResponseViewModel.Data = await q.Skip(skip).Take(count).Select(s => new
                {
                    s.SupplierId,
                    s.SupplierCompanyId,
                    s.GenderId,
                    s.Code,
                    s.Name,
                    s.Mobile,
                    s.Email,
                    s.Position,
                    SupplierCompany = s.SupplierCompany == null ? null : new { s.SupplierCompany.Name }
                }).ToListAsync();
                return searchResponseViewModel;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
        {
            try
            {
                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // "4,7,9" becomes [4, 7, 9]; a non-numeric entry makes int.Parse throw, which
                    // lands in the catch and returns null.
                    ids = (from x in includeIds.Split(',')
                           select int.Parse(x)).ToArray();
                }
                // Name and mobile are compared after ReplaceAndLower on both sides, while Code is
                // matched as text. Only the first 20 matches by name are kept.
                IQueryable<Supplier> q = db.Suppliers.Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(term) || CustomDBFunction.ReplaceAndLower(s.Name).Contains(CustomDBFunction.ReplaceAndLower(term)) || CustomDBFunction.ReplaceAndLower(s.Mobile).Contains(CustomDBFunction.ReplaceAndLower(term)) || s.Code.ToString().Contains(term)))
                    .OrderBy(s => s.Name)
                    .Take(20)
                    .AsNoTracking();
                if (ids != null)
                {
                    var idq = db.Suppliers.AsNoTracking().Where(s => s.ClientId == clientId && ids.Contains(s.SupplierId));
                    // Appends the requested ids even when they fall outside the 20 or don't match
                    // the term; Distinct below drops rows returned by both queries.
                    q = q.Concat(idq);
                }
                return await q.Select(s => new
                {
                    s.SupplierId,
                    s.SupplierCompanyId,
                    s.Code,
                    s.GenderId,
                    s.Name,
                    s.Mobile,
                    s.Email,
                    s.Position
                }).Distinct().ToListAsync();
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }
    }
}
