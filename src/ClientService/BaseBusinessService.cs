/*
 * Provides generic, client-scoped CRUD over an Entity Framework Core set of T1 entities, exposing
 * them as T2 models mapped through AutoMapper. The key column name is derived from the entity type
 * name, and lookups by key use expression trees built at runtime. Reads and deletes check the
 * row's ClientId, so another client's row is treated as missing. Insert assigns the numeric Code,
 * and Edit copies model properties onto the loaded entity by reflection, skipping a list of
 * protected names. Public methods log exceptions through LogError and return null or false.
 */
using AutoMapper;
using Core.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Model;
using Mongo;
using MongoDB.Driver;
using System.Linq.Expressions;

namespace ClientService
{
    /// <summary>
    /// T1 is the stored entity and carries ClientId, Code and the audit fields. T2 is the model
    /// exchanged with callers and carries an optional Code.
    /// </summary>
    public class BaseBusinessService<T1, T2> : BaseService, IBaseBusinessService<T1, T2> where T1 : class, IClientInterface, IUserOperationInterface where T2 : class, ICodeInterface
    {
        private readonly DbSet<T1> dbSet;
        /// <summary>
        /// For an entity type named Item this is "ItemId". Both T1 and T2 must have a property with
        /// exactly this name.
        /// </summary>
        public readonly string pk;
        public readonly string TableName;
        /// <summary>
        /// Edit never copies these names from the model, so the owner, creation audit and key of an
        /// existing row keep their stored values.
        /// </summary>
        public List<string> skipedProperty;
        public BaseBusinessService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient) 
        { 
            dbSet = db.Set<T1>();
            TableName = typeof(T1).Name;
            pk = TableName + "Id";
            skipedProperty = [
                "ClientId"
                , "CreatedDate"
                , "CreatedId"
                , pk
            ];
        }

        /// <summary>
        /// Builds x =&gt; x.name == value. The constant takes the runtime type of value, so the
        /// property type must match it exactly; an int constant against an int? property makes
        /// Expression.Equal throw.
        /// </summary>
        static Expression<Func<T1, bool>> BuildCondition(string name, object value)
        {
            var parameter = Expression.Parameter(typeof(T1), "x");
            var property = Expression.Property(parameter, name);
            var constant = Expression.Constant(value);
            var equal = Expression.Equal(property, constant);

            return Expression.Lambda<Func<T1, bool>>(equal, parameter);
        }
        Expression<Func<T1, bool>> BuildPKCondition(int id)
        {
            return BuildCondition(pk, id);
        }
        /// <summary>
        /// Reads the model's key property and parses its string form. A null or non-numeric value
        /// throws, and callers' catch blocks turn that into a null or false result.
        /// </summary>
        int GetPKValue(T2 model)
        {

            if (int.TryParse(GetPropertyValue(model, pk)?.ToString(), out int value))
            {
                return value;
            }
            throw new Exception("Error in Get PK Value");
        }

        static object? GetPropertyValue(T2 model, string name)
        {
            return model.GetType()?.GetProperty(name)?.GetValue(model, null);
        }

        /// <summary>
        /// Takes the client's row with the highest Code and adds one. For example, codes 3 and 7
        /// give 8, and a client with no rows gets 1.
        /// </summary>
        public async Task<int> NextCode(int clientId)
        {
            var s = await dbSet.Where(x => x.ClientId == clientId).OrderByDescending(x => x.Code).FirstOrDefaultAsync();
            if (s == null)
            {
                return 1;
            }
            return s.Code + 1;
        }

        /// <summary>
        /// The base behaviour forbids choosing codes. Derived services override this to let Insert
        /// and Edit take Code from the model.
        /// </summary>
        public virtual async Task<bool> EnableCodeEdit(int clientId)
        {
            return await Task.FromResult(false);
        }
        /// <summary>
        /// Queries by key alone, then rejects rows whose ClientId differs. This makes another
        /// client's row look the same as a missing one.
        /// </summary>
        public async Task<T1?> GetById(int id, int clientId)
        {
            var s = await dbSet.FirstOrDefaultAsync(BuildPKCondition(id));
            if (s == null || s.ClientId != clientId)
            {
                return null;
            }
            return s;
        }
        /// <summary>
        /// Failures are logged and returned as null, so callers cannot tell an error from a code
        /// that does not exist.
        /// </summary>
        public virtual async Task<T2?> GetByCode(int code, int clientId, string clientUserId)
        {
            try
            {
                var s = await dbSet.FirstOrDefaultAsync(x => x.Code == code && x.ClientId == clientId);
                if (s == null)
                {
                    return null;
                }
                return Mapper.Map<T2>(s);
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseGetByCode", clientId, clientUserId, code);
                return null;
            }
        }

        public virtual async Task<List<T2>?> GetAll(int clientId, string clientUserId)
        {
            try
            {
                List<T2>? ret = null;
                // Only the 300 most recently created rows are returned, newest first.
                var entities = await dbSet.Where(s => s.ClientId == clientId).OrderByDescending(s => s.CreatedDate).Take(300).AsNoTracking().ToListAsync();
                if (entities != null)
                {
                    ret = Mapper.Map<List<T2>>(entities);
                }

                return ret;
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseGetAll", clientId, clientUserId, null);
                return null;
            }
        }

        public virtual async Task<T2?> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var s = await GetById(id, clientId);
                if (s == null)
                {
                    return null;
                }
                return Mapper.Map<T2>(s);
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseGetById", clientId, clientUserId, id);
                return null;
            }
        }

        public virtual async Task<T2?> Insert(T2 model, int clientId, string clientUserId)
        {
            try
            {
                T1 data = Mapper.Map<T1>(model);
                // The model's Code is used only when code editing is enabled and a value is
                // supplied; otherwise the next free code for the client is assigned.
                data.Code = await EnableCodeEdit(clientId) && model.Code.HasValue ? model.Code.Value : await NextCode(clientId);
                // The owner and creation audit fields are set here, after mapping, so values sent
                // in the model cannot override them.
                data.ClientId = clientId;
                data.CreatedId = clientUserId;
                data.CreatedDate = DateTime.UtcNow;
                await dbSet.AddAsync(data);
                await db.SaveChangesAsync();
                return Mapper.Map<T2>(data);
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseInsert", clientId, clientUserId, model);
                return null;
            }
        }
        public virtual async Task<T2?> Edit(T2 model, int clientId, string clientUserId)
        {
            try
            {
                // Loads the tracked entity for the model's key and client, or gets null when the
                // row is missing or belongs to another client.
                T1? data = await FoundValidation(model, clientId);
                if (data == null)
                {
                    return null;
                }
                data.ModifiedId = clientUserId;
                data.ModifiedDate = DateTime.UtcNow;
                bool enableCodeEdit = await EnableCodeEdit(clientId);
                if (!enableCodeEdit)
                {
                    // When code editing is off, Code is added to the skip list so the stored code
                    // survives the copy below.
                    skipedProperty.Add("Code");
                }
                // A model without a Code stops the edit before any copy or save. The audit fields
                // set above then remain only on the tracked entity.
                if (!model.Code.HasValue)
                {
                    return null;
                }
                // Each property of the model's runtime type is copied by name. Names the entity
                // lacks resolve to null and are ignored.
                var properties = model.GetType().GetProperties();
                foreach (var property in properties)
                {
                    string name = property.Name;
                    if (!skipedProperty.Contains(name))
                    {
                        var value = model.GetType()?.GetProperty(name)?.GetValue(model, null);
                        data.GetType()?.GetProperty(name)?.SetValue(data, value, null);
                    }
                }
                await db.SaveChangesAsync();
                return Mapper.Map<T2>(data);
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseEdit", clientId, clientUserId, model);
                return null;
            }
        }
        /// <summary>
        /// Returns false when the model's new ParentId appears among the ids that dbFN returns for
        /// this row's key. A null ParentId always passes.
        /// </summary>
        public async Task<bool> PreventParentForTreeTable(T2 model, string dbFN)
        {
            int? parentId = (int?)GetPropertyValue(model, nameof(TreeModel.ParentId));
            if (parentId != null)
            {
                int id = GetPKValue(model);
                // The key column is aliased to Value so the rows fit SqlIntFunctionModel.
                var childIds = await db.SqlIntFunctionModel.FromSqlRaw($"SELECT {pk} AS Value FROM {dbFN}({id})").AsNoTracking().Select(s => s.Value).ToListAsync();
                if (childIds != null && childIds.IndexOf(parentId.Value) > -1)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual async Task<T2?> Edit(T2 model, int clientId, string clientUserId, string dbFNToCheckParent)
        {
            try
            {
                // Ownership is checked first so the database function is not queried for a row the
                // client cannot edit.
                if (await FoundValidation(model, clientId) == null)
                {
                    return null; // To Prevent Query PreventParentForTreeTable
                }
                if (!await PreventParentForTreeTable(model, dbFNToCheckParent))
                {
                    return null;
                }
                // The plain Edit loads the entity again and performs the property copy and save.
                return await Edit(model, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseEdit", clientId, clientUserId, model);
                return null;
            }

        }        
        public virtual async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            try
            {
                // Loading through the client-checked GetById stops one client from deleting
                // another client's row.
                T1? data = await GetById(id, clientId);
                if (data == null)
                {
                    return false;
                }
                dbSet.Remove(data);
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, "BaseDelete", clientId, clientUserId, id);
                return false;
            }
        }
        /// <summary>
        /// Finds the existing entity that the model refers to, scoped to the client. Both Edit
        /// overloads use the null result to reject the update.
        /// </summary>
        public async Task<T1?> FoundValidation(T2 model, int clientId)
        {
            int id = GetPKValue(model);
            var data = await GetById(id, clientId);
            return data;
        }
    }
}
