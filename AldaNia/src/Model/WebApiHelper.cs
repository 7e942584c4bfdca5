/*
 * Posts JSON requests to the web API at the configured base address, and the generic overload
 * deserializes the JSON reply into T. Each post attaches a fixed DistiGuid header and, when
 * GetAccessToken yields a token, a Bearer Authorization header. GetAccessToken first asks
 * NeedLogin whether the method name requires login, then reads the token held by the WPF main
 * window, marshalling onto the UI thread when called from another thread. Both post overloads
 * block the caller until the response arrives and log each step before rethrowing any failure.
 */
using IdentityModel.OidcClient;
using Newtonsoft.Json;
using AldaNia.SeriLog;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Windows;
using AldaNia.Views;

namespace AldaNia.Model
{
    public class WebApiHelper
    {
        /// <summary>
        /// When true, every method requires login regardless of MethodsNeedLogin. It is a public
        /// static field, so setting it affects all later calls in the process.
        /// </summary>
        public static bool AlwaysNeedAuth0 = false;
        private static readonly string GUIDForSecurity = "YOUR_DISTI_GUID";
        /// <summary>
        /// NeedLogin matches these entries as substrings of the API method path, not as exact
        /// names.
        /// </summary>
        public static string[] MethodsNeedLogin = new string[] 
        { 
            // DTP
            "ReturnSkuOperators",
            "SetSku",
            // Azure
            "AzureRemove",
            // CC
            "WFTAzureRemove"
        };

        public static bool NeedLogin(string method)
        {
            if (AlwaysNeedAuth0)
            {
                return true;
            }

            foreach(string item in MethodsNeedLogin)
            {
                // Contains is ordinal and case-sensitive, so "api/Sku/SetSku" matches "SetSku"
                // while "api/sku/setsku" does not; method must be non-null.
                if (method.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }
        public static string GetAccessToken(string method)
        {
            // First check if this method need auth0
            if (!NeedLogin(method))
            {
                // An empty string tells the callers to leave out the Authorization header.
                return string.Empty;
            }

            return GetLoginAccessToken();
        }

        // Kept apart from GetAccessToken so that a method needing no login never loads WPF.
        private static string GetLoginAccessToken()
        {
            // Else check how AppConfig say.
            if (AppConfig.ReadNeedLogin())
            {
                // Check which thread is this
                // If it is main thread
                if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                {
                    // On the UI thread the main window can be read directly; a null LoginToken
                    // yields an empty token, so no header is sent.
                    if (((MainWindow)Application.Current.MainWindow).LoginToken == null)
                        return string.Empty;
                    return ((MainWindow)Application.Current.MainWindow).LoginToken.AccessToken;
                }
                // If it is thread thats call web api
                else
                {
                    string accessKey = string.Empty;
                    // Ger value through UI thread
                    LoginResult res = null;
                    // Application.Current.MainWindow may only be read on the dispatcher's thread,
                    // so the read is marshalled there. Invoke runs synchronously, so res is
                    // already set when the next line runs.
                    Application.Current.Dispatcher.Invoke(() => { res = ((MainWindow)Application.Current.MainWindow).LoginToken; });
                    // If res is null, return string.Empty
                    if (res == null)
                        return accessKey;
                    // Else, query the key from it
                    accessKey = res.AccessToken;
                    // Waiting at most 1 second
                    int count = 0;
                    while (string.IsNullOrEmpty(accessKey) && count < 100)
                    { 
                        count++;
                        Thread.Sleep(10);
                    }
                    return accessKey;
                }
            }
            // This is reached when configuration turns login off, even for methods NeedLogin
            // lists, so those requests go out without a token.
            return string.Empty;
        }

        public static T PostRequestAndProcessReponse<T>(string apiMethod, object request, IDWLogger logger)
        {
            // This sets a process-wide static before every call, so it also governs any other
            // HTTPS traffic in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;
            try
            {
                // A new client is created and disposed on each call, so the headers set below
                // never carry over into another request.
                using (HttpClient client = new HttpClient())
                {
                    // apiMethod is resolved against this base address when it is a relative URI.
                    client.BaseAddress = new Uri(AppConfig.ReadWebApiBaseUrl());
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("DistiGuid", GUIDForSecurity);

                    // The token is looked up for each request, so a login completed after an
                    // earlier call is picked up.
                    string accessToken = GetAccessToken(apiMethod);
                    if (!String.IsNullOrEmpty(accessToken))
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    }

                    // 100000 ms is 100 seconds before the request is cancelled.
                    client.Timeout = TimeSpan.FromMilliseconds(100000);
                    // The request object is serialized as the JSON body. Result blocks the calling
                    // thread until the post completes, and failures surface as an
                    // AggregateException, which the catch below logs and rethrows.
                    var responseMessage = client.PostAsJsonAsync(apiMethod, request).Result;
                    logger.LogInfo(string.Format("WebApiHelper.PostRequestAndProcessReponse: {0}=client.PostAsJsonAsync({1}, {2})", responseMessage, apiMethod, request));
                    logger.LogInfo(string.Format("WebApiHelper.PostRequestAndProcessReponse: {0}=client.PostAsJsonAsync({1}, {2})", responseMessage.Content, apiMethod, request));
                    // Any non-success status throws HttpRequestException here, so the body is only
                    // read for 2xx replies.
                    HttpResponseMessage response = responseMessage.EnsureSuccessStatusCode();
                    logger.LogInfo(string.Format("WebApiHelper.PostRequestAndProcessReponse: {0}=responseMessage.EnsureSuccessStatusCode()", response));
                    string jsonAsString = responseMessage.Content.ReadAsStringAsync().Result;
                    logger.LogInfo("WebApiHelper.PostRequestAndProcessReponse: " + jsonAsString + "=responseMessage.Content.ReadAsStringAsync().Result");
                    // The whole reply body is deserialized into T with Newtonsoft.Json's default
                    // settings.
                    return JsonConvert.DeserializeObject<T>(jsonAsString);
                }
            }
            catch (Exception er)
            {
                logger.LogError(string.Format("WebApiHelper.PostRequestAndProcessReponse({0}, {1})", apiMethod, request));
                logger.LogError("WebApiHelper.PostRequestAndProcessReponse error: " + er.ToString());
                // Throw without an operand keeps the original stack trace, so callers still see
                // the failure after it is logged.
                throw;
            }
        }

        /// <summary>
        /// Follows the same request path as the generic overload, but never reads the reply body;
        /// success is judged only by the status code.
        /// </summary>
        public static void PostRequestAndProcessReponse(string apiMethod, object request, IDWLogger logger)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                   SecurityProtocolType.Tls11 |
                                                   SecurityProtocolType.Tls12;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(AppConfig.ReadWebApiBaseUrl());
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("DistiGuid", GUIDForSecurity);
                    
                    string accessToken = GetAccessToken(apiMethod);
                    if (!String.IsNullOrEmpty(accessToken))
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    }

                    client.Timeout = TimeSpan.FromMilliseconds(100000);
                    var responseMessage = client.PostAsJsonAsync(apiMethod, request).Result;
                    logger.LogInfo(string.Format("WebApiHelper.PostRequestAndProcessReponse: {0}=client.PostAsJsonAsync({1}, {2})", responseMessage, apiMethod, request));
                    logger.LogInfo(string.Format("WebApiHelper.PostRequestAndProcessReponse: {0}=client.PostAsJsonAsync({1}, {2})", responseMessage.Content, apiMethod, request));
                    // A non-success status throws here and is logged and rethrown below; otherwise
                    // the method returns with no result.
                    HttpResponseMessage response = responseMessage.EnsureSuccessStatusCode();
                    logger.LogInfo(string.Format("WebApiHelper.PostRequestAndProcessReponse: {0}=responseMessage.EnsureSuccessStatusCode()", response));
                }
            }
            catch (Exception er)
            {
                logger.LogError(string.Format("WebApiHelper.PostRequestAndProcessReponse({0}, {1})", apiMethod, request));
                logger.LogError("WebApiHelper.PostRequestAndProcessReponse error: " + er.ToString());
                throw;
            }
        }
    }
}
