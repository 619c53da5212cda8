using System;
using System.Threading;

namespace TestHelpers
{
    static class Poll
    {
        /// <summary>Looks again every 50 ms until the condition holds (the app answers in its own time); false when timeoutMs passed first.</summary>
        public static bool Until(Func<bool> condition, int timeoutMs)
        {
            long end = Environment.TickCount64 + timeoutMs;
            while (!condition())
            {
                if (Environment.TickCount64 > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
