using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// The economy tests share the engine's frames, the app and the stand-in server's state, so
    /// they run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class EconomyCollection
    {
        public const string Name = "Economy";
    }
}
