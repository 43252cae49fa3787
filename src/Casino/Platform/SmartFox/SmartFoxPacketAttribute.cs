/*
 * Marks classes for the packet collection's reflection scan, once per class, not inherited.
 */
using System;

namespace Wellezo.Casino.Platform.SmartFox
{
	[AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	class SmartFoxPacketAttribute:Attribute
	{
		public SmartFoxPacketAttribute()
		{
		}
	}
}
