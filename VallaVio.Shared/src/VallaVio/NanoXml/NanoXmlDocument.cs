/*
 * Parses XML text into a tree of NanoXmlElements and writes a tree back out as text. Parsing is
 * recursive descent over one cursor, pos, which every helper reads at and moves past what it
 * consumed. The text constructor skips the prolog, reads exactly one root element, then skips
 * trailing comments and instructions and rejects anything left. ParseElement reads the start tag
 * and its attributes, then loops over the content: it recurses for each child, and collects text
 * and CDATA into the element's Value. Any error throws NanoXmlParsingException with the current
 * position added.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace VallaVio.NanoXml
{
  /// <summary>
  /// A small XML document: parses text into NanoXmlElements and writes them back.
  /// </summary>
  public class NanoXmlDocument
  {
    /// <summary>
    /// Set only by the text constructor; a document built from a root element keeps it null and
    /// never parses.
    /// </summary>
    private readonly string text;
    private int pos;

    public NanoXmlDocument(NanoXmlElement root)
    {
      DocumentElement = root;
    }

    /// <summary>
    /// Parses the text; malformed text throws NanoXmlParsingException.
    /// </summary>
    public NanoXmlDocument(string xmlText)
    {
      text = xmlText ?? throw new NanoXmlParsingException("No content.");
      SkipMisc();
      if (pos >= text.Length || text[pos] != '<')
        throw Error("Root element expected");

      DocumentElement = ParseElement();
      SkipMisc();
      if (pos < text.Length)
        throw Error("Content after the root element");
    }

    public NanoXmlElement DocumentElement { get; }

    /// <summary>
    /// UTF8Encoding(false) writes no byte order mark ahead of the declaration.
    /// </summary>
    public void WriteXml(string path) => File.WriteAllText(path, ToString(true), new UTF8Encoding(false));

    public override string ToString() => ToString(true);

    public string ToString(bool includeDeclaration)
    {
      StringBuilder sb = new StringBuilder();
      if (includeDeclaration)
        sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

      DocumentElement.Write(sb);
      return sb.ToString();
    }

    /// <summary>
    /// The position is taken when the exception is built, so a message reads like "Name expected at
    /// position 12."
    /// </summary>
    private NanoXmlParsingException Error(string message) => new NanoXmlParsingException(message + " at position " + pos + ".");

    /// <summary>
    /// Skips white space, the XML declaration, processing instructions, comments and a DOCTYPE.
    /// </summary>
    private void SkipMisc()
    {
      // Loops because prolog items may follow each other in any order, such as a declaration, a
      // comment and then a DOCTYPE; it stops at the first thing that is none of them.
      while (true)
      {
        SkipSpace();
        if (Skip("<?", "?>") || Skip("<!--", "-->") || Skip("<!DOCTYPE", ">"))
          continue;

        return;
      }
    }

    private bool Skip(string start, string end)
    {
      // Leaves pos unchanged and returns false when the text at pos does not start with start;
      // otherwise it moves pos past the first end found after it.
      if (string.CompareOrdinal(text, pos, start, 0, start.Length) != 0)
        return false;

      int close = text.IndexOf(end, pos + start.Length, StringComparison.Ordinal);
      if (close < 0)
        throw Error("Unterminated " + start);

      pos = close + end.Length;
      return true;
    }

    private void SkipSpace()
    {
      while (pos < text.Length && char.IsWhiteSpace(text[pos]))
        pos++;
    }

    private void Expect(char c)
    {
      if (pos >= text.Length || text[pos] != c)
        throw Error("'" + c + "' expected");

      pos++;
    }

    private string ParseName()
    {
      int start = pos;
      // A name is a run of letters, digits and '_', ':', '-', '.'; an empty run throws.
      while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == ':' || text[pos] == '-' || text[pos] == '.'))
        pos++;

      if (pos == start)
        throw Error("Name expected");

      return text.Substring(start, pos - start);
    }

    /// <summary>
    /// Expects pos at the '&lt;' of a start tag and leaves pos just past the element's end tag or
    /// its "/&gt;".
    /// </summary>
    private NanoXmlElement ParseElement()
    {
      Expect('<');
      NanoXmlElement element = new NanoXmlElement(ParseName());

      while (true)
      {
        SkipSpace();
        if (pos >= text.Length)
          throw Error("Unterminated element <" + element.Name + ">");

        if (text[pos] == '/')
        {
          // A self-closing tag returns at once, so its Value stays null.
          pos++;
          Expect('>');
          return element;
        }

        if (text[pos] == '>')
        {
          pos++;
          break;
        }

        string name = ParseName();
        SkipSpace();
        Expect('=');
        SkipSpace();
        if (pos >= text.Length || (text[pos] != '"' && text[pos] != '\''))
          throw Error("Quoted attribute value expected");

        // The value runs to the next quote of the same kind, so the other kind may appear inside,
        // as in title='a "b"'.
        char quote = text[pos++];
        int end = text.IndexOf(quote, pos);
        if (end < 0)
          throw Error("Unterminated attribute value");

        element.AddAttribute(name, Decode(text.Substring(pos, end - pos)));
        pos = end + 1;
      }

      StringBuilder value = new StringBuilder();
      while (true)
      {
        if (pos >= text.Length)
          throw Error("Missing end tag </" + element.Name + ">");

        // Comments inside content are skipped and add nothing to Value.
        if (Skip("<!--", "-->"))
          continue;

        if (string.CompareOrdinal(text, pos, "<![CDATA[", 0, 9) == 0)
        {
          int close = text.IndexOf("]]>", pos, StringComparison.Ordinal);
          if (close < 0)
            throw Error("Unterminated CDATA");

          // Nine is the length of "<![CDATA["; the section's text is appended as is, with no
          // entity decoding.
          value.Append(text, pos + 9, close - pos - 9);
          pos = close + 3;
        }
        else if (string.CompareOrdinal(text, pos, "</", 0, 2) == 0)
        {
          pos += 2;
          // The end tag name must match the start tag exactly, compared by case.
          if (ParseName() != element.Name)
            throw Error("End tag does not match <" + element.Name + ">");

          SkipSpace();
          Expect('>');
          // Value joins all text and CDATA of this element, white space included, even text lying
          // between child elements; an element with no text gets an empty string.
          element.Value = value.ToString();
          return element;
        }
        else if (text[pos] == '<')
          element.AppendChild(ParseElement());
        else
        {
          int next = text.IndexOf('<', pos);
          // With no further '<' the text runs to the end, and the next pass then throws the
          // missing end tag error.
          if (next < 0)
            next = text.Length;

          value.Append(Decode(text.Substring(pos, next - pos)));
          pos = next;
        }
      }
    }

    private string Decode(string s)
    {
      // Text without '&' is returned as it is, with no copy.
      if (s.IndexOf('&') < 0)
        return s;

      StringBuilder sb = new StringBuilder(s.Length);
      for (int i = 0; i < s.Length; i++)
      {
        if (s[i] != '&')
        {
          sb.Append(s[i]);
          continue;
        }

        // The entity name is everything up to the first ';' after the '&'.
        int semi = s.IndexOf(';', i);
        if (semi < 0)
          throw Error("Unterminated entity");

        string entity = s.Substring(i + 1, semi - i - 1);
        switch (entity)
        {
          case "lt": sb.Append('<'); break;
          case "gt": sb.Append('>'); break;
          case "amp": sb.Append('&'); break;
          case "quot": sb.Append('"'); break;
          case "apos": sb.Append('\''); break;
          default:
            int code;
            // "#x41" is read as hex 0x41 and "#65" as decimal 65, both giving "A";
            // NumberStyles.None allows digits only, so a sign or space fails and throws.
            if (entity.StartsWith("#x") && int.TryParse(entity.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)
              || entity.StartsWith("#") && int.TryParse(entity.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code))
              sb.Append(char.ConvertFromUtf32(code));
            else
              throw Error("Unknown entity &" + entity + ";");
            break;
        }
        // Setting i to the ';' lets the loop's i++ step past the whole entity.
        i = semi;
      }
      return sb.ToString();
    }
  }
}
