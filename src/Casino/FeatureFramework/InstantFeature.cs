namespace Wellezo.Casino.FeatureFramework
{
	/// <summary>
	/// Base Instant Feature
	/// 
	/// If you need a Feature , but don't want to create the delayed initialization type of logic, use this Feature as your base
	/// class, and you will get an instant initialization.
	/// </summary>
	public abstract class InstantFeature : Feature
	{
		protected InstantFeature() 
		{
		}
		
		/// <summary>
		/// Finishes with wait set, so handlers still run a frame later rather than inside
		/// Initialize.
		/// </summary>
		protected override void Init ()
		{
			FinishInitialization(true, true);
		}
		
	}
}
