using System;
using System.Windows;

namespace AllCoinProgram
{
    /// <summary>
    /// The list's sort settings: seconds between sorts, the sorted column (APM, VolumeKRW,
    /// FluctuationRate, ChangePercent), the order (descending, ascending) and sorting on or off.
    /// </summary>
    public partial class NW_ListviewConfig : Window
    {
        public NW_ListviewConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the window's string dictionary: "ko" is Korean, any other code English.
        /// </summary>
        public void SetLanguage(string cultureCode)
        {
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            if (cultureCode == "ko")
                resourceDictionary.Source = new Uri("pack://application:,,,/UC_LanguageMode/StringResources.ko.xaml");
            else
                resourceDictionary.Source = new Uri("pack://application:,,,/UC_LanguageMode/StringResources.en.xaml");

            this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(resourceDictionary);
        }

        /// <summary>
        /// The caller parses x_delay as the seconds between sorts, so only a whole number of at
        /// least 1 closes the dialog.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(x_delay.Text, out int delay) && delay >= 1)
                this.DialogResult = true;
            else
                MessageBox.Show((string)FindResource("ListviewConfig_DelayError"));
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
