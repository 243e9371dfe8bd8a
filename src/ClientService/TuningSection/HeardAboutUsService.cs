/*
 * Lookup for the HeardAboutUs entity with everything inherited. The base GetAll loads all rows and
 * maps them to HeardAboutUsViewModel.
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
    public class HeardAboutUsService : BaseSystemLookupService<HeardAboutUs, HeardAboutUsViewModel>, IHeardAboutUsService
    {
        public HeardAboutUsService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient) { }
    }
}
