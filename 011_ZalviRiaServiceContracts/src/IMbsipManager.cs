namespace ZalviRia.ServiceContracts
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IMbsipManager
    {
        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// MbsipInitialize
        /// </summary>
        /// <param name="TurnOnAdvancedLogging">true</param>
        /// <param name="ForceCertificateIsValid">false</param>
        Task<bool> Initialize(bool TurnOnAdvancedLogging, bool ForceCertificateIsValid, ILogger logger);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// Method = MbsioipConnect
        /// 
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide pendant l’exécution d’un appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès. en plus MbsipConnectAg retourne la valeur '-99' s’il y a un message d’erreur.
        /// </summary>
        /// <param name="hostName">string/FQDN of host server</param>
        /// <param name="port">portnumber usually 443</param>
        Task<bool> ConnectTcpSsl(string hostName, int port);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// MbsipDisconnect
        /// 
        /// Termine la connexion TCP/TLS entre le serveur MESSAGE BOX et l’hôte.
        ///
        /// Le programme Aggregate Client doit appeler cette fonction s’il n’a plus besoin de la connexion. 
        /// Si cette fonction renvoie la valeur zéro, la connexion a été terminée avec succès. 
        /// Si elle renvoie une valeur autre que zéro, une erreur s’est produite lors de la fermeture de la connexion.
        ///
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide après chaque appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès en plus MbsipDisconnect returnt '-1' si il y a un message d’erreur.
        /// </summary>
        Task<bool> DisConnectTcpSsl();

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// Method MbsipConnectMbsip
        /// 
        /// Établit une connexion Aggregate Service entre le serveur MESSAGE BOX et l’hôte.
        ///
        /// Le programme Aggregate Client doit appeler cette fonction avant de tenter toute autre communication avec le serveur MESSAGE BOX. 
        ///
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide après chaque appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès en plus MbsipConnectMbsip returnt '-1' si il y a un message d’erreur.
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        Task<bool> AggregateConnectMbsip(string serverId, string userId, string password);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// Method MbsipConnectMbsipNg
        /// 
        /// Client Initiated Token Login, Version 2 is active for SIX telekurs WAY customers only
        ///
        /// Ouvre une session sur le ou les intergiciels. 
        /// Les utilisateurs MESSAGE BOX appartenant à une organisation de type TPS DSP ou TPS BSP doivent employer cette fonction 
        /// plutôt que MbsipConnectMbsip.
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="userId"></param>
        /// <param name="PasswordFixedPart"></param>
        /// <param name="PasswordDynamicPart"></param>
        /// <param name="PasswordSessionId"></param>
        Task<bool> AggregateConnectMbsip2(string serverId, string userId, string PasswordFixedPart, string PasswordDynamicPart, string PasswordSessionId);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// Method MbsipDisconnectMbsip
        /// 
        /// Termine une connexion Aggregate Service.
        /// </summary>
        Task<bool> AggregateDisConnectMbsip();

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// MbsipSendFile
        /// 
        /// Soumet un ordre d’importation sept-bit au serveur MESSAGE BOX.
        ///
        /// Cette fonction prend en charge l’envoi d’un fichier sept-bit volumineux. La taille maximale des données qu’une seule fonction peut traiter est 65 535 octets. 
        /// Des fonctions supplémentaires seront exécutées automatiquement si le fichier soumis est supérieur à 65 535 octets. 
        /// Le paramètre _Params.TimeStamp.ChunkCounter sera augmenté automatiquement pour chaque fonction supplémentaire executée.
        ///
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide avant l’exécution d’un nouvel appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès. en plus MbsipSendFile returnt '-90' jusqu'à '-200' si il y a un message d’erreur.
        /// </summary>
        /// <param name="FileBytes"></param>
        Task<IMbsipResults01> AggregateSendFile(byte[] FileBytes);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// Method MbsipReceiveFile
        ///
        /// Reçoit un ordre d’exportation sept-bit du serveur MESSAGE BOX. 
        ///
        /// Cette fonction prend en charge la réception de fichiers sept-bit volumineux. 
        /// La taille maximale des données qu’une seule fonction peut renvoyer est 65 535 octets. 
        /// Des fonctions supplémentaires seront exécutées automatiquement si le fichier reçu est supérieur à 65 535 octets. 
        /// Le paramètre _Params.TimeStamp.ChunkCounter sera augmenté automatiquement pour chaque fonction supplémentaire exécutée. 
        ///
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide avant l’exécution d’un nouvel appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès. en plus MbsipReceiveFile returnt '-90' jusqu'à '-200' si il y a un message d’erreur.
        /// </summary>
        /// <param name="fileName"></param>
        Task<IMbsipResults02> AggregateReceiveFile(string fileName);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// MbsipSendMultipleFiles
        /// 
        /// Soumet un ordre d’importation sept-bit avec un ou plusieurs fichiers au serveur MESSAGE BOX. 
        ///
        /// Cette fonction est destinée à transmettre les fichiers des servcies MT et DTAUS. 
        /// La taille maximale des données qu’une seule fonction peut traiter est 65 535 octets. 
        /// N’essayez pas de soumettre un fichier sept-bit volumineux. 
        ///
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide avant l’exécution d’un nouvel appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès en plus MbsipSendMultipleFiles returnt '-90' jusqu'à '-200' si il y a un message d’erreur.
        /// </summary>
        /// <param name="listOfFiles"></param>
        Task<IMbsipResults03> AggregateSendMultipleFiles(List<byte[]> listOfFiles);

        /// <summary>
        /// MB SignalIt Classic / Aggregate Client API / Version 7.6
        /// MbsipReceiveMultipleFiles
        /// 
        /// Reçoit une session sept-bit avec un ou plusieurs fichiers du serveur MESSAGE BOX. 
        ///
        /// Cette fonction est destinée à transmettre les fichiers des servcies MT et DTAUS.
        /// La taille maximale des données qu’une seule fonction peut renvoyer est 65 535 octets. 
        /// De multiples fonctions seront executées automatiquement, si des tailles plus importantes sont retournés. 
        ///
        /// Le programme Aggregate Client doit tester que la rubrique '[ERROR]' est vide avant l’exécution d’un nouvel appel de fonction. 
        /// Si tel est le cas, l’appel de fonction n’a pas terminé avec succès en plus MbsipReceiveMultipleFiles returnt '-90' jusqu'à '-200' si il y a un message d’erreur.
        /// </summary>
        /// <param name="AutomaticSessionIdDetection"></param>
        /// <param name="ManualyAssignedSessionId"></param>
        /// <param name="LowerRange"></param>
        /// <param name="UpperRange"></param>
        Task<IMbsipResults04> AggregateReceiveMultipleFiles(bool AutomaticSessionIdDetection, string ManualyAssignedSessionId, int LowerRange, int UpperRange);

        string PingTest(string input);
    }
}
