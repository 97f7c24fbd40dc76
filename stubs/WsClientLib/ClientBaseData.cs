// Stand-in for the maker's subscription client (WsClientLib): the shared client state, program
// name and file helpers that the program reads. It holds no licence: see ClientBaseWindow.
using System;
using System.IO;
using System.Reflection;

namespace WsClientLib
{
    public class ClientCommand
    {
        public string CMD { get; set; }
    }

    public class ClientVM
    {
        /// <summary>Null until the licence server has answered.</summary>
        public bool? isFreeMode { get; set; }
        public string SocketMessage { get; set; }
    }

    public static class ClientBaseData
    {
        public static string LanguageMode = "ko";
        public static ClientVM VM_Data = new ClientVM();
        public static Action<string> ExpireDateTimerAction;
        public static Action<ClientCommand, ClientVM> WebsocketDataAction;
        /// <summary>KRW per 1 USD.</summary>
        public static decimal ExchangeRate;
    }

    public static class GetClientData
    {
        public static string ProgramName;

        public static string GetEntryAssemblyName()
        {
            return Assembly.GetEntryAssembly()?.GetName().Name;
        }
    }

    public static class FileHandler
    {
        public static bool Exists(string path) => File.Exists(path);
        public static void Create(string path, string text) => File.WriteAllText(path, text);
        public static void WriteAllText(string path, string text) => File.WriteAllText(path, text);
        public static string ReadAllText(string path) => File.ReadAllText(path);
    }
}
