// Stand-in for the maker's subscription client (WsClientLib), whose licence server cannot be had
// here. The licence server it stands for always refuses: every window built on ClientBaseWindow
// starts unlicensed and disabled, and nothing here can extend it.
using System;
using System.Windows;

namespace WsClientLib
{
    public class ClientBaseWindow : Window
    {
        public ClientBaseWindow()
        {
            this.Loaded += ClientBaseWindow_Loaded;
        }

        /// <summary>
        /// The licence check: the stand-in's server refuses, so the window is told it is neither
        /// free nor paid, its UI is disabled and the disable overlay is shown.
        /// </summary>
        private void ClientBaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ClientBaseData.VM_Data.isFreeMode = false;
            ClientBaseData.VM_Data.SocketMessage = ClientBaseData.LanguageMode == "ko"
                ? "라이선스 서버가 거부했습니다."
                : "The licence server refused this program.";
            ClientBaseData.WebsocketDataAction?.Invoke(new ClientCommand { CMD = "SET_INIT" }, ClientBaseData.VM_Data);
            ClientBaseData.ExpireDateTimerAction?.Invoke("UI_DISABLE_ON");
            UC_DisableUI.SharedInstance.Visibility = Visibility.Visible;
        }

        public void ClientBasePaymentWindowOpen()
        {
            NW_Payment payment = new NW_Payment();
            payment.Owner = this;
            payment.Show();
        }

        public void ClientBaseWindowTest()
        {
            Console.WriteLine($"ClientBaseWindowTest() isFreeMode[{ClientBaseData.VM_Data.isFreeMode}] [{ClientBaseData.VM_Data.SocketMessage}]");
        }
    }
}
