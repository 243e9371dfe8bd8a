/*
 * Declares the SecuritGlassType service by closing BaseBusinessService over the SecuritGlassType
 * entity and its view model behind ISecuritGlassTypeService, and adds no members beyond its
 * constructor.
 */
using AutoMapper;
using ClientModel;
using ClientModel.EldalioSection.SecuritSegment.SecuritSettings;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.VisualBasic;
using Model;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using System.Security.Claims;

namespace ClientService.EldalioSection.SecuritSegment.SecuritSettings
{
    public class SecuritGlassTypeService : 
        BaseBusinessService<SecuritGlassType, SecuritGlassTypeViewModel>,
        ISecuritGlassTypeService
    {
        /// <summary>
        /// Passes the SQL context, mapper, Mongo settings and Mongo client unchanged to the base
        /// constructor and does nothing else.
        /// </summary>
        public SecuritGlassTypeService(
            SqlContext db, 
            IMapper mapper,
            IMongoDatabaseSettings mongoDBSettings,
            IMongoClient mongoClient
        ) : base(db, mapper,mongoDBSettings, mongoClient)
        {

        }
    }
}
