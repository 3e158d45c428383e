/*
 * Plain settable text fields describing a connected device, with no logic or checks of their own.
 */
namespace JalbeRen.Model.Implementation
{
    public class ScaleInfo : IScaleInfo
    {
        public string DEVICE_TYPE { get; set; }
        public string TRANSMISSION_TYPE { get; set; }
        public string SOFTWARE_VERSION { get; set; }
        public string DEVICE_NAME { get; set; }
        public string SERIAL_NUMBER { get; set; }
        public string ENTRYPOINT { get; set; }
    }
}
