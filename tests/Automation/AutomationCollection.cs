using Xunit;

namespace Tests.Automation
{
    /// <summary>
    /// The automation tests share the engine's frames (and port 9001), so they run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AutomationCollection
    {
        public const string Name = "Automation";
    }
}
