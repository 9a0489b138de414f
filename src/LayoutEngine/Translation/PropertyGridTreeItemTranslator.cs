/*
 * Default translator plugin for TreeItemDefinition entities, supporting name, description and
 * icon. The item's own resource file is listed before the domain, and the lookup keys are its
 * name, description key or icon key. Untranslated values fall back to the name, empty text or
 * null. Unlike the category translator, it rejects entities of other types with
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.LayoutEngine.Translation
{
    [TranslatorPlugin(typeof(TreeItemDefinition), DefaultPlugin = true)]
    public class PropertyGridTreeItemTranslator : TranslatorPlugin
    {
        public override bool IsPropertySupported(TranslatableProperty property)
        {
            if (property.Equals(TranslatableProperty.Name) ||
                property.Equals(TranslatableProperty.Description) ||
                property.Equals(TranslatableProperty.Icon))
            {
                return true;
            }

            return false;
        }
        
        protected override IList<string> ResolveResourceFilenames(object entity, string domain)
        {
            var treeItemDefinition = entity as TreeItemDefinition;
            // Two entries, the tree item's Resource then the domain; the as-cast gives null for
            // other entity types, so reading Resource would throw.
            return new List<string>(2) { treeItemDefinition.Resource, domain };   // TreeItem*
        }

        protected override Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property)
        {
            var treeItemDefinition = entity as TreeItemDefinition;
            // The as-cast returns null for other entity types, and that null becomes an explicit
            // NotSupportedException naming the entity.
            if (treeItemDefinition == null)
            {
                throw new NotSupportedException("Entity '" + entity + "' is not supported by this TranslatorPlugin");
            }

            // initialise defaults
            var key = string.Empty;
            var dictionary = new Dictionary<object, string>();

            // Each key maps to itself, so an item named "Root" gives {"Root": "Root"}. An empty
            // DescriptionKey or IconKey leaves the dictionary empty.
            switch (property)
            {
                case TranslatableProperty.Name:
                    key = treeItemDefinition.Name;
                    dictionary.Add(treeItemDefinition.Name, key);
                    break;
                case TranslatableProperty.Description:
                    if (!string.IsNullOrEmpty(treeItemDefinition.DescriptionKey))
                    {
                        key = treeItemDefinition.DescriptionKey;
                        dictionary.Add(treeItemDefinition.DescriptionKey, key);
                    }
                    break;
                case TranslatableProperty.Icon:
                    if (!string.IsNullOrEmpty(treeItemDefinition.IconKey))
                    {
                        key = treeItemDefinition.IconKey;
                        dictionary.Add(treeItemDefinition.IconKey, key);
                    }
                    break;
                default:
                    // Any property outside the three supported ones throws a plain Exception here;
                    // IsPropertySupported already reports those properties as unsupported.
                    throw new Exception();
            }

            return dictionary;
        }

        /// <summary>Returns a fallback value in case the property could not be translated
        /// </summary>
        /// <param name="entity">tree item definition</param>
        /// <param name="property">translated property</param>
        /// <param name="value">the fallback value itself</param>
        /// <param name="domain">domain of the entity file</param>
        /// <param name="tc">not used for tree item translation</param>
        protected override object GetDefaultReturnValue(object entity, TranslatableProperty property, object value, string domain, ITranslationContext tc)
        {
            var treeItemDefinition = entity as TreeItemDefinition;
            if (treeItemDefinition == null)
            {
                throw new NotSupportedException("Entity '" + entity + "' is not supported by this TranslatorPlugin");
            }

            // Returns the raw name, empty text or null when no translation exists; other
            // properties use the base default.
            switch (property)
            {
                case TranslatableProperty.Name:
                    return treeItemDefinition.Name;
                case TranslatableProperty.Description:
                    return string.Empty;
                case TranslatableProperty.Icon:
                    return null;
                default:
                    return base.GetDefaultReturnValue(entity, property, value, domain, tc);
            }
        }
    }
}
