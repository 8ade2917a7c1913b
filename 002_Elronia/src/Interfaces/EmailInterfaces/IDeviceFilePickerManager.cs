/*
 * Picks a file or video on the device; picking a video returns its path asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Elronia.Interfaces.EmailInterfaces
{
    public interface IDeviceFilePickerManager
    {
        /// <summary>
        /// Raised when DeviceFilePicker finishes, because that method returns nothing.
        /// </summary>
        event EventHandler PickFilePathDone;

        void DeviceFilePicker();

        Task<string> PickVideo();
    }
}
