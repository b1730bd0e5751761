/*
 * Drives a BrokenListView inside a real form, mostly with faked pointer and key input through
 * XInput, and checks its painting by reading screen pixels. Each list event is recorded as a short
 * string in arrival order, so a test can assert the exact sequence of selections, checkbox toggles
 * and column clicks. Fill builds the content, RowOf finds an item's screen point by hit-testing,
 * and XInput.Run performs the steps one per timer tick inside the message loop. Assertions on the
 * recorded events come after Run returns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VallaVio.Shared.Controls;
using Xunit;

namespace VallaVio.Tests.Controls
{
  public class BrokenListViewTests
  {
    /// <summary>
    /// xUnit creates a fresh instance for each test, so every test starts with its own form, list
    /// and empty event record.
    /// </summary>
    readonly Form form = new Form { Width = 500, Height = 400 };
    readonly BrokenListView list = new BrokenListView { Dock = DockStyle.Fill };
    readonly List<string> events = new List<string>();

    public BrokenListViewTests()
    {
      form.Controls.Add(list);
      // A cleared selection arrives with a null item and is recorded as "select " with nothing
      // after it.
      list.ItemSelected += (s, e) => events.Add("select " + e.Item?.Text);
      list.CheckedChanged += (s, e) => events.Add("check " + e.Item.Text + " " + e.Item.IsChecked);
      list.ColumnClick += (s, e) => events.Add("column " + e.ColumnIndex);
    }

    /// <summary>
    /// With columnsAndGroups, three columns, checkboxes and two groups are added, and item i goes
    /// into group i / 3: items 0 to 2 land in One and items 3 to 5 in Two. With groups on, count
    /// must therefore stay at 6 or below. Every item gets two subitems either way.
    /// </summary>
    void Fill(int count, bool columnsAndGroups)
    {
      if (columnsAndGroups)
      {
        list.Columns.Add("Name");
        list.Columns.Add("Size");
        list.Columns.Add("Kind");
        list.ShowGroups = true;
        list.ShowCheckboxes = true;
        list.Groups.Add("One");
        list.Groups.Add("Two");
      }

      for (int i = 0; i < count; i++)
      {
        var item = list.Items.Add("Item " + i);
        item.Subitems.Add(i + " KB");
        item.Subitems.Add("Kind " + i);
        if (columnsAndGroups)
          item.Group = list.Groups[i / 3];
      }
    }

    /// <summary>
    /// Client point of the row of an item (rows and group headers are one font line and some
    /// padding high, so the centre of the item's cached row is found by hit-testing).
    /// </summary>
    Point RowOf(int index)
    {
      // Scans the client area top to bottom and takes the first y that hits the item, which is its
      // top edge; the 4 extra pixels move the point inside the row.
      for (int y = 0; y < list.ClientSize.Height; y++)
        if (list.GetItemIndexAt(150, y) == index)
          return list.PointToScreen(new Point(150, y + 4));
      throw new Xunit.Sdk.XunitException("no row for item " + index);
    }

    [Fact]
    public void PaintsAndTakesClicksKeysAndRemovals()
    {
      Fill(6, true);
      Point header = Point.Empty;

      XInput.Run(form,
        () =>
        {
          // 8 pixels above the client area lies inside the header strip.
          header = list.PointToScreen(new Point(0, -8));
          // The header strip is painted above the client area, in another colour than the rows.
          Assert.True(list.Height - list.ClientSize.Height >= list.Font.Height);
          Assert.NotEqual(XInput.Pixel(list.PointToScreen(new Point(400, 300))), XInput.Pixel(new Point(header.X + 50, header.Y)));
          // Columns are 100 pixels wide by default (see the resize test), so x 250 falls in the
          // third column and records "column 2".
          XInput.Click(new Point(header.X + 250, header.Y));
          XInput.Click(RowOf(4));
          Assert.Same(list.Items[4], list.SelectedItem);
          Assert.Equal(Color.FromArgb(SystemColors.Highlight.ToArgb()), XInput.Pixel(RowOf(4)));
        },
        () => XInput.Key(XInput.Space),
        () => XInput.Key(XInput.Down),
        () => XInput.Key(XInput.Up),
        () => XInput.Key(XInput.Up),
        () => list.Items.RemoveAt(3));

      // Traced: the header click gives column 2, the row click selects Item 4, Space checks it,
      // Down moves to Item 5, and the two Ups move to Item 4 and then Item 3. Removing the
      // selected Item 3 then moves the selection onto Item 4, which takes its slot.
      Assert.Equal(new[] { "column 2", "select Item 4", "check Item 4 True", "select Item 5", "select Item 4", "select Item 3", "select Item 4" }, events);
      Assert.Equal("Item 4", list.SelectedItem.Text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HoveringAndDraggingAHeaderBorderResizesOnlyWhenColumnsResize(bool columnsResize)
    {
      Fill(2, true);
      list.ColumnsResize = columnsResize;
      Cursor hovered = null;

      XInput.Run(form, () =>
      {
        // x 100 is the border between the first and second 100-pixel columns; the pointer first
        // comes from 30 pixels to the left, so the hover is a fresh entry onto the border.
        Point border = list.PointToScreen(new Point(100, -8));
        XInput.Move(new Point(border.X - 30, border.Y));
        XInput.Move(border);
        hovered = list.Cursor;
        XInput.Button(true);
        XInput.Move(new Point(border.X + 40, border.Y + 30));
        XInput.Button(false);
      });

      Assert.Equal(columnsResize ? Cursors.VSplit : Cursors.Default, hovered);
      // Dragging 40 pixels right widens the first column to 140 only when resizing is allowed.
      // Otherwise the press at x 100 lands in the second column and counts as a click on it,
      // "column 1".
      Assert.Equal(new[] { columnsResize ? 140 : 100, 100, 100 }, new[] { list.Columns[0].Width, list.Columns[1].Width, list.Columns[2].Width });
      Assert.Equal(columnsResize ? new string[0] : new[] { "column 1" }, events);
    }

    [Fact]
    public void HoveringARowShowsItsToolTip()
    {
      // Another list's ShowToolTip = false must not carry over to this list, which the assertion
      // after Run checks.
      using (BrokenListView other = new BrokenListView())
        other.ShowToolTip = false;
      Fill(2, false);
      list.Items[1].ToolTipText = "Second item's tip";
      list.ShowToolTip = true;
      bool tipShown = false;

      XInput.Run(form, () =>
      {
        // Active first, then from one row to the other, so the hover on the tipped row is new.
        XInput.MakeActive(form);
        XInput.Move(RowOf(0));
        Point row = RowOf(1);
        XInput.Move(row);
        // Waits 1.5 seconds so the tip has time to appear before pixels are sampled.
        XInput.Pump(1500);
        // The tip's box opens below the pointer, in the Info colour the list's rows never use.
        tipShown = Enumerable.Range(0, 40).Any(dy => XInput.Pixel(new Point(row.X + 40, row.Y + dy)) == Color.FromArgb(SystemColors.Info.ToArgb()));
      });

      Assert.True(list.ShowToolTip);
      Assert.True(tipShown);
    }

    [Fact]
    public void KeysStartFromTheEndsWhenNothingIsSelected()
    {
      Fill(4, false);

      XInput.Run(form,
        () => list.Focus(),
        () => XInput.Key(XInput.Down),
        () => list.SelectedIndex = -1,
        () => XInput.Key(XInput.Up),
        () => { });

      Assert.Equal(new[] { "select Item 0", "select ", "select Item 3" }, events);
    }

    [Fact]
    public void RemovalsKeepTheSelectionOnItsItemOrItsSlot()
    {
      Fill(4, false);
      form.Show();
      list.SelectedIndex = 2;

      // Removing a row before the selection shifts its index from 2 to 1 but keeps the same item
      // selected.
      list.Items.RemoveAt(0);
      Assert.Equal("Item 2", list.SelectedItem.Text);

      list.Items.Insert(0, new BrokenListItem("New"));
      Assert.Equal("Item 2", list.SelectedItem.Text);

      // Removing the selected Item 2 from New, 1, 2, 3 hands its index 2 to Item 3. Removing Item
      // 3, now the last row, leaves index 2 out of range, so the selection falls back to the new
      // last item, Item 1.
      list.Items.Remove(list.SelectedItem);
      Assert.Equal("Item 3", list.SelectedItem.Text);

      list.Items.Remove(list.SelectedItem);
      Assert.Equal("Item 1", list.SelectedItem.Text);

      list.Items.Clear();
      Assert.Null(list.SelectedItem);
      Assert.Equal(-1, list.SelectedIndex);
      form.Dispose();
    }

    [Fact]
    public void RowsShowWithoutColumns()
    {
      Fill(1, false);

      XInput.Run(form, () =>
      {
        list.SelectedIndex = 0;
        XInput.Pump();
        // With no columns the row still spans the width, so x 200 in the first row shows the
        // highlight.
        Assert.Equal(Color.FromArgb(SystemColors.Highlight.ToArgb()), XInput.Pixel(list.PointToScreen(new Point(200, 3))));
      });
    }

    [Fact]
    public void LayoutFollowsShowGroupsAndHeaderStyleChanges()
    {
      Fill(6, true);
      form.Show();
      XInput.Pump();

      // Turning groups off and on must rebuild the layout, so group Two's header can again be
      // found by hit-testing.
      list.ShowGroups = false;
      list.ShowGroups = true;
      Assert.Contains(Enumerable.Range(0, list.ClientSize.Height), y => list.GetGroupAt(150, y) == list.Groups[1]);

      int withHeader = list.ClientSize.Height;
      // Without the header strip, the client area grows by the strip's height.
      list.ColumnHeaderStyle = ColumnHeaderStyle.None;
      XInput.Pump();
      Assert.True(list.ClientSize.Height > withHeader);
      form.Dispose();
    }

    [Fact]
    public void AScrolledFirstCellStaysInItsColumn()
    {
      list.Columns.Add("Name");
      list.Items.Add(new string('W', 40));
      form.Show();

      // Scrolled 50 pixels to the right: the 100-pixel first column ends at x 50.
      using (Bitmap bitmap = new Bitmap(300, 20))
      {
        using (Graphics g = Graphics.FromImage(bitmap))
          list.Items[0].DrawItem(g, new Rectangle(-50, 0, 300, 20), 0);
        // The 40 W's are wider than their column. Pixels 55 to 154 lie right of where the scrolled
        // column ends at x 50 and must hold no dark pixel, so the text is clipped to its column.
        Assert.DoesNotContain(Enumerable.Range(55, 100), x => Enumerable.Range(0, 20).Any(y => bitmap.GetPixel(x, y).GetBrightness() < 0.5f));
      }
      form.Dispose();
    }

    [Fact]
    public void AutosizeColumnsShareTheWidthLeftByFixedOnes()
    {
      Fill(1, true);
      list.Columns[2].MinWidth = 300;
      list.Columns[1].Autosize = true;
      list.Columns[2].Autosize = true;
      form.Show();
      XInput.Pump();

      // Worked example for a client width of 480: column 0 keeps its fixed 100, leaving 380.
      // Column 1 gets 190, and column 2's equal share of 190 is raised to its MinWidth of 300,
      // giving a scroll width of 590. Column 1 keeps half of what is left, not what remains after
      // column 2's minimum.
      int left = list.ClientSize.Width - 100;
      Assert.Equal(left / 2, list.Columns[1].Width);
      Assert.Equal(300, list.Columns[2].Width);
      Assert.Equal(100 + left / 2 + 300, list.AutoScrollMinSize.Width);
      form.Dispose();
    }
  }
}
