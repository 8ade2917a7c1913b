/*
 * Captures a screenshot asynchronously and returns it as a byte array.
 */
using System.Threading.Tasks;

namespace Elronia.Interfaces
{
    public interface IScreenshotManager
    {
        Task<byte[]> CaptureAsync();
    }
}
