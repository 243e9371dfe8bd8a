/*
 * Handles manufacturing records for one client, each a header with lists of input and output rows,
 * stored in SQL through the shared base business service. Every query filters on clientId, so a
 * caller only reaches its own client's rows. Insert, Edit and Delete each run inside one database
 * transaction and roll it back on any exception. Insert and Edit return the record by re-reading
 * it through GetById. Each method logs a failure through LogError and answers null or false
 * instead of throwing.
 */
using AutoMapper;
using ClientModel.ManufacturingSection;
using ClientModel.ProductSection;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using MongoDB.Driver;
using Mongo;

namespace ClientService.ManufacturingSection
{
    public class ManufacturingService : BaseBusinessService<Model.ManufacturingSection.Manufacturing, ManufacturingViewModel>, IManufacturingService
    {
        public ManufacturingService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        /// <summary>
        /// Listing every manufacturing at once always throws; callers page through Search instead.
        /// </summary>
        public override Task<List<ManufacturingViewModel>> GetAll(int clientId, string clientUserId)
        { throw new Exception("you're not allowed to call this function"); }

        /// <summary>
        /// Loads the header and both child collections without change tracking, so the result is a
        /// detached snapshot; it answers null both when no row matches this client and id and when
        /// the query throws.
        /// </summary>
        public override async Task<ManufacturingViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                Model.ManufacturingSection.Manufacturing manufacturingModel = await db.Manufacturings
                    .AsNoTracking()
                    .Where(s => s.ClientId == clientId && s.ManufacturingId == id)
                    .Include(m => m.ManufacturingInput)
                    .Include(m => m.ManufacturingOutput)
                    .FirstOrDefaultAsync();

                if (manufacturingModel == null)
                {
                    return null;
                }

                // The header is mapped first and the two child lists are then mapped and assigned
                // separately, so they are filled from the included collections whatever the header
                // mapping does with them.
                ManufacturingViewModel res = Mapper.Map<ManufacturingViewModel>(manufacturingModel);
                res.ManufacturingInput = Mapper.Map<List<ManufacturingInputViewModel>>(manufacturingModel.ManufacturingInput);
                res.ManufacturingOutput = Mapper.Map<List<ManufacturingOutputViewModel>>(manufacturingModel.ManufacturingOutput);

                return res;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/" + nameof(GetById), clientId, clientUserId, id);
                return null;
            }
        }


        /// <summary>
        /// Builds the whole graph in memory, header plus children, and saves it with a single
        /// SaveChangesAsync inside the transaction, so either all rows are written or none.
        /// </summary>
        public override async Task<ManufacturingViewModel> Insert(ManufacturingViewModel model, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {

                Model.ManufacturingSection.Manufacturing manufacturing = Mapper.Map<Model.ManufacturingSection.Manufacturing>(model);
                // Set4C receives the mapped entity before any child is built, and its return value
                // replaces it.
                manufacturing = await Set4C(manufacturing, clientId, clientUserId);



                // The mapped child lists are replaced with empty ones, so only rows rebuilt below,
                // with client, audit and code values set here, are saved.
                manufacturing.ManufacturingInput = new List<Model.ManufacturingSection.ManufacturingInput>();
                manufacturing.ManufacturingOutput = new List<Model.ManufacturingSection.ManufacturingOutput>();
                int index = 0;

                // Input codes run on from one NextCode value plus the loop index: if NextCode
                // returns 41, three inputs get 41, 42 and 43.
                int nextCode = await NextCode<Model.ManufacturingSection.ManufacturingInput>(clientId);
                if (model.ManufacturingInput != null && model.ManufacturingInput.Count > 0)
                {
                    foreach (var d in model.ManufacturingInput)
                    {

                        var manufacturingInput = Mapper.Map<Model.ManufacturingSection.ManufacturingInput>(d);
                        manufacturingInput.ClientId = clientId;
                        manufacturingInput.ManufacturingId = manufacturing.ManufacturingId;
                        manufacturingInput.CreatedDate = DateTime.UtcNow;
                        manufacturingInput.CreatedId = clientUserId;
                        manufacturingInput.Code = nextCode + index;
                        manufacturing.ManufacturingInput.Add(manufacturingInput);
                        index++;
                    }
                }

                index = 0;
                // Outputs get their own sequence, with a fresh NextCode value and the index reset
                // to 0, so their codes do not continue from the inputs.
                nextCode = await NextCode<Model.ManufacturingSection.ManufacturingOutput>(clientId);
                if (model.ManufacturingOutput != null && model.ManufacturingOutput.Count > 0)
                {
                    foreach (var d in model.ManufacturingOutput)
                    {

                        var manufacturingOutput = Mapper.Map<Model.ManufacturingSection.ManufacturingOutput>(d);
                        manufacturingOutput.ClientId = clientId;
                        manufacturingOutput.ManufacturingId = manufacturing.ManufacturingId;
                        manufacturingOutput.CreatedDate = DateTime.UtcNow;
                        manufacturingOutput.CreatedId = clientUserId;
                        manufacturingOutput.Code = nextCode + index;
                        manufacturing.ManufacturingOutput.Add(manufacturingOutput);
                        index++;
                    }
                }



                db.Manufacturings.Add(manufacturing);


                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                // Re-reading through GetById returns the saved state, including the
                // database-generated ids of the header and children.
                return await GetById(manufacturing.ManufacturingId, clientId, clientUserId);

            }
            catch (Exception ex)
            {
                // Rolling back undoes the whole insert; the caller then gets null, the same as for
                // a missing record.
                await transaction.RollbackAsync();
                await LogError(ex, GetType().Name + "/" + nameof(Insert), clientId, clientUserId, model);
                return null;
            }
        }


        /// <summary>
        /// Updates the header through base.Edit, then merges the child rows: an input or output
        /// whose id matches an existing row of this manufacturing is updated, one without a match
        /// is inserted, and ids in the _Delete lists are removed.
        /// </summary>
        public override async Task<ManufacturingViewModel> Edit(ManufacturingViewModel model, int clientId, string clientUserId)
        {
            // Without an id there is nothing to edit, so it answers null before opening a
            // transaction.
            if (model.ManufacturingId == null)
            {
                return null;
            }

            using var transaction = db.Database.BeginTransaction();
            try
            {

                //checking for privileges on the object
                var manufacturing = await db.Manufacturings
                    .Where(s => s.ManufacturingId == model.ManufacturingId && s.ClientId == clientId)
                    .FirstOrDefaultAsync();
                // A missing record or one owned by another client answers null; the using
                // declaration disposes the transaction without a commit.
                if (manufacturing == null)
                {
                    return null;
                }

                //do some necessary changes
                skipedProperty.AddRange(new string[] { nameof(model.ManufacturingInput), nameof(model.ManufacturingInput_Delete)
                    , nameof(model.ManufacturingOutput), nameof(model.ManufacturingOutput_Delete)
                });

                // The child lists and delete-id lists are added to skipedProperty before base.Edit
                // is called, and this method applies those lists itself below; a null from
                // base.Edit is turned into an exception so the catch rolls everything back.
                var doc = await base.Edit(model, clientId, clientUserId)
                    ?? throw new Exception("Error in base Edit Manufacturing");





                if (model.ManufacturingInput != null && model.ManufacturingInput.Count > 0)
                {
                    foreach (var item in model.ManufacturingInput)
                    {
                        // The lookup is limited to this client and this manufacturing, so a row id
                        // from another record never matches and that item is inserted as a new
                        // row.
                        var obj = await db.ManufacturingInputs
                        .Where(s => s.ClientId == clientId && s.ManufacturingId == doc.ManufacturingId
                        && s.ManufacturingInputId == item.ManufacturingInputId)
                        .FirstOrDefaultAsync();

                        if (obj == null)
                        {
                            obj = Mapper.Map<Model.ManufacturingSection.ManufacturingInput>(item);
                            obj.ClientId = clientId;
                            obj.ManufacturingId = manufacturing.ManufacturingId;
                            obj.CreatedDate = DateTime.UtcNow;
                            obj.CreatedId = clientUserId;
                            // Each new row is saved right away, still inside the transaction,
                            // before NextCode is asked for the next row's code.
                            obj.Code = await NextCode<Model.ManufacturingSection.ManufacturingInput>(clientId);
                            await db.ManufacturingInputs.AddAsync(obj);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Only product, unit, count and notes are copied onto an existing row,
                            // together with the modified stamps; the tracked entity is written by
                            // the final SaveChangesAsync.
                            obj.ProductId = item.ProductId;
                            obj.ProductUnitId = item.ProductUnitId;
                            obj.Count = item.Count;
                            obj.Notes = item.Notes;
                            obj.ModifiedDate = DateTime.UtcNow;
                            obj.ModifiedId = clientUserId;
                        }
                    }
                }

                if (model.ManufacturingInput_Delete != null && model.ManufacturingInput_Delete.Count > 0)
                {
                    foreach (var item in model.ManufacturingInput_Delete)
                    {
                        var obj = await db.ManufacturingInputs
                        .Where(s => s.ClientId == clientId && s.ManufacturingId == doc.ManufacturingId
                                   && s.ManufacturingInputId == item)
                        .FirstOrDefaultAsync();

                        // Ids that match no row of this manufacturing are skipped without error.
                        if (obj != null)
                        {
                            db.ManufacturingInputs.Remove(obj);
                        }
                    }
                }



                // Output rows follow the same match, update or insert rule as the inputs above.
                if (model.ManufacturingOutput != null && model.ManufacturingOutput.Count > 0)
                {
                    foreach (var item in model.ManufacturingOutput)
                    {
                        var obj = await db.ManufacturingOutputs
                        .Where(s => s.ClientId == clientId && s.ManufacturingId == doc.ManufacturingId
                        && s.ManufacturingOutputId == item.ManufacturingOutputId)
                        .FirstOrDefaultAsync();

                        if (obj == null)
                        {
                            obj = Mapper.Map<Model.ManufacturingSection.ManufacturingOutput>(item);
                            obj.ClientId = clientId;
                            obj.ManufacturingId = manufacturing.ManufacturingId;
                            obj.CreatedDate = DateTime.UtcNow;
                            obj.CreatedId = clientUserId;
                            obj.Code = await NextCode<Model.ManufacturingSection.ManufacturingOutput>(clientId);
                            await db.ManufacturingOutputs.AddAsync(obj);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            obj.ProductId = item.ProductId;
                            obj.ProductUnitId = item.ProductUnitId;
                            obj.Count = item.Count;
                            obj.Notes = item.Notes;
                            obj.ModifiedDate = DateTime.UtcNow;
                            obj.ModifiedId = clientUserId;
                        }
                    }
                }

                if (model.ManufacturingOutput_Delete != null && model.ManufacturingOutput_Delete.Count > 0)
                {
                    foreach (var item in model.ManufacturingOutput_Delete)
                    {
                        var obj = await db.ManufacturingOutputs
                        .Where(s => s.ClientId == clientId && s.ManufacturingId == doc.ManufacturingId
                                   && s.ManufacturingOutputId == item)
                        .FirstOrDefaultAsync();

                        if (obj != null)
                        {
                            db.ManufacturingOutputs.Remove(obj);
                        }
                    }
                }


                // This save writes the pending updates and removals of both child kinds before the
                // commit.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();


                //return the result
                return await GetById(manufacturing.ManufacturingId, clientId, clientUserId);



            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, GetType().Name + "/" + nameof(Edit), clientId, clientUserId, model);
                return null;
            }
        }


        /// <summary>
        /// Answers true only after the header and all of its input and output rows are removed in
        /// one commit; a missing record or any error answers false.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {


                // The two-argument GetById returns the tracked entity that is passed to Remove
                // below, not the view model returned by this class's GetById.
                var data = await GetById(id, clientId);



                if (data == null)
                {
                    return false;
                }


                // Children are loaded and removed explicitly, so they are deleted in the same save
                // as the header.
                var deleteChildManufacturingInput = await db.ManufacturingInputs
                    .Where(s => s.ClientId == clientId && s.ManufacturingId == id)
                    .ToListAsync();

                db.ManufacturingInputs.RemoveRange(deleteChildManufacturingInput);

                var deleteChildManufacturingOutput = await db.ManufacturingOutputs
                    .Where(s => s.ClientId == clientId && s.ManufacturingId == id)
                    .ToListAsync();

                db.ManufacturingOutputs.RemoveRange(deleteChildManufacturingOutput);
                db.Manufacturings.Remove(data);






                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, GetType().Name + "/" + nameof(Delete), clientId, clientUserId, id);
                return false;
            }
        }





        /// <summary>
        /// Filters this client's records by a name substring when Name is given, sorts them by name
        /// in descending order and returns one page plus the total count.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(ManufacturingSearchModel model, int clientId, string clientUserId)
        {
            try
            {

                var query = db.Manufacturings
                    .AsNoTracking()
                    .Where(s => s.ClientId == clientId
                        && (
                        string.IsNullOrEmpty(model.Name) || s.Name.Contains(model.Name)
                        )
                        )
                    .OrderByDescending(s => s.Name);

                var res = new SearchResponseViewModel();
                // Total counts every match before paging: with 57 matches, Skip 20 and Take 10 it
                // is still 57, while Data holds matches 21 to 30.
                res.Total = await query.CountAsync();
                res.Data = Mapper.Map<List<ManufacturingViewModel>>(await query.Skip(model.Skip).Take(model.Take)
                    .AsNoTracking().ToListAsync());
                return res;


            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/" + nameof(Search), clientId, clientUserId, model);
                return null;
            }
        }

    }
}
