/*
 * Asks the user for one text value under a caller-given title and label. When the dialog closes by
 * acceptance, subscribers to OnValidateInputText can veto the close, which puts focus back on the
 * input. InputText reports the text only after acceptance.
 */
using Common.Logging.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MusicStudio.Dialogs
{
    public partial class EnterTextDialog : BaseDialog
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public EnterTextDialog(System.Windows.Window owner, string windowTitle, string inputBoxLabel)
            : base("")
        {
            InitializeComponent();
            this.Owner = owner;
            CanClose += EnterTextDialog_CanClose;
            TitleLabel.Content = windowTitle;
            InputLabel.Content = inputBoxLabel;
            InputTextBox.Focus();
        }

        #region Events
        private bool EnterTextDialog_CanClose(bool bIsAborted)
        {
            // Aborting always closes; validation applies only to accepting.
            if (bIsAborted == true) return true;
            // With no subscribers any text is accepted.
            if (OnValidateInputText == null || OnValidateInputText(this, InputTextBox.Text) == true) return true;
            InputTextBox.Focus();
            return false;
        }

        public delegate bool ValidateInputTextHandler(object sender, string inputText);
        public event ValidateInputTextHandler OnValidateInputText;
        #endregion

        public string InputText
        {
            get
            {
                // Returns "" after cancel and never returns null.
                if (this.Result == false) return "";
                return InputTextBox.Text == null ? "" : InputTextBox.Text;
            }
        }
    }
}
