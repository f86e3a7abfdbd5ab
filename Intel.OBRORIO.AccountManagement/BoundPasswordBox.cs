/*
 * Attached property that keeps a PasswordBox's Password in step with a bindable string, because
 * Password itself cannot be data-bound. A value set through the binding is pushed into the box.
 * Typing in the box writes back through SetBoundPassword, and the static _updating flag stops that
 * write-back from being pushed into the box a second time.
 */
using System.Windows;
using System.Windows.Controls;

namespace Intel.OBRORIO.AccountManagement
{
    public class BoundPasswordBox
    {
        /// <summary>
        /// Static, so every PasswordBox using this property shares it. It is true only during the
        /// synchronous SetBoundPassword call inside PasswordChanged.
        /// </summary>
        static bool _updating = false;

        public static string GetBoundPassword(DependencyObject d)
        { 
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        { 
            d.SetValue(BoundPasswordProperty, value); 
        }

        public static readonly DependencyProperty BoundPasswordProperty =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(BoundPasswordBox), 
            new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
            if (box != null)
            {
                // Detaching before reattaching below keeps exactly one PasswordChanged handler on
                // the box, however many times the value changes.
                box.PasswordChanged -= PasswordChanged;
            }

            if ((e.NewValue != null))
            {
                // Skipped when the change came from the user's own typing, so the box's text is
                // not rewritten while they edit it.
                if (!_updating)
                    box.Password = e.NewValue.ToString();
            }
            else
            {
                box.Password = string.Empty;
            }

            box.PasswordChanged += PasswordChanged;
        }

        static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;
            _updating = true;
            SetBoundPassword(box, box.Password);
            _updating = false;
        }
    }
}
