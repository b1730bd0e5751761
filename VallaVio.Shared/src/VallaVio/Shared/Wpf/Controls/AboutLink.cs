/*
 * Button-based link with a header, an icon geometry and an address. Each change of Url copies the
 * new value into CommandParameter, so a command bound to the link receives the address when the
 * link is clicked.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace VallaVio.Shared.Wpf.Controls {
  public class AboutLink: ButtonBase {
    public static readonly DependencyProperty HeaderProperty
      = DependencyProperty.Register("Header", typeof(string), typeof(AboutLink));

    /// <summary>
    /// Writes CommandParameter as a local value. A later Url change replaces a parameter set
    /// separately, and setting CommandParameter after Url replaces the address.
    /// </summary>
    private static void Url_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e) {
      if (!(dependencyObject is AboutLink))
        return;

      var link = (AboutLink)dependencyObject;
      link.CommandParameter = e.NewValue;
    }

    public static readonly DependencyProperty UrlProperty
      = DependencyProperty.Register("Url", typeof(string), typeof(AboutLink), new PropertyMetadata {
          PropertyChangedCallback = Url_Changed
      });

    public static readonly DependencyProperty IconProperty
      = DependencyProperty.Register("Icon", typeof(Geometry), typeof(AboutLink));

    public string Header {
      get { return (string)GetValue(HeaderProperty); }
      set { SetValue(HeaderProperty, value); }
    }

    public string Url {
      get { return (string)GetValue(UrlProperty); }
      set { SetValue(UrlProperty, value); }
    }

    public Geometry Icon {
      get { return GetValue(IconProperty) as Geometry; }
      set { SetValue(IconProperty, value); }
    }
  }
}
