namespace Elronia.Models
{
    /// <summary>
    /// One row of the modal picker: its text and its position in the list.
    /// </summary>
    public class ModalPickerItem
    {
        public int Index { get; set; }

        public string Item { get; set; }
    }
}
