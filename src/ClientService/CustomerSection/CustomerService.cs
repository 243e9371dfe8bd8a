/*
 * Manages one client's customers: lookup, paged search, quick term search with price types, and
 * insert, edit and delete. Reads filter by the client id and use AutoMapper to turn entities into
 * view models. Each write runs in a database transaction. Insert and Edit refresh customer
 * statistics through the helper after the commit and then re-read the record through GetById.
 * Exceptions are logged through LogError and reach the caller only as null or false.
 */
using AutoMapper;
using ClientModel.CustomerSection;
using ClientService.CustomerSection.Helper;
using Core;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.CustomerSection;
using Mongo;

namespace ClientService.CustomerSection
{
    public class CustomerService : BaseBusinessService<Customer, CustomerViewModel>, ICustomerService
    {
        /// <summary>
        /// Statistics helper, called by Insert and Edit after their commit; Delete does not call
        /// it.
        /// </summary>
        ICustomerStatisticsHelper statisticsHelper;
        /// <summary>
        /// Database context, mapper and Mongo settings go to the base class, which supplies the db
        /// and Mapper members used here.
        /// </summary>
        public CustomerService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, MongoDB.Driver.IMongoClient mongoClient, ICustomerStatisticsHelper customerStatisticsHelper)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
            statisticsHelper = customerStatisticsHelper;
        }
        public override Task<List<CustomerViewModel>> GetAll(int clientId, string clientUserId)
        {
            // Listing every customer isn't supported; any call throws, so callers use Search or
            // SearchByTrem.
            throw new Exception("you're not allowed to call this function");
        }
        public async override Task<CustomerViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // The ClientId filter means an id belonging to another client returns null, just
                // like an id that doesn't exist.
                var item = await db.Customers.FirstOrDefaultAsync(s => s.CustomerId == id && s.ClientId == clientId);
                if (item == null)
                {
                    return null;
                }
                return Mapper.Map<CustomerViewModel>(item);
            }
            catch (Exception ex)
            {
                // Errors are logged with the requested id, and the caller gets null, the same as
                // for a missing customer.
                await LogError(ex, this.GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }
        public async Task<SearchResponseViewModel> Search(CustomerSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Each filter applies only when its field is set. Name and mobile are compared
                // after CustomDBFunction.ReplaceAndLower on both sides. Code and gender must match
                // exactly. Email is a lower-case substring match, and null emails are skipped.
                var query = db.Customers.Where(s =>
                s.ClientId == clientId &&
                (string.IsNullOrEmpty(model.CustomerName) || CustomDBFunction.ReplaceAndLower(s.Name).Contains(CustomDBFunction.ReplaceAndLower(model.CustomerName))) &&
                (string.IsNullOrEmpty(model.Mobile) || CustomDBFunction.ReplaceAndLower(s.Mobile).Contains(CustomDBFunction.ReplaceAndLower(model.Mobile))) &&
                (model.Code == null || s.Code == model.Code) &&
                (model.GenderId == null || s.GenderId == model.GenderId) &&
                (string.IsNullOrEmpty(model.Email) || (s.Email != null && s.Email.ToLower().Contains(model.Email.ToLower())))
                ).Select(s => new
                {
                    s.CustomerId,
                    s.Code,
                    s.GenderId,
                    s.Name,
                    s.Mobile,
                    s.Email,
                    s.Notes,
                })
                .AsNoTracking();

                SearchResponseViewModel response = new SearchResponseViewModel();

                // Counting runs on the filtered query before paging, so Total is the full match
                // count. For example, 250 matches with Skip 40 and Take 20 give Total 250 and 20
                // rows in Data.
                response.Total = await query.CountAsync();
                response.Data = await query.OrderByDescending(s => s.Code).Skip(model.Skip).Take(model.Take).ToListAsync();
                return response;
            }
            catch (Exception ex)
            {
                await LogError(ex, this.GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }
        public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
        {
            try
            {
                // includeIds is a comma-separated id list, such as "5,9" giving [5, 9]. A
                // non-numeric or empty entry makes int.Parse throw, which ends in the catch and
                // returns null.
                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }
                // The client's price types, ordered by code, are the fallback for any customer
                // without assigned price types.
                var defaultPriceTypes = await db.ProductPriceTypes.Where(p => p.ClientId == clientId).OrderBy(p => p.Code).Select(p => new { id = p.ProductPriceTypeId, name = p.Name }).ToListAsync();
                // An empty term matches all of the client's customers. Otherwise the term is
                // matched against name, mobile, notes (when not null) or the code as text. Results
                // are sorted by name, then code, and capped at 100.
                var exactResults = await db.Customers.Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(term) ||
                    CustomDBFunction.ReplaceAndLower(s.Name).Contains(CustomDBFunction.ReplaceAndLower(term)) ||
                    CustomDBFunction.ReplaceAndLower(s.Mobile).Contains(CustomDBFunction.ReplaceAndLower(term)) ||
                    (s.Notes != null && CustomDBFunction.ReplaceAndLower(s.Notes).Contains(CustomDBFunction.ReplaceAndLower(term))) ||
                    s.Code.ToString().Contains(term)
                    ))
                    .OrderBy(s => s.Name)
                    .ThenBy(s => s.Code)
                    .Take(100)
                    .Select(s => new { s.CustomerId, s.Code, s.GenderId, s.Name, s.Mobile, s.Email, s.Notes })
                    .AsNoTracking()
                    .ToListAsync();
                var data = exactResults.ToList();
                if (ids != null && ids.Length > 0)
                {
                    // Customers named in includeIds are loaded whatever the term is, but still
                    // only for this client.
                    var additionalResults = await db.Customers
                        .Where(s => s.ClientId == clientId && ids.Contains(s.CustomerId))
                        .Select(s => new { s.CustomerId, s.Code, s.GenderId, s.Name, s.Mobile, s.Email, s.Notes })
                        .AsNoTracking()
                        .ToListAsync();
                    // Included customers come first in the list, so DistinctBy keeps them and
                    // Take(100) drops term matches before them. For example, 3 extra ids plus 100
                    // matches give the 3 included customers and the first 97 matches.
                    var results = additionalResults.Concat(exactResults);
                    data = results
                        .DistinctBy(s => s.CustomerId)
                        .Take(100)
                        .ToList();
                }
                // An empty result returns early and skips the price-type query.
                if (data.Count == 0)
                {
                    return data;
                }
                var customerIds = data.Select(s => s.CustomerId).ToList();
                // A single query fetches the assigned price types for all listed customers, and
                // grouping by CustomerId turns them into a dictionary lookup.
                var allAssigned = await db.CustomerProductPriceTypes
                    .Where(c => customerIds.Contains(c.CustomerId))
                    .Select(c => new { c.CustomerId, id = c.ProductPriceTypeId, name = c.ProductPriceType.Name })
                    .ToListAsync();
                var assignedLookup = allAssigned
                    .GroupBy(c => c.CustomerId)
                    .ToDictionary(g => g.Key, g => g.Select(x => new { id = x.id, name = x.name }).ToList());
                // Each customer carries its own assigned price types when it has any, and the
                // client's default list otherwise.
                return data.Select(s => new
                {
                    s.CustomerId,
                    s.Code,
                    s.GenderId,
                    s.Name,
                    s.Mobile,
                    s.Email,
                    s.Notes,
                    productPriceTypes = assignedLookup.TryGetValue(s.CustomerId, out var assigned) && assigned.Count > 0
                        ? assigned
                        : defaultPriceTypes
                }).ToList();
            }
            catch (Exception ex)
            {
                await LogError(ex, this.GetType().Name + "/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }
        public async override Task<CustomerViewModel> Insert(CustomerViewModel model, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // ClientId, creation time and creator are set after mapping, so they replace any
                // values the view model carried.
                var customer = Mapper.Map<Customer>(model);
                customer.ClientId = clientId;
                customer.CreatedDate = DateTime.UtcNow;
                customer.CreatedId = clientUserId;
                // The code is taken from NextCode inside the same transaction, before the row is
                // added.
                customer.Code = await NextCode(clientId);
                await db.Customers.AddAsync(customer);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                // Statistics are updated only after the commit, once the new CustomerId exists.
                await statisticsHelper.Update(customer.CustomerId,clientId, clientUserId);
                // Re-reading through GetById returns the stored values, including the generated id
                // and code.
                return await GetById(customer.CustomerId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // Rollback runs only while a transaction is still open. A failure after the
                // commit, in the statistics update or the re-read, leaves the saved customer in
                // place and still returns null.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await LogError(ex, this.GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
        }
        public async override Task<CustomerViewModel> Edit(CustomerViewModel model, int clientId, string clientUserId)
        {
            // A model without an id returns null before any transaction is opened.
            if (!model.CustomerId.HasValue) return null;
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Confirms the customer belongs to this client before handing off to base.Edit. A
                // missing or foreign id throws, is rolled back and logged, and returns null.
                var cus = await db.Customers
                    .FirstOrDefaultAsync(s => s.CustomerId == model.CustomerId && s.ClientId == clientId)
                    ?? throw new Exception("Customer not Found");
                var r = await base.Edit(model, clientId, clientUserId);
                // The base edit must return a model with an id; otherwise the transaction is
                // rolled back.
                if (r == null || !r.CustomerId.HasValue) throw new Exception("Customer Base Edit Faild");
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                // As in Insert, statistics and the re-read happen after the commit.
                await statisticsHelper.Update(cus.CustomerId,clientId, clientUserId);
                return await GetById(cus.CustomerId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await LogError(ex, this.GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
        }
        public async override Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Loads the entity through the two-argument GetById overload; a null result throws
                // and is reported as false.
                var item = await GetById(id, clientId) ?? throw new Exception("Customer not Found");
                db.Customers.Remove(item);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, this.GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
        }
    }
}
