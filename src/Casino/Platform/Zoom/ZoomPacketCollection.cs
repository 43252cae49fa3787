using System;
using System.Collections.Generic;
using System.Reflection;
using Wellezo.Casino;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.Zoom
{
    /// <summary>
    /// Maps each action key to a packet type and to the member values read from JSON for that type.
    /// Both tables are keyed by the same action string.
    /// </summary>
    public class ZoomPacketCollection : IPacketCollection
    {
        private const string PacketNamespace = "Wellezo.Casino.Platform.Zoom.Packets.Response";

        private static ZoomPacketCollection internalInstance;

        Dictionary<string, Type> packets;
        Dictionary<string, Dictionary<MemberInfo, object>> packetFields;

        /// <summary>
        /// Reflection output goes through JSON, so both constructors share one path through
        /// InitFromJson.
        /// </summary>
        public ZoomPacketCollection()
        {
            // Initialize from the packet types marked with the packet attribute.
            string jsonBlob = GeneratePacketJson();

            InitFromJson(jsonBlob);
        }

        public ZoomPacketCollection(string jsonBlob)
        {
            // Initialize from the given JSON.
            InitFromJson(jsonBlob);
        }

        /// <summary>
        /// The first access builds from the marked types. InitializeFromJson replaces the instance,
        /// and after Release the next access rebuilds it.
        /// </summary>
        public static ZoomPacketCollection instance
        {
            get
            {
                if (internalInstance == null)
                {
                    internalInstance = new ZoomPacketCollection();
                }
                return internalInstance;
            }
        }

        public static void InitializeFromJson(string jsonBlob)
        {
            internalInstance = new ZoomPacketCollection(jsonBlob);
        }

        public static void Release()
        {
            internalInstance = null;
        }

        /// <summary>
        /// Returns a new instance on each call, or null when the action is unknown.
        /// </summary>
        public IZoomPacket GetPacketByAction(string type)
        {
            if (packets.ContainsKey(type))
            {
                Type packetType = packets[type];
                IZoomPacket returnPacket = (IZoomPacket)Activator.CreateInstance(packetType);
                return returnPacket;
            }

            return null;
        }

        /// <summary>
        /// Returns the stored dictionary itself, so a caller's changes are seen by later lookups
        /// for the same action.
        /// </summary>
        public Dictionary<MemberInfo, object> GetPacketFieldsByAction(string type)
        {
            if (packetFields.ContainsKey(type))
            {
                return packetFields[type];
            }

            return null;
        }

        public void InitFromJson(string jsonBlob)
        {
            // Both tables are recreated, so calling this again drops everything registered
            // earlier.
            packets = new Dictionary<string, Type>();
            packetFields = new Dictionary<string, Dictionary<MemberInfo, object>>();
            DeserializeTypes(jsonBlob);
        }

        private void DeserializeTypes(string json)
        {
            Dictionary<string, object> typeMap = Json.Deserialize(json) as Dictionary<string, object>;

            // for each type in json, register the packet type and its fields
            foreach (KeyValuePair<string, object> kvp in typeMap)
            {
                string name = kvp.Key;
                Dictionary<string, object> fields = kvp.Value as Dictionary<string, object>;

                // get the actual type
                Type thePacketType = Type.GetType(name);

                if (thePacketType == null)
                {
                    Singleton<Log>.instance.Error("ZoomPacketCollection.DeserializeTypes encountered invalid type for packet with name={0}, skipping", new object[] { name });
                    continue;
                }

                // get the Zoom action that corresponds to this packet
                string packetKey = fields["action"] as string;
                // Dictionary.Add throws on a repeated action key, so two packet types sharing one
                // action stop initialization midway. A missing "action" entry throws
                // KeyNotFoundException.
                packets.Add(packetKey, thePacketType);

                // get the fields that correspond to the action packet
                Dictionary<string, object> fieldSource = fields["fields"] as Dictionary<string, object>;
                Dictionary<MemberInfo, object> fieldsAndValues = ParsePacketFields(thePacketType, fieldSource);

                // add the packet fields
                packetFields.Add(packetKey, fieldsAndValues);
            }
        }

        private Dictionary<MemberInfo, object> ParsePacketFields(Type aType, Dictionary<string, object> fields)
        {
            // we're stuffing them in a dictionary for quick look up
            Dictionary<MemberInfo, object> ret = new Dictionary<MemberInfo, object>();

            // get all the members of this type
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MemberInfo[] members = aType.GetMembers(BINDING_FLAGS);

            // go through all the members and check to see if the json says we should set it
            // and then toss into our fields
            foreach (MemberInfo member in members)
            {
                // Only members named in the JSON "fields" object are kept. Names must match
                // case-sensitively.
                if (fields.ContainsKey(member.Name))
                {
                    object item = fields[member.Name];
                    // JSON integers come back as long; narrowing turns 3L into 3. Values outside
                    // the int range make Convert.ToInt32 throw OverflowException.
                    if (item is long)
                    {
                        ret.Add(member, Convert.ToInt32(item));
                    }
                    else
                    {
                        ret.Add(member, item);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Generates the json for the Zoom packets.
        /// </summary>
        public string GeneratePacketJson()
        {
            // get all the types with our attribute
            IEnumerable<Type> typesWithAttribute = Reflection.GetTypesWithAttribute<ZoomPacketAttribute>();

            // create the root object
            var returnObject = new Dictionary<string, object>();

            // Keys are full type names, which DeserializeTypes passes to Type.GetType.
            foreach (Type theType in typesWithAttribute)
            {
                // get the dictionary for this type
                Dictionary<string, object> typeObj = GetPacketTypeDictionary(theType);

                // add it to the type object, keyed by the full type name
                returnObject.Add(theType.FullName, typeObj);
            }

            string retString = Json.Serialize(returnObject);
            return retString;
        }

        /// <summary>
        /// Gets the packet type dictionary.
        /// </summary>
        /// <returns>The packet type dictionary.</returns>
        /// <param name="theType">The type we're examining.</param>
        private Dictionary<string, object> GetPacketTypeDictionary(Type theType)
        {
            Dictionary<string, object> returnObject = new Dictionary<string, object>();

            // create an instance so we can extract the Action that corresponds to the type
            IZoomPacket newObj = (IZoomPacket)Activator.CreateInstance(theType);

            // add the action
            returnObject.Add("action", newObj.actionKey);

            // now the fields
            Dictionary<string, object> fields = GetPacketFieldInfo(theType);
            returnObject.Add("fields", fields);

            return returnObject;
        }

        /// <summary>
        /// Gets the packet field info.
        /// </summary>
        /// <returns>The packet field info.</returns>
        /// <param name="typeType">The objects type.</param>
        private Dictionary<string, object> GetPacketFieldInfo(Type typeType)
        {
            Dictionary<string, object> fieldSet = new Dictionary<string, object>();

            // get all the members of this object
            const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public;
            MemberInfo[] members = typeType.GetMembers(BINDING_FLAGS);

            // we only need the names and the attributes of the fields or properties we're going to set
            foreach (MemberInfo memberObj in members)
            {
                // first pull the custom attributes built into the collection
                object[] theObjs = memberObj.GetCustomAttributes(true);

                // find our SPath
                foreach (object someObj in theObjs)
                {
                    Attribute theAttribute = someObj as Attribute;
                    // GetCustomAttributes(true) also returns inherited attributes. A member
                    // carrying more than one SPathAttribute makes Add throw on the repeated name.
                    if (theAttribute is SPathAttribute)
                    {
                        SPathAttribute attr = (SPathAttribute)theAttribute;
                        fieldSet.Add(memberObj.Name, attr.index);
                    }
                }
            }

            return fieldSet;
        }
    }
}
