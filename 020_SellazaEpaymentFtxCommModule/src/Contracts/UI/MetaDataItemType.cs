namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// Kind of a dialog field: a text field, or a password field with or without a confirmation field.
    /// </summary>
    public enum MetaDataItemType
    {
        Text,
        PasswordWithoutConfirm,
        PasswordWithConfirm
    }
}
