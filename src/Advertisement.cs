/*
 * Holds one advertisement's image, its click address and how long it is shown; all three are set
 * only by the constructor.
 */
using System;
using System.Drawing;

namespace ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker
{
   public class Advertisement
   {
      public Advertisement(Image image, Uri clickUrl, TimeSpan delay)
      {
         Image = image;
         ClickUrl = clickUrl;
         Delay = delay;
      }

      public Image Image { get; private set; }

      public Uri ClickUrl { get; private set; }

      public TimeSpan Delay { get; private set; }
   }
}
