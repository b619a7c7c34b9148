/*
 * Builds the certificate validation screen in code, with bound visibility and text.
 */
using DGC.Client.Mobile.UI.ValueConverters;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DGC.Client.Mobile.UI.Pages {
    public partial class ValidationPage : ContentPage {

        /// <summary>
        /// Nests children bottom-up and assigns Content only once the tree is complete.
        /// </summary>
        private void InitializeComponent() {
            var negateConverter = new NegateValueConverter();
            string acceptString = "ПРИХВАТИ";
            string rejectString = "ОБРИШИ";
            string nameString = "Име и презиме";
            string birthdateString = "Датум рођења";
            string idString = "ИД сертификата";
            string backString = "OK";
            string validString = "Валидан сертификат";
            string invalidString = "Невалидан сертификат";
            string verifyingString = "Верификација у току...";

            BackgroundColor = (Color)FindStaticResource("PrimaryBackgroundColor");
            this.SetBinding(Page.TitleProperty, "Title");
            Resources.Add("negateConverter", negateConverter);
            Resources.Add("acceptString", acceptString);
            Resources.Add("rejectString", rejectString);
            Resources.Add("nameString", nameString);
            Resources.Add("birthdateString", birthdateString);
            Resources.Add("idString", idString);
            Resources.Add("backString", backString);
            Resources.Add("validString", validString);
            Resources.Add("invalidString", invalidString);
            Resources.Add("verifyingString", verifyingString);

            var mainGrid = new Grid();
            mainGrid.RowSpacing = 0d;
            mainGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var expiredWarningBar = new Label();
            expiredWarningBar.Padding = new Thickness(10d, 8d);
            expiredWarningBar.BackgroundColor = new Color(0.800000011920929, 0.18039216101169586, 0.2549019753932953, 1d);
            expiredWarningBar.HorizontalTextAlignment = TextAlignment.Center;
            expiredWarningBar.SetBinding(VisualElement.IsVisibleProperty, "ShowExpiredWarningBar");
            expiredWarningBar.SetBinding(Label.TextProperty, "ExpiredWarningBarMessage");
            expiredWarningBar.TextColor = Color.White;
            expiredWarningBar.VerticalTextAlignment = TextAlignment.Center;
            mainGrid.Children.Add(expiredWarningBar);

            var bodyGrid = new Grid();
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.BackgroundColor = (Color)FindStaticResource("BodyBackgroundColor2");
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)FindStaticResource("HeaderHeight")) });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });

            var headerBackground = new Label();
            Grid.SetRow(headerBackground, 0);
            Grid.SetRowSpan(headerBackground, 2);
            headerBackground.BackgroundColor = (Color)FindStaticResource("PrimaryBackgroundColor");
            headerBackground.HeightRequest = 165d;
            headerBackground.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerBackground.VerticalOptions = LayoutOptions.Start;
            bodyGrid.Children.Add(headerBackground);

            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);
            headerGrid.Padding = new Thickness(0d);
            headerGrid.BackgroundColor = Color.Transparent;
            headerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            var closeButton = new Button();
            closeButton.Margin = new Thickness(10d, 0d, 0d, 0d);
            closeButton.BackgroundColor = Color.Transparent;
            closeButton.SetBinding(Button.CommandProperty, "BackCommand");
            closeButton.HeightRequest = 30d;
            closeButton.HorizontalOptions = LayoutOptions.Start;
            closeButton.ImageSource = ImageSource.FromFile("ic_close");
            closeButton.VerticalOptions = LayoutOptions.Center;
            closeButton.WidthRequest = 30d;
            headerGrid.Children.Add(closeButton);

            var headerLabel = new Label();
            headerLabel.FontFamily = "MontSemiBold";
            headerLabel.FontSize = (double)FindStaticResource("TextSize4");
            headerLabel.HorizontalOptions = LayoutOptions.Center;
            headerLabel.SetBinding(Label.TextProperty, "Header");
            headerLabel.TextColor = Color.White;
            headerLabel.VerticalOptions = LayoutOptions.Center;
            headerGrid.Children.Add(headerLabel);
            bodyGrid.Children.Add(headerGrid);

            var contentGrid = new Grid();
            Grid.SetRow(contentGrid, 1);
            contentGrid.Margin = new Thickness(0d, 0d);
            contentGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(250d) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });

            var qrImage = new Image();
            Grid.SetRow(qrImage, 0);
            qrImage.Margin = new Thickness(0d, 0d);
            qrImage.HeightRequest = 250d;
            qrImage.HorizontalOptions = LayoutOptions.Center;
            qrImage.SetBinding(Image.SourceProperty, "QRImage");
            qrImage.WidthRequest = 250d;
            contentGrid.Children.Add(qrImage);

            var resultGrid = new Grid();
            Grid.SetRow(resultGrid, 1);
            resultGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            resultGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });
            resultGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });

            var verifyingGrid = new Grid();
            Grid.SetRow(verifyingGrid, 0);
            verifyingGrid.BackgroundColor = (Color)FindStaticResource("TextColor4");
            verifyingGrid.HorizontalOptions = LayoutOptions.Center;
            verifyingGrid.SetBinding(VisualElement.IsVisibleProperty, "VerifyingInProgress");
            verifyingGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            var verifyingLabel = new Label();
            verifyingLabel.Padding = new Thickness(10d, 5d);
            verifyingLabel.Text = verifyingString;
            verifyingLabel.TextColor = Color.White;
            verifyingLabel.VerticalTextAlignment = TextAlignment.Center;
            verifyingGrid.Children.Add(verifyingLabel);
            resultGrid.Children.Add(verifyingGrid);

            var resultStatusGrid = new Grid();
            Grid.SetRow(resultStatusGrid, 0);
            resultStatusGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("VerifyingInProgress", converter: negateConverter));

            var validStack = new StackLayout();
            validStack.Padding = new Thickness(10d, 5d);
            validStack.SetBinding(VisualElement.IsVisibleProperty, "IsCertificateValid");
            validStack.BackgroundColor = (Color)FindStaticResource("ButtonBackgroundGreenColor");
            validStack.HorizontalOptions = LayoutOptions.Center;
            validStack.Orientation = StackOrientation.Horizontal;
            validStack.VerticalOptions = LayoutOptions.Center;

            var validImage = new Image();
            validImage.HeightRequest = 20d;
            validImage.Source = ImageSource.FromFile("ic_check");
            validImage.WidthRequest = 20d;
            validStack.Children.Add(validImage);

            var validLabel = new Label();
            validLabel.Margin = new Thickness(0d, 5d);
            validLabel.SetBinding(Label.TextProperty, "ValidationResultText");
            validLabel.TextColor = Color.White;
            validStack.Children.Add(validLabel);
            resultStatusGrid.Children.Add(validStack);

            var invalidStack = new StackLayout();
            invalidStack.Padding = new Thickness(10d, 5d);
            invalidStack.BackgroundColor = (Color)FindStaticResource("ButtonBackgroundRedColor");
            invalidStack.HorizontalOptions = LayoutOptions.Center;
            invalidStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCertificateValid", converter: negateConverter));
            invalidStack.Orientation = StackOrientation.Horizontal;
            invalidStack.VerticalOptions = LayoutOptions.Center;

            var invalidImage = new Image();
            invalidImage.HeightRequest = 15d;
            invalidImage.Source = ImageSource.FromFile("ic_cross");
            invalidImage.WidthRequest = 15d;
            invalidStack.Children.Add(invalidImage);

            var invalidLabel = new Label();
            invalidLabel.Margin = new Thickness(0d, 5d);
            invalidLabel.SetBinding(Label.TextProperty, "ValidationResultText");
            invalidLabel.TextColor = Color.White;
            invalidLabel.VerticalOptions = LayoutOptions.Center;
            invalidStack.Children.Add(invalidLabel);
            resultStatusGrid.Children.Add(invalidStack);

            var expiredWarningButton = new ImageButton();
            expiredWarningButton.Padding = new Thickness(0d);
            expiredWarningButton.Margin = new Thickness(0d, 0d, 25d, 0d);
            expiredWarningButton.BackgroundColor = Color.Transparent;
            expiredWarningButton.SetBinding(ImageButton.CommandProperty, "ExpiredWarningCommand");
            expiredWarningButton.HorizontalOptions = LayoutOptions.End;
            expiredWarningButton.VerticalOptions = LayoutOptions.Center;
            expiredWarningButton.Source = ImageSource.FromFile("ic_info_red");
            expiredWarningButton.SetBinding(VisualElement.IsVisibleProperty, "ShowExpiredWarning");
            resultStatusGrid.Children.Add(expiredWarningButton);
            resultGrid.Children.Add(resultStatusGrid);

            var detailsStack = new StackLayout();
            Grid.SetRow(detailsStack, 1);

            var validationFailedStack = new StackLayout();
            validationFailedStack.Margin = new Thickness(15d, 0d);
            validationFailedStack.SetBinding(VisualElement.IsVisibleProperty, "ShowValidationFailed");
            validationFailedStack.VerticalOptions = LayoutOptions.FillAndExpand;

            var reasonsStack = new StackLayout();
            reasonsStack.Padding = new Thickness(20d);
            reasonsStack.Background = new SolidColorBrush(Color.White);
            reasonsStack.VerticalOptions = LayoutOptions.Center;

            var reasonsTitle = new Label();
            reasonsTitle.Text = "Узрок:";
            reasonsStack.Children.Add(reasonsTitle);

            var reasonsList = new ListView();
            reasonsList.HasUnevenRows = true;
            reasonsList.BackgroundColor = Color.White;
            reasonsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ValidationReasons");
            var reasonTemplate = new DataTemplate();
            var reasonTemplateLoader = new s();
            reasonTemplateLoader.parentValues = new object[] { reasonTemplate, reasonsList, reasonsStack, validationFailedStack, detailsStack, resultGrid, contentGrid, bodyGrid, mainGrid, this };
            reasonTemplateLoader.root = this;
            ((IDataTemplate)reasonTemplate).LoadTemplate = reasonTemplateLoader.LoadDataTemplate;
            reasonsList.ItemTemplate = reasonTemplate;
            reasonsStack.Children.Add(reasonsList);
            validationFailedStack.Children.Add(reasonsStack);
            detailsStack.Children.Add(validationFailedStack);

            var detailsView = new CollectionView();
            detailsView.Margin = new Thickness(15d, 0d, 15d, 0d);
            detailsView.SetBinding(VisualElement.IsVisibleProperty, "ShowPersonalDetails");
            detailsView.SetBinding(ItemsView.ItemsSourceProperty, "DGC.CertificateDetails");
            detailsView.RemainingItemsThreshold = 0;
            detailsView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;

            var detailRowStyle = new Style(typeof(StackLayout));
            detailRowStyle.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal });
            detailRowStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d, 0d, 0d, 10d) });
            detailRowStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(10d, 5d) });
            detailsView.Resources.Add("style1", detailRowStyle);

            var detailsHeader = new StackLayout();

            var ruleWarningLabel = new Label();
            ruleWarningLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowValidationRuleWarning");
            ruleWarningLabel.Margin = new Thickness(10d, 3d);
            ruleWarningLabel.HorizontalTextAlignment = TextAlignment.Center;
            ruleWarningLabel.Text = "Сертификат је валидиран по правилима Републике Србије. Упознајте се са правилима земље у коју путујете јер резултат валидације може бити другачији.";
            detailsHeader.Children.Add(ruleWarningLabel);

            var personalFrame = new Frame();
            personalFrame.Padding = new Thickness(0d);
            personalFrame.CornerRadius = 8f;
            personalFrame.HasShadow = false;

            var personalStack = new StackLayout();
            personalStack.BackgroundColor = (Color)FindStaticResource("StatusBarBackgroundColor");

            var nameRow = new StackLayout();
            nameRow.Style = detailRowStyle;
            var nameImage = new Image();
            nameImage.HeightRequest = 40d;
            nameImage.Source = ImageSource.FromFile("ic_cert_user");
            nameImage.WidthRequest = 40d;
            nameRow.Children.Add(nameImage);
            var nameTexts = new StackLayout();
            var nameTitle = new Label();
            nameTitle.Text = nameString;
            nameTitle.TextColor = (Color)FindStaticResource("TextColor2");
            nameTexts.Children.Add(nameTitle);
            var nameValue = new Label();
            nameValue.SetBinding(Label.TextProperty, "DGC.HolderName");
            nameValue.TextColor = Color.White;
            nameTexts.Children.Add(nameValue);
            nameRow.Children.Add(nameTexts);
            personalStack.Children.Add(nameRow);

            var birthdateRow = new StackLayout();
            birthdateRow.Style = detailRowStyle;
            var birthdateImage = new Image();
            birthdateImage.HeightRequest = 40d;
            birthdateImage.Source = ImageSource.FromFile("ic_cert_date");
            birthdateImage.WidthRequest = 40d;
            birthdateRow.Children.Add(birthdateImage);
            var birthdateTexts = new StackLayout();
            var birthdateTitle = new Label();
            birthdateTitle.Text = birthdateString;
            birthdateTitle.TextColor = (Color)FindStaticResource("TextColor2");
            birthdateTexts.Children.Add(birthdateTitle);
            var birthdateValue = new Label();
            birthdateValue.SetBinding(Label.TextProperty, "DGC.Birthdate");
            birthdateValue.TextColor = Color.White;
            birthdateTexts.Children.Add(birthdateValue);
            birthdateRow.Children.Add(birthdateTexts);
            personalStack.Children.Add(birthdateRow);

            var idRow = new StackLayout();
            idRow.Style = detailRowStyle;
            var idImage = new Image();
            idImage.HeightRequest = 40d;
            idImage.Source = ImageSource.FromFile("ic_cert_number");
            idImage.WidthRequest = 40d;
            idRow.Children.Add(idImage);
            var idTexts = new StackLayout();
            var idTitle = new Label();
            idTitle.Text = idString;
            idTitle.TextColor = (Color)FindStaticResource("TextColor2");
            idTexts.Children.Add(idTitle);
            var idValue = new Label();
            idValue.SetBinding(Label.TextProperty, "DGC.CertificateId");
            idValue.TextColor = Color.White;
            idTexts.Children.Add(idValue);
            idRow.Children.Add(idTexts);
            personalStack.Children.Add(idRow);

            personalFrame.Content = personalStack;
            detailsHeader.Children.Add(personalFrame);

            var headerSpacer = new Label();
            headerSpacer.Margin = new Thickness(0d);
            headerSpacer.Padding = new Thickness(0d);
            headerSpacer.HeightRequest = 5d;
            detailsHeader.Children.Add(headerSpacer);
            detailsView.Header = detailsHeader;

            var detailTemplate = new DataTemplate();
            var detailTemplateLoader = new t();
            detailTemplateLoader.parentValues = new object[] { detailTemplate, detailsView, detailsStack, resultGrid, contentGrid, bodyGrid, mainGrid, this };
            detailTemplateLoader.root = this;
            ((IDataTemplate)detailTemplate).LoadTemplate = detailTemplateLoader.LoadDataTemplate;
            detailsView.ItemTemplate = detailTemplate;
            detailsStack.Children.Add(detailsView);

            var bottomBackStack = new StackLayout();
            bottomBackStack.Margin = new Thickness(0d);
            bottomBackStack.Padding = new Thickness(0d);
            bottomBackStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            bottomBackStack.VerticalOptions = LayoutOptions.End;

            var bottomBackButton = new Button();
            bottomBackButton.Margin = new Thickness(10d);
            bottomBackButton.BackgroundColor = (Color)FindStaticResource("ButtonBackgroundBlueColor");
            bottomBackButton.SetBinding(Button.CommandProperty, "BackCommand");
            bottomBackButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            bottomBackButton.SetBinding(VisualElement.IsVisibleProperty, "ShowBottomBack");
            bottomBackButton.Text = backString;
            bottomBackButton.TextColor = Color.White;
            bottomBackButton.VerticalOptions = LayoutOptions.Center;
            bottomBackStack.Children.Add(bottomBackButton);
            detailsStack.Children.Add(bottomBackStack);

            var confirmationFrame = new Frame();
            confirmationFrame.Padding = new Thickness(2d);
            confirmationFrame.CornerRadius = 0f;
            confirmationFrame.HasShadow = true;
            confirmationFrame.BackgroundColor = (Color)FindStaticResource("BodyBackgroundColor2");
            confirmationFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
            confirmationFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowConfirmation");
            confirmationFrame.VerticalOptions = LayoutOptions.End;

            var confirmationStack = new StackLayout();
            confirmationStack.Padding = new Thickness(20d, 0d);
            confirmationStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            confirmationStack.Orientation = StackOrientation.Horizontal;
            confirmationStack.Spacing = 15d;

            var denyButton = new Button();
            denyButton.BackgroundColor = (Color)FindStaticResource("ButtonBackgroundRedColor");
            denyButton.SetBinding(Button.CommandProperty, "DenyCommand");
            denyButton.CornerRadius = 5;
            denyButton.FontFamily = "MontBold";
            denyButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            denyButton.ImageSource = ImageSource.FromFile("ic_delete_large");
            denyButton.Text = rejectString;
            denyButton.TextColor = Color.White;
            confirmationStack.Children.Add(denyButton);

            var acceptButton = new Button();
            acceptButton.BackgroundColor = (Color)FindStaticResource("ButtonBackgroundGreenColor");
            acceptButton.SetBinding(Button.CommandProperty, "AcceptCommand");
            acceptButton.CornerRadius = 5;
            acceptButton.FontFamily = "MontBold";
            acceptButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            acceptButton.ImageSource = ImageSource.FromFile("ic_check_simple");
            acceptButton.Text = acceptString;
            acceptButton.TextColor = Color.White;
            confirmationStack.Children.Add(acceptButton);

            confirmationFrame.Content = confirmationStack;
            detailsStack.Children.Add(confirmationFrame);
            resultGrid.Children.Add(detailsStack);
            contentGrid.Children.Add(resultGrid);
            bodyGrid.Children.Add(contentGrid);
            mainGrid.Children.Add(bodyGrid);
            Content = mainGrid;
        }
    }
}
