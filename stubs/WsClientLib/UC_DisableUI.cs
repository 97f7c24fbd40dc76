// Stand-in for the maker's subscription client (WsClientLib): the overlay that covers the
// program while it has no licence. The stand-in's licence server always refuses, so it stays.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WsClientLib
{
    public class UC_DisableUI : UserControl
    {
        public static UC_DisableUI SharedInstance { get; } = new UC_DisableUI();

        private UC_DisableUI()
        {
            Background = new SolidColorBrush(Color.FromArgb(0xA0, 0, 0, 0));
            Content = new TextBlock
            {
                Text = ClientBaseData.LanguageMode == "ko" ? "라이선스가 없습니다." : "No licence.",
                Foreground = Brushes.White,
                FontSize = 24,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
