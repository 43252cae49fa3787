/*
 * Item that exposes a string id, the key IDictionaryContainer uses to find components.
 */
namespace Wellezo.Casino.Utility
{
	public interface IDictionaryComponent
	{
		string GetComponentId();
	}
}
