/*
 * Exercises the shared image cache. The tests load a picture named relative to the form and reuse
 * the cached image for a second form. They also empty the cache by script, stop a slow download,
 * and hit the size at which the cache clears itself.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XmlWin.Tests
{
    public class ImageBufferTests : ProgramTest
    {
        [Fact]
        public void PictureBesideTheFormIsLoadedCachedAndEmptied()
        {
            new Bitmap(4, 3).Save(Path.Combine(Dir, "p.png"));
            XmlForm form = Load("<form><image name='i' src='p.png'/></form>");
            while (Program.DefImageBuffer.StillLoading()) Application.DoEvents();
            // Pictures load in the background, so messages are pumped until StillLoading turns
            // false before the PictureBox is read.
            Image image = ((PictureBox)form.htControls["i"]).Image;
            Assert.Equal(new Size(4, 3), image.Size);

            XmlForm second = Load("<form><image name='i' src='p.png'/></form>");
            Assert.Same(image, ((PictureBox)second.htControls["i"]).Image);
            Run(second, "resetimagebuffer", "x");
            Assert.Null(Program.DefImageBuffer.GetFromBuffer(Path.Combine(Dir, "p.png")));
        }

        [Fact]
        public void StopImageLoadingLeavesNothingToLoadAgain()
        {
            new Bitmap(2, 2).Save(Path.Combine(Dir, "slow.png"));
            // Each answer is held back three seconds, so the download is still in flight when the
            // script stops loading.
            string host = Serve(3000);
            XmlForm form = Load("<form><image name='i' src='http://" + host + "slow.png'/></form>");
            while (Requests == 0) Thread.Sleep(10);
            // Requests counts a request as soon as it arrives, so the stop happens while the
            // delayed answer is still pending.
            Run(form, "stopimageloading", "x");
            while (Program.DefImageBuffer.StillLoading()) Application.DoEvents();
            Assert.Equal(0, Program.DefImageBuffer.QueueLength());
            Assert.Null(((PictureBox)form.htControls["i"]).Image);
        }

        [Fact]
        public void CacheIsEmptiedWhenItHoldsSixtyFour()
        {
            ImageBuffer buffer = Program.DefImageBuffer;
            Image image = new Bitmap(1, 1);
            // Sixty-four entries still fit and stay readable.
            for (int i = 0; i < 64; i++) buffer.AddToBuffer("n" + i, image);
            Assert.Same(image, buffer.GetFromBuffer("n63"));
            // A sixty-fifth entry empties the whole cache first, so n0 and n63 both return null
            // and only n64 is left.
            buffer.AddToBuffer("n64", image);
            Assert.Null(buffer.GetFromBuffer("n0"));
            Assert.Null(buffer.GetFromBuffer("n63"));
            Assert.Same(image, buffer.GetFromBuffer("n64"));
        }
    }
}
