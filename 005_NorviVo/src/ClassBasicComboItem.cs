namespace NorviVo
{
    /// <summary>
    /// One entry of a combo box: the text shown (DisplayValue) and the value behind it.
    /// </summary>
    class ClassBasicComboItem
    {
        public ClassBasicComboItem(string displayValue, string value)
        {
            this.DisplayValue = displayValue;
            this.Value = value;
        }

        public string DisplayValue { get; }

        public string Value { get; }

        public override string ToString()
        {
            return this.DisplayValue;
        }
    }
}
