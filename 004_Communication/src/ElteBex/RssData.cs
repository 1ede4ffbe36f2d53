namespace ElteBex
{
    /// <summary>The filter algorithms of an RSS (texts: MuxDevice.getFilterAlgorithmText).</summary>
    public enum FilterAlgorithm : byte
    {
        no,
        smallAverage,
        average,
        bigAverage
    }

    /// <summary>Smoke concentration, temperature and contamination of an RSS.</summary>
    public class RssProcessData
    {
        public short smokeConcentration;
        public short temperature;
        public short contamination;

        public RssProcessData(short smokeConcentration, short temperature, short contamination)
        {
            this.smokeConcentration = smokeConcentration;
            this.temperature = temperature;
            this.contamination = contamination;
        }
    }

    /// <summary>The thresholds and the filter of an RSS.</summary>
    public class RssThresholdData
    {
        public byte SmokeConcentrationLevel1 { get; set; }
        public byte SmokeConcentrationLevel2 { get; set; }
        public short TemperatureLevel1 { get; set; }
        public short TemperatureLevel2 { get; set; }
        public byte ContaminationLevel1 { get; set; }
        public byte FilterAlgorithm { get; set; }
    }
}
