// Small replacement for the upload web service that pp2pp posts to: it serves
// POST presentation/import/powerpoint on 127.0.0.1, checks one account, and reads the uploaded zip.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuamefenServer
{
    public class UploadService : IDisposable
    {
        private const string UploadPath = "presentation/import/powerpoint";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _account;
        private readonly string _password;
        private readonly string _sharedKey;

        public UploadService(string prefix, string account, string password, string sharedKey)
        {
            _listener.Prefixes.Add(prefix);
            _account = account;
            _password = password;
            _sharedKey = sharedKey;
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    var _ = Task.Run(() => HandleAsync(context));
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            HttpStatusCode status;
            string message;
            try
            {
                if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/" + UploadPath))
                {
                    status = HttpStatusCode.NotFound;
                    message = $"No such service: {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}";
                }
                else
                {
                    var form = new StreamContent(context.Request.InputStream);
                    form.Headers.ContentType = MediaTypeHeaderValue.Parse(context.Request.ContentType);
                    var parts = (await form.ReadAsMultipartAsync()).Contents;
                    Func<string, HttpContent> part = name => parts.FirstOrDefault(o => o.Headers.ContentDisposition?.Name?.Trim('"') == name);
                    var account = part("logonAccount") == null ? "" : await part("logonAccount").ReadAsStringAsync();
                    var password = part("logonPassword") == null ? "" : await part("logonPassword").ReadAsStringAsync();
                    if (account != _account || Decrypt(password) != _password)
                    {
                        status = HttpStatusCode.Unauthorized;
                        message = "The account or the password is wrong.";
                    }
                    else
                    {
                        var file = part("file");
                        if (file == null)
                        {
                            status = HttpStatusCode.BadRequest;
                            message = "No file was sent.";
                        }
                        else
                            message = Import(await file.ReadAsByteArrayAsync(), out status);
                    }
                }
            }
            catch (Exception ex)
            {
                status = HttpStatusCode.BadRequest;
                message = $"The request can't be read: {ex.GetBaseException().Message}";
            }

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new
            {
                result = status == HttpStatusCode.OK,
                status = status.ToString(),
                message,
            }));
            context.Response.StatusCode = (int) status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The client's encryption undone: Blowfish with PKCS7 padding, keyed by the reversed
        /// shared key, in base64. Anything that does not decrypt counts as no password.
        /// </summary>
        private string Decrypt(string value)
        {
            try
            {
                var blowfish = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
                blowfish.Init(false, new KeyParameter(Encoding.UTF8.GetBytes(new string(_sharedKey.Reverse().ToArray()))));
                return Encoding.UTF8.GetString(blowfish.DoFinal(Convert.FromBase64String(value)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks presen.json, at the top of the zip or in its top folder, and the slide images it
        /// names; returns the message to answer with.
        /// </summary>
        private static string Import(byte[] file, out HttpStatusCode status)
        {
            status = HttpStatusCode.BadRequest;
            ZipArchive zip;
            try
            {
                zip = new ZipArchive(new MemoryStream(file));
            }
            catch (InvalidDataException)
            {
                return "The file is not a zip archive.";
            }
            using (zip)
            {
                var json = zip.Entries.FirstOrDefault(o => o.Name == "presen.json" && o.FullName.Count(c => c == '/') <= 1);
                if (json == null) return "presen.json is missing.";
                var folder = json.FullName.Substring(0, json.FullName.Length - json.Name.Length);
                JObject presen;
                try
                {
                    using (var reader = new StreamReader(json.Open())) presen = JObject.Parse(reader.ReadToEnd());
                }
                catch (JsonException)
                {
                    return "presen.json is not valid JSON.";
                }
                var name = (string) presen["presen_name"];
                if (string.IsNullOrEmpty(name)) return "presen_name is missing.";
                if (string.IsNullOrEmpty((string) presen["presen_lang"])) return "presen_lang is missing.";
                var slides = presen["slide_info_list"] as JArray;
                if (slides == null) return "slide_info_list is missing.";
                var missing = slides.Select(o => (string) o["image_file_name"] ?? "")
                    .FirstOrDefault(o => o == "" || zip.GetEntry(folder + o) == null);
                if (missing != null) return $"The slide image '{missing}' is not in the zip.";
                status = HttpStatusCode.OK;
                return $"Imported '{name}' with {slides.Count} slides.";
            }
        }
    }
}
