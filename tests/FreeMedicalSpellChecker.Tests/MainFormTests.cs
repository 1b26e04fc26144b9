/*
 * Drives the main form inside the test process. Helpers create and show it, find controls by name
 * at any depth, read the list's selected word, pump messages while waiting and raise key presses.
 * The tests cover the sorted word list, the nearest-word selection while typing, arrow keys
 * copying and moving the selection, picking a list item, and the on-top choice being kept across
 * starts. Parallel test runs are switched off for the whole assembly, so tests that change the
 * default proxy or saved settings run one at a time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker.Tests
{
   public class MainFormTests
   {
      /// <summary>
      /// DoEvents handles the messages queued by Show before a test reads the controls.
      /// </summary>
      internal static MainForm ShowMainForm()
      {
         var form = Program.CreateMainForm();
         form.Show();
         Application.DoEvents();
         return form;
      }

      /// <summary>
      /// Searches every nested control by Name and takes the first match; a name with no match
      /// throws IndexOutOfRangeException.
      /// </summary>
      internal static T Find<T>(Form form, string name) where T : Control
      {
         return (T)form.Controls.Find(name, true)[0];
      }

      /// <summary>
      /// Uses the first selected index, so this throws when nothing is selected and the calling
      /// test fails.
      /// </summary>
      internal static string SelectedWord(Form form)
      {
         var list = Find<ListView>(form, "listViewWords");
         return list.Items[list.SelectedIndices[0]].Text;
      }

      /// <summary>
      /// Pumps messages and sleeps 20 ms between checks until the condition holds or time runs out.
      /// The final check decides the result, so a condition met at the deadline still counts.
      /// </summary>
      internal static bool WaitUntil(Func<bool> condition, int milliseconds)
      {
         var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
         while (!condition() && DateTime.UtcNow < end)
         {
            Application.DoEvents();
            Thread.Sleep(20);
         }
         return condition();
      }

      /// <summary>
      /// OnKeyDown is protected on Control, so reflection invokes it on the text box to raise
      /// KeyDown without needing focus or a window message.
      /// </summary>
      private static void Press(Form form, Keys key)
      {
         var onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
         onKeyDown.Invoke(Find<TextBox>(form, "textBoxTerm"), new object[] { new KeyEventArgs(key) });
      }

      [Fact]
      public void StartOpensTheMainWindowWithTheSortedWordList()
      {
         using (var form = ShowMainForm())
         {
            var list = Find<ListView>(form, "listViewWords");
            Assert.Equal("Free Medical Spell Checker", form.Text);
            // The list runs in virtual mode with one item for each line of the word file.
            Assert.Equal(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MedicalWords.txt")).Length, list.VirtualListSize);
            // Given the file's words, the first and last items show that the list is sorted.
            Assert.Equal("abdomen", list.Items[0].Text);
            Assert.Equal("zygote", list.Items[list.VirtualListSize - 1].Text);
         }
      }

      [Fact]
      public void TypingShowsTheListScrolledToTheNearestWordAndClearingShowsTheInstructions()
      {
         using (var form = ShowMainForm())
         {
            var label = Find<Label>(form, "labelInstructions");
            var list = Find<ListView>(form, "listViewWords");
            var box = Find<TextBox>(form, "textBoxTerm");
            Assert.True(label.Visible);
            Assert.False(list.Visible);

            // 'tonsi' is not a listed word, so the next word, 'tonsil', is selected while the box
            // keeps exactly what was typed.
            box.Text = "tonsi";
            // DoEvents lets the list show and scroll before its item bounds are checked.
            Application.DoEvents();
            Assert.False(label.Visible);
            Assert.True(list.Visible);
            Assert.Equal("tonsil", SelectedWord(form));
            Assert.Equal("tonsi", box.Text);
            // The selected item must lie wholly within the client area, which means it was
            // scrolled into view.
            Assert.True(list.ClientRectangle.Contains(list.Items[list.SelectedIndices[0]].Bounds));

            box.Text = "";
            Assert.True(label.Visible);
            Assert.False(list.Visible);
         }
      }

      /// <summary>
      /// 'feverish' sorts between 'fever' and 'fibrillation', so the next word is chosen; 'zzz'
      /// sorts after every word, so the last word is chosen.
      /// </summary>
      [Theory]
      [InlineData("fever", "fever")]
      [InlineData("feverish", "fibrillation")]
      [InlineData("zzz", "zygote")]
      public void TypingSelectsTheWordOnAHitTheNextWordOnAMissAndTheLastWordPastTheEnd(string typed, string expected)
      {
         using (var form = ShowMainForm())
         {
            Find<TextBox>(form, "textBoxTerm").Text = typed;
            Assert.Equal(expected, SelectedWord(form));
         }
      }

      [Fact]
      public void ArrowsFirstCopyTheSelectedWordThenMoveTheSelection()
      {
         using (var form = ShowMainForm())
         {
            var box = Find<TextBox>(form, "textBoxTerm");
            // The first Down only copies the selected 'fever' into the box without moving the
            // selection; the second Down moves to 'fibrillation' and Up moves back.
            box.Text = "feve";
            Press(form, Keys.Down);
            Assert.Equal("fever", box.Text);
            Assert.Equal("fever", SelectedWord(form));
            Press(form, Keys.Down);
            Assert.Equal("fibrillation", box.Text);
            Assert.Equal("fibrillation", SelectedWord(form));
            Press(form, Keys.Up);
            Assert.Equal("fever", box.Text);
            Assert.Equal("fever", SelectedWord(form));
         }
      }

      /// <summary>
      /// Up on the first word and Down on the last word leave both the box and the selection
      /// unchanged.
      /// </summary>
      [Theory]
      [InlineData("abdomen", Keys.Up)]
      [InlineData("zygote", Keys.Down)]
      public void ArrowsStopAtEitherEnd(string word, Keys key)
      {
         using (var form = ShowMainForm())
         {
            var box = Find<TextBox>(form, "textBoxTerm");
            box.Text = word;
            Press(form, key);
            Assert.Equal(word, box.Text);
            Assert.Equal(word, SelectedWord(form));
         }
      }

      [Fact]
      public void PickingAWordInTheListPutsItIntoTheBox()
      {
         using (var form = ShowMainForm())
         {
            var box = Find<TextBox>(form, "textBoxTerm");
            var list = Find<ListView>(form, "listViewWords");
            // Typing 'a' first makes the list show; selecting item 5 then writes that item's text
            // into the box.
            box.Text = "a";
            list.Items[5].Selected = true;
            Assert.Equal(list.Items[5].Text, box.Text);
         }
      }

      [Fact]
      public void OnTopSetsTopMostAndIsRestoredAtTheNextStart()
      {
         var form = ShowMainForm();
         // Checking the box must set TopMost at once.
         Find<CheckBox>(form, "checkBoxOnTop").Checked = true;
         Assert.True(form.TopMost);
         form.Close();
         // Reload drops the in-memory values and reads the stored ones, so the second form sees
         // the choice only if it was saved.
         Properties.Settings.Default.Reload();

         form = ShowMainForm();
         try
         {
            Assert.True(Find<CheckBox>(form, "checkBoxOnTop").Checked);
            Assert.True(form.TopMost);
            // Unchecking the box must clear TopMost again.
            Find<CheckBox>(form, "checkBoxOnTop").Checked = false;
            Assert.False(form.TopMost);
         }
         finally
         {
            form.Close();
         }
      }
   }
}
