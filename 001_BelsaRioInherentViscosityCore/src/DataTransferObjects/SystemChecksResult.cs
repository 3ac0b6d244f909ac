/*
 * Outcome of system checks: a success flag and a message text.
 */
namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class SystemChecksResult
    {
        public bool IsSuccessful { get; set; }
        public string Message { get; set; }
    }
}
