/*
 * Manages UPVC price lists per client: each header in UPVCPriceLists owns rows in
 * UPVCPriceListItems, and every query here filters by clientId. Insert, Edit and Delete each run
 * inside a database transaction. On success Insert and Edit reload the saved list through GetById,
 * so callers get the header with its items as view models. Search pages the SV_UPVCPriceList view,
 * and SearchByTrem returns up to 20 term matches plus any explicitly requested ids. Errors are
 * logged through LogError and returned as null or false rather than thrown.
 */
using AutoMapper;
using ClientModel.EldalioSection.UPVCSegment.PriceList;
using ClientModel.EldalioSection.UPVCSegment.SqlView;
using Core;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.UPVCSegment.PriceList;
using Model.EldalioSection.UPVCSegment.SqlView;
using Mongo;
using MongoDB.Driver;
using System.Linq.Expressions;

namespace ClientService.EldalioSection.UPVCSegment
{
    public class UPVCPriceListService : BaseBusinessService<UPVCPriceList, UPVCPriceListViewModel>, IUPVCPriceListService
    {
        public UPVCPriceListService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }



        #region Common 

        /// <summary>
        /// Always throws, so lists are read one at a time through GetById or in pages through
        /// Search.
        /// </summary>
        public override Task<List<UPVCPriceListViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Null means either that no list with this id belongs to the client or that an error was
        /// logged; callers cannot tell the two apart.
        /// </summary>
        public override async Task<UPVCPriceListViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var q = await db.UPVCPriceLists.FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCPriceListId == id);

                if (q == null)
                    return null;

                var map = Mapper.Map<UPVCPriceListViewModel>(q);


                // Items are loaded in a separate no-tracking query and mapped onto the view
                // model's UPVCPriceListItem collection, so the result carries the header and all
                // its items.
                var items = await db.UPVCPriceListItems
                                                  .AsNoTracking()
                                                 .Where(s => s.UPVCPriceListId == id && s.ClientId == clientId)
                                                 .ToListAsync();

                map.UPVCPriceListItem = Mapper.Map<List<UPVCPriceListItemViewModel>>(items);
                return map;

            }
            catch (Exception ex)
            {
                await LogError(ex, "UPVCPriceList/GetById", clientId, clientUserId, id);
                return null;
            }


        }


        /// <summary>
        /// Builds the header and all its items in memory and saves them with one SaveChangesAsync,
        /// so either the whole list is stored or the transaction is rolled back and null is
        /// returned.
        /// </summary>
        public override async Task<UPVCPriceListViewModel> Insert(UPVCPriceListViewModel model, int clientId, string clientUserId)
        {

            var transaction = db.Database.BeginTransaction();
            try
            {
                var supplierList = Mapper.Map<UPVCPriceList>(model);
                supplierList = await Set4C(supplierList, clientId, clientUserId);
                supplierList.UPVCPriceListItem = new List<UPVCPriceListItem>();
                int i = 0;
                // NextCode is called once, and the items are numbered from it in submission order:
                // if it returns 50 for three items, their codes are 50, 51 and 52.
                var nextCode = await NextCode<UPVCPriceListItem>(clientId);
                // With a null or empty item list the loop is skipped and the header is saved with
                // no items.
                if (model.UPVCPriceListItem != null && model.UPVCPriceListItem.Count > 0)
                    foreach (var item in model.UPVCPriceListItem)
                    {
                        var newItem = Mapper.Map<UPVCPriceListItem>(item);
                        newItem.ClientId = clientId;
                        newItem.UPVCPriceListId = supplierList.UPVCPriceListId;
                        newItem.CreatedDate = DateTime.UtcNow;
                        newItem.CreatedId = clientUserId;
                        newItem.Code = nextCode + i;
                        // Linking the item to its header through the navigation property lets EF
                        // Core set the item's foreign key on save, even if the header's key is not
                        // yet assigned at this point.
                        newItem.UPVCPriceList = supplierList;
                        supplierList.UPVCPriceListItem.Add(newItem);
                        i++;
                    }
                await db.UPVCPriceLists.AddAsync(supplierList);

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // Re-reading through GetById after the commit returns the stored state with its
                // items mapped as in GetById.
                return await GetById(supplierList.UPVCPriceListId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "UPVCPriceList/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }

        }


        /// <summary>
        /// Requires UPVCPriceListId. Updates the header, upserts each submitted item, removes the
        /// ids listed in UPVCPriceListItem_Delete, and commits only if every step succeeds.
        /// </summary>
        public override async Task<UPVCPriceListViewModel> Edit(UPVCPriceListViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                if (!model.UPVCPriceListId.HasValue)
                    return null;

                var check = await GetById(model.UPVCPriceListId.Value, clientId);
                if (check == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                // Both item collections are handled by the loops below; their property names are
                // added to skipedProperty before base.Edit runs.
                skipedProperty.AddRange(new List<string>() { "UPVCPriceListItem", "UPVCPriceListItem_Delete" });

                var supplierList = await base.Edit(model, clientId, clientUserId);
                if (supplierList == null || !supplierList.UPVCPriceListId.HasValue)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                if (model.UPVCPriceListItem != null && model.UPVCPriceListItem.Count > 0)
                    foreach (var item in model.UPVCPriceListItem)
                    {
                        // An item counts as existing only if it matches the client, this list and
                        // its UPVCPriceListItemId; anything else, including an item from another
                        // list, is inserted as a new row.
                        var newItem = await db.UPVCPriceListItems.FirstOrDefaultAsync(s =>
                                                                                  s.ClientId == clientId
                                                                                  && s.UPVCPriceListId == supplierList.UPVCPriceListId
                                                                                  && s.UPVCPriceListItemId == item.UPVCPriceListItemId);
                        if (newItem == null)
                        {
                            newItem = Mapper.Map<UPVCPriceListItem>(item);
                            newItem.ClientId = clientId;
                            newItem.UPVCPriceListId = supplierList.UPVCPriceListId.Value;
                            // New items added during an edit each get their own NextCode call and
                            // are saved straight away, inside the still-open transaction.
                            newItem.Code = await NextCode<UPVCPriceListItem>(clientId);
                            newItem.CreatedId = clientUserId;
                            newItem.CreatedDate = DateTime.UtcNow;
                            db.UPVCPriceListItems.Add(newItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Only the product, unit, colour and price are copied onto an existing
                            // item; its other columns keep their stored values.
                            newItem.ProductId = item.ProductId;
                            newItem.ProductUnitId = item.ProductUnitId;
                            newItem.UPVCUnitColorId = item.UPVCUnitColorId;
                            newItem.Price = item.Price;
                            newItem = Set2M(newItem, clientUserId);
                            await db.SaveChangesAsync();
                        }

                        // Each product referenced by a submitted item is marked IsLock; the change
                        // is written by the next SaveChangesAsync, which for the last item is the
                        // one after the delete loop.
                        var product = await db.Products.FirstOrDefaultAsync(s => s.ProductId == item.ProductId);
                        if (product != null)
                        {
                            product.IsLock = true;
                        }


                    }

                // Deletions run after the upserts, so an id that appears in both lists is updated
                // first and then removed. Ids that do not belong to this client and list are
                // ignored.
                if (model.UPVCPriceListItem_Delete != null && model.UPVCPriceListItem_Delete.Count > 0)
                    foreach (var item in model.UPVCPriceListItem_Delete)
                    {
                        var priceListItem = await db.UPVCPriceListItems.FirstOrDefaultAsync(s =>
                                                                                   s.ClientId == clientId
                                                                                   && s.UPVCPriceListId == supplierList.UPVCPriceListId
                                                                                   && s.UPVCPriceListItemId == item);
                        if (priceListItem != null)
                        {
                            db.UPVCPriceListItems.Remove(priceListItem);
                        }
                    }




                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return await GetById(supplierList.UPVCPriceListId.Value, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "UPVCPriceList/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }

        }

        /// <summary>
        /// Returns false both when the list does not exist for the client and when an error is
        /// logged. Items and header are removed in one SaveChangesAsync, so a failure leaves both
        /// in place.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var data = await GetById(id, clientId);
                if (data == null)
                    return false;


                var dataItems = await db.UPVCPriceListItems.Where(s => s.ClientId == clientId && s.UPVCPriceListId == id).ToListAsync();

                db.UPVCPriceListItems.RemoveRange(dataItems);
                db.UPVCPriceLists.Remove(data);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "UPVCPriceList/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                transaction?.Dispose();
            }

        }





        #endregion



        public async Task<SearchResponseViewModel> Search(UPVCPriceListSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Notes are passed through ShadowText before comparing, and matched against the
                // view's SearchNotes column rather than its raw notes.
                model.Notes = await ShadowText(model.Notes);
                // Each null or empty filter is skipped, so a model with no filters set returns
                // every list for the client.
                var query = db.SV_UPVCPriceList
                    .AsNoTracking()
                    .Where(s =>
                        s.ClientId == clientId
                        && (string.IsNullOrEmpty(model.Notes) || s.SearchNotes.Contains(model.Notes))
                        && (model.Code == null || s.Code == model.Code)
                        && (model.SupplierCompanyId == null || s.SupplierCompanyId == model.SupplierCompanyId)
                        && (model.SupplierId == null || s.SupplierId == model.SupplierId)
                    );

                var data = new SearchResponseViewModel();
                // Total counts all matches before paging; with 45 matches, Skip 20 and Take 10,
                // Total is 45 and Data holds matches 21 to 30.
                data.Total = await query.CountAsync();
                data.Data = Mapper.Map<List<SV_UPVCPriceListViewModel>>(await query.Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync());

                return data;
            }
            catch (Exception ex)
            {
                await LogError(ex, "UPVCPriceList/Search", clientId, clientUserId, model);
                return null;
            }
        }


        /// <summary>
        /// Returns mapped view rows, or null after logging an error.
        /// </summary>
        public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
        {
            try
            {

                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // includeIds is a comma-separated list such as "3,7", giving [3, 7]. A
                    // non-numeric entry makes int.Parse throw, so the whole call returns null.
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }
                // The term is lowercased before matching, and its ShadowText form is compared
                // against SearchNotes while the raw term is compared against the other columns.
                term = term?.ToLower();

                var shadowTerm = await ShadowText(term);

                var include = new List<SV_UPVCPriceList>();


                // A null or empty term disables text matching, returning the first 20 lists for
                // the client ordered by SearchNotes.
                var list = await db.SV_UPVCPriceList
                                .AsNoTracking()
                                .Where(s =>
                                                s.ClientId == clientId
                                                && (
                                                string.IsNullOrEmpty(term)
                                                || s.SupplierCode.ToString().Contains(term)
                                                || s.SupplierCompanyName.Contains(term)
                                                || s.SupplierName.Contains(term)
                                                || s.Position.Contains(term)
                                                || s.Code.ToString().Contains(term)
                                                || s.Notes.Contains(term)
                                                || s.SearchNotes.Contains(shadowTerm)
                                                )

                                        )
                                .OrderBy(s => s.SearchNotes)
                                .Take(20)
                                .ToListAsync();


                // Requested ids are fetched regardless of the term and are not limited to 20.
                if (ids != null)
                    include = await db.SV_UPVCPriceList
                                        .Where(s => s.ClientId == clientId && ids.Contains(s.UPVCPriceListId))
                                        .AsNoTracking()
                                        .ToListAsync();

                // Included rows come first and DistinctBy keeps the first occurrence of each id:
                // with ids [3] and term matches 3 and 5, the result is 3 from the include query,
                // then 5.
                return Mapper.Map<List<SV_UPVCPriceListViewModel>>(include.Concat(list).DistinctBy(s => s.UPVCPriceListId));

            }
            catch (Exception ex)
            {
                await LogError(ex, "UPVCPriceList/SearchByTrem", clientId, clientUserId, term);
                return null;
            }

        }


    }
}
