/*
 * Lays out and paints one chat message row onto a WPF DrawingContext: the sender avatar, the name,
 * a timestamp, a message body built from text and emotion items, and a one-pixel separator line.
 * The constructor runs Init, which estimates the row height by wrapping item widths against the
 * parent control's width. Callers place the row with SetOffsetY, then call Draw, which recomputes
 * every position from offsetY, paints, replaces the estimated height with the drawn one and sets
 * AllSize. A mouse click either sends a read notice for another user's snapchat message or opens
 * the context menu held in context.
 */
using OMCS.Passive;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows;
using TalkBase;
using GaltaVex;
using System.Windows.Controls;
using GaltaVex.Controls;
using GaltaVex.Controls.Disk;
namespace EvteMex.Controls
{
	internal class ChatRecordContent : IMivaViaControl
	{
		private object contentStr;
		private object formattedText;
		/// <summary>
		/// When true, OnMouseDown takes the read-notice path; when false it opens the menu in
		/// context, which must then hold a ContextMenu.
		/// </summary>
		public bool isleftDown = true;
		/// <summary>
		/// Set by Init when any item is not a MivaViaInputText; Draw then lays items out one at a
		/// time instead of as a single FormattedText.
		/// </summary>
		private bool isExistEmotion;
		private object pen = new Pen();
		public object context;
		private List<IMivaViaInputItem> AllTestAndEmotion;
		private object drawTextAttribute = new DrawTextAttribute();
		/// <summary>
		/// Top of the row in parent coordinates; every position Draw computes is relative to it. It
		/// is 100 until SetOffsetY changes it.
		/// </summary>
		public int offsetY;
		private object sendTime;
		internal object parent;
		private Point headPos;
		private Point rectPos;
		private Point sendTimePos;
		public int textheight;
		private int Allheight;
		private object bitmap;
		public object sendName;
		/// <summary>
		/// Usable line width: parent width minus 130 in Init, minus 150 when Draw recomputes it, so
		/// the estimate and the drawn layout can wrap at different points.
		/// </summary>
		private int ChatConstraint;
		private Point namePos;
		private int aloneX;
		private int aloneY;
		/// <summary>
		/// Widest laid-out line, used as the width of AllSize.
		/// </summary>
		private int widthx;
		public int Height
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return Allheight;
			}
		}
		public Rect AllSize
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set;
		}
		private object msgID = string.Empty;
		public string MsgID
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return (string) this.msgID;
			}
		}
		public string chatterID
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ChatRecordContent(string msgID, List<IMivaViaInputItem> all, IChatControl chatBox, ChatInfo senderInfo, string	 _chatRoomID, string _listener = "")
		{
			// Init reads chatBox's ActualSize to pick the wrap width and fills Allheight with an
			// estimate.
			this.Init(all, senderInfo.IsMe, CommonHelper.ConvertDateToStr(senderInfo.OccurTime), chatBox);
			this.msgID = msgID;
			this.offsetY = 100;
			this.bitmap = senderInfo.HeadImg;
			this.sendName = senderInfo.DisplayName;
			if (!string.IsNullOrEmpty(_listener))
			{
				// A non-empty listener is appended directly to the display name, with no
				// separator.
				this.sendName = (string)this.sendName + _listener;
			}
			this.chatterID = _chatRoomID;
			this.separateBrush = new SolidColorBrush(Color.FromRgb(236, 236, 236));
			this.grayBrush = new SolidColorBrush(Color.FromRgb(153, 153, 153));
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetResourceString(int id)
		{
			return (string)vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(id);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void Init(List<IMivaViaInputItem> all, bool isme, string date, IChatControl chatBox)
		{
			this.AllTestAndEmotion = all;
			this.parent = chatBox;
			ChatConstraint = (int)((IChatControl) parent).ActualSize.Width - 130;
			this.sendTime = date;
			int width = 0;
			int height = 0;
			// Each item takes its width plus 1 pixel, and a row breaks when the next item plus 5
			// pixels would reach the constraint. With constraint 400 and items of width 200 and
			// 195: 0+200+5=205 fits and width becomes 201; 201+195+5=401 reaches 400, so height
			// becomes 24 and width 196.
			for (int i = 0; i < all.Count; i++)
			{
				IMivaViaInputItem item = AllTestAndEmotion[i];
				MivaViaInputText text = item as MivaViaInputText;
				if (text != null)
				{
					DrawTextAttribute d = (DrawTextAttribute)drawTextAttribute;
					// Every text content, break items included, is also concatenated into
					// drawTextAttribute.Text.
					d.Text = d.Text + text.Content;
					// An item equal to string resource 3186 starts a new 24-pixel row and takes no
					// width.
					if (text.Content == GetResourceString(3186))
					{
						width = 0;
						height += 24;
						continue;
					}
				}
				else
				{
					isExistEmotion = true;
				}
				if (width + item.Width + 1 + 4 >= ChatConstraint)
				{
					width = 0;
					height += 24;
				}
				width = width + item.Width + 1;
			}
			// Adds the last item's height and a fixed 42 to the row total; the list must be
			// non-empty, or the index is out of range.
			Allheight = height + AllTestAndEmotion[AllTestAndEmotion.Count - 1].Height + 42;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetOffsetY(int offsetY)
		{
			this.offsetY = offsetY;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Draw(DrawingContext g)
		{
			// Recomputed on each draw so the wrapping follows the parent's current width.
			this.ChatConstraint = (int) ((IChatControl) parent).ActualSize.Width - 150;
			int contentHeight = 24;
			int lineWidth = 0;
			// Text-only messages are joined into one FormattedText so WPF does the wrapping; the
			// first item's brush colours the whole string.
			if (!isExistEmotion)
			{
				this.contentStr = "";
				Brush br = null;
				foreach (MivaViaInputText text in AllTestAndEmotion)
				{
					if (br == null)
					{
						br = (Brush)text.Brush;
					}
					contentStr = (string)contentStr + text.Content;
				}
				formattedText = new FormattedText((string) contentStr, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(CommonHelper.DefaultFont.Name), 14, br);
				((FormattedText)formattedText).MaxTextWidth = (double)ChatConstraint - 34d;
				((FormattedText)formattedText).MaxTextHeight = 10000;
				((FormattedText)formattedText).LineHeight = 24;
				((FormattedText)formattedText).Trimming = TextTrimming.None;
				widthx = (int)((FormattedText)formattedText).Width;
				contentHeight = (int)((FormattedText)formattedText).Height;
			}
			else
			{
				// Measuring pass that mirrors the drawing loop below: text items advance by their
				// width and emotions by width plus 1. A wrap sets widthx to the full constraint,
				// and contentHeight starts at one 24-pixel row.
				for (int t = 0; t < AllTestAndEmotion.Count; t++)
				{
					IMivaViaInputItem item = AllTestAndEmotion[t];
					MivaViaInputText text = item as MivaViaInputText;
					if (text != null && text.Content == GetResourceString(3186))
					{
						lineWidth = 0;
						contentHeight += 24;
						continue;
					}
					if (lineWidth + item.Width + 1 + 4 >= ChatConstraint)
					{
						lineWidth = 0;
						contentHeight += 24;
						widthx = ChatConstraint;
					}
					if (text != null)
					{
						lineWidth += item.Width;
					}
					else
					{
						lineWidth += item.Width + 1;
					}
					widthx = widthx > lineWidth ? widthx : lineWidth;
				}
			}
			int count = AllTestAndEmotion.Count;
			headPos = new Point(41, (double)offsetY);
			namePos = new Point(83, (double)offsetY);
			rectPos = new Point(83, (double)(offsetY + 20));
			// The time is measured in the font named by resource 6950 at 12pt, so its right edge
			// lands 41 pixels from the parent's right edge.
			Size timeSize = Compute.GetStringSize((string)sendTime, new System.Drawing.Font(GetResourceString(6950), 12f));
			this.sendTimePos = new Point(((IChatControl) parent).ActualSize.Width - timeSize.Width - 41, (double)offsetY);
			this.aloneX = (int)this.rectPos.X;
			this.aloneY = (int)this.rectPos.Y;
			if (!isExistEmotion)
			{
				g.DrawText((FormattedText)formattedText, new Point((double)aloneX, (double)aloneY));
				// Replaces Init's estimate with the measured text height plus 40.
				this.Allheight = (int)((FormattedText)formattedText).Height + 20 + 20;
			}
			else
			{
				for (int n = 0; n < count; n++)
				{
					IMivaViaInputItem item = AllTestAndEmotion[n];
					MivaViaInputText holder = item as MivaViaInputText;
					if (holder != null && holder.Content == GetResourceString(3186))
					{
						aloneX = (int)rectPos.X;
						aloneY += 24;
						continue;
					}
					// The cursor is absolute while the constraint is relative to the body, so
					// rectPos.X is added. For example, with X 83 and constraint 380 an item wraps
					// once aloneX+width+5 reaches 463.
					if (aloneX + item.Width + 1 + 4 >= ChatConstraint + (int)rectPos.X)
					{
						aloneX = (int)rectPos.X;
						aloneY += 24;
					}
					// Each item is drawn 4 pixels right of and 8 pixels below the running cursor.
					item.Draw(g, new Point((double)(aloneX + 4), (double)(aloneY + 8)), null, false);
					if (holder != null)
					{
						aloneX += item.Width;
					}
					else
					{
						aloneX += item.Width + 1;
					}
				}
				// aloneY started at offsetY+20, so this gives 20, plus 24 per extra row, plus the
				// last item's height, plus 20.
				this.Allheight = aloneY - offsetY + AllTestAndEmotion[count - 1].Height + 20;
			}
			ExpandMethod.DrawString(g, (string)sendName, 12, new SolidColorBrush(Colors.Gray), namePos);
			ExpandMethod.DrawString(g, (string)sendTime, 12, (Brush)grayBrush, sendTimePos);
			this.DrawImage(g, (ImageSource)bitmap, new Point(headPos.X, headPos.Y), new Size(32, 32));
			Size parentSize = ((IChatControl) parent).ActualSize;
			// The separator runs 36 pixels below the content height, from x 42 to 41 pixels short
			// of the parent's right edge.
			g.DrawRectangle((Brush)separateBrush, (Pen)pen, new Rect(new Point(42, (double) (offsetY + contentHeight + 36)), new Size(parentSize.Width - 83, 1)));
			// AllSize covers only the message body, starting at rectPos; the avatar, name and time
			// lie outside it.
			AllSize = new Rect(new Point(rectPos.X, rectPos.Y), new Size((double)widthx, (double)contentHeight));
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void DrawImage(DrawingContext e, System.Windows.Media.ImageSource bitmap, Point point)
		{
			// Uses a default target of 24x24; Draw calls the four-argument overload with 32x32 for
			// the avatar.
			this.DrawImage(e, bitmap, point, new System.Windows.Size(24.0, 24.0));
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void DrawImage(DrawingContext e, System.Windows.Media.ImageSource bitmap, Point point, System.Windows.Size destSize)
		{
			System.Windows.Rect imgRec = new System.Windows.Rect(point, destSize);
			e.DrawImage(bitmap, imgRec);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void OnMouseleave()
		{
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void OnMouseDown(Point p)
		{
			if (this.isleftDown)
			{
				// The stored record is fetched by this row's message ID from the local chat record
				// persister.
				ChatMessageRecord record = (TalkBase.ChatMessageRecord)GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)this.msgID);
				// A read notice goes out only for a snapchat record whose speaker is not the
				// current user; either way this path returns without opening the menu.
				if (record.IsSnapchat2 && record.SpeakerID != GaltaVex.App.PassiveEngine.CurrentUserID)
				{
					TalkBase.SnapchatMessageRead read = new TalkBase.SnapchatMessageRead();
					read.GUID = (string)this.msgID;
					read.SourceCreatorID = record.SpeakerID;
					GaltaVex.App.ResourceCenter.ClientOutter.SendSnapchatReadMessage(read);
				}
				return;
			}
			((ContextMenu)this.context).IsOpen = true;
			((IChatControl)parent).Invalidate();
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void OnMouseMove(Point p)
		{
		}
		private object separateBrush;
		private object grayBrush;
	}
}
