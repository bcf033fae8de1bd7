// Stand-in for the HorizontalToggleSwitch WPF control: a button that flips between on and off when clicked.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToggleSwitch
{
    /// <summary>
    /// IsChecked is a plain bool. Every change, by a click or in code, raises Checked or Unchecked.
    /// </summary>
    public class HorizontalToggleSwitch : Button
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool), typeof(HorizontalToggleSwitch), new FrameworkPropertyMetadata(false, OnIsCheckedChanged));

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent(
            "Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent(
            "Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HorizontalToggleSwitch));

        public HorizontalToggleSwitch()
        {
            MinWidth = 60;
            ShowState();
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        protected override void OnClick()
        {
            IsChecked = !IsChecked;
            base.OnClick();
        }

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HorizontalToggleSwitch toggleSwitch = (HorizontalToggleSwitch)d;
            toggleSwitch.ShowState();
            toggleSwitch.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? CheckedEvent : UncheckedEvent, toggleSwitch));
        }

        void ShowState()
        {
            Content = IsChecked ? "ON" : "OFF";
            Background = IsChecked ? Brushes.LimeGreen : Brushes.LightGray;
        }
    }
}
