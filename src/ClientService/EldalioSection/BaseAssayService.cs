/*
 * Base for assay services that reads per-client settings stored as JSON text in SQL rows and turns
 * them into typed objects with Newtonsoft.Json. Each reader looks up a row by client id plus a
 * configuration type or unit id, then deserializes its Json or Config column. The two profit-ratio
 * readers first ask the injected client user service for a permission check before touching the
 * Money configuration.
 */
using ClientService.ClientUserSection;
using Core.Enum.Table;
using Core.Interface;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using Model.ClientSection;
using MongoDB.Driver;
using Mongo;
using Newtonsoft.Json;
using AutoMapper;

namespace ClientService.EldalioSection
{
    public class BaseAssayService<T, V> : BaseBusinessService<T, V>
    where T : class, IClientInterface, IUserOperationInterface
    where V : class, ICodeInterface
    {
        public readonly IClientUserService clientUserSer;

        public BaseAssayService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings,IMongoClient mongoClient,IClientUserService clientUserService) : base(db, mapper, mongoDBSettings,mongoClient)
        {
            clientUserSer = clientUserService;
        }

        /// <summary>
        /// Fails loudly, unlike the other readers here. A missing Assay row and JSON that
        /// deserializes to null both raise the same message, so callers cannot tell them apart by
        /// message.
        /// </summary>
        public async Task<EldalioConfig> EldalioConfig(int clientId)
        {
            var setting = await db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientConfigurationTypeId == (int)ClientConfigurationTypeEnum.Assay);

            if (setting == null) throw new Exception("Error in Eldalio Config");

            return JsonConvert.DeserializeObject<EldalioConfig>(setting.Json) ?? throw new Exception("Error in Eldalio Config");
        }

        public async Task<int> UPVCAssayProfitRatio(string clientUserId, int clientId)
        {
            // The stored ratio is read only when CheckPermission returns false for showing
            // UpvcProfitPercent. When it returns true, the method yields 0 without querying
            // configurations.
            if (!await clientUserSer.CheckPermission(clientUserId, clientId, PartTypeEnum.UpvcProfitPercent, PermissionTypeEnum.Show))
            {
                var setting = await db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientConfigurationTypeId == (int)ClientConfigurationTypeEnum.Money);
                // A missing Money row or a null deserialization also yields 0, the same value as
                // the permitted branch.
                if (setting == null) return 0;

                MoneyConfig? moneyConfig = JsonConvert.DeserializeObject<MoneyConfig>(setting.Json);

                if (moneyConfig == null) return 0;

                return moneyConfig.UPVCAssayProfitRatio;
            }
            else
        {
                return 0;
        }
    }
        /// <summary>
        /// The caller picks the target type for each unit's Config JSON. Returns default(T2) when
        /// no unit matches both ids or the JSON deserializes to null.
        /// </summary>
        public async Task<T2?> UPVCUnitConfig<T2>(int upvcUnitId, int clientId)
        {
            var item = await db.UPVCUnits.FirstOrDefaultAsync(s => s.UPVCUnitId == upvcUnitId && s.ClientId == clientId);

            if (item == null) return default(T2);

            var res = JsonConvert.DeserializeObject<T2>(item.Config);

            if (res == null) return default(T2);

            return res;
        }

        public async Task<int> SecuritAssayProfitRatio(string clientUserId, int clientId)
        {
            if (!await clientUserSer.CheckPermission(clientUserId, clientId, PartTypeEnum.SecurityProfitPercent,PermissionTypeEnum.Show))
            {
                var setting = await db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientConfigurationTypeId == (int)ClientConfigurationTypeEnum.Money);
                // Here a missing row or null deserialization returns -1, which sets an absent
                // Money config apart from the permitted branch's 0.
                if (setting == null) return -1;

                MoneyConfig? moneyConfig = JsonConvert.DeserializeObject<MoneyConfig>(setting.Json);

                if (moneyConfig == null) return -1;
                return moneyConfig.SecuritAssayProfitRatio;
            }
            return 0;
        }
    }
}
