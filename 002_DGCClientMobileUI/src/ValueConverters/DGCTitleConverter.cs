/*
 * One-way converter producing a certificate title. The bound value is cast to DGCType, but the
 * title comes from the UserDGCWrapper in the BindingContext of the BindableObject passed as
 * parameter, so bindings must supply that element.
 */
using System;
using System.Globalization;
using DGC.Client.Mobile.ViewModel;
using DGC.Contract.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DGC.Client.Mobile.UI.ValueConverters
{
    public class DGCTitleConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dgcType = (DGCType) value;
            var dgcWrapper = (UserDGCWrapper) ((BindableObject) parameter).BindingContext;
            var dgcTitle = DGCTitle.GetName(dgcWrapper.DGC);
            return dgcTitle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
