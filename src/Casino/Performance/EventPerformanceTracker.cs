/*
 * Measures how long named events take and passes each measurement to registered reporters. A
 * caller pairs TrackEventBegin and TrackEventEnd for the same EventId. The begin stores a UTC
 * start time. The end subtracts that time, adds any offset set through SetEventTimeOffset, and
 * hands the milliseconds to ReportEventPerformance, which calls every non-null reporter in
 * registration order. TrackEventHappened skips the timing and reports a cost the caller already
 * knows. The string overloads build a new EventId from name and blob, so a begin and its end match
 * only when those ids compare equal as dictionary keys.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Wellezo.Casino.Performance
{
	public class EventPerformanceTracker : Singleton<EventPerformanceTracker>, IDisposable
	{
#region VARS
		public const string Channel = "EventPerformanceTracker";
		/// <summary>
		/// Public switch checked at the start of each tracking method; Dispose sets it to false,
		/// and once it is false every tracking call logs and returns false until it is set back to
		/// true.
		/// </summary>
		public bool enabled = true;

		/// <summary>
		/// Start times of events that are currently open, keyed by EventId; an entry exists only
		/// between a successful begin and its matching end.
		/// </summary>
		private Dictionary<EventId, DateTime> eventStartTime;
		/// <summary>
		/// Milliseconds added to the measured duration at TrackEventEnd. Entries are not removed
		/// when an event ends, so an offset applies to every later measurement of the same id until
		/// it is overwritten or the tracker is disposed.
		/// </summary>
		private Dictionary<EventId, long> eventTimeOffset;
		private List<IEventPerformanceReporter> reporters;
#endregion

#region CTOR_DTOR
		public EventPerformanceTracker()
		{
			this.eventStartTime = new Dictionary<EventId, DateTime>();
			this.eventTimeOffset = new Dictionary<EventId, long>();
			this.reporters = new List<IEventPerformanceReporter>();
		}

		~EventPerformanceTracker()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer path only disables the tracker, while an explicit Dispose also warns about
		/// events begun but never ended and empties both maps and the reporter list.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this.enabled = false;

			// If disposing equals true, dispose all owned managed objects.
			if (disposing)
			{
				if (this.eventStartTime.Count > 0)
				{
					Singleton<Log>.instance.Warning("EventPerformanceTracker.Dispose: remaining event count={0} when the instance is being disposed.", this.eventStartTime.Count);
				}

				this.eventStartTime.Clear();
				this.eventTimeOffset.Clear();
				this.reporters.Clear();
			}
		}
#endregion

#region REGISTRATION
		public void AddEventPerformanceReporter(IEventPerformanceReporter reporter)
		{
			if (reporter == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceTracker.AddEventPerformanceReporter: invalid reporter!");
				return;
			}
			// Rejects a reporter that is already registered, so one reporter does not receive the
			// same measurement twice; the check uses the list's equality comparison.
			if (this.reporters.Contains(reporter))
			{
				Singleton<Log>.instance.Warning("EventPerformanceTracker.AddEventPerformanceReporter: trying to add a duplicated reporter! Skipping");
				return;
			}
			this.reporters.Add(reporter);
		}

		public bool RemoveEventPerformanceReporter(IEventPerformanceReporter reporter)
		{
			if (reporter == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceTracker.RemoveEventPerformanceReporter: invalid reporter!");
				return false;
			}
			// Returns false when the reporter was not registered.
			return this.reporters.Remove(reporter);
		}
#endregion

#region EVENT_TRACKING
		public bool TrackEventBegin(string eventName)
		{
			return this.TrackEventBegin(eventName, null);
		}

		public bool TrackEventBegin(string eventName, string eventBlob)
		{
			EventId eventId = new EventId(eventName, eventBlob);
			return this.TrackEventBegin(eventId);
		}

		public bool TrackEventBegin(EventId eventId)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceTracker.Channel, "TrackEventBegin: current instance is disabled.");
				return false;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceTracker.TrackEventBegin: invalid eventId!");
				return false;
			}
			// A second begin for an open event is refused rather than restarting its clock, so the
			// original start time is kept.
			if (this.eventStartTime.ContainsKey(eventId))
			{
				Singleton<Log>.instance.Warning("EventPerformanceTracker.TrackEventBegin: eventId={0} has started already!", eventId);
				return false;
			}

			this.eventStartTime.Add(eventId, DateTime.UtcNow);
			return true;
		}

		public bool SetEventTimeOffset(string eventName, long timeOffsetInMilliseconds)
		{
			return this.SetEventTimeOffset(eventName, null, timeOffsetInMilliseconds);
		}

		public bool SetEventTimeOffset(string eventName, string eventBlob, long timeOffsetInMilliseconds)
		{
			EventId eventId = new EventId(eventName, eventBlob);
			return this.SetEventTimeOffset(eventId, timeOffsetInMilliseconds);
		}

		public bool SetEventTimeOffset(EventId eventId, long timeOffsetInMilliseconds)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceTracker.Channel, "SetEventTimeOffset: current instance is disabled.");
				return false;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceTracker.SetEventTimeOffset: invalid eventId!");
				return false;
			}

			// Setting an offset does not require the event to have begun; it can be set before or
			// during a measurement, and it replaces any earlier value for that id.
			if (this.eventTimeOffset.ContainsKey(eventId))
			{
				Singleton<Log>.instance.Channel(EventPerformanceTracker.Channel, "SetEventTimeOffset: eventId={0} has an existing offset. Overriding!", eventId);
				this.eventTimeOffset[eventId] = timeOffsetInMilliseconds;
				return true;
			}
			else
			{
				this.eventTimeOffset.Add(eventId, timeOffsetInMilliseconds);
			}
			return true;
		}

		public bool TrackEventEnd(string eventName)
		{
			return this.TrackEventEnd(eventName, null);
		}

		public bool TrackEventEnd(string eventName, string eventBlob)
		{
			EventId eventId = new EventId(eventName, eventBlob);
			return this.TrackEventEnd(eventId);
		}

		public bool TrackEventEnd(EventId eventId)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceTracker.Channel, "TrackEventEnd: current instance is disabled.");
				return false;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceTracker.TrackEventEnd: invalid eventId!");
				return false;
			}
			if (!this.eventStartTime.ContainsKey(eventId))
			{
				Singleton<Log>.instance.Warning("EventPerformanceTracker.TrackEventEnd: eventId={0} has not started yet!", eventId);
				return false;
			}

			TimeSpan timeSpan = DateTime.UtcNow.Subtract(this.eventStartTime[eventId]);
			// The start entry is removed before reporting, so the same id can begin again
			// immediately, even from inside a reporter.
			this.eventStartTime.Remove(eventId);

			// The cast truncates fractional milliseconds, and the offset may be negative: a span
			// of 1500.7 ms with an offset of 200 reports 1700, and with an offset of -200 it
			// reports 1300.
			long totalMilliSeconds = (long)timeSpan.TotalMilliseconds;
			if (this.eventTimeOffset.ContainsKey(eventId))
			{
				totalMilliSeconds += this.eventTimeOffset[eventId];
			}
			this.ReportEventPerformance(eventId, totalMilliSeconds);
			return true;
		}

		public bool TrackEventHappened(string eventName, string eventBlob, long timeCostInMilliseconds)
		{
			EventId eventId = new EventId(eventName, eventBlob);
			return this.TrackEventHappened(eventId, timeCostInMilliseconds);
		}

		public bool TrackEventHappened(EventId eventId, long timeCostInMilliseconds)
		{
			if (!this.enabled)
			{
				Singleton<Log>.instance.Channel(EventPerformanceTracker.Channel, "TrackEventHappened: current instance is disabled.");
				return false;
			}
			if (eventId == null)
			{
				Singleton<Log>.instance.Error("EventPerformanceTracker.TrackEventHappened: invalid eventId!");
				return false;
			}

			// No start entry is read or removed, so this can be called for an id that is currently
			// open without affecting its timing.
			this.ReportEventPerformance(eventId, timeCostInMilliseconds);
			return true;
		}
#endregion

#region INTERNAL
		protected void ReportEventPerformance(EventId eventId, long timeCostInMilliseconds)
		{
			Singleton<Log>.instance.Channel(EventPerformanceTracker.Channel, "ReportEventPerformance: eventId={0} timeCostInMilliseconds={1}", eventId, timeCostInMilliseconds);

			// Reporters are called synchronously in the order they were added; when the list is
			// empty the measurement only reaches the log.
			foreach (IEventPerformanceReporter reporter in this.reporters)
			{
				if (reporter != null)
				{
					reporter.ReportEventPerformance(eventId, timeCostInMilliseconds);
				}
			}
		}
#endregion
	}
}
