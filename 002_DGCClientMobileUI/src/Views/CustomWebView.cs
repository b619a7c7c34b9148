/*
 * Web view adding a bindable Uri string and a single string callback. RegisterAction replaces any
 * earlier callback, and InvokeAction forwards non-null data to it. Cleanup raises Disposing with
 * null event args and then drops the callback, after which invocations are ignored.
 */
using System;
using Xamarin.Forms;

namespace DGC.Client.Mobile.UI.Views
{ 
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = Xamarin.Forms.BindableProperty
            .Create("Uri", typeof(string), typeof(CustomWebView), null, BindingMode.OneWay, null, null, null, null, null);
        
        public string Uri
        {
            get => (string) GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
        
        Action<string> _action;

        public event EventHandler Disposing;

        public void RegisterAction(Action<string> callback) => _action = callback;

        public void Cleanup()
        {
            Disposing?.Invoke(this, null);
            _action = null;
        }

        public void InvokeAction(string data)
        {
            if (_action == null || data == null)
            {
                return;
            }
            _action.Invoke(data);
        }
    }
}
