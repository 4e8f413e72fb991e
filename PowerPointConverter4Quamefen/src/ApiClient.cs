/*
 * Uploads one file to the server as a multipart form POST that carries the logon account, the
 * logon password and the file, and reports send progress as a percentage. UploadFileAsync builds
 * the form values and the target URI from the configured base URI. It then runs PostAsync on a
 * thread-pool task and returns the response body text. Non-success status codes and any exception
 * are logged through SimpleLogger before they are thrown to the caller.
 */
using GarreNix.Net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PowerPointConverter4Quamefen {
  internal class ApiClient : IDisposable {
    /// <summary>
    /// Resolved against AppSettings.BaseUri; a base URI without a trailing slash has its last
    /// segment replaced when combined.
    /// </summary>
    private const string UploadRelativeUri = "presentation/import/powerpoint";
    private const string UploadingFileName = "quamefen.zip";
    private Uri BaseUri { get; }

    /// <summary>
    /// Captured at construction, so later changes in ApiAuthInfoStorage don't affect this client.
    /// </summary>
    private ApiAuthInfo AuthInfo { get; }

    public ApiClient(ApiAuthInfo authInfo) {
      if (authInfo == null)
        throw new ArgumentNullException(nameof (authInfo));
      this.AuthInfo = authInfo;
      this.BaseUri = AppSettings.Instance.BaseUri;
    }

    public void Dispose() {
      GC.SuppressFinalize(this);
    }

    public async Task<string> UploadFileAsync(
      FileInfo fileInfo,
      IProgress<int> progress,
      CancellationToken cancellationToken) {
      if (fileInfo == null)
        throw new ArgumentNullException(nameof (fileInfo));
      if (progress == null)
        throw new ArgumentNullException(nameof (progress));
      Uri uri = new Uri(this.BaseUri, UploadRelativeUri);
      // The form parts follow this order; a FileInfo value marks the file part, and every other
      // value is sent as text.
      KeyValuePair<string, object>[] values = new KeyValuePair<string, object>[3] {
        new KeyValuePair<string, object>("logonAccount", this.AuthInfo.Account),
        new KeyValuePair<string, object>("logonPassword", this.AuthInfo.Password),
        new KeyValuePair<string, object>("file", fileInfo)
      };
      return await Task.Run<string>(async () =>
      {
        SimpleLogger.Instance.Log("start uploading ...");
        try
        {
          // Checked again inside the task because Task.Run skips the delegate only if the token is
          // already cancelled before it starts.
          cancellationToken.ThrowIfCancellationRequested();
          HttpContent responseContent = await ApiClient.PostAsync(uri, values, progress, cancellationToken).ConfigureAwait(false);
          string responseText = await responseContent.ReadAsStringAsync().ConfigureAwait(false);
          SimpleLogger.Instance.Log(string.Format("response: {0}", responseText));
          return responseText;
        }
        catch (Exception ex)
        {
          // Only the innermost exception's message is logged; the original exception is rethrown
          // unchanged.
          SimpleLogger.Instance.Log(string.Format("exception: {0}", ex.GetBaseException().Message));
          throw;
        }
      }, cancellationToken).ConfigureAwait(false);
    }

    private static async Task<HttpContent> PostAsync(
      Uri uri,
      IEnumerable<KeyValuePair<string, object>> values,
      IProgress<int> progress,
      CancellationToken cancellationToken) {
      ProgressMessageHandler handler = new ProgressMessageHandler();
      // ProgressPercentage is relative to the request body size, so the reported values run from 0
      // to 100.
      handler.HttpSendProgress += (s, e) => progress.Report(e.ProgressPercentage);
      using (HttpClient client = HttpClientFactory.Create(handler)) {
        using (MultipartFormDataContent content = new MultipartFormDataContent()) {
          foreach (KeyValuePair<string, object> value in values)
          {
            if (value.Value is FileInfo)
            {
              FileInfo fileInfo = value.Value as FileInfo;
              // Part names are wrapped in quotes, and the file part always gets the fixed name
              // "quamefen.zip" whatever its name on disk.
              content.Add(new StreamContent(fileInfo.OpenRead()), string.Format("\"{0}\"", value.Key), UploadingFileName);
            }
            else
              content.Add(new StringContent(value.Value?.ToString()), string.Format("\"{0}\"", value.Key));
          }
          HttpResponseMessage response = await client.PostAsync(uri, content, cancellationToken);
          // On failure the body is read only for the log; the caller gets
          // HttpRequestFailedException instead.
          if (!response.IsSuccessStatusCode) {
            string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            SimpleLogger.Instance.Log(string.Format("response: {0}", responseText));
            throw new HttpRequestFailedException(response);
          }
          return response.Content;
        }
      }
    }

    public class JsonResponse {
      [JsonProperty(PropertyName = "result")]
      public bool result;
      [JsonProperty(PropertyName = "status")]
      public string Status;
      [JsonProperty(PropertyName = "message")]
      public string Message;
    }
  }
}
