namespace Wellezo.Casino.Performance
{
    /// <summary>
    /// Receives each timed event from EventPerformanceTracker.
    /// </summary>
    public interface IEventPerformanceReporter
    {
        void ReportEventPerformance(EventId eventId, long timeCostInMilliseconds);
    }
}
