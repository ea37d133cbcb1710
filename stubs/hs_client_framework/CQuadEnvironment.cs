// Stand-in for the QuadClient's framework hs_client_framework (the host's, served by no registry):
// log, translation, the host's environment, the on-screen keyboard and the interface of a quad.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace hs_client_framework
{
    public static class CLog
    {
        public static void logInfo(string _text) { Console.WriteLine("INFO  " + _text); }
        public static void logError(string _text) { Console.WriteLine("ERROR " + _text); }
    }

    public static class CTranslate
    {
        private static readonly Dictionary<string, string> myTexts = new Dictionary<string, string>
        {
            { "#sync_prefix", "Stand: " },
            { "#datetimeformatstring", "dd.MM.yyyy HH:mm" },
            { "#connection_failed", "Verbindung fehlgeschlagen" },
            { "#station_prefix", "Station: " },
            { "#dateformatstring", "dd.MM.yyyy" },
            { "#NO_STATIONS", "Keine Station gefunden" },
            { "#REQUEST_FAILED", "Anfrage fehlgeschlagen" },
        };

        public static string translate(string _key)
        {
            string _text;
            return myTexts.TryGetValue(_key, out _text) ? _text : _key;
        }
    }

    /// <summary>
    /// What the host hands its quads: mainCanvas and systemId are set by the program that hosts the quad.
    /// </summary>
    public class CQuadEnvironment
    {
        public static readonly CQuadEnvironment _item = new CQuadEnvironment();
        public Canvas mainCanvas;
        public string systemId = "";

        /// <summary>
        /// Keeps the quad's user data for the next start, as userdef_(id).xml in the working folder.
        /// </summary>
        public void uploadUserDef(int _id, byte[] _data)
        {
            File.WriteAllBytes("userdef_" + _id + ".xml", _data);
        }
    }

    /// <summary>
    /// On-screen keyboard: here the focused field takes the typing itself.
    /// </summary>
    public class CTastatur
    {
        public static readonly CTastatur _item = new CTastatur();
        public void show() { }
        public void hide() { }
        public CAlphaPopupField _focus
        {
            set { Keyboard.Focus(value.myElement); }
        }
    }

    public interface IQuadContent
    {
        void init(int _id, string _title);
        int _id { get; set; }
        string _title { get; set; }
        void onBroadcast(String _msg, String _value);
        void onAbortAction();
        void onHaltPlugin();
        void onSetConfigState(bool _state);
        void onDesignData(byte[] _data);
        void onProjectData(byte[] _data);
        void onUserDefData(byte[] _data);
        void run(Canvas _display);
        void show(int _pos);
        void clear();
    }
}
