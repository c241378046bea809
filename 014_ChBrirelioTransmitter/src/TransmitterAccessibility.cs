using System;

namespace Ch.Brirelio.Transmitter {
    internal class TransmitterAccessibility {
        /// <summary>
        /// Pings the service with a 5-second timeout and returns either the echoed text or the
        /// exception message.
        /// </summary>
        public static string SdcAccessibility(string lcInputText, string lcUrl, string lcEndpoint) {
            string lcPingResult = "";

            //creating proxy object SalaryDeclarationService
            Proxy.SalaryDeclarationServiceWse serviceProxy = new Proxy.SalaryDeclarationServiceWse();

            //test object serviceProxy
            if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy Initialization", "Object serviceProxy is null");

            //affectation d'un timeout de 5 secondes
            serviceProxy.Timeout = 5000;

            //affectation de l'url
            if (lcUrl == string.Empty) {
                lcUrl = lcEndpoint;
                Trace.WriteTrace1("Warning", "Brirelio Url not passed", "Default one is used : " + lcEndpoint);
            }
            serviceProxy.Url = lcUrl;

            //cas de la propagation des IE proxy settings (WSE et NON-WSE)
            serviceProxy = TransmitterDefaultProxySet.DefaultProxySet(serviceProxy);
            if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy IE Proxy settings", "Object serviceProxy is null");

            //2 variables intermediaires uniquement dues à la présence du modificateur "ref" dans la méthode Ping
            string lcPingString1 = lcInputText;
            // Ping takes its argument by ref, so a copy keeps the original text to compare against
            // the echo.
            string lcPingString2 = lcPingString1;

            try {
                //invoking the Brirelio web service method ping and taking back the result
                serviceProxy.Ping(ref lcPingString2);
                // Trimmed values are compared, and a mismatched echo is traced but still returned
                // to the caller.
                if (lcPingString2.Trim() != lcPingString1.Trim()) Trace.WriteTrace1("Error", "Brirelio Ping result", lcPingString2);
                lcPingResult = lcPingString2;
            }
            catch (Exception e) {
                lcPingResult = e.Message.ToString();
                Trace.WriteTrace2("Failure", "Error while pinging Brirelio", lcPingResult);
            }
            return lcPingResult;
        }
    }
}
