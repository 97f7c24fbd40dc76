/*
 * Dialog that lets the user choose English ("en") or Korean ("ko"). Either button stores the code
 * and the checkbox state, sets DialogResult to true and closes, so callers read both properties
 * after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AllCoinView_v1
{
    public partial class LanguageSelectionWindow : Window
    {
        public bool DoNotAskAgain { get; private set; }
        public string SelectedLanguage { get; private set; }

        public LanguageSelectionWindow()
        {
            InitializeComponent();
        }

        private void BtnEnglish_Click(object sender, RoutedEventArgs e)
        {
            SelectedLanguage = "en";
            // IsChecked is a nullable bool, so comparing it to true turns an unset box into false.
            DoNotAskAgain = chkDoNotAskAgain.IsChecked == true;
            this.DialogResult = true;
            this.Close();
        }

        private void BtnKorean_Click(object sender, RoutedEventArgs e)
        {
            SelectedLanguage = "ko";
            DoNotAskAgain = chkDoNotAskAgain.IsChecked == true;
            this.DialogResult = true;
            this.Close();
        }
    }
}
