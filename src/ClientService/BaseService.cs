/*
 * Shared base for the client-side services. It holds the SQL context and AutoMapper instance that
 * derived services query and map with, and it writes error and HTTP request records to two MongoDB
 * collections. The ownership checks load the stock, branch or locker ids assigned to a user and
 * throw when a requested id is not among them. Static helpers set DevExpress PDF and Excel export
 * options and build a unique output path under wwwroot. The entity helpers stamp client, audit and
 * sequential code fields, and read per-client JSON configuration.
 */
using AutoMapper;
using ClientModel;
using Core;
using Core.Enum.Table;
using Core.Interface;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Model;
using Model.ClientSection;
using Model.ClientUserSection;
using Mongo;
using Mongo.ErrorLog;
using Mongo.RequestLog;
using MongoDB.Driver;
using Newtonsoft.Json;
using System.IO;
using static System.Net.Mime.MediaTypeNames;

namespace ClientService
{
    public class BaseService : IBaseService
    {
        public readonly SqlContext db;
        public readonly IMapper Mapper;
        private readonly IMongoCollection<ServiceErrorLog> serviceErrorLog;
        private readonly IMongoCollection<HttpClientRequestLog> requestLog;
        /// <summary>
        /// Both Mongo collections come from the one database named in the settings, and their
        /// collection names are fixed strings.
        /// </summary>
        public BaseService(SqlContext context, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
        {
            db = context;
            Mapper = mapper;
            serviceErrorLog = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<ServiceErrorLog>("ServiceErrorLog");
            requestLog = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<HttpClientRequestLog>("HttpClientRequestLog");
        }
        // log
        public async Task LogError(Exception ex, string url, int clientId, string clientUserId, object model = null)
        {
            try
            {
                // Exception fields are read with ?. so a null ex still produces a record. The
                // inner exception and the model are stored as JSON text, and a null model becomes
                // the string "null".
                ServiceErrorLog data = new ServiceErrorLog
                {
                    Message = ex?.Message,
                    StackTrace = ex?.StackTrace,
                    URL = url,
                    Source = ex?.Source,
                    InnerException = JsonConvert.SerializeObject(ex?.InnerException),
                    ClientId = clientId,
                    UserId = clientUserId,
                    Model = JsonConvert.SerializeObject(model),
                    ServiceErrorLogType = ServiceErrorLogTypeEnum.ClientService
                };

                await serviceErrorLog.InsertOneAsync(data);
            }
            catch
            {
                // If the Mongo insert fails, the caller gets the original exception rather than
                // the logging error.
                throw ex;
            }
        }
        public async Task RequestLog(int clientId, string clientUserId, string logTypeEnum, HttpResponseMessage response, string url, StringContent stringContent)
        {
            // Reads the request body so that both overloads store plain text. A null content is
            // logged as an empty string.
            await RequestLog(clientId, clientUserId, logTypeEnum, response, url, stringContent == null ? "" : await stringContent.ReadAsStringAsync());
        }
        public async Task RequestLog(int clientId, string clientUserId, string logTypeEnum, HttpResponseMessage response, string url, string content)
        {
            // The whole response is serialized and its StatusCode is read directly, so response
            // must not be null.
            await requestLog.InsertOneAsync(new HttpClientRequestLog
            {
                ClientId = clientId,
                UserId = clientUserId,
                HttpClientRequestLogType = logTypeEnum,
                Response = JsonConvert.SerializeObject(response),
                Url = url,
                JsonContent = content,
                StatusCode = response.StatusCode,
            });
        }

        // functionality
        public async Task<string> ShadowText(string text)
        {
            // Null or empty input returns null without a database round trip.
            if (string.IsNullOrEmpty(text)) return null;
            // Calls the scalar SQL function with text bound through the {0} parameter. The Name
            // alias matches the column that SqlScriptModel maps, and a missing row yields null.
            return await db.SqlScriptModel.FromSqlRaw("SELECT [dbo].[FN_ShadowText]({0}) AS Name", text).AsNoTracking()
                .Select(s => s.Name).FirstOrDefaultAsync();
        }

        public async Task<List<int>> GetClientUserStocks(string clientUserId)
        {
            // Untracked query for the stock ids linked to the user. An unknown user gives an empty
            // list, so every check below then throws.
            return await db.ClientUserClientStocks.AsNoTracking().Where(s => s.ClientUserId == clientUserId)
                .Select(s => s.ClientStockId).ToListAsync();
        }
        public async Task CheckClientUserClientStock(int clientStockId, string clientUserId)
        {
            // Throws when the id is not among the user's stocks. For example, with stocks [4, 9],
            // id 5 throws and id 9 passes.
            if ((await GetClientUserStocks(clientUserId)).IndexOf(clientStockId) == -1)
                throw new Exception("Attempting to gain access to information from a stock over which he has no control");
        }
        public async Task CheckClientUserClientStock(List<int> clientStockList, string clientUserId)
        {
            // Loads the user's stocks once and searches each requested id linearly. The first
            // missing id throws, and an empty request list passes.
            var clientUserStocks = await GetClientUserStocks(clientUserId);

            for (int i = 0; i < clientStockList.Count; i++)
                if (clientUserStocks.IndexOf(clientStockList[i]) == -1)
                    throw new Exception("Attempting to gain access to information from a stock over which he has no control");
        }

        /// <summary>
        /// Same pattern as the stock methods, applied to branch links.
        /// </summary>
        public async Task<List<int>> GetClientUserBranches(string clientUserId)
        {
            return await db.ClientUserClientBranches.AsNoTracking().Where(s => s.ClientUserId == clientUserId)
                .Select(s => s.ClientBranchId).ToListAsync();
        }
        public async Task CheckClientUserClientBranch(int clientBranchId, string clientUserId)
        {
            if ((await GetClientUserBranches(clientUserId)).IndexOf(clientBranchId) == -1)
                throw new Exception("Attempting to gain access to information from a branch over which he has no control");
        }
        public async Task CheckClientUserClientBranch(List<int> clientBranchList, string clientUserId)
        {
            var clientUserBranches = await GetClientUserBranches(clientUserId);

            for (int i = 0; i < clientBranchList.Count; i++)
                if (clientUserBranches.IndexOf(clientBranchList[i]) == -1)
                    throw new Exception("Attempting to gain access to information from a branch over which he has no control");
        }

        /// <summary>
        /// Same pattern again, applied to locker links.
        /// </summary>
        public async Task<List<int>> GetClientUserLockers(string clientUserId)
        {
            return await db.ClientUserClientLockers.AsNoTracking().Where(s => s.ClientUserId == clientUserId)
                .Select(s => s.ClientLockerId).ToListAsync();
        }
        public async Task CheckClientUserClientLocker(int clientLockerId, string clientUserId)
        {
            if ((await GetClientUserLockers(clientUserId)).IndexOf(clientLockerId) == -1)
                throw new Exception("Attempting to gain access to information from a locker over which he has no control");
        }
        public async Task CheckClientUserClientLocker(List<int> clientLockerList, string clientUserId)
        {
            var clientUserLockers = await GetClientUserLockers(clientUserId);

            for (int i = 0; i < clientLockerList.Count; i++)
                if (clientUserLockers.IndexOf(clientLockerList[i]) == -1)
                    throw new Exception("Attempting to gain access to information from a locker over which he has no control");
        }

        // report
        public static void Pdf(XtraReport report)
        {
            // Changes the report's own PDF options in place, so they apply to any later export of
            // that report. Output is compressed, images become medium-quality JPEG, and author and
            // producer metadata are fixed.
            PdfExportOptions pdfExportOptions = report.ExportOptions.Pdf;
            pdfExportOptions.Compressed = true;
            pdfExportOptions.ImageQuality = PdfJpegImageQuality.Medium;
            pdfExportOptions.ConvertImagesToJpeg = true;
            pdfExportOptions.DocumentOptions.Author = "Bravenia";
            pdfExportOptions.DocumentOptions.Producer = "Bravenia Solutions";
        }
        public static void Excel(XtraReport report, string lang)
        {
            // Exports to a single xlsx file with one sheet named data. It writes cell values
            // rather than display text and fits the print area to one page in both directions.
            XlsxExportOptions xlsxExportOptions = report.ExportOptions.Xlsx;
            xlsxExportOptions.ExportMode = XlsxExportMode.SingleFile;
            xlsxExportOptions.SheetName = "data";
            xlsxExportOptions.TextExportMode = TextExportMode.Value;
            xlsxExportOptions.ExportHyperlinks = true;
            xlsxExportOptions.FitToPrintedPageHeight = true;
            xlsxExportOptions.FitToPrintedPageWidth = true;
            xlsxExportOptions.ShowGridLines = true;
            // Only the exact code "ar" switches the workbook to right-to-left; any other value
            // keeps the default.
            if (lang == "ar") xlsxExportOptions.RightToLeftDocument = DevExpress.Utils.DefaultBoolean.True;
        }
        public static string GetReportPath(int clientId, string clientUserId, string type, string extension)
        {
            // The path is relative to the process's working directory, and the folder
            // wwwroot/<clientId>/<type> is created on first use.
            var path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", clientId.ToString(), type);

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // The name joins a UTC timestamp with hyphens in place of colons, the user id, a
            // random number from 0 to 9999998, and the extension. Two calls by the same user in
            // the same second therefore differ only in the random part.
            var file = DateTime.UtcNow.ToString("yyyy-MM-ddTHH-mm-ss") + "." + clientUserId + "." + (Random.Shared.Next(0, 9999999)) + "." + extension;

            return Path.Combine(path, file);
        }

        // helper
        public async Task<T> ClientConfig<T>(int clientId, ClientConfigurationTypeEnum type) where T : class
        {
            // Throws when no configuration row matches the client and type. It throws again below
            // when the stored Json deserializes to null, such as the literal null.
            var config = JsonConvert.DeserializeObject<T>((
                await db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientConfigurationTypeId == (int)type)
                ?? throw new Exception("Error in Client Config")).Json);

            if (config == null)
                throw new Exception("Error in Client Config");

            return config;
        }
        public async Task<T> Set4C<T>(T model, int clientId, string clientUserId) where T : class, IClientInterface, IUserOperationInterface
        {
            // Stamps ownership and creation audit fields; the modification fields are left to
            // Set2M.
            model.ClientId = clientId;
            model.CreatedDate = DateTime.UtcNow;
            model.CreatedId = clientUserId;
            // The code is computed from rows already stored, so this model is not counted until it
            // is saved.
            model.Code = await NextCode<T>(clientId);
            return model;
        }
        public T Set2M<T>(T model, string clientUserId) where T : class, IClientInterface, IUserOperationInterface
        {
            // Only the modification fields change; the creation fields and Code stay as they are.
            model.ModifiedId = clientUserId;
            model.ModifiedDate = DateTime.UtcNow;
            return model;
        }
        public async Task<int> NextCode<T>(int clientId) where T : class, IClientInterface
        {
            // Takes the highest Code among this client's rows and adds one. With codes 3 and 7 the
            // result is 8, and a client with no rows starts at 1.
            var code = (await db.Set<T>().Where(s => s.ClientId == clientId).OrderByDescending(s => s.Code).FirstOrDefaultAsync())?.Code;
            return code == null ? 1 : code.Value + 1;
        }
        public static List<int> ConvertIdsStringToList(string idsString)
        {
            // Null or empty input returns null, not an empty list, so callers must check for null.
            if (string.IsNullOrEmpty(idsString))
            {
                return null;
            }

            var idsArray = idsString.Split(',');
            var idsList = new List<int>();

            foreach (var id in idsArray)
            {
                // Entries that fail to parse are skipped. The default int.TryParse style allows
                // surrounding spaces, so "1, 2,x,3" gives [1, 2, 3] and "a,b" gives an empty list.
                if (int.TryParse(id, out int convertedId))
                {
                    idsList.Add(convertedId);
                }
            }

            return idsList;
        }

    }
}
