/*
 * Turns a verified hardware XML tree into live objects by reflection. ConstructHardwareObjects
 * makes one LogicalMeasHW per top-level element, looking its class up by element name in the
 * supplied type list. PopulateObjectFromXml then matches each child element to a public field or
 * property of the same name and assigns a value converted by GetTypedDataValue. Values with child
 * elements become nested objects, arrays or SerializableDictionary instances, and nested objects
 * are filled by the same routine recursively. Failures go to the shared HadsErrorBuilder as
 * construction reports, and the object or member concerned is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using Agilent.Physics;


// Builds HardwareObjects and there compliment TypedDataFitting member types


namespace HADS
{
    public class LhwoBuilder
    {
        /// <summary>
        /// Candidate types for the current ConstructHardwareObjects call. CreateObject searches
        /// this list, so it must be set before any lookup, and each call replaces it.
        /// </summary>
        private System.Type[] m_hwTypes;

        // initializes the member, which is made static to simplify construction of the 
        // datafitting member objects, since they are spawned recusively to build the member tree
        static Agilent.Physics.HadsErrorBuilder m_ErrorReporter;
        /// <summary>
        /// Every constructor reassigns the static reporter from the singleton Instance, so all
        /// builders share one reporter.
        /// </summary>
        public LhwoBuilder()
        {
            m_ErrorReporter = Agilent.Physics.HadsErrorBuilder.Instance;
        }


        /// <summary>
        /// Returns only the objects that could be created. An element whose type is unknown,
        /// abstract, not derived from LogicalMeasHW or lacking a usable constructor is reported and
        /// left out, so the result can be shorter than the element count.
        /// </summary>
        public LogicalMeasHW[] ConstructHardwareObjects(XmlNode verifiedHw, System.Type[] hwTypes)
        {
            m_hwTypes = hwTypes;
            XDocument hwXml = new XDocument();
            using (System.Xml.XmlWriter writer = hwXml.CreateWriter())
            {
                verifiedHw.WriteTo(writer);
            }

            //build each HardwareObject

            XElement hwXmlRoot = hwXml.Root;
            List<LogicalMeasHW> newHwObjects = new List<LogicalMeasHW>();
            foreach (XElement hw in hwXmlRoot.Elements())
            {
                string hwName = hw.Name.ToString();
                LogicalMeasHW lmhw = (LogicalMeasHW)CreateObject(hwName, false);
                if (lmhw == null)
                {
                    continue;
                }
                this.PopulateObjectFromXml(lmhw, hw, hwName);
                newHwObjects.Add(lmhw);

            } // for one id

            return newHwObjects.ToArray();

        }

        // Construct the new object using the Type creator
        // not allow for instantiating subclasses of non LogicalMeasHW classes
        private object CreateObject(string hwName, bool allowNonLhwoClasses = false)
        {
            // Matches by simple type name only, so two types with the same Name in different
            // namespaces resolve to whichever comes first in m_hwTypes.
            Type creationType =
                        (from entry in m_hwTypes
                         where (entry.Name == hwName)
                         select entry).FirstOrDefault();

            if (creationType == null)
            {
                m_ErrorReporter.insertConstructionReport(
                    Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                    "Unable to create hardware object: " + hwName + " - Can't find type");
                return null;   // don't know this type
            }
            if (creationType.IsAbstract)   // you can't instantiate an abstract type
            {
                m_ErrorReporter.insertConstructionReport(
                    Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                    "Unable to create hardware object: " + hwName + " - Can't instantiate abstract types");
                return null;
            }
            // Top-level hardware must derive from LogicalMeasHW; the type-attribute path in
            // GetTypedDataValue passes true so it can create any concrete class.
            if (!allowNonLhwoClasses)
            {
                if (!creationType.IsSubclassOf(typeof(LogicalMeasHW)))
                {
                    m_ErrorReporter.insertConstructionReport(
                        Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                        "Unable to create hardware object: " + hwName + " - Not subclass of LogicalMeasHW");
                    return null;
                }
            }

            return InstantiateUsingDefConstructor(creationType, hwName);

        }


        private object InstantiateUsingDefConstructor(Type type, string hwName)
        {
            // An empty type array finds only a public parameterless constructor.
            ConstructorInfo constructor = type.GetConstructor(new Type[] { });
            object retObject = null;
            // Value types declare no parameterless constructor, so they reach this branch and
            // Activator.CreateInstance builds their default value. A class without one throws
            // MissingMethodException, which becomes a null result. Exceptions thrown inside a
            // found constructor are not caught.
            if (constructor == null)
            {
                try
                {
                    retObject = Activator.CreateInstance(type); // Create an instance of specified type     
                }
                catch (MissingMethodException)
                {
                    // Such as default constructor
                    m_ErrorReporter.insertConstructionReport(
                        Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                        "Unable to create hardware object: " + hwName + " - No default constructor");
                    return null;
                }
            }
            else
            {
                retObject = constructor.Invoke(new object[] { });
            }
            return retObject;
        }

        // this is the main worker function which is called recursively to assign values to object memers
        // DataFitting objects are spawn and added in this way
        private void PopulateObjectFromXml(object target, XElement memberXml, string hwName)
        {

            // walk through all the child nodes of the LMHO
            //		... names of the xml elements = names of members of the target class ...

            // iterate through the members of the target LMHO to which we are adding children
            Type targetType = target.GetType();

            foreach (XElement entryXml in memberXml.Elements())
            {

                // lookup member in targetObject
                MemberInfo[] objectMembers = targetType.GetMember(entryXml.Name.ToString());
                // An unknown element name ends the whole call: the remaining child elements and
                // all attributes of memberXml are left unset.
                if (objectMembers.Length < 1)
                {
                    // Problem  
                    m_ErrorReporter.insertConstructionReport(
                        Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                        String.Format("Problem building {0} - Can't access member: {1}", hwName, entryXml.Name.ToString()));
                    return;
                }
                // Only the first match is used. When GetMember returns methods for the name, they
                // fall to the default case.
                MemberInfo foundMember = objectMembers[0];

                //set the name of the child object (this could be a LMHO or not)

                bool success = false;
                switch (foundMember.MemberType)
                {
                    case MemberTypes.Field:
                        success = SetFieldValue(target, entryXml, (FieldInfo)foundMember);
                        break;
                    case MemberTypes.Property:
                        success = SetPropValue(target, entryXml, (PropertyInfo)foundMember);
                        break;

                    // success stays false here, so an unsupported member produces this report and
                    // then the generic Error setting report below.
                    default:
                        m_ErrorReporter.insertConstructionReport(
                            Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                            String.Format("Problem building {0} - Not setup to build type of member: {1}",
                            hwName, entryXml.Name.ToString()));
                        break;

                }
                if (success == false)
                {
                    // Problem  
                    m_ErrorReporter.insertConstructionReport(
                        Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                        String.Format("Problem building {0} - Error setting {1}", hwName, entryXml.Name.ToString()));
                }

            }
                        
            // Attributes are matched against public members marked with XmlAttribute, using the
            // explicit AttributeName if given and otherwise the member's own name. The raw
            // attribute string is assigned without conversion. For example, id="7" fills a member
            // marked [XmlAttribute("id")], or an unnamed [XmlAttribute] member called id.
            if (memberXml.HasAttributes)
            {
                foreach (XAttribute attribute in memberXml.Attributes())
                {
                    foreach (MemberInfo member in targetType.GetMembers())
                    {
                        object[] customAttributes = member.GetCustomAttributes(typeof(XmlAttributeAttribute), true);
                        if (customAttributes == null || customAttributes.Length <= 0)
                        {
                            continue; // no custom attributes on this memeber
                        }

                        foreach (XmlAttributeAttribute customAttribute in customAttributes.Cast<XmlAttributeAttribute>())
                        {
                            if (customAttribute.AttributeName == attribute.Name ||
                                (customAttribute.AttributeName == null && member.Name == attribute.Name))
                            {
                                FieldInfo field = member as FieldInfo;
                                PropertyInfo prop = member as PropertyInfo;
                                switch (member.MemberType)
                                {
                                    case MemberTypes.Field:
                                        field.SetValue(target, attribute.Value);
                                        break;
                                    case MemberTypes.Property:
                                        prop.SetValue(target, attribute.Value, null);
                                        break;
                                }
                                // Leaves only the loop over this member's XmlAttribute marks. The
                                // scan continues with the other members, so several members can
                                // take the same attribute.
                                break;
                            }
                        }
                    }
                }
            }            
        }


        private bool SetFieldValue(object hardware, XElement memberXml, System.Reflection.FieldInfo member)
        {
            // A null value counts as failure, so the field keeps its current value and the caller
            // reports an error.
            object memberValue = this.GetTypedDataValue(memberXml, member);
            if (memberValue != null)
            {
                member.SetValue(hardware, memberValue);
                return true;
            }
            return false;
        }

        private bool SetPropValue(object hardware, System.Xml.Linq.XElement memberXml, System.Reflection.PropertyInfo member)
        {
            // Same rule as SetFieldValue: on a null value the property setter is not called.
            object memberValue = GetTypedDataValue(memberXml, member);
            if (memberValue != null)
            {
                member.SetValue(hardware, memberValue, null);
                return true;
            }
            return false;
        }       

        // get a typed value or an object from xml
        private object GetTypedDataValue(XElement memberXml, MemberInfo member, System.Type type = null)
        {
            // get type of member to create
            if (type == null)
            {
                // Only CreateArray passes a type, giving the array's element type in place of the
                // member's own type.
                type = this.GetMemberType(member);
            }          

            // Any child element means a composite value. SerializableDictionary types are read by
            // their own ReadXml, arrays are built item by item, and anything else is constructed
            // and populated recursively.
            if (memberXml.HasElements)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() ==
                    typeof(SerializableDictionary<,>).GetGenericTypeDefinition())
                {
                    return CreateSerializeableDictionaryFromXml(memberXml, member);
                }
                else if (type.IsArray)
                {
                    return CreateArray(memberXml, member);
                }
                else
                {
                    return CreateAndPopulateClass(memberXml, member);
                }
            }

            // Strings take the element text as is, so an empty element yields an empty string, not
            // a failure.
            if (type == typeof(string))
            {
                return memberXml.Value;
            }

            // Simple values go through the type's TypeConverter. For an int member the text 42
            // becomes 42, and an enum accepts a member name. A plain class usually has only the
            // base converter, which does not accept strings, so it falls through to the type
            // attribute.
            TypeConverter conv = TypeDescriptor.GetConverter(type);
            if (conv != null && conv.CanConvertFrom(typeof(string)))
            {
                var result = conv.ConvertFrom(memberXml.Value);
                return result;
            }

            // A childless element can still name a concrete class in a type attribute. The object
            // is created from m_hwTypes by that name but not populated, because the element has no
            // children.
            var attribute = memberXml.Attributes().FirstOrDefault(a => a.Name.LocalName == "type");
            if (attribute != null)
            {
                object result = CreateObject(attribute.Value, true);
                return result;
            }

            m_ErrorReporter.insertConstructionReport(
                Agilent.Physics.ReportEnumType.e_vr_HardwareConstruction,
                String.Format("Problem building - Error setting {0}", member.Name.ToString()));
            return null;
        }

        // creates the a class for the member and populate that class with
        // any sub elements defined in child nodes of the memberXml
        private object CreateAndPopulateClass(XElement memberXml, Type type)
        {
            // The element name, not the hardware name, is passed down, so errors inside nested
            // objects name the nested element.
            String name = memberXml.Name.ToString();
            // A null result from a failed construction is returned without being populated.
            object memberValue = InstantiateUsingDefConstructor(type, name);
            if (memberValue == null)
            {
                return null;
            }

            // if the free node has children (subElements) then recurse
            this.PopulateObjectFromXml(memberValue, memberXml, name);
            return memberValue;
        }

        private object CreateAndPopulateClass(XElement memberXml, MemberInfo member)
        {
            // get type of member to create
            Type type = this.GetMemberType(member);
            return this.CreateAndPopulateClass(memberXml, type);
        }

        private Array CreateArray(XElement memberXml, MemberInfo member)
        {
            // GetElementType gives the item type, for example double for a double[] member.
            System.Type type = this.GetMemberType(member).GetElementType();

            // Every child element becomes one slot, whatever its name. For
            // <Gains><g>1</g><g>2</g></Gains> on an int[] member, the array has length 2 and holds
            // 1 and 2.
            int itemCount = memberXml.Elements().Count();
            Array retArray = Array.CreateInstance(type, itemCount);
            int index = 0;
            foreach (XElement item in memberXml.Elements())
            {
                // Items with children are built directly as the element type. Childless items
                // reuse GetTypedDataValue with the element type overriding the member's array
                // type. A null from a failed item leaves that slot at its default value.
                if (item.HasElements)
                {
                    retArray.SetValue(this.CreateAndPopulateClass(item, type), index++);

                }
                else
                {
                    retArray.SetValue(this.GetTypedDataValue(item, member, type), index++);

                }
            }
            return retArray;
        }
        private object CreateSerializeableDictionaryFromXml(XElement memberXml, MemberInfo member)
        {
            System.Type type = this.GetMemberType(member);
            // The dictionary type needs a constructor that Activator can call and a public ReadXml
            // method that takes a reader. The reader is advanced once so it sits on memberXml's
            // start element before ReadXml runs.
            object dictionary = Activator.CreateInstance(type); // Create an instance of specified type
            var readXml = type.GetMethod("ReadXml");
            using (XmlReader xr = memberXml.CreateReader())     //Create the reader and continue to read until you're at an empty start
            {
                xr.Read();
                readXml.Invoke(dictionary, new object[] { xr });
            }
            return dictionary;
        }

        /// <summary>
        /// Returns null for members that are neither fields nor properties; the callers here pass
        /// only fields and properties.
        /// </summary>
        private System.Type GetMemberType(MemberInfo member)
        {
            System.Type type = null;
            if (member is FieldInfo)
            {
                type = (member as FieldInfo).FieldType;
            }
            else if (member is PropertyInfo)
            {
                type = (member as PropertyInfo).PropertyType;
            }
            return type;
        }

    }

}
