/*
 * Reads enum members through reflection, treating each public static field of the enum type as one
 * member, and maps each to the text of its DescriptionAttribute. When a member has no description,
 * the methods fall back to its name or to an empty string, depending on the method. FillCombobox
 * builds a ComboBox list from GetEnumDescriptions, wrapping each value in EnumWrapper so the list
 * shows its description through ToString. ComboboxSelect later finds an item by its numeric value.
 * FlagsDescription turns a combined flags value into a joined list of member texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace VallaVio.Shared
{
  public class EnumHelper
  {
    #region Public structs
    /// <summary>
    /// Pairs an enum value with its display text; ComboBox items show the text because ToString
    /// returns it.
    /// </summary>
    public class EnumWrapper<E>
    {
      private E value;
      private String name;

      public EnumWrapper(E value, String name)
      {
        this.value = value;
        this.name = name;
      }

      public E Value
      {
        get { return value; }
      }

      public String Name
      {
        get { return name; }
      }

      public override string ToString()
      {
        return name;
      }
    }
    #endregion public structs

    #region Fill methods
    /// <summary>
    /// Items are appended to whatever the ComboBox already holds; if no member equals selected,
    /// SelectedItem is set to null.
    /// </summary>
    public static void FillCombobox<E>(ComboBox comboBox, E selected) where E: struct
    {
      // get items
      Dictionary<E, String> values = GetEnumDescriptions<E>();
      
      // fill and index
      EnumWrapper<E> selectedItem = null;
      foreach (KeyValuePair<E, String> pair in values)
      {
        EnumWrapper<E> item = new EnumWrapper<E>(pair.Key, pair.Value);
        comboBox.Items.Add(item);
        
        if (pair.Key.Equals(selected))
          selectedItem = item;
      }

      comboBox.SelectedItem = selectedItem;
    }

    public static void ComboboxSelect<E>(ComboBox comboBox, E selected) where E: struct, IConvertible
    {
      // Values are compared as Int32, so every item in the ComboBox must be an EnumWrapper<E>; if
      // nothing matches, the current selection stays as it is.
      int ivalue = selected.ToInt32(null);
      foreach (EnumWrapper<E> i in comboBox.Items)
      {
        if (i.Value.ToInt32(null) == ivalue)
        {
          comboBox.SelectedItem = i;
          return;
        }
      }
    }
    #endregion Fill methods

    #region Helper methods
    public static Dictionary<EnumType, AttributeType> GetEnumAttributes<EnumType, AttributeType>() where EnumType: struct where AttributeType: Attribute
    {
      Dictionary<EnumType, AttributeType> result = new Dictionary<EnumType, AttributeType>();

      // The public static fields of an enum are exactly its named members; the instance value__
      // field is excluded.
      FieldInfo[] fields = typeof(EnumType).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
      foreach (FieldInfo field in fields)
      {
        foreach (object attribute in field.GetCustomAttributes(true))
        {
          AttributeType casted = attribute as AttributeType;
          if (casted == null)
            continue;

          EnumType enumValue = (EnumType) field.GetValue(null);
          // Dictionary.Add throws ArgumentException if two members share a value and both carry
          // the attribute, or if one member carries it twice.
          result.Add(enumValue, casted);
        }
      }

      return result;
    }

    public static AttributeType GetEnumAttribute<AttributeType, EnumType>(EnumType value) where AttributeType : Attribute where EnumType : struct
    {
      // The value's ToString name is looked up as a field, so value has to be a single named
      // member, not a combination or an undefined number.
      object[] attrs = typeof(EnumType).GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField).GetCustomAttributes(true);

      foreach (object attr in attrs)
      {
        AttributeType casted = attr as AttributeType;
        if (casted != null)
          return casted;
      }

      return null;
    }

    public static String GetEnumDescription<EnumType>(EnumType value) where EnumType: struct
    {
      object[] attrs = typeof(EnumType).GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField).GetCustomAttributes(true);

      foreach (object attr in attrs)
      {
        DescriptionAttribute desc = attr as DescriptionAttribute;
        if (desc != null)
          return desc.Description;
      }

      // Unlike the Type overload, a member without a description yields String.Empty here rather
      // than its name.
      return String.Empty;
    }

    public static String GetEnumDescription(Type enumType, Object value)
    {
      object[] attrs = enumType.GetField(value.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField).GetCustomAttributes(true);

      foreach (object attr in attrs)
      {
        DescriptionAttribute desc = attr as DescriptionAttribute;
        if (desc != null)
          return desc.Description;
      }

      return value.ToString();
    }

    public static Dictionary<EnumType, String> GetEnumDescriptions<EnumType>() where EnumType: struct
    {
      Dictionary<EnumType, String> result = new Dictionary<EnumType, string>();

      FieldInfo[] fields = typeof(EnumType).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
      foreach (FieldInfo field in fields)
      {
        bool hasDesc = false;

        // get point
        EnumType point = (EnumType) field.GetValue(null);
        foreach (object attr in field.GetCustomAttributes(true))
        {
          DescriptionAttribute desc = attr as DescriptionAttribute;
          if (desc == null)
            continue;
          
          // Of members sharing a value, the first declared one is kept.
          if (!result.ContainsKey(point))
            result.Add(point, desc.Description);
          hasDesc = true;
        }

        // Every member ends up in the result: its description when present, otherwise its name, so
        // a plain member Red maps to "Red".
        if (!hasDesc && !result.ContainsKey(point))
          result.Add(point, point.ToString());
      }

      return result;
    }

    public static String FlagsDescription<EnumType>(EnumType value, String noneString = "none", String separator = ", ") where EnumType : struct, IConvertible
    {
      // Zero is handled first because no member can match it with the bit test below.
      if (value.ToInt32(null) == 0)
        return noneString;

      List<String> parts = new List<string>();

      int intValue = value.ToInt32(null);

      FieldInfo[] fields = typeof(EnumType).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
      foreach (FieldInfo field in fields)
      {
        // get point
        EnumType point = (EnumType) field.GetValue(null);
        int pointInt = point.ToInt32(null);
        // A member is listed when it shares any bit with value. For members A = 1, B = 2, C = 4
        // and value 5, A and C match, giving "A, C" with the default separator. A zero member
        // never matches, and a combined member that overlaps value is listed as well.
        if ((intValue & pointInt) != 0)
        {
          bool found = false;
          foreach (object attr in field.GetCustomAttributes(true))
          {
            DescriptionAttribute desc = attr as DescriptionAttribute;
            if (desc == null)
              continue;

            parts.Add(desc.Description);
            found = true;
            // Only the first DescriptionAttribute of a member is used.
            break;
          }

          if (!found)
            parts.Add(point.ToString());
        }
      }

      return String.Join(separator, parts);
    }

    /// <summary>
    /// Keys are Int32 values; members without a DescriptionAttribute are left out, and Add throws
    /// ArgumentException when two described members share a value.
    /// </summary>
    public static Dictionary<int, String> GetEnumDescriptions(Type enumType)
    {
      Dictionary<int, String> result = new Dictionary<int, string>();

      FieldInfo[] fields = enumType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
      foreach (FieldInfo field in fields)
      {
        // get point
        int point = ((IConvertible) field.GetValue(null)).ToInt32(null);
        foreach (object attr in field.GetCustomAttributes(true))
        {
          DescriptionAttribute desc = attr as DescriptionAttribute;
          if (desc == null)
            continue;

          result.Add(point, desc.Description);
          break;
        }
      }

      return result;
    }
    #endregion Helper methods
  }
}
