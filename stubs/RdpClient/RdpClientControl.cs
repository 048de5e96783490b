// Stand-in for the Windows Remote Desktop client control, which these machines cannot host. It has
// only the members RDPView calls, shows the address and user it would connect to and its state, and
// opens no connection.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RdpClient
{
    public class RdpClientControl : UserControl
    {
        private readonly TextBlock _text = new TextBlock
        {
            Foreground = Brushes.White,
            FontSize = 14,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        private bool _isFullscreen;

        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public string Server { get; set; } = string.Empty;
        public int Port { get; set; } = 3389;
        public string UserName { get; set; } = string.Empty;
        /// <summary>Held for the connection a real client would open; never shown.</summary>
        public string Password { get; set; } = string.Empty;
        public bool IsConnected { get; private set; }

        public bool IsFullscreen
        {
            get => _isFullscreen;
            set
            {
                _isFullscreen = value;
                UpdateText();
            }
        }

        public RdpClientControl()
        {
            Background = Brushes.Black;
            Content = _text;
            UpdateText();
        }

        /// <summary>Takes the session as open at once and raises Connected; nothing goes over the network.</summary>
        public void Connect()
        {
            if (IsConnected)
                return;
            if (string.IsNullOrWhiteSpace(Server))
                throw new InvalidOperationException("未设置连接地址");
            IsConnected = true;
            UpdateText();
            Connected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Ends the session (and fullscreen with it) and raises Disconnected.</summary>
        public void Disconnect()
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            _isFullscreen = false;
            UpdateText();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateText()
        {
            var target = string.IsNullOrWhiteSpace(Server) ? "未设置连接地址" : $"{UserName}@{Server}:{Port}";
            var state = !IsConnected ? "未连接" : _isFullscreen ? "已连接（全屏）" : "已连接";
            _text.Text = $"远程桌面（模拟控件，不建立真实连接）\n{target}\n{state}";
        }
    }
}
