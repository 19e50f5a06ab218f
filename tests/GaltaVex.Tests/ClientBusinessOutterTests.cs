using System;
using System.Collections.Generic;
using System.Linq;
using ESBasic.Security;
using ESPlus.Serialization;
using EvteMex;
using TalkBase;
using Xunit;
using Center = TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization>;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 应用的 ClientBusinessOutter：短信验证码、查手机号、管理员改人员信息，经进程内的 TalkServer 应答；还有管理员添加人员。
    /// </summary>
    public class ClientBusinessOutterTests : ClientTestBase
    {
        private Center center;

        /// <summary>
        /// 像 App 那样：登录后把引擎与资源中心的缓存交给 ClientBusinessOutter。
        /// </summary>
        private ClientBusinessOutter Outter(string userID)
        {
            this.center = this.Login(userID);
            ClientBusinessOutter.Instance.Initialize(this.engines.Last(), this.center.ClientGlobalCache);
            return ClientBusinessOutter.Instance;
        }

        [Fact]
        public void ChangeUserInfo4Admin_ChangesTheUser()
        {
            ClientBusinessOutter outter = this.Outter("admin");
            ReturnResultContract result = outter.ChangeUserInfo4Admin("10002", "李四四", "签名", "", "总部", "13900000002", "经理");
            Assert.Equal(0, result.ErrorCode);
            Assert.Equal("13900000002", outter.GetUserPhone("10002"));
            TalkServer.UserData user = this.server.Users["10002"];
            Assert.Equal("李四四 签名 总部 经理", user.Name + " " + user.Signature + " " + user.OrgID + " " + user.Position);
            // 管理员自己的缓存（人员页、组织页读它）也更新了，虽然他不是 10002 的好友
            Eventually(() => this.center.ClientGlobalCache.GetUser("10002").Name == "李四四");
        }

        [Fact]
        public void MoveByTheAdmin_ReachesAnotherOnlineUser_WhoseTreeHasOneRoot()
        {
            Center other = this.Login("10004");
            List<OrayOrganization> orgs = other.ClientGlobalCache.OrganizationManager.GetItems();
            // 组织树以唯一的 0 级部门为根，只收 ParentID 与层级都接得上的下级
            Assert.Equal(new[] { "总部" }, orgs.Where(o => o.OrgLevel == 0).Select(o => o.ID));
            Assert.Equal(new[] { "总部/研发部", "DemoOrg" }, orgs.Where(o => o.OrgLevel == 1 && o.ParentID == "总部").Select(o => o.ID));
            Assert.Equal(0, this.Outter("admin").ChangeUserInfo4Admin("10002", "", null, "", "DemoOrg", "", null).ErrorCode);
            // 10004 不是 10002 的好友，他的组织树也要把 10002 移到 DemoOrg
            Eventually(() => other.ClientGlobalCache.GetUser("10002").OrgID == "DemoOrg");
        }

        [Fact]
        public void AUserDeletedByTheAdmin_ReachesAnotherOnlineUser()
        {
            Center other = this.Login("10004");
            this.Login("admin").ClientOutter.ChangeUserState4Admin("10002", UserState.StopUsing);
            // 10004 的组织树据此把 10002 移出
            Eventually(() => other.ClientGlobalCache.GetUser("10002").UserState == UserState.StopUsing);
        }

        [Fact]
        public void AddPerson_TheNewUserComesIntoTheAdminsCache()
        {
            this.Outter("admin");
            RegisterUserContract model = new RegisterUserContract("10009", "孙七", "总部", SecurityHelper.MD5String2("999999"), "13900000010");
            byte[] reply = this.engines[0].CustomizeOutter.Query(21, CompactPropertySerializer.Default.Serialize(model));
            Assert.Equal(RegisterResult.Succeed, (RegisterResult)BitConverter.ToInt32(reply, 0));
            Eventually(() => this.center.ClientGlobalCache.GetUser("10009")?.Name == "孙七");
        }

        [Fact]
        public void ErrorPaths_WrongSmsCode_UnknownUser_NonAdmin_ChangeNothing()
        {
            ClientBusinessOutter outter = this.Outter("10001");
            Assert.True(outter.SendSmsCode("13900000009", SmsCodeType.ChangePhone));
            Assert.Equal(ChangePhoneResult.SmsCodeError, outter.ChangeMyPhone("13900000009", "wrong"));
            Assert.Equal("13800000001", this.center.ClientGlobalCache.CurrentUser.Phone);
            Assert.Equal("13800000001", outter.GetUserPhone("10001"));

            Assert.Equal(string.Empty, outter.GetUserPhone("nobody"));

            Assert.NotEqual(0, outter.ChangeUserInfo4Admin("10002", "x", null, "", null, "13900000002", null).ErrorCode);
            Assert.Equal("13800000002", outter.GetUserPhone("10002"));
        }
    }
}
