/*
 * Holds three key handlers (euKey, authKey, cryptKey) and offers SHA-256 RSA signing helpers plus
 * a builder for the UserSignatureData XML document. The static helpers differ in input and
 * padding: a byte array or a stream with PKCS#1 v1.5 padding, or a stream hashed first and signed
 * with PSS. CreateSignatureDataDocument fills a template and, for A005, checks the given signature
 * with the euKey public key and logs the outcome.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace NorviVo
{
  class ClassSign
  {
    protected ClassKeyHandling euKey;
    protected ClassKeyHandling authKey;
    protected ClassKeyHandling cryptKey;

    public ClassSign(ClassKeyHandling euKey, ClassKeyHandling authKey, ClassKeyHandling cryptKey)
    {
      this.euKey = euKey;
      this.authKey = authKey;
      this.cryptKey = cryptKey;
    }

    protected static byte[] HashAndSignBytes(byte[] DataToSign, RSAParameters Key)
    {
      try
      {
        // Each call creates a new RSA instance; a CryptographicException from import or signing is
        // rethrown, wrapped with the method's name.
        RSA RSAalg = RSA.Create();
        RSAalg.ImportParameters(Key);
        return RSAalg.SignData(DataToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
      }
      catch (CryptographicException e)
      {
        throw new Exception("Cannot HashAndSignBytes(byte[] DataToSign, RSAParameters Key).", e);
      }
    }

    protected static byte[] HashAndSignBytesA005(Stream FileToSign, RSAParameters Key)
    {
      try
      {
        RSA RSAalg = RSA.Create();
        RSAalg.ImportParameters(Key);
        // SignData on a stream reads it from its current position to its end.
        return RSAalg.SignData(FileToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
      }
      catch (CryptographicException e)
      {
        throw new Exception("Cannot HashAndSignBytesA005(Stream FileToSign, RSAParameters Key)", e);
      }
    }

    protected static byte[] HashAndSignBytesA006(Stream fileToSign, RSAParameters key)
    {
      try
      {
        RSA rsaAlg = RSA.Create();
        rsaAlg.ImportParameters(key);

        // SignData hashes its input again, so what gets signed is the SHA-256 of this 32-byte
        // digest rather than of the stream itself.
        SHA256Managed sha256Hash = new SHA256Managed();
        return rsaAlg.SignData(sha256Hash.ComputeHash(fileToSign), HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
      }
      catch (CryptographicException e)
      {
        throw new Exception("Cannot HashAndSignBytesA006(Stream FileToSign, RSAParameters Key)", e);
      }
    }

    public string CreateSignatureDataDocument(string signatureVersion, string signatureValue, string partnerId, string userId, SignVersion signVersion)
    {
      // The template writes ° for double quotes, replaced before formatting; placeholders 0 to 3
      // take the version name, signature value, partner ID and user ID, inserted as given.
      string signatureDataTemplate = @"<?xml version=°1.0° encoding=°UTF-8°?>".Replace('°', '"')
      + @"<UserSignatureData xmlns=°http://www.ebics.org/S001° ".Replace('°', '"')
      + @"xmlns:xsi=°http://www.w3.org/2001/XMLSchema-instance° ".Replace('°', '"')
      + @"xsi:schemaLocation=°http://www.ebics.org/S001 http://www.ebics.org/S001/ebics_signature.xsd°>".Replace('°', '"')
      + @"<OrderSignatureData><SignatureVersion>{0}</SignatureVersion><SignatureValue>{1}</SignatureValue><PartnerID>{2}</PartnerID><UserID>{3}</UserID></OrderSignatureData></UserSignatureData>";

      ClassLogger.DebugLog("UserSignatureData:\r\n" + String.Format(signatureDataTemplate, signVersion.ToString(), signatureValue, partnerId, userId));

      // In the A005 case, a verification with euKey's public modulus and exponent runs only for
      // the debug log; rcBool does not change the returned document.
      if (signVersion == SignVersion.A005)
      {
        byte[] signatureByteArray = Convert.FromBase64String(signatureValue);
        byte[] fileContentByteArray = new byte[] { 32 };
        RSA rsaCng = RSA.Create();
        RSAParameters rsaPars = new RSAParameters();
        euKey.GetPubKeyParameter(out byte[] modulo, out byte[] exponent);
        rsaPars.Modulus = modulo;
        rsaPars.Exponent = exponent;
        rsaCng.ImportParameters(rsaPars);
        // Verifies against the fixed one-byte array above, hashing with SHA-256 and checking
        // PKCS#1 padding.
        bool rcBool = rsaCng.VerifyData(fileContentByteArray, signatureByteArray, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        string fileContentBase64 = Convert.ToBase64String(fileContentByteArray);
        string signatureBase64 = Convert.ToBase64String(signatureByteArray);
        string modBase64 = Convert.ToBase64String(modulo);
        string expBase64 = Convert.ToBase64String(exponent);

        ClassLogger.DebugLog(String.Format("==============================" + "\r\n\t" +
                                           "=== VERIFY A005 ===" + "\r\n\t" +
                                           "=============================="));

        ClassLogger.DebugLog(String.Format("Public Modulus: {0}", modBase64));
        ClassLogger.DebugLog(String.Format("Public Exponent: {0}", expBase64));
        ClassLogger.DebugLog(String.Format("File Content: {0}", fileContentBase64));
        ClassLogger.DebugLog(String.Format("Signature: {0}", signatureBase64));
        ClassLogger.DebugLog("rcBool = rsaCng.VerifyData(fileContentByteArray, signatureByteArray, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);");
        ClassLogger.DebugLog(String.Format("rcBool == {0}", rcBool ? "true" : "false"));

      }

      // The first placeholder is filled from the name of signVersion, for example "A005".
      return String.Format(signatureDataTemplate, signVersion.ToString(), signatureValue, partnerId, userId);
    }
  }
}
