// Stands in for DLToolkit.Forms.Controls' TagEntryView: a Forms layout holding a view per tag (made from
// TagItemTemplate for each item of TagItems, tapping one runs TagTappedCommand with its item) followed by the entry
// (TagEntry) where tags are typed. Text typed up to a separator (',', ';' or a space) goes through TagValidatorFactory,
// and what it returns, when not null, is added to TagItems.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class TagEntry : Entry
    {
    }

    public class TagEntryView : StackLayout
    {
        static readonly char[] Separators = { ',', ';', ' ' };

        public static readonly BindableProperty TagItemsProperty =
            BindableProperty.Create(nameof(TagItems), typeof(IList), typeof(TagEntryView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TagEntryView)bindable).OnTagItemsChanged((IList)oldValue, (IList)newValue));

        public static readonly BindableProperty TagTappedCommandProperty =
            BindableProperty.Create(nameof(TagTappedCommand), typeof(ICommand), typeof(TagEntryView), null);

        DataTemplate _tagItemTemplate;

        public TagEntryView()
        {
            Orientation = StackOrientation.Horizontal;
            TagEntry = new TagEntry { HorizontalOptions = LayoutOptions.FillAndExpand };
            TagEntry.TextChanged += OnTextChanged;
            Children.Add(TagEntry);
        }

        public TagEntry TagEntry { get; }

        public IList TagItems
        {
            get => (IList)GetValue(TagItemsProperty);
            set => SetValue(TagItemsProperty, value);
        }

        public ICommand TagTappedCommand
        {
            get => (ICommand)GetValue(TagTappedCommandProperty);
            set => SetValue(TagTappedCommandProperty, value);
        }

        public DataTemplate TagItemTemplate
        {
            get => _tagItemTemplate;
            set
            {
                _tagItemTemplate = value;
                ShowTags();
            }
        }

        public Func<string, object> TagValidatorFactory { get; set; }

        void OnTagItemsChanged(IList oldItems, IList newItems)
        {
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            ShowTags();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowTags();

        // One view per tag, in the order of TagItems, then the entry.
        void ShowTags()
        {
            while (Children.Count > 1)
                Children.RemoveAt(0);
            if (TagItems == null || TagItemTemplate == null)
                return;
            for (int i = 0; i < TagItems.Count; i++)
            {
                var item = TagItems[i];
                var view = (View)TagItemTemplate.CreateContent();
                view.BindingContext = item;
                view.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        if (TagTappedCommand?.CanExecute(item) == true)
                            TagTappedCommand.Execute(item);
                    })
                });
                Children.Insert(i, view);
            }
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue;
            if (string.IsNullOrEmpty(text) || Array.IndexOf(Separators, text[text.Length - 1]) < 0)
                return;
            var tag = TagValidatorFactory?.Invoke(text.TrimEnd(Separators).Trim());
            if (tag == null || TagItems == null)
                return;
            TagItems.Add(tag);
            TagEntry.Text = string.Empty;
        }
    }
}
