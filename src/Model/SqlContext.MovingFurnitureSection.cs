/*
 * Every moving-order set on SqlContext: orders and their child rows, price lists with their items,
 * the worker, machine, furniture type and status lookups, and the shipment and additional costs
 * from ShipmentSection. The status rows come from seed data in MovingFurnitureStatusConfiguration.
 */
using Microsoft.EntityFrameworkCore;
using Model.MovingFurnitureSection;
using Model.MovingFurnitureSection.Lookup;
using Model.ShipmentSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<MovingFurniture> MovingFurnitures { get; set; }
        public DbSet<MovingFurnitureItem> MovingFurnitureItems { get; set; }
        public DbSet<MovingFurniturePayment> MovingFurniturePayments { get; set; }
        public DbSet<MovingFurnitureWorker> MovingFurnitureWorkers { get; set; }
        public DbSet<MovingFurnitureMachine> MovingFurnitureMachines { get; set; }
        public DbSet<MovingFurnitureAdditionalCost> MovingFurnitureAdditionalCosts { get; set; }
        public DbSet<MovingFurnitureShipmentCost> MovingFurnitureShipmentCosts { get; set; }
        public DbSet<MovingFurniturePriceList> MovingFurniturePriceLists { get; set; }
        public DbSet<MovingFurniturePriceListItem> MovingFurniturePriceListItems { get; set; }
        public DbSet<Worker> Workers { get; set; }
        public DbSet<Machine> Machines { get; set; }
        public DbSet<FurnitureType> FurnitureTypes { get; set; }
        /// <summary>
        /// Holds the three seeded states. MovingFurnitureStatus has no client column.
        /// </summary>
        public DbSet<MovingFurnitureStatus> MovingFurnitureStatuses { get; set; }
        /// <summary>
        /// These two types live in ShipmentSection but are registered here, next to the moving sets
        /// whose join rows point to them.
        /// </summary>
        public DbSet<ShipmentCost> ShipmentCosts { get; set; }
        public DbSet<AdditionalCost> AdditionalCosts { get; set; }
    }
}
