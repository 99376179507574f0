namespace Application.Wrappers
{
    /// <summary>
    /// Reply of every handler and entity manager call: the data, whether it succeeded, and a message.
    /// </summary>
    public class Response<T>
    {
        public Response()
        {
        }

        public Response(T data)
        {
            Succeeded = true;
            Data = data;
        }

        public Response(T data, string message)
        {
            Data = data;
            Message = message;
        }

        public Response(T data, bool succeeded, string message)
        {
            Data = data;
            Succeeded = succeeded;
            Message = message;
        }

        public bool Succeeded { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
