using System.Collections.Concurrent;

namespace telvolia.Helper
{
    /// <summary>
    /// 已连接的机器（线程安全）
    /// </summary>
    public static class RdpConnState
    {
        private static readonly ConcurrentDictionary<string, bool> _connected = new ConcurrentDictionary<string, bool>();

        public static bool IsConnected(string machineId) => machineId != null && _connected.ContainsKey(machineId);

        public static void MarkConnected(string machineId)
        {
            if (machineId != null)
                _connected[machineId] = true;
        }

        public static void MarkDisconnected(string machineId)
        {
            if (machineId != null)
                _connected.TryRemove(machineId, out _);
        }

        public static void ClearAll() => _connected.Clear();
    }
}
