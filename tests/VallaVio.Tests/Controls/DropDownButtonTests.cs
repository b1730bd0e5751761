/*
 * Checks that a click on a DropDownButton opens its menu with the menu's top-left at the button's
 * bottom-left on screen. Choosing an item must close the menu, and the button's own Click event
 * must not be raised.
 */
using System.Drawing;
using System.Windows.Forms;
using VallaVio.Shared.Controls;
using Xunit;

namespace VallaVio.Tests.Controls
{
  public class DropDownButtonTests
  {
    [Fact]
    public void ClickOpensTheMenuBelowTheButton()
    {
      var form = new Form { Width = 300, Height = 200 };
      var menu = new ContextMenuStrip();
      menu.Items.Add("First");
      var button = new DropDownButton { Text = "Actions", Location = new Point(20, 30), Size = new Size(100, 25), DropDownMenu = menu };
      form.Controls.Add(button);
      bool clicked = false;
      button.Click += (s, e) => clicked = true;
      Point below = Point.Empty;

      XInput.Run(form, () =>
      {
        below = button.PointToScreen(new Point(0, button.Height));
        XInput.Click(button.PointToScreen(new Point(10, 10)));
        Assert.True(menu.Visible);
        Assert.Equal(below, menu.Bounds.Location);
        // Clicks 5 pixels into the first item.
        XInput.Click(menu.PointToScreen(new Point(20, menu.Items[0].Bounds.Y + 5)));
        Assert.False(menu.Visible);
      });

      Assert.False(clicked);
    }
  }
}
