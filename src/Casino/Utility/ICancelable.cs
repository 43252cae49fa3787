/*
 * Contract for anything whose ongoing work can be stopped through Cancel.
 */
namespace Wellezo.Casino.Utility
{
	public interface ICancelable
	{
		void Cancel();
	}
}
