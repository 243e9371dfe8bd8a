/*
 * Loads one moving-furniture record for a client and builds its view model from the main row, the
 * ids of its linked workers, machines, additional costs and shipment costs, a projected price
 * list, its items and the sum of its payments. GetById runs these queries one after another on the
 * shared db context, awaiting each before starting the next. The record and price list lookups
 * filter by clientId, and so do the item and payment queries. The link-table id lists filter only
 * by the record id, which has already been matched to the client. Any exception is logged and
 * returned as null, just like a missing record.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using Core.Enum.Table;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Model;
using Model.MovingFurnitureSection;
using Model.MovingFurnitureSection.Lookup;
using Mongo;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;

namespace ClientService.MovingFurnitureSection;

public partial class MovingFurnitureService : BaseBusinessService<MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureService
{
    /// <summary>
    /// Returns null when no record has both this clientId and this id; clientUserId is only used
    /// when logging an error.
    /// </summary>
    public async Task<MovingFurnitureViewModel?> GetById(int clientId, int clientUserId, int id)
    {
        try
        {
            // Step 1: Fetch MovingFurniture, related Status, and lists in one query
            var movingFurniture = await db.MovingFurnitures
                .Include(s => s.MovingFurnitureStatus)
                .Include(s => s.MovingFurnitureWorker)
                .Include(s => s.MovingFurnitureMachine)
                .Include(s => s.MovingFurnitureAdditionalCost)
                .Include(s => s.MovingFurnitureShipmentCost)
                .FirstOrDefaultAsync(s => s.ClientId == clientId && s.MovingFurnitureId == id);

            // Stopping here matters because the later queries read movingFurniture's id and price
            // list id.
            if (movingFurniture == null)
                return null;

            // Step 2: Map the initial MovingFurniture to ViewModel
            var viewModel = Mapper.Map<MovingFurnitureViewModel>(movingFurniture);

            // Step 3: Load related IDs one after another
            viewModel.WorkerList = await db.MovingFurnitureWorkers
                .Where(s => s.MovingFurnitureId == movingFurniture.MovingFurnitureId)
                .Select(s => s.WorkerId)
                .ToListAsync();

            // The machine, additional cost and shipment cost lists work the same way as the worker
            // list: they hold only ids, so for two machines linked the list would be something
            // like [3, 8].
            viewModel.MachineList = await db.MovingFurnitureMachines
                .Where(s => s.MovingFurnitureId == movingFurniture.MovingFurnitureId)
                .Select(s => s.MachineId)
                .ToListAsync();

            viewModel.AdditionalCostList = await db.MovingFurnitureAdditionalCosts
                .Where(s => s.MovingFurnitureId == movingFurniture.MovingFurnitureId)
                .Select(s => s.AdditionalCostId)
                .ToListAsync();

            viewModel.ShipmentCostList = await db.MovingFurnitureShipmentCosts
                .Where(s => s.MovingFurnitureId == movingFurniture.MovingFurnitureId)
                .Select(s => s.ShipmentCostId)
                .ToListAsync();

            // Step 4: Fetch the PriceList with its items and furniture types
            var priceList = await db.MovingFurniturePriceLists
                .Include(s => s.MovingFurniturePriceListItem)
                .ThenInclude(mp=>mp.FurnitureType)
                .Where(s => s.ClientId == clientId && s.MovingFurniturePriceListId == movingFurniture.MovingFurniturePriceListId)
                .Select(s => new
                {
                    s.MovingFurniturePriceListId,
                    s.Code,
                    s.Notes,
                    Items = s.MovingFurniturePriceListItem.Select(m => new
                    {
                        m.Code,
                        m.Floor,
                        m.MovingType,
                        m.ItemPrice,
                        FurnitureType = new { m.FurnitureTypeId, Name = m.FurnitureType.Name }
                    })
                })
                .FirstOrDefaultAsync();
            // The projection keeps only the id, code and notes plus each item's code, floor,
            // moving type, price and furniture type id and name; when no price list matches, null
            // is assigned.
            viewModel.MovingFurniturePriceList = priceList;

            // Step 5: Fetch related table items separately (since they need ClientId filter)
            var items= await db.MovingFurnitureItems
                .Where(s => s.MovingFurnitureId == id && s.ClientId == clientId)
                .AsNoTracking()
                .ToListAsync();
            // Items are read without change tracking and mapped, so the list is empty when the
            // record has none.
            viewModel.MovingFurnitureItem =Mapper.Map<List<MovingFurnitureItemViewModel>>(items);
            // Step 6: Fetch TotalPaid
            viewModel.TotalPaid = await db.MovingFurniturePayments
                .Where(s => s.MovingFurnitureId == id && s.ClientId == clientId)
                .AsNoTracking()
                .SumAsync(s => s.Paid);

            return viewModel;
        }
        catch (Exception ex)
        {
            // The log tag uses the runtime type name, for example MovingFurnitureService/GetById.
            await LogError(ex, $"{GetType().Name}/GetById", clientId, clientUserId.ToString(), id);
            // Callers get the same null as for a missing record.
            return null;
        }
    }
}
