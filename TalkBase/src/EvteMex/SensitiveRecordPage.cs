/*
 * Holds one page of SensitiveRecord results: a total count, a page index and that page's records,
 * settable through the constructor or the properties, and marked serializable.
 */
using System;
using System.Collections.Generic;
namespace EvteMex
{
	[Serializable]
	public class SensitiveRecordPage
	{
		private int totalCount=0;
		private int pageIndex=0;
		private List<SensitiveRecord> content=new List<SensitiveRecord>();
		public SensitiveRecordPage()
		{
		}
		/// <summary>
		/// Stores the given list itself, not a copy.
		/// </summary>
		public SensitiveRecordPage(int total, int index, List<SensitiveRecord> _page)
		{
			totalCount=total;
			pageIndex=index;
			content=_page;
		}
		
		public int TotalCount
		{
			get{return totalCount;}
			set{totalCount=value;}
		}
		public int PageIndex
		{
			get{return pageIndex;}
			set{pageIndex=value;}
		}
		public List<SensitiveRecord> Content
		{
		    get{return content;}
		    set{content=value;}			
		}
	}
}
