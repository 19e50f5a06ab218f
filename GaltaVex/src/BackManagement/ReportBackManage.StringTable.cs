// Stands for a string table whose text is not in the project: each entry gives its own name as text.
namespace GaltaVex.BackManagement
{
    public partial class ReportBackManage
    {
        static string NOTHANDLE
        {
            get { return "NOTHANDLE"; }
        }

        static string FREEZE
        {
            get { return "FREEZE"; }
        }
    }
}
