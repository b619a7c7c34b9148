// Stand-in for BarcodeScanner.XF's camera view (the package is not served): only the members
// this code base calls. There is no camera: whoever plays the device feeds scanned text to
// Detect, which raises OnDetected while scanning is on and then turns scanning off, as a
// detection does, until the app turns it on again.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GoogleVisionBarCodeScanner
{
    public static class Methods
    {
        internal static bool IsScanning;

        public static void SetIsScanning(bool isScanning) => IsScanning = isScanning;
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
    }

    public class OnDetectedEventArg : EventArgs
    {
        public List<BarcodeResult> BarcodeResults { get; set; }
    }

    public class CameraView : View
    {
        public static readonly BindableProperty AutoStartScanningProperty = BindableProperty.Create(nameof(AutoStartScanning), typeof(bool), typeof(CameraView), false,
            propertyChanged: (b, o, n) => { if ((bool)n) Methods.SetIsScanning(true); });
        public static readonly BindableProperty DefaultTorchOnProperty = BindableProperty.Create(nameof(DefaultTorchOn), typeof(bool), typeof(CameraView), false);
        public static readonly BindableProperty VibrationOnDetectedProperty = BindableProperty.Create(nameof(VibrationOnDetected), typeof(bool), typeof(CameraView), false);
        public static readonly BindableProperty RequestedFPSProperty = BindableProperty.Create(nameof(RequestedFPS), typeof(float), typeof(CameraView), 0f);
        public static readonly BindableProperty ScanIntervalProperty = BindableProperty.Create(nameof(ScanInterval), typeof(int), typeof(CameraView), 0);

        /// <summary>True starts scanning as the view is set up.</summary>
        public bool AutoStartScanning { get => (bool)GetValue(AutoStartScanningProperty); set => SetValue(AutoStartScanningProperty, value); }
        public bool DefaultTorchOn { get => (bool)GetValue(DefaultTorchOnProperty); set => SetValue(DefaultTorchOnProperty, value); }
        public bool VibrationOnDetected { get => (bool)GetValue(VibrationOnDetectedProperty); set => SetValue(VibrationOnDetectedProperty, value); }
        public float RequestedFPS { get => (float)GetValue(RequestedFPSProperty); set => SetValue(RequestedFPSProperty, value); }
        public int ScanInterval { get => (int)GetValue(ScanIntervalProperty); set => SetValue(ScanIntervalProperty, value); }

        public event EventHandler<OnDetectedEventArg> OnDetected;

        /// <summary>
        /// The camera reads a code with this text: raises OnDetected and stops scanning, if
        /// scanning is on. Returns whether the code was taken.
        /// </summary>
        public bool Detect(string text)
        {
            if (!Methods.IsScanning) return false;
            Methods.SetIsScanning(false);
            OnDetected?.Invoke(this, new OnDetectedEventArg { BarcodeResults = new List<BarcodeResult> { new BarcodeResult { DisplayValue = text } } });
            return true;
        }
    }
}
