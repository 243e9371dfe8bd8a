/*
 * Creates a moving-furniture record for a client inside one database transaction, pricing each
 * item from the client's chosen price list. The request model is mapped to an entity, passed
 * through Set4C, and given worker, machine, additional-cost, shipment-cost and item children that
 * all point back to it. Discounts are cleared unless the user holds the item price discount
 * permission. On success the record is reloaded through GetById; on any exception the transaction
 * is rolled back, the error is logged and null is returned.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using ClientService.Localization;
using Core.Enum.Table;
using Localization.Document;
using Localization.Error;
using Microsoft.EntityFrameworkCore;
using Model.MovingFurnitureSection;
using Model.SessionSection;
using System.Linq;
namespace ClientService.MovingFurnitureSection
{
    public partial class MovingFurnitureService(IMapper mapper, IJwtService jwt) : BaseBusinessService<MovingFurniture, MovingFurnitureViewModel>(mapper, jwt), IMovingFurnitureService
    {
        public async Task<MovingFurnitureViewModel> Insert(int clientId, MovingFurnitureViewModel model, string clientUserId)
        {
            await using var Tran = await db.Database.BeginTransactionAsync();
            try
            {
                MovingFurniture result = null;
                // The price list must belong to clientId; a missing or foreign list throws, which
                // the catch turns into a null result. Its items are loaded so GetItemPrice
                // receives them.
                MovingFurniturePriceList priceList = await db.MovingFurniturePriceLists.Include(s => s.MovingFurniturePriceListItem).FirstOrDefaultAsync(s => s.ClientId == clientId && s.MovingFurniturePriceListId == model.MovingFurniturePriceListId) ?? throw new Exception("Price List not Found");

                // Without this permission the header Discount is forced to 0 before mapping, so
                // the mapped entity carries no discount.
                bool hasDiscountPermission = await _authService.CheckPermission(clientUserId, clientId, PartTypeEnum.BarkodPlanlama, PermissionTypeEnum.ItemPriceDiscountChange);
                if (!hasDiscountPermission)
                    model.Discount = 0;

                result = Mapper.Map<MovingFurniture>(model);
                result = await Set4C(result, clientId, clientUserId);
                result.MovingFurnitureItem = [];
                result.MovingFurnitureWorker = [];
                result.MovingFurnitureMachine = [];
                result.MovingFurnitureAdditionalCost = [];
                result.MovingFurnitureShipmentCost = [];

                // Only item lines add to Total; AdditionalPrice and ShipmentPrice are kept in
                // their own fields.
                result.Total = 0;
                int sequence = 0;
                // Item codes run consecutively from nextCode: with nextCode 50 and three items,
                // they get 50, 51 and 52.
                int nextCode = await NextCode<MovingFurnitureItem>(clientId);
                if (model.WorkerList != null && model.WorkerList.Count > 0)
                    foreach (int item in model.WorkerList)
                        result.MovingFurnitureWorker.Add(new MovingFurnitureWorker { MovingFurnitureId = result.MovingFurnitureId, WorkerId = item, MovingFurniture = result });
                if (model.MachineList != null && model.MachineList.Count > 0)
                    foreach (int item in model.MachineList)
                        result.MovingFurnitureMachine.Add(new MovingFurnitureMachine { MovingFurnitureId = result.MovingFurnitureId, MachineId = item, MovingFurniture = result });
                if (model.AdditionalCostList != null && model.AdditionalCostList.Count > 0)
                {
                    foreach (int item in model.AdditionalCostList)
                        result.MovingFurnitureAdditionalCost.Add(new MovingFurnitureAdditionalCost { MovingFurnitureId = result.MovingFurnitureId, AdditionalCostId = item, MovingFurniture = result });
                    // The price is the sum of Cost over the matching rows, so it is 0 when no ids
                    // match.
                    result.AdditionalPrice = await db.AdditionalCosts.Where(s => model.AdditionalCostList.Contains(s.AdditionalCostId)).SumAsync(s => s.Cost);
                }
                if (model.ShipmentCostList != null && model.ShipmentCostList.Count > 0)
                {
                    foreach (int item in model.ShipmentCostList)
                        result.MovingFurnitureShipmentCost.Add(new MovingFurnitureShipmentCost { MovingFurnitureId = result.MovingFurnitureId, ShipmentCostId = item, MovingFurniture = result });
                    result.ShipmentPrice = await db.ShipmentCosts.Where(s => model.ShipmentCostList.Contains(s.ShipmentCostId)).SumAsync(s => s.Cost);
                }
                if (model.MovingFurnitureItem != null && model.MovingFurnitureItem.Count > 0)
                {
                    foreach (MovingFurnitureItemViewModel item in model.MovingFurnitureItem)
                    {
                        // Any price sent by the client is overwritten with the price-list price.
                        item.ItemPrice = GetItemPrice(priceList, item);
                        if (!hasDiscountPermission)
                        {
                            item.ItemDiscount = 0;
                            item.ItemDiscountPercentage = 0;
                            item.IsPercentage = false;
                            // Without permission a line adds plain Count × ItemPrice, e.g. 3 × 40
                            // = 120; with it, the total comes from CalculateItemTotal.
                            result.Total += item.Count * item.ItemPrice;
                        }
                        else
                            result.Total += CalculateItemTotal(item);
                        MovingFurnitureItem movingFurnitureItem = Mapper.Map<MovingFurnitureItem>(item);
                        movingFurnitureItem.ClientId = clientId;
                        movingFurnitureItem.MovingFurnitureId = result.MovingFurnitureId;
                        movingFurnitureItem.CreatedDate = DateTime.UtcNow;
                        movingFurnitureItem.CreatedId = clientUserId;
                        movingFurnitureItem.Code = nextCode + sequence;
                        movingFurnitureItem.MovingFurniture = result;
                        result.MovingFurnitureItem.Add(movingFurnitureItem);
                        sequence++;
                    }
                }

                // Adding the root adds the attached child collections, so one SaveChanges writes
                // everything, and the commit precedes the GetById reload.
                await db.MovingFurnitures.AddAsync(result);
                await db.SaveChangesAsync();
                await Tran.CommitAsync();
                return await GetById(result.MovingFurnitureId, clientId, clientUserId);
            }
            catch (Exception EX)
            {
                // Rollback runs only while a transaction is still open; callers must treat the
                // null return as failure.
                if (db.Database.CurrentTransaction != null) await Tran.RollbackAsync();
                await LogError(EX, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
        }
    }
}
