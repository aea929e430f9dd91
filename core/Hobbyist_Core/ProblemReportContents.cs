using System.Net.Http;

namespace Hobbyist_Core
{
    /// <summary>
    /// What a problem report sends besides the user's description: the app, its version and its log.
    /// </summary>
    public class ProblemReportContents
    {
        public static readonly ProblemReportContents Instance = new ProblemReportContents();

        string _appName, _version, _logContents;

        public void SetAppSpecificData(string appName, string version, string logContents)
        {
            _appName = appName;
            _version = version;
            _logContents = logContents;
        }

        /// <summary>
        /// Posts the report to the web service; true when it was accepted.
        /// </summary>
        public bool Send(string description)
        {
            using (var client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StringContent(description ?? ""), "description");
                content.Add(new StringContent(_appName ?? ""), "app");
                content.Add(new StringContent(_version ?? ""), "version");
                content.Add(new StringContent(_logContents ?? ""), "log");
                return client.PostAsync(WebService.Url + "report", content).Result.IsSuccessStatusCode;
            }
        }
    }
}
