/*
 * Holds sample status strings, from PreWeigh and Queued through Dissolving and Analyzing to
 * Completed. Each value spells its own constant name.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public class SampleStatuses
{
    public const string PreWeigh = "PreWeigh";
    public const string Queued = "Queued";
    public const string Preparing = "Preparing";
    public const string Dissolving = "Dissolving";
    public const string Ready = "Ready";
    public const string Analyzing = "Analyzing";
    public const string Completed = "Completed";
}
