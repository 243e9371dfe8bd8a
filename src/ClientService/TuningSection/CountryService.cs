/*
 * Country lookup with no logic of its own: the inherited GetAll returns all Country rows mapped to
 * CountryViewModel.
 */
using AutoMapper;
using Model;
using Model.TuningSection;
using ClientModel.TuningSection;
using Mongo;
using MongoDB.Driver;
using Core.Interface;
using Microsoft.Extensions.Options;

namespace ClientService.TuningSection
{
    public class CountryService : BaseSystemLookupService<Country, CountryViewModel>, ICountryService
    {
        public CountryService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient) { }
    }
}
