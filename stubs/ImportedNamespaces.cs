// Stand-in for the namespaces of the CalTest executive, the instrument drivers and their libraries
// (outside code that cannot be had here) that the modules import and take no type from. Each
// holds one internal type so that it exists. The two public types are named by a using directive.

namespace Agilent.Apa.Framework.IOLibrary
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Apa.MfgTools.MfgUtils.Limits
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Apa.Modular
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.CalTestCommon
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.Common.BaseTypes
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.Common.MessageServices
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.Common.Storage
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.Common.TestSetSupport
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.Common.VeriCenter
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.DataObjects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.DeviceIdentities
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.Instruments
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.MBO
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.RootClasses
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.StandardConnections
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.StaticClasses
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.CalTest.ModuleCommon.Units
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Etms.Drivers.Interfaces.Infinicon
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Etms.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Etms.MeasurementDrivers.Commands
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Etms.MeasurementDrivers.MBO.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Etms.MeasurementDrivers.Standalone.EstablishMeasurements
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Etms.MeasurementDrivers.Standalone.TransmitterMeasurements
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMDeveloper.ComponentModel.Air
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMDeveloper.ComponentModel.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMDeveloper.SupportUtilities.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMFramework.Common.SequenceObjects
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMFramework.DsdBuilderFramework
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMFramework.InstrumentIOInterfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMFramework.Measurements.Configurations
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMFramework.MutableConfig
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.TMFramework.StepEngine
{
    internal static class NamespaceMarker
    {
    }
}

namespace Agilent.Apa.OpenAutomation.Modular.Agilent_E9402.Switches
{
    public static class M9046
    {
    }
}

namespace Agilent.Drivers.Sipm.InstrumentIOInterfaces.Agilent_E9393
{
    public class Agilent_E9393SignalGenerator
    {
    }
}
