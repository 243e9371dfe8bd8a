/*
 * An outgoing HTTP call to a messaging gateway, logged in MongoDB. The log records which gateway
 * was called (one of the HttpClientRequestLogTypeEnum strings), the URL, the JSON body, the
 * response text and the status code. It also holds the client, the user and a UTC time set when
 * the object is built.
 */
using System.Net;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.RequestLog
{
    public static class HttpClientRequestLogTypeEnum
    {
        public const string AllSys = "AllSys";
        public const string SMMControl = "SMMControl";
    }

    public class HttpClientRequestLog
    {
        [BsonId]
        public ObjectId Id { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        public string? UserId { get; set; }
        public string? HttpClientRequestLogType { get; set; }
        public string? Response { get; set; }
        public string? Url { get; set; }
        public string? JsonContent { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public DateTime Date { get; set; } = DateTime.UtcNow;
    }
}
