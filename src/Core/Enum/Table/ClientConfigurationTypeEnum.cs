/*
 * Numbers the kinds of settings held in ClientConfiguration.ClientConfigurationTypeId.
 */
namespace Core.Enum.Table
{
    public enum ClientConfigurationTypeEnum
    {
        Money = 1,
        Finance = 2,
        Product = 3,
        Supplier = 4,
        Post = 5,
        Assay = 6,
        BillsPermissionConfigurations = 7
    }
}
