// Stand-in for the CalTest executive's module attributes, outcome enums and service contracts
// (a host program that cannot be had here): the names the modules use, and no more.
namespace Agilent.CalTest.ModuleCommon
{
    using System;

    public enum OperationTypeEnum
    {
        Adjust,
        Analytical,
        Auxiliary,
        Calibration,
        IndependentUUT,
        ReadSyncCoupledOnline,
        Verification
    }

    public enum OperationRecoverTypeEnum
    {
        None,
        RecoverAndRestart,
        RerunAlgorithm,
        UserConfirm
    }

    public enum CalTestStatusEnum
    {
        Passed,
        Failed,
        HighPass,
        HighFail
    }

    /// <summary>
    /// Marks a class as the algorithm module that the executive runs for an operation number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CalTestAlgorithmAttribute : Attribute
    {
        public CalTestAlgorithmAttribute(int operationNumber, string name,
            OperationTypeEnum operationType = default(OperationTypeEnum),
            OperationRecoverTypeEnum recoverType = default(OperationRecoverTypeEnum))
        {
            OperationNumber = operationNumber;
        }

        public int OperationNumber { get; }
    }
}

namespace Agilent.TMDeveloper.ComponentModel
{
    using System;

    public enum ResourceKind
    {
        DeviceDriver,
        Io,
        Submodule
    }

    public enum PropertyKinds
    {
        Condition,
        Limit,
        StringValue,
        Value
    }

    /// <summary>
    /// Names the instrument or module a field is filled with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResourceAttribute : Attribute
    {
        public ResourceAttribute(ResourceKind kind, string name)
        {
        }
    }

    /// <summary>
    /// Tells what a result value is.
    /// </summary>
    public class PropertyKindAttribute : Attribute
    {
        public PropertyKindAttribute(PropertyKinds kind)
        {
        }
    }

    /// <summary>
    /// The units of a result value.
    /// </summary>
    public class UnitsAttribute : Attribute
    {
        public UnitsAttribute(string units)
        {
            Units = units;
        }

        public string Units { get; }
    }
}

namespace Agilent.CalTest.Common.CommonTypes
{
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMFramework.ComponentModel;

    public enum DiagnosticFlagsEnum
    {
    }

    public interface IConfigurationService
    {
        string WorkingDirectory { get; }
    }

    public interface IStatusService
    {
        void UpdateConditionStatus(TmrMeasurementModule module, string condition, double value, double upperLimit, double lowerLimit, CalTestStatusEnum status);
    }

    public interface ISequenceService
    {
        int PopupDialogBox(string message, string button1, string button2, string button3, string button4, string button5);
    }
}
