/*
 * Builds the SONRQ sign-on element, wrapped in SIGNONMSGSRQV1, that the request roots carry. It is
 * built from a contract number and UbsOfxParams.
 */
using System;
using System.Xml.Serialization;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login
{
    public class SignonRequestMessageSetV1
    {
        public SignonRequestMessageSetV1()
        {
        }

        public SignonRequestMessageSetV1(string contractNumber, UbsOfxParams ubsOfxParams, bool isLogOut)
        {
            this.SignOnRequest = new SignonRequest(contractNumber, ubsOfxParams, isLogOut);
        }

        [XmlElement(ElementName = "SONRQ")]
        public SignonRequest SignOnRequest { get; set; }
    }

    /// <summary>
    /// XmlRoot lets SignonRequest be serialized on its own, with SONRQ as the root.
    /// </summary>
    [XmlRoot(ElementName = "SONRQ")]
    public class SignonRequest
    {
        public SignonRequest()
        {
        }

        public SignonRequest(string contractNumber, UbsOfxParams ubsOfxParams, bool isLogOut)
        {
            // Local time as 14 digits from year down to second, with no time-zone part. It is
            // taken when the object is built, not when it is sent.
            this.DtClient = DateTime.Now.ToString("yyyyMMddHHmmss");
            this.UserId = contractNumber;
            // The code is uppercased and FRA becomes FRE, so fra and FRA both give FRE while deu
            // gives DEU. A null LanguageCode throws.
            this.Language = ubsOfxParams.LanguageCode.ToUpper() == "FRA" ? "FRE" : ubsOfxParams.LanguageCode.ToUpper();
            this.ApplicationId = ubsOfxParams.VendorApplication;
            this.ApplicationVersion = ubsOfxParams.VendorVersion;
            // When isLogOut is false, LogOut stays null and XmlSerializer leaves the LOGOUT
            // element out.
            if (isLogOut)
            {
                this.LogOut = "Y";
            }
        }


        [XmlElement(ElementName = "DTCLIENT")]
        public string DtClient { get; set; }

        [XmlElement(ElementName = "USERID")]
        public string UserId { get; set; }

        [XmlElement(ElementName = "LOGOUT")]
        public string LogOut { get; set; }

        [XmlElement(ElementName = "LANGUAGE")]
        public string Language { get; set; }

        [XmlElement(ElementName = "APPID")]
        public string ApplicationId { get; set; }

        [XmlElement(ElementName = "APPVER")]
        public string ApplicationVersion { get; set; }
    }
}
