/*
 * Internal contract for objects that can produce a NanoXmlElement of themselves, given a name
 * string.
 */
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration {
  interface ISaveable {
    NanoXmlElement Save(string name);
  }
}
