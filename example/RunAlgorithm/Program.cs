// The start: does the CalTest executive's part for the modules of the plug-in assembly.
// Usage: MONO_IOMAP=all mono RunAlgorithm.exe <operation number> [<operation number> ...] [Name=Value ...]
// Run in the output folder: it is the modules' working directory, and dut/ holds the stored
// cal arrays of the simulated M9430x.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.CalTest.M9430xCalibration.Measurements;
using Agilent.CalTest.ModuleCommon;
using Agilent.Etms.MeasurementDrivers;
using Agilent.TMFramework.ComponentModel;

namespace RunAlgorithm
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string workingDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Dictionary<string, string> properties = args.Where(arg => arg.Contains("="))
                .ToDictionary(arg => arg.Substring(0, arg.IndexOf('=')), arg => arg.Substring(arg.IndexOf('=') + 1));
            List<int> operations = args.Where(arg => !arg.Contains("=")).Select(int.Parse).ToList();
            if (operations.Count == 0)
            {
                Console.WriteLine("Usage: RunAlgorithm.exe <operation number> [<operation number> ...] [Name=Value ...]");
                return 2;
            }

            SimulatedM9430x dut = new SimulatedM9430x(Path.Combine(workingDirectory, "dut"));
            Dictionary<string, object> submodules = new Dictionary<string, object>
            {
                { "DUT", dut },
                { "SA", new SimulatedAnalyzer(dut.Source) },
                { "PowerSensor", new PowerSensorWithEPM(dut.Source) },
            };

            bool allPassed = true;
            foreach (int operation in operations)
                allPassed &= RunOperation(operation, properties, workingDirectory, submodules) == PrimaryOutcome.Passed;
            return allPassed ? 0 : 1;
        }

        /// <summary>
        /// Finds the module of an operation number, sets the named properties that it has, hands it
        /// its services and submodules, runs its lifecycle and prints its outcome.
        /// </summary>
        public static PrimaryOutcome RunOperation(int operation, IDictionary<string, string> properties,
            string workingDirectory, IDictionary<string, object> submodules)
        {
            Type moduleType = typeof(M9430xCalibrationBase).Assembly.GetTypes().Single(type =>
                type.GetCustomAttributes<CalTestAlgorithmAttribute>().Any(attribute => attribute.OperationNumber == operation));
            TmrMeasurementModule module = (TmrMeasurementModule)Activator.CreateInstance(moduleType);
            foreach (KeyValuePair<string, string> property in properties)
            {
                PropertyInfo info = moduleType.GetProperty(property.Key);
                if (info != null)
                    info.SetValue(module, TypeDescriptor.GetConverter(info.PropertyType).ConvertFromInvariantString(property.Value));
            }
            module.Site = new ExecutiveServices(module, workingDirectory, submodules);

            Console.WriteLine("=== " + operation + " " + moduleType.Name);
            PrimaryOutcome outcome;
            try
            {
                module.Assemble();
                module.Setup();
                try
                {
                    outcome = module.Run();
                }
                finally
                {
                    module.Cleanup();
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("ERROR: " + exception.Message);
                outcome = PrimaryOutcome.Error;
            }
            Console.WriteLine("=== " + operation + " " + moduleType.Name + ": " +
                (outcome == PrimaryOutcome.Passed ? "Passed" : outcome == PrimaryOutcome.Failed ? "Failed" : outcome.ToString()));
            return outcome;
        }
    }
}
