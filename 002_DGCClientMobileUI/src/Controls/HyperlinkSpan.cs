/*
 * Provides a text span, drawn underlined in blue, that opens its Url with the platform launcher
 * when tapped.
 */
namespace DGC.Client.Mobile.UI.Controls
{
    using System;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class HyperlinkSpan : Span
    {
        /// <summary>
        /// Bindable so the link address can come from XAML or a data binding.
        /// </summary>
        public static readonly BindableProperty UrlProperty = BindableProperty
            .Create(nameof(Url), typeof(string), typeof(HyperlinkSpan));

        public string Url
        {
            get => (string)this.GetValue(UrlProperty);
            set => this.SetValue(UrlProperty, value);
        }

        /// <summary>
        /// The command reads Url at tap time, not here, so a value bound after construction is
        /// still used.
        /// </summary>
        public HyperlinkSpan()
        {
            // underline
            this.TextDecorations = TextDecorations.Underline;

            // blue color
            this.TextColor = Color.Blue;

            // set tap command
            this.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await Launcher.OpenAsync(this.Url))
            });
        }
    }
}
