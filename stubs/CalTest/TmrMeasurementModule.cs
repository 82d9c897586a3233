// Stand-in for the CalTest executive's module base class and its services (a host program that
// cannot be had here). It runs the module lifecycle and hands the module the services that the
// host provides through the component's Site; it does no more than the modules need.
namespace Agilent.TMFramework.ComponentModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Agilent.TMDeveloper.ComponentModel;

    /// <summary>
    /// Outcome of a module run. Pass and Passed, Fail and Failed are the same outcome.
    /// </summary>
    public enum PrimaryOutcome
    {
        Undefined,
        Passed,
        Failed,
        Error,
        Incomplete,
        InconclusiveOnline,
        NoResult,
        ProcessingError,
        Pass = Passed,
        Fail = Failed
    }

    /// <summary>
    /// Hands a module the instruments and modules it runs with, by name.
    /// </summary>
    public interface ISubmoduleService
    {
        object GetSubmodule(TmrMeasurementModule module, string name, Type type, bool required = false);
    }

    /// <summary>
    /// Collects the values of a result and publishes it.
    /// </summary>
    public interface IResultsService
    {
        void Open(TmrMeasurementModule module, string name, string type, object parent);

        void AddValue(TmrMeasurementModule module, string name, object value, params Attribute[] attributes);

        void AddValue(TmrMeasurementModule module, string name, double value, string units);

        void Publish(TmrMeasurementModule module);
    }

    /// <summary>
    /// Lets the operator pause a running module.
    /// </summary>
    public interface IPauseService
    {
        void Check(TmrMeasurementModule module);
    }

    /// <summary>
    /// A measurement module as the executive runs it: Assemble, Setup, Run, Cleanup.
    /// </summary>
    public abstract class TmrMeasurementModule : Component
    {
        private PrimaryOutcome mStatus;
        private int mProgressSteps;
        private int mProgress;

        protected TmrMeasurementModule()
        {
        }

        protected TmrMeasurementModule(IContainer container)
        {
            container?.Add(this);
        }

        public abstract int OperationNumber { get; }

        public PrimaryOutcome Status
        {
            get { return mStatus; }
            set { mStatus = value; }
        }

        /// <summary>
        /// Set by the executive when the operator aborts the run.
        /// </summary>
        public bool AbortRequested { get; set; }

        protected ISubmoduleService SubmoduleService
        {
            get { return (ISubmoduleService)GetService(typeof(ISubmoduleService)); }
        }

        protected IResultsService ResultsService
        {
            get { return (IResultsService)GetService(typeof(IResultsService)); }
        }

        protected IPauseService PauseService
        {
            get { return (IPauseService)GetService(typeof(IPauseService)); }
        }

        public void Assemble()
        {
            UserAssemble();
        }

        public void Setup()
        {
            UserSetup();
        }

        public PrimaryOutcome Run(params object[] vars)
        {
            Status = UserRun(vars);
            return Status;
        }

        public void Cleanup()
        {
            UserCleanup();
        }

        protected virtual void UserAssemble()
        {
        }

        protected virtual void UserSetup()
        {
        }

        protected virtual void UserCleanup()
        {
        }

        public virtual PrimaryOutcome UserRun(object[] vars)
        {
            return Status;
        }

        /// <summary>
        /// Passed, unless a failure was already recorded: a failure stays.
        /// </summary>
        protected void UpdateStatus(bool passed)
        {
            if (!passed)
                Status = PrimaryOutcome.Failed;
            else if (Status != PrimaryOutcome.Failed)
                Status = PrimaryOutcome.Passed;
        }

        protected void SetProgressBarTotalSteps(int steps)
        {
            mProgressSteps = steps;
            mProgress = 0;
        }

        protected void IncrementProgress()
        {
            if (mProgress < mProgressSteps)
                mProgress++;
        }

        protected void UpdateTestResult(string condition, double value, string valueUnits, double uL, double lL)
        {
            ResultsService.Open(this, "TestPoint", "TestPoint", null);
            ResultsService.AddValue(this, "Condition", condition, new PropertyKindAttribute(PropertyKinds.Condition));
            ResultsService.AddValue(this, "Datum", value, new PropertyKindAttribute(PropertyKinds.Value), new UnitsAttribute(valueUnits));
            ResultsService.AddValue(this, "UL", uL, valueUnits);
            ResultsService.AddValue(this, "LL", lL, valueUnits);
            ResultsService.Publish(this);
        }

        protected virtual void UpdateIndexedResult(string arrayName, int calArrayIndex, double value, string valueUnits, double uL, double lL)
        {
            UpdateTestResult(arrayName + "[" + calArrayIndex + "]", value, valueUnits, uL, lL);
        }

        protected virtual void UpdateFrequencyIndexedResult(string arrayName, double frequency_MHz, double value, string valueUnits, double uL, double lL)
        {
            UpdateTestResult(arrayName + ";" + frequency_MHz + "MHz", value, valueUnits, uL, lL);
        }

        protected abstract void WriteCalArray(string calArrayName, List<double> array);

        protected abstract List<double> GetCalArray(string calArrayName);

        protected abstract void SetCalArraySize(string calArrayName, int size);

        protected abstract int GetCalArraySize(string calArrayName);

        protected abstract void PersistCalArrays();

        protected abstract void ApplyCalArrays();
    }
}
