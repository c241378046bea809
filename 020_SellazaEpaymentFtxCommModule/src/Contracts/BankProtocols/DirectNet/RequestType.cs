namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet
{
    /// <summary>
    /// Kind of a DirectNet (DXI) request; DxiHttpManager serializes the request by it.
    /// </summary>
    public enum RequestType
    {
        DxiUserIdPwdLoginRequest,
        DxiLoginTokenSelectionRequest,
        DxiLoginChallengeRequest,
        DxiLoginChangeInitialPasswordRequest,
        DxiLoginContractCollectionSelectionRequest,
        DownloadEsrFileList,
        DownloadBesr,
        UpdateEsrFileStatus,
        DownloadMt940FileList,
        DownloadMt940,
        UpdateMt940FileStatus,
        DownloadEDocsFileList,
        UploadDta,
        Logoff
    }
}
