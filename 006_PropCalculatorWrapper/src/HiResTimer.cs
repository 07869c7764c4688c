/*
 * Measures elapsed seconds from the Windows performance counter, either as one process-wide timer
 * through the static methods or as a per-object timer. Both kinds share the static frequency and
 * its reciprocal. These are filled lazily the first time freq is seen to be zero, so ticks are
 * turned into seconds by one multiplication.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public class HiResTimer
    {
        //global timer
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        private static long startTime;
        private static long freq;
        private static double multFactor;

        //object timer
        private long cStartTime;


        private static void InitTimer()
        {
            QueryPerformanceFrequency(out freq);
            QueryPerformanceCounter(out startTime);
            // For example, a frequency of 10,000,000 ticks per second gives 1e-7, so 5,000,000
            // elapsed ticks read as 0.5 seconds.
            multFactor = 1.0 / freq;
        }

        public static void ResetTimer()
        {

            if (freq == 0)
            {
                InitTimer();
            }
            else
                QueryPerformanceCounter(out startTime);
        }

        public static double GetSecond()
        {
            // The first call only starts the global timer and reports 0.
            if (freq == 0)
            {
                InitTimer();
                return 0;
            }
            else
            {
                long currentTime;
                QueryPerformanceCounter(out currentTime);

                return ((currentTime - startTime) * multFactor);
            }
        }


        public static long GetFreq()
        {
            return freq;
        }

        /// <summary>
        /// Constructor. The timer is automatically reset on construction.
        /// </summary>
        public HiResTimer()
        {
            if (freq == 0)
            {
                InitTimer();
            }
            QueryPerformanceCounter(out cStartTime);
        }

        /// <summary>
        /// Zero the timer.
        /// </summary>
        public void MyResetTimer()
        {
            QueryPerformanceCounter(out cStartTime);
        }

        /// <summary>
        /// Get current timer value, in seconds since timer creation or previous <see cref="MyResetTimer"/>.
        /// </summary>
        public double GetMySecond()
        {
            long currentTime;
            QueryPerformanceCounter(out currentTime);

            // multFactor is always set here, because the constructor initialises it whenever freq
            // is still zero.
            return ((currentTime - cStartTime) * multFactor);
        }
    }
}
