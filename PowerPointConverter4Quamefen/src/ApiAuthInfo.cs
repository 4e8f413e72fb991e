/*
 * Immutable account and password pair sent with upload requests; both must be non-null, and
 * IsFilled reports whether both are also non-empty.
 */
using System;

namespace PowerPointConverter4Quamefen {
  public class ApiAuthInfo {
    public string Account { get; }

    public string Password { get; }

    public bool IsFilled => !string.IsNullOrEmpty(this.Account) && !string.IsNullOrEmpty(this.Password);

    /// <summary>
    /// Empty strings are accepted here; only null is rejected.
    /// </summary>
    public ApiAuthInfo(string account, string password) {
      if (account == null)
        throw new ArgumentNullException(nameof (account));
      if (password == null)
        throw new ArgumentNullException(nameof (password));
      this.Account = account;
      this.Password = password;
    }
  }
}
