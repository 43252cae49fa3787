using UnityEngine;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Casino.Unity
{
	/// <summary>
	/// Abstract base class which implements the singleton pattern.
	/// This should be used for all new singletons as a pattern for building singletons.
	/// </summary>
	/// 
	/// Derive from this class to create your type of singleton
	/// Example: 
	/// 
	///class MyClassName : ScriptableObjectSingleton&lt;MyClassName&gt;
	///{
	///   public void MyFunction();
	///}
	///
	///This assumes that the name of the asset is of the same type, such as a ScriptableObject named MyClassName.cs on disk
	///
	/// Usage outside the system is then:
	/// 
	/// MyClassName.instance.MyFunction();
	/// 
	public class ScriptableObjectSingleton<T> : ScriptableObject
		where T  : ScriptableObject
	{
		/// <summary>internal reference to the instance </summary>
		private static T internalInstance = null;
		
		/// <summary>Gets the instance.</summary>
		/// <value>The singleton.</value>
		public static T instance 
		{
			// singleton implementation
			get
			{
				// The asset is loaded lazily from Resources and must be named exactly like the
				// type. A failed load leaves the field null, so every later access tries the load
				// again and logs again.
				if (internalInstance == null)
				{
					internalInstance = Resources.Load(typeof(T).Name, typeof(T)) as T;
					
					if(null == internalInstance) 
					{
						Log.instance.Error("ScriptableObjectSingleton.get_instance encounterd null instance, could not load object of type={0} with name={1} from resources",
							typeof(T), typeof(T).Name);
					}
				}
				return internalInstance;
			}
		}

		// <summary>releases the hard ref to the instance and unloads any other unused assets</summary>
		public static void ReleaseInstance()
		{
			// The field is cleared first because UnloadUnusedAssets cannot free the object while
			// this static field still holds it. The next access loads a fresh copy.
			internalInstance = null;
			
			BehaviorSingleton<AssetManager>.instance.UnloadUnusedAssets();
		}
	}
}
