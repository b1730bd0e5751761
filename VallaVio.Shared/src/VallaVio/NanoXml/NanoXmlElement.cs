using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace VallaVio.NanoXml
{
  /// <summary>
  /// An element of the small XML DOM: name, attributes in order, text value and child elements.
  /// </summary>
  public class NanoXmlElement
  {
    private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
    private readonly List<NanoXmlElement> children = new List<NanoXmlElement>();

    public NanoXmlElement(string name)
    {
      Name = name;
    }

    public string Name { get; }

    /// <summary>
    /// The element's text.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    /// Element children in document order.
    /// </summary>
    public IEnumerable<NanoXmlElement> ChildElements => children;

    /// <summary>
    /// The first child of that name, or null.
    /// </summary>
    public NanoXmlElement GetElement(string name) => children.Find(c => c.Name == name);

    /// <summary>
    /// The attribute's value, or null when it is absent.
    /// </summary>
    public string GetAttribute(string name)
    {
      foreach (var attribute in attributes)
        if (attribute.Key == name)
          return attribute.Value;

      return null;
    }

    /// <summary>
    /// The parsed attribute, or the default when it is absent or does not parse.
    /// </summary>
    public T GetAttributeSafe<T>(string name, Func<string, T> parse, T defaultValue)
    {
      string value = GetAttribute(name);
      if (value == null)
        return defaultValue;

      try
      {
        return parse(value);
      }
      catch (FormatException)
      {
        return defaultValue;
      }
      catch (OverflowException)
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Sets value from the child's text only when the child exists.
    /// </summary>
    public void GetValueIfExists(string name, ref string value)
    {
      NanoXmlElement child = GetElement(name);
      if (child != null)
        value = child.Value;
    }

    public NanoXmlElement AppendChild(NanoXmlElement child)
    {
      children.Add(child);
      return child;
    }

    public NanoXmlElement AppendChild<T>(string name, T value) => AppendChild(new NanoXmlElement(name) { Value = Format(value) });

    public NanoXmlElement AppendElement<T>(string name, T value) => AppendChild(name, value);

    /// <summary>
    /// Adds an attribute; numbers are written with the invariant culture, and a null value is not
    /// written out.
    /// </summary>
    public void AddAttribute(string name, object value) => attributes.Add(new KeyValuePair<string, string>(name, Format(value)));

    private static string Format(object value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

    internal void Write(StringBuilder sb)
    {
      sb.Append('<').Append(Name);
      foreach (var attribute in attributes)
        if (attribute.Value != null)
          sb.Append(' ').Append(attribute.Key).Append("=\"").Append(Escape(attribute.Value, true)).Append('"');

      if (children.Count == 0 && string.IsNullOrEmpty(Value))
      {
        sb.Append(" />");
        return;
      }

      sb.Append('>');
      if (Value != null)
        sb.Append(Escape(Value, false));

      foreach (NanoXmlElement child in children)
        child.Write(sb);

      sb.Append("</").Append(Name).Append('>');
    }

    private static string Escape(string text, bool attribute)
    {
      StringBuilder sb = new StringBuilder(text.Length);
      foreach (char c in text)
      {
        switch (c)
        {
          case '<': sb.Append("&lt;"); break;
          case '>': sb.Append("&gt;"); break;
          case '&': sb.Append("&amp;"); break;
          case '"' when attribute: sb.Append("&quot;"); break;
          case '\n' when attribute: sb.Append("&#10;"); break;
          case '\r': sb.Append("&#13;"); break;
          case '\t' when attribute: sb.Append("&#9;"); break;
          default: sb.Append(c); break;
        }
      }
      return sb.ToString();
    }
  }
}
