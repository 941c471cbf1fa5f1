using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace XmlWin
{
    /// <summary>
    /// Loads images for picture boxes on a background thread and caches them by file name.
    /// </summary>
    public class ImageBuffer
    {
        /// <summary>
        /// Keyed by the file name exactly as given, so two spellings of the same path are cached
        /// twice.
        /// </summary>
        private Hashtable htImages = null;
        private List<string> lsImageFileNames = null;
        private List<PictureBox> lsImageControls = null;
        /// <summary>
        /// Set back to null by the loader thread when it finishes, including after an abort.
        /// </summary>
        private Thread thr = null;

        public ImageBuffer()
        {
            ResetBuffer();
            ResetQueue();
        }

        private delegate void SetImageDelegate(PictureBox pb, Image img);

        private string sError = "";
        public string Error
        {
            get
            {
                return sError;
            }
        }
        private void ClearError()
        {
            sError = "";
        }
        private void LogError(string asError)
        {
            sError = sError + asError + Environment.NewLine + Environment.NewLine;
        }

        private const string csCantLoadImage = "Nejde načíst obrázek: ";
        public Image ImageFromFileEx(string sImageFileName)
        {
            WebRequest req = null;
            WebResponse rsp = null;
            Stream strm = null;
            Image im = null;
            if (Tools.IsWebAddress(sImageFileName))
            {
                try
                {
                    req = System.Net.WebRequest.Create(sImageFileName);
                    rsp = req.GetResponse();
                    strm = rsp.GetResponseStream();
                    // The image keeps reading its stream as long as it lives, so it gets a copy in
                    // memory that is never closed.
                    MemoryStream ms = new MemoryStream();
                    strm.CopyTo(ms);
                    im = Image.FromStream(ms);
                }
                finally
                {
                    if (strm != null) strm.Close();
                    if (rsp != null) rsp.Close();
                }
            }
            else
            {
                if (sImageFileName.Length >= 8 && sImageFileName.Substring(0, 8).ToUpper() == "FILE:///")
                    sImageFileName = sImageFileName.Substring(8);
                im = Image.FromFile(sImageFileName);
            }
            return im;
        }

        /// <summary>
        /// Re-enters itself through Invoke so that the picture box is only set on its owning UI
        /// thread.
        /// </summary>
        private void SetImage(PictureBox pb, Image img)
        {
            if (pb.InvokeRequired)
            {
                //invoke in main thread
                pb.Invoke(new SetImageDelegate(SetImage), pb, img);
            }
            else
            {
                //draw in main thread
                pb.Image = img;
            }
        }
        /// <summary>
        /// Runs on the loader thread; the two queue lists are read by index, so names and boxes
        /// must stay paired. The UI thread adds to them meanwhile, so each access takes the lock.
        /// </summary>
        private void LoadImages()
        {
            ClearError();
            // The queue is emptied however the thread ends. Under Mono an abort inside
            // GetResponse comes out as a WebException, so no catch below can be relied on for it.
            try
            {
                // Queue entries with a null box are skipped without loading. An entry queued while
                // this runs is loaded too, up to the step that finds none left and ends the loading.
                for (int i = 0; NextInQueue(i, out string fn, out PictureBox pb); i++)
                    if (pb != null)
                    {
                        Image img = GetFromBuffer(fn);
                        if (img != null)
                        {
                            SetImage(pb, img);
                        }
                        else
                        {
                            try
                            {
                                img = ImageFromFileEx(fn);
                                if (img != null)
                                {
                                    AddToBuffer(fn, img);
                                    if (pb != null) SetImage(pb, img);
                                }
                            }
                            catch (ThreadAbortException)
                            {
                                // Thread was aborted
                                throw;
                            }
                            catch (Exception exc)
                            {
                                LogError(csCantLoadImage + fn + "\n" + exc.ToString());
                            }
                        }
                    }
            }
            finally
            {
                // After an abort; a thread that ended in NextInQueue may already have a successor.
                lock (this) if (thr == Thread.CurrentThread) EndLoading();
            }
            // Errors are collected over the whole batch and shown in a single message box at the
            // end.
            if (Error != "")
            {
                MessageBox.Show(Error,
                    "Upozornění", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Gives the entry at index i, or, past the end, empties the queue and ends the loading in
        /// the same step, so that StartLoading finds the thread either still looking or gone.
        /// </summary>
        private bool NextInQueue(int i, out string fn, out PictureBox pb)
        {
            lock (this)
            {
                bool found = i < lsImageFileNames.Count;
                fn = found ? lsImageFileNames[i] : null;
                pb = found ? lsImageControls[i] : null;
                if (!found) EndLoading();
                return found;
            }
        }

        private void EndLoading()
        {
            lsImageFileNames.Clear();
            lsImageControls.Clear();
            thr = null;
        }

        /// <summary>
        /// Prepare queue for loading images
        /// </summary>
        public void ResetQueue()
        {
            lsImageFileNames = new List<string>();
            lsImageControls = new List<PictureBox>();
        }

        public void ResetBuffer()
        {
            if (htImages == null) htImages = new Hashtable(); else htImages.Clear();
        }

        /// <summary>
        /// Add one image to load queue
        /// </summary>
        public void AddToQueue(string sImageFileName, PictureBox pb)
        {
            lock (this)
            {
                lsImageFileNames.Add(sImageFileName);
                lsImageControls.Add(pb);
            }
        }

        /// <summary>
        /// When load images in background, check end of images loading
        /// </summary>
        public int QueueLength()
        {
            lock (this) return lsImageFileNames.Count;
        }

        /// <summary>
        /// An empty name clears the image; a cached image is set at once, anything else waits for
        /// StartLoading.
        /// </summary>
        public void SetImageOrAddToQueue(string sImageFileName, PictureBox pb)
        {
            if (sImageFileName == "")
                pb.Image = null;
            else
            {
                Image img = (Image)(htImages[sImageFileName]);
                if (img != null)
                    pb.Image = img;
                else
                    AddToQueue(sImageFileName, pb);
            }
        }

        /// <summary>
        /// Start loading images
        /// </summary>
        public bool StartLoading()
        {
            // Returns false only while a previous load is still running; an empty queue starts
            // nothing and returns true.
            lock (this)
            {
                if (lsImageFileNames.Count > 0)
                {
                    if (thr != null) // run on other funcion ?
                        if (thr.IsAlive) // if yes, can not stop it, return "busy"
                            return false;
                    thr = new Thread(new ThreadStart(LoadImages));
                    thr.Start();
                }
                return true;
            }
        }

        /// <summary>
        /// Cancel thread for loading images (when closing application)
        /// </summary>
        public void AbortLoading()
        {
            if (thr != null)
                if (thr.IsAlive) thr.Abort();
        }
        public bool StillLoading()
        {
            return (thr != null && thr.IsAlive);
        }

        public void AddToBuffer(string sImageFileName, Image img)
        {
            // When the cache reaches 64 entries it is emptied completely rather than evicting
            // single entries.
            if (htImages.Count >= 64) htImages.Clear();
            // Hashtable.Add throws on a duplicate key, so a name already cached by another path
            // throws here.
            htImages.Add(sImageFileName, img);
        }

        public Image GetFromBuffer(string sImageFileName)
        {
            return (Image)(htImages[sImageFileName]);
        }
    }
}
