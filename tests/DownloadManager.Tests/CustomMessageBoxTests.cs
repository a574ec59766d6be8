/*
 * Drives the Retry/Abort prompt through a real modal loop. A Shown handler clicks a button found
 * by its text, so ShowDialog returns that button's result, and the title, message label and
 * 32-pixel icon are checked before the box is disposed.
 */
using System.Linq;
using System.Windows.Forms;
using DownloadManager;
using Xunit;

namespace DownloadManager.Tests
{
    /// <summary>
    /// The Retry/Abort prompt, shown as a dialog and answered from its Shown event
    /// </summary>
    public class CustomMessageBoxTests
    {
        #region Private Functions

        private static DialogResult Press(string strButton)
        {
            using (CustomMessageBox box = new CustomMessageBox("Download failed", "a.txt: not found"))
            {
                box.Shown += delegate
                {
                    // Runs once the dialog is on screen, so the click ends the modal loop. The
                    // text must match exactly, including the '&' mnemonic marker of Retry.
                    box.Controls.OfType<Button>().First(button => button.Text == strButton).PerformClick();
                };
                DialogResult result = box.ShowDialog();

                Assert.Equal("Download failed", box.Text);
                Assert.Equal("a.txt: not found", box.Controls.OfType<Label>().Single().Text);
                Assert.Equal(32, box.Controls.OfType<PictureBox>().Single().Image.Width);
                return result;
            }
        }

        #endregion

        #region Tests

        [Fact]
        public void ShowDialog_ReturnsThePressedButton()
        {
            Assert.Equal(DialogResult.Retry, Press("&Retry"));
            Assert.Equal(DialogResult.Abort, Press("Abort"));
        }

        #endregion
    }
}
