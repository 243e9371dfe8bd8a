/*
 * Contracts for rows owned by a client with a code, for creator and modifier audit fields, and for
 * a nullable code.
 */
namespace Core.Interface
{
    public interface IClientInterface
    {
        int ClientId { get; set; }
        int Code { get; set; }
    }

    public interface IUserOperationInterface
    {
        DateTime CreatedDate { get; set; }
        string CreatedId { get; set; }
        DateTime? ModifiedDate { get; set; }
        string? ModifiedId { get; set; }
    }

    public interface ICodeInterface
    {
        int? Code { get; set; }
    }
}
