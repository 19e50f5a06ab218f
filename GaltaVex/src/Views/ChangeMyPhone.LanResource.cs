// Stands for a language string table whose text is not in the project: each entry gives its own name as text.
namespace GaltaVex
{
    internal static class CydebexLanResourceHelper
    {
        public static string WlanCardInfoController_TB4
        {
            get { return "WlanCardInfoController_TB4"; }
        }

        public static string Common_BD
        {
            get { return "Common_BD"; }
        }

        public static string TipContent_PLZ_IP_2
        {
            get { return "TipContent_PLZ_IP_2"; }
        }

        public static string TipContent_PLZ_RE
        {
            get { return "TipContent_PLZ_RE"; }
        }

        public static string Common_PLZ_Input_TB8
        {
            get { return "Common_PLZ_Input_TB8"; }
        }
    }
}
