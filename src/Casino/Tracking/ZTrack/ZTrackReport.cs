/*
 * A fluent builder for one tracking call. Each setter stores one level in its own field and
 * returns the same instance, so calls can be chained, and Report passes all eight fields in one
 * fixed order to ZTrackPhpWrapper. The Strict setters first go through Require, which can only
 * raise the shared failed flag. Nothing ever lowers that flag, so one bad level turns the whole
 * report into a failed-call log, whatever is set after it.
 */
namespace Wellezo.Casino.Tracking.ZTrack
{
    /// <summary>
    /// Builds one count stat level by level, then Report sends it. A level set with a Strict
    /// method must not be null (nor an empty text): if one is, or ExplicitFail(true) was called,
    /// Report only logs the stat as failed (ZTrackPhpWrapper.FailedToMakeZTrackCall). Setting a
    /// level again replaces it.
    /// </summary>
    public class ZTrackReport
    {
        /// <summary>
        /// Levels are untyped and are passed on unchanged. A level never set stays null and reaches
        /// the wrapper as null.
        /// </summary>
        private object counter;
        private object value;
        private object kingdom;
        private object phylum;
        private object zClass;
        private object family;
        private object genus;
        private object milestone;
        /// <summary>
        /// Sticky: only Require and ExplicitFail(true) set it, and no code clears it, so a failed
        /// instance cannot be reused for a passing report.
        /// </summary>
        private bool failed;

        public ZTrackReport Counter(object counter)
        {
            this.counter = counter;
            return this;
        }

        public ZTrackReport CounterStrict(object counter)
        {
            // Require runs before the value is stored, but the value is stored even when it fails,
            // so ToString and the failed-call log still show what was given.
            Require(counter);
            return Counter(counter);
        }

        public ZTrackReport Value(object value)
        {
            this.value = value;
            return this;
        }

        public ZTrackReport ValueStrict(object value)
        {
            Require(value);
            return Value(value);
        }

        public ZTrackReport Kingdom(object kingdom)
        {
            this.kingdom = kingdom;
            return this;
        }

        public ZTrackReport KingdomStrict(object kingdom)
        {
            Require(kingdom);
            return Kingdom(kingdom);
        }

        public ZTrackReport Phylum(object phylum)
        {
            this.phylum = phylum;
            return this;
        }

        public ZTrackReport PhylumStrict(object phylum)
        {
            Require(phylum);
            return Phylum(phylum);
        }

        public ZTrackReport Class(object zClass)
        {
            this.zClass = zClass;
            return this;
        }

        public ZTrackReport ClassStrict(object zClass)
        {
            Require(zClass);
            return Class(zClass);
        }

        public ZTrackReport Family(object family)
        {
            this.family = family;
            return this;
        }

        public ZTrackReport FamilyStrict(object family)
        {
            Require(family);
            return Family(family);
        }

        public ZTrackReport Genus(object genus)
        {
            this.genus = genus;
            return this;
        }

        public ZTrackReport GenusStrict(object genus)
        {
            Require(genus);
            return Genus(genus);
        }

        public ZTrackReport Milestone(object milestone)
        {
            this.milestone = milestone;
            return this;
        }

        public ZTrackReport MilestoneStrict(object milestone)
        {
            Require(milestone);
            return Milestone(milestone);
        }

        /// <summary>
        /// true marks the stat as failed; false leaves the mark as it is.
        /// </summary>
        public ZTrackReport ExplicitFail(bool fail)
        {
            // The OR keeps a failure raised earlier by a Strict setter: failed=true with
            // fail=false stays true.
            failed = failed || fail;
            return this;
        }

        public void Report()
        {
            // The failed path calls the static FailedToMakeZTrackCall with the same arguments and
            // returns before AppendCounter. Nothing stops Report from running twice, and each run
            // makes its call again.
            if (failed)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(counter, value, kingdom, phylum, zClass, family, genus, milestone);
                return;
            }
            ZTrackPhpWrapper.instance.AppendCounter(counter, value, kingdom, phylum, zClass, family, genus, milestone);
        }

        public override string ToString()
        {
            // string.Format turns a null argument into empty text, so an unset level prints as
            // "counter=" with nothing after it.
            return string.Format("[ZTrackReport counter={0} value={1} kingdom={2} phylum={3} class={4} family={5} genus={6} milestone={7} failed={8}]",
                counter, value, kingdom, phylum, zClass, family, genus, milestone, failed);
        }

        private void Require(object level)
        {
            // Only null and a zero-length string fail. Text made only of spaces, such as " ",
            // passes, and so do values like 0 or false.
            if (level == null || (level is string && ((string)level).Length == 0))
            {
                failed = true;
            }
        }
    }
}
