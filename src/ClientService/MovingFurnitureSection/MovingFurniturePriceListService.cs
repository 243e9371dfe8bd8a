/*
 * Manages a client's moving-furniture price lists and their item rows in the SQL database through
 * Entity Framework Core, on top of the shared base business service. Every query is filtered by
 * clientId, so one client never reads or changes another client's lists. Insert, Edit and Delete
 * each run inside a database transaction, and Insert and Edit finish by calling GetById so the
 * caller gets the saved list with its items reloaded. Failures are logged through LogError and
 * turned into a null or false result rather than being rethrown. Listing goes through the paged
 * Search or the term-based SearchByTrem, because GetAll is disabled.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.MovingFurnitureSection;
using Mongo;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ClientService.MovingFurnitureSection
{
    public class MovingFurniturePriceListService : BaseBusinessService<MovingFurniturePriceList, MovingFurniturePriceListViewModel>, IMovingFurniturePriceListService
    {
        public MovingFurniturePriceListService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// Always throws, so a caller cannot load every list at once and must page through Search
        /// or SearchByTrem instead.
        /// </summary>
        public override Task<List<MovingFurniturePriceListViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }


        /// <summary>
        /// Builds the view model in two steps: the header is matched by both id and clientId, then
        /// its item rows are loaded separately under the same two filters and mapped into the
        /// MovingFurniturePriceListItem collection. Returns null when no list matches or when any
        /// step throws.
        /// </summary>
        public override async Task<MovingFurniturePriceListViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var item = await db.MovingFurniturePriceLists.FirstOrDefaultAsync(s => s.ClientId == clientId && s.MovingFurniturePriceListId == id);
                if (item is null)
                {
                    return null;
                }

                var returnValue = Mapper.Map<MovingFurniturePriceListViewModel>(item);
                // AsNoTracking is used because these item rows are only read and mapped, never
                // saved back.
                var items = await db.MovingFurniturePriceListItems.Where(s => s.MovingFurniturePriceListId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                returnValue.MovingFurniturePriceListItem = Mapper.Map<List<MovingFurniturePriceListItemViewModel>>(items);

                return returnValue;

            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Saves the header and all of its items as one object graph with a single SaveChanges, so
        /// a failure on any item rolls back the whole insert.
        /// </summary>
        public override async Task<MovingFurniturePriceListViewModel> Insert(MovingFurniturePriceListViewModel model, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                var priceList = Mapper.Map<MovingFurniturePriceList>(model);
                priceList = await Set4C(priceList, clientId, clientUserId);
                // The list is recreated here so that only the items built in the loop below are
                // attached to the header.
                priceList.MovingFurniturePriceListItem = new List<MovingFurniturePriceListItem>();

                int localCounter = 0;
                // NextCode is called once, and each item then takes that value plus its position.
                // For example, if it returns 7 and three items are sent, their codes are 7, 8 and
                // 9.
                int nextItemCode = await NextCode<MovingFurniturePriceListItem>(clientId);
                // Handle Items
                if (model.MovingFurniturePriceListItem != null && model.MovingFurniturePriceListItem.Count > 0)
                {
                    foreach (var item in model.MovingFurniturePriceListItem)
                    {

                        var priceListItem = Mapper.Map<MovingFurniturePriceListItem>(item);
                        priceListItem.ClientId = clientId;
                        // The header's id may not be assigned yet. The navigation set a few lines
                        // below links each item to its parent, so EF Core fills in the foreign key
                        // when the graph is saved.
                        priceListItem.MovingFurniturePriceListId = priceList.MovingFurniturePriceListId;
                        priceListItem.CreatedDate = DateTime.UtcNow;
                        priceListItem.CreatedId = clientUserId;
                        priceListItem.Code = nextItemCode + localCounter;
                        priceListItem.MovingFurniturePriceList = priceList;

                        priceList.MovingFurniturePriceListItem.Add(priceListItem);
                        localCounter++;


                    }
                }

                await db.MovingFurniturePriceLists.AddAsync(priceList);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                // Reloads the list after the commit, so a later read failure still leaves the data
                // saved while returning null.
                return await GetById(priceList.MovingFurniturePriceListId, clientId, clientUserId);
            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                await LogError(e, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// A model without an id returns null before any transaction is opened. Otherwise the
        /// header is updated through the base Edit, and each incoming item is then upserted by its
        /// id. Any id listed in MovingFurniturePriceListItem_Delete is removed.
        /// </summary>
        public override async Task<MovingFurniturePriceListViewModel> Edit(MovingFurniturePriceListViewModel model, int clientId, string clientUserId)
        {
            if (!model.MovingFurniturePriceListId.HasValue)
            {
                return null;
            }
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // The item collection names are added to skipedProperty before base.Edit runs. The
                // items themselves are reconciled by the loops that follow.
                skipedProperty.AddRange(new List<string> { "MovingFurniturePriceListItem", "MovingFurniturePriceListItem_Delete" });
                var priceList = await base.Edit(model, clientId, clientUserId);
                if (priceList is null || !priceList.MovingFurniturePriceListId.HasValue)
                {
                    // Throwing here, rather than returning, sends control to the catch block so
                    // the transaction is rolled back.
                    throw new Exception("Error in Base Edit of MovingFurniturePriceList");
                }

                // Handle Items
                if (model.MovingFurniturePriceListItem != null && model.MovingFurniturePriceListItem.Count > 0)
                {
                    foreach (var item in model.MovingFurniturePriceListItem)
                    {
                        // The lookup also requires the item to belong to this client and this
                        // list. An id that belongs to another list is therefore treated as not
                        // found, and a new item is created from it.
                        var entity = await db.MovingFurniturePriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.MovingFurniturePriceListId == priceList.MovingFurniturePriceListId && s.MovingFurniturePriceListItemId == item.MovingFurniturePriceListItemId);
                        if (entity is null)
                        {
                            entity = Mapper.Map<MovingFurniturePriceListItem>(item);
                            entity.ClientId = clientId;
                            entity.MovingFurniturePriceListId = (int)priceList.MovingFurniturePriceListId;
                            // New items get their own NextCode call, and each is saved at once
                            // inside the open transaction.
                            entity.Code = await NextCode<MovingFurniturePriceListItem>(clientId);
                            entity.CreatedId = clientUserId;
                            entity.CreatedDate = DateTime.UtcNow;
                            db.MovingFurniturePriceListItems.Add(entity);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Only these five fields are copied from the incoming item. The code
                            // and creation data of an existing row are left as they were.
                            entity.MovingType = item.MovingType;
                            entity.Floor = item.Floor;
                            entity.FloorTo = item.FloorTo;
                            entity.FurnitureTypeId = item.FurnitureTypeId;
                            entity.ItemPrice = item.ItemPrice;
                            entity = Set2M(entity, clientUserId);
                            await db.SaveChangesAsync();
                        }
                    }
                }
                if (model.MovingFurniturePriceListItem_Delete != null && model.MovingFurniturePriceListItem_Delete.Count > 0)
                {
                    foreach (var item in model.MovingFurniturePriceListItem_Delete)
                    {
                        // Ids that do not match an item of this client and list are skipped
                        // without an error.
                        var entity = await db.MovingFurniturePriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.MovingFurniturePriceListId == priceList.MovingFurniturePriceListId && s.MovingFurniturePriceListItemId == item);
                        if (entity is not null)
                        {
                            db.MovingFurniturePriceListItems.Remove(entity);
                        }
                    }

                }

                // This save flushes the removals queued above. Inserts and updates were already
                // saved inside the loop.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                return await GetById(priceList.MovingFurniturePriceListId.Value, clientId, clientUserId);
            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                await LogError(e, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Returns false both when the list is not found for this client and when any step fails.
        /// The caller cannot tell these two cases apart.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // This overload is called without a clientUserId, and its result is passed to
                // Remove as a tracked entity.
                var data = await GetById(id, clientId);
                if (data is null)
                {
                    return false;
                }
                var itemList = await db.MovingFurniturePriceListItems.Where(s => s.ClientId == clientId && s.MovingFurniturePriceListId == id).ToListAsync();
                // The item rows are removed together with the header in the same SaveChanges, so
                // either both are deleted or neither is.
                db.MovingFurniturePriceListItems.RemoveRange(itemList);
                db.MovingFurniturePriceLists.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                return true;
            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                await LogError(e, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        public async Task<SearchResponseViewModel> Search(MovingFurniturePriceListSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // The Notes filter is a substring match and is skipped when Notes is null or
                // empty. The Code filter is an exact match and is skipped when Code is null.
                IQueryable<MovingFurniturePriceList> query = db.MovingFurniturePriceLists
                    .AsNoTracking()
                    .Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(model.Notes) || s.Notes.Contains(model.Notes)) && (model.Code == null || s.Code == model.Code));
                // Total is counted on the filtered query before paging, so it reflects every match
                // and not just the returned page.
                SearchResponseViewModel response = new()
                {
                    Total = await query.CountAsync()
                };
                // Only the id, notes and code are projected, so the rows come back as anonymous
                // objects rather than view models.
                response.Data = await query
                    .Select(s => new
                    {
                        s.MovingFurniturePriceListId,
                        s.Notes,
                        s.Code

                    })
                    .Skip(model.Skip)
                    .Take(model.Take)
                    .AsNoTracking()
                    .ToListAsync();

                return response;
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Returns up to 20 of the newest lists matching the term. Any ids passed in includeIds are
        /// added to that set, so lists the caller has already selected appear even when they fall
        /// outside the top 20.
        /// </summary>
        public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
        {
            try
            {
                int[]? ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // A string such as "3,5" becomes the array [3, 5]. An entry that is not a
                    // number makes int.Parse throw, so the method logs the error and returns null.
                    ids = includeIds.Split(',').Select(s => int.Parse(s)).ToArray();
                }
                var query = db.MovingFurniturePriceLists.Include(s => s.MovingFurniturePriceListItem).ThenInclude(s => s.FurnitureType)
                         .Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(term) || s.Code.ToString().Contains(term) || s.Notes.Contains(term)))
                        .OrderByDescending(s => s.CreatedDate)
                        .Take(20).AsNoTracking();
                if (ids != null)                {
                    
                    var result = db.MovingFurniturePriceLists.Include(s => s.MovingFurniturePriceListItem).ThenInclude(s => s.FurnitureType)
                  .Where(s => s.ClientId == clientId && ids.Contains(s.MovingFurniturePriceListId)).AsNoTracking();
                    query = query.Union(result);
                }


                // Each list is projected together with its items and each item's furniture type id
                // and name. This is the shape the caller receives.
                var items = await query
                    .Select(s => new
                    {
                        s.MovingFurniturePriceListId,
                        s.Code,
                        s.Notes,
                        Items = s.MovingFurniturePriceListItem.Select(m => new
                        {
                            m.Code,
                            m.Floor,
                            m.FloorTo,
                            m.MovingType,
                            m.ItemPrice,
                            FurnitureType = new { m.FurnitureTypeId, m.FurnitureType.Name }
                        })

                    }).ToListAsync();
                return items.Distinct();
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }
    }
}
