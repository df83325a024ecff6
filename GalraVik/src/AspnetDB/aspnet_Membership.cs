/*
 * Entity class for one membership row: password data, e-mail, question and answer, approval and
 * lockout flags, failed-attempt counters, and dates. The aspnetdbEntitiesApi context exposes it as
 * a set. Its aspnet_Users property and the aspnet_Users.aspnet_Membership property each hold a
 * single reference, so the two entities pair one to one and share the UserId and ApplicationId
 * values.
 */
using System;

namespace GalraVik.AspnetDB
{
  public class aspnet_Membership
  {
    public System.Guid ApplicationId { get; set; }
    public System.Guid UserId { get; set; }
    public string Password { get; set; }
    public int PasswordFormat { get; set; }
    public string PasswordSalt { get; set; }
    public string MobilePIN { get; set; }
    public string Email { get; set; }
    public string LoweredEmail { get; set; }
    public string PasswordQuestion { get; set; }
    public string PasswordAnswer { get; set; }
    public bool IsApproved { get; set; }
    public bool IsLockedOut { get; set; }
    public System.DateTime CreateDate { get; set; }
    public System.DateTime LastLoginDate { get; set; }
    public System.DateTime LastPasswordChangedDate { get; set; }
    public System.DateTime LastLockoutDate { get; set; }
    public int FailedPasswordAttemptCount { get; set; }
    public System.DateTime FailedPasswordAttemptWindowStart { get; set; }
    public int FailedPasswordAnswerAttemptCount { get; set; }
    public System.DateTime FailedPasswordAnswerAttemptWindowStart { get; set; }
    public string Comment { get; set; }
    /// <summary>
    /// Being virtual, this property lets Entity Framework proxies load the linked user row lazily
    /// on first access.
    /// </summary>
    public virtual aspnet_Users aspnet_Users { get; set; }
  }
}
