namespace Valmetra.Photo3DStudio.CraneControl
{
    /// <summary>
    /// Containts basic information about the crane. The communication it is based on retrieved code firmware information.
    /// </summary>
    public class CraneInfo
    {
        public readonly string FirmwareVersion;
        public readonly string SerialNumber;
        public readonly string Model;

        /// <summary>
        /// Bounds for targets passed to MoveToPosition, in 1/100 degrees; for example 9000 means 90
        /// degrees. The constructor does not check that MinPosition is at most MaxPosition.
        /// </summary>
        public readonly int MinPosition;
        public readonly int MaxPosition;

        public CraneInfo(string firmwareVersion, string serialNumber, string model, int minPosition, int maxPosition)
        {
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
            Model = model;
            MinPosition = minPosition;
            MaxPosition = maxPosition;
        }
    }
}
