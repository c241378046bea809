/*
 * Option base whose identification also carries a user id and password, for option calls that
 * require credentials.
 */
namespace talnonix.Option
{
    public abstract class OptionCredential : Option
    {
        /// <summary>
        /// Veuillez respecter l'ordre des paramètres mis dans la facture PDF et lors de l'appel du WS
        /// </summary>
        public string UserId { get; set; }

        public string Password { get; set; }

        public OptionCredential() { }
        /// <summary>
        /// The double language is cast to the enum, so 1.0 becomes the member with value 1, and
        /// fractions are truncated.
        /// </summary>
        public OptionCredential(string url, string appKey, double language, string userid, string password) : this(url, appKey, (talnonix.PostWebstamp.wsws_identification_language)language, userid, password)
        {
        }

        public OptionCredential(string url, string appKey, talnonix.PostWebstamp.wsws_identification_language language, string userid, string password) : base(url, appKey, language)
        {
            UserId = userid;
            Password = password;
        }

        protected override void LoadIdentification()
        {
            // The base call first sets application and language, and the credentials are added on
            // top.
            base.LoadIdentification();
            identification.userid = UserId;
            identification.password = Password;
        }
    }
}
