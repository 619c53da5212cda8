/*
 * Declares starting a timer that calls a Func<bool> when it elapses. How the implementation uses
 * the returned bool is not set here.
 */
using System;

namespace ServiceApp.Core.Interface
{
    public interface ITimer
    {
        void KickOffTimer(Func<bool> timerElapsed);
    }
}
