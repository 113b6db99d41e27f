using System.Threading.Tasks;

namespace ElraLor.BLE
{
    /// <summary>
    /// A characteristic of a device's service, read and written as raw bytes.
    /// </summary>
    public interface ICharacteristic
    {
        /// <summary>
        /// Lower-case 128-bit UUID text, or the 16-bit form (e.g. "5012") on platforms that report
        /// it.
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// Reads the current value; throws when no value arrives within timeoutMs.
        /// </summary>
        Task<byte[]> ReadNativeAsync(int timeoutMs);

        /// <summary>
        /// Sends a value without waiting for the device to confirm it.
        /// </summary>
        void Write(byte[] data);
    }
}
