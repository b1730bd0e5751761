/*
 * Turns enum values into display text, preferring a member's Description attribute over its name,
 * and fills WinForms combo boxes with that text. For each enum type, reflection runs once:
 * EnsureEnumCache or EnsureFlagCache builds a cached record of each public static field and stores
 * it in a static dictionary. Later lookups read that record instead of reflecting again;
 * GetEnumAttribute is the exception and reflects on each call. Plain enums are looked up by their
 * value widened to long. Flags enums are split into member names by testing the members with the
 * most set bits first. Combo box items are EnumWrapper objects, so ComboboxSelect relies on boxes
 * that FillCombobox filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace VallaVio.Shared.Enums
{
  public class EnumHelper
  {
    #region Helper classes

    private class EnumCachedType
    {
      /// <summary>
      /// Keyed by the value widened to long, so enums of any underlying integer type share one key
      /// space.
      /// </summary>
      public readonly Dictionary<long, EnumCachedValue> values = new Dictionary<long, EnumCachedValue>();

      public EnumCachedType(Type enumType)
      {
        var fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
        foreach (var evalue in fields)
        {
          EnumCachedValue value = new EnumCachedValue(evalue);
          // Of enum members sharing a value, the first declared one is kept.
          if (!values.ContainsKey(value.value))
            values.Add(value.value, value);
        }
      }

      /// <summary>
      /// Chooses the text for a value. If no member has this value, the value's own ToString text
      /// is returned, or an empty string when allowDefault is false. If a member is found, its
      /// description is returned when it has one, otherwise its name, or again an empty string when
      /// allowDefault is false. For example, with allowDefault false a member without a Description
      /// yields "".
      /// </summary>
      public string ToString(object value, bool allowDefault)
      {
        long val = Convert.ToInt64(value);
        EnumCachedValue cachedRecord;
        if(!values.TryGetValue(val, out cachedRecord))
        {
          if(!allowDefault)
            return string.Empty;

          return value.ToString();
        }

        if(cachedRecord.description != null)
          return cachedRecord.description;

        if(!allowDefault)
          return string.Empty;

        return cachedRecord.name;
      }
    }

    /// <summary>
    /// Snapshot of one enum field: the boxed value, that value as a long, the member name and the
    /// Description text. The description stays null when the attribute is absent, so callers can
    /// fall back to the name with ??.
    /// </summary>
    private class EnumCachedValue
    {
      public readonly object enumValue;
      public readonly long value;
      public readonly string name;
      public readonly string description;

      public EnumCachedValue(FieldInfo field)
      {
        enumValue = field.GetValue(null);
        value = Convert.ToInt64(enumValue);
        name = enumValue.ToString();
        var attrib = field.GetCustomAttribute<DescriptionAttribute>();
        if (attrib != null)
          description = attrib.Description;
      }
    }

    /// <summary>
    /// Per-flags-enum list of members, sorted by descending set-bit count so that combined members
    /// are matched before their single-bit parts.
    /// </summary>
    private class FlagsCachedType: IComparer<FlagsCachedValue>
    {
      private readonly List<FlagsCachedValue> values = new List<FlagsCachedValue>();

      public FlagsCachedType(Type enumType)
      {
        var fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
        foreach (var evalue in fields)
          values.Add(new FlagsCachedValue(evalue));

        values.Sort(this);
      }

      int IComparer<FlagsCachedValue>.Compare(FlagsCachedValue x, FlagsCachedValue y)
      {
        // A larger bit count sorts first; the subtraction cannot overflow, since counts range from
        // 0 to 64.
        return y.bitsCount - x.bitsCount;
      }

      /// <summary>
      /// Greedy decomposition: each member whose bits are all present in value is named, and its
      /// bits are then removed, so smaller members covering the same bits no longer match. With
      /// Read = 1, Write = 2 and ReadWrite = 3, the value 7 yields "ReadWrite" and leaves 4. The 4
      /// is named only if some member equals it; bits that no member covers are left out of the
      /// text.
      /// </summary>
      public string ToString(long value, string none, string separator)
      {
        List<string> result = null;
        FlagsCachedValue noneValue = null;

        foreach (FlagsCachedValue cachedValue in values)
        {
          // A zero-valued member would match any value, so it is kept only as the text for an
          // empty result.
          if(cachedValue.value == 0)
          {
            noneValue = cachedValue;
            continue;
          }

          if((value & cachedValue.value) != cachedValue.value)
            continue;

          if(result == null)
            result = new List<string>();
          result.Add(cachedValue.description ?? cachedValue.name);
          value &= ~cachedValue.value; // result is already added, so unset it in value
        }

        // Nothing matched, so the zero member's text is used if the enum has one, otherwise the
        // caller's none string.
        if(result == null)
        {
          if(noneValue != null)
            return noneValue.description ?? noneValue.name;
          
          return none;
        }

        return string.Join(separator, result);
      }
    }

    /// <summary>
    /// Adds the set-bit count that FlagsCachedType sorts by.
    /// </summary>
    private class FlagsCachedValue: EnumCachedValue
    {
      public readonly int bitsCount;

      public FlagsCachedValue(FieldInfo field): base(field)
      {
        bitsCount = (int) NumberOfSetBits(value);
      }
    }

    /// <summary>
    /// Pairs an enum value with its display text; a ComboBox shows items through ToString, so the
    /// name is what appears in the list.
    /// </summary>
    public class EnumWrapper<TEnum>
    {
      private TEnum value;
      private string name;

      public EnumWrapper(TEnum value, string name)
      {
        this.value = value;
        this.name = name;
      }

      public TEnum Value => value;

      public string Name => name;

      public override string ToString()
      {
        return name;
      }
    }

    #endregion

    /// <summary>
    /// These caches live for the whole process and are filled on the first use of each enum type.
    /// </summary>
    private static readonly Dictionary<Type, EnumCachedType> enumsCache = new Dictionary<Type, EnumCachedType>();
    private static readonly Dictionary<Type, FlagsCachedType> flagsCache = new Dictionary<Type, FlagsCachedType>();

    #region Helpers

    /// <summary>
    /// Appends one item per distinct enum value to the items already in the box, then selects the
    /// one equal to selected; if none matches, SelectedItem is set to null.
    /// </summary>
    public static void FillCombobox<E>(ComboBox comboBox, E selected) where E: struct
    {
      Dictionary<E, string> enums = GetEnumDescriptions<E>();
      EnumWrapper<E> sItem = null;
      foreach (var pair in enums)
      {
        EnumWrapper<E> eItem = new EnumWrapper<E>(pair.Key, pair.Value);
        comboBox.Items.Add(eItem);
        if(pair.Key.Equals(selected))
          sItem = eItem;
      }

      comboBox.SelectedItem = sItem;
    }

    /// <summary>
    /// Finds the item whose value, converted to int, equals selected. Every item must be an
    /// EnumWrapper&lt;E&gt;, as FillCombobox adds, or the foreach cast throws. When nothing
    /// matches, the selection is left as it was.
    /// </summary>
    public static void ComboboxSelect<E>(ComboBox comboBox, E selected) where E: struct, IConvertible
    {
      int val = Convert.ToInt32(selected);
      foreach (EnumWrapper<E> item in comboBox.Items)
        if(Convert.ToInt32(item.Value) == val)
        {
          comboBox.SelectedItem = item;
          return;
        }
    }

    /// <summary>
    /// The cache is checked before the IsEnum test, so only uncached types are validated; a
    /// non-enum type throws ArgumentException and is never cached.
    /// </summary>
    private static EnumCachedType EnsureEnumCache(Type type)
    {
      EnumCachedType value;
      if (enumsCache.TryGetValue(type, out value))
        return value;

      if (!type.IsEnum)
        throw new ArgumentException($"Type {type} should be enum.");

      value = new EnumCachedType(type);
      enumsCache.Add(type, value);

      return value;
    }

    // http://stackoverflow.com/questions/4233080/what-this-operation-does-i-clear-least-significant-1-bit-in-long
    private static long NumberOfSetBits(long i)
    {
      // Counts set bits in parallel: first per 2-bit pair, then per 4-bit group, then per byte.
      // The multiplication sums all the byte counts into the top byte, which the shift by 56
      // reads. For 0x0B (binary 1011) the result is 3.
      i = i - ((i >> 1) & 0x5555555555555555);
      i = (i & 0x3333333333333333) + ((i >> 2) & 0x3333333333333333);
      return (((i + (i >> 4)) & 0xF0F0F0F0F0F0F0F) * 0x101010101010101) >> 56;
    }

    /// <summary>
    /// Works like EnsureEnumCache, but also requires FlagsAttribute on the type itself.
    /// </summary>
    private static FlagsCachedType EnsureFlagCache(Type type)
    {
      FlagsCachedType value;
      if (flagsCache.TryGetValue(type, out value))
        return value;

      if (!type.IsEnum)
        throw new ArgumentException($"Type {type} should be enum.");
      if (type.GetCustomAttribute<FlagsAttribute>() == null)
        throw new ArgumentException($"Type {type} should be enum with {nameof(FlagsAttribute)} set");

      value = new FlagsCachedType(type);
      flagsCache.Add(type, value);

      return value;
    }

    /// <summary>
    /// Returns the first attribute of type AttributeType on the member named by value.ToString(),
    /// inherited attributes included.
    /// </summary>
    public static AttributeType GetEnumAttribute<AttributeType, EnumType>(EnumType value)
      where AttributeType : Attribute
      where EnumType : struct
    {
      // A value with no named member, such as a combination, finds no field and has no
      // attributes, so null is returned.
      object[] attributes = typeof(EnumType)
        .GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField)
        ?.GetCustomAttributes(true) ?? new object[0];

      foreach (object attr in attributes)
      {
        AttributeType result = attr as AttributeType;
        if (result != null)
          return result;
      }

      return null;
    }

    public static string GetEnumDescription<TEnum>(TEnum value, bool allowDefault = true)
      where TEnum: struct
    {
      return EnsureEnumCache(typeof(TEnum)).ToString(value, allowDefault);
    }

    /// <summary>
    /// Non-generic form for when the enum type is known only at run time; value must convert to
    /// long.
    /// </summary>
    public static string GetEnumDescription(Type enumType, object value, bool allowDefault = true)
    {
      return EnsureEnumCache(enumType).ToString(value, allowDefault);
    }

    /// <summary>
    /// The enum type is taken from value's run-time type, so value must be a boxed flags enum; a
    /// plain int would fail the IsEnum check.
    /// </summary>
    public static string GetFlagsDescription(object value, string noneString = "none", string separator = ", ")
    {
      return EnsureFlagCache(value.GetType()).ToString(Convert.ToInt64(value), noneString, separator);
    }

    /// <summary>
    /// One entry per distinct value, where the first declared member wins, mapping the enum value
    /// to its description or name; this is the list FillCombobox shows.
    /// </summary>
    public static Dictionary<TEnum, string> GetEnumDescriptions<TEnum>()
      where TEnum: struct
    {
      EnumCachedType type = EnsureEnumCache(typeof(TEnum));

      var result = new Dictionary<TEnum, string>();
      foreach(var pair in type.values)
      {
        result.Add((TEnum) pair.Value.enumValue, pair.Value.description ?? pair.Value.name);
      }

      return result;
    }

    /// <summary>
    /// Keyed by numeric value; with allowDefault false, members without a Description are left out
    /// rather than given empty text.
    /// </summary>
    public static Dictionary<long, string> GetEnumDescriptions(Type enumType, bool allowDefault = true)
    {
      EnumCachedType type = EnsureEnumCache(enumType);

      var result = new Dictionary<long, string>();
      foreach (var pair in type.values)
      {
        if (pair.Value.description != null)
          result.Add(pair.Value.value, pair.Value.description);
        else if(allowDefault)
          result.Add(pair.Value.value, pair.Value.name);
      }

      return result;
    }

    #endregion
  }
}
