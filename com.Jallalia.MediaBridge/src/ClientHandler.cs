/*
 * Declares the cover-art style and size options and the delegate signatures used for events about
 * plugins, work and cache state, client connections and counts, errors, resets and waiting.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using com.Jallalia.MediaBridge.Plugin;
using System.Windows.Forms;
using System.Drawing.Imaging;
using ClientHandler = com.Jallalia.NetworkShared.PSocketClient;

namespace com.Jallalia.MediaBridge
{
    [Flags]
    public enum DVDCoverStyle
    {
        /// <summary>
        /// XmlEnum makes XmlSerializer write and read each member as the text "0" or "1" instead of
        /// its name.
        /// </summary>
        [System.Xml.Serialization.XmlEnum("0")]
        Front,
        [System.Xml.Serialization.XmlEnum("1")]
        Back
    }

    [Flags]
    public enum DVDCoverSize
    {
        [System.Xml.Serialization.XmlEnum("0")]
        Thumbnail,
        [System.Xml.Serialization.XmlEnum("1")]
        Full
    };

    public delegate void PluginChanged(object sender, IMBBridge plugin);
    public delegate void WorkingChanged(object sender, bool isWorking);
    public delegate void CacheModeChanged(object sender, bool usingCache);
    /// <summary>
    /// ClientHandler here is the alias for PSocketClient.
    /// </summary>
    public delegate void ClientHandlerConnected(object sender, ClientHandler client);
    public delegate void ClientHandlerDisconnected(object sender, ClientHandler client);
    public delegate void Error(object sender, String message);
    public delegate void ForceReset(object sender);
    public delegate void WaitModeChanged(Object sender, bool waiting, string message);
    public delegate void ClientCountChanged(Object sender, int count);
}
