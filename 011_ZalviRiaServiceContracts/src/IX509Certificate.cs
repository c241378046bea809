/*
 * Exposes one certificate's identifying fields and its base64 form, signs text and verifies
 * signatures. SetPassword supplies a password.
 */
namespace ZalviRia.ServiceContracts
{
    public interface IX509Certificate
    {
        string GetFilename();
        string GetIssuerName();
        string GetSerialNumber();
        string GetSki();
        string GetSubjectName();
        string GetClr();
        bool VerifySignature(string originalText, byte[] signature);
        byte[] Sign(string originalText);
        string GetCertificateBase64();
        void SetPassword(string pwd);
        string GetBazoogaString();
    }
}
