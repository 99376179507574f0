/*
 * Contract for the JSON HTTP helper that GenericHttpClientHandlerService implements. Optional
 * defaults come from the type a call goes through, so GetAsync's token can be omitted here
 * although the class requires it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Infrastructure.Shared.ApiNegotiator
{
    public interface IGenericHttpClientHandlerService
    {
        Task<T> GetAsync<T>(string uri, string authToken = "", Dictionary<string,string>? headers=null);
        /// <summary>
        /// A GET with a single parameter, sent as the last segment of the path.
        /// </summary>
        Task<T> GetSingleParameterAsync<T>(string uri, string param);
        Task<TR> PostAsync<T, TR>(string uri, T data, string authToken = "",Dictionary<string, string>? headers=null);
        Task<T> PostAsync<T>(string uri, T data, string authToken = "", Dictionary<string, string>? headers = null);
        Task<T> PutAsync<T>(string uri, T data, string authToken = "", Dictionary<string, string>? headers = null);
        Task DeleteAsync(string uri, string authToken = "", Dictionary<string, string>? headers = null);
    }
}
