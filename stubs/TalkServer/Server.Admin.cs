// The stand-in IM server's answers about the organisation, reports and the administrator's operations (TalkBase.Client.TalkBaseInfoTypes 1089-1095, 1104; query 2031).
using System;
using System.Collections.Generic;
using System.Linq;
using ESFramework;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using T = TalkBase.Client.TalkBaseInfoTypes;

namespace TalkServer
{
    /// <summary>
    /// A frozen account is also disabled (refused at logon) and reads as UserState.Frozen.
    /// </summary>
    public partial class UserData
    {
        public bool Frozen { get; set; }
    }

    public partial class Server
    {
        private readonly List<Report> reports = new List<Report>();

        private void RegisterAdminHandlers()
        {
            this.RegisterQuery(T.AddOrgItem, (src, type, info) => this.ChangeOrg(src, Deserialize<OrayOrganization>(info), false));
            this.RegisterQuery(T.UpdateOrgItem, (src, type, info) => this.ChangeOrg(src, Deserialize<OrayOrganization>(info), false));
            this.RegisterQuery(T.DeleteOrgItem, (src, type, info) => this.ChangeOrg(src, new OrayOrganization { OrgID = Utf8(info) }, true));
            this.RegisterQuery(T.ChangeUserState4Admin, this.ChangeUserState4Admin);
            this.RegisterQuery(T.AddReport, this.AddReport);
            this.RegisterQuery(T.GetReportPage, (src, type, info) => Serialize(this.GetReportPage(src, Deserialize<GetReportPageContract>(info))));
            this.RegisterQuery(T.HandleReport, this.HandleReport);
            this.RegisterQuery(BusinessInfoTypes.ChangeUserInfo4Admin, this.ChangeUserInfo4Admin);
        }

        /// <summary>
        /// Whether the organisation is enabled (the logon options' OrgEnabled).
        /// </summary>
        private bool OrgEnabled
        {
            get { return this.Data.Options.Value<bool?>("OrgEnabled") == true; }
        }

        private void DemandAdmin(string userID, string what)
        {
            Demand(this.Users[userID].IsAdmin, what + " (administrators only)");
        }

        #region Organisation
        /// <summary>
        /// Adds, renames or deletes a department; the other online users are told to reload the organisation.
        /// </summary>
        private byte[] ChangeOrg(string src, OrayOrganization item, bool delete)
        {
            this.DemandAdmin(src, "changing the organisation");
            lock (this.storeLocker)
            {
                OrgData org = this.Data.Orgs.Find(o => o.ID == item.OrgID);
                if (delete)
                {
                    this.Data.Orgs.Remove(org);
                }
                else if (org == null)
                {
                    this.Data.Orgs.Add(new OrgData { ID = item.OrgID, Name = item.Name });
                }
                else
                {
                    org.Name = item.Name;
                }
            }
            foreach (string id in this.GetOnlineUsers().Where(id => id != src))
            {
                this.Send(id, T.OrgItemChanged, Utf8(item.OrgID));
            }
            return null;
        }
        #endregion

        #region Users
        /// <summary>
        /// Frozen and stopped accounts are put off line and refused at logon; any other state makes the account usable again.
        /// Every online user is told, as for an edit.
        /// </summary>
        private byte[] ChangeUserState4Admin(string src, ClientType clientType, byte[] info)
        {
            UserStateContract c = Deserialize<UserStateContract>(info);
            this.DemandAdmin(src, "changing the state of " + c.UserID);
            UserData u;
            if (!this.Users.TryGetValue(c.UserID ?? string.Empty, out u))
            {
                throw new InvalidOperationException("The user " + c.UserID + " does not exist.");
            }
            lock (this.storeLocker)
            {
                u.Frozen = c.UserState == UserState.Frozen;
                u.Disabled = u.Frozen || c.UserState == UserState.StopUsing;
            }
            if (u.Disabled)
            {
                this.KickOut(u.UserID);
            }
            this.NotifyAllOnline(u.UserID);
            return null;
        }

        /// <summary>
        /// Query 2031: ReturnResultContract; fields left empty keep their value. Every online user is told.
        /// </summary>
        private byte[] ChangeUserInfo4Admin(string src, ClientType clientType, byte[] info)
        {
            ChangeUserInfo4Admin c = Deserialize<ChangeUserInfo4Admin>(info);
            UserData u;
            if (!this.Users[src].IsAdmin)
            {
                return Serialize(new ReturnResultContract(1, "Only an administrator may change other users."));
            }
            if (!this.Users.TryGetValue(c.UserID ?? string.Empty, out u))
            {
                return Serialize(new ReturnResultContract(2, "The user " + c.UserID + " does not exist."));
            }
            lock (this.storeLocker)
            {
                u.Name = string.IsNullOrEmpty(c.UserName) ? u.Name : c.UserName;
                u.PasswordMD5 = string.IsNullOrEmpty(c.PasswordMD5) ? u.PasswordMD5 : c.PasswordMD5;
                u.OrgID = c.OrgID ?? u.OrgID;
                u.Phone = string.IsNullOrEmpty(c.Phone) ? u.Phone : c.Phone;
                u.Signature = c.Signature ?? u.Signature;
                u.Position = c.Position ?? u.Position;
                u.Version++;
            }
            this.NotifyAllOnline(u.UserID);
            return Serialize(new ReturnResultContract(0, string.Empty));
        }

        /// <summary>
        /// A new user, or a change of a user's name, department or state, shows in every organisation tree: every online user is told.
        /// </summary>
        private void NotifyAllOnline(string userID)
        {
            foreach (string id in this.GetOnlineUsers())
            {
                this.Send(id, T.UserInfoChanged, Utf8(userID));
            }
        }
        #endregion

        #region Reports
        /// <summary>
        /// Int32: the AutoID given to the report.
        /// </summary>
        private byte[] AddReport(string src, ClientType clientType, byte[] info)
        {
            Report report = Deserialize<Report>(info);
            lock (this.storeLocker)
            {
                report.AutoID = ++this.lastAutoID;
                report.OperatorID = src;
                report.CreateTime = DateTime.Now;
                report.IsHandled = 0;
                this.reports.Add(report);
            }
            return BitConverter.GetBytes(report.AutoID);
        }

        /// <summary>
        /// The reports in the handled state asked for, of the reporter and suspect named (when named), newest first, one page.
        /// </summary>
        private List<Report> GetReportPage(string src, GetReportPageContract c)
        {
            this.DemandAdmin(src, "reading reports");
            lock (this.storeLocker)
            {
                IEnumerable<Report> found = this.reports.Where(r => (r.IsHandled == 1) == c.IsHandled && (string.IsNullOrEmpty(c.ReportID) || r.OperatorID == c.ReportID)
                    && (string.IsNullOrEmpty(c.SuspecterID) || r.SuspecterID == c.SuspecterID)).OrderByDescending(r => r.AutoID);
                return found.Skip((int)Math.Min((long)c.PageIndex * c.PageSize, int.MaxValue)).Take(c.PageSize).ToList();
            }
        }

        private byte[] HandleReport(string src, ClientType clientType, byte[] info)
        {
            HandleReportContract c = Deserialize<HandleReportContract>(info);
            this.DemandAdmin(src, "handling reports");
            lock (this.storeLocker)
            {
                Report report = this.reports.Find(r => r.AutoID == c.AutoID);
                if (report == null)
                {
                    throw new InvalidOperationException("No report " + c.AutoID + ".");
                }
                report.IsHandled = 1;
                report.HandleResult = c.HandleResult ?? string.Empty;
            }
            return null;
        }
        #endregion
    }
}
