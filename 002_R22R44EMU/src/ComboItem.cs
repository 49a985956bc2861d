namespace SharedUsbProtocol
{
    // An item of a combo box bound with DisplayMember "Text" and ValueMember "Value"
    public class ComboItem<TText, TValue>
    {
        public TText Text { get; set; }
        public TValue Value { get; set; }

        public ComboItem(TText text, TValue value)
        {
            Text = text;
            Value = value;
        }
    }
}
