/*
 * Uses reflection to move data between objects, string dictionaries and XML.
 * FromObjectToDictionary flattens an object's public properties into name/string pairs and merges
 * in any property whose value is a string dictionary. FromDictionaryToObject goes the other way:
 * it sets matching Int32 and string properties, ignoring case, and pushes keys that match nothing
 * into the target's first Dictionary-typed property. Serialize builds an XElement named after the
 * runtime type, then hands each public field and property to SerializeSetValue, which calls
 * Serialize again for nested objects. UnmangleGenericName supplies the XML-safe names for generic
 * types, and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using System.ComponentModel;

namespace NorlaZa
{
    /// <summary>
    /// Static helpers with no instance state. FromEnumToString needs the enum member it is given to
    /// carry a DescriptionAttribute, because it reads attrs[0] without checking and an undecorated
    /// member makes that index throw.
    /// </summary>
    public class Converters
    {
        // Get an enum value as string 
        public static string FromEnumToString(object enumValue)
        {
            // Get enum type
            Type en = enumValue.GetType();

            // Get enum field from enum value
            MemberInfo[] memInfo = en.GetMember(enumValue.ToString());

            // Get description cutom attribute object for this enum field 
            object[] attrs = memInfo[0].GetCustomAttributes(
                                typeof(DescriptionAttribute), false);

            // Get description text 
            String str = ((DescriptionAttribute)attrs[0]).Description;

            // Return description
            return str;
        }

        // Create a dictionary of key-values pair for the public properties
        // in the supplied object instance
        public static Dictionary<string, string> FromObjectToDictionary(object obj)
        {
            // Create a key-value pair dictionary
            var result = new Dictionary<string, string>();

            // Loop thru all public instance properties
            foreach (var item in obj.GetType().GetRuntimeProperties())
            {
                // Get property value
                var value = item.GetValue(obj);
                // A null property adds no key at all, so callers see the key as missing rather
                // than empty.
                if (value == null) continue;

                // If special dictionary like property, copy dictionary
                if (value.GetType().Name.StartsWith("Dictionary"))
                {
                    // Any value whose runtime type name starts with "Dictionary" must really be a
                    // Dictionary<string,string>. For example, a Dictionary<string,int> passes the
                    // name test but makes this cast throw InvalidCastException.
                    var _dict = (Dictionary<string, string>)item.GetValue(obj);
                    foreach (var key in _dict.Keys)
                    {
                        // Entries are added under their own keys, not the property's name. Add
                        // throws ArgumentException if a key equals a property name or a key that
                        // was added earlier.
                        result.Add(key, _dict[key]);
                    }
                    // Skipping the ToString step keeps the dictionary's type name out of the
                    // result.
                    continue;
                }

                // Convert value to string
                var strValue = value.ToString();

                // Add property name and string value to the dictionary 
                result.Add(item.Name, strValue);
            }

            // Return dictionary with property name and string value;
            return result;
        }

        // Map a dictionary to the properties in the supplied object
        // Any leftover properties go to supplied error dictionary
        public static object FromDictionaryToObject
            (Dictionary<string, string> dict, object result)
        {
            // Stays null when the target has no Dictionary-typed property or that property holds
            // null; keys that match nothing are then dropped without notice.
            Dictionary<string, string> _dict = null;

            // Get dictionary in the request, if there is one
            foreach (var item in result.GetType().GetRuntimeProperties())
            {
                // If special dictionary like property, copy dictionary
                if (item.PropertyType.Name.StartsWith("Dictionary"))
                {
                    // The first such property in reflection order is used. The property type's
                    // Name is "Dictionary`2", which passes the StartsWith test.
                    _dict = (Dictionary<string, string>)item.GetValue(result);
                    break;
                }
            }


            // Loop thru all incoming keys
            foreach (var _key in dict.Keys)
            {
                // Set only when a property with the same lower-cased name exists and its value was
                // not rejected at the Int32 parse.
                var found = false;
                // Lower case incoming key to use in case-insensitive compare
                var key = _key.ToLower();

                // Save value from incoming key
                var dict_value = dict[_key];

                // Loop thru all public instance properties
                foreach (var item in result.GetType().GetRuntimeProperties())
                {
                    // If case-insensitive key names are the same
                    if (key == item.Name.ToLower())
                    {
                        // Determine data type of the property
                        if (item.PropertyType.Name.ToLower() == "int32")
                        {
                            // Copy incoming value into the property
                            int intValue;
                            // A value that is not a number is left over, as an unknown key is
                            if (!int.TryParse(dict_value, out intValue)) break;
                            // Example: "BaudRate" = "9600" sets baudrate to 9600, while "abc"
                            // breaks out with found still false and becomes a leftover.
                            item.SetValue(result, intValue);
                        }
                        else if (item.PropertyType.Name.ToLower() == "string")
                        {
                            // Copy incoming value into the property
                            item.SetValue(result, dict_value);
                        }
                        // A property that is neither Int32 nor string also counts as found though
                        // nothing is assigned. For example, "ssl" = "true" is used up here but
                        // leaves ssl unchanged.
                        found = true;
                        // If two property names differ only by case, the first in reflection order
                        // takes the value.
                        break;
                    }
                }

                // If incoming key not found, copy it to error response dictionary,
                // if there is one
                if (!found && _dict != null)
                {
                    // The key keeps its original case. The dictionary is the target's own
                    // instance, changed in place, and Add throws if the key is already in it, for
                    // example from an earlier call.
                    _dict.Add(_key, dict_value);
                }
            }

            // Return the object with the properties set from the dictionary
            return result;
        }

        // Convert an object and its properties into an XML element
        public static XElement Serialize(object obj)
        {
            // The runtime type is used, so a derived instance is named after its own class.
            Type type = obj.GetType();
            XElement xElement = null;

            if (type.IsGenericType)
            {
                // Backticks are not allowed in XML names, so List<int> becomes the element name
                // "ListOfInt32".
                xElement = new XElement(UnmangleGenericName(type.Name, type.GenericTypeArguments));
            }
            else
            {
                xElement = new XElement(type.Name);
            }
            // IsClass is true for classes, arrays and delegates, and false for structs and enums.
            if (type.IsClass)
            {
                // type.IsClass == true
                // Type is reference type (class, delegate, array)
                xElement.SetAttributeValue("TypeCategory", "refereceType");
            }
            else
            {
                // type.IsClass == false
                // Type is value type (simple type or struct)
                xElement.SetAttributeValue("TypeCategory", "valueType");
            }

            // Non-generic IEnumerable is looked up by name, and arrays and generic collections
            // implement it. Example: a List<int> holding 1 and 2 gives a root element with
            // Count="2" and two Item children of Type "Int32", and its members are not walked.
            if ((type.GetInterface("IEnumerable") != null) && (!type.Name.Equals("String")))
            {
                SerializeSetValue(xElement, type, obj);
                return xElement;
            }

            // Public instance and static members. Methods, constructors and events are also
            // returned and fall to the default case.
            MemberInfo[] memInfos = type.GetMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            XElement xmlMember = null;

            foreach (MemberInfo memInfo in memInfos)
            {
                switch (memInfo.MemberType)
                {
                    case MemberTypes.Field:
                        // Compiler-generated public fields are left out of the output.
                        if (((FieldInfo)memInfo).GetCustomAttribute(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)) != null)
                        {
                            break;
                        }
                        xmlMember = new XElement(((FieldInfo)memInfo).Name);
                        // An array such as int?[] is not itself generic, so its Name is
                        // "Nullable`1[]". The element type's generic arguments build the name,
                        // giving "NullableOfInt32[]".
                        if (((FieldInfo)memInfo).FieldType.Name.Equals("Nullable`1[]"))
                        {
                            xmlMember.SetAttributeValue("Type", UnmangleGenericName(((FieldInfo)memInfo).FieldType.Name, ((FieldInfo)memInfo).FieldType.GetElementType().GetGenericArguments()) + "[]");
                        }
                        else
                        {
                            if (((FieldInfo)memInfo).FieldType.IsGenericType)
                            {
                                // Example: a Dictionary<string,string> field gets
                                // Type="DictionaryOfStringOfString".
                                xmlMember.SetAttributeValue("Type", UnmangleGenericName(((FieldInfo)memInfo).FieldType.Name, ((FieldInfo)memInfo).FieldType.GenericTypeArguments));
                            }
                            else
                            {
                                xmlMember.SetAttributeValue("Type", ((FieldInfo)memInfo).FieldType.Name);
                            }
                        }

                        // For a static field, FieldInfo.GetValue ignores obj and reads the shared
                        // value.
                        SerializeSetValue(xmlMember, ((FieldInfo)memInfo).FieldType, ((FieldInfo)memInfo).GetValue(obj));
                        xElement.Add(xmlMember);
                        break;
                    // Properties have no compiler-generated filter. GetValue is called with no
                    // index arguments, so the type must not expose public indexers or write-only
                    // properties, since reading those throws.
                    case MemberTypes.Property:
                        xmlMember = new XElement(((PropertyInfo)memInfo).Name);
                        if (((PropertyInfo)memInfo).PropertyType.Name.Equals("Nullable`1[]"))
                        {
                            xmlMember.SetAttributeValue("Type", UnmangleGenericName(((PropertyInfo)memInfo).PropertyType.Name, ((PropertyInfo)memInfo).PropertyType.GetElementType().GetGenericArguments()) + "[]");
                        }
                        else
                        {
                            if (((PropertyInfo)memInfo).PropertyType.IsGenericType)
                            {
                                xmlMember.SetAttributeValue("Type", UnmangleGenericName(((PropertyInfo)memInfo).PropertyType.Name, ((PropertyInfo)memInfo).PropertyType.GenericTypeArguments));
                            }
                            else
                            {
                                xmlMember.SetAttributeValue("Type", ((PropertyInfo)memInfo).PropertyType.Name);
                            }
                        }
                        // Exceptions thrown by a getter pass straight out of Serialize.
                        SerializeSetValue(xmlMember, ((PropertyInfo)memInfo).PropertyType, ((PropertyInfo)memInfo).GetValue(obj));
                        xElement.Add(xmlMember);
                        break;
                    default: break;
                }
            }

            return xElement;
        }

        /// <summary>
        /// Fills one member's element. The declared type decides the format, and the runtime type
        /// is used only when the declared type is object or for items inside a collection.
        /// </summary>
        private static void SerializeSetValue(XElement xElement, Type memberType, object memberValue)
        {
            // Null-safe, so the checks below can test the runtime type without dereferencing null.
            Type memberValueType = memberValue == null ? null : memberValue.GetType();

            // Simple types are primitives, string, decimal, the date and time types, Guid and
            // enums, where an enum is recognised by a base type named Enum. Nullable<T> does not
            // match because its name is "Nullable`1" and is handled at the later branch.
            if (memberType.IsPrimitive || memberType.Name.Equals("String") || memberType.Name.Equals("Decimal") || memberType.Name.Equals("DateTime") || memberType.Name.Equals("DateTimeOffset") || memberType.Name.Equals("TimeSpan") || memberType.Name.Equals("Guid") || memberType.Name.Equals("Enum") || ((memberType.BaseType != null) && (memberType.BaseType.Name.Equals("Enum"))))
            {
                // memberType is a simple type
                if (memberValue == null)
                {
                    // Null is written as an attribute so that it can be told apart from an empty
                    // string, which gives empty element text.
                    xElement.SetAttributeValue("Value", "null");
                }
                else
                {
                    xElement.SetValue(memberValue);
                }
            }
            else if ((memberValueType != null) && (memberType.Name.Equals("Object")) &&
                       (memberValueType.IsPrimitive || memberValueType.Name.Equals("String") ||
                        memberValueType.Name.Equals("Decimal") || memberValueType.Name.Equals("DateTime") ||
                        memberValueType.Name.Equals("DateTimeOffset") || memberValueType.Name.Equals("TimeSpan") ||
                        memberValueType.Name.Equals("Guid") || memberValueType.Name.Equals("Enum") || ((memberValueType.BaseType != null) && (memberValueType.BaseType.Name.Equals("Enum")))))
            {
                // memberType is type object and memberValue is a simple type
                xElement.SetAttributeValue("Type", memberValueType.Name);
                // The declared "Object" Type attribute is overwritten with the runtime name.
                // Example: a field declared object that holds 5 ends with Type="Int32" and text 5.
                xElement.SetValue(memberValue);
            }
            else
            {
                // A boxed non-null Nullable<T> is its underlying value, so it is written as plain
                // text.
                if (memberType.Name.Equals("Nullable`1"))
                {
                    if (memberValue == null)
                    {
                        xElement.SetAttributeValue("Value", "null");
                    }
                    else
                    {
                        xElement.SetValue(memberValue);
                    }
                }
                else if (memberType.Name.Equals("Nullable`1[]"))
                {
                    if (memberValue == null)
                    {
                        xElement.SetAttributeValue("Value", "null");
                    }
                    else
                    {
                        var count = 0;
                        foreach (var item in (System.Collections.IEnumerable)memberValue)
                        {
                            count++;
                            if (item == null)
                            {
                                // Cutting the last two characters turns "Nullable`1[]" into
                                // "Nullable`1", which unmangles to "NullableOfInt32" for int?[].
                                xElement.Add(new XElement("Item", new XAttribute("Type", UnmangleGenericName(memberType.Name.Substring(0, memberType.Name.Length - 2), memberType.GetElementType().GetGenericArguments())), new XAttribute("Value", "null")));
                            }
                            else
                            {
                                xElement.Add(new XElement("Item", new XAttribute("Type", UnmangleGenericName(memberType.Name.Substring(0, memberType.Name.Length - 2), memberType.GetElementType().GetGenericArguments())), item));
                            }
                        }
                        // Set after the loop and includes null items. An empty collection gives
                        // Count="0" and no children.
                        xElement.SetAttributeValue("Count", count.ToString());
                    }
                }
                else if (memberType.GetInterface("IEnumerable") != null) // enumerable
                {
                    if (memberValue == null)
                    {
                        xElement.SetAttributeValue("Value", "null");
                    }
                    else
                    {
                        var count = 0;
                        foreach (var item in (System.Collections.IEnumerable)memberValue)
                        {
                            count++;
                            if (item == null)
                            {
                                // A null item's type comes from the declared type: the array
                                // element type, otherwise the first generic argument, otherwise
                                // Object. Example: a null in a List<string> gives Type="String".
                                xElement.Add(new XElement("Item", new XAttribute("Type", (memberType.GetElementType() ?? (memberType.IsGenericType ? memberType.GenericTypeArguments[0] : typeof(object))).Name), new XAttribute("Value", "null")));
                            }
                            else
                            {
                                // Non-null items use their own runtime type, so a list of object
                                // records each item's real type.
                                var itemType = item.GetType();
                                if (itemType.IsPrimitive || itemType.Name.Equals("String") || itemType.Name.Equals("Decimal") || itemType.Name.Equals("DateTime") || itemType.Name.Equals("DateTimeOffset") || itemType.Name.Equals("TimeSpan") || itemType.Name.Equals("Guid") || itemType.Name.Equals("Enum") || ((itemType.BaseType != null) && (itemType.BaseType.Name.Equals("Enum"))))
                                {
                                    // itemType is a simple type
                                    xElement.Add(new XElement("Item", new XAttribute("Type", itemType.Name), item));
                                }
                                else
                                {
                                    if (itemType.IsGenericType)
                                    {
                                        // Only the child elements of the recursive result are
                                        // copied, and its TypeCategory attribute is dropped.
                                        // Example: a dictionary entry becomes Item
                                        // Type="KeyValuePairOfStringOfString" with Key and Value
                                        // children.
                                        xElement.Add(new XElement("Item", new XAttribute("Type", UnmangleGenericName(itemType.Name, itemType.GenericTypeArguments)), Serialize(item).Elements()));
                                    }
                                    else
                                    {
                                        xElement.Add(new XElement("Item", new XAttribute("Type", itemType.Name), Serialize(item).Elements()));
                                    }
                                }
                            }
                        }
                        xElement.SetAttributeValue("Count", count.ToString());
                    }
                }
                else
                {
                    if (memberValue == null)
                    {
                        xElement.SetAttributeValue("Value", "null");
                    }
                    else
                    {
                        // The nested object's members become children of this member's element.
                        // The object graph must not loop back on itself, because each nested
                        // object starts a fresh Serialize call with no depth limit.
                        xElement.Add(Serialize(memberValue).Elements());
                    }
                }
            }
        } // End SerializeSetValue

        // Unmangle a Generic type name
        private static string UnmangleGenericName(string mangledName, Type[] genericTypeArguments)
        {
            // The name must contain a backtick. Otherwise IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            string unmangledName = mangledName.Substring(0, mangledName.IndexOf("`"));
            foreach (Type t in genericTypeArguments)
            {
                // Example: ("Dictionary`2", [String, Int32]) gives "DictionaryOfStringOfInt32".
                // The short Name of each argument is used.
                unmangledName += "Of" + t.Name;
            }
            return unmangledName;
        } // End UnmangleGenericName
    } // End Converters
}
