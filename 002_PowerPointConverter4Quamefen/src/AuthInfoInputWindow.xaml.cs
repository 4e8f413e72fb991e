using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace PowerPointConverter4Quamefen {
  public class AuthInfoInputWindow : Window, IComponentConnector {
    internal TextBox AccountBox;
    internal PasswordBox PasswordBox;
    private bool _contentLoaded;

    public AuthInfoInputWindowViewModel ViewModel { get; } = new AuthInfoInputWindowViewModel();

    public AuthInfoInputWindow(Window owner) {
      this.Owner = owner;
      this.InitializeComponent();
      this.DataContext = (object) this;
      this.KeyDown += (KeyEventHandler) ((s, e) => {
        if (e.Key != Key.Escape)
          return;
        this.Close();
      });
      this.ViewModel.CancelCommand.Subscribe<object>((Action<object>) (_ => this.Close()));
      this.ViewModel.OkCommand.Subscribe<object>((Action<object>) (_ => {
        ApiAuthInfoStorage.UpdateMode updateMode = this.ViewModel.IsRememberPassword.Value ? ApiAuthInfoStorage.UpdateMode.SaveAccountAndPassword : ApiAuthInfoStorage.UpdateMode.SaveAccountOnly;
        string password = ApiPasswordEncryptor.Encrypt(this.ViewModel.Password.Value);
        ApiAuthInfoStorage.Instance.Update(this.ViewModel.Account.Value, password, updateMode);
        this.DialogResult = new bool?(true);
        this.Close();
      }));
      this.ViewModel.Account.Value = ApiAuthInfoStorage.Instance.AuthInfo.Account;
      this.Loaded += (RoutedEventHandler) ((s, e) => {
        if (string.IsNullOrEmpty(this.ViewModel.Account.Value))
          this.AccountBox.Focus();
        else
          this.PasswordBox.Focus();
      });
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent((object) this, new System.Uri("/pp2pp;component/authinfoinputview/authinfoinputwindow.xaml", UriKind.Relative));
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    void IComponentConnector.Connect(int connectionId, object target) {
      switch (connectionId) {
        case 1:
          this.AccountBox = (TextBox) target;
          break;
        case 2:
          this.PasswordBox = (PasswordBox) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
