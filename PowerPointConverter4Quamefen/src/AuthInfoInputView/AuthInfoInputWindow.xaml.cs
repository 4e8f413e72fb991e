/*
 * Dialog that collects an account and password, prefilled with the stored account, and on OK
 * writes them to ApiAuthInfoStorage. The view model controls when OK is enabled and supplies the
 * commands; this code-behind wires keys, the password box and focus.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace PowerPointConverter4Quamefen {
  public partial class AuthInfoInputWindow : Window, IComponentConnector {
    public AuthInfoInputWindowViewModel ViewModel { get; } = new AuthInfoInputWindowViewModel();

    public AuthInfoInputWindow(Window owner) {
      this.Owner = owner;
      this.InitializeComponent();
      this.DataContext = this;
      this.KeyDown += (s, e) => {
        if (e.Key != Key.Escape)
          return;
        this.Close();
      };
      // A PasswordBox can't be bound, so its password is copied as it changes.
      this.PasswordBox.PasswordChanged += (s, e) => this.ViewModel.Password.Value = this.PasswordBox.Password;
      this.ViewModel.CancelCommand.Subscribe(_ => this.Close());
      this.ViewModel.OkCommand.Subscribe(_ => {
        // Checking remember password persists both values; otherwise only the account is saved.
        ApiAuthInfoStorage.UpdateMode updateMode = this.ViewModel.IsRememberPassword.Value ? ApiAuthInfoStorage.UpdateMode.SaveAccountAndPassword : ApiAuthInfoStorage.UpdateMode.SaveAccountOnly;
        // The password that is stored and used is the output of ApiPasswordEncryptor, not the
        // typed text.
        string password = ApiPasswordEncryptor.Encrypt(this.ViewModel.Password.Value);
        ApiAuthInfoStorage.Instance.Update(this.ViewModel.Account.Value, password, updateMode);
        // Tells the owner the dialog was confirmed; Escape and Cancel close it without setting
        // this.
        this.DialogResult = true;
        this.Close();
      });
      this.ViewModel.Account.Value = ApiAuthInfoStorage.Instance.AuthInfo.Account;
      this.Loaded += (s, e) => {
        if (string.IsNullOrEmpty(this.ViewModel.Account.Value))
          this.AccountBox.Focus();
        else
          this.PasswordBox.Focus();
      };
    }
  }
}
