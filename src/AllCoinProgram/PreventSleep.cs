using System;
using System.Runtime.InteropServices;

namespace AllCoinProgram
{
    /// <summary>
    /// Keeps the PC and the display awake while the program watches the markets.
    /// </summary>
    public class PreventSleep : IDisposable
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public void StartPreventingSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        /// <summary>
        /// Lets the PC and the display sleep again.
        /// </summary>
        public void Dispose()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
