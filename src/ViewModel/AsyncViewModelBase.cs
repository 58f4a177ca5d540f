/*
 * Runs one background Task at a time for a view model and exposes its busy state, progress and
 * cancellation to WPF bindings. Run sets BackgroundOperationRunning to true, which creates the
 * CancellationTokenSource that the task reads through CancellationToken and that CancelCommand
 * cancels. A continuation on the calling synchronization context sets the flag back to false,
 * which disposes that source. The worker calls ReportProgress, which posts throttled updates to
 * the dispatcher captured at construction.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixmebex.KnxPanel.ViewModel
{
    public class AsyncViewModelBase : ViewModelBase
    {
        private readonly Dispatcher _dispatcher;

        private ICommand _cancelCommand;
        private bool _backgroundOperationRunning;
        private int _progressPercent;
        private bool _progressPercentNotAvailable;
        private string _progressText;
        private CancellationTokenSource _cancellation;
        private int _lastReportProgressCall;

        public AsyncViewModelBase()
            : this(Dispatcher.CurrentDispatcher)
        {
        }

        public AsyncViewModelBase(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            _lastReportProgressCall = Environment.TickCount;
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(Cancel, CanCancel);
                return _cancelCommand;
            }
        }

        protected virtual void Cancel()
        {
            if (_cancellation != null)
            {
                _cancellation.Cancel();
            }
        }

        protected virtual bool CanCancel()
        {
            // WPF re-evaluates this when the setter below calls InvalidateRequerySuggested; it
            // turns false once cancellation is requested, so the command disables after one use.
            return BackgroundOperationRunning && _cancellation != null && !_cancellation.IsCancellationRequested;
        }

        public bool BackgroundOperationRunning
        {
            get { return _backgroundOperationRunning; } 
            set
            {
                // The source is released before the change check, so setting false disposes it
                // even when the flag was already false.
                if (!value && _cancellation != null)
                {
                    _cancellation.Dispose();
                    _cancellation = null;
                }
 
                if (SetField(ref _backgroundOperationRunning, value, () => BackgroundOperationRunning))
                {
                    if (value)
                    {
                        if (_cancellation == null)
                            _cancellation = new CancellationTokenSource();
                        // Order matters: setting ProgressPercent to 0 can clear
                        // ProgressPercentNotAvailable, so the flag is set to true afterwards.
                        // Example: 40 to 0 sets it false, then the next line sets it true.
                        ProgressPercent = 0;
                        ProgressPercentNotAvailable = true;
                        ProgressText = null;
                    }
                    else
                    {
                        ProgressText = null;
                    }
 
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public int ProgressPercent
        {
            get { return _progressPercent; } 
            set
            {
                if (SetField(ref _progressPercent, value, () => ProgressPercent))
                {
                    if (_progressPercent >= 0)
                        ProgressPercentNotAvailable = false;
                }
            }
        }

        public bool ProgressPercentNotAvailable
        {
            get { return _progressPercentNotAvailable; } 
            set { SetField(ref _progressPercentNotAvailable, value, () => ProgressPercentNotAvailable); }
        }

        public string ProgressText
        {
            get { return _progressText; } 
            set { SetField(ref _progressText, value, () => ProgressText); }
        }

        protected CancellationToken CancellationToken
        {
            get
            {
                if (_cancellation == null)
                    _cancellation = new CancellationTokenSource();
                return _cancellation.Token;
            }
        }

        protected void ReportProgress(int percent, string text)
        {
            if (percent >= 0 || text != null)
            {
                // A report is posted if the percent rose at least 2 above the applied value, if
                // text arrives while none is shown, or if more than 500 ms have passed. Example:
                // with 10 and a text shown, 11 within 100 ms is dropped and 12 is posted.
                // ProgressPercent only changes when the posted delegate runs, so it may lag.
                if (percent >= ProgressPercent + 2 || String.IsNullOrEmpty(ProgressText) && text != null ||
                    Environment.TickCount - _lastReportProgressCall > 500)
                {
                    _lastReportProgressCall = Environment.TickCount;
                    _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<int, string>((p, t) =>
                        {
                            if (p >= 0)
                                ProgressPercent = p;
                            if (t != null)
                                ProgressText = t;
                        }), percent, text);
                }
            }
        }

        protected void Run(Task task)
        {
            if (BackgroundOperationRunning) throw new InvalidOperationException();

            // Registered before Start and scheduled on the calling context, so the reset runs on
            // the UI thread after success, fault or cancellation. The task must be created
            // unstarted.
            task.ContinueWith(t =>
                {
                    BackgroundOperationRunning = false;
                }, TaskScheduler.FromCurrentSynchronizationContext());
            BackgroundOperationRunning = true;
            try
            {
                task.Start();
            }
            catch (Exception)
            {
                // If Start throws, for example on an already started task, the flag is reset so
                // the view model does not stay busy.
                BackgroundOperationRunning = false;
                throw;
            }
        }

    }
}
