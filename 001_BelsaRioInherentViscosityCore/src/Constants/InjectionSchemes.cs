/*
 * Names the two injection schemes: rapid fire and classic.
 */
namespace BelsaRio.InherentViscosity.Core.Constants;

public enum InjectionSchemes
{
    RapidFire,
    Classic
}
