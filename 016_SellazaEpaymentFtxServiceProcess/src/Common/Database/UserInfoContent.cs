namespace Sellaza.Epayment.Common.Database
{
    /// <summary>
    /// Who works with the database: the signed-in user's identity, copied from the user token
    /// when a database context or entity provider is created.
    /// </summary>
    public class UserInfoContent
    {
        public int UserId { get; set; }

        public string Culture { get; set; }

        public int LoginDomainId { get; set; }

        public bool DeviceIsTrusted { get; set; }

        public int CommunityId { get; set; }

        public int MandatorId { get; set; }
    }
}
