/*
 * Builds the wallet list's row in code: a rounded card holding a coloured type badge, a column
 * with title and date, and a delete button. The badge's colours and icon are switched by data
 * triggers on DGCType, so one cell layout serves vaccine, test and recovery items once the list
 * sets each row's binding context. Colours are read from application resources when the cell is
 * built. The title converter comes from the page's resources if present, otherwise from the
 * application's, and every row's delete button feeds the page's single deleteClicked handler.
 */
using DGC.Contract.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DGC.Client.Mobile.UI.Pages.Wallet
{
    public partial class WMainPage : ContentPage
    {
        /// <summary>The list's row template: a row built by LoadDataTemplate.</summary>
        private object LoadCertificateTemplate() => LoadDataTemplate(this);

        /// <summary>
        /// Static, so the page instance arrives as root; it supplies the only page-specific inputs,
        /// the converter lookup and the delete handler, and a new cell is assembled on every call.
        /// </summary>
        public static ViewCell LoadDataTemplate(WMainPage root)
        {
            // ViewCell is the wrapper a ListView needs; the card built below becomes its View at
            // the end.
            var viewCell = new ViewCell();
            // The outer card; its colour resource key must exist in the application resources or
            // the lookup and cast fail while building the cell.
            var cellRoot = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["BodyBackgroundColor2"],
                Padding = new Thickness(5),
                Margin = new Thickness(10),
                CornerRadius = 5,
                HasShadow = false,
            };
            // The badge starts transparent; the triggers below only change it when DGCType equals
            // one of the three listed values, so any other value leaves a transparent badge with
            // no icon.
            var statusIndicator = new Frame
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                CornerRadius = 5,
                HasShadow = false,
                Style = new Style(typeof(Frame))
                {
                    Triggers =
                    {
                        new DataTrigger(typeof(Frame))
                        {
                            // The binding has no explicit source, so it resolves against the
                            // inherited binding context, the row's item; when the value stops
                            // matching, the setters' values are withdrawn.
                            Binding = new Binding("DGCType"),
                            Value = DGCType.Vaccine,
                            Setters =
                            {
                                new Setter
                                {
                                    // BackgroundColorProperty here is the inherited VisualElement
                                    // property, the same one Frame uses; background and border get
                                    // the same colour so the badge reads as one solid block.
                                    Property = BackgroundColorProperty,
                                    Value = (Color)Application.Current.Resources["CertificateVaccineColor"]
                                },new Setter
                                {
                                    Property = Frame.BorderColorProperty,
                                    Value = (Color)Application.Current.Resources["CertificateVaccineColor"]
                                }
                            }
                        },
                        new DataTrigger(typeof(Frame))
                        {
                            Binding = new Binding("DGCType"),
                            Value = DGCType.Test,
                            Setters =
                            {
                                new Setter
                                {
                                    // Same pattern as the vaccine trigger, with the test colour
                                    // resource.
                                    Property = BackgroundColorProperty,
                                    Value = (Color)Application.Current.Resources["CertificateTestColor"]
                                },new Setter
                                {
                                    Property = Frame.BorderColorProperty,
                                    Value = (Color)Application.Current.Resources["CertificateTestColor"]
                                }
                            }
                        },
                        new DataTrigger(typeof(Frame))
                        {
                            Binding = new Binding("DGCType"),
                            Value = DGCType.Recovery,
                            Setters =
                            {
                                new Setter
                                {
                                    // Same pattern again, with the recovery colour resource.
                                    Property = BackgroundColorProperty,
                                    Value = (Color)Application.Current.Resources["CertificateRecoveryColor"]
                                },new Setter
                                {
                                    Property = Frame.BorderColorProperty,
                                    Value = (Color)Application.Current.Resources["CertificateRecoveryColor"]
                                }
                            }
                        }
                    }
                },
                Content = new Image
                {
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    Style = new Style(typeof(Image))
                    {
                        Triggers =
                        {
                            new DataTrigger(typeof(Image))
                            {
                                // These image triggers mirror the frame triggers, so icon and
                                // badge colour always follow the same DGCType value.
                                Binding = new Binding("DGCType"),
                                Value = DGCType.Vaccine,
                                Setters =
                                {
                                    new Setter
                                    {
                                        // ImageSourceConverter turns the name into an image source
                                        // resolved from the platform's bundled images.
                                        Property = Image.SourceProperty,
                                        Value = new ImageSourceConverter().ConvertFromInvariantString("ic_type_vaccine")
                                    }
                                }
                            },
                            new DataTrigger(typeof(Image))
                            {
                                Binding = new Binding("DGCType"),
                                Value = DGCType.Test,
                                Setters =
                                {
                                    new Setter
                                    {
                                        Property = Image.SourceProperty,
                                        Value = new ImageSourceConverter().ConvertFromInvariantString("ic_type_test")
                                    }
                                }
                            },
                            new DataTrigger(typeof(Image))
                            {
                                Binding = new Binding("DGCType"),
                                Value = DGCType.Recovery,
                                Setters =
                                {
                                    new Setter
                                    {
                                        // The recovery case uses the ic_type_healthy icon rather
                                        // than a name matching the enum value.
                                        Property = Image.SourceProperty,
                                        Value = new ImageSourceConverter().ConvertFromInvariantString("ic_type_healthy")
                                    }
                                }
                            }
                        }
                    }
                }
            };
            // FillAndExpand lets this column take all width left between the badge and the delete
            // button, pushing the button to the right edge.
            var itemData = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "itemData",
            };
            var titleLabel = new Label
            {
                FontFamily = "MontSemiBold",
            };
            // A converter in the page's own resources wins over the application-level one; if
            // neither holds the key, the application indexer fails.
            var titleConverter = root.Resources.TryGetValue("titleConverter", out var pageConverter)
                ? pageConverter
                : Application.Current.Resources["titleConverter"];
            // The title text comes from DGCType through the converter, and the itemData column
            // itself is passed as the converter parameter.
            titleLabel.SetBinding(Label.TextProperty, new Binding("DGCType", converter: (IValueConverter)titleConverter, converterParameter: itemData));
            itemData.Children.Add(titleLabel);
            var dateLabel = new Label();
            // The path is relative to the row's item, reading DateAddedLocal from its Source; the
            // format is day-first with a 24-hour clock.
            dateLabel.SetBinding(Label.TextProperty, new Binding("Source.DateAddedLocal", stringFormat: "{0:dd/MM/yyyy HH:mm}"));
            itemData.Children.Add(new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Image
                    {
                        // Only the height is set, so the calendar icon sizes itself to 20 units
                        // tall beside the date.
                        HeightRequest = 20,
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_calendar")
                    },
                    dateLabel
                }
            });
            // A fixed 50 by 50 transparent button showing the delete icon, tagged with StyleId
            // "delete".
            var deleteButton = new Button
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                ImageSource = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("ic_delete_pressed"),
                Text = " ",
                StyleId = "delete",
                WidthRequest = 50,
            };
            // Each cell subscribes the page's handler; the button inherits the row's binding
            // context, which the handler can read from its sender.
            deleteButton.Clicked += root.deleteClicked;
            // Child order sets left-to-right layout: badge, then the expanding text column, then
            // the delete button.
            cellRoot.Content = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["BodyBackgroundColor2"],    
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5),
                Children =
                {
                    statusIndicator,
                    itemData,
                    deleteButton
                }
            };
            // The card becomes the cell's visible content.
            viewCell.View = cellRoot;
            return viewCell;
        }
    }
}
