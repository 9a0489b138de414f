/*
 * These tests drive SignalChainAutomationAdapter against plugin function blocks, their signal
 * ports and tree items, checking property names, value reads, read-only flags and writes through
 * SetValues. Stored values and the values the adapter shows differ: mode and switch states are
 * numbers in storage and text through the adapter. SetValues returns whether the whole batch was
 * committed. The tests check that a refused batch leaves every value unchanged and records a
 * cancel status.
 */
using System;
using System.Linq;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer.SignalChainAutomation;
using torneTec.HostCoreServer.SystemConfiguration;
using Xunit;

namespace Tests
{
    public class SignalChainAutomationTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so writes made to these fields never
        /// carry over into another test.
        /// </summary>
        private readonly SignalChainAutomationAdapter automation = new SignalChainAutomationAdapter();
        private readonly PluginFunctionBlock supply = FunctionBlocks.Create("Supply", "Voltage Source", "Out", "Sense");

        /// <summary>
        /// Turns a flat name, value, name, value list into pairs: four arguments give index 0
        /// (elements 0 and 1) and index 1 (elements 2 and 3). Integer division drops an odd
        /// trailing element, and a name that is not a string fails the cast.
        /// </summary>
        private static Pair<string, object>[] Values(params object[] namesAndValues)
        {
            return Enumerable.Range(0, namesAndValues.Length / 2)
                .Select(index => new Pair<string, object>((string)namesAndValues[2 * index], namesAndValues[2 * index + 1])).ToArray();
        }

        /// <summary>
        /// The rack's Location property also serves as its "Rack" context, and the unit's Slots
        /// value is reached through the unit's own property node, which is nested under the rack's
        /// properties.
        /// </summary>
        private static PluginTreeItem CreateRack(string location)
        {
            PluginTreeItem rack = new PluginTreeItem("Rack", new LayoutStruct("Layouts/Rack.layout", "Rack"));
            rack.Properties.Add(new ConsistentValue("Location", location));
            rack.Contexts.Add("Rack", rack.Properties);
            TreeItem unit = rack.Add(new TreeItem("Unit 1"));
            rack.Properties.Add(unit.Properties).Add(new ConsistentValue("Slots", 8));
            return rack;
        }

        [Fact]
        public void BlockPropertiesAreReadAndWritten()
        {
            Assert.Equal(new[] { "Voltage", "Mode", "Rating" }, automation.GetPropertyNames(supply));
            Assert.Equal(12.5, automation.GetValue(supply, "Voltage"));
            Assert.Equal("On", automation.GetValue(supply, "Mode"));

            Assert.True(automation.SetValues(supply, Values("Voltage", 24.0, "Mode", "Off")));

            Assert.Equal(24.0, automation.GetValue(supply, "Voltage"));
            Assert.Equal("Off", automation.GetValue(supply, "Mode"));
            // The adapter shows "Off", but the parameter stores 0; the refusal test shows "On" is
            // stored as 1.
            Assert.Equal(0, supply.Parameters.GetValue("Mode").Value);
            Assert.Contains(ConfigurationStatus.isWriteDone, supply.StatusChanges);
        }

        [Fact]
        public void PortPropertiesComeFromTheTreeItemThatPreSelectsThePort()
        {
            PluginSignalPort port = supply.SignalPorts.Cast<PluginSignalPort>().Last();

            Assert.Equal(new[] { "Current" }, automation.GetPropertyNames(port));
            Assert.True(automation.SetValues(port, Values("Current", 1.5)));

            Assert.Equal(1.5, automation.GetValue(port, "Current"));
            // The first port still reads 0.5, so the write reached only the last port.
            Assert.Equal(0.5, automation.GetValue(supply.SignalPorts.First(), "Current"));
        }

        [Fact]
        public void TreeItemPropertiesAreReadAndWritten()
        {
            PluginTreeItem rack = CreateRack("Lab");
            ITreeItem unit = rack.SubTreeItems.Single();

            Assert.Equal(new[] { "Location" }, automation.GetPropertyNames(rack));
            Assert.Equal(new[] { "Slots" }, automation.GetPropertyNames(unit));
            Assert.True(automation.SetValues(unit, Values("Slots", 12)));

            Assert.Equal(12, automation.GetValue(unit, "Slots"));
        }

        [Fact]
        public void ElementsThatDoNotMatchTheirIdentificationHaveNoProperties()
        {
            PluginTreeItem rack = CreateRack("Office");
            PluginFunctionBlock sink = FunctionBlocks.Create("Sink", "Current Sink", "In");

            // The same rack built with "Office" instead of "Lab" exposes neither Location nor the
            // unit's Slots.
            Assert.Empty(automation.GetPropertyNames(sink));
            Assert.Empty(automation.GetPropertyNames(rack));
            Assert.Empty(automation.GetPropertyNames(rack.SubTreeItems.Single()));
        }

        [Fact]
        public void ArraysAreConvertedElementByElement()
        {
            PluginFunctionBlock bank = FunctionBlocks.Create("Bank", "Switch Bank");
            bank.Parameters.Add(new ConsistentValue("States", new[] { 1, 0 }));

            // Each element is converted on its own: stored 1 and 0 read as "Closed" and "Open".
            Assert.Equal(new[] { "Closed", "Open" }, automation.GetValue(bank, "States"));
            Assert.True(automation.SetValues(bank, Values("States", new[] { "Open", "Closed" })));

            Assert.Equal(new[] { 0, 1 }, bank.Parameters.GetValue("States").Value);
            // One unknown element, "Half", refuses the whole array, and the stored 0, 1 stays as
            // it was.
            Assert.False(automation.SetValues(bank, Values("States", new[] { "Closed", "Half" })));
            Assert.Equal(new[] { 0, 1 }, bank.Parameters.GetValue("States").Value);
        }

        [Fact]
        public void ReadOnlyValueIsReadOnlyAndTranslated()
        {
            Assert.True(automation.IsReadOnly(supply, "Rating"));
            Assert.False(automation.IsReadOnly(supply, "Voltage"));
            // The read-only Rating comes back as the string "60".
            Assert.Equal("60", automation.GetValue(supply, "Rating"));
        }

        [Theory]
        [InlineData("Mode", "Maybe")]
        [InlineData("Voltage", 100.0)]
        public void RefusedValueLeavesEveryValueUnchanged(string name, object value)
        {
            // The refused pair comes last, after acceptable Mode and Voltage pairs, so the asserts
            // below show that those earlier pairs are not kept either.
            Assert.False(automation.SetValues(supply, Values("Mode", "Off", "Voltage", 30.0, name, value)));

            Assert.Equal(1, supply.Parameters.GetValue("Mode").Value);
            Assert.Equal(12.5, supply.Parameters.GetValue("Voltage").Value);
            Assert.Contains(ConfigurationStatus.isCancel, supply.StatusChanges);
        }

        [Fact]
        public void InvalidContextRefusesTheCommit()
        {
            ((ConsistentValue)supply.SignalPorts.Cast<PluginSignalPort>().First().Properties.GetValue("Current")).Value = 5.0;

            // Setting the first port's Current to 5.0 invalidates the context, so an otherwise
            // acceptable Voltage write is refused.
            Assert.False(automation.SetValues(supply, Values("Voltage", 30.0)));

            Assert.Equal(12.5, supply.Parameters.GetValue("Voltage").Value);
        }

        [Fact]
        public void TreeItemWithoutRootCommitsAndCancelsNothing()
        {
            TreeItem loose = new TreeItem("Loose");

            // A tree item with no root reports success only for an empty batch; any named value is
            // refused.
            Assert.True(automation.SetValues(loose, Values()));
            Assert.False(automation.SetValues(loose, Values("Slots", 12)));
        }

        [Fact]
        public void NullOrUnsupportedElementIsRefused()
        {
            // A null element throws ArgumentNullException, and an element of an unsupported type,
            // such as a plain string, throws ArgumentException.
            Assert.Throws<ArgumentNullException>(() => automation.GetPropertyNames(null));
            Assert.Throws<ArgumentException>(() => automation.GetValue("Supply", "Voltage"));
        }
    }
}
