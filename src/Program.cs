using System;
using System.IO;
using System.Windows.Forms;

namespace ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker
{
   internal static class Program
   {
      [STAThread]
      private static void Main()
      {
         Application.EnableVisualStyles();
         Application.SetCompatibleTextRenderingDefault(false);
         Application.Run(CreateMainForm());
      }

      /// <summary>
      /// Reads the word list that ships beside the program, one word a line. MainForm looks words
      /// up with Array.BinarySearch, so the list is sorted with the same default comparer.
      /// </summary>
      internal static MainForm CreateMainForm()
      {
         var words = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MedicalWords.txt"));
         Array.Sort(words);
         return new MainForm(words);
      }
   }
}
