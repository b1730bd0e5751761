/*
 * Mutable holder for one Color, used as the item type of highlight collections; ToString shows the
 * color.
 */
namespace VallaVio.Shared.Controls {
  using System.Drawing;

  public class ListHighlight {
    private Color color;

    public ListHighlight() {
    }

    public ListHighlight(Color color) {
      Color = color;
    }

    public Color Color {
      get { return color; }
      set { color = value; }
    }

    public override string ToString() {
      return color.ToString();
    }
  }
}
