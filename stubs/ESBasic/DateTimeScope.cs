// Stand-in for ESBasic (the maker's closed library): a span of time.
using System;

namespace ESBasic
{
    public class DateTimeScope
    {
        public DateTimeScope(DateTime startDate, DateTime endDate)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }
    }
}
