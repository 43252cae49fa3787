/*
 * Forwards each performance measurement to ZTrack as a counter entry, optionally enriched with
 * per-event classification fields. Callers attach a payload of phylum, class, family and genus to
 * an EventId before the measurement arrives. ReportEventPerformance runs when the tracker calls
 * this object as a registered reporter. It reads those fields, sends the counter with the event
 * name as kingdom and the event's payload string as milestone, and then discards the stored
 * payload. A payload therefore covers one report only and must be added again before the next
 * measurement of the same id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Performance
{
	public class EventPerformanceZTrackReporter : Singleton<EventPerformanceZTrackReporter>, IDisposable, IEventPerformanceReporter
	{
#region Consts
		public const string Channel = "EventPerformanceZTrackReporter";
		/// <summary>
		/// Keys under which the classification strings are stored in a payload and read back at
		/// report time.
		/// </summary>
		public const string PhylumKey = "phylum";
		public const string ClassKey = "class";
		public const string FamilyKey = "family";
		public const string GenusKey = "genus";
		/// <summary>
		/// Counter name sent with every report.
		/// </summary>
		private const string Counter = "GPI";
		private const string DefaultPhylum = "";
		private const string DefaultClass = "";
		private const string DefaultFamily = "";
		private const string DefaultGenus = "";
#endregion

#region VARS
		public bool enabled = true;
		/// <summary>
		/// Pending classification per event, consumed by the next report for that id and removed
		/// afterwards.
		/// </summary>
		private Dictionary<EventId, CheckableDictionary> eventPayload;
#endregion

#region CTOR_DTOR
		public EventPerformanceZTrackReporter()
		{
			this.eventPayload = new Dictionary<EventId, CheckableDictionary>();
		}

		~EventPerformanceZTrackReporter()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both paths disable the reporter so later calls log and return early; only an explicit
		/// Dispose also drops the stored payloads.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this.enabled = false;

			// If disposing equals true, dispose all owned managed objects.
			if (disposing)
			{
				this.eventPayload.Clear();
			}
		}
#endregion

#region Payload management
		public bool AddZTrackPayloadForEvent(EventId eventId, string phylum)
		{
			return this.AddZTrackPayloadForEvent(eventId, phylum, null);
		}

		public bool AddZTrackPayloadForEvent(EventId eventId, string phylum, string classString)
		{
			return this.AddZTrackPayloadForEvent(eventId, phylum, classString, null);
		}

		public bool AddZTrackPayloadForEvent(EventId eventId, string phylum, string classString, string family)
		{
			return this.AddZTrackPayloadForEvent(eventId, phylum, classString, family, null);
		}

		/// <summary>
		/// All four keys are always written, with null for any level that the shorter overloads
		/// leave out.
		/// </summary>
		public bool AddZTrackPayloadForEvent(EventId eventId, string phylum, string classString, string family, string genus)
		{
			Dictionary<string, object> payloadData = new Dictionary<string, object>();
			payloadData.Add(PhylumKey, phylum);
			payloadData.Add(ClassKey, classString);
			payloadData.Add(FamilyKey, family);
			payloadData.Add(GenusKey, genus);

			return this.AddZTrackPayloadForEvent(eventId, new CheckableDictionary(payloadData));
		}

		private bool AddZTrackPayloadForEvent(EventId eventId, CheckableDictionary ztrackPayload)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceZTrackReporter.Channel, "AddPayloadForEvent: current instance is disabled.");
				return false;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceZTrackReporter.AddPayloadForEvent: invalid eventId!");
				return false;
			}

			// An existing payload is not replaced; remove it first, or use
			// AppendToZTrackPayloadForEvent to change single keys.
			if (this.eventPayload.ContainsKey(eventId))
			{
				Singleton<Log>.instance.Warning("EventPerformanceZTrackReporter.AddPayloadForEvent: eventId={0} has existing payload.", eventId);
				return false;
			}

			this.eventPayload.Add(eventId, ztrackPayload);
			return true;
		}

		/// <summary>
		/// Sets one key in the event's payload, creating a payload that holds just that key if none
		/// exists. Returns true only when an existing payload was extended and false when a new one
		/// was created, so false here does not mean the value was dropped.
		/// </summary>
		public bool AppendToZTrackPayloadForEvent(EventId eventId, string key, object valueToAppend)
		{
			bool returnValue = false;

			Dictionary<string, object> newPayload;
			if (!this.eventPayload.ContainsKey(eventId))
			{
				newPayload = new Dictionary<string, object>();
			}
			else
			{
				newPayload = this.eventPayload[eventId].rawData;
				returnValue = true;
			}
			newPayload[key] = valueToAppend;
			// The stored entry is replaced with a CheckableDictionary rebuilt from the updated
			// data.
			this.eventPayload[eventId] = new CheckableDictionary(newPayload);

			return returnValue;
		}

		public bool RemoveZTrackPayloadForEvent(EventId eventId)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceZTrackReporter.Channel, "RemovePayloadForEvent: current instance is disabled.");
				return false;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceZTrackReporter.RemovePayloadForEvent: invalid eventId!");
				return false;
			}

			if (!this.eventPayload.ContainsKey(eventId))
			{
				Singleton<Log>.instance.Warning("EventPerformanceZTrackReporter.RemovePayloadForEvent: eventId={0} does not have existing payload.", eventId);
				return false;
			}

			this.eventPayload.Remove(eventId);
			return true;
		}
#endregion

#region Reporter implementation
		public void ReportEventPerformance(EventId eventId, long timeCostInMilliseconds)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceZTrackReporter.Channel, "ReportEventPerformance: current instance is disabled.");
				return;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceZTrackReporter.ReportEventPerformance: invalid eventId!");
				return;
			}

			string counter = EventPerformanceZTrackReporter.Counter;
			string value = timeCostInMilliseconds.ToString();
			string kingdom = eventId.eventName;
			// Without a stored payload, the four classification fields are sent as empty strings.
			string phylum = string.Empty;
			string modifier_class = string.Empty;
			string modifier_family = string.Empty;
			string modifier_genus = string.Empty;
			string milestone = eventId.payload;

			if (this.eventPayload.ContainsKey(eventId))
			{
				CheckableDictionary payload = this.eventPayload[eventId];
				// A null entry is dropped, and the report still goes out with empty classification
				// fields.
				if (payload == null)
				{
					Singleton<Log>.instance.Channel(EventPerformanceZTrackReporter.Channel, "OnEventPerformanceMeasured: invalid payload for eventId={0}. Removing.", eventId);
					this.eventPayload.Remove(eventId);
				}
				else
				{
					// Keys missing from the payload fall back to an empty string.
					phylum = payload.GetString(EventPerformanceZTrackReporter.PhylumKey, string.Empty);
					modifier_class = payload.GetString(EventPerformanceZTrackReporter.ClassKey, string.Empty);
					modifier_family = payload.GetString(EventPerformanceZTrackReporter.FamilyKey, string.Empty);
					modifier_genus = payload.GetString(EventPerformanceZTrackReporter.GenusKey, string.Empty);
				}
			}

			Singleton<Log>.instance.Channel(EventPerformanceZTrackReporter.Channel, "Reporting stats for counter={0}, value={1}, kingdom={2}, phylum={3}, class={4}, family={5}, genus={6}, milestone={7}", counter, value, kingdom, phylum, modifier_class, modifier_family, modifier_genus, milestone);
			// The counter is sent whether or not a payload was registered, so each enabled report
			// with a valid id produces one entry.
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(counter, value, kingdom, phylum, modifier_class, modifier_family, modifier_genus, milestone, null);

			// keeping the dictionary clean when reporter is not being removed
			this.eventPayload.Remove(eventId);
		}
#endregion
	}
}
