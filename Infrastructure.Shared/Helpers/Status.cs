namespace Infrastructure.Shared.Helpers
{
    /// <summary>
    /// Job outcomes, with the values MessageClass.StatusId uses: 1 success, -1 failure.
    /// </summary>
    public enum Status
    {
        Success = 1,
        Failed = -1
    }

    public enum StatusType
    {
        OK = 1,
        Failed = -1
    }

    public static class StatusExtention
    {
        public static int ToInt(this Status status)
        {
            return (int)status;
        }
    }
}
