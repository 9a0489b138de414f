using System.Collections.Generic;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.LayoutEngine;
using Xunit;

namespace Tests
{
    public class LayoutEngineTests
    {
        private static ConsistentNode CreatePlant()
        {
            ConsistentNode plant = new ConsistentNode("Plant");
            plant.Add(new ConsistentValue("Name", "Line 1"));
            ConsistentNode devices = plant.Add(new ConsistentNode("Devices"));
            ConsistentNode pump = devices.Add(new ConsistentNode("Pump"));
            pump.Add(new ConsistentValue("Speed", 1500.0) { Unit = "rpm", Range = new MinMaxDoubleRange(0, 3000) });
            pump.Add(new ConsistentValue("Mode", "Auto"));
            devices.Add(new ConsistentNode("Valve")).Add(new ConsistentValue("Position", 0.5));
            devices.Add(new ConsistentNode("Fan") { Enabled = false }).Add(new ConsistentValue("Speed", 100.0));
            return plant;
        }

        [Fact]
        public void ApplyLayoutVisitsTheTreeOfTheDataModel()
        {
            List<string> calls = RecordingVisitor.Apply("Layouts/Plant.layout", "Plant", CreatePlant());

            Assert.Equal(new[]
            {
                "+item Line 1",
                "+item Pump", "+category Settings", "Speed=1500", "Mode=Auto", "-category Settings", "-item Pump",
                "+item Valve", "+category Settings", "Position=0.5", "-category Settings", "-item Valve",
                "-item Line 1"
            }, calls);
        }
    }
}
