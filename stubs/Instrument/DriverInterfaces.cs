// Stand-in for the M9430x instrument driver interfaces (the drivers of a device that cannot be
// had here): the members the modules call. SimulatedM9430x, SimulatedAnalyzer and
// PowerSensorWithEPM implement them.
namespace Agilent.Etms.MeasurementDrivers.Interfaces
{
    using System.Collections.Generic;

    public enum M9430xAttenuator
    {
        ATT1,
        ATT2,
        ATT3x,
        ATT5ALCLooping,
        ATT6,
        Att1,
        Att2,
        Att3,
        Att3X,
        Att5,
        Att6
    }

    public enum IQBoardType
    {
        IqBoard_9093 = 9093
    }

    public interface IInstrument
    {
        void Reset();
    }

    /// <summary>
    /// The M9430x source.
    /// </summary>
    public interface IObtSource
    {
        double Frequency_MHz { get; set; }

        double Amplitude_dBm { get; set; }

        bool RFState { get; set; }
    }

    /// <summary>
    /// An IQ analyzer: the M9430x's own receiver, or an external spectrum analyzer.
    /// </summary>
    public interface IIqWaveformAnalyzer
    {
        double Frequency_MHz { get; set; }

        double ReferenceLevel_dBm { get; set; }

        int Attenuation { get; set; }

        int NumAverages { get; set; }

        bool AveragingOn { get; set; }

        bool SweepContinuous { get; set; }

        bool TrigCont { get; set; }

        bool AutoRange { get; set; }

        string AutoAlign { get; set; }

        string IfPath { get; set; }

        double DigIfBw_kHz { get; set; }

        double MeasTime_ms { get; set; }

        bool AdcDitherAuto { get; set; }

        bool AdcDitherState { get; set; }

        double MeanPower_dBm { get; }

        double PkToMeanPower_dB { get; }

        void ModePreset();

        void InitiateMeasurement();
    }

    /// <summary>
    /// A power sensor on a power meter.
    /// </summary>
    public interface IPowerSensor
    {
        double Frequency_MHz { get; set; }

        int ReadingsPerSecond { get; set; }

        int Resolution { get; set; }

        double Power_dBm { get; }

        void Reset();

        void SetAveragingToAuto();
    }

    /// <summary>
    /// The M9430x transceiver.
    /// </summary>
    public interface IM9430xDutDriver : IInstrument
    {
        IObtSource Source { get; }

        IIqWaveformAnalyzer Analyzer { get; }

        int TimeOut_ms { get; set; }

        int RfioHwRev { get; }

        string RfPathSettingTx { get; set; }

        string RfPathSettingRx { get; set; }

        string FEGainState { get; set; }

        bool FEGainStateAutoMode { get; set; }

        bool RxFlatnessComp { get; set; }

        bool RxTempComp { get; set; }

        bool UseTxTemperatureCorrection { get; set; }

        bool UseTxIfCompCorrection { get; set; }

        int BoardHwRev(int board);

        int BoardHwRev(IQBoardType board);

        void WriteDevice(string command);

        string ReadDevice();

        void OperationComplete(int timeOut_ms = 0);

        void ClearErrorQueue();

        int GetErrorNumber();

        void RunAlignmentPiece(string piece);

        double ReadLatch(string latch);

        void WriteLatch(string latch, double value);

        void UnlockLatch(string latch);

        double AttenValue_dB(int latchValue, M9430xAttenuator attenuator);

        void LockRxFrequencyBand(int band);

        void UnlockRxFrequencyBand();

        void UnlockTxFrequencyBand();

        void InitializeAbus();

        double ReadAbus(string node, int averages, double gain = 1.0, double offset = 0.0);

        string GenerateDateOfCalString();

        List<double> GetCalArray(string calArray);

        List<List<double>> GetTwoDimCalArray(string calArray);

        void WriteCalArray(string calArray, List<double> values);

        void WriteCal<T>(T calArray, int index, double value);

        void SetCalArraySize(string calArray, int size);

        int GetCalArraySize<T>(T calArray);

        void InitCalArray(int calFile);

        void StoreCal<T>(T calArray);

        void RefreshCals();
    }
}
