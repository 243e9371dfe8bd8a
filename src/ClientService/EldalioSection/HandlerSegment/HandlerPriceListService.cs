/*
 * Manages handler price lists for one client at a time. Each list is stored with two child
 * collections, plain price items and product price items, and every query is filtered by ClientId.
 * GetById builds the view model from the parent row plus both child tables, and Insert and Edit
 * both finish by calling it to return what was stored. Insert, Edit and Delete each run inside
 * their own database transaction and commit only after their last SaveChangesAsync. SearchByTrem
 * returns a short lookup list for a term, while Search returns one page of results with a total
 * count. Apart from GetAll, which always throws, failures are logged through LogError and returned
 * as null or false.
 */
using ClientModel.EldalioSection.HandlerSegment.PriceList;
using ClientModel.EldalioSection.HandlerSegment.SqlView;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.EldalioSection.HandlerSegment;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.HandlerSegment.SqlView;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Mongo;

namespace ClientService.EldalioSection.HandlerSegment
{
   
    public class HandlerPriceListService : BaseBusinessService<HandlerPriceList, HandlerPriceListViewModel>, IHandlerPriceListService
    {
        public HandlerPriceListService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// Every call throws, so callers must list price lists through Search or SearchByTrem.
        /// </summary>
        public override Task<List<HandlerPriceListViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        public override async Task<HandlerPriceListViewModel> GetById(int id, int clientId,string clientUserId)
        {
            try
            {
                // Matching on ClientId as well as the id means another client's list reads as not
                // found and gives null.
                var data = await db.HandlerPriceLists.FirstOrDefaultAsync(s => s.ClientId == clientId && s.HandlerPriceListId == id);
                if (data == null)
                {
                    return null;
                }

                var model = Mapper.Map<HandlerPriceListViewModel>(data);
                // Child rows are read with AsNoTracking and matched to the list by
                // HandlerPriceListId and ClientId.
                var handlerPriceListItems = await db.HandlerPriceListItems.Where(s => s.HandlerPriceListId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                model.HandlerPriceListItem = Mapper.Map<List<HandlerPriceListItemViewModel>>(handlerPriceListItems);

                var handlerProductPriceListItems = await db.HandlerProductPriceListItems.Where(s => s.HandlerPriceListId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                model.HandlerProductPriceListItem = Mapper.Map<List<HandlerProductPriceListItemViewModel>>(handlerProductPriceListItems);
                return model;
            }
            catch (Exception ex)
            {
                // Any exception is logged with the requested id and reported as null, the same
                // result as a missing row.
                await LogError(ex, "HandlerPriceList/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Returns up to 20 lists matching the term, preceded by any lists of this client whose ids
        /// are forced in through includeIds.
        /// </summary>
        public async Task<object> SearchByTrem(string term, string includeIds, int clientId,string clientUserId)
        {
            try
            {
                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // includeIds is a comma-separated id string, so "3,7" becomes [3, 7]. A
                    // non-numeric entry makes int.Parse throw, which is caught below and returns
                    // null.
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }
                // The term is lower-cased. SearchNotes is matched against the ShadowText form of
                // the term, and the other columns are matched against the term itself.
                term = term?.ToLower();
                var shadowTerm = await ShadowText(term);
                List<SV_HandlerPriceList> include = new List<SV_HandlerPriceList>();
                // With a null or empty term the filter keeps every row of the client, so the first
                // 20 by SearchNotes are returned.
                var list = await
                    db.SV_HandlerPriceLists
                    .Where(s => s.ClientId == clientId
                    && (string.IsNullOrEmpty(term)
                    || s.SupplierCode.ToString().Contains(term)
                    || s.SupplierCompanyName.Contains(term)
                    || s.SupplierName.Contains(term)
                    || s.Position.Contains(term)
                    || s.Code.ToString().Contains(term)
                    || s.Notes.Contains(term)
                    || s.SearchNotes.Contains(shadowTerm)
                    ))
                    .OrderBy(s => s.SearchNotes)
                    .Take(20).AsNoTracking().ToListAsync();
                if (ids != null)
                {
                    include = await db.SV_HandlerPriceLists.Where(s => s.ClientId == clientId && ids.Contains(s.HandlerPriceListId)).AsNoTracking().ToListAsync();
                }
                // Forced rows come first and DistinctBy keeps the first occurrence, so a list that
                // is both included and found appears once, at the front. For example, include [7]
                // plus search [4, 7, 9] gives 7, 4, 9. The result can therefore hold more than 20
                // rows.
                return Mapper.Map<List<SV_HandlerPriceListViewModel>>(include.Concat(list).DistinctBy(s => s.HandlerPriceListId));
            }
            catch (Exception ex)
            {
                await LogError(ex, "RSPriceList/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }

        public override async Task<HandlerPriceListViewModel> Insert(HandlerPriceListViewModel model, int clientId, string clientUserId)
        {
            // The transaction spans the parent insert and both child inserts, so they are
            // committed together or not at all.
            var transaction = db.Database.BeginTransaction();
            try
            {
                var supplierList = Mapper.Map<HandlerPriceList>(model);
                supplierList = await Set4C(supplierList, clientId, clientUserId);
                // Any child lists produced by the mapping are replaced, so only the items built in
                // the loops below are stored.
                supplierList.HandlerPriceListItem = new List<HandlerPriceListItem>();
                supplierList.HandlerProductPriceListItem = new List<HandlerProductPriceListItem>();


                var i = 0;  
                // Codes are allocated as a block: NextCode is read once and each item takes that
                // code plus its position. A start of 50 with three items gives 50, 51 and 52.
                var code = await NextCode<HandlerPriceListItem>(clientId);
                if (model.HandlerPriceListItem != null && model.HandlerPriceListItem.Count > 0)
                {
                    foreach (var item in model.HandlerPriceListItem)
                    {
                        var data = Mapper.Map<HandlerPriceListItem>(item);
                        data.ClientId = clientId;
                        // The parent is not saved yet, so this id may not be final. Linking the
                        // HandlerPriceList navigation lets EF Core fill in the real key when the
                        // graph is saved.
                        data.HandlerPriceListId = supplierList.HandlerPriceListId;
                        data.CreatedDate = DateTime.UtcNow;
                        data.CreatedId = clientUserId;
                        data.Code = code + i;
                        data.HandlerPriceList = supplierList;
                        supplierList.HandlerPriceListItem.Add(data);
                        i++;
                    }
                }

                // The counter restarts and a separate starting code is fetched for product items,
                // because they are numbered by their own entity type.
                i = 0;
                code = await NextCode<HandlerProductPriceListItem>(clientId);
                if (model.HandlerProductPriceListItem != null && model.HandlerProductPriceListItem.Count > 0)
                {
                    foreach (var item in model.HandlerProductPriceListItem)
                    {
                        var data = Mapper.Map<HandlerProductPriceListItem>(item);
                        data.ClientId = clientId;
                        data.HandlerPriceListId = supplierList.HandlerPriceListId;
                        data.CreatedDate = DateTime.UtcNow;
                        data.CreatedId = clientUserId;
                        data.Code = code + i;
                        data.HandlerPriceList = supplierList;
                        supplierList.HandlerProductPriceListItem.Add(data);
                        i++;
                    }
                }

                // Adding the parent adds the whole graph, so one SaveChangesAsync writes the list
                // and both child collections.
                await db.HandlerPriceLists.AddAsync(supplierList);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Reloads through GetById so the caller receives the stored state, including
                // generated ids.
                return await GetById(supplierList.HandlerPriceListId, clientId,clientUserId);
            }
            catch (Exception ex)
            {
                // On any failure the whole insert is rolled back, the error is logged with the
                // incoming model, and null is returned.
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "HandlerPriceList/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        public override async Task<HandlerPriceListViewModel> Edit(HandlerPriceListViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                // A model without an id cannot be edited. The uncommitted transaction is discarded
                // when it is disposed in finally.
                if (!model.HandlerPriceListId.HasValue)
                {
                    return null;
                }

                // Existence is checked within the client first, so an id that belongs to another
                // client is rejected with null.
                if (await GetById(model.HandlerPriceListId.Value, clientId) == null)
                {
                    return null;
                }

                // The child collections and their delete lists are named in skipedProperty before
                // base.Edit runs, and they are handled item by item below.
                skipedProperty.AddRange(new List<string>() { nameof(HandlerPriceListViewModel.HandlerPriceListItem), nameof(HandlerPriceListViewModel.HandlerPriceListItem_Delete),
                    nameof(HandlerPriceListViewModel.HandlerProductPriceListItem), nameof(HandlerPriceListViewModel.HandlerProductPriceListItem_Delete)});
                var supplierList = await base.Edit(model, clientId, clientUserId);
                if (supplierList == null
                    || !supplierList.HandlerPriceListId.HasValue)
                {
                    // If the base update fails, nothing from this call is committed.
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                if (model.HandlerPriceListItem != null && model.HandlerPriceListItem.Count > 0)
                {
                    foreach (var item in model.HandlerPriceListItem)
                    {
                        // Each incoming item is looked up by its id within this list and client.
                        // When there is no match, the item is inserted as a new row.
                        var data = await db.HandlerPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId
                         && s.HandlerPriceListId == supplierList.HandlerPriceListId && s.HandlerPriceListItemId == item.HandlerPriceListItemId);
                        if (data == null)
                        {
                            data = Mapper.Map<HandlerPriceListItem>(item);
                            data.ClientId = clientId;
                            data.HandlerPriceListId = supplierList.HandlerPriceListId.Value;
                            // Unlike Insert, each new row gets its own NextCode call and is saved
                            // at once, before the next item's code is requested.
                            data.Code = await NextCode<HandlerPriceListItem>(clientId);
                            data.CreatedId = clientUserId;
                            data.CreatedDate = DateTime.UtcNow;
                            db.HandlerPriceListItems.Add(data);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // For an existing price item only Price is copied from the model, and
                            // Set2M is applied before saving.
                            data.Price = item.Price;
                            data = Set2M(data, clientUserId);
                            await db.SaveChangesAsync();
                        }

                    }
                }

                // Delete lists hold child ids. Ids not found for this list and client are ignored.
                // Removals are only marked here and are written by the final SaveChangesAsync.
                if (model.HandlerPriceListItem_Delete != null && model.HandlerPriceListItem_Delete.Count > 0)
                {
                    foreach (var item in model.HandlerPriceListItem_Delete)
                    {
                        var data = await db.HandlerPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.HandlerPriceListId == supplierList.HandlerPriceListId && s.HandlerPriceListItemId == item);
                        if (data != null)
                        {
                            db.HandlerPriceListItems.Remove(data);
                        }
                    }
                }


                if (model.HandlerProductPriceListItem != null && model.HandlerProductPriceListItem.Count > 0)
                {
                    foreach (var item in model.HandlerProductPriceListItem)
                    {
                        var data = await db.HandlerProductPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.HandlerPriceListId == supplierList.HandlerPriceListId
                        && s.HandlerProductPriceListItemId == item.HandlerProductPriceListItemId);
                        if (data == null)
                        {
                            data = Mapper.Map<HandlerProductPriceListItem>(item);
                            data.ClientId = clientId;
                            data.HandlerPriceListId = supplierList.HandlerPriceListId.Value;
                            data.Code = await NextCode<HandlerProductPriceListItem>(clientId);
                            data.CreatedId = clientUserId;
                            data.CreatedDate = DateTime.UtcNow;
                            db.HandlerProductPriceListItems.Add(data);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Existing product items take Price and ProductId from the model, and
                            // their modified fields are stamped directly.
                            data.Price = item.Price;
                            data.ProductId = item.ProductId;
                            data.ModifiedId = clientUserId;
                            data.ModifiedDate = DateTime.UtcNow;
                            await db.SaveChangesAsync();
                        }
                    }
                }

                if (model.HandlerProductPriceListItem_Delete != null && model.HandlerProductPriceListItem_Delete.Count > 0)
                {
                    foreach (var item in model.HandlerProductPriceListItem_Delete)
                    {
                        var data = await db.HandlerProductPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.HandlerPriceListId == supplierList.HandlerPriceListId
                        && s.HandlerProductPriceListItemId == item);
                        if (data != null)
                        {
                            db.HandlerProductPriceListItems.Remove(data);
                        }
                    }
                }
        
                // Writes the pending removals. The upserts above were already saved inside the
                // open transaction, so the commit makes all changes permanent together.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return await GetById(supplierList.HandlerPriceListId.Value, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // Rolling back undoes the parent update and any child rows already saved during
                // this call.
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "HandlerPriceList/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Deletes a list with its children. Returns false when the list is missing for this client
        /// or on any error.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var data = await GetById(id, clientId);
                if (data == null)
                {
                    return false;
                }

                // Both child sets are marked for removal along with the parent, and all of them
                // are written in one SaveChangesAsync inside the transaction.
                var handlerPriceListItems = await db.HandlerPriceListItems.Where(s => s.ClientId == clientId
                && s.HandlerPriceListId == id).ToListAsync();
                db.HandlerPriceListItems.RemoveRange(handlerPriceListItems);

                var details = await db.HandlerProductPriceListItems.Where(s => s.ClientId == clientId
                && s.HandlerPriceListId == id).ToListAsync();
                db.HandlerProductPriceListItems.RemoveRange(details);

                db.HandlerPriceLists.Remove(data);

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "HandlerPriceList/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Runs a paged search. Notes is converted by ShadowText and matched against SearchNotes,
        /// and each of the other filters applies only when its value is set.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(HandlerPriceListSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                model.Notes = await ShadowText(model.Notes);

                var query = db.SV_HandlerPriceLists.Where(s => s.ClientId == clientId
                && (string.IsNullOrEmpty(model.Notes) || s.SearchNotes.Contains(model.Notes))
                && (model.Code == null || s.Code == model.Code)
                && (model.SupplierCompanyId == null || s.SupplierCompanyId == model.SupplierCompanyId)
                && (model.SupplierId == null || s.SupplierId == model.SupplierId)
                ).AsNoTracking();
                var result = new SearchResponseViewModel();
                // Total counts every matching row before paging, while Data holds only the page
                // chosen by Skip and Take. For example, 45 matches with Skip 40 and Take 20 give
                // Total 45 and 5 rows.
                result.Total = await query.CountAsync();
                result.Data = Mapper.Map<List<SV_HandlerPriceListViewModel>>(await query.Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync());
                return result;

            }
            catch (Exception ex)
            {
                // Errors are logged with the search model and returned as null.
                await LogError(ex, "HandlerPriceList/Search", clientId, clientUserId, model);
                return null;
            }
        }
    }

}
