/*
 * A service exception logged to MongoDB with its message, stack trace, URL, source, inner
 * exception, user and model. Only ClientId gets an explicit element name; the other properties
 * keep their C# names, and Date defaults to the UTC time at which the object is built.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.ErrorLog
{
    public enum ServiceErrorLogTypeEnum
    {
        ClientService = 1
    }

    public class ServiceErrorLog
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public string? Message { get; set; }
        public string? StackTrace { get; set; }
        public string? URL { get; set; }
        public string? Source { get; set; }
        public string? InnerException { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        public string? UserId { get; set; }
        public string? Model { get; set; }
        public ServiceErrorLogTypeEnum ServiceErrorLogType { get; set; }
        public DateTime Date { get; set; } = DateTime.UtcNow;
    }
}
