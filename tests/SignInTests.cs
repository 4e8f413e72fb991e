/*
 * Tests sign-in. The input view model's OK command is enabled only while both fields hold text.
 * The shared ApiAuthInfoStorage singleton writes credentials to the settings as hex of
 * DPAPI-protected UTF-8, following the chosen save mode, and its steps depend on the state left by
 * the previous call.
 */
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using GarreNix;
using PowerPointConverter4Quamefen;
using PowerPointConverter4Quamefen.Properties;
using Xunit;

namespace Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Reverses the stored form: hex text to bytes, then DPAPI for the current user; this
        /// entropy must match the one used when protecting, or Unprotect throws.
        /// </summary>
        private static string Unprotect(string hex)
            => Encoding.UTF8.GetString(ProtectedData.Unprotect(hex.HexStringToByteArray(), new byte[2], DataProtectionScope.CurrentUser));

        [Fact]
        public void OkNeedsBothAccountAndPassword()
        {
            // Without a synchronization context the command follows its source at once.
            SynchronizationContext.SetSynchronizationContext(null);
            // Both empty is off, account only is off, both set is on, and clearing the account
            // turns it off again.
            var viewModel = new AuthInfoInputWindowViewModel();
            Assert.False(viewModel.OkCommand.CanExecute());
            viewModel.Account.Value = "user";
            Assert.False(viewModel.OkCommand.CanExecute());
            viewModel.Password.Value = "secret";
            Assert.True(viewModel.OkCommand.CanExecute());
            viewModel.Account.Value = "";
            Assert.False(viewModel.OkCommand.CanExecute());
        }

        [Fact]
        public void CredentialsAreSavedProtectedAsAsked()
        {
            var storage = ApiAuthInfoStorage.Instance;
            storage.Update("user", "secret", ApiAuthInfoStorage.UpdateMode.SaveAccountAndPassword);
            Assert.Equal("user", Unprotect(Settings.Default.LogonAccount));
            Assert.Equal("secret", Unprotect(Settings.Default.LogonPassword));
            Assert.True(storage.AuthInfo.IsFilled);

            // SaveAccountOnly leaves the password setting an empty string, not a protected value,
            // so it is compared directly.
            storage.Update("user", "secret", ApiAuthInfoStorage.UpdateMode.SaveAccountOnly);
            Assert.Equal("user", Unprotect(Settings.Default.LogonAccount));
            Assert.Equal("", Settings.Default.LogonPassword);

            // Unauthenticate keeps the account while the auth info stops counting as filled.
            storage.Unauthenticate();
            Assert.False(storage.AuthInfo.IsFilled);
            Assert.Equal("user", storage.AuthInfo.Account);
        }
    }
}
