/*
 * Checks the layout engine by applying layout files to one small plant data model and comparing
 * what the recording visitor saw. CreatePlant builds the model, Apply hands it to RecordingVisitor
 * under its own name 'Plant', and each test picks a layout file and a tree name. The tests then
 * compare the ordered call strings ('+item', '+category', 'Name=Value' and the closing '-'
 * entries), inspect the recorded definitions, or match the message of the exception a broken
 * layout throws.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.LayoutEngine;
using Xunit;

namespace Tests
{
    public class LayoutEngineTests
    {
        /// <summary>
        /// Model: a Name value and a Devices node holding Pump (Speed, Mode and a Motor node with
        /// Power), Valve (Position, Steps), a Fan node, and the values Count and Limit.
        /// </summary>
        private static ConsistentNode CreatePlant()
        {
            ConsistentNode plant = new ConsistentNode("Plant");
            plant.Add(new ConsistentValue("Name", "Line 1"));
            ConsistentNode devices = plant.Add(new ConsistentNode("Devices"));
            ConsistentNode pump = devices.Add(new ConsistentNode("Pump"));
            pump.Add(new ConsistentValue("Speed", 1500.0) { Unit = "rpm", Range = new MinMaxDoubleRange(0, 3000) });
            pump.Add(new ConsistentValue("Mode", "Auto"));
            pump.Add(new ConsistentNode("Motor")).Add(new ConsistentValue("Power", 2.2));
            ConsistentNode valve = devices.Add(new ConsistentNode("Valve"));
            valve.Add(new ConsistentValue("Position", 0.5));
            valve.Add(new ConsistentValue("Steps", 4) { Range = new MinMaxRange<int>(1, 8) });
            // Fan is disabled; the wildcard cases expect no item for it although it is a node
            // under Devices.
            devices.Add(new ConsistentNode("Fan") { Enabled = false }).Add(new ConsistentValue("Speed", 100.0));
            devices.Add(new ConsistentValue("Count", 2));
            // Limit is disabled, so ValuesOnly expects only Count among the values under Devices.
            devices.Add(new ConsistentValue("Limit", 9) { Enabled = false });
            return plant;
        }

        /// <summary>
        /// Each call builds a fresh plant and visitor, so no test sees another's working copies or
        /// recorded calls.
        /// </summary>
        private static RecordingVisitor Apply(string layoutFile, string treeName)
        {
            return RecordingVisitor.Apply(layoutFile, treeName, CreatePlant());
        }

        /// <summary>
        /// Upper-cases with the invariant culture and appends '!', so 'Auto' gives 'AUTO!', the
        /// text the Modifier test expects at the start of its first label.
        /// </summary>
        public static string Shout(string value)
        {
            return value.ToUpperInvariant() + "!";
        }

        [Fact]
        public void ApplyLayoutVisitsTheTreeOfTheDataModel()
        {
            // Expected: the root item labelled by the plant's Name, then Pump and Valve items,
            // each holding a Settings category with its direct values; Motor's Power and the Fan
            // node never appear.
            List<string> calls = Apply("Layouts/Plant.layout", "Plant").Calls;

            Assert.Equal(new[]
            {
                "+item Line 1",
                "+item Pump", "+category Settings", "Speed=1500", "Mode=Auto", "-category Settings", "-item Pump",
                "+item Valve", "+category Settings", "Position=0.5", "Steps=4", "-category Settings", "-item Valve",
                "-item Line 1"
            }, calls);
        }

        [Theory]
        [InlineData("Layouts/Plant")]
        [InlineData("embedded://tests:Plant.layout")]
        public void LayoutIsFoundWithoutItsSuffixAndAsEmbeddedResource(string layoutFile)
        {
            // The path without '.layout' and the embedded resource name must both yield exactly
            // the calls of the plain file path.
            Assert.Equal(Apply("Layouts/Plant.layout", "Plant").Calls, Apply(layoutFile, "Plant").Calls);
        }

        [Fact]
        public void TreeTypeRefsAndVirtualRootsResolveTheReferencedTrees()
        {
            RecordingVisitor visitor = Apply("Layouts/Trees.layout", "Alias");

            // The virtual root has an empty label, recorded as '+item ' with a trailing space, and
            // each device item nests an empty Detail item before its Settings category.
            Assert.Equal(new[]
            {
                "+item ",
                "+item Pump", "+item Detail", "-item Detail",
                "+category Settings", "Speed=1500", "Mode=Auto", "-category Settings", "-item Pump",
                "+item Valve", "+item Detail", "-item Detail",
                "+category Settings", "Position=0.5", "Steps=4", "-category Settings", "-item Valve",
                "-item "
            }, visitor.Calls);
            // The first recorded item is the root; the other four (Pump, Detail, Valve, Detail)
            // are all expected to be expanded.
            Assert.True(visitor.TreeItems[0].Virtual);
            Assert.Equal(new[] { true, true, true, true }, visitor.TreeItems.Skip(1).Select(item => item.Expand));
        }

        [Theory]
        [InlineData("NodesOnly", new[] { "Pump", "Valve" })]
        [InlineData("ValuesOnly", new[] { "Count" })]
        [InlineData("All", new[] { "Pump", "Valve", "Count" })]
        [InlineData("Prefixed", new[] { "Pump" })]
        [InlineData("Nested", new[] { "Pump.Speed", "Pump.Mode", "Valve.Position", "Valve.Steps" })]
        public void WildcardGivesOneItemPerEnabledMatchingElement(string treeName, string[] items)
        {
            List<string> calls = Apply("Layouts/Wildcards.layout", treeName).Calls;

            // Each expected name becomes an open and a close call with nothing between, e.g.
            // Prefixed gives exactly '+item Pump', '-item Pump', and Nested gives dotted names
            // such as 'Pump.Speed'.
            Assert.Equal(items.SelectMany(item => new[] { "+item " + item, "-item " + item }), calls);
        }

        [Fact]
        public void DataModelValueGettersAndSimpleValuesResolveInLabels()
        {
            List<string> calls = Apply("Layouts/Getters.layout", "Getters").Calls;

            // One label joins many getters with '|'; among its fields are Speed's 1500, the valve
            // position 0.5, both ranges as min..max, the unit rpm, '1500 rpm' with the unit, and a
            // trailing empty field.
            Assert.Equal("+item Speed|Speed|1500|0.5|0..3000|1..8|rpm|5|1|1500 rpm|", calls[0]);
        }

        [Fact]
        public void CustomStringModifierAppliesTheNamedStaticMethod()
        {
            List<string> calls = Apply("Layouts/Getters.layout", "Modifier").Calls;

            Assert.Equal("+item AUTO! Auto", calls[0]);
        }

        [Fact]
        public void CategoriesMergeAsTheirMergeModeAllows()
        {
            RecordingVisitor visitor = Apply("Layouts/Merge.layout", "Merge");

            // A second General category opens inside the first, Extra follows, and the outer
            // General closes last, after Extra.
            Assert.Equal(new[]
            {
                "+item Pump", "+category General", "Speed=1500",
                "+category General", "Mode=Auto", "-category General",
                "+category Extra", "Position=0.5", "Steps=4", "-category Extra",
                "-category General", "-item Pump"
            }, visitor.Calls);
            // The three recorded categories are expected expanded, not expanded and expanded, in
            // visiting order.
            Assert.Equal(new[] { true, false, true }, visitor.Categories.Select(category => category.Expand));
        }

        [Fact]
        public void DataModelMappingShowsNodesAsCategoriesWithOrWithoutTheirRoot()
        {
            List<string> calls = Apply("Layouts/Mapping.layout", "Mapping").Calls;

            // Pump's direct values stay at item level, while its Motor node and the Valve node
            // each become a category; Valve, a sibling in the model, still shows inside Pump's
            // item.
            Assert.Equal(new[]
            {
                "+item Pump", "Speed=1500", "Mode=Auto", "+category Motor", "Power=2.2", "-category Motor",
                "+category Valve", "Position=0.5", "Steps=4", "-category Valve", "-item Pump"
            }, calls);
        }

        [Fact]
        public void PropertiesAndTreeItemsCarryTheSettingsOfTheLayout()
        {
            RecordingVisitor visitor = Apply("Layouts/Plant.layout", "Plant");

            // Properties[0] is Pump's Speed, the first property the Plant layout visits.
            IPropertyDefintion speed = visitor.Properties[0];
            Assert.Equal(DisplayValueUpdateType.Monitoring, speed.UpdateType);
            // StepSize is compared as the string '10', not a number.
            Assert.Equal("10", Assert.IsType<RangeControl>(speed.InPlaceControl).StepSize);
            Assert.Equal("help.Speed", speed.HelpId);
            // The root item has no pre-selection id; the Pump and Valve items use their own names.
            Assert.Equal(new[] { null, "Pump", "Valve" }, visitor.TreeItems.Select(item => item.PreSelectionId));
        }

        [Theory]
        [InlineData("Layouts/Missing.layout", "Plant", "Unable to load layout: Layouts/Missing.layout")]
        [InlineData("Layouts/Errors.layout", "Unknown", "Root tree type mapping not found!")]
        [InlineData("Layouts/Errors.layout", "NoTreeType", "Root tree type not found!")]
        [InlineData("Layouts/Errors.layout", "UndefinedVariable", "Undefined layout variable: missing")]
        [InlineData("Layouts/Errors.layout", "NoItemMapping", "Item type mapping for tree item type not found!")]
        [InlineData("Layouts/Errors.layout", "NoGrid", "Referenced Property Grid Type not found!")]
        [InlineData("Layouts/Errors.layout", "NoTreeRef", "Referenced tree type not found!")]
        [InlineData("Layouts/Errors.layout", "NoRefMapping", "Tree mapping for tree type not found!")]
        public void InvalidLayoutIsRefused(string layoutFile, string treeName, string message)
        {
            // Each case must throw InvalidLayoutException with exactly the given message, so
            // rewording a message breaks its case.
            InvalidLayoutException exception = Assert.Throws<InvalidLayoutException>(() => Apply(layoutFile, treeName));

            Assert.Equal(message, exception.Message);
        }
    }
}
