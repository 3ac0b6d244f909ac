/*
 * Reflashes a device from a hex file path; the Process is passed by ref, so the implementation can
 * assign the caller's variable.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.DomainObjects;
using System.Diagnostics;

namespace BelsaRio.InherentViscosity.Core.Services
{
    public interface IReflashService
    {
        ReflashResponse Reflash(DeviceType deviceType, string hexFilePath, ref Process process);
    }
}
