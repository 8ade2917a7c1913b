/*
 * Builds the phone-number input pieces as two layouts for a page to place: a country picker, and a
 * row holding a "+" label, a country-code entry and a number entry. The entries bind two-way to
 * CountryCode and PhoneNumber on the BindingContext they receive. Picking a country name writes
 * its numeric code into the code entry. Each entry's TextChanged handler strips non-digits and
 * cuts overlong text by rewriting Text, which re-enters the handler, and then calls
 * HandleNextButtonIsEnabled. That method raises HasValidInputChanged, reporting whether the number
 * length matches the country's expected national length.
 */
using System;
using System.Linq;
using Elronia.CustomRenderers;
using Elronia.Data;
using Elronia.Resx;
using Xamarin.Forms;

namespace Elronia.Templates
{
    public class PhoneNumberEntryTemplate
    {
        /// <summary>
        /// Supplies the picker's country names once at construction. The name-to-code and
        /// code-to-length lookups below use whichever instance is set when they run.
        /// </summary>
        public CountryCodes CountryCodeHelper { get; set; }
        /// <summary>
        /// Raised with false when either entry is blank, and otherwise with the length-check
        /// result. It can fire more than once per edit, because rewriting Text re-runs the
        /// handlers.
        /// </summary>
        public event EventHandler<bool> HasValidInputChanged;

        public StackLayout CountryPickerAreaLayout { get; private set; }
        public StackLayout PhoneAreaLayout { get; private set; }
        /// <summary>
        ///  just layout the contents and show values for the other entries
        /// </summary>
        public ModalPicker CountryPicker { get; private set; }
        /// <summary>
        /// Maxlength setup is 4
        /// On TextChanged "+" is removed from the entry
        /// Only numeric values are valid
        /// </summary>
        public BaseEntry CountryCodeEntry { get; private set; }
        /// <summary>
        ///  Location setup International setup is 13
        ///  Only numeric values are valid
        /// </summary>
        public BaseEntry PhoneNumberEntry { get; private set; }

        public PhoneNumberEntryTemplate()
        {
            CountryCodeHelper = new CountryCodes();
            this.InitializeLayoutItems();
        }

        private void InitializeLayoutItems()
        {
            // The resource must hold a boxed double; any other type makes this cast throw.
            var entryTextSize = (double)Application.Current.Resources["PhoneEntryTextSize"];
            // Placed before the code entry, so the entry itself holds digits only.
            var attachedEntryLabel = new Label()
            {
                Text = "+",
                FontSize = entryTextSize,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };


            this.CountryCodeEntry = new BaseEntry()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 75,
                MaxLength = 4,
                Keyboard = Keyboard.Numeric,
                FontSize = entryTextSize,
                Text = ""
            };

            // Because the binding is two-way, a CountryCode value set by the view model also
            // passes through OnCountryCodeEntryTextChanged and gets sanitised.
            this.CountryCodeEntry.SetBinding(Entry.TextProperty, "CountryCode", BindingMode.TwoWay);
            this.CountryCodeEntry.TextChanged += OnCountryCodeEntryTextChanged;


            this.PhoneNumberEntry = new BaseEntry()
            {
                MaxLength = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Numeric,
                Placeholder = AppResources.PhoneNumberEntryPlaceholder,
                FontSize = entryTextSize,
                Text = ""
            };

            this.PhoneNumberEntry.SetBinding(Entry.TextProperty, "PhoneNumber", BindingMode.TwoWay);
            this.PhoneNumberEntry.TextChanged += OnPhoneNumberEntryTextChanged;


            this.CountryPickerAreaLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 0
            };

            this.PhoneAreaLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = 0,
                Spacing = 4
            };


            // The picker's label shows the selected country name, and its change event drives the
            // code entry.
            this.CountryPicker = new ModalPicker(this.CountryCodeHelper.CountryList)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 8)
            };
            this.CountryPicker.OnSelectedItemChanged += HandleModalPickerSelectedItemChanged;

            this.CountryPickerAreaLayout.Children.Add(this.CountryPicker);



            // Need to fix the placeholder appearance on platforms
            switch (Device.RuntimePlatform)
            {
                // Android and iOS take the placeholder colour from the app resources; UWP keeps
                // the platform default.
                case Device.Android:
                    this.PhoneNumberEntry.PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"];
                    break;
                case Device.iOS:
                    this.PhoneNumberEntry.PlaceholderColor = (Color)Application.Current.Resources["EntryPlaceholderColor"];
                    break;
                case Device.UWP:
                    break;
            }


            // Add the items to the Phone Area Layout
            this.PhoneAreaLayout.Children.Add(attachedEntryLabel);
            this.PhoneAreaLayout.Children.Add(this.CountryCodeEntry);
            this.PhoneAreaLayout.Children.Add(this.PhoneNumberEntry);
        }

        /// <summary>
        /// Runs on the main thread because it writes an entry's Text. Setting that Text raises
        /// OnCountryCodeEntryTextChanged, so validation follows every picker choice.
        /// </summary>
        private void HandleModalPickerSelectedItemChanged(object sender, string e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    CountryCodeEntry.Text = CountryCodeHelper.GetCountryCodeFromName(e).ToString();
                }
                catch (Exception ex)
                {
                }
            });
        }

        /// <summary>
        /// Example: typing "+44" gives "44". The first pass sees a non-digit, writes "44" and
        /// returns; that write raises TextChanged again, and the second pass validates. A value
        /// longer than MaxLength, such as "12345", is cut to "1234" the same way. Blank or
        /// whitespace text skips sanitising and reports invalid. Events whose old and new values
        /// match are ignored.
        /// </summary>
        private void OnCountryCodeEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.OldTextValue == e.NewTextValue) { return; }
                if (string.IsNullOrWhiteSpace(this.CountryCodeEntry.Text))
                {
                    HandleNextButtonIsEnabled();
                    return;
                }
                var sanitizedString = new string(this.CountryCodeEntry.Text.ToCharArray().Where(x => char.IsDigit(x)).ToArray());

                if (sanitizedString != this.CountryCodeEntry.Text)
                {
                    this.CountryCodeEntry.Text = sanitizedString;
                    return;
                }
                else
                {
                    // Check maxlength
                    if (this.CountryCodeEntry.Text.Length > this.CountryCodeEntry.MaxLength)
                    {
                        this.CountryCodeEntry.Text = this.CountryCodeEntry.Text.Substring(0, this.CountryCodeEntry.MaxLength);
                    }
                }
                HandleNextButtonIsEnabled();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Follows the same sanitise, truncate and validate cycle as the country-code handler, with
        /// MaxLength 13, but has no early exit for matching old and new values. Example: "555-0100"
        /// is rewritten to "5550100", and that rewrite re-enters here to validate.
        /// </summary>
        private void OnPhoneNumberEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            // Make sure fixed number has no characters
            try
            {
                if (string.IsNullOrWhiteSpace(this.PhoneNumberEntry.Text))
                {
                    HandleNextButtonIsEnabled();
                    return;
                }

                var sanitizedString = new string(this.PhoneNumberEntry.Text.ToCharArray().Where(x => char.IsDigit(x)).ToArray());
                if (sanitizedString != this.PhoneNumberEntry.Text)
                {
                    this.PhoneNumberEntry.Text = sanitizedString;
                    return;
                }
                else
                {
                    // Check maxlength
                    if (this.PhoneNumberEntry.Text.Length > this.PhoneNumberEntry.MaxLength)
                    {
                        this.PhoneNumberEntry.Text = this.PhoneNumberEntry.Text.Substring(0, this.PhoneNumberEntry.MaxLength);
                    }
                }
                HandleNextButtonIsEnabled();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Requires both entries to be non-blank before parsing. int.Parse relies on the code text
        /// being all digits, which the code entry's handler enforces, and four digits always fit in
        /// an int.
        /// </summary>
        private void HandleNextButtonIsEnabled()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.PhoneNumberEntry.Text) || string.IsNullOrWhiteSpace(this.CountryCodeEntry.Text))
                {
                    HasValidInputChanged?.Invoke(this, false);
                    return;
                }

                if (this.PhoneNumberEntry.Text.Length > 0 && this.CountryCodeEntry.Text.Length > 0)
                {
                    // A length of 1 from the helper accepts any number length; otherwise the
                    // number must have exactly that many digits. Example: with a length of 10,
                    // "123456789" gives false and "1234567890" gives true.
                    int nsnLen = CountryCodeHelper.GetNSNLengthByCountryCode(int.Parse(this.CountryCodeEntry.Text));
                    var hasValidInput = nsnLen == 1 || nsnLen == this.PhoneNumberEntry.Text.Length;
                    HasValidInputChanged?.Invoke(this, hasValidInput);
                    return;
                }
                else if (this.PhoneNumberEntry.Text.Length == 0 || this.CountryCodeEntry.Text.Length == 0)
                {
                    HasValidInputChanged?.Invoke(this, false);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }


}
