/*
 * Event data holding the index of a clicked column, set at construction and read-only afterwards.
 */
namespace VallaVio.Shared.Controls {
  using System;

  public class ColumnClickEventArgs: EventArgs {
    private int columnIndex;

    public ColumnClickEventArgs(int columnIndex) {
      this.columnIndex = columnIndex;
    }

    public int ColumnIndex {
      get { return columnIndex; }
    }
  }
}
