/*
 * Generic key-value get and set contract, plus a parameterless void delegate type.
 */
namespace Wellezo.Casino.Utility
{
    public delegate void InvocationHandler();

	public interface ITypedStorage<K, V>
	{
		V Get( K key );
		
		void Set( K key, V value );
	}
}
