/*
 * Chat-style window over a named pipe. It starts a PipeServer when built, logs incoming messages
 * and status text, sends the input text wrapped as JSON, and stops the server on close; the log is
 * kept near 1000 characters.
 */
using kiwi_TeleBot;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace AllCoinView_v1
{
    public partial class NW_TeleBot : Window
    {
        private PipeServer server;
        private const int MaxTextBoxLength = 1000; // 최대 텍스트 길이 설정

        public NW_TeleBot()
        {
            InitializeComponent();
            server = new PipeServer("test_pipe");
            server.MessageReceived += Server_MessageReceived;
            server.StatusChanged += Server_StatusChanged;
            server.Start();
        }

        private void Server_MessageReceived(string message)
        {
            // Invoke runs the append on the window's UI thread, since WPF controls may only be
            // changed there.
            this.Dispatcher.Invoke(() =>
            {
                AppendTextToTextBox("Client: " + message + Environment.NewLine);
            });
        }

        private void Server_StatusChanged(string status)
        {
            this.Dispatcher.Invoke(() =>
            {
                AppendTextToTextBox(status + Environment.NewLine);
            });
        }

        private async void SendButton_Click(object sender, RoutedEventArgs e)
        {
            string message = SendTextBox.Text;
            if (!string.IsNullOrEmpty(message))
            {
                // Sends a JSON object whose single Data property holds the typed text.
                string jsonMessage = JsonConvert.SerializeObject(new { Data = message });
                await server.SendMessageAsync(jsonMessage);
                AppendTextToTextBox("Server: " + message + Environment.NewLine);
                SendTextBox.Clear();
            }
        }

        private void AppendTextToTextBox(string text)
        {
            if (MessagesTextBox.Text.Length + text.Length > MaxTextBoxLength)
            {
                // Drops as many leading characters as the new text has: with 990 shown and 20
                // arriving, 20 are removed, leaving 990 after the append.
                MessagesTextBox.Text = MessagesTextBox.Text.Substring(Math.Min(text.Length, MessagesTextBox.Text.Length));
            }
            MessagesTextBox.AppendText(text);
            MessagesTextBox.ScrollToEnd();
        }

        protected override void OnClosed(EventArgs e)
        {
            server.Stop();
            base.OnClosed(e);
        }
    }
}
