/*
 * Describes a failed command; only the numeric Command code is included in JSON serialization,
 * while the name and message are ignored.
 */
using Newtonsoft.Json;

namespace BelsaRio.InherentViscosity.Core.DataTransferObjects
{
    public class CommandFailed
    {
        public short Command { get; set; }

        [JsonIgnore]
        public string CommandName { get; set; }

        [JsonIgnore]
        public string Message { get; set; }
    }
}
