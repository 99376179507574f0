namespace Application
{
    /// <summary>
    /// Outcome of a job or an update: StatusId 1 is success, -1 failure.
    /// </summary>
    public class MessageClass
    {
        public int StatusId { get; set; }
        public string StatusMessage { get; set; }
        public bool IsSuccessful => StatusId == ResponseMessage.Success;
    }

    public static class ResponseMessage
    {
        public const int Success = 1;
        public const int Failure = -1;
    }
}
