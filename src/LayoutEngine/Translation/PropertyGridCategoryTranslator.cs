/*
 * Default translator plugin for CategoryDefinition entities, handling name, description and icon.
 * It gives the base TranslatorPlugin the category's own resource file followed by the domain, and
 * picks each lookup key from a category field. When lookup fails it falls back to the category
 * name, an empty description or no icon.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.LayoutEngine.Translation
{
    [TranslatorPlugin(typeof(CategoryDefinition), DefaultPlugin = true)]
    public class PropertyGridCategoryTranslator : TranslatorPlugin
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
            var category = entity as CategoryDefinition;
            // The list holds two entries, the category's Resource then the domain; a null Resource
            // is still added as an entry.
            return new List<string>(2) { category.Resource, domain };   // Category
        }

        protected override Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property)
        {
            var category = entity as CategoryDefinition;

            // initialise defaults
            var dictionary = new Dictionary<object, string>();
            var key = string.Empty;

            // Each key maps to itself, e.g. a category named "General" gives {"General":
            // "General"}. Description and icon add an entry only when their key is non-empty, and
            // any other property leaves the dictionary empty.
            switch (property)
            {
                case TranslatableProperty.Name:
                    key = category.Name;
                    // Name is added without a check, so a null Name makes Add throw
                    // ArgumentNullException.
                    dictionary.Add(category.Name, key);
                    break;
                case TranslatableProperty.Description:
                    if (!string.IsNullOrEmpty(category.DescriptionKey))
                    {
                        key = category.DescriptionKey;
                        dictionary.Add(category.DescriptionKey, key);
                    }
                    break;
                case TranslatableProperty.Icon:
                    if (!string.IsNullOrEmpty(category.IconKey))
                    {
                        key = category.IconKey;
                        dictionary.Add(category.IconKey, key);
                    }
                    break;
            }

            return dictionary;
        }

        /// <summary>Returns a fallback value in case the property could not be translated</summary>
        /// <param name="entity">category definition</param>
        /// <param name="property">translated property</param>
        /// <param name="value">the fallback value itself</param>
        /// <param name="domain">domain of the entity file</param>
        /// <param name="tc">not used for category translation</param>
        protected override object GetDefaultReturnValue(object entity, TranslatableProperty property, object value, string domain, ITranslationContext tc)
        {
            var category = entity as CategoryDefinition;

            // An untranslated name still shows the raw category name, a description becomes empty
            // text and an icon null; any other property uses the base default.
            switch (property)
            {
                case TranslatableProperty.Name:
                    return category.Name;
                case TranslatableProperty.Description:
                    return string.Empty;
                case TranslatableProperty.Icon:
                    return null;
            }

            return base.GetDefaultReturnValue(entity, property, value, domain, tc);
        }
    }
}
