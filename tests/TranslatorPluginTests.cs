/*
 * Applies two layouts to a node tree, recording the tree items and categories each one produces.
 * An en-US translation context then translates the recorded entities. Each entity gets its
 * expected name, an empty description and a null icon.
 */
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Translation;
using Xunit;

namespace Tests
{
    public class TranslatorPluginTests
    {
        [Fact]
        public void PluginsTranslateTreeItemsCategoriesAndCategoryMappings()
        {
            ConsistentNode plant = new ConsistentNode("Plant");
            ConsistentNode valve = plant.Add(new ConsistentNode("Devices")).Add(new ConsistentNode("Valve"));
            valve.Add(new ConsistentValue("Position", 0.5));
            RecordingVisitor mapping = RecordingVisitor.Apply("Layouts/Mapping.layout", "Mapping", plant);
            RecordingVisitor merge = RecordingVisitor.Apply("Layouts/Merge.layout", "Merge", plant);
            ITranslationContext context = TranslatorFactory.CreateTranslationContext("en-US");

            // The entities mix sources: a tree item and a category from the mapping layout, and a
            // category from the merge layout.
            object[] entities = { mapping.TreeItems[0], merge.Categories[0], mapping.Categories[0] };

            Assert.Equal(new[] { "Pump", "General", "Valve" }, entities.Select(entity => context.Translate(entity, TranslatableProperty.Name)));
            Assert.All(entities, entity => Assert.Equal(string.Empty, context.Translate(entity, TranslatableProperty.Description)));
            Assert.All(entities, entity => Assert.Null(context.Translate(entity, TranslatableProperty.Icon)));
        }
    }
}
