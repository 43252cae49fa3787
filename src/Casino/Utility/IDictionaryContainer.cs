/*
 * Collection of IDictionaryComponent items addressed by component id, with separate Add and Set,
 * and removal by instance or by id.
 */
namespace Wellezo.Casino.Utility
{
	public interface IDictionaryContainer
	{
		void Add( IDictionaryComponent component );
		void Set( IDictionaryComponent component );
		void Remove( IDictionaryComponent component );
		void Remove( string componentId );
		IDictionaryComponent Get( string componentId );
	}
}
