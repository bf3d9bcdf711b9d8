/*
 * Attached bool property that moves keyboard focus to the element it is set on whenever a binding
 * or setter turns it true.
 */
using System.Windows;

namespace mTABLET_Print_Service.Extensions
{
    /// <summary>
    /// Used for sticking the focus in the password text box.
    /// </summary>
    public static class FocusExtension
    {
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }
        //Using a DependencyProperty as the backing store for IsFocused.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
            "IsFocused",
            typeof(bool),
            typeof(FocusExtension),
            new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        /// <summary>
        /// Only a change to true calls Focus; false does nothing. An unchanged value raises no
        /// callback, so refocusing needs the value to go false and back to true.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var uie = (UIElement)d;

            if ((bool)e.NewValue)
            {
                uie.Focus(); // Don't care about false values.
            }
        }
    }
}
