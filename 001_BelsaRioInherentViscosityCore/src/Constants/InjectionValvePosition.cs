/*
 * The two positions, A and B, of the injection valve.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum InjectionValvePosition
{
    A,
    B
}
