// The stand-in IM server: the app's own business queries (EvteMex.BusinessInfoTypes) and the password reset before logon.
using System;
using ESFramework;
using EvteMex;
using Newtonsoft.Json.Linq;
using TalkBase;

namespace TalkServer
{
    public partial class Server
    {
        /// <summary>
        /// Before logon: the code that resets a password is "sent" to this phone (message: the phone); the reply is "true" when an account has the phone.
        /// </summary>
        public const int SendResetPasswordCode = 2053;

        /// <summary>
        /// Before logon: message {"Phone","SmsCode","PasswordMD5"}; the reply is the account's user ID once its password is reset, or empty.
        /// </summary>
        public const int ResetPassword = 2054;

        private void RegisterBusinessHandlers()
        {
            this.RegisterQuery(BusinessInfoTypes.RegisterUser, this.RegisterUser4Admin);
            this.RegisterQueryBeforeLogin(SendResetPasswordCode, this.SendResetPasswordSmsCode);
            this.RegisterQueryBeforeLogin(ResetPassword, this.ResetPasswordBySmsCode);
        }

        /// <summary>
        /// Query 21: an administrator adds a user; the reply is an Int32 RegisterResult. Every online user is told of the new user.
        /// </summary>
        private byte[] RegisterUser4Admin(string src, ClientType clientType, byte[] info)
        {
            RegisterUserContract contract = Deserialize<RegisterUserContract>(info);
            RegisterResult result;
            lock (this.storeLocker)
            {
                if (!this.Users[src].IsAdmin || string.IsNullOrEmpty(contract.UserID) || contract.UserID == RegisterUserID)
                {
                    result = RegisterResult.Error;
                }
                else if (this.Users.ContainsKey(contract.UserID))
                {
                    result = RegisterResult.Existed;
                }
                else if (this.FindUserByPhone(contract.Phone) != null)
                {
                    result = RegisterResult.PhoneExisted;
                }
                else
                {
                    this.Users[contract.UserID] = new UserData { UserID = contract.UserID, Name = contract.Name, PasswordMD5 = contract.PasswordMD5, Phone = contract.Phone ?? string.Empty, OrgID = contract.OrgID ?? string.Empty };
                    result = RegisterResult.Succeed;
                }
            }
            if (result == RegisterResult.Succeed)
            {
                this.NotifyAllOnline(contract.UserID);
            }
            return BitConverter.GetBytes((int)result);
        }

        private string SendResetPasswordSmsCode(string phone)
        {
            if (this.FindUserByPhone(phone) == null)
            {
                return "false";
            }
            string code = new Random().Next(100000, 1000000).ToString();
            this.SentSmsCodes[phone] = code;
            Console.WriteLine("SMS code for " + phone + ": " + code);
            return "true";
        }

        private string ResetPasswordBySmsCode(string message)
        {
            JObject request = JObject.Parse(message ?? "{}");
            string phone = (string)request["Phone"] ?? string.Empty;
            string code;
            if (!this.SentSmsCodes.TryGetValue(phone, out code) || code != (string)request["SmsCode"])
            {
                return string.Empty;
            }
            this.SentSmsCodes.TryRemove(phone, out code);
            lock (this.storeLocker)
            {
                UserData user = this.FindUserByPhone(phone);
                if (user == null)
                {
                    return string.Empty;
                }
                user.PasswordMD5 = (string)request["PasswordMD5"];
                return user.UserID;
            }
        }
    }
}
