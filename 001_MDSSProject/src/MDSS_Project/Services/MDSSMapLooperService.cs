/*
 * Drives a time-lapse loop over a timestamp range. A timer ticks every delay milliseconds, and
 * each tick asks the registered listener to show the current timestamp, advancing one step only
 * when the listener accepts it. Positions wrap from the end to the start and from the start to the
 * end, and the first forward wrap clears IsFirstTimeThrough. Initialize sets the range, step and
 * interval before Start; Back, Forward and Peek reuse the same wrapping arithmetic.
 */
using System;
using System.Timers;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class MDSSMapLooperService : IMDSSMapLooperService
    {

        public bool IsFirstTimeThrough { get; private set; } = true;
        public long LoopCurrentTimestamp { get; private set; }
        private long LoopStartTimestamp;
        private long LoopEndTimestamp;
        private long LoopStep;
        private long LoopDelay;

        private Timer LoopTimer;

        private IMDSSMapLooperListener LooperListener;

        public void SetLooperListener(IMDSSMapLooperListener looperListener)
        {
            LooperListener = looperListener;
        }

        public MDSSMapLooperService()
        {
            LoopTimer = new Timer();
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so during playback the
            // listener is called off the UI thread.
            LoopTimer.Elapsed += (Object sender, ElapsedEventArgs e) => { Step(1); };
            // The position stays at -1 until Initialize sets a real one.
            LoopCurrentTimestamp = -1;
        }

        public void Initialize(long startTimestamp, long endTimestamp, long step, long delay)
        {
            // Stopping first halts any playback. If nothing was playing, Stop also rewinds to the
            // previous start, which the next lines overwrite.
            Stop();
            LoopStartTimestamp = startTimestamp;
            LoopEndTimestamp = endTimestamp;
            LoopStep = step;
            LoopDelay = delay;
            LoopCurrentTimestamp = LoopStartTimestamp;
            LoopTimer.Interval = delay;
        }

        private void Reset()
        {
            IsFirstTimeThrough = true;
            LoopCurrentTimestamp = LoopStartTimestamp;
        }

        public void Start()
        {
            IsFirstTimeThrough = true;
            LoopTimer.Start();
        }

        public void Stop()
        {
            // A Stop while playing only pauses at the current frame. A Stop while already stopped
            // rewinds to the start and sets IsFirstTimeThrough again.
            if (!LoopTimer.Enabled)
            {
                Reset();
                return;
            }
            LoopTimer.Stop();
        }

        public bool IsPlaying()
        {
            return LoopTimer.Enabled;
        }

        public void Back()
        {
            Step(-1);
        }

        public void Forward()
        {
            Step(1);
        }

        /// <summary>
        /// Only the sign of intervals matters, so each call moves a single step. The listener sees
        /// the current timestamp, and the position moves to the precomputed next one only if it
        /// returns true; a false return repeats the same frame on the next tick.
        /// </summary>
        private void Step(int intervals)
        {
            if (LooperListener != null)
            {
                var plannedStepTimestamp = Increment(intervals, -1);
                if (LooperListener.LoopStepped(LoopCurrentTimestamp))
                {
                    LoopCurrentTimestamp = plannedStepTimestamp;
                }
            }
        }

        public long Peek(int intervals, long assumedTime)
        {
            return Increment(intervals, assumedTime);
        }

        /// <summary>
        /// Example with start 0, end 3600 and step 600: going forward from 3600 gives 4200, which
        /// is past the end, so it wraps to 0 and, for a real step, clears IsFirstTimeThrough. Going
        /// back from 0 gives -600, which wraps to 3600. An assumedTime of -1 means use the current
        /// position.
        /// </summary>
        private long Increment(int intervals, long assumedTime = -1)
        {
            var dir = intervals > 0 ? 1 : -1;
            var interval = LoopStep * dir;
            var timestamp = (assumedTime == -1 ? LoopCurrentTimestamp : assumedTime) + interval;
            if (timestamp > LoopEndTimestamp)
            {
                if (assumedTime == -1)
                {
                    IsFirstTimeThrough = false;
                }
                timestamp = LoopStartTimestamp;
            }
            else if (timestamp < LoopStartTimestamp)
            {
                timestamp = LoopEndTimestamp;
            }
            return timestamp;
        }

        public void SetDelay(long milliseconds)
        {
        }
    }
}
