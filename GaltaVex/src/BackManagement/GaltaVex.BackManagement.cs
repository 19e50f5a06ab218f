/*
 * Wraps a report record in a bindable object for a WPF view, copying its values and a row index
 * into fields that raise PropertyChanged when set through their properties. The handled flag
 * drives two Visibility values, so the view shows either an action button or the handled result.
 * All event argument strings and the date format come from Text by numeric id.
 */
using System.ComponentModel;
using System.Windows;

namespace GaltaVex.BackManagement
{
	public class ReportPlus : INotifyPropertyChanged
	{
		private int autoID = 0;
		private int number = 0;
		private string operatorID;
		private string comment2;
		private string createTime;
		private string handleResult;

		public ReportPlus()
		{
		}

		/// <summary>
		/// Most values go straight into backing fields, so no change events fire for them during
		/// construction; IsHandled and HandleResult go through their setters so the visibility
		/// values get derived.
		/// </summary>
		public ReportPlus(global::EvteMex.Report report, int index)
		{
			number = index;
			autoID = report.AutoID;
			operatorID = report.OperatorID;
			suspecterID = report.SuspecterID;
			comment2 = report.Comment2;
			createTime = report.CreateTime.ToString(Text(3438));
			// Setting the field directly instead would leave both Visibility values at their
			// default, Visible.
			IsHandled = report.IsHandled;
			HandleResult = report.HandleResult;
		}

		public int AutoID
		{
			get { return autoID; }
			set
			{
				autoID = value;
				OnChanged(new PropertyChangedEventArgs(Text(44428)));
			}
		}

		public int Number
		{
			get { return number; }
			set
			{
				number = value;
				OnChanged(new PropertyChangedEventArgs(Text(44444)));
			}
		}

		public string OperatorID
		{
			get { return operatorID; }
			set
			{
				operatorID = value;
				OnChanged(new PropertyChangedEventArgs(Text(44460)));
			}
		}

		private string suspecterID { get; set; }

		public string SuspecterID
		{
			get { return suspecterID; }
			set
			{
				suspecterID = value;
				OnChanged(new PropertyChangedEventArgs(Text(44484)));
			}
		}

		public string Comment2
		{
			get { return comment2; }
			set
			{
				comment2 = value;
				OnChanged(new PropertyChangedEventArgs(Text(44510)));
			}
		}

		public string CreateTime
		{
			get { return createTime; }
			set
			{
				createTime = value;
				OnChanged(new PropertyChangedEventArgs(Text(44530)));
			}
		}

		private int isHandled { get; set; }

		public int IsHandled
		{
			get { return isHandled; }
			set
			{
				isHandled = value;
				// Only 0 counts as not handled: 0 gives ShowBtn from true and ShowHandledResult
				// from false, while 1 or any other value gives the reverse, so exactly one of the
				// two is passed true.
				bool notHandled = isHandled == 0;
				ShowBtn = ExtenseMethod.GetVisibility(notHandled);
				ShowHandledResult = ExtenseMethod.GetVisibility(!notHandled);
				OnChanged(new PropertyChangedEventArgs(Text(44554)));
			}
		}

		private Visibility showBtn { get; set; }

		public Visibility ShowBtn
		{
			get { return showBtn; }
			set
			{
				showBtn = value;
				OnChanged(new PropertyChangedEventArgs(Text(44576)));
			}
		}

		private Visibility showHandledResult { get; set; }

		public Visibility ShowHandledResult
		{
			get { return showHandledResult; }
			set
			{
				showHandledResult = value;
				OnChanged(new PropertyChangedEventArgs(Text(44594)));
			}
		}

		public string HandleResult
		{
			get { return handleResult; }
			set
			{
				handleResult = value;
				OnChanged(new PropertyChangedEventArgs(Text(44632)));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnChanged(PropertyChangedEventArgs arg)
		{
			// Copying the handler first means a handler removed between the null check and the
			// call cannot cause a null reference.
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if (propertyChanged == null)
			{
				return;
			}
			propertyChanged.Invoke(this, arg);
		}

		private static string Text(int id)
		{
			return (string)global::vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(id);
		}
	}
}
