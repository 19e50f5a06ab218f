// 代表视频通话窗体的界面文字表，其文字不在本项目中：按键或名称返回键或名称本身。
namespace EvteMex
{
    static class MyResourcesManager
    {
        public static string GetFormCaption(string key, string nameSpace)
        {
            return key;
        }

        public static string Str141 { get { return nameof(Str141); } }
    }
}
