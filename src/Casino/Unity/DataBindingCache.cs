using System;
using UnityEngine;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.DataBinding;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Can rename incoming keys and rebroadcast the renamed data to its children. It keeps the
	/// received dictionaries according to cacheStrategy.
	/// </summary>
	public class DataBindingCache : Behavior, IDictionaryDataBindingUpdater
	{
		#region classes
		[Serializable]
		public class KeyMap
		{
			public string originalKeyName;
			
			public string rebroadcastedKeyName;
		}
		#endregion

		public enum CacheStrategy
		{
			// Retain only the most recent data.
			BroadcastMostRecent,
			// Retain the first data that the DataBindingCache received.  Ignore all subsequent data.
			BroadcastFirst,
			// Retain all data in chronological order
			BroadcastAllChronologically,
			// Retain all data in reverse chronological order
			BroadcastAllReverseChronologically
			}
		
		[SerializeField]
		private KeyMap[] keyMapping;
		
		// Whether key mapping is being used.
		protected bool isRemappingKeys
		{
			// With a null or empty mapping, dictionaries are passed through unchanged and are not
			// rebroadcast.
			get { return (null != this.keyMapping) && 0 < this.keyMapping.Length; }
		}
		
		public CacheStrategy cacheStrategy = CacheStrategy.BroadcastMostRecent;
		
		// The container of data this component has been asked to update.
		protected System.Collections.Generic.List<CheckableDictionary>
				cachedDataDictionaries = new System.Collections.Generic.List<CheckableDictionary>();
		
		// True while this component is sending its own remapped data down the hierarchy.
		private bool isBroadcasting;
		
		protected virtual void OnDestroy()
		{
			CasinoUtility.CancelInvokeByRequester(this);
		}
		
		public virtual void UpdateFromDictionary( CheckableDictionary dictionary )
		{
			// Data this component broadcasts itself is meant for the objects beneath it only.
			if( this.isBroadcasting ) { return; }
			
			CheckableDictionary remappedDictionary;
			
			// map the original message data to the key expected by the component(s) beneath this object in the hierarchy.
			if( this.isRemappingKeys)
			{
				System.Collections.Generic.Dictionary<string, object> newDictionary =
					new System.Collections.Generic.Dictionary<string, object>();

				// Only mapped keys are copied, and keys missing from the input are skipped. If two
				// maps share a target name, the later one wins.
				foreach( KeyMap keyPair in this.keyMapping )
				{
					if( false == dictionary.Contains(keyPair.originalKeyName)) { continue; }
					
					object containedObject = dictionary.GetObject(keyPair.originalKeyName);
					newDictionary[keyPair.rebroadcastedKeyName] = containedObject;
				}
				remappedDictionary = new CheckableDictionary( newDictionary );
				
				// Children receive the remapped data on the next frame. OnDestroy cancels any
				// invocation that is still pending.
				CasinoUtility.InvokeOnNextFrame(this, delegate
				{
					this.isBroadcasting = true;
					try
					{
						this.UpdateChildren(remappedDictionary);
					}
					finally
					{
						this.isBroadcasting = false;
					}
				});
			}
			else
			{
				remappedDictionary = dictionary;
			}
			
			// Remapping and rebroadcast still happen when caching is turned off.
			if(false == ShouldContinueCaching()) { return; }
			
			// Handle caching strategy
			switch ( this.cacheStrategy )
			{
			case CacheStrategy.BroadcastMostRecent:
				cachedDataDictionaries.Clear();
				cachedDataDictionaries.Add( remappedDictionary );
				break;
				
			case CacheStrategy.BroadcastFirst:
				// Only the first dictionary is kept. Later ones are ignored while the list holds
				// an entry.
				if ( 0 == this.cachedDataDictionaries.Count )
				{
					cachedDataDictionaries.Add( remappedDictionary );
				}
				break;
				
			case CacheStrategy.BroadcastAllReverseChronologically:
				// The newest dictionary goes at index 0.
				cachedDataDictionaries.Insert( 0, remappedDictionary );
				break;
				
			case CacheStrategy.BroadcastAllChronologically:
				cachedDataDictionaries.Add( remappedDictionary );
				break;
			}
		}
		
		protected void UpdateChildren( CheckableDictionary updateDictionary )
		{
			this.UpdateGameObject( this.gameObject, updateDictionary );
		}
		
		protected void UpdateGameObject( GameObject broadcastRoot, CheckableDictionary updateDictionary)
		{
			if (broadcastRoot != null) {
				// With DontRequireReceiver, objects that have no UpdateFromDictionary method are
				// skipped without an error.
				broadcastRoot.BroadcastMessage ("UpdateFromDictionary", updateDictionary, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Allows inheriting classes to change how the caching behaves at runtime.
		protected virtual bool ShouldContinueCaching() { return true; }
	}
}
