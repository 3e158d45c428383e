/*
 * Defines a contract for scale device details: five read-only strings and one writable string.
 */
namespace JalbeRen.Model
{
    public interface IScaleInfo
    {
        // Read Only
        string DEVICE_TYPE { get; }
        string TRANSMISSION_TYPE { get; }
        string SOFTWARE_VERSION { get; }
        string DEVICE_NAME { get; }
        string SERIAL_NUMBER { get; }

        /// <summary>
        /// The only member with a setter, so callers can change it.
        /// </summary>
        string ENTRYPOINT { get; set; }
    }
}
