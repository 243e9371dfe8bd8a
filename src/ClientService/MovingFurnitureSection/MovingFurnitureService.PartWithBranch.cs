/*
 * Loads one order of a client, matched by a caller's predicate, together with its items, workers,
 * machines, costs and payments, then checks the user's branch before returning the mapped view
 * model.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace ClientService.MovingFurnitureSection
{
    public partial class MovingFurnitureService : BaseBusinessService<Model.MovingFurnitureSection.MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureService
    {
        // One order of the client with its items and links, read only when the user holds the order's branch.
        private async Task<MovingFurnitureViewModel> GetPartWithBranch(DbSet<Model.MovingFurnitureSection.MovingFurniture>? set, int clientId, string clientUserId, Expression<Func<Model.MovingFurnitureSection.MovingFurniture, bool>> predicate)
        {
            // The client filter is ANDed with the predicate, so no predicate can reach another
            // client's orders. The query splits into separate queries so the six includes don't
            // multiply rows, and it throws when nothing matches.
            var data = await set.AsNoTracking().Where(s => s.ClientId == clientId).Where(predicate)
                .Include(s => s.MovingFurnitureItem)
                .Include(s => s.MovingFurnitureWorker).Include(s => s.MovingFurnitureMachine)
                .Include(s => s.MovingFurnitureAdditionalCost).Include(s => s.MovingFurnitureShipmentCost).Include(s => s.MovingFurniturePayment)
                .AsSplitQuery().FirstOrDefaultAsync() ?? throw new Exception("Moving Furniture Not Found");

            // The branch is only known from the loaded row, so this check must follow the query
            // and come before mapping.
            await CheckClientUserClientBranch(data.ClientBranchId, clientUserId);
            return Mapper.Map<MovingFurnitureViewModel>(data);
        }
    }
}
