/*
 * Loads XML files that describe automatable properties per entity type. It answers two questions:
 * which configured entity type matches a given object, and how that type's property values convert
 * between internal and automation form. The first construction runs a static, lock-guarded
 * InitializeLookUp. That step collects every matching file in the application base directory and
 * in a sibling Plugins folder, and parses each into EntityType entries grouped by CLR full type
 * name. GetEntityType then returns the first candidate whose data-model identification conditions
 * hold, checked through the IElementHelper's local and global roots. Each EntityType maps
 * data-model path patterns to AutomatableProperty objects, which apply an optional two-way value
 * conversion to scalars and arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.HostCoreServer.SignalChainAutomation
{
    /// <example>
    /// <AutomationProperties version="1">
    /// <Entity type="torneTec.Automation.Platform.Models.Manager.SignalChain.SignalChainItem">
    ///     <Identification>
    ///         <!-- dataModel identification can be selected like in data access service -->
    ///         <DataModel path=".\\Microscope\\Type" value="FluorescenceMicroscope"/>
    ///     </Identification>
    ///     <!-- all property automation properties -->
    ///     <Property name="Exposure" dataModel="Feature" translate="true">
    ///         <! -- type specific conversion -->
    ///         <TypeConversion from="System.Int32" to="System.String">
    ///             <!-- value specific conversion -->
    ///             <Value from="off" to="Off"/>
    ///             <Value from="High speed" to="HighSpeed"/>
    ///             <Value from="Normal" to="Normal"/>
    ///         </TypeConversion>
    ///     </Property>
    /// </Entity>
    /// 
    /// <Entity type="torneTec.Automation.Platform.Models.Manager.SignalChain.CardItem">                
    ///     <Identification>
    ///         <DataModel path=".\Microscope\SubType" />
    ///     </Identification>
    ///     <Property name="Exposure" dataModel="Feature/Minimum" translate="true">
    ///         <TypeConversion from="System.Double" to="System.Int32">
    ///         </TypeConversion>
    ///     </Property>
    ///     <Property name="Exposure" dataModel="Feature/Maximum" translate="true">
    ///         <TypeConversion from="System.Double" to="System.Int32">
    ///         </TypeConversion>
    ///    </Property>
    ///</Entity>
    ///</AutomationProperties>
    /// </example>
    internal class PropertyIdTranslator
    {
        /// <summary>
        /// Wildcard passed to Directory.GetFiles; any name containing PropertyAutomation and ending
        /// in .xml matches, e.g. SignalChainPropertyAutomation.xml.
        /// </summary>
        private const string PropertiesFileFilter = "*PropertyAutomation*.xml";
        private const string IgnoreListFile = "PropertyAutomationIgnore.xml";

        internal PropertyIdTranslator()
        {
            // All instances share the static lookup, so only the first construction reads files
            // and later ones return at once.
            InitializeLookUp();
        }

        internal EntityType GetEntityType(object entity, IElementHelper helper)
        {
            // Lookup uses the runtime type's full name, so a subclass of a configured type does
            // not match. Several Entity elements with the same type attribute become ordered
            // candidates.
            string entityId = entity.GetType().FullName;
            List<EntityType> candidates;

            if (EntityTypes.TryGetValue(entityId, out candidates))
            {
                foreach (var candidate in candidates)
                {
                    // The first match in parse order wins. A candidate with no identification
                    // entries always matches, so placed earlier it hides more specific candidates
                    // that follow it.
                    if (candidate.IsTypeOf(entity, helper))
                    {
                        return candidate;
                    }
                }
            }

            // Null means no configured entity type fits this object, and callers must check for
            // it.
            return null;
        }

        /// <summary>
        /// Shared by every instance; null until InitializeLookUp fills it, and never rebuilt after
        /// that.
        /// </summary>
        private static Dictionary<string, List<EntityType>> EntityTypes;
        private static Functor<object, object> bd;
        private static void InitializeLookUp()
        {
            // Locking on the type object serialises concurrent first constructions, and the null
            // check inside the lock makes loading happen once.
            lock (typeof(PropertyIdTranslator))
            {

                if (EntityTypes != null)
                {
                    return;
                }

                EntityTypes = new Dictionary<string, List<EntityType>>();

                List<string> files = new List<string>();

                string path = AppDomain.CurrentDomain.BaseDirectory;
                // Only the top level of the directory is searched; files in subfolders are not
                // read.
                files.AddRange(Directory.GetFiles(path, PropertiesFileFilter, SearchOption.TopDirectoryOnly));

                // The Plugins folder is looked for beside the base directory, e.g. a base
                // directory App\bin leads to App\Plugins.
                var parentPath = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
                var pluginPath = Path.Combine(parentPath, "Plugins");
                if (Directory.Exists(pluginPath))
                    files.AddRange(Directory.GetFiles(pluginPath, PropertiesFileFilter, SearchOption.TopDirectoryOnly));

                // Base-directory files are parsed before plugin files, so their entity types come
                // first among candidates with the same type name.
                foreach (var file in files)
                {
                    Parse(file);
                }
            }
        }

        private static void Parse(string file)
        {
            using (var sr = new StreamReader(file))
            {
                var document = XDocument.Load(sr);
                // Only a root element named AutomationProperties is read, and a document with any
                // other root adds nothing.
                var propertiesElement = document.Element(Xml.AutomationProperties.Element);
                if (propertiesElement != null)
                {
                    var entityClassElements = propertiesElement.Elements(Xml.EntityType.Element);
                    foreach (var entityClassElement in entityClassElements)
                    {
                        ParseEntityType(entityClassElement);
                    }
                }
            }

        }

        private static void ParseEntityType(XElement entityTypeElement)
        {
            // The type attribute is required; without it, reading Value throws
            // NullReferenceException.
            var entityTypeString = entityTypeElement.Attribute(Xml.EntityType.Type).Value;
            List<EntityType> typeList;
            if (!EntityTypes.TryGetValue(entityTypeString, out typeList))
            {
                typeList = new List<EntityType>();
                EntityTypes.Add(entityTypeString, typeList);
            }

            // A new EntityType is appended for every element, even when the type name repeats,
            // giving one candidate per identification variant.
            var entityType = new EntityType(entityTypeString);
            typeList.Add(entityType);

            ParseEntityTypeIdentification(entityTypeElement, entityType);
            ParseEntityTypeProperties(entityTypeElement, entityType);
        }

        private static void ParseEntityTypeIdentification(XElement entityTypeElement, EntityType entityType)
        {
            var identificationElement = entityTypeElement.Element(Xml.Identification.Element);
            if (identificationElement != null)
            {

                var childElements = identificationElement.Elements();
                foreach (var child in childElements)
                {
                    // Only DataModel children are understood; any other element under
                    // Identification stops loading with NotImplementedException.
                    switch (child.Name.LocalName)
                    {
                        case Xml.DataModelIdentification.Element:
                            var path = child.Attribute(Xml.DataModelIdentification.Path).Value;
                            // The value attribute is optional; without it, the condition only
                            // requires the path to exist.
                            var value = child.Attribute(Xml.DataModelIdentification.Value) == null ? null : child.Attribute(Xml.DataModelIdentification.Value).Value;
                            entityType.AddDataModelIdentificationProperty(path, value);
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
            }
        }

        private static void ParseEntityTypeProperties(XElement entityTypeElement, EntityType entityType)
        {
            var propertyElements = entityTypeElement.Elements(Xml.Property.Element);
            foreach (var propertyElement in propertyElements)
            {
                // The name and dataModel attributes are required. translate is optional, defaults
                // to false and must parse as a Boolean such as "true".
                var property = new AutomatableProperty(propertyElement.Attribute(Xml.Property.Name).Value,
                        propertyElement.Attribute(Xml.Property.DataModelPath).Value,
                        propertyElement.Attribute(Xml.Property.Translate) == null ? false : bool.Parse(propertyElement.Attribute(Xml.Property.Translate).Value));

                // Properties are keyed by their dataModel pattern, so two Property elements with
                // the same dataModel in one Entity make Dictionary.Add throw ArgumentException.
                entityType.AddProperty(property);
                ParseTypeConversion(propertyElement, property);

            }
        }

        private static void ParseTypeConversion(XElement propertyElement, AutomatableProperty property)
        {
            bool conversionAvailable = false;

            var conversion = new ExtendedDictionaryBiDir<object, object>();
            conversion.DefaultFunction = new torneTec.Common.Foundation.BasicDataStructures.Function.SimpleFunction<object, object>((v) => { return v; });
            var typeConversionElements = propertyElement.Elements(Xml.TypeConversion.Element);
            foreach (var typeConversionElement in typeConversionElements)
            {
                conversionAvailable = true;
                // Type.GetType expects names such as System.Int32; a name it cannot resolve yields
                // null, and Convert.ChangeType below then throws.
                var fromCsType = Type.GetType(typeConversionElement.Attribute(Xml.TypeConversion.From).Value);
                var toCsType = Type.GetType(typeConversionElement.Attribute(Xml.TypeConversion.To).Value);

                var valueElements = typeConversionElement.Elements(Xml.Value.Element);
                foreach (var valueElement in valueElements)
                {
                    // Each from/to string is converted to its declared type before being stored
                    // with Set; e.g. from="5" with System.Int32 becomes the int 5.
                    var fromValue = Convert.ChangeType(valueElement.Attribute(Xml.Value.From).Value, fromCsType);
                    var toValue = Convert.ChangeType(valueElement.Attribute(Xml.Value.To).Value, toCsType);
                    conversion.Set(fromValue, toValue);

                }
            }

            // A TypeConversion element without Value children still gives the property a
            // conversion. With no TypeConversion element at all, the conversion stays null and
            // values pass through unchanged.
            if (conversionAvailable)
            {
                property.SetValueConversion(conversion);
            }
        }
    }

    /// <summary>
    /// One configured Entity element: a CLR type name, the data-model conditions that must hold for
    /// an object, and that entity's automatable properties.
    /// </summary>
    internal class EntityType
    {
        /// <summary>
        /// Paths starting with "." resolve against the helper's local root: ".\" looks inside it
        /// and "..\" inside its parent. Other paths search every global context, with an optional
        /// leading "\\" removed first.
        /// </summary>
        private const string LocalPrefix = ".";
        private const string CurrentPrefix = @".\";
        private const string ParentPrefix = @"..\";
        private const string GlobalPrefix = @"\\";

        private readonly string typeName;
        private readonly List<Pair<string, string>> dataModelIdProperties;
        /// <summary>
        /// Keyed by the dataModel pattern exactly as written in the XML.
        /// </summary>
        private readonly Dictionary<string, AutomatableProperty> properties; // dataModelPath to identifier
        internal EntityType(string typeName)
        {
            this.typeName = typeName;
            this.dataModelIdProperties = new List<Pair<string, string>>();
            this.properties = new Dictionary<string, AutomatableProperty>();
        }

        internal void AddDataModelIdentificationProperty(string path, string value)
        {
            dataModelIdProperties.Add(torneTec.Common.Foundation.FundamentalTypes.Tuple.GetPair<string, string>(path, value));
        }

        internal void AddProperty(AutomatableProperty property)
        {
            properties.Add(property.DataModelPattern, property);
        }

        /// <summary>
        /// The full type name must match exactly, and then every identification condition must
        /// hold; with no conditions, the name alone is enough.
        /// </summary>
        internal bool IsTypeOf(object entity, IElementHelper helper)
        {
            if (entity.GetType().FullName == typeName)
            {
                if (dataModelIdProperties.Count > 0)
                {
                    foreach (var idProperty in dataModelIdProperties)
                    {
                        string name = idProperty.First;
                        string expectedValue = idProperty.Second;

                        // Example: ".\Microscope\Type" with value "FluorescenceMicroscope" becomes
                        // "Microscope\Type". That path is looked up under helper.LocalRoot, and
                        // its Value, passed through Convert.ToString, must equal
                        // "FluorescenceMicroscope" exactly.
                        if (name.StartsWith(LocalPrefix))
                        {
                            // currency context used as reference context
                            if (name.StartsWith(CurrentPrefix))
                            {
                                name = name.Substring(CurrentPrefix.Length, name.Length - CurrentPrefix.Length);
                                IConsistentElement element;
                                if (helper.LocalRoot.TryGetElement(name, out element))
                                {
                                    // An empty or missing expected value makes the element's
                                    // existence enough.
                                    if (!string.IsNullOrEmpty(expectedValue))
                                    {
                                        var val = element as IConsistentValue;
                                        // An element that is not an IConsistentValue fails any
                                        // value check.
                                        if (val == null || Convert.ToString(val.Value) != expectedValue)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else { return false; }

                            }
                            else if (name.StartsWith(ParentPrefix))
                            {
                                name = name.Substring(ParentPrefix.Length, name.Length - ParentPrefix.Length);
                                IConsistentElement element = null;
                                // The parent is cast to IConsistentNode, so a parent of another
                                // type throws InvalidCastException.
                                var parentElementSource = (IConsistentNode)helper.LocalRoot.Parent;
                                // With no parent, the local root itself is compared by name:
                                // "..\Card" passes only if the local root is named Card, and no
                                // value is checked.
                                if (parentElementSource == null)
                                {
                                    if (helper.LocalRoot.Name != name)
                                    {
                                        return false;
                                    }

                                    continue;
                                }
                                else
                                {
                                    if (parentElementSource.TryGetElement(name, out element))
                                    {
                                        if (!string.IsNullOrEmpty(expectedValue))
                                        {
                                            var val = element as IConsistentValue;
                                            if (val == null || Convert.ToString(val.Value) != expectedValue)
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                    else { return false; }
                                }
                            }
                            else // should never occur
                            {
                                // A path that starts with "." but with neither ".\" nor "..\" ends
                                // here.
                                throw new NotImplementedException();
                            }
                        }
                        else
                        {
                            // remove global mark if any
                            if (name.StartsWith(GlobalPrefix))
                            {
                                // e.g. "\\Microscope\Type" becomes "Microscope\Type".
                                name = name.Substring(GlobalPrefix.Length, name.Length - GlobalPrefix.Length);
                            }

                            bool contextMatches = false;

                            // The condition holds if any one global context has the element with
                            // the expected value; the search stops at the first success.
                            foreach (var context in helper.Root.Contexts.Values)
                            {
                                IConsistentElement element;
                                if (context.TryGetElement(name, out element))
                                {
                                    if (!string.IsNullOrEmpty(expectedValue))
                                    {
                                        var val = element as IConsistentValue;
                                        if (val != null && Convert.ToString(val.Value) == expectedValue)
                                        {
                                            contextMatches = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        contextMatches = true;
                                        break;
                                    }
                                }
                            }

                            if (!contextMatches)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Each stored pattern is a regular expression tested with Regex.IsMatch, which matches
        /// anywhere in the path unless anchored, so "Feature" also matches "Feature/Minimum". The
        /// first match in dictionary enumeration order is returned, or null if none matches.
        /// </summary>
        internal AutomatableProperty GetAutomatableProperty(string dataModelPath)
        {
            foreach (var property in properties.Values)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(dataModelPath, property.DataModelPattern))
                {
                    return property;
                }

            }

            return null;
        }
    }

    /// <summary>
    /// Links one data-model pattern to an automation name, a translate flag and an optional two-way
    /// value conversion.
    /// </summary>
    internal class AutomatableProperty
    {
        private readonly string name;
        private readonly string dataModelPattern;
        private readonly bool translate;
        /// <summary>
        /// Null until SetValueConversion is called; while null, values pass through unchanged in
        /// both directions.
        /// </summary>
        private ExtendedDictionaryBiDir<object, object> conversion;

        internal AutomatableProperty(string automationName, string dataModelPattern, bool translate)
        {
            this.dataModelPattern = dataModelPattern;
            name = automationName;
            this.translate = translate;
        }

        internal string Name { get { return name; } }
        internal string DataModelPattern
        {
            get
            {
                return dataModelPattern;
            }
        }

        internal void SetValueConversion(ExtendedDictionaryBiDir<object, object> conversion)
        {
            this.conversion = conversion;
        }

        /// <summary>
        /// Arrays are converted element by element; any other value goes through Apply directly.
        /// </summary>
        internal object GetAutomationValue(object internalValue)
        {
            // type conversion
            if (conversion != null)
            {
                if (IsVector(internalValue))
                {
                    return ConvertVector(internalValue, v => this.conversion.Apply(v));
                }
                else
                {
                    return conversion.Apply(internalValue);
                }
            }

            return internalValue;
        }

        /// <summary>
        /// Reverse may give several internal values for one automation value, and the first is
        /// taken. A null result falls back to the automation value itself, so an unmapped "Off"
        /// comes back as "Off"; array elements follow the same rule.
        /// </summary>
        internal object GetInternalValue(object automationValue)
        {
            object internalValue = null;

            if (conversion != null)
            {
                if (IsVector(automationValue))
                {
                    return ConvertVector(automationValue, v => this.conversion.Reverse(v).FirstOrDefault() ?? v);
                }
                else
                {
                    internalValue = conversion.Reverse(automationValue).FirstOrDefault();
                }
            }

            // fallback no value conversion available
            return internalValue == null ? automationValue : internalValue;
        }

        internal bool TranslateValue { get { return translate; } }

        /// <summary>
        /// Only CLR arrays count as vectors; lists and other collections are converted as single
        /// values.
        /// </summary>
        private bool IsVector(object value)
        {
            return value.GetType().IsArray;
        }

        /// <summary>
        /// The result's element type comes from the first converted value. If a later value does
        /// not fit, the items converted so far move into an object[] and filling continues there;
        /// e.g. int, int, string gives an object[] of three.
        /// </summary>
        private object ConvertVector(object vector, Func<object, object> f_convertValue)
        {
            if (vector.GetType().IsArray)
            {
                var array = (Array)vector;
                Array result = null;
                for (int i = 0; i < array.Length; i++)
                {
                    var value = array.GetValue(i);
                    var convertedValue = f_convertValue(value);

                    if (result == null)
                    {
                        var type = convertedValue.GetType();
                        result = Array.CreateInstance(type, array.Length);
                    }
                    else if (convertedValue != null && !result.GetType().GetElementType().IsInstanceOfType(convertedValue))
                    {
                        // values of different types: keep them side by side
                        var values = new object[array.Length];
                        // Copies the first i converted values before switching arrays; e.g. at i =
                        // 2, elements 0 and 1.
                        Array.Copy(result, values, i);
                        result = values;
                    }
                    result.SetValue(convertedValue, i);
                }
                // A zero-length input never creates a result, so an empty array of the source
                // element type is returned.
                return result ?? Array.CreateInstance(array.GetType().GetElementType(), 0);
            }
            throw new NotImplementedException();
        }
    }
}
