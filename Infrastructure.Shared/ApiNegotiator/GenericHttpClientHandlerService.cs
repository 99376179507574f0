/*
 * Wraps HttpClient for JSON calls: each request gets a fresh client from CreateHttpClient with a
 * JSON Accept header, an optional Bearer token and any extra headers, and that client is disposed
 * when the method returns. Request bodies are serialized and response bodies deserialized with
 * Newtonsoft.Json. Get, both Posts and Put catch every exception and return default instead, so
 * callers see a failure only as a default or partly filled result. Delete has no such catch. Post
 * and Put send through a Polly wait-and-retry policy.
 */
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Infrastructure.Shared.ApiNegotiator
{
    public class GenericHttpClientHandlerService : IGenericHttpClientHandlerService
    {
        /// <summary>
        /// The body is read and deserialized as T for every status, so a 403, 401, 404 or other
        /// error body comes back as a T built from whichever JSON fields match T. A network
        /// failure, or a body that is not valid JSON for T, yields default.
        /// </summary>
        public async Task<T> GetAsync<T>(string uri, string authToken, Dictionary<string,string>? headers=null)
        {
            try
            {
                using var httpClient = CreateHttpClient(authToken,headers);
                string jsonResult = string.Empty;
                var response = await httpClient.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult);
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.NotFound)
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult);
                }
                else if (!response.IsSuccessStatusCode)
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult);
                }
                return default;
            }
            catch (Exception ex)
            {
                return default;
            }
        }

        /// <summary>
        /// The parameter is escaped before it is appended as one path segment, so a slash in it
        /// cannot start a new segment: uri "api/items" with param "a b/c" becomes
        /// "api/items/a%20b%2Fc". The empty token means no Authorization header is sent.
        /// </summary>
        public Task<T> GetSingleParameterAsync<T>(string uri, string param)
        {
            return GetAsync<T>($"{uri}/{Uri.EscapeDataString(param)}", "");
        }

        public async Task<T> PostAsync<T>(string uri, T data, string authToken = "",Dictionary<string,string>? headers=null)
        {
            try
            {
                using var httpClient = CreateHttpClient(authToken,headers);
                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                string jsonResult = string.Empty;

                // Only a thrown WebException triggers a retry, up to five more tries, waiting
                // 2^attempt seconds before each one: 2, 4, 8, 16 and 32, or 62 seconds of waiting
                // in all.
                var result = await Policy
                        .Handle<WebException>(ex => true)
                        .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                        .ExecuteAsync(async () =>
                        {
                            return await httpClient.PostAsync(uri, content);
                        });

                // The body is read only on a success status, so for any other status jsonResult is
                // still empty when it reaches the final deserialize.
                if (result.IsSuccessStatusCode)
                {
                    jsonResult = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult);
                }
                else if (result.StatusCode == HttpStatusCode.Forbidden)
                {
                }
                else
                {
                }

                return JsonConvert.DeserializeObject<T>(jsonResult);
            }
            catch (Exception ex)
            {
                return default;
            }
        }

        public async Task<TR> PostAsync<T, TR>(string uri, T data, string authToken = "", Dictionary<string, string>? headers = null)
        {
            try
            {
                using var httpClient = CreateHttpClient(authToken,headers);
                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                string jsonResult = string.Empty;

                var responseMessage = await Policy
                        .Handle<WebException>(ex => true)
                        .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                        .ExecuteAsync(async () =>
                        {
                            return await httpClient.PostAsync(uri, content);
                        });

                // Here the body is read before the status check, unlike PostAsync<T>, so an error
                // response is also deserialized as TR.
                jsonResult = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (responseMessage.IsSuccessStatusCode)
                {                   
                    return JsonConvert.DeserializeObject<TR>(jsonResult);

                }
                else if (responseMessage.StatusCode == HttpStatusCode.Forbidden || responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    
                }
                else
                {
                }
                return JsonConvert.DeserializeObject<TR>(jsonResult);
            }
            catch (Exception ex)
            {
                return default;
            }
        }

        public async Task<T> PutAsync<T>(string uri, T data, string authToken = "", Dictionary<string, string>? headers = null)
        {
            try
            {
                using var httpClient = CreateHttpClient(authToken, headers);
                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                string jsonResult = string.Empty;

                var response = await Policy
                        .Handle<WebException>(ex => true)
                        .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                        .ExecuteAsync(async () =>
                        {
                            return await httpClient.PutAsync(uri, content);
                        });

                // Only a success status yields a value. Any other status returns default without
                // reading the body.
                if (response.IsSuccessStatusCode)
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult);
                }
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                }
                else
                {
                }

                return default;
            }
            catch (Exception ex)
            {
                return default;
            }
        }

        /// <summary>
        /// The response status is never checked, so a non-success reply completes normally. A
        /// thrown exception reaches the caller, unlike in the methods above.
        /// </summary>
        public async Task DeleteAsync(string uri, string authToken = "", Dictionary<string, string>? headers = null)
        {
            using var httpClient = CreateHttpClient(authToken,headers);
            await httpClient.DeleteAsync(uri);
        }

        /// <summary>
        /// Each call returns a new client that the caller must dispose. The Bearer header is set
        /// only for a non-empty token. Each extra header goes through Add, which validates it, so a
        /// name that request headers reject throws here, and inside Get, Post and Put that throw
        /// ends as default.
        /// </summary>
        private HttpClient CreateHttpClient(string authToken = "",Dictionary<string,string>? headers=null)
        {
            HttpClient httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(authToken))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
            return httpClient;
        }
    }
}
