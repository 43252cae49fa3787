using Xunit;
namespace Tests.Infra
{
    public class ScratchOrder
    {
        [Fact]
        public void LocThenLogged()
        {
            var a = new LocalizationOverrideTests();
            try { a.ServerFileOverridesTextsIsCachedAndIsDroppedWhenTheServerTurnsItOff(); } finally { a.Dispose(); }
            var b = new StartTrackingTests();
            try { b.LoggedErrorsAreShippedToPublishLogs(); } finally { b.Dispose(); }
        }
    }
}
