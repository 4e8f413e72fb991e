/*
 * Runs uploads end to end against a local QuamefenServer UploadService that each test instance
 * starts at the configured base URI with account "user", password "secret" and the shared key,
 * next to its own temporary folder. A test signs in through ApiAuthInfoStorage, converts a deck or
 * builds a zip, runs an UploadProcess and checks the outcome. Dispose then stops the service and
 * deletes the folder. Parallel runs are off for the assembly, so one test at a time uses the
 * service and the singleton storage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarreNix.Net;
using Newtonsoft.Json;
using PowerPointConverter4Quamefen;
using PowerPointConverter4Quamefen.Properties;
using QuamefenServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class UploadTests : IDisposable
    {
        // The key that ApiPasswordEncryptor and the service share.
        private const string SharedKey = "SECRET_KEY_PLACEHOLDER";
        private readonly UploadService _service = new UploadService(AppSettings.Instance.BaseUri.ToString(), "user", "secret", SharedKey);
        /// <summary>
        /// A GUID name gives each test instance its own folder, so zips and copied decks never
        /// collide across tests.
        /// </summary>
        private readonly DirectoryInfo _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

        /// <summary>
        /// A static constructor runs before any instance exists, so these settings are applied
        /// before the first field initializer creates a service.
        /// </summary>
        static UploadTests()
        {
            // Mono's settings provider reads only the entry assembly's config, which a test host
            // lacks, so the application settings of the tests' own App.config are applied here.
            var section = (ClientSettingsSection) ConfigurationManager.GetSection("applicationSettings/PowerPointConverter4Quamefen.Properties.Settings");
            foreach (SettingElement setting in section.Settings)
                Settings.Default[setting.Name] = setting.Value.ValueXml.InnerText;
        }

        public UploadTests()
        {
            _service.Start();
        }

        public void Dispose()
        {
            _service.Dispose();
            _folder.Delete(true);
        }

        private void SignIn(string password)
        {
            // The password is stored encrypted with ApiPasswordEncryptor, whose key the service
            // shares, so signing in with "wrong" instead of "secret" gets the upload refused.
            ApiAuthInfoStorage.Instance.Update("user", ApiPasswordEncryptor.Encrypt(password));
        }

        /// <summary>
        /// Writes one empty entry with the caller's name to a fixed file name; disposing the
        /// archive completes the zip before upload, and Create mode fails on an existing file, so
        /// call this once per test.
        /// </summary>
        private FileInfo ZipWith(string entry)
        {
            var zip = new FileInfo(Path.Combine(_folder.FullName, "a.quamefen.zip"));
            using (var archive = ZipFile.Open(zip.FullName, ZipArchiveMode.Create)) archive.CreateEntry(entry);
            return zip;
        }

        [Fact]
        public async Task AConvertedDeckIsUploadedAndTheResponseLogged()
        {
            SignIn("secret");
            var deck = Path.Combine(_folder.FullName, "talk.pptx");
            File.Copy(PowerPointLibraryTests.Deck, deck);
            var language = new MainWindowViewModel().SelectedPresentationLanguage.Value;
            FileInfo zip;
            // The deck name carries through: talk.pptx becomes the import 'talk', and the sample
            // deck gives the 2 slides in the expected message.
            using (var convert = new PowerPointProcess(deck, language)) zip = (await convert.RunAsync()).ResultFile;

            var percentages = new List<int>();
            using (var upload = new UploadProcess(zip))
            using (upload.Progress.Subscribe(o =>
            {
                // Progress may be reported on another thread, hence the lock; null and
                // indeterminate reports carry no percentage and are skipped.
                if (o != null && !o.IsIndeterminate) lock (percentages) percentages.Add(o.Current);
            }))
            {
                await upload.RunAsync();
                Assert.True(upload.IsSucceeded);
                var response = JsonConvert.DeserializeObject<ApiClient.JsonResponse>(upload.Response);
                Assert.True(response.result);
                Assert.Equal("Imported 'talk' with 2 slides.", response.Message);
                Assert.Contains($"response: {upload.Response}", File.ReadAllText(SimpleLogger.Instance.LogFilePath));
                // Polls for up to 5000 ms, since the 100 report need not have arrived yet when
                // RunAsync returns.
                Assert.True(SpinWait.SpinUntil(() => { lock (percentages) return percentages.Contains(100); }, 5000));
            }
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedWith401()
        {
            SignIn("wrong");
            using (var upload = new UploadProcess(ZipWith("deck/1.jpg")))
            {
                var ex = await Assert.ThrowsAsync<HttpRequestFailedException>(() => upload.RunAsync());
                Assert.Equal(HttpStatusCode.Unauthorized, ex.Response.StatusCode);
                Assert.True(upload.IsFaulted);
            }
        }

        [Fact]
        public async Task AZipWithoutPresenJsonIsRefusedWith400AndTheServicesMessage()
        {
            SignIn("secret");
            // An archive with only an image and no presen.json uses the right password, yet the
            // service answers 400, and its JSON body has result false and the reason.
            using (var upload = new UploadProcess(ZipWith("deck/1.jpg")))
            {
                var ex = await Assert.ThrowsAsync<HttpRequestFailedException>(() => upload.RunAsync());
                Assert.Equal(HttpStatusCode.BadRequest, ex.Response.StatusCode);
                var body = JsonConvert.DeserializeObject<ApiClient.JsonResponse>(await ex.Response.Content.ReadAsStringAsync());
                Assert.False(body.result);
                Assert.Equal("presen.json is missing.", body.Message);
            }
        }
    }
}
