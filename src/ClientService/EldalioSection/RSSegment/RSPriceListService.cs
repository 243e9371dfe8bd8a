/*
 * Reads, searches and edits client-scoped price lists and their item rows, and every query filters
 * on clientId. GetById fetches the header and then its items in a second query. Insert, Edit and
 * Delete change both inside one database transaction, and they log and return null or false on any
 * exception. Searching runs over the SV_RSPriceLists view, either by one free-text term with
 * optional forced ids or by paged field filters. Insert and Edit finish through GetById, so
 * callers get the saved state re-read from the database.
 */
using AutoMapper;
using ClientModel.EldalioSection.RSSegment.PriceList;
using ClientModel.EldalioSection.RSSegment.SqlView;
using Core.Model;
using DevExpress.XtraReports.UI;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.RSSegment.RSSettings;
using Model.EldalioSection.RSSegment.SqlView;
using Mongo;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.RSSegment
{
    public class RSPriceListService : BaseBusinessService<RSPriceList, RSPriceListViewModel>, IRSPriceListService
    {
        public RSPriceListService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) :
            base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// Always throws, so an unfiltered list of a client's price lists cannot be fetched through
        /// this method.
        /// </summary>
        public override Task<List<RSPriceListViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Returns null when no header matches this client and id, and also when a query fails; a
        /// header owned by another client is treated as absent.
        /// </summary>
        public async override Task<RSPriceListViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var q = await db.RSPriceLists
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSPriceListId == id);

                if (q == null)
                {
                    return null;
                }

                var model = Mapper.Map<RSPriceListViewModel>(q);
                 
                // Items are read in a second, untracked query on the same list and client and
                // placed into the model's RSPriceListItem collection.
                var items = await db.RSPriceListItems.Where(s => s.RSPriceListId == id && s.ClientId == clientId)
                    .AsNoTracking()
                    .ToListAsync();

                 
                model.RSPriceListItem = Mapper.Map<List<RSPriceListItemViewModel>>(items);
                
                return model;

            }
            catch (Exception ex)
            {
                await LogError(ex, $"RSPriceList/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Returns at most 20 term matches plus every row whose id is in includeIds, or null after
        /// logging if anything throws.
        /// </summary>
        public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
        {
            try
            {

                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // includeIds is a comma list such as "3,7", which gives ids 3 and 7; a blank
                    // entry or a non-number makes int.Parse throw, which ends in the catch with a
                    // null result.
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }

                // With a null or empty term every term condition passes, so the first 20 of the
                // client's rows by SearchNotes come back. Only SearchNotes is compared with the
                // ShadowText form of the term.
                term = term?.ToLower();
                string shadowTerm = await ShadowText(term);
                List<SV_RSPriceList> include = new List<SV_RSPriceList>();
                var list = await db.SV_RSPriceLists
                    .Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(term)
                    || s.SupplierCode.ToString().Contains(term)
                    || s.SupplierCompanyName.Contains(term)
                    || s.SupplierName.Contains(term)
                    || s.Position.Contains(term)
                     || s.Code.ToString().Contains(term)
                    || s.Notes.Contains(term)
                    || s.SearchNotes.Contains(shadowTerm)))
                    .OrderBy(s => s.SearchNotes)
                    .Take(20)
                    .AsNoTracking()
                    .ToListAsync();

                // Included rows are loaded without the 20-row limit and regardless of the term.
                if (ids != null)
                {
                    include = await db.SV_RSPriceLists
                       .Where(s => s.ClientId == clientId && (ids.Contains(s.RSPriceListId)))
                       .AsNoTracking()
                       .ToListAsync();
                }


                // Included rows come first, and DistinctBy keeps the first copy of each
                // RSPriceListId. With ids 3,7 and 20 matches that contain 7, the result has 21
                // rows, with 7 in its included position.
                return Mapper.Map<List<SV_RSPriceListViewModel>>(include.Concat(list).DistinctBy(s => s.RSPriceListId));
            }
            catch (Exception ex)
            {
                await LogError(ex, $"RSPriceList/SearchByTrem", clientId, clientUserId, term);
                return null;
            }

        }

        /// <summary>
        /// Filters combine with AND, and each null or empty filter is skipped; Total counts every
        /// match before paging, while Data holds only the requested page.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(RSPriceListSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Notes on the caller's model is overwritten with its ShadowText form before it is
                // matched against SearchNotes.
                model.Notes = await ShadowText(model.Notes);


                var query = db.SV_RSPriceLists.Where(s => s.ClientId == clientId 
                && (string.IsNullOrEmpty(model.Notes) || s.SearchNotes.Contains(model.Notes) )
                && (model.Code == null || s.Code == model.Code )
                && (model.SupplierCompanyId == null || s.SupplierCompanyId == model.SupplierCompanyId )
                && (model.SupplierId == null || s.SupplierId == model.SupplierId ))
                .AsNoTracking();

                SearchResponseViewModel res = new SearchResponseViewModel();
                res.Total = await query.CountAsync();
                // With Skip 20 and Take 10 this returns matches 21 to 30, in whatever order the
                // database yields, since no OrderBy is applied.
                res.Data = Mapper.Map<List<SV_RSPriceListViewModel>>(await query.Skip(model.Skip)
                    .Take(model.Take)
                    .AsNoTracking()
                    .ToListAsync());

                return res;

            }
            catch (Exception ex)
            {
                await LogError(ex, $"RSPriceList/Search", clientId, clientUserId, model);
                return null;
            }
        }


        /// <summary>
        /// Builds the header and all items as one graph and writes them in one save inside a
        /// transaction; on failure it rolls back, logs and returns null.
        /// </summary>
        public async override Task<RSPriceListViewModel> Insert(RSPriceListViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {

                var supplierList = Mapper.Map<RSPriceList>(model);  
                supplierList = await Set4C<RSPriceList>(supplierList, clientId, clientUserId); 

                supplierList.RSPriceListItem = new List<RSPriceListItem>();
                // One code is fetched for the whole batch and counted up locally: if NextCode
                // gives 15, three items get codes 15, 16 and 17.
                int nxt = await NextCode<RSPriceListItem>(clientId);
                if (model.RSPriceListItem != null && model.RSPriceListItem.Count > 0)
                {
                    foreach (var item in model.RSPriceListItem)
                    {
                        var single = Mapper.Map<RSPriceListItem>(item);
                        single = await Set4C<RSPriceListItem>(single, clientId, clientUserId);
                        single.Code = nxt++;
                        supplierList.RSPriceListItem.Add(single);
                    }
                }

                await db.RSPriceLists.AddAsync(supplierList);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Called after commit so the returned model carries the RSPriceListId filled in by
                // the save, together with the stored items.
                return await GetById(supplierList.RSPriceListId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"RSPriceList/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        } 

        /// <summary>
        /// Updates the header through base.Edit, upserts each listed item, removes items named in
        /// RSPriceListItem_Delete and commits once; returns null for a missing id, a list not found
        /// for the client, or any failure.
        /// </summary>
        public async override Task<RSPriceListViewModel> Edit(RSPriceListViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                if(!model.RSPriceListId.HasValue)
                {
                    return null;
                }

                if (await GetById(model.RSPriceListId.Value, clientId) == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                } 

                // The two item collections are added to skipedProperty before base.Edit runs, and
                // the loops below handle the items instead.
                skipedProperty.AddRange(new List<string>() 
                { "RSPriceListItem", "RSPriceListItem_Delete" });

                var supplierList = await base.Edit(model, clientId, clientUserId);

                if (supplierList == null || !supplierList.RSPriceListId.HasValue)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                } 

                if (model.RSPriceListItem != null && model.RSPriceListItem.Count > 0)
                {
                    foreach (var item in model.RSPriceListItem)
                    {
                        // An item is matched only within this client and this list, so an id from
                        // another list, or a new item with no stored id, falls through to the
                        // insert branch.
                        var single = await db.RSPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSPriceListId == supplierList.RSPriceListId && s.RSPriceListItemId == item.RSPriceListItemId);
                        if (single == null)
                        {
                            single = Mapper.Map<RSPriceListItem>(item);
                            single = await Set4C<RSPriceListItem>(single, clientId, clientUserId);
                            single.RSPriceListId = supplierList.RSPriceListId.Value; 
                            single.Code = await NextCode<RSPriceListItem>(clientId);
                            db.RSPriceListItems.Add(single);
                            
                        }
                        else
                        {
                            // Only these four fields are copied onto an existing item; other item
                            // fields sent by the caller are not applied.
                            single.Price = item.Price; 
                            single.RSUnitId = item.RSUnitId;
                            single.RSMotorTypeId = item.RSMotorTypeId;
                            single.RSRemoteTypeId = item.RSRemoteTypeId;
                            single = Set2M<RSPriceListItem>(single, clientUserId);
                            
                        }
                        // Saving inside the loop writes each item before the next one is looked up
                        // and before the next NextCode call.
                        await db.SaveChangesAsync();

                    }
                }

                // Delete ids are checked against this client and list, and ids that match nothing
                // are skipped without error.
                if (model.RSPriceListItem_Delete != null && model.RSPriceListItem_Delete.Count > 0)
                {
                    foreach (var item in model.RSPriceListItem_Delete)
                    {
                        var single = await db.RSPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSPriceListId == supplierList.RSPriceListId && s.RSPriceListItemId == item);
                        if (single != null)
                        {
                            db.RSPriceListItems.Remove(single);
                        }

                    }
                }
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return await GetById(supplierList.RSPriceListId.Value, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"RSPriceList/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }

        /// <summary>
        /// Returns false when the list is not found for the client or when a step fails. Otherwise
        /// it removes the items and the header in one save and returns true.
        /// </summary>
        public async override Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                if (await GetById(id, clientId) == null)
                {
                    return false;
                }

                // The items and then the header are marked for removal, and both are written by
                // the same SaveChangesAsync inside the transaction.
                var items = await db.RSPriceListItems.Where(s => s.ClientId == clientId && s.RSPriceListId == id).ToListAsync();
                db.RSPriceListItems.RemoveRange(items); 

                var single = await db.RSPriceLists.FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSPriceListId == id);

                if (single != null)
                {
                    db.RSPriceLists.Remove(single);
                }

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"RSPriceList/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                if (transaction != null) transaction.Dispose();
            }
        }
    }
}
