/*
 * Turns each progress-service operation into a synchronous form POST to the configured address
 * plus the operation name. Call returns the response body as text, and the typed members parse
 * that text with bool.Parse or int.Parse, so the service must answer with exactly such text.
 * GetFile goes through Post directly so it can tell a 204 No Content reply apart from a file. Post
 * throws on any non-success status, so no member ever parses an error body.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace TalriVel.APIProgress
{
    /// <summary>
    /// Client of the data service's progress web service. Each member is one HTTP POST of its
    /// parameters, by name, as a form to the address in the ProgressServiceAddress app setting
    /// followed by the member's name; the answer's body is the value.
    /// </summary>
    public class Progress
    {
        /// <summary>
        /// Static, so every Progress instance shares one client and its connections.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Read once per instance, when the instance is constructed.
        /// </summary>
        private readonly string serviceAddress = ConfigurationManager.AppSettings["ProgressServiceAddress"];

        public bool InProgress(string username)
        {
            // bool.Parse accepts "True" or "False" in any letter case and throws FormatException
            // on anything else.
            return bool.Parse(Call("InProgress", ("username", username)));
        }

        public int GetComplete(string username)
        {
            return int.Parse(Call("GetComplete", ("username", username)));
        }

        public string GetAPIProgress(string username)
        {
            return Call("GetAPIProgress", ("username", username));
        }

        public string GetCompleteList(string username)
        {
            return Call("GetCompleteList", ("username", username));
        }

        public byte[] GetFile(int id)
        {
            HttpResponseMessage response = Post("GetFile", ("id", id.ToString()));
            // A 204 reply means there is no file for that id, and the caller gets null rather than
            // an empty array.
            return response.StatusCode == HttpStatusCode.NoContent ? null : response.Content.ReadAsByteArrayAsync().Result;
        }

        public void DownloadComplete(string username, int[] ids)
        {
            // Each id becomes its own field, all named "ids", after username; ids {4, 7} post
            // username=…&ids=4&ids=7, and an empty array posts only username.
            Call("DownloadComplete", ids.Select(id => ("ids", id.ToString())).Prepend(("username", username)).ToArray());
        }

        public void SetError(int progressId, string message)
        {
            Call("SetError", ("progressId", progressId.ToString()), ("message", message));
        }

        public void ClearOldProgress()
        {
            Call("ClearOldProgress");
        }

        public int NewProgress(string username)
        {
            return int.Parse(Call("NewProgress", ("username", username)));
        }

        private string Call(string method, params (string Name, string Value)[] parameters)
        {
            return Post(method, parameters).Content.ReadAsStringAsync().Result;
        }

        private HttpResponseMessage Post(string method, params (string Name, string Value)[] parameters)
        {
            var content = new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.Value)));
            var request = new HttpRequestMessage(HttpMethod.Post, $"{serviceAddress.TrimEnd('/')}/{method}") { Content = content };
            // Send blocks until the reply arrives, and EnsureSuccessStatusCode throws
            // HttpRequestException for any non-2xx status.
            return httpClient.Send(request).EnsureSuccessStatusCode();
        }
    }
}
