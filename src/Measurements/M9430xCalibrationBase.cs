namespace Agilent.CalTest.M9430xCalibration.Measurements
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Agilent.CalTest.Common.BaseTypes;
    using Agilent.CalTest.Common.CommonTypes;
    using Agilent.CalTest.ModuleCommon;
    using Agilent.CalTest.ModuleCommon.Exceptions;
    using Agilent.Etms.MeasurementDrivers.Interfaces;
    using Agilent.TMDeveloper.ComponentModel;
    using Agilent.TMFramework.ComponentModel;

    /// <summary>
    /// base class for sub modules in SwR AA11 line calibration modules
    /// </summary>
    public abstract class M9430xCalibrationBase : TmrMeasurementModule
    {
        /// <summary>
        /// Minimum RF Calibration Frequency
        /// </summary>
        public const double MINRFCALFREQMHZ = 3;

        /// <summary>
        /// Highest LOW Band FMax
        /// </summary>
        public const double STARTHETBANDMHZ = 5;

        /// <summary>
        /// Highest LOW Band FMax
        /// </summary>
        public const double MWLOWHIGHBANDCROSSMHZ = 3200;

        /// <summary>
        /// The constructors fill this field. OperationNumber reads it without a null check, so
        /// every concrete module needs a CalTestAlgorithmAttribute, either its own or an inherited
        /// one.
        /// </summary>
        private CalTestAlgorithmAttribute mCalTestAttribute;
        /// <summary>
        /// The instance of the <see cref="IM9430xDutDriver"/>
        /// </summary>
        [Resource(ResourceKind.DeviceDriver, "DUT")]
        protected IM9430xDutDriver mDut;

        /// <summary>
        /// flag to control if message shows up
        /// </summary>
        protected DiagnosticFlagsEnum mInteractiveFlag;

        /// <summary>
        /// configuration service
        /// </summary>
        private IConfigurationService mConfigurationService;

        /// <summary>
        /// status service
        /// </summary>
        private IStatusService mStatusService;

        /// <summary>
        /// need to reboot flag
        /// </summary>
        public bool rebootFlag = false;

        /// <summary>
        /// Constructor that takes as IContainer as a parameter
        /// </summary>
        /// <param name="container">IContainer to host the module</param>
        public M9430xCalibrationBase(IContainer container)
            : base(container)
        {
        // GetType gives the runtime type, so the concrete subclass's attribute is found. If
        // several apply, the first one returned is used.
        Object[] customAttributes = GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (customAttributes.Length > 0)
            {
                mCalTestAttribute = (CalTestAlgorithmAttribute)customAttributes[0];
            }
        }

        /// <summary>
        /// Constructor that does NOT take a an IContainer as a parameter
        /// </summary>
        public M9430xCalibrationBase()
            : base()
        {
        Object[] customAttributes = GetType().GetCustomAttributes(typeof(CalTestAlgorithmAttribute), true);
            if (customAttributes.Length > 0)
            {
                mCalTestAttribute = (CalTestAlgorithmAttribute)customAttributes[0];
            }
        }

        /// <summary>
        /// Gets the DUT driver in use by this module
        /// </summary>
        protected IM9430xDutDriver Dut
        {
            get
            {
            return mDut;
            }
        }

        /// <summary>
        /// StatusService for publishing status flags 
        /// </summary>
        public IStatusService StatusService
        {
            get
            {
                // The service is looked up on first use and cached. A null result is looked up
                // again on the next access.
                if (mStatusService == null)
                    mStatusService = (IStatusService)GetService(typeof(IStatusService));

                return mStatusService;
            }
        }

        /// <summary>
        /// Gets the operation number
        /// </summary>
        public override int OperationNumber
        {
            get
            {
            return mCalTestAttribute.OperationNumber;
            }
        }

        /// <summary>
        /// configuration service
        /// </summary>
        protected IConfigurationService ConfigurationService
        {
            get
            {
                // This is cached the same way as StatusService.
                if (mConfigurationService == null)
                    mConfigurationService = (IConfigurationService)GetService(typeof(IConfigurationService));

                return mConfigurationService;
            }
        }

        #region User methods
        /// <summary>
        /// Called by the framework to request the module configure itself and build its submodule objects
        /// </summary>
        protected override void UserAssemble()
        {
        base.UserAssemble();
            // Dut is null until this line runs, so subclasses must call base.UserAssemble before
            // touching Dut.
            mDut = (IM9430xDutDriver)SubmoduleService.GetSubmodule(this, "DUT", typeof(IM9430xDutDriver), true);
        }

        /// <summary>
        /// Called by the framework to request the module to perform final preparation for being run in a sequence
        /// </summary>
        protected override void UserSetup()
        {
        base.UserSetup();
        }

        /// <summary>
        /// Called by the framework to request the module to clean up anything it did in UserSetup and return to its pre-setup state
        /// </summary>
        protected override void UserCleanup()
        {
        // Unlock all latch lines
        Dut.UnlockLatch("ALL");
        }

        /// <summary>
        /// See <see cref="Agilent.CalTest.ModuleCommon.ICalResultModule.UpdateIndexedResult"/>
        /// </summary>
        /// <param name="arrayName"></param>
        /// <param name="calArrayIndex"></param>
        /// <param name="value"></param>
        /// <param name="valueUnits"></param>
        /// <param name="uL"></param>
        /// <param name="lL"></param>
        protected override void UpdateIndexedResult(string arrayName, int calArrayIndex, double value, string valueUnits, double uL, double lL)
        {
            base.UpdateIndexedResult(arrayName, calArrayIndex, value, valueUnits, uL, lL);
        }

        /// <summary>
        /// umbrella method for update results that are keyed to frequencies.
        /// </summary>
        /// <param name="arrayName"></param>
        /// <param name="frequency_MHz"></param>
        /// <param name="value"></param>
        /// <param name="valueUnits"></param>
        /// <param name="uL"></param>
        /// <param name="lL"></param>
        protected override void UpdateFrequencyIndexedResult(string arrayName, double frequency_MHz, double value, string valueUnits, double uL, double lL)
        {
        base.UpdateFrequencyIndexedResult(arrayName, frequency_MHz, value, valueUnits, uL, lL);
        }

        /// <summary>
        /// Update Datapoint results
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <param name="values"></param>
        /// <param name="units"></param>
        /// <param name="upperLimit"></param>
        /// <param name="lowerLimit"></param>
        /// <param name="datum"></param>
        /// <param name="datumUnits"></param>
        /// <returns></returns>
        protected bool UpdateDatapoint(List<string> fieldNames, List<string> values, List<string> units,
                                       double datum, double upperLimit, double lowerLimit, string datumUnits)
        {
            //define this datapoint
            ResultsService.Open(this, "TestPoint", "TestPoint", null);

            // fieldNames, values and units are parallel lists, and units may be longer but not
            // shorter. A unit of "NA", in any case, stores the value as a string. Any other unit
            // parses the value as a double, which throws on non-numeric text.
            for (int parameterNumber = 0; parameterNumber < fieldNames.Count; parameterNumber++)
            {
                if (units[parameterNumber].ToUpper() == "NA")
                {
                    ResultsService.AddValue(this, fieldNames[parameterNumber], values[parameterNumber],
                                            new PropertyKindAttribute(PropertyKinds.StringValue));
                }
                else
                {
                    ResultsService.AddValue(this, fieldNames[parameterNumber], Convert.ToDouble(values[parameterNumber]),
                                            new PropertyKindAttribute(PropertyKinds.Value), new UnitsAttribute(units[parameterNumber]));
                }
            }

            ResultsService.AddValue(this, "Datum", datum,
                                    new PropertyKindAttribute(PropertyKinds.Limit),
                                    new UnitsAttribute(datumUnits));

            //define the limits
            ResultsService.Open(this, "Limit", "Limit", null);
            // Both limits take the last entry of units, not datumUnits, so units must not be
            // empty.
            ResultsService.AddValue(this, "UL", upperLimit, units[units.Count - 1]);
            ResultsService.AddValue(this, "LL", lowerLimit, units[units.Count - 1]);

            ResultsService.Publish(this);

            //close out the datapoint
            ResultsService.Publish(this);

            // The bounds are strict: with LL 0 and UL 10, a datum of exactly 0 or 10 returns
            // false.
            return ((datum > lowerLimit) & (datum < upperLimit));
        }

        /// <summary>
        /// Display a message on the sequence UI
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected int DisplayMessage(string message)
        {
            int returnCode = 0;
            // Handle any user interaction
            ISequenceService seqServ = (ISequenceService)GetService(typeof(ISequenceService));
            // With no sequence service, nothing is shown and 0 is returned. Otherwise the dialog's
            // return code is passed through.
            if (seqServ != null)
                returnCode = seqServ.PopupDialogBox(message, "Cont", "Abort", "", "", "");

            return returnCode;
        }
        #endregion

        #region nv cal arrays

        /// <summary>
        /// Writes the array to the calibration storage.
        /// </summary>
        /// <param name="calArrayName">The calibration array name.</param>
        /// <param name="array">The array to write.</param>
        protected override void WriteCalArray(string calArrayName, List<double> array)
        {
            // The cal array overrides forward straight to the DUT driver, so they need mDut set by
            // UserAssemble first.
            mDut.WriteCalArray(calArrayName, array);
        }

        /// <summary>
        /// Returns the calibration array given the array name.
        /// </summary>
        /// <param name="calArrayName">The name of the calibration array to retrieve.</param>
        /// <returns></returns>
        protected override List<double> GetCalArray(string calArrayName)
        {
            return mDut.GetCalArray(calArrayName);
        }

        /// <summary>
        /// Sets a calibration array size.
        /// </summary>
        /// <param name="calArrayName">The calibration array to set.</param>
        /// <param name="size">The size of the calibration array.</param>
        protected override void SetCalArraySize(string calArrayName, int size)
        {
            mDut.SetCalArraySize(calArrayName, size);
        }

        /// <summary>
        /// Returns the size of a calibration array.
        /// </summary>
        /// <param name="calArrayName">The calibration array.</param>
        /// <returns>Returns the size of the storage.</returns>
        protected override int GetCalArraySize(string calArrayName)
        {
            return mDut.GetCalArraySize<string>(calArrayName);
        }

        /// <summary>
        /// Store the cal arrays (e.g. if you have EEPROM or Flash calibration data storage).
        /// </summary>
        protected override void PersistCalArrays()
        {          
            mDut.StoreCal("ALL");
        }

        /// <summary>
        /// Reload the cal arrays
        /// This is supposed to set the unit's constants from the current calibration data in 
        /// non-volatile memory.  
        /// </summary>
        protected override void ApplyCalArrays()
        {
            mDut.RefreshCals();
        }
        #endregion
    }
}
