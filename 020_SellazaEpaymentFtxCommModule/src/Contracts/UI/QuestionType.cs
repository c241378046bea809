namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// What a login dialog asks the user for; DialogManager builds the dialog for each.
    /// </summary>
    public enum QuestionType
    {
        Password,
        PasswordAndUserId,
        PasswordAndNextPos,
        ContractAndPassword,
        ContractAndPasswordAndUserId,
        ContractAndPasswordAndNextPos,
        StringList,
        MatrixTan,
        SmsTan,
        PhotoTan,
        MatrixAndNewPassword,
        SmsTanAndNewPassword
    }
}
