/*
 * Keeps a moving-furniture order's link tables for machines, workers, additional costs and
 * shipment costs in step with id lists carried on MovingFurnitureViewModel. It also prepares that
 * model's lists. The overloads that take movingFurnitureId add a link row for each listed id that
 * has none, then delete stored rows whose id is missing from the list. The overloads that take
 * only the model narrow the lists to ids found in the lookup tables, and for additional costs they
 * also total the price. All reads and writes go through the db context inherited from
 * BaseBusinessService.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using Core;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using Post;
using System.Security.Policy;


namespace ClientService.MovingFurnitureSection.Helper
{
    /// <summary>
    /// Overloads that take movingFurnitureId write link rows for an order that already has an id.
    /// Overloads that take only the model change its lists in place and return it.
    /// </summary>
    public interface IMovingFurnitureEditHelper
    {
        Task WorkerList(MovingFurnitureViewModel model, int movingFurnitureId);
        Task MachineList(MovingFurnitureViewModel model, int movingFurnitureId);
        Task<MovingFurnitureViewModel> AdditionalCostList(MovingFurnitureViewModel model, int movingFurnitureId);
        Task<MovingFurnitureViewModel> ShipmentCostList(MovingFurnitureViewModel model, int movingFurnitureId);
        Task<MovingFurnitureViewModel> WorkerList(MovingFurnitureViewModel model);
        Task<MovingFurnitureViewModel> MachineList(MovingFurnitureViewModel model);
        Task<MovingFurnitureViewModel> AdditionalCostList(MovingFurnitureViewModel model);
        Task<List<MovingFurnitureItemViewModel>> HandleMovingFurnitureItems(IQueryable<MovingFurnitureItemViewModel> items);

    }

    public class MovingFurnitureEditHelper : BaseBusinessService<Model.MovingFurnitureSection.MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureEditHelper
    {
        public MovingFurnitureEditHelper(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// MovingFurniture ile Machine arasında ilişki kuranlar
        /// </summary>
        public async Task MachineList(MovingFurnitureViewModel model, int movingFurnitureId)
        {
            // A null list leaves every stored machine link untouched. An empty list skips the loop
            // but still reaches the removal step below, which deletes every machine link for the
            // order.
            if (model.MachineList == null)
                return;

            foreach (var item in model.MachineList)
            {
                // This query reads the database, which does not see rows that were added but not
                // yet saved. Saving after each add therefore stops a repeated id in the list from
                // creating a second link row.
                var relationExists = await db.MovingFurnitureMachines
                    .Where(s => s.MachineId == item && s.MovingFurnitureId == movingFurnitureId)
                    .FirstOrDefaultAsync();

                if (relationExists == null)
                {
                    await db.MovingFurnitureMachines.AddAsync(
                        new Model.MovingFurnitureSection.MovingFurnitureMachine()
                        {
                            MovingFurnitureId = movingFurnitureId,
                            MachineId = item
                        }
                        );
                    await db.SaveChangesAsync();
                }
            }

            // Contains on the in-memory list becomes a SQL IN test. For example, with stored
            // machines 1 and 2 and a list of [2, 3], the loop adds 3, this query finds 1, and the
            // order ends up linked to 2 and 3.
            var removeList = await db.MovingFurnitureMachines.Where(s => s.MovingFurnitureId == movingFurnitureId && !model.MachineList.Contains(s.MachineId)).ToListAsync();
            db.MovingFurnitureMachines.RemoveRange(removeList);
            await db.SaveChangesAsync();
        }

        public async Task WorkerList(MovingFurnitureViewModel model, int movingFurnitureId)
        {
            // Same sync as MachineList, run against the worker link table: a null list skips
            // everything, while an empty list removes every worker link.
            if (model.WorkerList == null)
                return;

            foreach (var item in model.WorkerList)
            {
                var relationExists = await db.MovingFurnitureWorkers
                    .Where(s => s.WorkerId == item && s.MovingFurnitureId == movingFurnitureId)
                    .FirstOrDefaultAsync();

                if (relationExists == null)
                {
                    await db.MovingFurnitureWorkers.AddAsync(
                        new Model.MovingFurnitureSection.MovingFurnitureWorker()
                        {
                            MovingFurnitureId = movingFurnitureId,
                            WorkerId = item
                        }
                        );
                    await db.SaveChangesAsync();
                }
            }

            var removeList = await db.MovingFurnitureWorkers.Where(s => s.MovingFurnitureId == movingFurnitureId && !model.WorkerList.Contains(s.WorkerId)).ToListAsync();
            db.MovingFurnitureWorkers.RemoveRange(removeList);
            await db.SaveChangesAsync();
        }

        public async Task<MovingFurnitureViewModel> AdditionalCostList(MovingFurnitureViewModel model, int movingFurnitureId)
        {
            // A null or empty list skips only the adds. The removal below still runs, and for an
            // empty list it deletes every additional cost link for movingFurnitureId.
            if (model.AdditionalCostList != null && model.AdditionalCostList.Count > 0)
            {
                foreach (var id in model.AdditionalCostList)
                {
                    var isExist = await db.MovingFurnitureAdditionalCosts.Where(s => s.AdditionalCostId == id && s.MovingFurnitureId == model.MovingFurnitureId).FirstOrDefaultAsync();

                    if (isExist == null)
                    {
                        // Each new row takes the movingFurnitureId argument and is saved before
                        // the next id is checked.
                        await db.MovingFurnitureAdditionalCosts.AddAsync(new Model.MovingFurnitureSection.MovingFurnitureAdditionalCost()
                        {
                            MovingFurnitureId = movingFurnitureId,
                            AdditionalCostId = id
                        });

                        await db.SaveChangesAsync();
                    }
                }
            }

            var removeList = await db.MovingFurnitureAdditionalCosts.Where(s => s.MovingFurnitureId == movingFurnitureId && !model.AdditionalCostList.Contains(s.AdditionalCostId)).ToListAsync();
            db.MovingFurnitureAdditionalCosts.RemoveRange(removeList);
            await db.SaveChangesAsync();

            return model;
        }

        public async Task<MovingFurnitureViewModel> ShipmentCostList(MovingFurnitureViewModel model, int movingFurnitureId)
        {

            // Mirrors AdditionalCostList for shipment costs: the adds are skipped for a null or
            // empty list, but the removal step runs whenever the method is called.
            if (model.ShipmentCostList != null && model.ShipmentCostList.Count > 0)
            {
                foreach (var id in model.ShipmentCostList)
                {
                    var isExist = await db.MovingFurnitureShipmentCosts.Where(s => s.ShipmentCostId == id && s.MovingFurnitureId == model.MovingFurnitureId).FirstOrDefaultAsync();

                    if (isExist == null)
                    {
                        await db.MovingFurnitureShipmentCosts.AddAsync(new Model.MovingFurnitureSection.MovingFurnitureShipmentCost()
                        {
                            MovingFurnitureId = movingFurnitureId,
                            ShipmentCostId = id
                        });

                        await db.SaveChangesAsync();
                    }
                }
            }

            var removeList = await db.MovingFurnitureShipmentCosts.Where(s => s.MovingFurnitureId == movingFurnitureId && !model.ShipmentCostList.Contains(s.ShipmentCostId)).ToListAsync();
            db.MovingFurnitureShipmentCosts.RemoveRange(removeList);
            await db.SaveChangesAsync();
            return model;
        }

        // Before a new order is written: its lists keep only the workers, machines and costs that exist, once each.
        public async Task<MovingFurnitureViewModel> WorkerList(MovingFurnitureViewModel model)
        {
            // Ids with no matching worker row drop out. The result follows the order the database
            // returns, which is not necessarily the input order.
            if (model.WorkerList != null)
                model.WorkerList = await db.Workers.Where(s => model.WorkerList.Contains(s.WorkerId)).Select(s => s.WorkerId).ToListAsync();
            return model;
        }

        public async Task<MovingFurnitureViewModel> MachineList(MovingFurnitureViewModel model)
        {
            if (model.MachineList != null)
                model.MachineList = await db.Machines.Where(s => model.MachineList.Contains(s.MachineId)).Select(s => s.MachineId).ToListAsync();
            return model;
        }

        public async Task<MovingFurnitureViewModel> AdditionalCostList(MovingFurnitureViewModel model)
        {
            if (model.AdditionalCostList != null)
            {
                // For example, the list [4, 4, 9] with costs 4 → 50 and 9 → 20 gives the list [4,
                // 9] and an AdditionalPrice of 70. An id with no cost row adds nothing, and a null
                // list leaves AdditionalPrice unchanged.
                var costs = await db.AdditionalCosts.Where(s => model.AdditionalCostList.Contains(s.AdditionalCostId)).ToListAsync();
                model.AdditionalCostList = costs.Select(s => s.AdditionalCostId).ToList();
                model.AdditionalPrice = costs.Sum(s => s.Cost);
            }
            return model;
        }

        // The order's items as shown: in code order, each with its furniture type's name.
        public async Task<List<MovingFurnitureItemViewModel>> HandleMovingFurnitureItems(IQueryable<MovingFurnitureItemViewModel> items)
        {
            // ToList runs the passed query synchronously with the Code ordering applied. The type
            // names are then loaded in a single query for the distinct type ids.
            var list = items.OrderBy(s => s.Code).ToList();
            var typeIds = list.Select(s => s.FurnitureTypeId).Distinct().ToList();
            var names = await db.FurnitureTypes.Where(s => typeIds.Contains(s.FurnitureTypeId)).ToDictionaryAsync(s => s.FurnitureTypeId, s => s.Name);
            foreach (var item in list)
                item.FurnitureTypeName = names.GetValueOrDefault(item.FurnitureTypeId);
            return list;
        }
    }
}
