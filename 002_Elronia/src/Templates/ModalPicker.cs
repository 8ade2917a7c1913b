/*
 * Shows a tappable row with the current choice and, on tap, opens a list of strings as a modal
 * page. The constructor builds a two-column grid (text and pip marker, with a separator below) and
 * hooks the frame's single-tap event. A tap pushes a new ModalPickerPage and subscribes to the
 * application-wide ModalPopping event. When that page pops, a non-blank selection is copied into
 * LabelText, whose setter updates the label and raises OnSelectedItemChanged. The subscription is
 * removed only when the popping page is the one this picker pushed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Elronia.CustomRenderers;
using Elronia.Views;

namespace Elronia.Templates
{
    public class ModalPicker : ExtendedFrame
    {
        private string _labelText = string.Empty;
        /// <summary>
        /// Raises OnSelectedItemChanged only when the label exists and its text actually changes.
        /// Assigning the same value again raises nothing, and so does a change made through
        /// SetTextBinding. Assignments from code fire the event just as modal selections do.
        /// </summary>
        public string LabelText
        {
            get
            {
                return _labelText;
            }
            set
            {
                _labelText = value;
                if (_label != null && _label.Text != value)
                {
                    _label.Text = value;
                    OnSelectedItemChanged?.Invoke(this, value);
                }
            }
        }
        private string _pipText = ">";
        public string PipText
        {
            get
            {
                return _pipText;
            }
            set
            {
                _pipText = value;
                if (_pip != null)
                {
                    _pip.Text = value;
                }
            }
        }

        private double _fontSize = 14;
        /// <summary>
        /// Non-positive values are ignored and the previous size stays. A valid value is pushed to
        /// both the label and the pip.
        /// </summary>
        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (value > 0)
                {
                    _fontSize = value;
                    if (_label != null)
                    {
                        _label.FontSize = value;
                    }
                    if (_pip != null)
                    {
                        _pip.FontSize = value;
                    }
                }
            }
        }
        private ModalPickerPage _modal;
        private Label _label;
        private Label _pip;

        public event EventHandler<string> OnSelectedItemChanged;

        /// <summary>
        /// Held by reference from the constructor and handed to every ModalPickerPage this picker
        /// opens.
        /// </summary>
        private List<string> _items;

        public ModalPicker(List<string> items)
        {
            _items = items;
            CreateView();
            this.SingleTap += HandleSingleTap;
        }

        private void CreateView()
        {
            base.Margin = 0;
            base.Padding = 0;
            base.HasShadow = false;
            this.BorderRadius = 0;
            this.BorderRadiusUWP = 0;
            this.BorderWidth = 0;
            this.CornerRadius = 0;

            // Writes the backing field directly, before the labels exist, so the labels start at
            // 18 on Android and UWP, 16 on iOS and 14 elsewhere. This bypasses the FontSize
            // setter.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    _fontSize = 18;
                    break;
                case Device.iOS:
                    _fontSize = 16;
                    break;
                case Device.UWP:
                    _fontSize = 18;
                    break;
            }

            _label = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Text = this.LabelText,
                FontSize = this.FontSize,
                Margin = new Thickness(8, 0),
                LineBreakMode = LineBreakMode.NoWrap
            };

            _pip = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.None : FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Text = this.PipText,
                FontSize = this.FontSize
            };

            // Star widths 0.9 and 0.1 give the label nine tenths of the row and the pip one tenth.
            // The second row holds only the separator.
            Grid grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 8,
                ColumnSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                 {
                     new RowDefinition { Height = GridLength.Auto },
                     new RowDefinition { Height = GridLength.Auto }
                 },
                ColumnDefinitions = new ColumnDefinitionCollection
                 {
                     new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                     new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) }
                 }
            };

            grid.Children.Add(_label, 0, 0);
            grid.Children.Add(_pip, 1, 0);
            // Spans columns 0 up to 2 (exclusive) in row 1, so the separator runs under both the
            // label and the pip.
            grid.Children.Add(CommonTemplates.GetListViewSeparator(), 0, 2, 1, 2);

            base.Content = grid;
        }

        /// <summary>
        /// Builds a new page per tap and replaces _modal, so OnModalPagePopping recognises only the
        /// most recently opened page. The handler is attached before PushModalAsync so that page's
        /// later pop is observed.
        /// </summary>
        private void HandleSingleTap(object sender, Xamarin.Forms.Point e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    this._modal = new ModalPickerPage(_items);
                    Application.Current.ModalPopping += this.OnModalPagePopping;
                    await Application.Current.MainPage.Navigation.PushModalAsync(this._modal);
                }
                catch (Exception ex)
                {
                }
            });
        }

        /// <summary>
        /// ModalPopping fires for every modal page in the app, so the reference check limits this
        /// handler to the page this picker pushed. A null or whitespace selection leaves LabelText
        /// untouched. The chosen text is applied later on the main thread, and _modal is read again
        /// at that moment.
        /// </summary>
        private void OnModalPagePopping(object sender, ModalPoppingEventArgs e)
        {
            try
            {
                if (e.Modal == this._modal)
                {
                    if (this._modal.SelectedItemRef != null && !string.IsNullOrWhiteSpace(this._modal.SelectedItemRef.Item))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                LabelText = this._modal.SelectedItemRef.Item;
                            }
                            catch (Exception ex)
                            {
                            }
                        });
                    }
                    Application.Current.ModalPopping -= this.OnModalPagePopping;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Binds the label's Text straight to a property of its BindingContext. Updates through
        /// this binding bypass the LabelText setter, so they neither change _labelText nor raise
        /// OnSelectedItemChanged.
        /// </summary>
        public void SetTextBinding(string bindingPropertyName, BindingMode bindingMode = BindingMode.TwoWay)
        {
            try
            {
                if (_label != null)
                {
                    _label.SetBinding(Label.TextProperty, new Binding(bindingPropertyName, bindingMode));
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
