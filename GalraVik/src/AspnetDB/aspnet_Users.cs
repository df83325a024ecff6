/*
 * Entity class for one user row: name, lowered name, anonymity flag and last activity. It links
 * back to its single aspnet_Membership row.
 */
using System;

namespace GalraVik.AspnetDB
{
  public class aspnet_Users
  {
    public System.Guid ApplicationId { get; set; }
    public System.Guid UserId { get; set; }
    public string UserName { get; set; }
    public string LoweredUserName { get; set; }
    public string MobileAlias { get; set; }
    public bool IsAnonymous { get; set; }
    public System.DateTime LastActivityDate { get; set; }
    public virtual aspnet_Membership aspnet_Membership { get; set; }
  }
}
