/*
 * Compares three enum helpers that fill a ComboBox from an enum. Each must list members in
 * declaration order, showing a Description attribute where one exists and the member name
 * otherwise, and must select the given value. Flag combinations are described as the set members'
 * texts joined with ", ".
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace VallaVio.Tests.Controls
{
  public class EnumHelperTests
  {
    [Flags]
    public enum Access
    {
      [Description("Read access")] Read = 1,
      [Description("Write access")] Write = 2,
      Execute = 4
    }

    static string[] Texts(ComboBox box) => box.Items.Cast<object>().Select(i => i.ToString()).ToArray();

    [Fact]
    public void FillsAComboBoxWithDescriptionsAndSelects()
    {
      var box = new ComboBox();
      VallaVio.Shared.EnumHelper.FillCombobox(box, Access.Write);
      Assert.Equal(new[] { "Read access", "Write access", "Execute" }, Texts(box));
      Assert.Equal("Write access", box.SelectedItem.ToString());
      VallaVio.Shared.EnumHelper.ComboboxSelect(box, Access.Execute);
      // Items are EnumWrapper objects whose Value holds the enum member and whose ToString gives
      // the shown text.
      Assert.Equal(Access.Execute, ((VallaVio.Shared.EnumHelper.EnumWrapper<Access>)box.SelectedItem).Value);

      var other = new ComboBox();
      VallaVio.Shared.Enums.EnumHelper.FillCombobox(other, Access.Read);
      Assert.Equal(Texts(box), Texts(other));
      Assert.Equal("Read access", other.SelectedItem.ToString());
      var third = new ComboBox();
      Startup.EnumHelper.FillComboBox(third, Access.Write);
      Assert.Equal(Texts(box), Texts(third));
      Startup.EnumHelper.SelectComboItem(third, Access.Execute);
      Assert.Equal("Execute", third.SelectedItem.ToString());

      Assert.Equal("Read access, Execute", VallaVio.Shared.EnumHelper.FlagsDescription(Access.Read | Access.Execute));
      Assert.Equal("Read access, Execute", VallaVio.Shared.Enums.EnumHelper.GetFlagsDescription(Access.Read | Access.Execute));
      // HitTestResult has members that share a value (HTSIZE is HTGROWBOX).
      Assert.Equal("HTCLIENT", VallaVio.Shared.Enums.EnumHelper.GetEnumDescription(VallaVio.Shared.HitTestResult.HTCLIENT));
      var hits = new ComboBox();
      VallaVio.Shared.EnumHelper.FillCombobox(hits, VallaVio.Shared.HitTestResult.HTCLIENT);
      // Filling the same box again, through the other helper, must still leave HTCLIENT selected,
      // even though HitTestResult has members that share a value.
      Startup.EnumHelper.FillComboBox(hits, VallaVio.Shared.HitTestResult.HTCLIENT);
      Assert.Equal("HTCLIENT", hits.SelectedItem.ToString());
    }
  }
}
