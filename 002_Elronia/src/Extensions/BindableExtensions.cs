using System;
using Xamarin.Forms;

namespace Elronia.Extensions
{
    /// <summary>
    /// Typed reads of bindable property values, from either side: bindable.GetValue&lt;T&gt;(property)
    /// or property.GetValue&lt;T&gt;(bindable).
    /// </summary>
    public static class BindableExtensions
    {
        public static T GetValue<T>(this BindableObject bindable, BindableProperty property)
        {
            return (T)bindable.GetValue(property);
        }

        public static T GetValue<T>(this BindableProperty property, BindableObject bindable)
        {
            return (T)bindable.GetValue(property);
        }
    }

    /// <summary>
    /// Keeps a value within [min, max], as the pinch-to-zoom handlers use it for a translation.
    /// </summary>
    public static class DoubleExtensions
    {
        public static double Clamp(this double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
