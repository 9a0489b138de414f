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
            var treeItemTypeEntry = entity as TreeItemDefinition;
            return new List<string>(2) { treeItemTypeEntry.Resource, domain };   // TreeItem*
        }

        protected override Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property)
        {
            var treeItemTypeEntry = entity as TreeItemDefinition;
            if (treeItemTypeEntry == null)
            {
                throw new NotSupportedException("Entity '" + entity + "' is not supported by this TranslatorPlugin");
            }

            // initialise defaults
            var key = string.Empty;
            var dictionary = new Dictionary<object, string>();

            switch (property)
            {
                case TranslatableProperty.Name:
                    key = treeItemTypeEntry.Name;
                    dictionary.Add(treeItemTypeEntry.Name, key);
                    break;
                case TranslatableProperty.Description:
                    if (!string.IsNullOrEmpty(treeItemTypeEntry.DescriptionKey))
                    {
                        key = treeItemTypeEntry.DescriptionKey;
                        dictionary.Add(treeItemTypeEntry.DescriptionKey, key);
                    }
                    break;
                case TranslatableProperty.Icon:
                    if (!string.IsNullOrEmpty(treeItemTypeEntry.IconKey))
                    {
                        key = treeItemTypeEntry.IconKey;
                        dictionary.Add(treeItemTypeEntry.IconKey, key);
                    }
                    break;
                default:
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
            var treeItemTypeEntry = entity as TreeItemDefinition;
            if (treeItemTypeEntry == null)
            {
                throw new NotSupportedException("Entity '" + entity + "' is not supported by this TranslatorPlugin");
            }

            switch (property)
            {
                case TranslatableProperty.Name:
                    return treeItemTypeEntry.Name;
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
