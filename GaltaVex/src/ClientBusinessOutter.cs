/*
 * Sends client requests to the server and turns the reply bytes into results. A lazily created
 * shared instance needs Initialize with the passive engine before any request. Each request method
 * casts the stored engine back and calls CustomizeOutter.Query with a numeric information type and
 * a payload. Depending on the method, the reply is read as a boolean, a UTF-8 string, an Int32
 * enum or a deserialized ReturnResultContract. Only ChangeMyPhone touches the global cache, and
 * only after a successful reply.
 */
using System;
using System.Text;
using ESPlus.Rapid;
using TalkBase.Client;
using ESPlus.Serialization;
using ESBasic;
using EvteMex;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GaltaVex.Tests")]

namespace GaltaVex
{
    //客户端发送 '双向请求' 和 '单向通知' 的业务处理器
    class ClientBusinessOutter
    {
        #region
        private static ClientBusinessOutter clientBusinessOutter;

        //客户端业务接口(Business interface) 的 RapidPassiveEngine 引擎对象
        private object engine;

        /// <summary>
        /// The cache given to Initialize. If it is null, the ClientGlobalCache property falls back
        /// to App.ResourceCenter's cache on first use.
        /// </summary>
        private BaseGlobalCache<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization> clientGlobalCache;

        public static ClientBusinessOutter Instance
        {
            get
            {
                // Created on first access and reused afterwards, so all callers share the one
                // engine and cache set by Initialize.
                if (clientBusinessOutter == null)
                {
                    clientBusinessOutter = new ClientBusinessOutter();
                }
                return clientBusinessOutter;
            }
        }

        /// <summary>
        /// Must run before SendSmsCode or any other request, because they all cast this stored
        /// engine back to IRapidPassiveEngine.
        /// </summary>
        public void Initialize(ESPlus.Rapid.IRapidPassiveEngine rapidPassiveEngine, BaseGlobalCache<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization> _clientGlobalCache)
        {
            this.engine = rapidPassiveEngine;
            this.clientGlobalCache = _clientGlobalCache;
        }
        private BaseGlobalCache<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization> ClientGlobalCache
        {
            get
            {
                // When Initialize was given null, this reads the application's resource center
                // cache once and keeps it.
                if (this.clientGlobalCache == null)
                {
                    this.clientGlobalCache = App.ResourceCenter.ClientGlobalCache;
                }

                return this.clientGlobalCache;
            }
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public bool SendSmsCode(string phone, TalkBase.SmsCodeType smsCodeType)
        {
            var contract = new SendSmsCodeContract(smsCodeType, phone);
            byte[] resultInfo = (byte[])((IRapidPassiveEngine)this.engine).CustomizeOutter.Query(10, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<SendSmsCodeContract>(contract));
            // The first byte of the reply is read as the boolean result.
            bool result = BitConverter.ToBoolean(resultInfo, 0);
            return result;
        }

        /// <summary>
        /// 获取用户的手机号码
        /// </summary>
        public string GetUserPhone(string userID)
        {
            // The user ID goes out as raw UTF-8 bytes rather than as a serialized contract.
            byte[] resultInfo = (byte[])((IRapidPassiveEngine)this.engine).CustomizeOutter.Query(22, System.Text.Encoding.UTF8.GetBytes(userID));
            // A null reply becomes an empty string rather than null.
            if (resultInfo == null)
            {
                return string.Empty;
            }
            var phone = (string)System.Text.Encoding.UTF8.GetString(resultInfo);
            return phone;
        }
        /// <summary>
        /// 换绑用户的手机号码
        /// </summary>
        public TalkBase.ChangePhoneResult ChangeMyPhone(string newPhone, string smsCode)
        {
            var contract = new ChangePhoneContract(newPhone, smsCode);
            byte[] resultInfo = (byte[])((IRapidPassiveEngine)this.engine).CustomizeOutter.Query(23, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<ChangePhoneContract>(contract));
            // The first four bytes of the reply hold the ChangePhoneResult as an Int32.
            var result = (TalkBase.ChangePhoneResult)BitConverter.ToInt32(resultInfo, 0);
            if (result == TalkBase.ChangePhoneResult.SUCCESS)
            {
                // The local cache is updated only on SUCCESS, and always for the current user,
                // whatever userID other methods use.
                this.ClientGlobalCache.UpdateUserPhone(this.ClientGlobalCache.CurrentUser.UserID, newPhone);
            }
            return result;
        }
        /// <summary>
        /// 企业管理员修改用户信息
        /// </summary>
        public TalkBase.ReturnResultContract ChangeUserInfo4Admin(string userID, string userName, string signature, string passwordMD5, string orgID, string phone, string position)
        {
            var contract = new ChangeUserInfo4Admin();
            contract.UserID = userID;
            contract.UserName = userName;
            contract.PasswordMD5 = passwordMD5;
            contract.OrgID = orgID;
            contract.Phone = phone;
            contract.Signature = signature;
            contract.Position = position;


            byte[] resultInfo = (byte[])((IRapidPassiveEngine)this.engine).CustomizeOutter.Query(2031, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize<ChangeUserInfo4Admin>(contract));
            // Unlike the other requests, this reply is a whole serialized ReturnResultContract
            // read from offset 0.
            var result = CompactPropertySerializer.Default.Deserialize<TalkBase.ReturnResultContract>(resultInfo, 0);
            return result;
        }
        #endregion
    }
}
