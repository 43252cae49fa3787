/*
 * Declares the tracker environment choices and its log levels; the levels start at 1, so Assert is
 * 6.
 */
namespace Wellezo.UserAcquisition.Unity
{
    public enum TrackerEnvironment
    {
        Sandbox,
        Production
    }

    public enum TrackerLogLevel
    {
        Verbose = 1,
        Debug,
        Info,
        Warning,
        Error,
        Assert
    }
}
