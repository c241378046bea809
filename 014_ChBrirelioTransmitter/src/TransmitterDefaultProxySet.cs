/*
 * Points a web service proxy at the system default web proxy with the current user's default
 * credentials. There is one overload for the plain proxy class and one for the WSE class, and each
 * sets the proxy on the object it was given and returns that same object.
 */
using System.Net;

namespace Ch.Brirelio.Transmitter {
    internal class TransmitterDefaultProxySet {
        public static Ch.Brirelio.Transmitter.Proxy.SalaryDeclarationService DefaultProxySet(Proxy.SalaryDeclarationService myProxy) {
            IWebProxy myWebProxy = WebRequest.DefaultWebProxy;

            myWebProxy.Credentials = CredentialCache.DefaultCredentials;
            myProxy.Proxy = myWebProxy;
            return myProxy;

        }
        
        //SalaryDeclarationServiceWse
        public static Ch.Brirelio.Transmitter.Proxy.SalaryDeclarationServiceWse DefaultProxySet(Proxy.SalaryDeclarationServiceWse myProxy) {
            IWebProxy myWebProxy = WebRequest.DefaultWebProxy;

            myWebProxy.Credentials = CredentialCache.DefaultCredentials;
            myProxy.Proxy = myWebProxy;
            return myProxy;

        }
    }

    
}
