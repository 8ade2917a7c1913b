using System;
using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    /// <summary>
    /// Check box with a bindable Checked state (two-way by default). Every change of Checked,
    /// from a tap or from a binding, raises CheckedChanged with the new state.
    /// </summary>
    public class CheckBox : View
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).CheckedChanged?.Invoke(bindable, (bool)newValue));

        public bool Checked { get { return (bool)GetValue(CheckedProperty); } set { SetValue(CheckedProperty, value); } }

        public event EventHandler<bool> CheckedChanged;
    }
}
