using System;
using System.Windows;

namespace AllCoinProgram
{
    /// <summary>
    /// The notice that the figures are information, not investment advice. Agree closes with
    /// DialogResult true, Decline with false.
    /// </summary>
    public partial class WarningInformation : Window
    {
        public WarningInformation()
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"pack://application:,,,/UC_LanguageMode/StringResources.{(WsClientLib.ClientBaseData.LanguageMode == "ko" ? "ko" : "en")}.xaml") });
        }

        private void AgreeClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void DeclineClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
