/*
 * Starts a PowerPoint automation instance, records which operating-system process it added, and on
 * disposal quits the instance and kills that process. The constructor lists the running POWERPNT
 * process ids, creates the application, then lists them again; the single new id, or zero, is kept
 * in _appPid for Dispose to use. Disposal runs from Dispose or from the finalizer, and it clears
 * Application before killing, so a second call returns at once. OpenAsReadonly hands out decks
 * wrapped in Presentation, and those close through their own Dispose.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.PowerPoint;
using PptApp = Microsoft.Office.Interop.PowerPoint.Application;

namespace GarreNix.PowerPoint
{
    public class PowerPointApplication : IDisposable
    {
        /// <summary>
        /// Decides whether Dispose kills the recorded process. The public constructor, the only
        /// caller of the private one, passes true.
        /// </summary>
        private readonly bool _needsTryingToKillProcessWhenDisposing;
        /// <summary>
        /// Id of the process this instance started, or zero (UnknownPid) when it could not be
        /// singled out.
        /// </summary>
        private int _appPid;

        public PptApp Application { get; private set; }
        /// <summary>
        /// Reads through Application, so it throws NullReferenceException once Dispose has set
        /// Application to null.
        /// </summary>
        public Presentations Presentations => Application.Presentations;
        private const string PowerPointProcessName = "POWERPNT";
        private static readonly int UnknownPid = 0;

        /// <summary>
        /// Reports whether an instance can be started. One is created and disposed on a pool
        /// thread, which also quits and kills the process it started, and any exception, whether
        /// from creation or disposal, yields false.
        /// </summary>
        public static async Task<bool> IsInstalledAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (var app = new PowerPointApplication())
                    {
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        public PowerPointApplication() : this(true)
        {
        }

        private PowerPointApplication(bool needsTryingToKillProcessWhenDisposing)
        {
            _needsTryingToKillProcessWhenDisposing = needsTryingToKillProcessWhenDisposing;
            Application = NewPowerPointApplication(out _appPid);
        }

        ~PowerPointApplication()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // A null Application means disposal already ran, because the finally block below sets
            // it. Repeat calls therefore do nothing.
            if (Application == null) return;
            try
            {
                // A Quit failure is only traced; the finally block still drops the reference and
                // kills the process.
                Application.Quit();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{ex}");
            }
            finally
            {
                Application = null;
                GC.Collect();

                // When the pid could not be identified it is zero, and nothing is killed: the
                // process may be one the user had open already.
                if (_needsTryingToKillProcessWhenDisposing && _appPid != UnknownPid)
                {
                    KillPowerPointProcess(_appPid);
                }
            }
        }

        public Presentation OpenAsReadonly(string filePath, bool withWindow = false)
        {
            return new Presentation(Presentations.OpenAsReadonly(filePath, withWindow));
        }

        private static PptApp NewPowerPointApplication(out int pid)
        {
            // Taken before creation, so the comparison in the finally block finds only processes
            // started in between.
            var knownProcessIds = GetPowerPointProcessIds();
            try
            {
                // Creates the application through its registered name rather than the interop class
                // constructor: COM activation on Windows, the class carrying that ProgId elsewhere.
                return (PptApp) Microsoft.VisualBasic.Interaction.CreateObject("PowerPoint.Application");
            }
            finally
            {
                // Runs even when creation throws, which keeps the out parameter assigned. Example:
                // ids {100} before and {100, 200} after give pid 200; {100, 200, 300} after, or no
                // new process, gives zero.
                var unknownProcessIds = GetUnknownPowerPointProcessIds(knownProcessIds);
                if (unknownProcessIds.Length == 1)
                {
                    pid = unknownProcessIds[0];
                }
                else
                {
                    pid = UnknownPid;
                }
            }
        }

        private static int[] GetPowerPointProcessIds()
        {
            return Process.GetProcessesByName(PowerPointProcessName)
                .Select(o => o.Id)
                .ToArray();
        }

        private static int[] GetUnknownPowerPointProcessIds(int[] knownPids)
        {
            return Process.GetProcessesByName(PowerPointProcessName)
                .Where(o => !knownPids.Contains(o.Id))
                .Select(o => o.Id)
                .ToArray();
        }

        private static int[] GetKnownPowerPointProcessIds(int[] knownPids)
        {
            return Process.GetProcessesByName(PowerPointProcessName)
                .Where(o => knownPids.Contains(o.Id))
                .Select(o => o.Id)
                .ToArray();
        }

        /// <summary>
        /// With a real pid, only the matching process is killed and the scan stops; with
        /// UnknownPid, every POWERPNT process is tried. Ids whose Kill threw stay out of
        /// killedPidList, so the wait below covers only processes that took the kill, polling every
        /// 100 ms until none of them is listed.
        /// </summary>
        private static void KillPowerPointProcess(int pid)
        {
            const int retryPeriod = 100;
            var killedPidList = new System.Collections.Generic.List<int>();
            foreach (var process in Process.GetProcessesByName(PowerPointProcessName))
            {
                if (UnknownPid == pid || process.Id == pid)
                {
                    try
                    {
                        process.Kill(); // これで殺せない場合もマレにあるのでtry-catch
                        killedPidList.Add(process.Id);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    if (UnknownPid != pid) break;
                }
            }

            // 殺し終わるまで待つ
            while (GetKnownPowerPointProcessIds(killedPidList.ToArray()).Length > 0)
            {
                Thread.Sleep(retryPeriod);
            }
        }

        /// <summary>
        /// Passes UnknownPid, which makes KillPowerPointProcess kill, and wait for, every running
        /// POWERPNT process, including ones the user opened.
        /// </summary>
        public static void KillAllPowerPointProcesses()
        {
            KillPowerPointProcess(UnknownPid);
        }
    }
}
