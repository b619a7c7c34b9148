/*
 * Builds, in code, the two row templates of the validation page: one row per error item and one
 * row per certificate detail item, each colored from resources looked up by key. Nested classes s
 * and t expose LoadDataTemplate, so a template can call back into the page instance to build each
 * row. Resource lookup checks the page's own dictionary first, then the application's, and throws
 * when neither has the key.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidationPage : ContentPage
    {
        private object LoadErrorTemplate()
        {
            var errorLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 5),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindStaticResource("ButtonBackgroundRedColor"),
                VerticalOptions = LayoutOptions.Center
            };
            // Binding path "." binds the label text to the whole item, so each error item is shown
            // as it is, for example a plain string.
            errorLabel.SetBinding(Label.TextProperty, ".");

            return new ViewCell { View = errorLabel };
        }

        private object LoadCertificateDetailTemplate()
        {
            // Reads ShowCertificateDetails from the binding context of the nearest ancestor
            // StackLayout, so one page-level flag collapses or reveals every detail row at once.
            var hiddenTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding(
                    "BindingContext.ShowCertificateDetails",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(StackLayout))),
                Value = "False"
            };
            // When that flag is False, a zero height request and a zero margin collapse the row
            // while it stays in the list.
            hiddenTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
            hiddenTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });

            var rowStyle = new Style(typeof(StackLayout));
            rowStyle.Triggers.Add(hiddenTrigger);

            // A label with no text, 2 wide and filled vertically, which shows only as a colored
            // bar.
            var marker = new Label
            {
                BackgroundColor = (Color)FindStaticResource("TextColor4"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 2
            };

            var descriptionLabel = new Label
            {
                TextColor = (Color)FindStaticResource("TextColor3")
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            var valueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)FindStaticResource("TextColor1")
            };
            valueLabel.SetBinding(Label.TextProperty, "Value");

            var textLayout = new StackLayout { Padding = new Thickness(15, 5) };
            textLayout.Children.Add(descriptionLabel);
            textLayout.Children.Add(valueLabel);

            // Both children share the grid's single default cell, so the text overlaps the bar and
            // relies on its 15-unit horizontal padding to stay clear of it.
            var grid = new Grid();
            grid.Children.Add(marker);
            grid.Children.Add(textLayout);

            var row = new StackLayout
            {
                Margin = new Thickness(10, 5),
                BackgroundColor = (Color)FindStaticResource("ElementBackgroundColor2"),
                Style = rowStyle
            };
            row.Children.Add(grid);

            return row;
        }

        /// <summary>Loads the row of the reasons list (InitializeComponent sets its fields).</summary>
        private class s
        {
            public object[] parentValues;
            public ValidationPage root;
            public object LoadDataTemplate() => root.LoadErrorTemplate();
        }

        /// <summary>Loads the row of the certificate details.</summary>
        private class t
        {
            public object[] parentValues;
            public ValidationPage root;
            public object LoadDataTemplate() => root.LoadCertificateDetailTemplate();
        }

        /// <summary>
        /// Callers cast the result to Color, so a value of another type fails at the cast, not
        /// here.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // A missing key stops the template from being built instead of falling back to a
            // default color.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
