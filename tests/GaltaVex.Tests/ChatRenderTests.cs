using System;
using System.Collections.Generic;
using System.Drawing;
using Telrorix.ChatRendering;
using Telrorix.ChatRendering.ChatRendering.Platform;
using Xunit;

namespace GaltaVex.Tests
{
    /// <summary>
    /// Telrorix's ChatRender laid out and drawn with the GDI renderer (WinformRender) on a bitmap.
    /// </summary>
    public class ChatRenderTests
    {
        // WinformRender keeps the emoticons of its first instance, so every test shares these.
        private static readonly Dictionary<int, object> Emotions = new Dictionary<int, object> { { 0, new Bitmap(16, 16) } };
        private static readonly Color Back = Color.FromArgb(40, 40, 40);

        private class Surface : IChatControl
        {
            public Size RenderSize { get { return new Size(400, 300); } }
            public int TotalHeight;
            public event Action<Point> WhenMouseMove;
            public event Action<Point> WhenMouseLeave;
            public event Action<bool, Point> WhenMouseDown;
            public event Action<bool, Point> WhenMouseUp;
            public event Action<Size> RenderSurfaceSizeChanged;
            public event Action<int> RenderSurfaceYScrollChanged;
            public event Action<bool> VisiableChanged;
            public void InvalidateSurface() { }
            public void SetRenderTotalHeight(int totalHeight) { this.TotalHeight = totalHeight; }

            public void Click(Point pt)
            {
                this.WhenMouseDown(true, pt);
                this.WhenMouseUp(true, pt);
            }
        }

        private class Provider : IRenderDataProvider
        {
            private readonly Bitmap head = new Bitmap(36, 36);

            public Provider()
            {
                using (Graphics g = Graphics.FromImage(this.head)) { g.Clear(Color.Red); }
            }

            public string GetSpeakerDisplayName(string speakerID) { return "N-" + speakerID; }
            public string GetUserName(string userID) { return "N-" + userID; }
            public object GetUserHeadImage(string userID) { return this.head; }
            public object GetImageOfFileType(string ext) { return null; }
            public string GetFilePathToSave(string fileName) { return fileName; }
            public object GetImageOfSendFailed() { return null; }
            public object GetImageOfVideoCall() { return null; }
            public object GetImageOfAudioCall() { return null; }
        }

        private readonly Bitmap bitmap = new Bitmap(400, 300);
        private readonly Surface surface = new Surface();
        private readonly ChatRender render = (ChatRender)ChatRenderFactory.CreateChatRender();

        public ChatRenderTests()
        {
            this.render.Initialize(new WinformRender(Emotions), new Provider(), this.surface, "me", "other", false);
            this.render.SetComputeGraphics(Graphics.FromImage(new Bitmap(1, 1)));
        }

        private void Draw()
        {
            using (Graphics g = Graphics.FromImage(this.bitmap))
            {
                g.Clear(Back);
                this.render.Render(g);
            }
        }

        private bool IsBack(int x, int y) { return this.bitmap.GetPixel(x, y).ToArgb() == Back.ToArgb(); }

        /// <summary>Runs of rows that hold anything drawn, as (top, bottom).</summary>
        private List<int[]> Bands()
        {
            var bands = new List<int[]>();
            for (int y = 0; y < this.bitmap.Height; y++)
            {
                bool drawn = false;
                for (int x = 0; x < this.bitmap.Width && !drawn; x++) { drawn = !this.IsBack(x, y); }
                if (!drawn) continue;
                if (bands.Count > 0 && bands[bands.Count - 1][1] == y - 1) bands[bands.Count - 1][1] = y;
                else bands.Add(new[] { y, y });
            }
            return bands;
        }

        [Fact]
        public void TimeTextAndSystemMessageAreLaidOutOneBelowTheOther()
        {
            this.render.AddChatItemTime(DateTime.Now);
            this.render.AddChatItemText("m1", "other", "hello", true);
            this.render.AddChatItemSystemMessage("system line");
            this.Draw();

            List<int[]> bands = this.Bands();
            Assert.Equal(3, bands.Count);
            Assert.True(bands[0][0] >= 10);
            int headTop = bands[1][0];
            // The peer's head image sits at the left margin; the white bubble and its triangle follow it.
            Assert.Equal(Color.Red.ToArgb(), this.bitmap.GetPixel(28, headTop + 18).ToArgb());
            Assert.True(this.IsBack(8, headTop + 18) && this.IsBack(48, headTop + 18));
            Assert.Equal(Color.White.ToArgb(), this.bitmap.GetPixel(53, headTop + 15).ToArgb());
            Assert.Equal(Color.White.ToArgb(), this.bitmap.GetPixel(58, headTop + 3).ToArgb());
            Assert.True(bands[1][1] - headTop + 1 >= 36);
            // Items are 16 px apart, and the system line is centred in the 400 px surface.
            Assert.True(bands[1][0] - bands[0][1] > 16 && bands[2][0] - bands[1][1] > 16);
            int minX = 400, maxX = 0;
            for (int x = 0; x < 400; x++)
            {
                for (int y = bands[2][0]; y <= bands[2][1]; y++)
                {
                    if (!this.IsBack(x, y)) { minX = Math.Min(minX, x); maxX = Math.Max(maxX, x); }
                }
            }
            Assert.InRange((minX + maxX) / 2, 196, 204);
            Assert.InRange(this.surface.TotalHeight - 16, bands[2][1] + 1, bands[2][1] + 8);

            // Hit tests walk the same layout as drawing.
            ChatMessageType? clickedType = null;
            string clickedID = null, headID = null;
            this.render.ChatItemClicked += (type, id, isRef) => { clickedType = type; clickedID = id; };
            this.render.HeadImageClicked += id => headID = id;
            this.surface.Click(new Point(70, headTop + 10));
            Assert.Equal(ChatMessageType.TextEmotion, clickedType);
            Assert.Equal("m1", clickedID);
            this.surface.Click(new Point(28, headTop + 18));
            Assert.Equal("other", headID);
            this.render.Dispose();
        }

        [Fact]
        public void RemoveKeepsOrDropsTheTimeLineAndClearAllEmpties()
        {
            this.render.AddChatItemTime(DateTime.Now);
            int afterTime = this.surface.TotalHeight;
            this.render.AddChatItemText("m1", "me", "one", true);
            this.render.RemoveChatItem("m1");
            Assert.Equal(afterTime, this.surface.TotalHeight);
            this.render.AddChatItemText("m2", "me", "two", true);
            this.render.RemoveChatMessage("m2");
            Assert.Equal(10, this.surface.TotalHeight);
            this.render.RemoveChatItem("unknown");

            this.render.AddChatItemSystemMessage("x");
            this.render.ClearAll();
            Assert.Equal(10, this.surface.TotalHeight);
            this.Draw();
            Assert.Empty(this.Bands());
            this.render.Dispose();
        }
    }
}
