/*
 * Builds the wallet page in code: a header, a certificate list, and a welcome panel and footer
 * shown when CertificatesExist is false, all inside a pull-to-refresh scroll view.
 */
using DGC.Client.Mobile.UI.ValueConverters;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WMainPage : ContentPage
    {
        private StackLayout webViewAnchor;

        private void InitializeComponent()
        {
            Resources.Add("negateConverter", new NegateValueConverter());
            Resources.Add("titleConverter", new DGCTitleConverter());
            Resources.Add("titleString", "Моји сертификати");
            Resources.Add("addDGCString", "ДОДАЈТЕ СЕРТИФИКАТ");

            var negateConverter = (IValueConverter)FindResource("negateConverter");

            this.SetBinding(TitleProperty, "Title");
            BackgroundColor = (Color)FindResource("BodyBackgroundColor2");

            // Header
            webViewAnchor = new StackLayout { StyleId = "webViewAnchor" };
            // CertLogicEvaluator finds the anchor by name on the page.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("webViewAnchor", webViewAnchor);

            var titleLabel = new Label
            {
                FontFamily = "MontSemiBold",
                FontSize = (double)FindResource("TextSize4"),
                HorizontalOptions = LayoutOptions.Center,
                Text = (string)FindResource("titleString"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(IsVisibleProperty, "CertificatesExist");

            var helpButton = new ImageButton
            {
                Padding = new Thickness(0, 0, 15, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                Source = "ic_help",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50
            };
            helpButton.SetBinding(ImageButton.CommandProperty, "ManualsCommand");

            var header = new Grid
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)FindResource("PrimaryBackgroundColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(header, 0);
            header.Children.Add(titleLabel);
            header.Children.Add(helpButton);

            // Certificate list
            var certificateList = new ListView
            {
                BackgroundColor = (Color)FindResource("BodyBackgroundColor2"),
                RowHeight = 90,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(LoadCertificateTemplate)
            };
            Grid.SetRow(certificateList, 1);
            certificateList.SetBinding(IsVisibleProperty, "CertificatesExist");
            certificateList.ItemTapped += tappedItem;
            certificateList.SetBinding(ListView.ItemsSourceProperty, "UserCertificates");

            // Welcome panel shown when there are no certificates
            var welcomeContent = new StackLayout { VerticalOptions = LayoutOptions.Center };
            welcomeContent.Children.Add(new Image
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                Source = "logo_home",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 50
            });
            welcomeContent.Children.Add(new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = "MontMedium",
                FontSize = (double)FindResource("TextSize1"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Text = "Мој ЕУ"
            });
            welcomeContent.Children.Add(new Label
            {
                Margin = OnPlatformValue(new Thickness(0, -6, 0, 0), new Thickness(0, -9, 0, 0)),
                FontAttributes = FontAttributes.Bold,
                FontFamily = "MontMedium",
                FontSize = (double)FindResource("TextSize1"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Text = "Дигитални зелени сертификат"
            });
            welcomeContent.Children.Add(new Label
            {
                Margin = new Thickness(20, 30),
                FontSize = (double)FindResource("TextSize4"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Text = "Добро дошли у апликацију Мој ЕУ ДЗС за чување сертификата о резултатима тестирања, вакцинације и опоравка од заразне болести COVID-19."
            });

            var welcomeFrame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)FindResource("PrimaryBackgroundColor"),
                CornerRadius = 0,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = welcomeContent
            };
            welcomeFrame.SetBinding(IsVisibleProperty, new Binding("CertificatesExist", converter: negateConverter));

            // Footer
            var roundedFrame = new Frame
            {
                Padding = new Thickness(0),
                BackgroundColor = (Color)FindResource("PrimaryBackgroundColor"),
                CornerRadius = 30,
                HasShadow = false,
                HeightRequest = 90,
                VerticalOptions = LayoutOptions.Start
            };
            roundedFrame.SetBinding(IsVisibleProperty, new Binding("CertificatesExist", converter: negateConverter));

            var noCertificatesTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("CertificatesExist"),
                Value = "False"
            };
            noCertificatesTrigger.Setters.Add(new Setter
            {
                Property = BackgroundColorProperty,
                Value = FindResource("PrimaryBackgroundColor")
            });

            var addButtonContainerStyle = new Style(typeof(StackLayout));
            addButtonContainerStyle.Setters.Add(new Setter
            {
                Property = BackgroundColorProperty,
                Value = FindResource("BodyBackgroundColor2")
            });
            addButtonContainerStyle.Triggers.Add(noCertificatesTrigger);

            var addCertificateButton = new Button
            {
                Margin = new Thickness(0, 10),
                Padding = new Thickness(15, 5),
                BackgroundColor = (Color)FindResource("ButtonBackgroundGreenColor"),
                CornerRadius = 5,
                FontFamily = "MontSemiBold",
                FontSize = (double)FindResource("TextSize5"),
                HorizontalOptions = LayoutOptions.Center,
                ImageSource = "ic_qrcode_small",
                Text = (string)FindResource("addDGCString"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };
            addCertificateButton.SetBinding(Button.CommandProperty, "NavigateScannerCommand");

            var addButtonContainer = new StackLayout
            {
                Padding = new Thickness(20, 0),
                VerticalOptions = LayoutOptions.End,
                Style = addButtonContainerStyle
            };
            addButtonContainer.Children.Add(addCertificateButton);

            var countryNameStyle = new Style(typeof(Label));
            countryNameStyle.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = FindResource("TextColor2")
            });
            countryNameStyle.Setters.Add(new Setter
            {
                Property = Label.FontSizeProperty,
                Value = FindResource("TextSize5")
            });

            var countryName = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            countryName.Resources.Add(countryNameStyle);
            countryName.Children.Add(new Label { Margin = new Thickness(0, 0, 0, 0), Text = "Република" });
            countryName.Children.Add(new Label { Text = "Србија" });

            var crestContainer = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            crestContainer.Children.Add(new Image
            {
                HeightRequest = 70,
                Source = "crest",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 70
            });
            crestContainer.Children.Add(countryName);

            var privacyButton = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                Text = "Политика приватности",
                TextColor = (Color)FindResource("TextColor1"),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(privacyButton, 1);
            privacyButton.SetBinding(Button.CommandProperty, "TermsConditionsCommand");

            var footerInfo = new Grid
            {
                Margin = new Thickness(0, 20, 10, 0),
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)FindResource("BodyBackgroundColor2"),
                HeightRequest = 120
            };
            footerInfo.SetBinding(IsVisibleProperty, new Binding("CertificatesExist", converter: negateConverter));
            footerInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerInfo.Children.Add(crestContainer);
            footerInfo.Children.Add(privacyButton);

            var footerContent = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start
            };
            footerContent.Children.Add(addButtonContainer);
            footerContent.Children.Add(footerInfo);

            var footer = new Grid
            {
                BackgroundColor = (Color)FindResource("BodyBackgroundColor2"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            footer.Children.Add(roundedFrame);
            footer.Children.Add(footerContent);

            var body = new StackLayout
            {
                BackgroundColor = (Color)FindResource("BodyBackgroundColor2"),
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(body, 1);
            body.Children.Add(certificateList);
            body.Children.Add(welcomeFrame);
            body.Children.Add(footer);

            // Page layout
            var layout = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)FindResource("HeaderHeight")) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            layout.Children.Add(webViewAnchor);
            layout.Children.Add(header);
            layout.Children.Add(body);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };

            var primaryBackgroundColor = (Color)FindResource("PrimaryBackgroundColor");
            var refreshView = new RefreshView
            {
                RefreshColor = OnPlatformValue(Color.White, primaryBackgroundColor),
                BackgroundColor = OnPlatformValue(primaryBackgroundColor, Color.White),
                Content = scrollView
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");

            Content = refreshView;
        }

        private object FindResource(string key)
        {
            // Page-level resources win over application-level ones with the same key.
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static T OnPlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                // Platforms other than iOS and Android get default(T), such as a zero Thickness.
                default:
                    return default(T);
            }
        }
    }
}
