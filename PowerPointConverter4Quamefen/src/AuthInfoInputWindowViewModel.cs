/*
 * Holds the login form state and enables OkCommand only while both account and password are
 * non-empty; for example, account "a" with password "" keeps OK disabled.
 */
using Reactive.Bindings;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;

namespace PowerPointConverter4Quamefen {
  public class AuthInfoInputWindowViewModel {
    [Required(ErrorMessage = "Required")]
    public ReactiveProperty<string> Account { get; } = new ReactiveProperty<string>("");

    [Required(ErrorMessage = "Required")]
    public ReactiveProperty<string> Password { get; } = new ReactiveProperty<string>("");

    public ReactiveProperty<bool> IsRememberPassword { get; } = new ReactiveProperty<bool>();

    public ReactiveCommand OkCommand { get; }

    public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

    public AuthInfoInputWindowViewModel() {
      IObservable<bool> canOk = this.Account.CombineLatest(this.Password, (a, p) => {
        if (!string.IsNullOrEmpty(a))
          return !string.IsNullOrEmpty(p);
        return false;
      }).DistinctUntilChanged();
      this.OkCommand = new ReactiveCommand(canOk);
    }
  }
}
