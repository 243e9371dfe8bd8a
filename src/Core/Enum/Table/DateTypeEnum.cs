namespace Core.Enum.Table
{
    // Which date of a document a search's date range applies to.
    public enum DateTypeEnum
    {
        None = 0,
        Request = 1,
        Request_JustDay = 2,
        Create = 3,
        Create_JustDay = 4
    }
}
