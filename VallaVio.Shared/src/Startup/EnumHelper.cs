/*
 * Reflection helpers for enum-like types. They read the public static fields of a type and their
 * attributes, mostly DescriptionAttribute, to build value-to-text maps, look up single attributes,
 * and fill a WinForms ComboBox with EnumItem wrappers that pair a value with its display text.
 * FillComboBox builds on GetDescriptionMap, and SelectComboItem expects a combo box filled that
 * way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Startup
{
	public class EnumHelper
	{
		/// <summary>
		/// Appends one EnumItem per map entry, in map order, without clearing existing items.
		/// SelectedItem becomes the item whose value Equals selected, or null when none does.
		/// </summary>
		public static void FillComboBox<T>(System.Windows.Forms.ComboBox comboBox, T selected)
		{
			var dict = GetDescriptionMap<T>();

			EnumItem<T> newValue = null;
			foreach (var kv in dict)
			{
				var pair = new EnumItem<T>(kv.Key, kv.Value);
				comboBox.Items.Add(pair);
				if (kv.Key.Equals(selected))
					newValue = pair;
			}

			comboBox.SelectedItem = newValue;
		}

		/// <summary>
		/// Compares the GetHashCode of each item's value with that of t and selects the first hit;
		/// with no hit the selection is left as it was. Every item must be an EnumItem&lt;T&gt;,
		/// because the loop casts each one.
		/// </summary>
		public static void SelectComboItem<T>(System.Windows.Forms.ComboBox comboBox, T t)
		{
			foreach (EnumItem<T> item in comboBox.Items)
				if(item.Value.GetHashCode() == t.GetHashCode())
				{
					comboBox.SelectedItem=item;
					break;
				}
		}

		/// <summary>
		/// Keys are field values, and each field adds one entry per TAttr attribute it carries.
		/// Dictionary.Add throws when a value arrives twice, for example from a field with two such
		/// attributes or from two fields sharing a value.
		/// </summary>
		public static Dictionary<T, TAttr> GetValuesWithAttribute<T, TAttr>() where TAttr : Attribute
		{
			Dictionary<T, TAttr> ret = new Dictionary<T, TAttr>();
			foreach (var fieldInfo in typeof(T).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField))
				foreach (Attribute attribute in fieldInfo.GetCustomAttributes(true))
				{
					TAttr customAttribute = attribute as TAttr;
					if (customAttribute == null)
						continue;
					ret.Add((T) fieldInfo.GetValue(null), customAttribute);
				}
			return ret;
		}

		/// <summary>
		/// t.ToString() is used as the field name, so t must name a declared public static field of
		/// TEnum. Returns the first attribute assignable to TAttr, or null when the field has none.
		/// </summary>
		public static TAttr GetAttribute<TAttr, TEnum>(TEnum t) where TAttr : Attribute
		{
			FieldInfo field = typeof(TEnum).GetField(t.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
			foreach (Attribute attribute in field.GetCustomAttributes(true))
			{
				TAttr customAttribute = attribute as TAttr;
				if (customAttribute != null)
					return customAttribute;
			}
			return null;
		}

		/// <summary>
		/// Returns string.Empty when the field has no DescriptionAttribute, whereas
		/// GetDescriptionByType falls back to the value's ToString.
		/// </summary>
		public static string GetDescription<T>(T t)
		{
			FieldInfo field = typeof (T).GetField(t.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
			foreach (Attribute attribute in field.GetCustomAttributes(true))
			{
				DescriptionAttribute customAttribute = attribute as DescriptionAttribute;
				if (customAttribute != null)
					return customAttribute.Description;
			}
			return string.Empty;
		}

        public static string GetDescriptionByType(Type e, object t)
        {
            FieldInfo field = e.GetField(t.ToString(), BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField);
            foreach (Attribute attribute in field.GetCustomAttributes(true))
            {
                DescriptionAttribute customAttribute = attribute as DescriptionAttribute;
                if (customAttribute != null)
                    return customAttribute.Description;
            }
            return t.ToString();
        }

		public static Dictionary<T, string> GetDescriptionMap<T>()
		{
			var dict = new Dictionary<T, string>();
			foreach (FieldInfo memberInfo in typeof (T).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField))
			{
				bool atLeastOne = false;
				// Every member gets an entry, falling back to its name. Of aliased members with
				// equal values, the first declared one is kept.
				T val = (T) memberInfo.GetValue(null);
				foreach (Attribute attribute in memberInfo.GetCustomAttributes(true))
				{
					DescriptionAttribute attr = attribute as DescriptionAttribute;
					if (attr != null)
					{
						if (!dict.ContainsKey(val))
							dict.Add(val, attr.Description);
						atLeastOne = true;
					}
				}
				if (!atLeastOne && !dict.ContainsKey(val))
					dict.Add(val, val.ToString());
			}
			return dict;
		}

		/// <summary>
		/// Only fields with a DescriptionAttribute get an entry, keyed by the GetHashCode of their
		/// value. The first description on a field wins, and a second field with the same key makes
		/// Add throw.
		/// </summary>
		public static Dictionary<int, string> GetDescriptionMapByValue(Type e)
		{
			var dict = new Dictionary<int, string>();
			foreach (FieldInfo fieldInfo in e.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField))
			{
				int val = fieldInfo.GetValue(null).GetHashCode();
				foreach (Attribute attribute in fieldInfo.GetCustomAttributes(true))
				{
					DescriptionAttribute attr = attribute as DescriptionAttribute;
					if (attr != null)
					{
						dict.Add(val, attr.Description);
						break;
					}
				}
			}
			return dict;
		}


		public class EnumItem<T>
		{
			public EnumItem(T t, string s)
			{
				_value = t;
				_description = s;
			}

			public T Value
			{
				get { return _value; }
			}

			public string Text
			{
				get { return _description; }
			}

			/// <summary>
			/// Returning the description makes a ComboBox display the text rather than the value.
			/// </summary>
			public override string ToString()
			{
				return _description;
			}

			private readonly T _value;
			private readonly string _description;
		}
	}
}
