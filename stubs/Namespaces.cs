// Stand-in for the host server: namespaces of the host that src/ imports but takes no type from.
namespace torneTec.Hcs.DataAccessService
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.UI_Contracts
{
    internal class Namespace
    {
    }
}

namespace torneTec.Common.Collections
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.ComponentModel
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.DataAccess.DeviceTopology.Contract
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.DataAccess.ModelTopology.Contract
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.DataModel.PropertyAccess
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.DataModel.SystemConfiguration
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.DeviceTopology.SlaveObjects
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.HardwareTopology
{
    internal class Namespace
    {
    }
}

namespace torneTec.HostCoreServer.IOFunctionLibrary.IOFunctionManagement.PluginIOFcnLib
{
    internal class Namespace
    {
    }
}
