/*
 * Holds the single current ApiAuthInfo and mirrors it in the application settings, where the
 * account and password are stored as hex strings of data protected for the current Windows user.
 * The constructor loads and decrypts the saved values once. Update replaces both the in-memory
 * pair and the stored values, and UpdateMode decides what is persisted.
 */
using GarreNix;
using PowerPointConverter4Quamefen.Properties;
using System;
using System.Security.Cryptography;
using System.Text;

namespace PowerPointConverter4Quamefen {
  public class ApiAuthInfoStorage {
    private readonly byte[] _entropy = new byte[2]
    {
      0,
      0
    };

    public static ApiAuthInfoStorage Instance { get; } = new ApiAuthInfoStorage();

    public ApiAuthInfo AuthInfo { get; private set; }

    /// <summary>
    /// If the stored account can't be decrypted, both saved values are wiped and the password is
    /// not read. If only the password fails, only the password is wiped. Either way the failed
    /// value stays empty in memory, and the settings are saved once.
    /// </summary>
    private ApiAuthInfoStorage() {
      string account = string.Empty;
      string password = string.Empty;
      bool needsSaving = false;
      bool decryptionFailed = false;
      try {
        account = this.Decrypt(Settings.Default.LogonAccount);
      } catch {
        Settings.Default.LogonAccount = string.Empty;
        decryptionFailed = true;
      }
      if (!decryptionFailed) {
        try {
          password = this.Decrypt(Settings.Default.LogonPassword);
        } catch {
          decryptionFailed = true;
        }
      }
      if (decryptionFailed) {
        Settings.Default.LogonPassword = string.Empty;
        needsSaving = true;
      }
      if (needsSaving)
        Settings.Default.Save();
      this.AuthInfo = new ApiAuthInfo(account, password);
    }

    /// <summary>
    /// Drops the password from memory but keeps the account; DontSave still calls Save, so both
    /// persisted values are erased.
    /// </summary>
    public void Unauthenticate() {
      this.Update(this.AuthInfo.Account, "", ApiAuthInfoStorage.UpdateMode.DontSave);
    }

    public ApiAuthInfoStorage Update(
      string account,
      string password,
      ApiAuthInfoStorage.UpdateMode updateMode = ApiAuthInfoStorage.UpdateMode.SaveAccountOnly) {
      if (account == null)
        throw new ArgumentNullException(nameof (account));
      if (password == null)
        throw new ArgumentNullException(nameof (password));
      // SaveAccountOnly keeps the password in memory for this session while clearing any saved
      // one.
      if (updateMode == ApiAuthInfoStorage.UpdateMode.SaveAccountOnly) {
        Settings.Default.LogonAccount = this.Encrypt(account);
        Settings.Default.LogonPassword = string.Empty;
      } else if (updateMode == ApiAuthInfoStorage.UpdateMode.SaveAccountAndPassword) {
        Settings.Default.LogonAccount = this.Encrypt(account);
        Settings.Default.LogonPassword = this.Encrypt(password);
      } else {
        Settings.Default.LogonAccount = string.Empty;
        Settings.Default.LogonPassword = string.Empty;
      }
      Settings.Default.Save();
      this.AuthInfo = new ApiAuthInfo(account, password);
      return this;
    }

    private string Encrypt(string value) {
      return ProtectedData.Protect(Encoding.UTF8.GetBytes(value), this._entropy, DataProtectionScope.CurrentUser).ToHexString();
    }

    private string Decrypt(string value) {
      byte[] bytes = ProtectedData.Unprotect(value.HexStringToByteArray(), this._entropy, DataProtectionScope.CurrentUser);
      return Encoding.UTF8.GetString(bytes);
    }

    public enum UpdateMode {
      DontSave,
      SaveAccountOnly,
      SaveAccountAndPassword,
    }
  }
}
