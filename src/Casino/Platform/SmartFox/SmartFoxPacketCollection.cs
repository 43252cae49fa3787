/*
 * Builds a table that maps each packet action key to its packet class and to a map from members to
 * data paths. The table comes either from reflection or from a caller's JSON blob of the same
 * shape. With reflection, each attributed class is instantiated to read its action key and its
 * members' XPath, SPath or JsonPath attributes, and the result is serialized to JSON. Both routes
 * then load through InitFromJson. A static instance is shared and can be replaced or dropped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Platform.SmartFox
{
    /// <summary>
    /// Implementation of IPacketCollection for SmartFox packets.
    /// Strongly typed search function.
    /// </summary>
    public class SmartFoxPacketCollection : IPacketCollection, ISmartFoxPacketCollection
    {
        private const string PacketNamespace = "Wellezo.Casino.Platform.SmartFox.Packets.Response"; 
        /// <summary>
        /// Shared instance created on first access by the instance property, or replaced by
        /// InitializeFromJson.
        /// </summary>
        private static SmartFoxPacketCollection internalInstance;
        private Dictionary<string, Type> packets;
        private Dictionary<string, Dictionary<MemberInfo, object>> packetFields;

        public SmartFoxPacketCollection()
        {
            // Generate the packets from class implementations.
            //
            string packetJson = GeneratePacketJson();
            InitFromJson( packetJson );
        }

        public SmartFoxPacketCollection(string jsonBlob)
        {
            InitFromJson(jsonBlob);
        }

        public static SmartFoxPacketCollection instance
        {
            get
            {
                // Lazily runs the reflection scan the first time, and again after Release has
                // cleared the instance.
                if(internalInstance == null)
                {
                    internalInstance = new SmartFoxPacketCollection();
                }

                return internalInstance;
            }
        }

        public static void InitializeFromJson(string jsonBlob)
        {
            // Replaces the shared table outright, so later lookups use only the supplied blob.
            internalInstance = new SmartFoxPacketCollection(jsonBlob);
        }

        public static void Release()
        {
            internalInstance = null;
        }

        public ISmartFoxPacket GetPacketByAction(string type)
        {
            // Each call returns a new instance of the mapped class, which needs a parameterless
            // constructor. An unknown action gives null.
            if( packets.ContainsKey(type) )
            {
                Type theType = packets[type];
                ISmartFoxPacket thePacket = (ISmartFoxPacket)Activator.CreateInstance( theType );

                return thePacket;
            }

            return null;
        }

        public Dictionary<MemberInfo, object> GetPacketFieldsByAction(string type)
        {
            if( packetFields.ContainsKey(type) )
            {
                // Returns the stored map itself, so changes made by a caller affect later lookups.
                return packetFields[type];
            }

            return null;
        }

		public void InitFromJson(string jsonBlob)
		{
			// Both maps are recreated first, so loading again replaces the earlier table instead
			// of merging into it.
			packets = new Dictionary<string, Type>();
			packetFields = new Dictionary<string, Dictionary<MemberInfo, object>>();

			// Load packets via the JSON blob.
			//
			DeserializeTypes(jsonBlob);
		}

		//
		// Helper APIs
		//
		private void DeserializeTypes( string json )
		{
			// The blob must be a JSON object keyed by type full name, and each value must hold an
			// "action" string and a "fields" object.
			var d = Json.Deserialize( json ) as Dictionary<string, object>;
			foreach ( var element in d )
			{

				var keyStr = element.Key;
				var item = element.Value as Dictionary<string, object>;
				// Type.GetType with a bare full name resolves only types from the calling assembly
				// or the core library. Other names come back null, are logged and are skipped.
				var type = Type.GetType( keyStr );
				if ( type == null )
				{
					Singleton<Log>.instance.Error("SmartFoxPacketCollection.DeserializeTypes encountered invalid type for packet with name={0}, skipping", keyStr);
					continue;
				}

				var packetActionString = item["action"] as string;
				// Dictionary.Add throws ArgumentException if two packet classes share an action
				// key.
				packets.Add( packetActionString, type );

				var fields = item["fields"] as Dictionary<string, object>;
				var mappedFields = ParsePacketFields( type, fields );
				packetFields.Add( packetActionString, mappedFields );
			}
		}

		private Dictionary<MemberInfo, object> ParsePacketFields(Type aType, Dictionary<string, object> fields)
		{
		    var typeFields = new Dictionary<MemberInfo, object>();
            var typeMembers = aType.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
            foreach( MemberInfo mInfo in typeMembers )
            {
                if( fields.ContainsKey(mInfo.Name) )
                {
                    // unity mono converts int to int64 and we don't want to change it
                    object fieldObject = fields[mInfo.Name];
                    // The JSON parser returns whole numbers as Int64, so they are narrowed back to
                    // int to match SPath indexes. A value outside the int range throws
                    // OverflowException.
                    if( fieldObject is Int64 )
                    {
                        typeFields.Add(mInfo, Convert.ToInt32(fieldObject));
                    }
                    else
                    {
                        typeFields.Add(mInfo, fields[mInfo.Name]);
                    }
                }
            }

            return typeFields;
		}

		//
		// One step further than the original class. This is a helper function for reading in
		// the packet types from the classes... Turn this into a JSON blob that consolidates 
		// all the needed information for mapping data. Useful for implementation and for testing.
		//
		public string GeneratePacketJson()
		{
			// Lets find ourselves some packets here...yah basically reflection/JSON here.
			var packetTypes = Reflection.GetTypesWithAttribute<SmartFoxPacketAttribute>();
			var serializationCollection = new Dictionary<string, object>();

			foreach (var type in packetTypes)
			{
				var singleCollection = GetPacketTypeDictionary( type );
				// Types are keyed by FullName so that Type.GetType can resolve them when the JSON
				// is read back.
				serializationCollection.Add(type.FullName, singleCollection);
			}

			// Turn it into JSON.
			var packetsJson = Json.Serialize(serializationCollection);
			return packetsJson;
		}

		private Dictionary<string, object> GetPacketTypeDictionary(Type theType)
		{
			var typeDict = new Dictionary<string, object>();

			// Find the action key.
			var newPacket = (ISmartFoxPacket)Activator.CreateInstance(theType);
			// The action key is read from a freshly created instance.
			typeDict.Add( "action", newPacket.actionKey );

			// Find all the fields that map.
			var packetFieldInfo = GetPacketFieldInfo( theType );
			typeDict.Add( "fields", packetFieldInfo );

			return typeDict;
		}

		private Dictionary<string, object> GetPacketFieldInfo(Type typeType)
		{
			var fieldToXPathMap = new Dictionary<string, object>();
			
			// This should yield the fields...
			// using BindingFlags.DeclaredOnly messes this up by making types return null.
			var typeItems = typeType.GetMembers( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
			// Members of every visibility are scanned, including inherited public ones. A member
			// name may carry only one path attribute, since a second Add for the same name throws.
			foreach(var item in typeItems)
			{
				var itemProperties = item.GetCustomAttributes(true);
			    foreach(var itemProp in itemProperties)
			    {
					var attribute = itemProp as Attribute;
			        if ( attribute is XPathAttribute )
			        {
						var xpathAttribute = (XPathAttribute)attribute;
						fieldToXPathMap.Add( item.Name, xpathAttribute.GetXPath() );
					}
					else if ( attribute is PacketParsing.SPathAttribute)
					{
						var spathAttribute = (PacketParsing.SPathAttribute)attribute;
						fieldToXPathMap.Add(item.Name, spathAttribute.index);
					}
					else if ( attribute is JsonPathAttribute)
					{
						var jsonAttribute = itemProp as JsonPathAttribute;
						fieldToXPathMap.Add(item.Name, jsonAttribute.Path);
					}
                }
            }

			return fieldToXPathMap;
		}
    }
}
