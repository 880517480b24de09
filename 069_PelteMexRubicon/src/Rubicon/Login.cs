/*
 * Data for a student login: the request fields, and a subclass that adds the login outcome.
 * LoginSuccessful defaults to false until it is set.
 */
namespace PelteMex.Rubicon.Rubicon
{
    public class StudentLoginParams
    {
        public string UserName { get; set; }
        public string EncryptedPassword { get; set; }
        public string InstitutionId { get; set; }
    }

    public class StudentLogin : StudentLoginParams
    {
        public bool LoginSuccessful { get; set; } = false;
        public string ExpirationDate { get; set; }
        public string SessionId { get; set; }
        public string Id { get; set; }
    }
}
