// Stand-in for the services the CalTest executive hands a module (a host program that cannot be
// had here): its working directory, its submodules by name, and the console, where it prints
// every result and status that the module reports.
namespace Agilent.TMFramework.ComponentModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Agilent.CalTest.Common.CommonTypes;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.TMDeveloper.ComponentModel;

    /// <summary>
    /// The site of one module: it answers the module's GetService calls.
    /// </summary>
    public class ExecutiveServices : ISite, IConfigurationService, ISubmoduleService, IResultsService, IStatusService, IPauseService
    {
        private readonly IDictionary<string, object> mSubmodules;
        private readonly List<string> mResultValues = new List<string>();
        private int mOpenResults;

        public ExecutiveServices(IComponent module, string workingDirectory, IDictionary<string, object> submodules)
        {
            Component = module;
            WorkingDirectory = workingDirectory;
            mSubmodules = submodules;
        }

        public IComponent Component { get; }

        public IContainer Container
        {
            get { return null; }
        }

        public bool DesignMode
        {
            get { return false; }
        }

        public string Name { get; set; }

        public string WorkingDirectory { get; }

        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public object GetSubmodule(TmrMeasurementModule module, string name, Type type, bool required = false)
        {
            object submodule;
            if (mSubmodules.TryGetValue(name, out submodule) && type.IsInstanceOfType(submodule))
                return submodule;
            if (required)
                throw new InvalidOperationException("No submodule \"" + name + "\" of type " + type.Name);
            return null;
        }

        public void Open(TmrMeasurementModule module, string name, string type, object parent)
        {
            mOpenResults++;
        }

        public void AddValue(TmrMeasurementModule module, string name, object value, params Attribute[] attributes)
        {
            UnitsAttribute units = attributes.OfType<UnitsAttribute>().FirstOrDefault();
            mResultValues.Add(name + "=" + value + (units == null ? "" : " " + units.Units));
        }

        public void AddValue(TmrMeasurementModule module, string name, double value, string units)
        {
            AddValue(module, name, value, new UnitsAttribute(units));
        }

        public void Publish(TmrMeasurementModule module)
        {
            if (--mOpenResults > 0)
                return;
            Console.WriteLine("RESULT " + string.Join("; ", mResultValues));
            mResultValues.Clear();
        }

        public void UpdateConditionStatus(TmrMeasurementModule module, string condition, double value, double upperLimit, double lowerLimit, CalTestStatusEnum status)
        {
            Console.WriteLine("STATUS {0}; Datum={1}; UL={2}; LL={3}; {4}", condition, value, upperLimit, lowerLimit, status);
        }

        public void Check(TmrMeasurementModule module)
        {
        }
    }
}
