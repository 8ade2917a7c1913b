/*
 * Declares a single TryToExit call that reports its outcome as a bool.
 */
namespace Elronia.Interfaces
{
    public interface ITapAgainToExit
    {
        bool TryToExit();
    }
}
