/*
 * Declares a map animation clock. Once set up with start and end timestamps, a step and a delay,
 * it plays, stops, steps either way, and reports each step to a listener.
 */
namespace MDSS_Project
{
    public interface IMDSSMapLooperListener
    {
        bool LoopStepped(long timestamp);
    }

    public interface IMDSSMapLooperService
	{
        bool IsFirstTimeThrough { get; }

        long LoopCurrentTimestamp { get; }
        void SetLooperListener(IMDSSMapLooperListener looperListener);

        void Initialize(long startTimestamp, long endTimestamp, long step, long delay);

        void Start();

        void Stop();

        bool IsPlaying();

        void Back();

        void Forward();

        long Peek(int intervals, long assumed);

        void SetDelay(long milliseconds);
	}
}
