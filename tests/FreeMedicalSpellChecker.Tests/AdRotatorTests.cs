/*
 * Tests the main form's advertisement strip over HTTP. WebRequest's default proxy is pointed at a
 * local port, so requests the form makes through WebRequest reach whatever listens there. The
 * first test starts a Python ad script on that port and records the strip's colour and timing as
 * ads rotate. The second runs the built program as its own process, hands it an unclosed XML ad
 * list and checks that it keeps running. The third points the proxy at an unused port and checks
 * that the strip stays hidden while word lookup still works.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker.Tests.MainFormTests;

namespace ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker.Tests
{
   public class AdRotatorTests
   {
      /// <summary>
      /// Binding to port 0 lets the system choose an unused port; the listener is stopped at once
      /// so the number can be given to the ad script, or used as a port with no server.
      /// </summary>
      private static int FreePort()
      {
         var listener = new TcpListener(IPAddress.Loopback, 0);
         listener.Start();
         var port = ((IPEndPoint)listener.LocalEndpoint).Port;
         listener.Stop();
         return port;
      }

      /// <summary>
      /// Walks up from the test output directory until stubs/ad_service.py is found, so the script
      /// is located wherever the test binaries are built.
      /// </summary>
      private static string AdService()
      {
         var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
         while (!File.Exists(Path.Combine(directory.FullName, "stubs", "ad_service.py")))
            directory = directory.Parent;
         return Path.Combine(directory.FullName, "stubs", "ad_service.py");
      }

      [Fact]
      public void AdsLoadFromTheServiceMoveTheWordsDownAndRotate()
      {
         var port = FreePort();
         // The port is the script's only argument; with UseShellExecute false, python3 runs as a
         // direct child process that the finally block can kill.
         using (var service = Process.Start(new ProcessStartInfo("python3", AdService() + " " + port) { UseShellExecute = false }))
         {
            try
            {
               // Tries a fresh connection every 20 ms for up to 10 seconds, so the form is created
               // only once the script is accepting connections.
               Assert.True(WaitUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 10000));
               WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
               using (var form = Program.CreateMainForm())
               {
                  // The stand-in's ads are red, green and blue, shown for 1, 2 and 1 seconds.
                  var strip = Find<AdRotatorUserControl>(form, "adRotatorUserControl");
                  var colours = new List<int>();
                  var times = new List<double>();
                  var clock = Stopwatch.StartNew();
                  // The handler is attached before Show so the first ad is recorded; pixel (1,1)
                  // of the background tells the ads apart by colour, and the elapsed time is
                  // recorded with it.
                  strip.AdvertisementChanged += (sender, e) =>
                  {
                     colours.Add(((Bitmap)strip.BackgroundImage).GetPixel(1, 1).ToArgb());
                     times.Add(clock.Elapsed.TotalSeconds);
                  };
                  form.Show();
                  Assert.True(WaitUntil(() => strip.Visible, 10000));
                  Assert.Equal(Color.Red.ToArgb(), colours[0]);
                  // While an ad is shown, the word panel must start directly below the strip.
                  Assert.Equal(strip.Bottom, Find<Panel>(form, "panelWords").Top);
                  // A fourth change means the rotation has wrapped from the last ad back to the
                  // first.
                  Assert.True(WaitUntil(() => colours.Count == 4, 10000));
                  Assert.Equal(new[] { Color.Red.ToArgb(), Color.Green.ToArgb(), Color.Blue.ToArgb(), Color.Red.ToArgb() }, colours);
                  // Each gap must exceed the previous ad's delay less 0.1 s of slack: red to green
                  // over 0.9 s, green to blue over 1.9 s, blue to red over 0.9 s.
                  Assert.True(times[1] - times[0] > 0.9 && times[2] - times[1] > 1.9 && times[3] - times[2] > 0.9);
               }
            }
            finally
            {
               // Clearing the default proxy keeps later tests in this process from sending
               // requests to a killed script.
               WebRequest.DefaultWebProxy = null;
               service.Kill();
            }
         }
      }

      [Fact]
      public void AnUnreadableAdListEndsOnlyTheLoadNotTheProgram()
      {
         // The test host lets exceptions on other threads pass, so the program runs on its own here.
         var listener = new TcpListener(IPAddress.Loopback, 0);
         listener.Start();
         // The built executable runs under mono in its own process; http_proxy holds the
         // listener's address, and the test waits for the program to connect there.
         var startInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FreeMedicalSpellChecker.exe")) { UseShellExecute = false };
         startInfo.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
         using (var program = Process.Start(startInfo))
         {
            try
            {
               // Allows up to 20 seconds for the program to start and open its first connection.
               Assert.True(WaitUntil(() => listener.Pending(), 20000));
               using (var client = listener.AcceptTcpClient())
               using (var stream = client.GetStream())
               {
                  var reader = new StreamReader(stream);
                  // Reads the request up to the blank line that ends the HTTP headers.
                  while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                  // The body opens two elements and never closes them, so it is not a complete XML
                  // document.
                  const string list = "<ArrayOfAdvertisement><Advertisement>";
                  // Content-Length equals the string length because ASCII encodes each character
                  // as one byte.
                  var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + list.Length + "\r\n\r\n" + list);
                  stream.Write(answer, 0, answer.Length);
               }
               // WaitForExit returning false after 2 seconds means the program was still running
               // after the failed load.
               Assert.False(program.WaitForExit(2000));
            }
            finally
            {
               // The program may already have exited if the assertion failed, so Kill is called
               // only on a live process.
               if (!program.HasExited)
                  program.Kill();
               listener.Stop();
            }
         }
      }

      [Fact]
      public void WithNoServiceTheStripStaysHiddenAndLookUpWorks()
      {
         // The port was free a moment earlier, so no server answers the form's ad request.
         WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
         try
         {
            using (var form = ShowMainForm())
            {
               // A condition that never holds just pumps messages for 2 seconds, which gives the
               // failed ad load time to finish.
               WaitUntil(() => false, 2000);
               Assert.False(Find<AdRotatorUserControl>(form, "adRotatorUserControl").Visible);
               // With no ad shown, the word panel stays at the top of the form.
               Assert.Equal(0, Find<Panel>(form, "panelWords").Top);
               Find<TextBox>(form, "textBoxTerm").Text = "fever";
               Assert.Equal("fever", SelectedWord(form));
            }
         }
         finally
         {
            WebRequest.DefaultWebProxy = null;
         }
      }
   }
}
