/*
 * Reports errors to a remote logging service and builds a zipped debug log. PostErrorMessage sends
 * the exception text, stack trace and app id as form fields and returns "OK" only on HTTP 200. On
 * any other status or exception it records the error in the repository's local log and returns
 * "Not OK". BuildLogFile joins the user content data with that local error log, writes it to a
 * text file, compresses it, and returns the zip's local path.
 */
using BRINOFEN.Base.Models.Logging;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services.UserData;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.Services
{
    public class ErrorLog : IErrorLog
    {
        public async Task<string> PostErrorMessage(Repository contentRepository, string exceptionMessage, string stackTrace)
        {
            // A new HttpClient is made on each call and disposed in finally, even when the post
            // throws.
            HttpClient client = null;
            string url = (string)Application.Current.Resources["ErrorLoggingServiceUrl"];
            string appId = (string)Application.Current.Resources["RootParentId"];

            try
            {
                client = new HttpClient();
                client.DefaultRequestHeaders.Add("ContentType", "application/x-www-form-urlencoded");
                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("ExceptionMessage", exceptionMessage),
                    new KeyValuePair<string, string>("StackTrace", stackTrace),
                    new KeyValuePair<string, string>("AppId", appId)
                });

                using (HttpResponseMessage res = await client.PostAsync(url, content))
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return "OK";
                    }
                    else
                    {
                        contentRepository.LogLocalError(exceptionMessage, stackTrace, appId);
                        return "Not OK";
                    }
                }
            }
            catch (Exception)
            {
                contentRepository.LogLocalError(exceptionMessage, stackTrace, appId);
                return "Not OK";
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }
        }

        private readonly string logsFolder = "LogStore";
        private readonly string logTextFile = "LogFile.txt";
        private readonly string zipFile = "LogFile.zip";

        /// <summary>
        /// Writes LogFile.txt, compresses it into LogFile.zip in the same LogStore folder, then
        /// deletes the text file so only the zip is left, and returns the zip's path.
        /// </summary>
        public async Task<string> BuildLogFile(Repository _contentRepository)
        {
            BaseUserDataManager userDataManager = new BaseUserDataManager(_contentRepository);

            var userContent = await userDataManager.GetUserContentData();
            List<ErrorLogModel> localErrorLog = await _contentRepository.GetLocalErrorLogAsync();
            string logContent = CompileLogContent(userContent, localErrorLog);
            await FileManager.WriteTextFile(logsFolder, logTextFile, logContent);
            await Compression.Compress(logsFolder, logTextFile, zipFile, logsFolder);

            if (await FileManager.FileExists(logsFolder, logTextFile))
            {
                await FileManager.DeleteFile(logsFolder, logTextFile);
            }

            return await FileManager.GetLocalFilePath(logsFolder, zipFile);
        }

        /// <summary>
        /// Starts with a UTC time stamp to the millisecond, such as 2000-01-01 12:00:00.000, then
        /// adds the user content and the local error log as JSON sections.
        /// </summary>
        private string CompileLogContent(Models.User.UserContentDataRequestModel userContent, List<ErrorLogModel> localErrorLog)
        {
            string content = "DEBUG LOG - " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\n\nUSER CONTENT\n\n";
            content += JsonConvert.SerializeObject(userContent);
            content += "\n\nLOCAL ERROR LOG\n\n";
            content += JsonConvert.SerializeObject(localErrorLog);

            return content;
        }
    }
}
