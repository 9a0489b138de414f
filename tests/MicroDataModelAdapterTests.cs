/*
 * Checks that the micro data model adapter turns one function block into a table node named after
 * the block, with the children SignalPorts, FunctionPorts, FunctionParameters and Type in that
 * order.
 */
using System.Linq;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.Data;
using torneTec.HostCoreServer.MicroDataModelAdapter;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using Xunit;

namespace Tests
{
    public class MicroDataModelAdapterTests
    {
        [Fact]
        public void GetStructuredDataGivesTheTableLayoutOfTheBlock()
        {
            PluginFunctionBlock block = FunctionBlocks.Create("Supply", "Voltage Source", "Out", "Sense");
            // A function port with one value, so FunctionPorts has content to compare.
            block.FunctionPorts.Add(new ConsistentNode("Enable")).Add(new ConsistentValue("Active", true));

            Adapter adapter = new Adapter(block);
            NodeElement table = adapter.GetStructuredData();

            Assert.Equal("Supply", table.Name);
            Assert.Equal(new[] { "SignalPorts", "FunctionPorts", "FunctionParameters", "Type" }, table.Select(element => element.Name));
            // Each signal port is expected with a Kind=Signal entry ahead of its Current property.
            Assert.Equal(new[] { "Out(Kind=Signal, Current=0.5)", "Sense(Kind=Signal, Current=0.5)" }, table.GetItem<NodeElement>(0).Select(FunctionBlocks.Describe));
            Assert.Equal(new[] { "Enable(Active=True)" }, table.GetItem<NodeElement>(1).Select(FunctionBlocks.Describe));
            Assert.Equal(new[] { "Voltage=12.5", "Mode=1", "Rating=60" }, table.GetItem<NodeElement>(2).Select(FunctionBlocks.Describe));
            Assert.Equal("Voltage Source", table.GetItem<ValueElement<string>>(3).Value);
            // After one call, the block's status is expected to have moved through Open, Running
            // and Loaded, in that order.
            Assert.Equal(new[] { ConfigurationStatus.Open, ConfigurationStatus.Running, ConfigurationStatus.Loaded }, block.StatusChanges);
            // A second call must describe an equal table.
            Assert.Equal(table.Select(FunctionBlocks.Describe), adapter.GetStructuredData().Select(FunctionBlocks.Describe));
        }

    }
}
