// Stand-in for the maker's subscription client (WsClientLib): the payment window. No payment
// can be taken here: it always answers unpaid and extends nothing.
using System.Windows;
using System.Windows.Controls;

namespace WsClientLib
{
    public class NW_Payment : Window
    {
        public NW_Payment()
        {
            Title = "Payment";
            Width = 360;
            Height = 160;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Text = ClientBaseData.LanguageMode == "ko"
                    ? "이 환경에서는 결제할 수 없습니다. 기간이 연장되지 않았습니다."
                    : "Payment cannot be taken here. Nothing was extended.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(16)
            };
        }
    }
}
