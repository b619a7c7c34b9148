// Stand-in for Rg.Plugins.Popup (the package is not served): only the members this code base
// calls. A popup is a content page (the navigation pushes it modally); its animation is kept
// as set, with no platform to play it.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public Animations.ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }

    public class ScaleAnimation
    {
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
    }
}
