// Stand-in for an IQ analyzer and a power sensor (devices that cannot be had here): the M9430x's
// internal analyzer in loopback, the external spectrum analyzer ("SA") and the power sensor
// ("PowerSensor") all read the level of the M9430x source, plus an offset that a test may set
// and that may vary with frequency. Nothing is random.
namespace Agilent.Etms.MeasurementDrivers
{
    using System;
    using Agilent.Etms.MeasurementDrivers.Interfaces;

    public enum PwrMtrChannel
    {
        A,
        B
    }

    public class SimulatedAnalyzer : IIqWaveformAnalyzer
    {
        private readonly IObtSource mSignal;
        private double mMeanPower_dBm;

        /// <param name="signal">The source whose level the analyzer reads.</param>
        public SimulatedAnalyzer(IObtSource signal)
        {
            mSignal = signal;
        }

        /// <summary>
        /// Offset in dB added to the level, by frequency in MHz.
        /// </summary>
        public Func<double, double> Offset_dB { get; set; } = frequency_MHz => 0;

        public double Frequency_MHz { get; set; }

        public double ReferenceLevel_dBm { get; set; }

        public int Attenuation { get; set; }

        public int NumAverages { get; set; }

        public bool AveragingOn { get; set; }

        public bool SweepContinuous { get; set; }

        public bool TrigCont { get; set; }

        public bool AutoRange { get; set; }

        public string AutoAlign { get; set; }

        public string IfPath { get; set; }

        public double DigIfBw_kHz { get; set; }

        public double MeasTime_ms { get; set; }

        public bool AdcDitherAuto { get; set; }

        public bool AdcDitherState { get; set; }

        public double MeanPower_dBm
        {
            get { return mMeanPower_dBm; }
        }

        /// <summary>
        /// The peak to mean ratio of a clean CW tone.
        /// </summary>
        public double PkToMeanPower_dB
        {
            get { return 3.01; }
        }

        public void ModePreset()
        {
        }

        public void InitiateMeasurement()
        {
            mMeanPower_dBm = mSignal.Amplitude_dBm + Offset_dB(Frequency_MHz);
        }
    }

    public class PowerSensorWithEPM : IPowerSensor
    {
        private readonly IObtSource mSignal;

        /// <param name="signal">The source whose level the sensor reads.</param>
        public PowerSensorWithEPM(IObtSource signal)
        {
            mSignal = signal;
        }

        /// <summary>
        /// Offset in dB added to the level, by frequency in MHz.
        /// </summary>
        public Func<double, double> Offset_dB { get; set; } = frequency_MHz => 0;

        public PwrMtrChannel Channel { get; set; }

        public double Frequency_MHz { get; set; }

        public int ReadingsPerSecond { get; set; }

        public int Resolution { get; set; }

        public double Power_dBm
        {
            get { return mSignal.Amplitude_dBm + Offset_dB(Frequency_MHz); }
        }

        public void Reset()
        {
        }

        public void SetAveragingToAuto()
        {
        }
    }
}
