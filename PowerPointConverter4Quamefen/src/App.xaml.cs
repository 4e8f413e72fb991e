using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace PowerPointConverter4Quamefen {
  public class App : Application {
    private bool _contentLoaded;

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      this.StartupUri = new System.Uri("MainView/MainWindow.xaml", UriKind.Relative);
      Application.LoadComponent(this, new System.Uri("/pp2pp;component/app.xaml", UriKind.Relative));
    }

    [STAThread]
    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public static void Main() {
      AppOptions.Instance.Reset(Environment.GetCommandLineArgs());
      App app = new App();
      app.InitializeComponent();
      app.Run();
    }
  }
}
