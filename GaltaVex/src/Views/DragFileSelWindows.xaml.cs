/*
 * Shows a small dialog for one dragged file: the recipient's name and picture, plus a preview in
 * richTextBox at the current selection. Paths ending in jpg, jpeg, gif or png get a 54x54 image;
 * any other path gets only its file name as text. The grid drags the window, one button closes it,
 * and the OK button closes it with DialogResult true.
 */
using ESBasic;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaltaVex.Views
{
  /// <summary>
  /// DragFileSelWindows.xaml 的交互逻辑
  /// </summary>
  public partial class DragFileSelWindows : Window
  {
    public DragFileSelWindows(string userName, ImageSource head, string filePath)
    {
      InitializeComponent();

      receiveName.Text = userName;
      receiveHead.Source = head;

      // The extension is the text after the last dot: "C:\a\pic.png" gives "png". The match is
      // case-sensitive, so "PNG" shows as a name, and a path with no dot makes format the whole
      // path.
      int last = filePath.LastIndexOf("."); //文件后缀位置
      string format = filePath.Substring(last + 1, filePath.Length - last - 1);
      // Both branches break, so the loop body runs exactly once.
      while (true)
      {
        if ((format == "jpg") || (format == "jpeg") || (format == "gif") || (format == "png"))
        {
          GetImagePan(filePath);
          break;
        }
        else
        {
          string filename = ESBasic.Helpers.FileHelper.GetFileNameNoPath(filePath);
          Run run = new Run(filename);
          Insert4Index(null, run);
          break;
        }
      }
    }

    private void GetImagePan(string filePath)
    {
      BitmapImage b = new BitmapImage();
      b.BeginInit();
      b.UriSource = new System.Uri(filePath, System.UriKind.RelativeOrAbsolute);
      b.EndInit();

      Image image = new Image();
      image.Width = 54;
      image.Height = 54;      //大小
      image.IsEnabled = true;
      image.Source = b;

      InlineUIContainer inlineUIContainer = new InlineUIContainer
      {
        Child = image
      };

      Span span = new Span(inlineUIContainer);
      Insert4Index(span, null);
    }

    /// <summary>
    /// 根据输入的位置进行插入
    /// </summary>
    /// <param name="span"></param>
    /// <param name="run"></param>
    private void Insert4Index(Span span, Run run = null)
    {
      // Moves every inline after the one holding the selection start out of the paragraph, appends
      // the new element, then appends those inlines back. The new element therefore lands just
      // after that inline, with the caret past it.
      TextRange range = richTextBox.Selection;
      TextPointer start = range.Start;
      TextPointer end = range.End;

      List<Inline> collectionInlines = new List<Inline>();
      bool flag = false;

      Paragraph paragraph1 = end.Paragraph != null ? end.Paragraph : start.Paragraph;
      foreach (Inline inline in paragraph1.Inlines)
      {
        if (flag)
        {
          collectionInlines.Add(inline);
        }
        if (inline.Equals(start.Parent))
        {
          flag = true;
        }
      }
      foreach (Inline inline in collectionInlines) start.Paragraph.Inlines.Remove(inline);

      // A null run selects the span branch, so callers pass exactly one of the two.
      bool runFlag = run == null;
      if (runFlag)
      {
        start.Paragraph.Inlines.Add(span);
        richTextBox.CaretPosition = span.ElementEnd;
      }
      else
      {
        start.Paragraph.Inlines.Add(run);
        richTextBox.CaretPosition = run.ElementEnd;
      }
      start.Paragraph.Inlines.AddRange(collectionInlines);
    }

    private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.DragMove();
    }

    private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      this.Close();
    }

    private void btn_ok_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // DialogResult is set before Close so that ShowDialog returns true to the caller.
      this.DialogResult = true;
      this.Close();
    }
  }
}
