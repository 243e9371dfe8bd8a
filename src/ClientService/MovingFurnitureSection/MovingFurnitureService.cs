/*
 * Manages moving-furniture orders for a client: permission-gated reads, paged search, insert and
 * edit that recompute totals from the submitted items, cascading delete, PDF export, and sending
 * that PDF to the customer through a messaging provider. The queries written here against orders
 * and their items filter by clientId. Writes go through the inherited base Insert/Edit and
 * SaveChangesAsync on the shared db context, while _editHelper syncs worker, machine,
 * additional-cost and shipment-cost lists. Edit, LightEdit and Delete run inside a database
 * transaction; on failure they roll back, log, and return null or false instead of throwing, so
 * callers must check the result.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using ClientService.ClientUserSection;
using ClientService.MovingFurnitureSection.Helper;
using Core.Enum.Table;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Model;
using Model.CustomerSection;
using Model.MovingFurnitureSection;
using Model.ShipmentSection;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using Post.AllSys;
using Post.SMMControl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static ClientService.MovingFurnitureSection.Helper.MovingFurnitureEditHelper;
using static Mongo.RequestLog.HttpClientRequestLogTypeEnum;

namespace ClientService.MovingFurnitureSection
{
    public partial class MovingFurnitureService : BaseBusinessService<MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureService
    {
        private readonly IClientUserService _clientUserService;
        /// <summary>
        /// Syncs the worker, machine, additional-cost and shipment-cost lists of an order and
        /// builds the item view models returned by GetById.
        /// </summary>
        private readonly IMovingFurnitureEditHelper _editHelper;
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;

        public MovingFurnitureService(
            SqlContext db, IMapper mapper,
            IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient,
            IClientUserService clientUserService, 
            IMovingFurnitureEditHelper editHelper,
            Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
        : base(db, mapper, mongoDBSettings, mongoClient)
        {
            _clientUserService = clientUserService;
            _editHelper = editHelper;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Listing is only offered through the paged Search; this override throws on every call.
        /// </summary>
        public override Task<List<MovingFurnitureViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        public override async Task<MovingFurnitureViewModel> GetById(int id, int clientId, string clientUserId)
        {
            // The order is loaded through the inherited GetPartWithBranch, which receives the
            // client, the user and the id filter.
            var value = await GetPartWithBranch(db.MovingFurnitures, clientId, clientUserId, s => s.MovingFurnitureId == id);

            // Items are only exposed to users holding View permission on moving furniture; without
            // it the order is still returned but its item list is replaced by an empty list.
            var check = await _clientUserService.CheckPermission(clientUserId, clientId, PartTypeEnum.MovingFurniture, PermissionTypeEnum.View);

            var movingFurnitureItems = new List<MovingFurnitureItemViewModel>();
            if (check)
            {
                movingFurnitureItems = await _editHelper.HandleMovingFurnitureItems(value.MovingFurnitureItem.AsQueryable());
            }
            value.MovingFurnitureItem = movingFurnitureItems;

            return value;
        }

        public async Task<SearchResponseViewModel> Search(MovingFurnitureSearchModel model, int clientId, string clientUserId)
        {
            var query = db.MovingFurnitures.Where(s => s.ClientId == clientId);

            // Projects to a new MovingFurniture holding only the listed columns plus Customer and
            // User, so every other property comes back at its default in search results.
            query = query.Select(s => new MovingFurniture
            {
                MovingFurnitureId = s.MovingFurnitureId,
                Code = s.Code,
                CustomerId = s.CustomerId, CreatedId = s.CreatedId, CreatedDate = s.CreatedDate,
                Customer = s.Customer,
                User = s.User,
                RequestDate = s.RequestDate,
                Status = s.Status,
                CancelReason = s.CancelReason,
                Notes = s.Notes,
                PriceAfterDiscount = s.PriceAfterDiscount,
            });

            if (model.CustomerId.HasValue)
            {
                query = query.Where(s => s.CustomerId == model.CustomerId);
            }

            if (model.UserId != null)
            {
                query = query.Where(s => s.CreatedId == model.UserId);
            }

            // The null-conditional makes a null Status list behave like an empty one: in both
            // cases no status filter is applied.
            if (model.Status?.Count > 0)
            {
                query = query.Where(s => model.Status.Contains(s.Status));
            }

            // Text matches either the exact order code as a string or any part of the customer
            // name, e.g. "15" matches code 15 and a customer named "Shop 15".
            if (!string.IsNullOrWhiteSpace(model.Text))
            {
                query = query.Where(s => s.Code.ToString() == model.Text || s.Customer.Name.Contains(model.Text));
            }

            // The date filter needs a type other than None and both bounds. Request types compare
            // RequestDate and Create types compare CreatedDate, with both bounds inclusive; any
            // other DateType value makes the predicate false for every row.
            if (model.DateType != DateTypeEnum.None && model.FristDate != null && model.SecondDate != null)
            {
                query = query.Where(s =>
                new[] { DateTypeEnum.Request, DateTypeEnum.Request_JustDay }.Contains(model.DateType) && s.RequestDate >= model.FristDate && s.RequestDate <= model.SecondDate ||
                new[] { DateTypeEnum.Create, DateTypeEnum.Create_JustDay }.Contains(model.DateType) && s.CreatedDate >= model.FristDate && s.CreatedDate <= model.SecondDate);
            }

            // Total is counted before paging, so it reflects every match and not just the returned
            // page.
            var result = new SearchResponseViewModel { Total = query.Count() };
            // Page is 1-based and results are ordered by Code descending. Example: Page 3 with
            // Pagination 20 skips 40 rows and takes the next 20.
            result.Data = await query.OrderByDescending(s => s.Code).Skip((model.Page - 1) * model.Pagination).Take(model.Pagination).ToListAsync();
            return result;
        }

        public override async Task<MovingFurnitureViewModel> Insert(MovingFurnitureViewModel model, int clientId, string clientUserId)
        {
            // The customer must exist; the fetched name is used only as an existence check, and a
            // missing customer aborts before anything is written.
            var customer = await db.Customers.Where(s => s.CustomerId == model.CustomerId).Select(s => s.Name).FirstOrDefaultAsync() ?? throw new Exception("Customer Not Found");

            // Without Discount permission, the order discount and every item discount are forced
            // to zero and each item adds plain Count * ItemPrice. Example: 3 at 50 plus 2 at 20
            // gives 190.
            var check = await _clientUserService.CheckPermission(clientUserId, clientId, PartTypeEnum.MovingFurniture, PermissionTypeEnum.Discount);
            if (!check)
            {
                model.Discount = 0;
            }
            // Total is always recomputed from the items here; any Total sent by the caller is
            // discarded.
            model.Total = 0;
            if (model.MovingFurnitureItem != null && model.MovingFurnitureItem.Count > 0)
            {
                foreach (var item in model.MovingFurnitureItem)
                {
                    if (!check)
                    {
                        item.ItemDiscount = 0;
                        item.ItemDiscountPercentage = 0;
                        item.IsPercentage = false;
                        model.Total += (item.Count * item.ItemPrice);
                    }
                    else
                    {
                        model.Total += CalculateItemTotal(item);
                    }
                }
            }

            // Ids in the delete list that match existing items of this order are appended with
            // IsDelete = true. This happens after the total loop, so they never add to Total, and
            // the save loop below skips them.
            if (model.MovingFurnitureItem_Delete != null && model.MovingFurnitureItem_Delete.Count > 0)
            {
                model.MovingFurnitureItem ??= new List<MovingFurnitureItemViewModel>();
                foreach (var item in model.MovingFurnitureItem_Delete)
                {
                    var doc = await db.MovingFurnitureItems.Where(s => s.ClientId == clientId && s.MovingFurnitureId == model.MovingFurnitureId && s.MovingFurnitureItemId == item).FirstOrDefaultAsync();
                    if (doc != null)
                    {
                        model.MovingFurnitureItem.Add(new MovingFurnitureItemViewModel(doc)
                        {
                            IsDelete = true
                        });
                    }
                }
            }

            // Each helper returns the updated model, which is threaded through in this order.
            // Insert runs these three list helpers only, without the shipment-cost step used in
            // Edit.
            model = await _editHelper.WorkerList(model);
            model = await _editHelper.MachineList(model);
            model = await _editHelper.AdditionalCostList(model);

            // The order code comes from NextCode per client and is assigned before the base insert
            // persists the order.
            int code = await NextCode<MovingFurniture>(clientId);
            model.Code = code;
            // A null CancelReason is stored as "..." rather than null.
            model.CancelReason ??= "...";

            var value = await base.Insert(model, clientId, clientUserId);

            // The generated id is required to attach items, so a missing id aborts before any item
            // is added.
            if (value == null || !value.MovingFurnitureId.HasValue)
            {
                throw new Exception("Error in base Insert");
            }

            var movingFurnitureId = value.MovingFurnitureId.Value;
            // Items are written after the parent so they can carry the new MovingFurnitureId.
            // Flagged deletions are skipped, and each saved item is also added to the returned
            // view.
            if (model.MovingFurnitureItem != null && model.MovingFurnitureItem.Count > 0)
            {
                foreach (var item in model.MovingFurnitureItem)
                {
                    item.CreatedId = clientUserId;
                    item.CreatedDate = DateTime.UtcNow;

                    if (item.IsDelete == false)
                    {
                        var movingFurnitureItem = Mapper.Map<MovingFurnitureItem>(item);
                        movingFurnitureItem.ClientId = clientId;
                        movingFurnitureItem.MovingFurnitureId = movingFurnitureId;
                        movingFurnitureItem = Set2M(movingFurnitureItem, clientUserId);
                        
                        db.MovingFurnitureItems.Add(movingFurnitureItem);
                        value.MovingFurnitureItem.Add(new MovingFurnitureItemViewModel(movingFurnitureItem));
                    }
                }
            }

            // One save persists every item added in the loop above.
            await db.SaveChangesAsync();
            return value;
        }

        public override async Task<MovingFurnitureViewModel> Edit(MovingFurnitureViewModel model, int clientId, string clientUserId)
        {
            // The transaction spans the per-item SaveChangesAsync calls, the helper syncs and the
            // parent update, so a failure at any step rolls all of them back in the catch block.
            using var transaction = db.Database.BeginTransaction();
            try
            {
                var data = await db.MovingFurnitures.Where(s => s.ClientId == clientId && s.MovingFurnitureId == model.MovingFurnitureId).Include(s => s.MovingFurnitureItem).FirstOrDefaultAsync() ?? throw new Exception("Moving Furniture Not Found");
                // The customer of an existing order cannot change; the exception is caught below
                // and Edit returns null.
                if (model.CustomerId != data.CustomerId)
                {
                    throw new Exception("You Can't Edit Customer Id");
                }

                // Same discount rule as Insert: without Discount permission, discounts are zeroed
                // and Total uses Count * ItemPrice per item.
                var check = await _clientUserService.CheckPermission(clientUserId, clientId, PartTypeEnum.MovingFurniture, PermissionTypeEnum.Discount);
                if (!check)
                {
                    model.Discount = 0;
                }
                model.Total = 0;
                if (model.MovingFurnitureItem != null && model.MovingFurnitureItem.Count > 0)
                {
                    foreach (var item in model.MovingFurnitureItem)
                    {
                        if (!check)
                        {
                            item.ItemDiscount = 0;
                            item.ItemDiscountPercentage = 0;
                            item.IsPercentage = false;
                            model.Total += (item.Count * item.ItemPrice);
                        }
                        else
                        {
                            model.Total += CalculateItemTotal(item);
                        }

                        // An item is matched by id within this client and order. No match,
                        // including a new item without an id, inserts a fresh row with its own
                        // per-client Code.
                        MovingFurnitureItem? movingFurnitureItem = await db.MovingFurnitureItems.Where(s => s.ClientId == clientId && s.MovingFurnitureId == data.MovingFurnitureId && s.MovingFurnitureItemId == item.MovingFurnitureItemId).FirstOrDefaultAsync();
                        if (movingFurnitureItem == null)
                        {
                            movingFurnitureItem = Mapper.Map<MovingFurnitureItem>(item);
                            movingFurnitureItem.ClientId = clientId;
                            movingFurnitureItem.MovingFurnitureId = data.MovingFurnitureId;
                            movingFurnitureItem.Code = await NextCode<MovingFurnitureItem>(clientId);
                            movingFurnitureItem.CreatedId = clientUserId;
                            movingFurnitureItem.CreatedDate = DateTime.UtcNow;
                            
                            db.MovingFurnitureItems.Add(movingFurnitureItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {

                            // Only these fields are copied onto an existing item;
                            // ItemDiscountPercentage and IsPercentage on the stored row are left
                            // as they were.
                            movingFurnitureItem.MovingType = item.MovingType;
                            movingFurnitureItem.Floor = item.Floor;
                            movingFurnitureItem.FloorTo = item.FloorTo;
                            movingFurnitureItem.FurnitureTypeId = item.FurnitureTypeId;
                            movingFurnitureItem.Count = item.Count;
                            movingFurnitureItem.ItemPrice = item.ItemPrice;
                            movingFurnitureItem.ItemDiscount = item.ItemDiscount;
                            movingFurnitureItem.Notes = item.Notes;
                            movingFurnitureItem = Set2M(movingFurnitureItem, clientUserId);
                            await db.SaveChangesAsync();
                        }
                    }
                }

                // Removals are only tracked here and are written by the later SaveChangesAsync, so
                // they commit or roll back with the rest.
                if (model.MovingFurnitureItem_Delete != null && model.MovingFurnitureItem_Delete.Count > 0)
                {
                    foreach (int item in model.MovingFurnitureItem_Delete)
                    {
                        MovingFurnitureItem? doc = await db.MovingFurnitureItems.Where(s => s.ClientId == clientId && s.MovingFurnitureId == data.MovingFurnitureId && s.MovingFurnitureItemId == item).FirstOrDefaultAsync();
                        if (doc != null)
                        {
                            db.MovingFurnitureItems.Remove(doc);
                        }
                    }
                }

                // The worker and machine helpers are given the order id and their return values
                // are ignored. The cost helpers return the model whose id lists drive the price
                // sums below.
                await _editHelper.WorkerList(model, data.MovingFurnitureId);
                await _editHelper.MachineList(model, data.MovingFurnitureId);
                model = await _editHelper.AdditionalCostList(model, data.MovingFurnitureId);
                // AdditionalPrice is the sum of Cost over the selected ids. Example: costs 100 and
                // 40 give 140; an empty list sums to 0.
                model.AdditionalPrice = await db.AdditionalCosts.Where(s => model.AdditionalCostList.Contains(s.AdditionalCostId)).SumAsync(s => s.Cost);
                model = await _editHelper.ShipmentCostList(model, data.MovingFurnitureId);
                model.ShipmentPrice = await db.ShipmentCosts.Where(s => model.ShipmentCostList.Contains(s.ShipmentCostId)).SumAsync(s => s.Cost);

                // These view-model members are added to the inherited skipedProperty list before
                // base.Edit, which covers the lists handled above and TotalPay.
                skipedProperty.AddRange(new[] {
                    nameof(MovingFurnitureViewModel.MovingFurnitureItem),
                    nameof(MovingFurnitureViewModel.MovingFurnitureItem_Delete),
                    nameof(MovingFurnitureViewModel.MachineList),
                    nameof(MovingFurnitureViewModel.AdditionalCostList),
                    nameof(MovingFurnitureViewModel.ShipmentCostList),
                    nameof(MovingFurnitureViewModel.WorkerList),
                    nameof(MovingFurnitureViewModel.TotalPay)
                });
                var value = await base.Edit(model, clientId, clientUserId);

                if (value == null || !value.MovingFurnitureId.HasValue)
                {
                    throw new Exception("Error in base Edit");
                }

                // The parent update is saved and committed before re-reading, so the returned view
                // goes through GetById with its View-permission gating on items.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                return await GetById(data.MovingFurnitureId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // The rollback runs only while a transaction is still active. The error is logged
                // with the submitted model and null is returned instead of rethrowing.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
        }
        /// <summary>
        /// Only the worker and machine lists are synced here: there is no permission check, no item
        /// or price recalculation, and no SaveChangesAsync in this method. Failures are logged
        /// under the "/Edit" name.
        /// </summary>
        public async Task<MovingFurnitureViewModel> LightEdit(MovingFurnitureViewModel model, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                var data = await db.MovingFurnitures.Where(s => s.ClientId == clientId && s.MovingFurnitureId == model.MovingFurnitureId).Include(s => s.MovingFurnitureItem).FirstOrDefaultAsync() ?? throw new Exception("Moving Furniture Not Found");

                await _editHelper.WorkerList(model, data.MovingFurnitureId);
                await _editHelper.MachineList(model, data.MovingFurnitureId);

                await transaction.CommitAsync();

                return await GetById(data.MovingFurnitureId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
        }

        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Every child collection is loaded so it can be removed explicitly along with the
                // order.
                var data = await db.MovingFurnitures.Where(s => s.ClientId == clientId && s.MovingFurnitureId == id).Include(s => s.MovingFurnitureItem).Include(s => s.MovingFurnitureMachine).Include(s => s.MovingFurnitureWorker).Include(s => s.MovingFurnitureAdditionalCost).Include(s => s.MovingFurnitureShipmentCost).Include(s => s.MovingFurniturePayment).FirstOrDefaultAsync() ?? throw new Exception("Moving Furniture Not Found");

                // Children are queued for removal (payments, items, machines, workers, additional
                // costs, shipment costs) before the parent, and one save writes them all inside
                // the transaction.
                db.MovingFurniturePayments.RemoveRange(data.MovingFurniturePayment);
                db.MovingFurnitureItems.RemoveRange(data.MovingFurnitureItem);
                db.MovingFurnitureMachines.RemoveRange(data.MovingFurnitureMachine);
                db.MovingFurnitureWorkers.RemoveRange(data.MovingFurnitureWorker);
                db.MovingFurnitureAdditionalCosts.RemoveRange(data.MovingFurnitureAdditionalCost);
                db.MovingFurnitureShipmentCosts.RemoveRange(data.MovingFurnitureShipmentCost);
                db.MovingFurnitures.Remove(data);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a missing order, rolls back, logs with the id, and yields
                // false.
                await transaction.RollbackAsync();
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
        }

        public async Task<string> ExportReport(int id, int clientId, string clientUserId)
        {
            try
            {
                // Returns whatever Print produces for this order, or null if it throws.
                return await Print(clientId, id, clientUserId);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/ExportReport", clientId, clientUserId, id);
                return null;
            }
        }

        public async Task<bool> SendPDFClient(int id, string scheme, string host, int clientId, string clientUserId)
        {
            try
            {
                var movingFurniture = await db.MovingFurnitures.Where(s => s.ClientId == clientId && s.MovingFurnitureId == id)
                    .Include(s => s.Customer)
                    .FirstOrDefaultAsync() ?? throw new Exception("MovingFurniture Not Found");
                var config = await ClientConfig<Core.Model.ClientSection.ClientConfiguration.PostConfig>(clientId, ClientConfigurationTypeEnum.Post);

                var mobile = movingFurniture.Customer.Mobile;
                // An empty number or one shorter than 10 characters is rejected without sending
                // anything.
                if (string.IsNullOrEmpty(mobile) || mobile.Length < 10)
                {
                    return false;
                }
                // The number is normalised to start with "2" and no plus sign. Example:
                // "01xxxxxxxxx" becomes "+201xxxxxxxxx", then "201xxxxxxxxx"; "+201xxxxxxxxx"
                // keeps its prefix and only loses the plus.
                if (!mobile.StartsWith("+2"))
                {
                    mobile = "+2" + mobile;
                }
                mobile = mobile.Replace("+", "");

                // The same generated file is used by both providers: AllSys receives its bytes and
                // SMMControl receives a URL built from its path.
                var file_path = await Print(clientId, id, clientUserId);

                var culture = new CultureInfo("ar-EG");
                // Fills the configured template: {1} is the customer name, {2} and {3} are long
                // dates in ar-EG format (an empty {3} if there is no execute date), and {4} turns
                // a 24-hour "HH:mm" StartTime into 12-hour form. Example: "14:30" becomes "02:30"
                // plus the ar-EG designator. A StartTime in any other format throws and the method
                // returns false.
                string message = config.MovingFurnitureClientMessage.Replace("{1}", movingFurniture.Customer.Name)
                    .Replace("{2}", movingFurniture.RequestDate.ToString("dddd, dd MMMM yyyy", new CultureInfo("ar-EG")))
                    .Replace("{3}", movingFurniture.ExecuteDate == null ? "" : movingFurniture.ExecuteDate.Value.ToString("dddd, dd MMMM yyyy", new CultureInfo("ar-EG")))
                    .Replace("{4}", string.IsNullOrEmpty(movingFurniture.StartTime) ? "" : DateTime.ParseExact(movingFurniture.StartTime, "HH:mm", CultureInfo.InvariantCulture).ToString("hh:mm tt", culture));

                HttpResponseMessage? result;
                string type;
                // The provider comes from client configuration; any provider other than AllSys or
                // SMMControl returns false without sending.
                switch (config.ConfirmMessageBy)
                {
                    case PostTypeEnum.AllSys:
                        string base64 = Convert.ToBase64String(File.ReadAllBytes(file_path));
                        // AllSys receives the file inline as base64, named by the segment after
                        // the last backslash in the path.
                        result = await AllSysInterceptor.SendMessage(config.AllSysApiKey, mobile, message, file_path.Split('\\').Last(), base64);
                        type = AllSys;
                        break;


                    case PostTypeEnum.SMMControl:
                        result = await SMMControlInterceptor.SendMessage(mobile, message, GetFileUrl(file_path), config.SMMControlInstanceId, config.SMMControlAccessToken);
                        type = SMMControl;
                        break;

                    default:
                        return false;
                }

                // A null response counts as failure and is not request-logged.
                if (result == null)
                {
                    return false;
                }

                var resultText = await result.Content.ReadAsStringAsync();
                // Every response is logged with the order id and normalised number, whatever its
                // status.
                await RequestLog(clientId, clientUserId, type, result, JsonConvert.SerializeObject(new { Token = id, Mobile = mobile }), resultText);

                // Only HTTP 200 counts as sent; any other status, including other 2xx codes,
                // returns false.
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }


            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/SendPDFClient", clientId, clientUserId, id);
                return false;
            }
        }

    }
}
