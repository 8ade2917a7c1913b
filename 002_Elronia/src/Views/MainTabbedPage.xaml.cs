/*
 * Relays badge updates from a tabbed page. Callers pass an integer pair to OnUpdateBadgeValue or
 * OnSetBadgeValue, and each raises its matching event, doing nothing when it has no subscribers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elronia.Views
{
    public partial class MainTabbedPage : TabbedPage
    {
        public event EventHandler<Tuple<int, int>> UpdateBadgeValue;
        public event EventHandler<Tuple<int, int>> SetBadgeValue;

        public MainTabbedPage()
        {
            InitializeComponent();
        }

        public void OnUpdateBadgeValue(Tuple<int, int> value)
        {
            UpdateBadgeValue?.Invoke(this, value);
        }

        public void OnSetBadgeValue(Tuple<int, int> value)
        {
            SetBadgeValue?.Invoke(this, value);
        }
    }
}
