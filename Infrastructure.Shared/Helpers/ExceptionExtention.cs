using System;

namespace Infrastructure.Shared.Helpers
{
    public static class ExceptionExtention
    {
        /// <summary>
        /// The exception's message followed by its inner exception's message, if any.
        /// </summary>
        public static string Output(this Exception ex)
        {
            return ex.InnerException == null ? ex.Message : $"{ex.Message} - {ex.InnerException.Message}";
        }
    }
}
