/*
 * Shows one monitored appliance value while a diagnostic step waits for an outcome. StartTimer
 * runs a countdown on the supplied ITimer only when IsMonitorAuto is set, and it always starts
 * UpdateAv, a background loop that polls AppFactory.DiagObj.GetAVMonitorData about once a second.
 * The step ends in one of four ways: the success or failure button, the monitor reporting
 * completion, or the countdown reaching zero. Each path sets CanStopTimer and CanStopAvTask and
 * reports to DiagObj through ProcessManualSuccess, ProcessManualFail or
 * AutoAutoManualTalvoniaRequest. The two stop flags are read by the timer callback and the
 * background task, and written from the UI and main-thread code.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using Xamarin.Forms;
using static ServiceApp.Core.Common.AppState;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class PropertyDisplayPageViewModel : DiagSequenceViewModelBase
    {
        public PropertyDisplayPageViewModel()
        {
            // The countdown value starts at zero until StartTimer loads it from SecondsToWait.
            _time = 0;
        }

        /// <summary>
        /// Static lock objects shared by every instance; each one guards one of the two stop flags.
        /// </summary>
        private static object _lock = new object();
        private static object _lockAvTask = new object();

        /// <summary>
        /// Property to control the timer.
        /// </summary>
        public bool CanStopTimer
        {
            // Read under the lock because TimerElapsed and the UI thread both touch this flag.
            get
            {
                lock (_lock)
                {
                    return _stopTimer;
                }
            }
            set
            {
                lock (_lock)
                {
                    _stopTimer = value;
                }
            }
        }
        /// <summary>
        /// Property to control the AV monitor task.
        /// </summary>
        public bool CanStopAvTask
        {
            // The background loop in UpdateAv checks this flag before every poll, so setting it
            // ends the loop after the current iteration.
            get
            {
                lock (_lockAvTask)
                {
                    return _stopAvTask;
                }

            }
            set
            {
                lock (_lockAvTask)
                {
                    _stopAvTask = value;
                }
            }
        }
        /// <summary>
        /// Gets or sets the timer.
        /// </summary>
        /// <value>The timer.</value>
        public string Timer
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Gets or sets the seconds to wait.
        /// </summary>
        /// <value>The seconds to wait.</value>
        public int SecondsToWait { get; set; }
        /// <summary>
        /// Gets or sets the title detail.
        /// </summary>
        public TitleViewModel TitleDetail
        {
            get { return GetValue<TitleViewModel>(); }
            set { SetValue(value); }
        }

        public string TestInformation
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string UserInstruction
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string DisplayValue
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string DisplayUnit
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsMonitorAuto
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsManualButtonVisibility
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsAutoMonitorAutoTouch
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public long InitXCoordinateValue
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        public long InitYCoordinateValue
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        public string SuccessText
        {
            get { return LocalizationResource.SuccessButtonText; }
        }
        public string FailureText
        {
            get { return LocalizationResource.FaildButtonText; }
        }

        public bool IsProcessTerminated
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public ICommand CmdSuccess
        {
            get
            {
                // A new Command is created each time the property is read.
                return new Command(async () =>
                {
                    await Success();
                });
            }
        }

        public ICommand CmdFailed
        {
            get
            {
                return new Command(async () =>
                {
                    await Failed();
                });
            }
        }

        /// <summary>
        /// Success button.
        /// </summary>
        private async Task Success()
        {
            if (!EventDebouncer.ShouldBounce("PropertyDisplaySuccess"))
            {
                return;
            }
            // Success sets the flags and reports on the main thread. Failed does the same work on
            // the calling thread.
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                // The timer flag is set only in auto mode because StartTimer starts the countdown
                // only then.
                if (IsMonitorAuto)
                {
                    CanStopTimer = true;
                }
                // Setting this flag first stops the polling loop from reporting a second outcome.
                CanStopAvTask = true;
                await AppFactory.DiagObj.ProcessManualSuccess();
            });
        }

        /// <summary>
        ///  Failure button.
        /// </summary>
        private async Task Failed()
        {
            if (!EventDebouncer.ShouldBounce("PropertyDisplayFailed"))
            {
                return;
            }
            if (IsMonitorAuto)
            {
                CanStopTimer = true;
            }
            CanStopAvTask = true;
            await AppFactory.DiagObj.ProcessManualFail();
        }

        #region timer
        /// <summary>
        /// Starts the timer with SecondsToWait as delay time.
        /// Timer text gets updated each time the timer elapses.
        /// </summary>
        public void StartTimer(ITimer timer)
        {
            // The countdown runs only in auto mode; the monitoring loop below starts in both
            // modes.
            if (IsMonitorAuto)
            {

                _timer = timer;
                _time = 0;
                AppFactory.Resolve<ILoggerService>().LogInfo($"PropertyDisplayPageViewModel::StartTimer(), Time to wait : {SecondsToWait}");
                // Shows the starting value before the first tick, and already decrements
                // SecondsToWait.
                SetTimerValue();
                // TimerElapsed answers false once the countdown is stopped or finished, and true
                // to keep ticking.
                _timer.KickOffTimer(TimerElapsed);
            }
            UpdateAv();
        }

        private bool TimerElapsed()
        {
            if (CanStopTimer)
            {
                return false;
            }
            AppFactory.Resolve<ILoggerService>().LogInfo($"PropertyDisplayPageViewModel::TimerElapsed(), Time: {_time}");
            SetTimerValue();
            // With SecondsToWait = 3, StartTimer shows 00:03, and the ticks show 00:02, then
            // 00:01, then 00:00. At 00:00, StopTimer is called and its false result is returned.
            return _time == 0 ? StopTimer() : true;
        }
        #endregion

        /// <summary>
        /// Switches both UpdateAv polling and the StopTimer outcome: while true, no monitor data is
        /// requested, and expiry sends AutoAutoManualTalvoniaRequest instead of a failure.
        /// </summary>
        public bool IsShowTimer { get; set; }

        #region AV TimerTask
        /// <summary>
        /// Starting AV Request for every 1s until user inputs choice (Yes/No/Success/failure)
        /// </summary>
        private void UpdateAv()
        {
            // Runs off the calling thread and is not awaited, so StartTimer returns at once.
            Task.Run(async () =>
            {
                while (!CanStopAvTask)
                {
                    try
                    {
                        // While IsShowTimer is true the loop keeps cycling without polling.
                        if (!IsShowTimer)
                        {

                            // A true result means the step completed, so polling stops and success
                            // is reported unless IsProcessTerminated is set.
                            if (await AppFactory.DiagObj.GetAVMonitorData(this))
                            {
                                CanStopAvTask = true;
                                if (!IsProcessTerminated)
                                    await Success();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppFactory.Resolve<ILoggerService>().LogError("PropertyDisplayPageViewModel::UpdateAv(), Exception : ", e);
                        // After an exception, polling stops only when AppState.VSITestSteps is
                        // null; otherwise the loop retries on the next cycle.
                        if (VSITestSteps == null)
                        {
                            CanStopAvTask = true;
                            CanStopTimer = true;
                        }
                    }
                    finally
                    {
                        // The delay runs in finally, so every iteration waits 1000 ms, including
                        // failed ones.
                        await Task.Delay(1000);
                    }
                }
            });
        }
        #endregion
        private bool _stopTimer;

        private bool _stopAvTask;
        private ITimer _timer;
        private int _time;

        /// <summary>
        /// Queues the stop-and-report work on the main thread without awaiting it, so false is
        /// returned to the timer before that work runs.
        /// </summary>
        public bool StopTimer()
        {
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                CanStopAvTask = true;
                CanStopTimer = true;
                if (!IsShowTimer)
                    await AppFactory.DiagObj.ProcessManualFail();
                else
                {
                    await AppFactory.DiagObj.AutoAutoManualTalvoniaRequest();

                }
            });
            return false;
        }

        private void SetTimerValue()
        {
            // The post-decrement stores the current value and then lowers SecondsToWait by one, so
            // a start of 3 shows 3 first.
            _time = SecondsToWait--;
            TimeSpan time = new TimeSpan(0, 0, _time);
            // Only the minute and second parts are shown: 75 shows 01:15, and 3700 shows 01:40
            // because the hour is dropped.
            Timer = $"{time.Minutes:D2}:{time.Seconds:D2}";
        }
    }
}
