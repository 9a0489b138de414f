/*
 * Default translator plugin for CategoryMapping entities, supporting name, description and icon.
 * It never translates the mapping itself; each request goes to the translation context for the
 * mapping's Reference. Its entity-key lookup returns an empty dictionary because the forwarded
 * call resolves the referenced entity instead.
 */
using System.Collections.Generic;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.LayoutEngine.Translation
{
    [TranslatorPlugin(typeof(CategoryMapping), DefaultPlugin = true)]
    public class PropertyGridCategoryMappingTranslator : TranslatorPlugin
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
        
        public override bool Translate(object entity, TranslatableProperty property, string domain, ITranslationContext tc, out object translation)
        {
            // category mapping always contains a category reference which is translated instead of this entity
            var categoryMapping = (CategoryMapping)entity;
            // The cast throws InvalidCastException for any other entity type; both the success
            // flag and the translation come straight from tc.
            return tc.Translate(categoryMapping.Reference, property, domain, out translation);
        }

        protected override Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property)
        {
            return new Dictionary<object, string>(0);
        }
    }
}
