/*
 * Stores and edits supplier price lists for a client, each list holding two child collections:
 * prices by glass dimensions and prices by product. Reads load the header and then both child
 * sets. Insert, Edit and Delete each run inside a database transaction opened at the start and
 * either committed or rolled back in the catch, and Insert and Edit finish by re-reading the saved
 * list through GetById. Search and SearchByTrem read the SV_SecuritPriceLists view instead of the
 * tables, with every query filtered by clientId.
 */
using AutoMapper;
using ClientModel.EldalioSection.SecuritSegment.PriceList;
using ClientModel.EldalioSection.SecuritSegment.SqlView;
using ClientService.EldalioSection.SecuritSegment;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.EldalioSection.SecuritSegment.PriceList;
using Model.EldalioSection.SecuritSegment.SqlView;
using MongoDB.Driver;
using Mongo;

namespace ClientService.EldalioSection.SecuritSegment
{
    public class SecuritPriceListService : BaseBusinessService<SecuritPriceList, SecuritPriceListViewModel>, ISecuritPriceListService
    {

        public SecuritPriceListService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }

        /// <summary>
        /// Always throws, so this service never returns an unfiltered list; callers list price
        /// lists through Search or SearchByTrem, which page or cap their results.
        /// </summary>
        public override Task<List<SecuritPriceListViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Builds the view model in three queries (the header, then the dimension items, then the
        /// product items), each restricted to the same id and clientId so one client cannot read
        /// another's list.
        /// </summary>
        public override async Task<SecuritPriceListViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // -||- لیست قیمت -||-
                var data = await this.db.SecuritPriceLists.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritPriceListId == id);
                // A missing header ends the method before either child query runs, so callers get
                // null rather than a model with empty item lists.
                if (data == null) /* مدل پیدا نشد */ return null;
                var model = this.Mapper.Map<SecuritPriceListViewModel>(data);

                // -||- آیتم های قیمت به تفکیک طول و عرض شیشه  -||-
                var items = await this.db.SecuritPriceListItems.Where(s => s.SecuritPriceListId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                model.SecuritPriceListItem = this.Mapper.Map<List<SecuritPriceListItemViewModel>>(items);

                // -||- آیتم های قیمت به تفکیک محصول -||-
                var productPriceItems = await this.db.SecuritProductPriceListItems.Where(s => s.SecuritPriceListId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                model.SecuritProductPriceListItem = this.Mapper.Map<List<SecuritProductPriceListItemViewModel>>(productPriceItems);

                return model;
            }
            catch (Exception error)
            {
                // Any failure in the three queries is logged with the requested id and reported as
                // null, the same result as not found, so callers cannot tell the two apart.
                await this.LogError(error, "SecuritPriceList/GetById", clientId,clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Saves the header and all child items as one object graph with a single SaveChanges, so
        /// either the whole list is stored or, on error, the transaction is rolled back and null is
        /// returned.
        /// </summary>
        public override async Task<SecuritPriceListViewModel> Insert(SecuritPriceListViewModel model, int clientId, string clientUserId)
        {
            var transaction = this.db.Database.BeginTransaction();
            try
            {
                //-||-  لیست قیمت-||-
                var supplierList = this.Mapper.Map<SecuritPriceList>(model);
                // The mapped header is passed through Set4C with the client and user before the
                // child collections are attached.
                supplierList = await this.Set4C(supplierList, clientId, clientUserId);

                // Both collections are replaced with empty lists so only items built in the loops
                // below end up in the graph, whatever the mapper produced.
                supplierList.SecuritPriceListItem = new List<SecuritPriceListItem>();
                supplierList.SecuritProductPriceListItem = new List<SecuritProductPriceListItem>();

                //-||- آیتم های لیست قیمت به تفکیک طول و عرض شیشه-||-
                int count = 0;
                // Item codes are consecutive from one NextCode call: if it returns 50, three
                // dimension items get codes 50, 51 and 52.
                int code = await NextCode<SecuritPriceListItem>(clientId);
                if (model.SecuritPriceListItem != null && model.SecuritPriceListItem.Count > 0)
                {
                    foreach (var item in model.SecuritPriceListItem)
                    {
                        var listItem = this.Mapper.Map<SecuritPriceListItem>(item);
                        listItem.ClientId = clientId;
                        // The header has not been saved yet, so the id copied here is whatever the
                        // mapper set; the navigation assigned below is what lets EF Core fill in
                        // the real foreign key when the graph is saved.
                        listItem.SecuritPriceListId = supplierList.SecuritPriceListId;
                        listItem.CreatedDate = DateTime.UtcNow;
                        listItem.CreatedId = clientUserId;
                        listItem.Code = code + count;
                        listItem.SecuritPriceList = supplierList;
                        supplierList.SecuritPriceListItem.Add(listItem);
                        count++;
                    }
                }

                //-||- آیتم های لیست قیمت به تفکیک محصول-||-
                count = 0;
                // The product items get their own base code and counter, so their numbering is
                // independent of the dimension items.
                code = await NextCode<SecuritProductPriceListItem>(clientId);
                if (model.SecuritProductPriceListItem != null && model.SecuritProductPriceListItem.Count > 0)
                {
                    foreach (var item in model.SecuritProductPriceListItem)
                    {
                        var listItem = this.Mapper.Map<SecuritProductPriceListItem>(item);
                        listItem.ClientId = clientId;
                        listItem.SecuritPriceListId = supplierList.SecuritPriceListId;
                        listItem.CreatedDate = DateTime.UtcNow;
                        listItem.CreatedId = clientUserId;
                        listItem.Code = code + count;
                        listItem.SecuritPriceList = supplierList;
                        supplierList.SecuritProductPriceListItem.Add(listItem);
                        count++;
                    }
                }

                await this.db.SecuritPriceLists.AddAsync(supplierList);
                await this.db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // Re-reading after commit returns the stored ids and codes, and the mapped child
                // items, rather than the caller's input.
                return await this.GetById(supplierList.SecuritPriceListId, clientId, clientUserId);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await this.LogError(error, "SecuritPriceList/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Updates the header through base.Edit, then upserts and deletes each child collection by
        /// id, all inside one transaction; new children are saved one by one while deletions wait
        /// for the final SaveChanges.
        /// </summary>
        public override async Task<SecuritPriceListViewModel> Edit(SecuritPriceListViewModel model, int clientId, string clientUserId)
        {
            var transaction = this.db.Database.BeginTransaction();
            try
            {
                //-||- چک نال بودن کد لیست و بررسی وجود آن در دیتابیس-||-
                if (model.SecuritPriceListId == null) return null;
                // The id must exist for this client; both early returns leave the transaction
                // uncommitted, and the finally block disposes it.
                var list = await this.GetById(model.SecuritPriceListId.Value, clientId);
                if (list == null) return null;

                //-||- اپدیت لیست قیمت-||-
                skipedProperty.AddRange(new List<string>()
                {
                    nameof(SecuritPriceListViewModel.SecuritPriceListItem),
                    nameof(SecuritPriceListViewModel.SecuritPriceListItem_Delete),
                    nameof(SecuritPriceListViewModel.SecuritProductPriceListItem),
                    nameof(SecuritPriceListViewModel.SecuritProductPriceListItem_Delete),
                });
                // Before base.Edit runs, the names of the four child-collection properties are
                // added to skipedProperty, so the children are handled only by the loops below.
                var supplierList = await base.Edit(model, clientId, clientUserId);
                if (supplierList == null || supplierList.SecuritPriceListId == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                //-||- اپدیت سایر وضعیت آیتم های آیتم ها به تفکیک طول و عرض شیشه-||-
                if (model.SecuritPriceListItem != null && model.SecuritPriceListItem.Count > 0)
                {
                    foreach (var item in model.SecuritPriceListItem)
                    {
                        // An item id with no match for this list and client, including an id from
                        // another list, is treated as new and inserted rather than updated.
                        var dataItem = await this.db.SecuritPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritPriceListId == supplierList.SecuritPriceListId && s.SecuritPriceListItemId == item.SecuritPriceListItemId);

                        if (dataItem == null)
                        {
                            dataItem = this.Mapper.Map<SecuritPriceListItem>(item);
                            dataItem.ClientId = clientId;
                            dataItem.SecuritPriceListId = supplierList.SecuritPriceListId.Value;
                            // Each new item asks NextCode separately, and its insert is saved
                            // before the loop moves on.
                            dataItem.Code = await NextCode<SecuritPriceListItem>(clientId);
                            dataItem.CreatedId = clientUserId;
                            dataItem.CreatedDate = DateTime.UtcNow;

                            this.db.SecuritPriceListItems.Add(dataItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Only colour, glass type and price are copied onto an existing
                            // dimension item; Set2M is then applied with the user before saving.
                            dataItem.SecuritColorId = item.SecuritColorId;
                            dataItem.SecuritGlassTypeId = item.SecuritGlassTypeId;
                            dataItem.Price = item.Price;

                            dataItem = this.Set2M(dataItem, clientUserId);
                            await db.SaveChangesAsync();
                        }
                    }
                }

                //-||- حذف آیتم های آیتم ها به تفکیک طول و عرض شیشه-||-
                if (model.SecuritPriceListItem_Delete != null && model.SecuritPriceListItem_Delete.Count > 0)
                {
                    foreach (var item in model.SecuritPriceListItem_Delete)
                    {
                        // Ids absent from this list or client are skipped silently; matched rows
                        // are only marked for removal here.
                        var dataItem = await this.db.SecuritPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritPriceListId == supplierList.SecuritPriceListId && s.SecuritPriceListItemId == item);
                        if (dataItem != null)
                            this.db.SecuritPriceListItems.Remove(dataItem);
                    }
                }

                //-||- اپدیت سایر وضعیت آیتم های آیتم ها به تفکیک محصول-||-
                if (model.SecuritProductPriceListItem != null && model.SecuritProductPriceListItem.Count > 0)
                {
                    foreach (var item in model.SecuritProductPriceListItem)
                    {
                        var dataItem = await this.db.SecuritProductPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritPriceListId == supplierList.SecuritPriceListId && s.SecuritProductPriceListItemId == item.SecuritProductPriceListItemId);

                        if (dataItem == null)
                        {
                            dataItem = this.Mapper.Map<SecuritProductPriceListItem>(item);
                            dataItem.ClientId = clientId;
                            dataItem.SecuritPriceListId = supplierList.SecuritPriceListId.Value;
                            dataItem.Code = await NextCode<SecuritProductPriceListItem>(clientId);
                            dataItem.CreatedId = clientUserId;
                            dataItem.CreatedDate = DateTime.UtcNow;

                            this.db.SecuritProductPriceListItems.Add(dataItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Existing product items take price and product from the input, and
                            // their modifier fields are set directly instead of through Set2M.
                            dataItem.Price = item.Price;
                            dataItem.ProductId = item.ProductId;
                            dataItem.ModifiedId = clientUserId;
                            dataItem.ModifiedDate = DateTime.UtcNow;

                            await db.SaveChangesAsync();
                        }
                    }
                }

                //-||- حذف آیتم های آیتم ها به تفکیک محصول-||-
                if (model.SecuritProductPriceListItem_Delete != null && model.SecuritProductPriceListItem_Delete.Count > 0)
                {
                    foreach (var item in model.SecuritProductPriceListItem_Delete)
                    {
                        var dataItem = await this.db.SecuritProductPriceListItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritPriceListId == supplierList.SecuritPriceListId && s.SecuritProductPriceListItemId == item);
                        if (dataItem != null)
                            this.db.SecuritProductPriceListItems.Remove(dataItem);
                    }
                }

                // Flushes the removals queued by the two delete loops before the transaction is
                // committed.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // Returns the list as re-read after commit, so the caller sees inserts, updates
                // and deletions together.
                return await this.GetById(supplierList.SecuritPriceListId.Value, clientId, clientUserId);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await this.LogError(error, "SecuritPriceList/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Removes both child sets and then the header in one SaveChanges inside a transaction;
        /// false means either not found or a failure that was rolled back and logged.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = this.db.Database.BeginTransaction();
            try
            {
                // The record returned by the two-argument GetById is the one passed to Remove
                // below.
                var data = await GetById(id, clientId);
                if (data == null) return false;

                // Children are loaded by list id and client and queued for removal along with the
                // header, so the single save deletes the whole list.
                var items = await this.db.SecuritPriceListItems.Where(s => s.ClientId == clientId && s.SecuritPriceListId == id).ToListAsync();
                this.db.SecuritPriceListItems.RemoveRange(items);

                var productItems = await this.db.SecuritProductPriceListItems.Where(s => s.ClientId == clientId && s.SecuritPriceListId == id).ToListAsync();
                this.db.SecuritProductPriceListItems.RemoveRange(productItems);

                this.db.SecuritPriceLists.Remove(data);

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await this.LogError(error, "SecuritPriceList/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Returns one page of matching rows plus the total match count; each filter left null or
        /// empty is skipped.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(SecuritPriceListSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Notes are run through ShadowText so they are compared with SearchNotes in the
                // same form, and the converted text is written back into the search model.
                model.Notes = await this.ShadowText(model.Notes);
                var query = this.db.SV_SecuritPriceLists.Where(s => s.ClientId == clientId
                    && (string.IsNullOrEmpty(model.Notes) || s.SearchNotes.Contains(model.Notes))
                    && (model.Code == null || s.Code == model.Code)
                    && (model.SupplierCompanyId == null || s.SupplierCompanyId == model.SupplierCompanyId)
                    && (model.SupplierId == null || s.SupplierId == model.SupplierId))
                    .AsNoTracking();

                var response = new SearchResponseViewModel();
                // Counted before paging, so Total covers every match: with Skip 20 and Take 10,
                // Data holds at most 10 rows while Total may be far larger.
                response.Total = await query.CountAsync();
                response.Data = this.Mapper.Map<List<SV_SecuritPriceListViewModel>>(await query.Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync());

                return response;
            }
            catch (Exception error)
            {
                await LogError(error, "SecuritPriceList/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Feeds lookup lists: up to 20 rows matching a term, plus any rows whose ids are passed in
        /// includeIds, so already-chosen entries are returned even when they don't match.
        /// </summary>
        public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
        {
            try
            {
                int[]? ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // includeIds is a comma-separated list of integers; a non-numeric entry makes
                    // int.Parse throw, which the catch logs and answers with null.
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }

                // The lowered raw term is matched against the plain columns, while SearchNotes is
                // matched with the ShadowText form of the term.
                term = term?.ToLower();
                var shadowTerm = await this.ShadowText(term);
                var include = new List<SV_SecuritPriceList>();
                // An empty or null term matches every row for the client, so the first 20 by
                // SearchNotes are returned.
                var list = await this.db.SV_SecuritPriceLists
                     .Where(s => s.ClientId == clientId
                            && (string.IsNullOrEmpty(term)
                                  || s.SupplierCode.ToString().Contains(term) || s.SupplierCompanyName.Contains(term) || s.SupplierName.Contains(term) || s.Position.Contains(term) || s.Code.ToString().Contains(term) || s.Notes.Contains(term)
                                  || s.SearchNotes.Contains(shadowTerm)
                            )
                      ).OrderBy(s => s.SearchNotes).Take(20).AsNoTracking().ToListAsync();

                if (ids != null)
                {
                    include = await this.db.SV_SecuritPriceLists.Where(s => s.ClientId == clientId && ids.Contains(s.SecuritPriceListId)).AsNoTracking().ToListAsync();
                }

                // The included rows are placed first and DistinctBy keeps the first row per id:
                // with includeIds "3,7" and term matches 7 and 9, the result is 3, 7, 9, with 7
                // taken from the included set.
                return this.Mapper.Map<List<SV_SecuritPriceListViewModel>>(include.Concat(list).DistinctBy(s => s.SecuritPriceListId));
            }
            catch (Exception error)
            {
                await LogError(error, "SecuritPriceList/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }
    }
}
