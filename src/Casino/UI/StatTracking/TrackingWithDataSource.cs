/*
 * Sends one counter event to the ZTrackPhpWrapper singleton, with the fields built from literal
 * text or looked up from a DataSourceProvider. The trackMode field decides which entry point
 * sends: enable, start, click or a custom call. The other entry points do nothing. Each of the
 * eight items is turned into a string and passed in a fixed order. Awake has to find a provider
 * first, because lookups from the data source use it.
 */
using UnityEngine;

using System;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.UI.StatTracking
{
    /// <summary>
    /// Provides values for the properties of a DataSourceTracker
    /// </summary>
    public abstract class DataSourceProvider : Behavior
    {
        /// <summary>
        /// This receives the item's value text as the property name when getFromDataSource is set.
        /// </summary>
        public abstract string GetValueAsString(string propertyName);
    }

	/// <summary>
	/// Component that provides stat tracking functionality with the ability to
	/// get tracking properties from a DataSourceProvider
	/// </summary>
	[RequireComponent(typeof(DataSourceProvider))]
	public class TrackingWithDataSource : Behavior
	{
		public enum TrackMode
		{
			OnEnable,
			OnClick,
			OnStart,
			OnCustomTrigger
		}

		[Serializable]
		public class StatTrackItem
		{
			public string value;
			/// <summary>
			/// When true, value is used as a property name to look up instead of being sent as it
			/// is.
			/// </summary>
			public bool getFromDataSource;
			public DataSourceProvider dataSourceOverride;
		}

		public TrackMode trackMode;
		// Used for the getFromDataSource flag in parameters
		public DataSourceProvider dataSource;
		public StatTrackItem counter;
		public StatTrackItem value;
		public StatTrackItem kingdom;
		public StatTrackItem phylum;
		public StatTrackItem classValue;
		public StatTrackItem family;
		public StatTrackItem genus;
		public StatTrackItem milestone;
		/// <summary>
		/// Values above 1 send a sampled counter with this denominator, and 0 or 1 send a plain
		/// counter. For example, 10 goes through AppendCounterSample and 1 goes through
		/// AppendCounter.
		/// </summary>
		public int sampleDenominator = 0;

		private void Awake()
		{
			// A provider assigned in the inspector wins; otherwise the one on this object is used,
			// which RequireComponent demands.
			if (dataSource == null)
				dataSource = GetComponent<DataSourceProvider>();

			AssertTrue(dataSource != null, "Data source must be set for TrackingWithDataSource!");
		}
		
		private void OnEnable()
		{
			if (trackMode == TrackMode.OnEnable)
				SendTrackCall();
		}
		
		private void Start()
		{
			if (trackMode == TrackMode.OnStart)
				SendTrackCall();
		}

		private void OnClick()
		{
			if (trackMode == TrackMode.OnClick)
				SendTrackCall();
		}

		/// <summary>
		/// This is public so that other code or UI events can fire the send.
		/// </summary>
		public void CustomTrigger()
		{
			if (trackMode == TrackMode.OnCustomTrigger)
				SendTrackCall();
		}
		
		private void SendTrackCall()
		{
			if (this.sampleDenominator > 1)
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounterSample(
							this.GetStatTrackItemValue(this.counter),
							this.GetStatTrackItemValue(this.value),
							this.GetStatTrackItemValue(this.kingdom),
							this.GetStatTrackItemValue(this.phylum),
							this.GetStatTrackItemValue(this.classValue),
							this.GetStatTrackItemValue(this.family),
							this.GetStatTrackItemValue(this.genus),
							this.GetStatTrackItemValue(this.milestone),
							ZTrackPhpWrapper.DefaultTimestamp,
							this.sampleDenominator);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
					this.GetStatTrackItemValue(counter),
					this.GetStatTrackItemValue(value),
					this.GetStatTrackItemValue(kingdom),
	                this.GetStatTrackItemValue(phylum),
					this.GetStatTrackItemValue(classValue),
					this.GetStatTrackItemValue(family),
					this.GetStatTrackItemValue(genus),
					this.GetStatTrackItemValue(milestone));
			}
		}
		
		string GetStatTrackItemValue(StatTrackItem item)
		{
			string res;
			// A null item logs an error and gives an empty string, so the send still goes ahead.
			if (item == null)
			{
				Singleton<Log>.instance.Error("TrackingWithDataSource trying to get the stat track item value of a null item");
				res = string.Empty;
			}
			else if (!item.getFromDataSource)
			{
				res = item.value;
			}
			else if (item.dataSourceOverride == null)
			{
				// This falls back to the shared dataSource that Awake set up.
				res = this.dataSource.GetValueAsString(item.value);
			}
			else
			{
				res = item.dataSourceOverride.GetValueAsString(item.value);
			}
			return res;
		}
	}
}
