/*
 * Runs a lookup window: typing jumps a virtual list to the nearest entry in a sorted word list,
 * with the ad strip above and a saved always-on-top toggle. Each text change binary-searches the
 * words and selects the match while _userIsChangingText is set. That flag makes the resulting
 * selection event leave the typed text alone. Up and Down first complete the text to the selected
 * word, then step the selection. The ad strip stays hidden until its first AdvertisementChanged,
 * which moves the word panel below it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker
{
   public class MainForm : Form
   {
      /// <summary>
      /// Must be sorted in the default string order used by Array.BinarySearch; it also supplies
      /// the virtual list rows by index.
      /// </summary>
      private readonly string[] _words;
      /// <summary>
      /// True only while TextBoxTermOnTextChanged selects a row, so UserSelectedNewWord does not
      /// overwrite the text being typed.
      /// </summary>
      private bool _userIsChangingText;

      private IContainer components = null;

      private Label labelInstructions;
      private TextBox textBoxTerm;
      private ColumnHeader columnHeaderWord;
      private ListView listViewWords;
      private AdRotatorUserControl adRotatorUserControl;
      private CheckBox checkBoxOnTop;
      private Panel panelWords;
      private PictureBox pictureBoxFacebookLike;

      public MainForm()
      {
         InitializeComponent();
      }

      public MainForm(IEnumerable<string> words)
         : this()
      {
         if (words == null)
            throw new ArgumentNullException("words");
         // ToArray makes a separate array, and VirtualListSize tells the list how many rows it may
         // request.
         _words = words.ToArray();
         listViewWords.VirtualListSize = _words.Length;
      }

      private string WordText
      {
         // Trimmed, so surrounding spaces do not affect the search or the case-insensitive
         // comparisons.
         get { return textBoxTerm.Text.Trim(); }
         set { textBoxTerm.Text = value; }
      }

      protected override void OnLoad(EventArgs e)
      {
         // Only starts the request; the strip appears later, on the UI thread, once the first ad
         // arrives.
         adRotatorUserControl.LoadAdvertisements();
         ClientSize = new Size(320, ClientSize.Height);
         // Leaves room for the vertical scroll bar so the single column does not cause a
         // horizontal one.
         listViewWords.Columns[0].Width = listViewWords.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
         // Assigning Checked raises CheckedChanged when the value changes, which applies the saved
         // TopMost state.
         checkBoxOnTop.Checked = Properties.Settings.Default.OnTop;
         base.OnLoad(e);
      }

      protected override void OnClosed(EventArgs e)
      {
         Properties.Settings.Default.OnTop = TopMost;
         Properties.Settings.Default.Save();
         base.OnClosed(e);
      }

      private void UserSelectedNewWord()
      {
         if (_userIsChangingText)
            return;

         // MultiSelect is off, so there is at most one selected index, and setting WordText
         // re-runs the search and lands on the same row.
         if (listViewWords.SelectedIndices.Count > 0)
            WordText = listViewWords.Items[listViewWords.SelectedIndices[0]].Text;
      }

      private void UserPressedDownArrow()
      {
         if (listViewWords.SelectedIndices.Count == 0)
         {
            // Its selection event copies the first word into the text box.
            listViewWords.Items[0].Selected = true;
            return;
         }

         var selectedItem = listViewWords.Items[listViewWords.SelectedIndices[0]];
         // Typing "ab" might select "abdomen": the first Down only writes "abdomen" into the box,
         // and because it now matches, the next Down selects the following word, stopping at the
         // last one.
         if (string.Equals(selectedItem.Text, WordText, StringComparison.OrdinalIgnoreCase) && selectedItem.Index < _words.Length - 1)
            listViewWords.Items[selectedItem.Index + 1].Selected = true;
         else
            UserSelectedNewWord();
      }

      private void UserPressedUpArrow()
      {
         if (listViewWords.SelectedIndices.Count == 0)
         {
            listViewWords.Items[0].Selected = true;
            return;
         }

         var selectedItem = listViewWords.Items[listViewWords.SelectedIndices[0]];
         // Mirrors the Down case but steps upward, stopping at the first word.
         if (string.Equals(selectedItem.Text, WordText, StringComparison.OrdinalIgnoreCase) && selectedItem.Index > 0)
            listViewWords.Items[selectedItem.Index - 1].Selected = true;
         else
            UserSelectedNewWord();
      }

      private void EnsureSelectionIsVisible(int index)
      {
         listViewWords.EnsureVisible(index);
      }

      private void TextBoxTermOnTextChanged(object sender, EventArgs e)
      {
         _userIsChangingText = true;
         if (WordText.Length == 0)
         {
            listViewWords.Visible = false;
            labelInstructions.Visible = true;
         }
         else
         {
            labelInstructions.Visible = false;
            listViewWords.Visible = true;
            var index = Array.BinarySearch(_words, WordText);
            // A miss returns the complement of the insertion point, which ~ recovers, and the
            // clamp keeps it in range; with apple, banana, cherry, "b" gives ~1 and selects
            // banana, and "zz" gives ~3, clamped to cherry at 2.
            index = Math.Max(0, Math.Min(index < 0 ? ~index : index, _words.Length - 1));
            // This raises ItemSelectionChanged, which the flag keeps from rewriting the text.
            listViewWords.Items[index].Selected = true;
            EnsureSelectionIsVisible(index);
         }
         _userIsChangingText = false;
      }

      private void TextBoxTermOnKeyDown(object sender, KeyEventArgs e)
      {
         // With empty text the list is hidden, so arrow keys go to the text box as usual.
         if (WordText.Length == 0)
            return;

         switch (e.KeyCode)
         {
            case Keys.Up:
               UserPressedUpArrow();
               // Setting both stops the text box from also handling the arrow key.
               e.SuppressKeyPress = e.Handled = true;
               break;
            case Keys.Down:
               UserPressedDownArrow();
               e.SuppressKeyPress = e.Handled = true;
               break;
         }
      }

      private void ListViewWordsOnRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
      {
         // Rows are built on request from _words by index rather than stored in the list.
         e.Item = new ListViewItem(_words[e.ItemIndex]);
      }

      private void ListViewWordsOnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
      {
         // Only the newly selected row updates the text, and deselection events are ignored.
         if (e.IsSelected)
            UserSelectedNewWord();
      }

      private void AdRotatorUserControlOnAdvertisementChanged(object sender, EventArgs e)
      {
         // The panel's top moves to the ad's bottom and its bottom edge stays put: a panel
         // spanning 0 to 300 with the ad ending at 80 gives top 80 and height 220, and later
         // rotations give the same bounds.
         panelWords.SetBounds(0, adRotatorUserControl.Bottom, panelWords.Width, panelWords.Bottom - adRotatorUserControl.Bottom);
         adRotatorUserControl.Visible = true;
      }

      private void CheckBoxOnTopOnCheckedChanged(object sender, EventArgs e)
      {
         // Takes effect at once, and OnClosed saves the value.
         TopMost = checkBoxOnTop.Checked;
      }

      private void LabelRemoveAdsOnClick(object sender, EventArgs e)
      {
         var startInfo = new ProcessStartInfo("http://word-lookup.example/ad-free.html") { UseShellExecute = true };
         Process.Start(startInfo);
      }

      private void PictureBoxFacebookLikeOnClick(object sender, EventArgs e)
      {
         var startInfo = new ProcessStartInfo("http://word-lookup.example/like.html") { UseShellExecute = true };
         Process.Start(startInfo);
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
         System.Windows.Forms.Label labelRemoveAds;
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
         this.labelInstructions = new System.Windows.Forms.Label();
         this.textBoxTerm = new System.Windows.Forms.TextBox();
         this.columnHeaderWord = new System.Windows.Forms.ColumnHeader();
         this.listViewWords = new System.Windows.Forms.ListView();
         this.checkBoxOnTop = new System.Windows.Forms.CheckBox();
         this.panelWords = new System.Windows.Forms.Panel();
         this.adRotatorUserControl = new ElveMex.LanmeLix.WindowsApp.FreeMedicalSpellChecker.AdRotatorUserControl();
         this.pictureBoxFacebookLike = new System.Windows.Forms.PictureBox();
         labelRemoveAds = new System.Windows.Forms.Label();
         this.panelWords.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFacebookLike)).BeginInit();
         this.SuspendLayout();
         // 
         // labelRemoveAds
         // 
         labelRemoveAds.AutoSize = true;
         labelRemoveAds.Cursor = System.Windows.Forms.Cursors.Hand;
         labelRemoveAds.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         labelRemoveAds.ForeColor = System.Drawing.Color.Blue;
         labelRemoveAds.Location = new System.Drawing.Point(236, 308);
         labelRemoveAds.Name = "labelRemoveAds";
         labelRemoveAds.Size = new System.Drawing.Size(78, 16);
         labelRemoveAds.TabIndex = 1;
         labelRemoveAds.Text = "Remove ads";
         labelRemoveAds.Click += new System.EventHandler(this.LabelRemoveAdsOnClick);
         // 
         // labelInstructions
         // 
         this.labelInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.labelInstructions.Location = new System.Drawing.Point(8, 36);
         this.labelInstructions.Name = "labelInstructions";
         this.labelInstructions.Size = new System.Drawing.Size(304, 132);
         this.labelInstructions.TabIndex = 2;
         this.labelInstructions.Text = resources.GetString("labelInstructions.Text");
         // 
         // textBoxTerm
         // 
         this.textBoxTerm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.textBoxTerm.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.textBoxTerm.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.textBoxTerm.Location = new System.Drawing.Point(4, 4);
         this.textBoxTerm.Name = "textBoxTerm";
         this.textBoxTerm.Size = new System.Drawing.Size(236, 27);
         this.textBoxTerm.TabIndex = 0;
         this.textBoxTerm.TextChanged += new System.EventHandler(this.TextBoxTermOnTextChanged);
         this.textBoxTerm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxTermOnKeyDown);
         // 
         // columnHeaderWord
         // 
         this.columnHeaderWord.Text = "Word";
         // 
         // listViewWords
         // 
         this.listViewWords.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.listViewWords.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.listViewWords.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderWord});
         this.listViewWords.FullRowSelect = true;
         this.listViewWords.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
         this.listViewWords.HideSelection = false;
         this.listViewWords.LabelWrap = false;
         this.listViewWords.Location = new System.Drawing.Point(4, 36);
         this.listViewWords.MultiSelect = false;
         this.listViewWords.Name = "listViewWords";
         this.listViewWords.Size = new System.Drawing.Size(312, 264);
         this.listViewWords.TabIndex = 1;
         this.listViewWords.UseCompatibleStateImageBehavior = false;
         this.listViewWords.View = System.Windows.Forms.View.Details;
         this.listViewWords.VirtualMode = true;
         this.listViewWords.Visible = false;
         this.listViewWords.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.ListViewWordsOnItemSelectionChanged);
         this.listViewWords.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.ListViewWordsOnRetrieveVirtualItem);
         // 
         // checkBoxOnTop
         // 
         this.checkBoxOnTop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.checkBoxOnTop.Appearance = System.Windows.Forms.Appearance.Button;
         this.checkBoxOnTop.Image = ((System.Drawing.Image)(resources.GetObject("checkBoxOnTop.Image")));
         this.checkBoxOnTop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
         this.checkBoxOnTop.Location = new System.Drawing.Point(244, 4);
         this.checkBoxOnTop.Name = "checkBoxOnTop";
         this.checkBoxOnTop.Size = new System.Drawing.Size(72, 28);
         this.checkBoxOnTop.TabIndex = 3;
         this.checkBoxOnTop.Text = "On Top";
         this.checkBoxOnTop.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         this.checkBoxOnTop.UseVisualStyleBackColor = true;
         this.checkBoxOnTop.CheckedChanged += new System.EventHandler(this.CheckBoxOnTopOnCheckedChanged);
         // 
         // panelWords
         // 
         this.panelWords.Controls.Add(this.textBoxTerm);
         this.panelWords.Controls.Add(this.labelInstructions);
         this.panelWords.Controls.Add(this.checkBoxOnTop);
         this.panelWords.Controls.Add(this.listViewWords);
         this.panelWords.Location = new System.Drawing.Point(0, 0);
         this.panelWords.Name = "panelWords";
         this.panelWords.Size = new System.Drawing.Size(320, 300);
         this.panelWords.TabIndex = 0;
         // 
         // adRotatorUserControl
         // 
         this.adRotatorUserControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
         this.adRotatorUserControl.Cursor = System.Windows.Forms.Cursors.Hand;
         this.adRotatorUserControl.Dock = System.Windows.Forms.DockStyle.Top;
         this.adRotatorUserControl.Location = new System.Drawing.Point(0, 0);
         this.adRotatorUserControl.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
         this.adRotatorUserControl.Name = "adRotatorUserControl";
         this.adRotatorUserControl.Size = new System.Drawing.Size(320, 80);
         this.adRotatorUserControl.TabIndex = 3;
         this.adRotatorUserControl.Visible = false;
         this.adRotatorUserControl.AdvertisementChanged += new System.EventHandler(this.AdRotatorUserControlOnAdvertisementChanged);
         // 
         // pictureBoxFacebookLike
         // 
         this.pictureBoxFacebookLike.Cursor = System.Windows.Forms.Cursors.Hand;
         this.pictureBoxFacebookLike.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxFacebookLike.Image")));
         this.pictureBoxFacebookLike.Location = new System.Drawing.Point(4, 308);
         this.pictureBoxFacebookLike.Name = "pictureBoxFacebookLike";
         this.pictureBoxFacebookLike.Size = new System.Drawing.Size(44, 20);
         this.pictureBoxFacebookLike.TabIndex = 4;
         this.pictureBoxFacebookLike.TabStop = false;
         this.pictureBoxFacebookLike.Click += new System.EventHandler(this.PictureBoxFacebookLikeOnClick);
         // 
         // MainForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(320, 332);
         this.Controls.Add(this.pictureBoxFacebookLike);
         this.Controls.Add(this.panelWords);
         this.Controls.Add(labelRemoveAds);
         this.Controls.Add(this.adRotatorUserControl);
         this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
         this.MaximizeBox = false;
         this.Name = "MainForm";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "Free Medical Spell Checker";
         this.panelWords.ResumeLayout(false);
         this.panelWords.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBoxFacebookLike)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
   }
}
