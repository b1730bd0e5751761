/*
 * Exposes the registry path of an implementer's Capabilities key.
 */
namespace VallaVio.Registerer.Model
{
  public interface ICapabilityWriter
  {
    string CapabilitiesPath { get; }
  }
}
