/*
 * Pairs an event name with an optional payload to form a key for timing lookups. Null or empty
 * parts are stored as empty strings, so Equals and GetHashCode never meet null. Two ids are equal
 * only when both parts match exactly.
 */
using System;

namespace Wellezo.Casino.Performance
{
	//
	// Used as a key to track timing info
	//
	public class EventId
	{
		
		public String eventName{ get; private set; }
		
		public String payload{ get; private set; }
		
		public EventId(String name) : this(name, null)
		{
			
		}

		public EventId(String name, String additional)
		{
			
			// Normalizing here is what lets Equals call eventName.Equals without a null check.
			if( String.IsNullOrEmpty( name) )
			{
				name = String.Empty;
			}

            if (String.IsNullOrEmpty(additional))
            {
                additional = String.Empty;
            }

            this.eventName = name;
			this.payload = additional;
			
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			EventId id = obj as EventId;

			if (id == null)
			{
				return false;
			}

			return eventName.Equals(id.eventName) && payload.Equals(id.payload);

		}

		public override int GetHashCode()
		{
			// Different pairs can produce the same string, such as ("a:b", "") and ("a", "b:").
			// They share a hash code but Equals still tells them apart.
			var comboString = String.Format("{0}:{1}", eventName, payload);

			return comboString.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("[EventId: eventName={0}, payload={1}]", eventName, payload);
		}

	}
}
