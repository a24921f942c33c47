/*
 * Wraps every outbound HTTP call of the app in one pattern. Each method creates its own
 * HttpClient, sends form-encoded or JSON content (or issues a GET), and disposes the client in a
 * finally block. Downloads write the response bytes to a local file through FileManager, while the
 * user, auth and report calls return the body, a status string or a parsed object. Failures never
 * throw to the caller: a bad status or an exception is reported through IErrorLog with the shared
 * content repository and becomes an "Error: " string, a null or a marker response object.
 * ManagedDownloadFilePost depends on that "Error: " prefix to decide whether to retry.
 */
using BRINOFEN.Base.Models.Enums;
using BRINOFEN.Base.Models.Auth;
using BRINOFEN.Base.Models.User;
using BRINOFEN.Base.Services.Interfaces;

using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Text;

namespace BRINOFEN.Base.Services
{
    /// <summary>
    /// Only the error log and repository live between calls; every request builds and disposes its
    /// own client, so no connection state carries over.
    /// </summary>
    public class HttpService
    {
        /// <summary>
        /// Fixed target of ManagedDownloadFilePost, equal to the parameter defaults of
        /// DownloadFilePost, so both paths write the same DownloadsSandbox/dataPack.zip.
        /// </summary>
        const string downloadsFolder = "DownloadsSandbox";
        const string dataPackZipName = "dataPack.zip";
        readonly IErrorLog _errorLog;
        /// <summary>
        /// Passed unchanged as the first argument of every PostErrorMessage call; nothing else in
        /// this class reads it.
        /// </summary>
        readonly Repository _contentRepository;

        public HttpService(IErrorLog errorLog, Repository contentRerpository)
        {
            _errorLog = errorLog;
            _contentRepository = contentRerpository;
        }

        /// <summary>
        /// Runs DownloadFilePost at most three times in total. Success is detected only by the
        /// absence of "Error: " in the result, so any result without that text ends the loop.
        /// </summary>
        public async Task<string> ManagedDownloadFilePost(string URL, ContentPublishingType contentType, int _dbVersion, object jsonObject = null)
        {
            string result = string.Empty;
            int retries = 0;

            // Example: attempt 1 returns "Error: 503", the loop waits 4 s and tries again; attempt
            // 2 returns "OK", which ends the loop and is returned. If all three fail, the last
            // error string is returned after about 12 s of waiting, since the pause also follows
            // the third failure.
            do
            {
                result = await DownloadFilePost(URL, contentType, _dbVersion, jsonObject, downloadsFolder, dataPackZipName);
                retries++;

                if (result.Contains("Error: "))
                    await Task.Delay(4000);

            } while (result.Contains("Error: ") && retries < 3);

            


            return result;
        }

        /// <summary>
        /// Posts the request as form fields and saves the whole body as Directory/FileName only
        /// when the status is exactly 200. Other 2xx codes such as 204 take the error branch.
        /// Returns "OK", "Error: &lt;status code&gt;" or "Error: &lt;exception message&gt;", and
        /// never throws.
        /// </summary>
        public async Task<string> DownloadFilePost(string URL, ContentPublishingType contentType, int dbVersion, object jsonObject = null, string Directory = "DownloadsSandbox", string FileName = "dataPack.zip")
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                // Two-minute limit for the whole request; hitting it raises an exception, which
                // comes back as "Error: " plus its message.
                client.Timeout = new TimeSpan(0, 2, 0);
                string serializedPayload = string.Empty;

                // With no payload object the "p" field is still sent, holding an empty string.
                if (jsonObject != null)
                    serializedPayload = JsonConvert.SerializeObject(jsonObject);

                // Form fields: "p" carries the JSON payload, contentType the enum member name from
                // ToString, and DBVersion the number as decimal text.
                var payloadContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("p", serializedPayload),
                    new KeyValuePair<string, string>("contentType", contentType.ToString()),
                    new KeyValuePair<string, string>("DBVersion", dbVersion.ToString())
                });

                using (var response = await client.PostAsync(URL, payloadContent))
                {

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (HttpContent content = response.Content)
                        {
                            // The full body is buffered in memory before writing; an exception
                            // from the write is caught below and returned as an error string
                            // rather than "OK".
                            await FileManager.WriteBinaryFile(Directory, FileName, content.ReadAsByteArrayAsync().Result);
                            return "OK";
                        }
                    }
                    else
                    {
                        // Only the numeric status is logged and returned; the body of the failed
                        // response is never read.
                        await _errorLog.PostErrorMessage(_contentRepository, "DownloadFilePost() - Unable to communicate with the server.", "Status code: " + (int)response.StatusCode);
                        return ("Error: " + (int)response.StatusCode);
                    }
                }

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return "Error: " + ex.Message;
            }
            finally
            {
                // Runs on every path, including the early returns inside the using blocks, so the
                // client is always disposed.
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Same request and file-saving flow as DownloadFilePost, with extra form flags telling the
        /// server what to include. No timeout is set here, so HttpClient's default of 100 seconds
        /// applies instead of two minutes. The bools are sent as "True" or "False" from
        /// bool.ToString.
        /// </summary>
        public async Task<string> DownloadFilePostMD5Encoded(string URL, string Directory, string FileName,
                                                                ContentPublishingType contentType, int dbVersion, bool isOnlyStructureRequest = true, bool hasImages = true,
                                                                bool hasData = true, object jsonObject = null, bool isBetaVersionRequest = false, bool useFlatPlan = false)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                string serializedPayload = string.Empty;

                if (jsonObject != null)
                    serializedPayload = JsonConvert.SerializeObject(jsonObject);

                // The server receives the form field names, not the parameter names:
                // isOnlyStructureRequest goes out as isJustStructureRequest.
                var payloadContent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("p", serializedPayload),
                    new KeyValuePair<string, string>("contentType", contentType.ToString()),
                    new KeyValuePair<string, string>("isJustStructureRequest", isOnlyStructureRequest.ToString()),
                    new KeyValuePair<string, string>("hasImages", hasImages.ToString()),
                    new KeyValuePair<string, string>("hasData", hasData.ToString()),
                    new KeyValuePair<string, string>("useFlatPlan", useFlatPlan.ToString()),
                    new KeyValuePair<string, string>("isBetaVersionRequest", isBetaVersionRequest.ToString()),
                    new KeyValuePair<string, string>("DBVersion", dbVersion.ToString())
                });

                using (var response = await client.PostAsync(URL, payloadContent))
                {

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (HttpContent content = response.Content)
                        {
                            await FileManager.WriteBinaryFile(Directory, FileName, content.ReadAsByteArrayAsync().Result);
                            return "OK";
                        }
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "DownloadFilePostMD5Encoded() - Unable to communicate with the server.", "Status code: " + (int)response.StatusCode);
                        return ("Error: " + (int)response.StatusCode);
                    }
                }

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return "Error: " + ex.Message;
            }
            finally
            {
                if (client != null)
                    client.Dispose();

            }
        }

        /// <summary>
        /// Sends the user id and a timestamp as a JSON body and returns the response text on status
        /// 200. Callers get either that text or an "Error: " string, so they must check the prefix
        /// before parsing.
        /// </summary>
        public async Task<string> GetUserDataState(string URL, string userId, string timeStamp)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();

                // DateTime.Parse uses the current culture. A timestamp it cannot read throws
                // FormatException before any request is sent, and the catch turns that into
                // "Error: " plus the message.
                var payload = new UserInfoRequestModel
                {
                    UserId = userId,
                    TimeStamp = DateTime.Parse(timeStamp)
                };

                var serializedPayload = JsonConvert.SerializeObject(payload);

                // Sent as UTF-8 application/json, unlike the form-encoded download requests.
                var content = new StringContent(serializedPayload, Encoding.UTF8, "application/json");

                using (var response = await client.PostAsync(URL, content))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (HttpContent hcontent = response.Content)
                        {
                            return await hcontent.ReadAsStringAsync();
                        }
                    }
                    else
                    {
                        // The log detail includes the URL, user id and raw timestamp so a failed
                        // call can be matched to its input.
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            "GetUserDataState(string URL, string userId, string timeStamp) - URL:" + URL
                                                            + ",  userId:" + userId
                                                            + ",  timeStamp:" + timeStamp
                                                            + ",  Status code: " + (int)response.StatusCode);

                        return ("Error: " + (int)response.StatusCode);
                    }
                }

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return "Error: " + ex.Message;
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Posts an already-serialized JSON string and reports only whether the server answered
        /// 200. The response body is ignored, and the result is "OK" or an "Error: " string.
        /// </summary>
        public async Task<string> SendUserDataModelToServer(string URL, string userLoginType, string serializedPayload)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                // The header named "ContentType" is a custom header; the real Content-Type of the
                // body comes from the StringContent below.
                client.DefaultRequestHeaders.Add("ContentType", "application/json");
                // FromApp and UserType travel as request headers, not in the body, and
                // userLoginType is sent exactly as given.
                client.DefaultRequestHeaders.Add("FromApp", "True");
                client.DefaultRequestHeaders.Add("UserType", userLoginType);

                var payloadContent = new StringContent(serializedPayload, Encoding.UTF8, "application/json");

                using (var response = await client.PostAsync(URL, payloadContent))
                {

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return "OK";
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            "SendUserDataModelToServer(string URL, string userLoginType, string serializedPayload) URL:" + URL
                                                            + ", userLoginType:" + userLoginType
                                                            + ", serializedPayload:" + serializedPayload + ",   Status code: " + (int)response.StatusCode);

                        return ("Error: " + (int)response.StatusCode);
                    }
                }

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return "Error: " + ex.Message;
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Posts a serialized JSON string and returns the body text on 200. Any other status or an
        /// exception yields the same "Error: " strings as the other string-returning calls.
        /// </summary>
        public async Task<string> GetUserDataModelFromServer(string URL, string serializedPayload)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                 var payloadContent = new StringContent(serializedPayload, Encoding.UTF8, "application/json");


                using (var response = await client.PostAsync(URL, payloadContent))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (HttpContent content = response.Content)
                        {
                            return await content.ReadAsStringAsync();
                        }
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            "GetUserDataModelFromServer(string URL, string serializedPayload) URL:" + URL
                                                            + ", serializedPayload:" + serializedPayload
                                                            + ", Status code: " + (int)response.StatusCode);
                        return ("Error: " + (int)response.StatusCode);
                    }
                }

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return "Error: " + ex.Message;
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Returns "OK" on status 200 and ignores the response body; failures follow the usual
        /// "Error: " convention.
        /// </summary>
        public async Task<string> SendUserReport(string URL, object jsonObject = null)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                // The body is jsonObject.ToString(), not a JSON serialization, and null sends an
                // empty body. Example: passing the string {"a":1} sends exactly {"a":1}, while
                // passing a model object sends its type name unless its ToString is overridden.
                var payloadContent = new StringContent(jsonObject?.ToString() ?? string.Empty, Encoding.UTF8, "application/json");


                using (var response = await client.PostAsync(URL, payloadContent))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return "OK";
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            $"SendUserReport(string URL, object jsonObject = null) jsonObject:{jsonObject},  Status code: "
                                                            + (int)response.StatusCode);
                        return ("Error: " + (int)response.StatusCode);
                    }
                }

            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return "Error: " + ex.Message;
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Unlike the string-returning calls, any 2xx status counts as success here. Returns the
        /// deserialized AuthResponse, or null on a bad status or any exception, so callers must
        /// null-check.
        /// </summary>
        public async Task<AuthResponse> AuthUser(string URL, string jsonObject)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                // A null jsonObject throws here and ends in the catch, which returns null.
                var payloadContent = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Add("ContentType", "application/json");

                using (var response = await client.PostAsync(URL, payloadContent))
                {

                    if (response.IsSuccessStatusCode)
                    {
                        var serialized = await response.Content.ReadAsStringAsync();
                        var results = JsonConvert.DeserializeObject<AuthResponse>(serialized);

                        // LoginType is overwritten with the Email value from the response before
                        // returning. If the body deserializes to null (for example the literal
                        // null), this line throws and the catch returns null.
                        results.LoginType = results.Email;

                        return results;
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            "AuthUser(string URL, string jsonObject) URL:" + URL
                                                            + ",  Status code: " + (int)response.StatusCode);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return null;
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Returns the parsed status on any 2xx. On failure it still returns an object rather than
        /// null: a bad status gives Permissions holding only "ServerProblem", and an exception
        /// gives only "ErrorCheckingConnection". That single entry lets callers tell a server
        /// rejection from a connection problem.
        /// </summary>
        public async Task<UserStatusResponse> CheckUserStatus(string URL, string jsonObject)
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                var payloadContent = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Add("ContentType", "application/json");
                // Only this call sets a User-Agent header, with the fixed value "App".
                client.DefaultRequestHeaders.Add("User-Agent", "App");

                using (var response = await client.PostAsync(URL, payloadContent))
                {

                    if (response.IsSuccessStatusCode)
                    {
                        var serialized = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<UserStatusResponse>(serialized);
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            "CheckUserStatus(string URL, string jsonObject) Status code: "
                                                            + (int)response.StatusCode);
                        return new UserStatusResponse { Permissions = new List<string> { "ServerProblem" } };
                    }
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return new UserStatusResponse { Permissions = new List<string> { "ErrorCheckingConnection" } };
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }

        /// <summary>
        /// Issues a GET to URL with no request body and returns the body text on any 2xx status. A
        /// bad status or an exception returns null after logging.
        /// </summary>
        public async Task<string> GenericGetJsonRequest(string URL, string jsonObject = "")
        {
            HttpClient? client = null;
            try
            {
                client = new HttpClient();
                var payloadContent = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/json");

                client.DefaultRequestHeaders.Add("ContentType", "application/json");

                using (var response = await client.GetAsync(URL))
                {

                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        await _errorLog.PostErrorMessage(_contentRepository, "Unable to communicate with the server.",
                                                            "GenericGetJsonRequest(string URL, string jsonObject = \"\"), Status code: "
                                                            + (int)response.StatusCode);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
                return null;
            }
            finally
            {
                if (client != null)
                    client.Dispose();
            }
        }
    }
}
