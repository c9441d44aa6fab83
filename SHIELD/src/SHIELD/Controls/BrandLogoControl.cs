using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SHIELD.Controls
{
    /// <summary>
    /// The brand logo shown over the players.
    /// </summary>
    public class BrandLogoControl : Image
    {
        public BrandLogoControl()
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Images/brand_logo.png"));
            Stretch = Stretch.Uniform;
            Opacity = 0.5;
        }
    }
}
