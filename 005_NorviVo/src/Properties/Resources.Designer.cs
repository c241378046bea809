namespace NorviVo.Properties
{
    /// <summary>
    /// The texts of the contract dialog (Resources.resx; German, the neutral language).
    /// </summary>
    internal static class Resources
    {
        private static readonly System.Resources.ResourceManager ResourceManager = new System.Resources.ResourceManager("NorviVo.Properties.Resources", typeof(Resources).Assembly);

        internal static string Abbrechen => ResourceManager.GetString("Abbrechen");

        internal static string AenderungenJetztSpeichern => ResourceManager.GetString("AenderungenJetztSpeichern");

        internal static string AenderungenSpeichern => ResourceManager.GetString("AenderungenSpeichern");

        internal static string AlleDateien => ResourceManager.GetString("AlleDateien");

        internal static string Antwort => ResourceManager.GetString("Antwort");

        internal static string DasXmlFragment => ResourceManager.GetString("DasXmlFragment");

        internal static string DbDirDarfNichtNullOderLeer => ResourceManager.GetString("DbDirDarfNichtNullOderLeer");

        internal static string DetailsFachlicheRueckmeldung => ResourceManager.GetString("DetailsFachlicheRueckmeldung");

        internal static string DetailsTechnischeRueckmeldungen => ResourceManager.GetString("DetailsTechnischeRueckmeldungen");

        internal static string DialogSchliessenUndAenderungenVerwerfen => ResourceManager.GetString("DialogSchliessenUndAenderungenVerwerfen");

        internal static string DieAntwortDesEbicsServersKannNichtInterpretiert => ResourceManager.GetString("DieAntwortDesEbicsServersKannNichtInterpretiert");

        internal static string DieNeuenParameterMuessenGespeichert => ResourceManager.GetString("DieNeuenParameterMuessenGespeichert");

        internal static string DieOeffentlichenSchluesselWurden => ResourceManager.GetString("DieOeffentlichenSchluesselWurden");

        internal static string DieParameterWurdenGespeichert => ResourceManager.GetString("DieParameterWurdenGespeichert");

        internal static string DieUebermittlungWar => ResourceManager.GetString("DieUebermittlungWar");

        internal static string EnhaeltEineUngueltigeEingabe => ResourceManager.GetString("EnhaeltEineUngueltigeEingabe");

        internal static string Fehler => ResourceManager.GetString("Fehler");

        internal static string FeldDarfNichtLeerSein => ResourceManager.GetString("FeldDarfNichtLeerSein");

        internal static string MeldungSenden => ResourceManager.GetString("MeldungSenden");

        internal static string ReportText => ResourceManager.GetString("ReportText");

        internal static string ReturnCode => ResourceManager.GetString("ReturnCode");

        internal static string Speichern => ResourceManager.GetString("Speichern");

        internal static string WaehleZertifikatMitOeffentlichemSchluessel => ResourceManager.GetString("WaehleZertifikatMitOeffentlichemSchluessel");

        internal static string WertNachAngabenBankEingeben => ResourceManager.GetString("WertNachAngabenBankEingeben");

        internal static string Zertifikat => ResourceManager.GetString("Zertifikat");

        internal static string erfolgreich => ResourceManager.GetString("erfolgreich");

        internal static string fehlerhaft => ResourceManager.GetString("fehlerhaft");
    }
}
