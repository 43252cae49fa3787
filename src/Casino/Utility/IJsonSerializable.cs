/*
 * Contract for objects that turn themselves into a string-keyed dictionary for JSON.
 */
using System.Collections;
using System.Collections.Generic;

namespace Wellezo.Casino.Utility
{	
	public interface IJsonSerializable
	{
		IDictionary<string, object> ToDictionary();
	}
}
