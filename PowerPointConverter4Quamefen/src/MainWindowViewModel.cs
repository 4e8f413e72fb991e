/*
 * Holds the bindable state of the main window as ReactiveProperty and ReactiveCommand objects.
 * This covers whether running, exiting and signing out are available, the chosen file name and
 * presentation language, and two separate progress displays, one for conversion and one for
 * uploading, each with its own cancel command. The constructor links the exit and sign-out
 * commands to their availability flags and fills the language list.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using PowerPointConverter4Quamefen.Model;

namespace PowerPointConverter4Quamefen
{
    public class MainWindowViewModel
    {
        /// <summary>
        /// Groups the bindable values behind one progress display: whether it is active, whether
        /// the bar is indeterminate, a percentage and a message text.
        /// </summary>
        public class ProgressInfo
        {
            public ReactiveProperty<bool> InProgress { get; } = new ReactiveProperty<bool>();
            public ReactiveProperty<bool> IsIndeterminate { get; } = new ReactiveProperty<bool>();
            public ReactiveProperty<int> Percentage { get; } = new ReactiveProperty<int>();
            public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>();
        }

        /// <summary>
        /// Starts false, raises a notification only when the value actually changes, and gives the
        /// current value to each new subscriber.
        /// </summary>
        public ReactiveProperty<bool> CanRun { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        public ReactiveProperty<bool> CanExit { get; } = new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        public ReactiveCommand ExitCommand { get; }

        public ReactiveCommand PptFileSelectCommand { get; } = new ReactiveCommand();

        public ReactiveProperty<bool> CanUnauthenticate { get; } = new ReactiveProperty<bool>();
        public ReactiveCommand UnauthenticateCommand { get; }

        public ReactiveProperty<PresentationLanguage> SelectedPresentationLanguage { get; } = new ReactiveProperty<PresentationLanguage>();
        public IList<PresentationLanguage> PresentationLanguages { get; }

        public ReactiveProperty<string> TargetPptFileName { get; } = new ReactiveProperty<string>();

        public ProgressInfo Progress { get; } = new ProgressInfo();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ProgressInfo UploadingProgress { get; } = new ProgressInfo();
        public ReactiveCommand CancelUploadingCommand { get; } = new ReactiveCommand();

        public MainWindowViewModel()
        {
            // Whether each command can execute follows its flag, with true as the state until the
            // flag first reports a value.
            ExitCommand = new ReactiveCommand(CanExit, true);
            UnauthenticateCommand = new ReactiveCommand(CanUnauthenticate, true);

            PresentationLanguages = new[]
            {
                new PresentationLanguage(new CultureInfo("ja"), "日本語"),
                new PresentationLanguage(new CultureInfo("en"), "英語"),
                new PresentationLanguage(new CultureInfo("zh-CN"), "中国語")
            };
            // Japanese, the first entry, is selected by default.
            SelectedPresentationLanguage.Value = PresentationLanguages[0];
        }
    }
}
