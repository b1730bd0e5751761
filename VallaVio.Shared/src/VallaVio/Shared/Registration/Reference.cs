/*
 * Holds a path, optionally with an integer index, and saves it as an element whose text is the
 * path. The index attribute is added only when the index constructor was used.
 */
using System;
using VallaVio.NanoXml;

namespace VallaVio.Shared.Registration
{
  public class Reference: ISaveable
  {
    /// <summary>
    /// Tells "no index" apart from index 0: new Reference("x.dll", 0) writes index="0", while new
    /// Reference("x.dll") writes no index.
    /// </summary>
    private bool hasIndex = false;

    public Reference(string path)
    {
      Path = path;
    }

    public Reference(string path, int index)
    {
      Path = path;
      hasIndex = true;
      Index = index;
    }

    public string Path { get; }

    public int Index { get; }

    /// <summary>
    /// Lets a plain string be assigned wherever a Reference is expected; the result never has an
    /// index.
    /// </summary>
    public static implicit operator Reference(string s)
    {
      return new Reference(s);
    }

    public NanoXmlElement Save(string name)
    {
      NanoXmlElement result = new NanoXmlElement(name);
      result.Value = Path;
      if (hasIndex)
        result.AddAttribute("index", Index);
      return result;
    }
  }
}
