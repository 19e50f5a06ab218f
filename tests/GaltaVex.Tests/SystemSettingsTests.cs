using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 应用的 SystemSettings：记住的账号存盘后重新读回（如同下次启动）。
    /// </summary>
    public class SystemSettingsTests : IDisposable
    {
        private static readonly string root = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        static SystemSettingsTests()
        {
            // Mono 在启动时就取定了 Personal 文件夹（改 HOME 无效），故把类加载时定下的文件路径指到临时目录。
            typeof(SystemSettings).GetField("SystemSettingsFilePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(root, "SystemSettings.dat"));
            // Load 的 catch 调用 CommonHelper（字段是 WPF 类型）：Mono 第一次编译 Load 时抛 TypeLoadException，
            // 之后只把那一处调用编成抛出，Load 本身照常运行。
            try
            {
                Reload();
            }
            catch (TypeLoadException)
            {
            }
        }

        public SystemSettingsTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// 下次启动：单例清空后由 Singleton 重新读文件。
        /// </summary>
        private static SystemSettings Reload()
        {
            typeof(SystemSettings).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return SystemSettings.Singleton;
        }

        [Fact]
        public void SavedLoginUsers_ComeBackInOrder_AnExistingUserKeepsItsOrderby()
        {
            SystemSettings settings = Reload();
            settings.LastLoginUserID = "10002";
            settings.AddLoginUserInfo("10001", true, "MD5A");
            settings.AddLoginUserInfo("10002", true, "MD5B");
            settings.AddLoginUserInfo("10001", false, "");
            settings.AddLoginUserInfo("admin", true, "MD5C");
            settings.Save();

            SystemSettings loaded = Reload();
            Assert.NotSame(settings, loaded);
            Assert.Equal("10002", loaded.LastLoginUserID);
            Assert.Equal(new[] { "10001 1 False ", "10002 2 True MD5B", "admin 3 True MD5C" }, loaded.LoginUserInfoList.Select(u => u.loginUserID + " " + u.Orderby + " " + u.rememberPwd + " " + u.loginPwdMD5));
        }
    }
}
