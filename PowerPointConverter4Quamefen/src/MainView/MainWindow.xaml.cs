/*
 * Runs a two-stage pipeline that converts each chosen or dropped .pptx file with PowerPoint into a
 * zip and then uploads that zip. Files enter _convertQueue from the file dialog or a window drop.
 * The Rx pipeline built in SetupConverter converts one unit at a time and, on success, hands the
 * unit to _uploadQueue. The pipeline in SetupUploader uploads it, prompts for credentials and
 * retries on 401, reports errors and then releases the next conversion. Each queue's CanRunNext
 * flag gates RunNext, and progress and cancel subscriptions live in two CompositeDisposables that
 * are cleared when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GarreNix;
using GarreNix.Extensions;
using GarreNix.Net;
using GarreNix.PowerPoint;
using GarreNix.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using PowerPointConverter4Quamefen.Model;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using GlobalProperties = PowerPointConverter4Quamefen.Properties;

namespace PowerPointConverter4Quamefen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Lower-case extensions accepted on drop; CanDrop lowers the dropped extension before
        /// comparing, and Window_PreviewDrop resolves .lnk shortcuts to their targets.
        /// </summary>
        private static readonly string[] PowerPointFileExtensions = new string[] { ".lnk", ".pptx" };

        /// <summary>
        /// UI-thread scheduler, factory and context captured in the constructor; the factory backs
        /// RunOnUiThread, and the context is the ObserveOn target for every pipeline step that
        /// touches the view model.
        /// </summary>
        private readonly TaskScheduler _uiTaskScheduler;
        private readonly TaskFactory _uiTaskFactory;
        private readonly SynchronizationContext _uiContext;

        public MainWindowViewModel ViewModel { get; } = new MainWindowViewModel();
        /// <summary>
        /// Each request accepted into a queue, recorded once: convert requests when enqueued, and
        /// upload requests only when they did not come from a conversion.
        /// </summary>
        private readonly List<RequestUnit> _history = new List<RequestUnit>();
        /// <summary>
        /// The pipelines built in SetupConverter and SetupUploader process what these queues emit;
        /// each clears CanRunNext as an item starts and sets it again when that item is handled, so
        /// one item per queue runs at a time.
        /// </summary>
        private readonly ObservableQueue<RequestUnit> _convertQueue = new ObservableQueue<RequestUnit>();
        private readonly ObservableQueue<RequestUnit> _uploadQueue = new ObservableQueue<RequestUnit>();
        /// <summary>
        /// Own the per-process subscriptions and the processes themselves; Clear on close disposes
        /// them all, and a confirmed cancel removes, and so disposes, just the running process.
        /// </summary>
        private readonly CompositeDisposable _converterDisposable = new CompositeDisposable();
        private readonly CompositeDisposable _uploaderDisposable = new CompositeDisposable();

        public MainWindow()
        {
            InitializeComponent();

            // 自スレッドでTaskScheduler.FromCurrentSynchronizationContext()を実行すると
            // UIスレッドのTaskSchedulerが得られるので、これを保持しておく
            _uiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // 取得したTaskSchedulerを使ってTaskFactoryを作る
            _uiTaskFactory = new TaskFactory(_uiTaskScheduler);

            // 後で使うので現在のSynchronizationContextを保持しておく
            _uiContext = SynchronizationContext.Current;


            DataContext = this;
            // Closing while a conversion or upload runs only executes the matching cancel command
            // and keeps the window open, so the user must close again once idle. If both run, the
            // conversion cancel is offered first.
            Closing += (s, e) =>
            {
                if (ViewModel.Progress.InProgress.Value)
                {
                    ViewModel.CancelCommand.Execute();
                    e.Cancel = true;
                    return;
                }
                if (ViewModel.UploadingProgress.InProgress.Value)
                {
                    ViewModel.CancelUploadingCommand.Execute();
                    e.Cancel = true;
                    return;
                }
                _converterDisposable.Clear();
                _uploaderDisposable.Clear();
            };
            // Escape goes through Close, so the same Closing checks apply.
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };

            // PowerPoint presence is checked before any queue is set up; without it the window
            // closes, SetupMain never runs and CanRun stays unset.
            Loaded += async (s, e) =>
            {
                var isInstalled = await PowerPointApplication.IsInstalledAsync();
                if (!isInstalled)
                {
                    ShowInformation("PowerPoint がインストールされている必要があります。");
                    Close();
                }
                else
                {
                    SetupMain();
                    ViewModel.CanRun.Value = true;
                }
            };

            // Uses Close so the Closing guard against running work still applies.
            ViewModel.ExitCommand.Subscribe(_ => Close());
        }


        /// <summary>
        /// Wires the file-select and unauthenticate commands and then both queue pipelines; it is
        /// called once from Loaded after the PowerPoint check.
        /// </summary>
        private void SetupMain()
        {
            ViewModel.PptFileSelectCommand.Subscribe(_ =>
            {
                var selectedFiles = SelectPptFiles(this);
                if (selectedFiles != null)
                {
                    foreach (var selected in selectedFiles)
                    {
                        // A dismissed dialog yields null and adds nothing; each selected file is
                        // queued with the currently selected language, and run=true starts one
                        // only when no conversion is in progress.
                        EnqueueConvertRequest(RequestUnit.CreateWithPptFile(new FileInfo(selected),
                                                                            ViewModel.SelectedPresentationLanguage.Value),
                                              true);
                    }
                }
            });

            // The unauthenticate button tracks whether stored auth info is filled, and it is
            // refreshed after unauthenticating and after each upload.
            ViewModel.CanUnauthenticate.Value = ApiAuthInfoStorage.Instance.AuthInfo.IsFilled;
            ViewModel.UnauthenticateCommand.Subscribe(_ =>
            {
                ApiAuthInfoStorage.Instance.Unauthenticate();
                ViewModel.CanUnauthenticate.Value = ApiAuthInfoStorage.Instance.AuthInfo.IsFilled;
            });

            SetupConverter();
            SetupUploader();
        }


        /// <summary>
        /// Calls to this helper are kept only when DEBUG is defined; the path is relative to the
        /// working directory.
        /// </summary>
        [Conditional("DEBUG")]
        private void TestPptFileConverting()
        {
            const string PPTX = @"..\..\..\PowerPointConverter4Quamefen.Tests\Resources\PIC_2015_vallarex.pptx";
            EnqueueConvertRequest(RequestUnit.CreateWithPptFile(new FileInfo(PPTX),
                                                                ViewModel.SelectedPresentationLanguage.Value),
                                  true);
        }


        [Conditional("DEBUG")]
        private void TestZipFileUploading()
        {
            const string TEST_FILE_1 = @"..\..\..\PIC_2015_vallarex1.quamefen.zip";
            const string TEST_FILE_2 = @"..\..\..\PIC_2015_vallarex2.quamefen.zip";

            EnqueueUploadRequest(RequestUnit.CreateWithZipFile(new FileInfo(TEST_FILE_1)));
            // Only the second enqueue asks to start, so both files are queued before the first
            // upload runs.
            EnqueueUploadRequest(RequestUnit.CreateWithZipFile(new FileInfo(TEST_FILE_2)), true);
        }


        /// <summary>
        /// Treats a background thread as off the UI thread and marshals the action through the UI
        /// TaskFactory; any other thread runs it inline. Nothing follows the await here, so
        /// ConfigureAwait(false) only avoids capturing the context.
        /// </summary>
        private async Task RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread.IsBackground)
            {
                await _uiTaskFactory.StartNew(action).ConfigureAwait(false);
            }
            else
            {
                action();
            }
        }


        /// <summary>
        /// Same rule as the Action overload, returning the action's value; the upload retry uses it
        /// to show the auth dialog on the UI thread and read its result.
        /// </summary>
        private async Task<T> RunOnUiThread<T>(Func<T> action)
        {
            if (Thread.CurrentThread.IsBackground)
            {
                return await _uiTaskFactory.StartNew(action).ConfigureAwait(false);
            }
            else
            {
                return action();
            }
        }


        /// <summary>
        /// willRun is read before Enqueue, so starting depends on whether a conversion was already
        /// running when the request arrived. An accepted item is recorded in _history and started
        /// if willRun holds. When Enqueue returns false nothing is recorded, but RunNext still
        /// starts whatever is queued if willRun holds and CanRunNext allows.
        /// </summary>
        private void EnqueueConvertRequest(RequestUnit item, bool run = false)
        {
            var willRun = run && !ViewModel.Progress.InProgress.Value;
            if (_convertQueue.Enqueue(item))
            {
                _history.Add(item);
                if (willRun)
                {
                    _convertQueue.RunNext();
                }
            }
            else
            {
                if (willRun && _convertQueue.CanRunNext)
                {
                    _convertQueue.RunNext();
                }
            }
        }


        /// <summary>
        /// Units that carry a ConvertProcess were already recorded by EnqueueConvertRequest, so
        /// only direct zip uploads are added to _history here.
        /// </summary>
        private void EnqueueUploadRequest(RequestUnit item, bool run = false)
        {
            var willRun = run && !ViewModel.UploadingProgress.InProgress.Value;
            if (_uploadQueue.Enqueue(item))
            {
                if (item.ConvertProcess == null)
                {
                    _history.Add(item);
                }
                if (willRun)
                {
                    _uploadQueue.RunNext();
                }
            }
            else
            {
                if (willRun && _uploadQueue.CanRunNext)
                {
                    _uploadQueue.RunNext();
                }
            }
        }


        /// <summary>
        /// Builds a conversion process for one file and binds it to the window. Progress updates
        /// and the cancel command are observed on the UI context until the process first reports
        /// completion. The subscriptions and the process itself go into _converterDisposable.
        /// </summary>
        private PowerPointProcess CreateConvertingProcess(FileInfo pptFileInfo, PresentationLanguage presenLang)
        {
            // PowerPoint 変換処理の準備
            var proc = new PowerPointProcess(pptFileInfo.FullName, presenLang);

            // プログレスバーの処理
            // Each subscription of a process ends when the process completes.
            var completed = proc.IsCompletedReactive.Where(o => o);
            proc.Progress.TakeUntil(completed).ObserveOn(_uiContext).Subscribe(progress =>
            {
                if (progress != null)
                {
                    ViewModel.Progress.IsIndeterminate.Value = progress.IsIndeterminate;
                    if (!progress.IsIndeterminate)
                    {
                        // The percentage truncates toward zero: Current 2 of Maximum 3 gives 66.
                        // Maximum is positive here, because a non-positive Maximum makes the
                        // progress indeterminate.
                        ViewModel.Progress.Percentage.Value = (int)((double)progress.Current / (double)progress.Maximum * 100.0);
                    }
                    ViewModel.Progress.Message.Value = CreateProgressMessage(progress);
                }
            })
            .AddTo(_converterDisposable);

            // 変換のキャンセル処理
            ViewModel.CancelCommand.TakeUntil(completed).ObserveOn(_uiContext).Subscribe(_ =>
            {
                // On Yes the process is removed from _converterDisposable, which disposes it, and
                // then the waiting conversions are either dropped or continued.
                if (ConfirmYesNo("キャンセルしてもよろしいですか？") == MessageBoxResult.Yes)
                {
                    _converterDisposable.Remove(proc);
                    CancelAllOrRunNextWithConfirmation();
                }
            })
            .AddTo(_converterDisposable);

            return proc.AddTo(_converterDisposable);
        }


        /// <summary>
        /// Used when the user drops the rest of the work and when an upload fails, so that one
        /// failure stops all later files in both stages.
        /// </summary>
        private void CancelAll()
        {
            _convertQueue.Clear();
            _uploadQueue.Clear();
        }


        /// <summary>
        /// Asks only when conversions are still waiting: with 2 waiting it asks about the remaining
        /// 2, and then Yes clears both queues while No starts the next conversion. With an empty
        /// convert queue it does nothing, and both the conversion and the upload cancel paths count
        /// the convert queue.
        /// </summary>
        private void CancelAllOrRunNextWithConfirmation()
        {
            if (_convertQueue.Count > 0)
            {
                if (ConfirmYesNo($"残り{_convertQueue.Count}ファイルもキャンセルしますか？") == MessageBoxResult.Yes)
                {
                    CancelAll();
                    return;
                }
                _convertQueue.RunNext();
            }
        }


        /// <summary>
        /// Upload counterpart of CreateConvertingProcess that reports to UploadingProgress and is
        /// owned by _uploaderDisposable. It is called once per attempt, so each auth retry gets a
        /// fresh process and fresh subscriptions.
        /// </summary>
        private UploadProcess CreateUploadingProcess(FileInfo zipFileInfo)
        {
            var proc = new UploadProcess(zipFileInfo);
            var completed = proc.IsCompletedReactive.Where(o => o);

            proc.Progress.TakeUntil(completed).ObserveOn(_uiContext).Subscribe(progress =>
            {
                if (progress != null)
                {
                    ViewModel.UploadingProgress.IsIndeterminate.Value = progress.IsIndeterminate;
                    if (!progress.IsIndeterminate)
                    {
                        // Same truncating percentage as the conversion progress.
                        ViewModel.UploadingProgress.Percentage.Value = (int)((double)progress.Current / (double)progress.Maximum * 100.0);
                    }
                    ViewModel.UploadingProgress.Message.Value = CreateProgressMessage(progress);
                }
            })
            .AddTo(_uploaderDisposable);

            ViewModel.CancelUploadingCommand.TakeUntil(completed).ObserveOn(_uiContext).Subscribe(_ =>
            {
                if (ConfirmYesNo("アップロードをキャンセルしてもよろしいですか？") == MessageBoxResult.Yes)
                {
                    // Yes disposes this upload process through the composite, then offers to drop
                    // or continue the waiting conversions.
                    _uploaderDisposable.Remove(proc);
                    CancelAllOrRunNextWithConfirmation();
                }
            })
            .AddTo(_uploaderDisposable);

            return proc.AddTo(_uploaderDisposable);
        }


        /// <summary>
        /// ConvertProcess is set before running, so the pipeline's error handler and subscriber can
        /// read the process even when RunAsync throws.
        /// </summary>
        private async Task<PowerPointProcess> ConvertAsync(RequestUnit reqUnit)
        {
            var proc = CreateConvertingProcess(reqUnit.PptFile, reqUnit.PresentationLanguage);
            reqUnit.ConvertProcess = proc;
            return await proc.RunAsync();
        }


        /// <summary>
        /// Uploads the unit's zip, and on 401 asks the user for credentials and tries again. With
        /// retryCount 3, the first three 401 responses each show the dialog and the fourth is
        /// rethrown, giving at most four attempts. Declining the dialog rethrows at once.
        /// </summary>
        private async Task<UploadProcess> UploadWithAuthInfoInputRetryAsync(RequestUnit reqUnit,
                                                                            uint retryCount)
        {
            var retried = 0;
            while (true)
            {
                try
                {
                    var proc = CreateUploadingProcess(reqUnit.ZipFile);
                    reqUnit.UploadProcess = proc;
                    return await proc.RunAsync();
                }
                catch (HttpRequestFailedException ex) when (ex.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (retried++ >= retryCount)
                    {
                        // A rethrow from this catch does not enter the general catch below, so
                        // SetFaulted is not called for the 401 here.
                        throw;
                    }
                    // 認証情報無効
                    var result = await RunOnUiThread(() =>
                    {
                        // 多重呼び出し防止
                        SharedMessageBox.Default.Close();

                        // ユーザ認証入力を試みる
                        var authInfoInputWindow = new AuthInfoInputWindow(this);
                        authInfoInputWindow.Loaded += (s_, e_) => authInfoInputWindow.Activate();
                        // A null dialog result counts as declined.
                        return authInfoInputWindow.ShowDialog() ?? false;
                    });
                    if (!result)
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // アップロードの失敗時は未完了の場合のみ完了扱いにする
                    var proc = reqUnit.UploadProcess;
                    // A failure caught here leaves a faulted UploadProcess on the unit. An
                    // unfinished process is marked faulted, and if creating the process failed, a
                    // new one is built to carry the exception, because the uploader pipeline reads
                    // reqUnit.UploadProcess.
                    if (proc != null)
                    {
                        if (!proc.IsCompleted)
                        {
                            proc.SetFaulted(ex);
                        }
                    }
                    else
                    {
                        proc = new UploadProcess(reqUnit.ZipFile);
                        proc.SetFaulted(ex);
                        reqUnit.UploadProcess = proc;
                    }

                    throw;
                }
            }
        }


        /// <summary>
        /// Builds the conversion pipeline. The first Do runs on the emitting thread, so CanRunNext
        /// is cleared before the hop to the UI. Conversion errors become the unit's ConvertProcess,
        /// so one failure does not end the subscription. After a success the unit goes to the
        /// upload queue and the next conversion waits for that upload; after a failure the next
        /// conversion starts at once.
        /// </summary>
        private void SetupConverter()
        {
            // 変換待ち行列を作る
            RequestUnit currReqUnit = null;
            _convertQueue
                .Do(_ => _convertQueue.CanRunNext = false)
                .ObserveOn(_uiContext).Do(reqUnit =>
                {
                    ViewModel.TargetPptFileName.Value = Path.GetFileName(reqUnit.PptFile.FullName);
                    ViewModel.Progress.InProgress.Value = true;
                })
                .SelectMany(reqUnit =>
                {
                    // currReqUnit is shared with the subscriber below, and it stays correct only
                    // because CanRunNext lets one unit through at a time.
                    currReqUnit = reqUnit;
                    return ConvertAsync(reqUnit).ToObservable()
                                                .Catch<PowerPointProcess, Exception>(e =>
                                                {
                                                    // Returning the process instead of the error keeps
                                                    // the pipeline alive; the subscriber tells success
                                                    // from failure by IsSucceeded.
                                                    return Observable.Return(reqUnit.ConvertProcess);
                                                });
                })
                .ObserveOn(_uiContext).Do(_ =>
                {
                    ViewModel.Progress.InProgress.Value = false;
                    ViewModel.TargetPptFileName.Value = null;
                })
                .Finally(() =>
                {
                    // Runs when the pipeline terminates or its subscription is disposed on close,
                    // leaving the UI idle and calling Finish on the queue.
                    ViewModel.Progress.InProgress.Value = false;
                    ViewModel.TargetPptFileName.Value = null;
                    _convertQueue.Finish();
                })
                .Subscribe(_ =>
                {
                    if (currReqUnit.ConvertProcess.IsSucceeded)
                    {
                        // SetZipFile stores the conversion result on the same unit, which then
                        // carries ConvertProcess into EnqueueUploadRequest and so is not recorded
                        // in history twice.
                        EnqueueUploadRequest(currReqUnit.SetZipFile(currReqUnit.ConvertProcess.ResultFile), true);
                    }
                    _convertQueue.CanRunNext = true;
                    if (!currReqUnit.ConvertProcess.IsSucceeded)
                    {
                        // After a success RunNext is left to the upload subscriber, so conversion
                        // and upload alternate per file.
                        _convertQueue.RunNext();
                    }
                })
                .AddTo(_converterDisposable);
            // Opens the queue for its first RunNext once the pipeline is subscribed.
            _convertQueue.CanRunNext = true;
        }


        /// <summary>
        /// Builds the upload pipeline in the same shape as the converter's, running each upload
        /// through the auth retry and then reporting the outcome and releasing the convert queue.
        /// </summary>
        private void SetupUploader()
        {
            // アップロード待ち行列を作る
            RequestUnit currReqUnit = null;
            _uploadQueue
                .Do(_ => _uploadQueue.CanRunNext = false)
                .ObserveOn(_uiContext).Do(reqUnit =>
                {
                    // Direct zip uploads have no PptFile, so the shown file name is left unchanged
                    // for them.
                    if (reqUnit.PptFile != null)
                    {
                        ViewModel.TargetPptFileName.Value = Path.GetFileName(reqUnit.PptFile.FullName);
                    }
                    ViewModel.UploadingProgress.InProgress.Value = true;
                })
                .SelectMany(reqUnit =>
                {
                    currReqUnit = reqUnit;
                    // Errors are logged by their base exception and replaced by the unit's
                    // UploadProcess, so the subscriber decides what to report.
                    return UploadWithAuthInfoInputRetryAsync(reqUnit, AppSettings.Instance.MaxAuthRetryCount).ToObservable()
                                                                                                              .Catch<UploadProcess, Exception>(e =>
                                                                                                                  {
                                                                                                                      var ex = e.GetBaseException();
                                                                                                                      SimpleLogger.Instance.Log(ex);
                                                                                                                      return Observable.Return(currReqUnit.UploadProcess);
                                                                                                                  });
                })
                .ObserveOn(_uiContext).Do(_ =>
                {
                    ViewModel.UploadingProgress.InProgress.Value = false;
                    ViewModel.TargetPptFileName.Value = null;
                })
                .Finally(() =>
                {
                    ViewModel.UploadingProgress.InProgress.Value = false;
                    ViewModel.TargetPptFileName.Value = null;
                    _uploadQueue.Finish();
                })
                .Subscribe(async proc =>
                {
                    // 多重呼び出し防止
                    SharedMessageBox.Default.Close();

                    // A faulted upload cancels all waiting work in both queues and reports by
                    // exception type. A 400 shows the server's JSON Message when present, and
                    // other HTTP failures show the exception message. A 401 that reaches this
                    // point clears stored credentials, and any other error shows its whole text.
                    if (proc.IsFaulted)
                    {
                        // 他のファイルのアップロードは中止
                        CancelAll();

                        // エラー表示
                        var ex = proc.Exception?.GetBaseException();
                        if (ex != null)
                        {
                            if (ex is HttpRequestFailedException)
                            {
                                var hrfe = (HttpRequestFailedException)ex;
                                if (hrfe.Response.StatusCode != HttpStatusCode.Unauthorized)
                                {
                                    // An empty message means the body could not be read, was not
                                    // JSON, or had no Message, and that falls back to the plain
                                    // communication error.
                                    var message = "";
                                    if (hrfe.Response.StatusCode == HttpStatusCode.BadRequest)
                                    {
                                        try
                                        {
                                            // Resumes on the UI thread, where the dialogs and the
                                            // view model are used.
                                            var content = await hrfe.Response.Content
                                                                            .ReadAsStringAsync();
                                            var resJson = JsonConvert.DeserializeObject<ApiClient.JsonResponse>(content);
                                            message = resJson.Message ?? "";
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    if (message != "")
                                    {
                                        ShowWarning(message, "データエラー");
                                    }
                                    else
                                    {
                                        ShowWarning(ex.Message, "通信エラー");
                                    }
                                }
                                else
                                {
                                    // A 401 here means the retries ran out or the user declined
                                    // the auth dialog, so the stored auth info is dropped.
                                    ApiAuthInfoStorage.Instance.Unauthenticate();
                                }
                            }
                            else if (ex is HttpRequestException)
                            {
                                ShowWarning(ex.Message, "通信エラー");
                            }
                            else
                            {
                                ShowWarning($"{ex}", "不明のエラー");
                            }
                        }
                    }
                    // Runs after success and failure alike. Because the handler is async, these
                    // lines also wait for the 400 body read, so the queues move on only after
                    // reporting.
                    ViewModel.CanUnauthenticate.Value = ApiAuthInfoStorage.Instance.AuthInfo.IsFilled;

                    _uploadQueue.CanRunNext = true;
                    // Releasing the convert queue here is what starts the next file after a
                    // successful conversion and upload.
                    _convertQueue.RunNext();
                },
                onError: e =>
                {
                    // Handles errors from the pipeline itself, since per-upload errors were
                    // already turned into values by Catch; reaching here ends the upload
                    // subscription.
                    if (e is OperationCanceledException)
                    {
                        ShowInformation("アップロードがキャンセルされました。");
                    }
                    else
                    {
                        ShowInformation(e.GetBaseException().Message);
                    }
                },
                onCompleted: () =>
                {
                })
                .AddTo(_uploaderDisposable);
            // Opens the upload queue once its pipeline is subscribed.
            _uploadQueue.CanRunNext = true;
        }


        /// <summary>
        /// Example: Uploading with Current 2 and Maximum 5 gives "Uploading ... (2/5)". An
        /// indeterminate report omits the counts, and a null report gives "Working ...".
        /// </summary>
        private static string CreateProgressMessage(ProgressInfo progress)
        {
            if (progress != null)
            {
                var message = "";
                switch (progress.Status)
                {
                    case ProgressInfo.ProgressStatus.ImageGenerating:
                        message = "Generating image files";
                        break;
                    case ProgressInfo.ProgressStatus.SlideInfoCreating:
                        message = "Creating slide informations";
                        break;
                    case ProgressInfo.ProgressStatus.Uploading:
                        message = "Uploading";
                        break;
                    default:
                        message = "Working";
                        break;
                }
                message += " ...";
                if (!progress.IsIndeterminate)
                {
                    message += $" ({progress.Current}/{progress.Maximum})";
                }
                return message;
            }
            return "Working ...";
        }


        /// <summary>
        /// Returns null unless the dialog returns true, otherwise every chosen path.
        /// </summary>
        private static string[] SelectPptFiles(Window owner)
        {
            var openDialog = new OpenFileDialog()
            {
                Filter = "PowerPoint プレゼンテーション|*.pptx",
                FilterIndex = 0,
                Multiselect = true,
            };

            if (openDialog.ShowDialog(owner) != true)
            {
                return null;
            }

            return openDialog.FileNames;
        }


        private static void ShowInformation(string message, string caption = "情報")
        {
            SharedMessageBox.Default.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }


        private static void ShowWarning(string message, string caption = "注意")
        {
            SharedMessageBox.Default.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }


        /// <summary>
        /// The default result is No unless the caller passes another.
        /// </summary>
        private static MessageBoxResult ConfirmYesNo(string message, string caption = "確認", MessageBoxResult defaultResult = MessageBoxResult.No)
        {
            return SharedMessageBox.Default.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultResult);
        }



        #region ウィンドウへのドロップ処理

        /// <summary>
        /// Example: "Deck.PPTX" gives ".pptx" and is accepted; a path without an extension gives an
        /// empty string and is rejected.
        /// </summary>
        private bool CanDrop(string path)
        {
            return PowerPointFileExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }


        private bool CanDrop(IDataObject data)
        {
            string[] paths;
            return CanDrop(data, out paths);
        }


        /// <summary>
        /// Only the FileDrop format, with conversion allowed, is considered. It returns true if at
        /// least one dropped path is acceptable and then outputs all dropped paths, acceptable or
        /// not; otherwise it outputs an empty array.
        /// </summary>
        private bool CanDrop(IDataObject data, out string[] outPaths)
        {
            bool can = false;
            var paths = new List<string>();

            // ファイルドロップ
            if (data.GetDataPresent(DataFormats.FileDrop, true))
            {
                var itemPaths = data.GetData(DataFormats.FileDrop, true) as string[];
                paths.AddRange(itemPaths);
                foreach (var path in itemPaths)
                {
                    if (CanDrop(path))
                    {
                        can = true;
                    }
                }
            }

            outPaths = can ? paths.ToArray() : new string[] { };
            return can;
        }


        private void Window_PreviewDragEnter(object sender, DragEventArgs e)
        {
        }


        private void Window_PreviewDragLeave(object sender, DragEventArgs e)
        {
        }


        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Link signals an acceptable drop, and Handled marks the drag-over as dealt with.
            e.Effects = CanDrop(e.Data) ? DragDropEffects.Link : DragDropEffects.None;
            e.Handled = true;
        }


        private void Window_PreviewDrop(object sender, DragEventArgs e)
        {
            string[] paths;
            if (CanDrop(e.Data, out paths))
            {
                // Paths are filtered again because CanDrop outputs every path once any one is
                // acceptable. Shortcuts are resolved to their targets before queueing, and each
                // file is queued with run=true.
                paths.Where(path => CanDrop(path))
                     .ForEach(path =>
                     {
                         // Windowsショートカット
                         if (path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                         {
                             path = FileUtils.GetShortcutTargetFile(path);
                         }
                         EnqueueConvertRequest(RequestUnit.CreateWithPptFile(new FileInfo(path),
                                                                             ViewModel.SelectedPresentationLanguage.Value),
                                               true);
                     });
            }
            e.Handled = true;
        }

        #endregion

    }
}
