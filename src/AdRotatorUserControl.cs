/*
 * Shows a rotating strip of clickable image advertisements. LoadAdvertisements starts an
 * asynchronous GET for an XML list. GetResponse then runs on a worker thread, turns each
 * Advertisement element into an image, a click address and a delay, and marshals ShowAdvertisement
 * onto the UI thread. ShowAdvertisement paints the current image, arms the timer with that ad's
 * delay and raises AdvertisementChanged. Each timer tick moves to the next ad, and clicking opens
 * the current ad's address through the shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker
{
   public class AdRotatorUserControl : UserControl
   {
      public event EventHandler AdvertisementChanged;

      /// <summary>
      /// Index of the ad on screen, changed only by TimerOnTick, which wraps it back to zero at the
      /// array length.
      /// </summary>
      private int _advertisementIndex;
      /// <summary>
      /// Assigned on the worker thread before ShowAdvertisement is invoked, and null until a list
      /// has loaded.
      /// </summary>
      private Advertisement[] _advertisements;
      private IContainer components = null;
      /// <summary>
      /// A Windows Forms timer ticks on the UI thread, so TimerOnTick and ShowAdvertisement always
      /// run there.
      /// </summary>
      private Timer timer;


      public AdRotatorUserControl()
      {
         InitializeComponent();
      }

      private Advertisement CurrentAdvertisement
      {
         get { return _advertisements[_advertisementIndex]; }
      }

      public void LoadAdvertisements()
      {
         // The strip starts hidden and so has no handle; Invoke in GetResponse needs one made here.
         CreateHandle();
         var request = (HttpWebRequest)WebRequest.Create("http://services.example/ads/freeMedicalSpellChecker");
         request.Method = "GET";
         request.Accept = "application/xml";
         try
         {
            // Returns at once, and GetResponse later receives this request back as AsyncState; an
            // exception while starting is swallowed and the strip stays hidden.
            request.BeginGetResponse(GetResponse, request);
         }
         catch { }
      }

      protected override void OnClick(EventArgs e)
      {
         var clickUrl = CurrentAdvertisement.ClickUrl;
         // Only absolute http or https addresses are handed to the shell, and any other address is
         // ignored, while base.OnClick still raises Click.
         if (clickUrl != null && clickUrl.IsAbsoluteUri &&
             (clickUrl.Scheme == Uri.UriSchemeHttp || clickUrl.Scheme == Uri.UriSchemeHttps))
         {
            var startInfo = new ProcessStartInfo(clickUrl.AbsoluteUri) { UseShellExecute = true };
            Process.Start(startInfo);
         }
         base.OnClick(e);
      }

      private void InvokeAdvertisementChanged(EventArgs e)
      {
         // Copying to a local means an unsubscribe between the test and the call cannot leave a
         // null delegate to invoke.
         var handler = AdvertisementChanged;
         if (handler != null)
            handler(this, e);
      }

      /// <summary>
      /// Runs off the UI thread. Any network failure, non-OK status or unreadable list ends quietly,
      /// so the control stays hidden.
      /// </summary>
      private void GetResponse(IAsyncResult ar)
      {
         var request = (HttpWebRequest)ar.AsyncState;
         HttpWebResponse response;
         try
         {
            response = (HttpWebResponse)request.EndGetResponse(ar);
         }
         catch (WebException)
         {
            return;
         }
         if (response.StatusCode != HttpStatusCode.OK)
         {
            response.Close();
            return;
         }

         try
         {
            XDocument xDocument;
            // DTDs are skipped and no resolver is set, so parsing fetches no external resources.
            using (var reader = new StreamReader(response.GetResponseStream()))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
               xDocument = XDocument.Load(xmlReader);
            // ToArray runs every image download here, on this worker thread; a missing
            // ArrayOfAdvertisement root makes Element return null, and the throw ends in the catch
            // below.
            _advertisements = xDocument.Element("ArrayOfAdvertisement").Elements("Advertisement").Select(GetAdvertisement).ToArray();
         }
         catch
         {
            // An exception escaping this worker thread would end the program, so a malformed list
            // or a failed read ends only the load.
            return;
         }
         if (_advertisements.Length == 0)
            return;

         // Invoke blocks this worker until ShowAdvertisement has run on the UI thread.
         Invoke(new Action(ShowAdvertisement));
      }

      private void ShowAdvertisement()
      {
         BackgroundImage = CurrentAdvertisement.Image;
         // A DelayInSeconds of 5 gives 5000 ms; Timer.Interval accepts only positive values, so
         // each delay must be at least one second.
         timer.Interval = (int)CurrentAdvertisement.Delay.TotalMilliseconds;
         timer.Start();
         InvokeAdvertisementChanged(EventArgs.Empty);
      }

      private static Advertisement GetAdvertisement(XElement advertisementElement)
      {
         Image image;
         try
         {
            // A missing ImageUrl, a bad address or a failed download leaves the image null, so
            // that ad shows no background instead of losing the whole list.
            image = DownloadImage(new Uri((string)advertisementElement.Element("ImageUrl")));
         }
         catch
         {
            image = null;
         }
         // A missing or unreadable ClickUrl or DelayInSeconds throws out to GetResponse's catch,
         // which drops the whole list.
         return new Advertisement(image, new Uri((string)advertisementElement.Element("ClickUrl")), TimeSpan.FromSeconds((int)advertisementElement.Element("DelayInSeconds")));
      }

      private static Image DownloadImage(Uri imageUrl)
      {
         var request = WebRequest.Create(imageUrl);
         request.Method = "GET";
         // The response is closed so that its connection is freed for the next download; the
         // Bitmap copy no longer needs the stream.
         using (var response = (HttpWebResponse)request.GetResponse())
            return response.StatusCode == HttpStatusCode.OK ? new Bitmap(Image.FromStream(response.GetResponseStream())) : null;
      }

      private void TimerOnTick(object sender, EventArgs e)
      {
         _advertisementIndex++;
         // With three ads, index 2 becomes 3 and is reset to 0.
         if (_advertisementIndex == _advertisements.Length)
            _advertisementIndex = 0;
         // The timer is restarted with the next ad's own delay, so ads can stay up for different
         // times.
         ShowAdvertisement();
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.timer = new System.Windows.Forms.Timer(this.components);
         this.SuspendLayout();
         // 
         // timer
         // 
         this.timer.Tick += new System.EventHandler(this.TimerOnTick);
         // 
         // AdRotatorUserControl
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
         this.Cursor = System.Windows.Forms.Cursors.Hand;
         this.Name = "AdRotatorUserControl";
         this.ResumeLayout(false);
      }
   }
}
