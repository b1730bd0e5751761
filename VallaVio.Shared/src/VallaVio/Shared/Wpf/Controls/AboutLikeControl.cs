/*
 * Button-based control that holds the data for a like button: a Geometry glyph, a likes count and
 * the text for the liked state. It adds no behaviour to ButtonBase; its properties only hold
 * values. LikedText is "Thank you!" until set.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace VallaVio.Shared.Wpf.Controls {
  public class AboutLikeControl: ButtonBase {
    public static readonly DependencyProperty GlyphProperty
      = DependencyProperty.Register("Glyph", typeof(Geometry), typeof(AboutLikeControl));

    public Geometry Glyph {
      get { return GetValue(GlyphProperty) as Geometry; }
      set { SetValue(GlyphProperty, value); }
    }

    /// <summary>
    /// Registered as string, so the count must arrive already formatted by the caller.
    /// </summary>
    public static readonly DependencyProperty LikesCountProperty
      = DependencyProperty.Register("LikesCount", typeof(string), typeof(AboutLikeControl));

    public string LikesCount {
      get { return GetValue(LikesCountProperty) as string; }
      set { SetValue(LikesCountProperty, value); }
    }

    public static readonly DependencyProperty LikedTextProperty
      = DependencyProperty.Register("LikedText", typeof(string), typeof(AboutLikeControl),
           new PropertyMetadata("Thank you!"));

    public string LikedText {
      get { return GetValue(LikedTextProperty) as string; }
      set { SetValue(LikedTextProperty, value); }
    }
  }
}
