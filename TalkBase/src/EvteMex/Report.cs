using System;

namespace EvteMex
{
    /// <summary>
    /// 举报：OperatorID 举报 SuspecterID（在群 GroupID 中时填群ID）。IsHandled 为 1 表示已处理。
    /// </summary>
    [Serializable]
    public class Report
    {
        public Report()
        {
        }

        public int AutoID { get; set; }

        public string OperatorID { get; set; } = string.Empty;

        public string SuspecterID { get; set; } = string.Empty;

        public string GroupID { get; set; } = string.Empty;

        public string Comment2 { get; set; } = string.Empty;

        public DateTime CreateTime { get; set; } = DateTime.Now;

        public int IsHandled { get; set; }

        public string HandleResult { get; set; } = string.Empty;
    }
}
