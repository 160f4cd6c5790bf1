/*
 * Collects status from SNEBS messages sent by the video renderer and video engine services into
 * one PlayerStatus per software serial number, and pushes their changes as text lines to connected
 * TCP clients. ProcessMessage creates or updates players under _lockerPlayers, and their
 * PropertyChanged events go through AddEvent into a queue. The worker thread started by Start
 * drains that queue and writes each entry to every registered client through SendToClients. A
 * client can also send a serial number and get that player's current properties back on its own
 * connection. Start clears anything queued before it, and Stop or Dispose halt the listener and
 * drop pending events.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using Alvotor.Sockets.TCP;
using SNEBS = EltaTo.SNEBS;

namespace EltaTo.Landarex
{
    public class PlayerStatusManager:IDisposable
    {
        /// <summary>
        /// Guards _players and the live PlayerStatus objects, so a clone is never taken while
        /// ProcessMessage is applying an update.
        /// </summary>
        private object _lockerPlayers = new object();
        /// <summary>
        /// Keys are the software serial trimmed and upper-cased, so " abc " and "ABC" share one
        /// entry; the PlayerStatus keeps the serial as first received.
        /// </summary>
        private Dictionary<string, PlayerStatus> _players = new Dictionary<string, PlayerStatus>();

        private Thread _thread;
        /// <summary>
        /// Read by the worker without a lock, hence volatile; Stop sets it and Start clears it.
        /// </summary>
        private volatile bool _terminated;

        private TcpServerWriteOnly _tcpServer;


        /// <summary>
        /// Pending change entries for the worker; _lockerEventQueue is both their lock and the
        /// monitor the worker waits on.
        /// </summary>
        private Queue<StatusEventEntry> _eventQueue = new Queue<StatusEventEntry>();
        private object _lockerEventQueue = new object();


        /// <summary>
        /// Returns a deep clone rather than the live player, so the caller can read it outside the
        /// lock while updates continue; null for a null, empty or unknown serial.
        /// </summary>
        public PlayerStatus Find(string swSerialNo)
        {
            if (String.IsNullOrEmpty(swSerialNo)) return (null);

            string ssn = swSerialNo.Trim().ToUpper();

            lock (_lockerPlayers)
            {
                if (_players.ContainsKey(ssn))
                {
                    return (_players[ssn].DeepClone());
                }
            }

            return (null);
        }

        /// <summary>
        /// Pulses only when this entry made the queue non-empty, because the worker waits only on
        /// an empty queue; with two or more entries it is already awake or about to find work.
        /// </summary>
        public void AddEvent(string swSerialNo, string property, string value)
        {
            lock (_lockerEventQueue)
            {
                _eventQueue.Enqueue(new StatusEventEntry(swSerialNo, property, value));
                if (_eventQueue.Count == 1)
                {
                    Monitor.Pulse(_lockerEventQueue);
                }
            }
        }

        /// <summary>
        /// Creates the listener without opening it; Start sets address and port and calls Listen,
        /// and accepted connections are registered through TcpServer_OnConnectionAvailable.
        /// </summary>
        public PlayerStatusManager()
        {
            _tcpServer = new TcpServerWriteOnly(this);
            _tcpServer.OnConnectionAvailable += TcpServer_OnConnectionAvailable;
        }
        /// <summary>
        /// Same as Stop: it signals the worker and sets the listener inactive, but does not wait
        /// for the worker thread to end.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        public void ProcessMessage(SNEBS.SNEBSMessage message)
        {
            if (message == null) return;
            if (message.URI == null) return;

            // DISCARD ALL SNEBS MESSAGES NOT COMING FROM LANDAREX! //
            if (message.From == null) return;
            if (String.IsNullOrEmpty(message.From.SwSerialNo)) return;
            // Accepts a sender only if both its service class and ID match the video renderer, or
            // if its ID alone matches the video engine; everything else is dropped.
            if (!(
                (message.From.SvcClass.Equals(SNEBS.SNEBSConstants.SNEBS_SERVICE_CLASS_VIDEORENDERER, StringComparison.OrdinalIgnoreCase) &&
                message.From.SvcID.Equals(SNEBS.SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEORENDERER, StringComparison.OrdinalIgnoreCase)) ||
                message.From.SvcID.Equals(SNEBS.SNEBSConstants.SNEBS_SERVICE_ID_AYANEVIDEOENGINE, StringComparison.OrdinalIgnoreCase)
                        )) return;

            PlayerStatus player = null;
            lock (_lockerPlayers)
            {
                string ssn = message.From.SwSerialNo.Trim().ToUpper();

                if (_players.ContainsKey(ssn))
                {
                    player = _players[ssn];
                }
                else
                {
                    player = new PlayerStatus(message.From.SwSerialNo, message.From.HwSerialNo);
                    player.PropertyChanged += player_PropertyChanged;
                    _players.Add(ssn, player);
                }

                if (player == null)
                    return;

                // Process runs under _lockerPlayers; Monitor locks are re-entrant, so a
                // PropertyChanged raised on this same thread can lock again in
                // player_PropertyChanged without deadlocking.
                PlayerStatus.Process(player, message.URI, message.BodyAsString);
            }
        }

        /// <summary>
        /// Reads key and value from a clone taken under _lockerPlayers, so both come from one
        /// consistent state. Example: a change on a player with serial ABC1 calls AddEvent("ABC1",
        /// key, value), later sent as "ABC1/key=value".
        /// </summary>
        void player_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PlayerStatus player = sender as PlayerStatus;
            if (player == null) return;

            PlayerStatus player2 = null;
            lock (_lockerPlayers)
            {
                player2 = player.DeepClone();
            }

            if (player2 == null) return;

            string key = player2.Property_ToKey(e.PropertyName);
            string value = player2.Property_ToValue(e.PropertyName);

            AddEvent(player2.SwSerialNo, key, value);
        }


        /// <summary>
        /// Stop clears queued events and signals the old worker, Join waits until it leaves its
        /// loop, and only then is _terminated reset, so the old thread cannot see false again and
        /// keep running beside the new one.
        /// </summary>
        public void Start(int port, string address = "0.0.0.0")
        {
            Stop();
            if (_thread != null) _thread.Join();
            _terminated = false;

            _tcpServer.Address = address;
            _tcpServer.Port = port;
            _tcpServer.Listen();

            _thread = new Thread(Execute);
            // A background thread does not keep the process alive, and below-normal priority puts
            // broadcasting behind other work.
            _thread.IsBackground = true;
            _thread.Priority = ThreadPriority.BelowNormal;
            _thread.Start();
        }
        public void Stop()
        {
            // _terminated is set before the pulse under the queue lock, so a waiting worker wakes
            // and exits and one about to wait sees the flag first; pending entries are discarded.
            _tcpServer.Active = false;
            _terminated = true;
            lock (_lockerEventQueue)
            {
                _eventQueue.Clear();
                Monitor.Pulse(_lockerEventQueue);
            }
        }

        /// <summary>
        /// Takes one entry per pass and sends it after releasing the queue lock, so AddEvent is not
        /// held up by network writes; it waits only when the queue is empty.
        /// </summary>
        public void Execute()
        {
            // Cleared in Start before this thread starts, so a Stop that runs before this thread
            // starts is kept.
            while (!_terminated)
            {
                try
                {
                    StatusEventEntry msg = null;
                    lock (_lockerEventQueue)
                    {
                        if (_eventQueue.Count > 0)
                        {
                            msg = _eventQueue.Dequeue();
                        }
                    }

                    if (msg != null)
                    {
                        SendToClients(msg);
                    }
                }
                finally
                {
                    if (!_terminated)
                    {
                        // Count and _terminated are checked again under the lock, so a pulse sent after
                        // the dequeue above or by Stop is not missed.
                        lock (_lockerEventQueue)       //Sleep until next notification, or signal from above
                        {
                            if (_eventQueue.Count <= 0 && !_terminated)
                            {
                                // 1 * 60 * 1000 = 60000 ms; on timeout the loop just checks the
                                // queue again.
                                Monitor.Wait(_lockerEventQueue, 1 * 60 * 1000);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-connection handler that treats incoming text as a serial number and answers with
        /// that player's full property set.
        /// </summary>
        private class TcpServerWriteOnly : TcpServer
        {
            private PlayerStatusManager _mgr;

            public TcpServerWriteOnly(PlayerStatusManager Mgr) : base()
            {
                _mgr = Mgr;
            }

            /// <summary>
            /// Each receive is taken as one serial: "abc1\r\n" is trimmed to "abc1", which Find
            /// upper-cases to the key "ABC1". A zero-byte receive means the peer closed, any error
            /// ends the loop, and the connection is closed in every case.
            /// </summary>
            override protected void ProcessRequest(TcpClient tcpClient)
            {
                base.ProcessRequest(tcpClient);
                if (tcpClient == null) return;

                try
                {
                    while (tcpClient.Connected)
                    {
                        // At most 10240 bytes per read; longer input arrives over several reads,
                        // each looked up on its own.
                        byte[] buffer = new byte[10240];
                        int available = tcpClient.Client.Receive(buffer);
                        if (available == 0) break;

                        NetworkStream ns = tcpClient.GetStream();
                        if (ns == null)
                        {
                            throw new ArgumentNullException("NetworkStream");
                        }
                        if (!ns.CanWrite)
                        {
                            throw new ArgumentException("Cannot write to NetworkStream");
                        }

                        string ssn = Encoding.ASCII.GetString(buffer, 0, available).Trim();
                        PlayerStatus player = null;

                        if (_mgr != null)
                        {
                            player = _mgr.Find(ssn);
                        }

                        if (player != null)
                        {
                            // One line per property of the clone; a failed write skips only that
                            // line and the loop goes on.
                            foreach (string property in player.ListProperties())
                            {
                                StatusEventEntry msg = new StatusEventEntry(player.SwSerialNo, player.Property_ToKey(property), player.Property_ToValue(property));
                                try
                                {
                                    Byte[] sendBytes = Encoding.ASCII.GetBytes(msg.ToString() + "\r\n");
                                    ns.Write(sendBytes, 0, sendBytes.Length);
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // Sent for an empty or unknown serial, since Find returns null for
                            // both.
                            Byte[] sendBytes = Encoding.ASCII.GetBytes("Error: Do NOT send data to the server.\r\n");
                            ns.Write(sendBytes, 0, sendBytes.Length);
                        }
                        ns.Flush();
                    }
                }
                catch
                {
                }
                finally
                {
                    tcpClient.Close();
                }
            }
        }


        /// <summary>
        /// Fixed after construction through private setters; ToString gives the wire line without
        /// its CRLF.
        /// </summary>
        public class StatusEventEntry
        {
            private string _swSerialNo = "";
            private string _property = "";
            private string _value = "";

            public string SwSerialNo
            {
                get { return (_swSerialNo); }
                private set { _swSerialNo = value; }
            }
            public string Property
            {
                get { return (_property); }
                private set { _property = value; }
            }
            public string Value
            {
                get { return (_value); }
                private set { _value = value; }
            }

            public StatusEventEntry(string swSerialNo, string property, string value)
            {
                SwSerialNo = swSerialNo;
                Property = property;
                Value = value;
            }

            /// <summary>
            /// Format is serial/property=value, with "Server" for a null or empty serial: ("",
            /// "State", "1") gives "Server/State=1".
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                if (String.IsNullOrEmpty(SwSerialNo))
                    sb.Append("Server");
                else
                    sb.Append(SwSerialNo);
                sb.Append("/");
                sb.Append(Property);
                sb.Append("=");
                sb.Append(Value);
                return (sb.ToString());
            }

        }



        /// <summary>
        /// Connections registered by TcpServer_OnConnectionAvailable; the list itself is the lock
        /// for adding and broadcasting.
        /// </summary>
        private List<TcpClient> _clients = new List<TcpClient>();

        void TcpServer_OnConnectionAvailable(TcpServer tcpServer, TcpClient tcpClient)
        {
            lock (_clients)
            {
                _clients.Add(tcpClient);
            }
        }

        /// <summary>
        /// Walks backwards so Remove inside the loop does not shift entries not yet visited. A
        /// client is dropped when it reports not connected, when that check throws, or when the
        /// write fails. Writes happen under the list lock, so a new connection waits until the
        /// broadcast ends.
        /// </summary>
        private void SendToClients(StatusEventEntry msg)
        {
            if (msg == null) return;

            lock (_clients)
            {
                for (int index = _clients.Count - 1; index >= 0; index--)
                {
                    TcpClient client = _clients[index];
                    try
                    {
                        if (!client.Connected)
                        {
                            _clients.Remove(client);
                            continue;
                        }
                    }
                    catch
                    {
                        _clients.Remove(client);
                        continue;
                    }

                    try
                    {
                        NetworkStream ns = client.GetStream();
                        if (ns == null)
                        {
                            throw new ArgumentNullException("NetworkStream");
                        }
                        if (!ns.CanWrite)
                        {
                            throw new ArgumentException("Cannot write to NetworkStream");
                        }

                        Byte[] sendBytes = Encoding.ASCII.GetBytes(msg.ToString() + "\r\n");
                        ns.Write(sendBytes, 0, sendBytes.Length);
                        ns.Flush();
                    }
                    catch
                    {
                        _clients.Remove(client);
                    }
                }
            }
        }

    }
}
