using Xamarin.Forms;

namespace Elronia.CustomRenderers
{
    public class QLDocumentView : View
    {

        #region FilePath bindable property

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        public static readonly BindableProperty FilePathProperty = BindableProperty.Create(propertyName: nameof(FilePath), returnType: typeof(string), declaringType: typeof(QLDocumentView), defaultValue: default(string), defaultBindingMode: BindingMode.OneWay);

        #endregion

        #region FileName bindable property

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public static readonly BindableProperty FileNameProperty = BindableProperty.Create(propertyName: nameof(FileName), returnType: typeof(string), declaringType: typeof(QLDocumentView), defaultValue: default(string), defaultBindingMode: BindingMode.OneWay);

        #endregion
    }
}
