// Stand-in for the third-party WPF date/time picker Loya.Dameer.Dameer, with only the members the
// tray's Exchange schedule windows use: Value, InternalValue (plus KeyUp and IsEnabled, which every
// WPF control has). It shows the time of day in a text box; what the user types there becomes the
// time of day of InternalValue and Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Loya.Dameer
{
    public class Dameer : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(Dameer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private readonly TextBox _box = new TextBox();
        private DateTime _internalValue = DateTime.Now;

        public Dameer()
        {
            Content = _box;
            ShowValue();
            _box.LostFocus += delegate { ReadBox(); };
            _box.TextChanged += delegate { ReadBox(); };
        }

        /// <summary>The picked date and time; null until one is set.</summary>
        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The date and time the control shows (the last Value set, or now).</summary>
        public DateTime InternalValue
        {
            get { return _internalValue; }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Dameer picker = (Dameer)d;
            if (e.NewValue != null)
            {
                picker._internalValue = (DateTime)e.NewValue;
                picker.ShowValue();
            }
        }

        private void ShowValue()
        {
            if (_box.Text != Shown()) _box.Text = Shown();
        }

        private string Shown() { return _internalValue.ToString("HH:mm:ss", CultureInfo.InvariantCulture); }

        /// <summary>Takes a typed time of day (H:mm or H:mm:ss); other text leaves the value as it was.</summary>
        private void ReadBox()
        {
            DateTime typed;
            if (_box.Text == Shown()) return;
            if (DateTime.TryParseExact(_box.Text, new[] { "H:mm:ss", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out typed))
            {
                Value = _internalValue.Date + typed.TimeOfDay;
            }
        }
    }
}
