/*
 * Manages a client's order requests and their item lines in the SQL store, with each query scoped
 * by client id. Insert, Edit and Delete each run in a database transaction: they roll back and log
 * on any exception, and Insert and Edit then re-read the stored order through GetById. Adding or
 * updating an item marks the product it names as locked. Failures are logged and returned as null
 * or false, not thrown. Search pages through orders with optional filters, and GetAll is refused.
 */
using AutoMapper;

using Microsoft.EntityFrameworkCore;

using Core.Model;
using ClientModel.StockTransactionSection;
using Model.ProductSection;
using Model.StockTransactionSection;
using Mongo;
using MongoDB.Driver;
using Core.Helper;
using Model;

namespace ClientService.StockTransactionSection
{
    public class OrderRequestService : BaseBusinessService<OrderRequest, OrderRequestViewModel>, IOrderRequestService
    {
        public OrderRequestService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// Listing every order is blocked on purpose. Callers go through Search, which is always
        /// filtered by client and paged.
        /// </summary>
        public override Task<List<OrderRequestViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        public async override Task<OrderRequestViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // The header and its items are both filtered by client id, so an id that belongs
                // to another client yields null.
                var item = await db.OrderRequests.FirstOrDefaultAsync(s => s.ClientId == clientId && s.OrderRequestId == id);
                if (item == null)
                    return null;
                var order = Mapper.Map<OrderRequestViewModel>(item);
                var items = await db.OrderRequestItems.Where(s => s.OrderRequestId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                order.OrderRequestItem = Mapper.Map<List<OrderRequestItemViewModel>>(items);

                return order;
            }
            catch (Exception ex)
            {
                // Any exception is logged with the requested id and turned into a null result, so
                // a caller cannot tell a failure from a missing order.
                await LogError(ex, GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        public async override Task<OrderRequestViewModel> Insert(OrderRequestViewModel model, int clientId, string clientUserId)
        {
            // One transaction covers the header, its items and the product locks, so either all of
            // them are stored or none are.
            using var transaction = db.Database.BeginTransaction();
            try
            {
                var item = Mapper.Map<OrderRequest>(model);
                item = await Set4C(item, clientId, clientUserId);
                item.OrderRequestItem = new List<OrderRequestItem>();

                int i = 0;
                // Codes for the new lines run on from this one starting value, in the order the
                // model lists them. If it returns 10, three items get codes 10, 11 and 12.
                var nxt = await NextCode<OrderRequestItem>(clientId);

                if (model.OrderRequestItem != null && model.OrderRequestItem.Count > 0)
                {
                    foreach (var s in model.OrderRequestItem)
                    {
                        var billItem = Mapper.Map<OrderRequestItem>(s);
                        billItem.ClientId = clientId;
                        billItem.OrderRequestId = item.OrderRequestId;
                        billItem.CreatedDate = DateTime.UtcNow;
                        billItem.CreatedId = clientUserId;
                        billItem.Code = nxt + i++;
                        // Linking the item to the header entity lets the single save below store
                        // the header and items together.
                        billItem.OrderRequest = item;
                        item.OrderRequestItem.Add(billItem);

                        var product = await db.Products.FirstOrDefaultAsync(p => p.ClientId == clientId && p.ProductId == s.ProductId);
                        if(product != null)
                        {
                            // The product is tracked, so this flag is saved by the same
                            // SaveChangesAsync as the order. A product id that finds no row is
                            // skipped without an error.
                            product.IsLock = true;
                        }
                    }
                }
                await db.OrderRequests.AddAsync(item);
                // Nothing reaches the database before this call, so an exception in the loop
                // leaves no partial order behind.
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // The result is read back after commit, so it carries the generated ids and the
                // items as stored.
                var result = await GetById(item.OrderRequestId, clientId, clientUserId);
                return result;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
        }

        public async override Task<OrderRequestViewModel> Edit(OrderRequestViewModel model, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Without an id, or if the order is not found for this client, nothing is changed
                // and null is returned.
                if (!model.OrderRequestId.HasValue)
                    return null;

                if (await GetById(model.OrderRequestId.Value, clientId) == null)
                    return null;

                // The two collection properties are added to the inherited skipedProperty list
                // before the base edit runs. Item lines are handled one by one below instead.
                skipedProperty.AddRange(new List<string>() { "OrderRequestItem", "OrderRequestItem_Delete" });
                var order = await base.Edit(model, clientId, clientUserId);

                // If the base edit gives no order or no id, the transaction is rolled back before
                // anything else is touched.
                if (order == null || order.OrderRequestId ==null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                if (model.OrderRequestItem != null && model.OrderRequestItem.Count > 0)
                {
                    foreach (var item in model.OrderRequestItem)
                    {
                        // The lookup is restricted to this order and client. An item whose id
                        // matches no line here, including a new line, is inserted as a new row.
                        var orderItem = await db.OrderRequestItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.OrderRequestId == order.OrderRequestId && s.OrderRequestItemId == item.OrderRequestItemId);
                        if (orderItem == null)
                        {
                            orderItem = Mapper.Map<OrderRequestItem>(item);
                            orderItem.ClientId = clientId;
                            orderItem.OrderRequestId = order.OrderRequestId.Value;
                            // Each inserted line gets its own code and is saved right away, before
                            // the next item's NextCode call.
                            orderItem.Code = await NextCode<OrderRequestItem>(clientId);
                            orderItem.CreatedId = clientUserId;
                            orderItem.CreatedDate = DateTime.UtcNow;
                            db.OrderRequestItems.Add(orderItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Only product, unit, count and notes are copied onto an existing
                            // line. Its code and creation fields are kept.
                            orderItem.ProductId = item.ProductId;
                            orderItem.ProductUnitId = item.ProductUnitId;
                            orderItem.Count = item.Count;
                            orderItem.Notes = item.Notes;
                            orderItem = Set2M(orderItem, clientUserId);
                            await db.SaveChangesAsync();
                        }

                        var product = await db.Products.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == item.ProductId);
                        if (product != null)
                        {
                            product.IsLock = true;
                        }
                    }
                }

                if (model.OrderRequestItem_Delete != null && model.OrderRequestItem_Delete.Count > 0)
                {
                    foreach (var item in model.OrderRequestItem_Delete)
                    {
                        // Ids that match no line of this order for this client are ignored.
                        var orderItem = await db.OrderRequestItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.OrderRequestId == order.OrderRequestId && s.OrderRequestItemId == item);
                        if (orderItem != null)
                        {
                            db.OrderRequestItems.Remove(orderItem);
                        }
                    }
                }

                // This save stores the deletions and any product locks set in the loop above.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                var result = await GetById(order.OrderRequestId.Value, clientId, clientUserId);
                return result;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
        }

        public async override Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                var data = await GetById(id, clientId);
                if (data == null)
                    return false;

                // The item lines are removed together with the header in one save, so the order is
                // never deleted while its lines remain.
                var item = await db.OrderRequestItems.Where(s => s.ClientId == clientId && s.OrderRequestId == id).ToListAsync();
                db.OrderRequestItems.RemoveRange(item);
                db.OrderRequests.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);

                return false;
            }
        }

        public async Task<SearchResponseViewModel> Search(OrderRequestSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // The date bounds are stretched to cover whole days. A search from the 5th to the
                // 5th becomes 00:00:00 through 23:59:59 of that day.
                model.ReleaseDateFrom = DateTimeHelper.ChangeTime(model.ReleaseDateFrom, 0, 0, 0, 0);
                model.ReleaseDateTo = DateTimeHelper.ChangeTime(model.ReleaseDateTo, 23, 59, 59, 0);

                // Each filter left null or empty is skipped. Notes match as a substring, and rows
                // with empty notes never match a given notes filter. Newest release dates come
                // first.
                var query = db.OrderRequests.AsNoTracking().Where(s =>
                s.ClientId == clientId &&
                (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes))) &&
                (model.Code == null || s.Code == model.Code) &&
                (model.ReleaseDateFrom == null || s.ReleaseDate >= model.ReleaseDateFrom) &&
                (model.ReleaseDateTo == null || s.ReleaseDate <= model.ReleaseDateTo)).OrderByDescending(s => s.ReleaseDate);

                var result = new SearchResponseViewModel();
                // The total is counted over the full filtered query before paging. With Skip 20
                // and Take 10, Data holds rows 21 to 30 and Total stays the full count.
                result.Total = await query.CountAsync();

                result.Data = Mapper.Map<List<OrderRequestViewModel>>(await query.Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged with the search model and returned as null rather than an
                // empty result.
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }
    }
}
