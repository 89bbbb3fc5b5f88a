/*
 * Supplies Now, Today and UtcNow that can be shifted to a chosen time, either for the calling
 * thread or for the whole process, while still advancing with the real clock. Each Set method
 * stores the gap between the real time and the target as an add or a subtract span. Now applies
 * the thread's span first, then the global one, and otherwise falls back to DateTime.Now. Each Set
 * method returns a SystemTime holding the matching clear method, so a using block resets the
 * offset when it ends.
 */
using System;

namespace Common
{
    /// <summary>
    ///   Useful to use when mocking DateTimes in unit tests.
    /// </summary>
    public sealed class SystemTime : IDisposable
    {
        /// <summary>
        /// ThreadStatic gives each thread its own pair of spans, starting as null on every new
        /// thread, so thread offsets need no lock.
        /// </summary>
        [ThreadStatic]
        private static TimeSpan? _nowlocaladd;

        [ThreadStatic]
        private static TimeSpan? _nowlocalsubtract;

        /// <summary>
        /// Guards the two global spans; the global reader and all global writers take it.
        /// </summary>
        private static object globallock = new object();

        private static TimeSpan? _nowglobaladd;

        private static TimeSpan? _nowglobalsubtract;

        /// <summary>
        /// Run by Dispose. The parameterless constructor leaves it null, so Dispose then does
        /// nothing.
        /// </summary>
        private readonly Action del;

        public SystemTime(Action del)
        {
            this.del = del;
        }

        public SystemTime()
        {
        }

        private static DateTime NowActual
        {
            get { return DateTime.Now; }
        }

        private static DateTime? NowGlobal
        {
            get
            {
                lock (globallock)
                {
                    if (_nowglobaladd != null)
                        return NowActual.Add(_nowglobaladd.Value);

                    if (_nowglobalsubtract != null)
                        return NowActual.Subtract(_nowglobalsubtract.Value);

                    return null;
                }
            }
        }

        private static DateTime? NowLocal
        {
            get
            {
                if (_nowlocaladd != null)
                    return NowActual.Add(_nowlocaladd.Value);

                if (_nowlocalsubtract != null)
                    return NowActual.Subtract(_nowlocalsubtract.Value);

                return null;
            }
        }

        public static DateTime Now
        {
            // A thread offset overrides a global one even when both are set.
            get { return NowLocal ?? NowGlobal ?? NowActual; }
        }

        public static DateTime Today
        {
            get { return Now.Date; }
        }
        
        public static DateTime UtcNow
        {
            get { return Now.ToUniversalTime(); }
        }

        private static DateTime Max(DateTime first, DateTime second)
        {
            if (first > second)
                return first;

            if (second > first)
                return second;

            return first;
        }

        private static DateTime Min(DateTime first, DateTime second)
        {
            if (first > second)
                return second;

            if (second > first)
                return first;

            return first;
        }

        /// <summary>
        /// Example: with a real time of 10:00 and a target of 12:30, an add span of 2:30 is stored,
        /// so a read at 10:05 returns 12:35. A target in the past stores a subtract span instead.
        /// </summary>
        public static IDisposable SetGlobal(DateTime dateTime)
        {
            lock (globallock)
            {
                var now = NowActual;
                var max = Max(now, dateTime);
                var min = Min(now, dateTime);
                var ts = max.Subtract(min);
                // The earlier offset is dropped, whichever direction it had.
                _nowglobalsubtract = _nowglobaladd = null;

                if (max == now)
                    _nowglobalsubtract = ts;
                else if (max == dateTime)
                    _nowglobaladd = ts;

                if (max == min)
                    _nowglobalsubtract = _nowglobaladd = null;
            }
            // Disposing clears whatever global offset exists at that moment, including one set by
            // a later SetGlobal call.
            return new SystemTime(ClearGlobal);
        }

        public static IDisposable SetCurrentThread(DateTime dateTime)
        {
            var now = NowActual;
            var max = Max(now, dateTime);
            var min = Min(now, dateTime);
            var ts = max.Subtract(min);
            _nowlocaladd = _nowlocalsubtract = null;

            if (max == now)
                _nowlocalsubtract = ts;
            else if (max == dateTime)
                _nowlocaladd = ts;

            if (max == min)
                _nowlocaladd = _nowlocalsubtract = null;

            return new SystemTime(ClearCurrentThread);
        }

        public static void Clear()
        {
            ClearCurrentThread();
            ClearGlobal();
        }

        public static void ClearCurrentThread()
        {
            _nowlocaladd = _nowlocalsubtract = null;
        }

        public static void ClearGlobal()
        {
            lock (globallock)
            {
                _nowglobalsubtract = _nowglobaladd = null;
            }
        }

        public void Dispose() {
            del?.Invoke();
        }
    }
}
