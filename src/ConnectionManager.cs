/*
 * Finds an online opponent over Socket.IO and relays turn actions between the two players, or
 * falls back to a randomly generated AI opponent if no match completes in time. Start packs the
 * local profile into a JSON string. Connect opens a socket on the namespace chosen by
 * GameData.roomId and registers the handlers. Matching is a handshake. On CONNECTED the client
 * emits WHOCANPLAY with its id. A free peer answers ICANPLAY, and each side emits MYDATA. The
 * peer's profile arrives as OPPONENTDATA, which fills GameData and cancels the AI timer. Leaving,
 * the timeout or GameOver close the manager and destroy this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SocketIO;
using SocketIO.Events;
using SocketIO.JSON;
using UnityEngine;

namespace BowlingStars3D
{
    public class ConnectionManager : MonoBehaviour
    {
        public static ConnectionManager instance;
        public SocketManager Manager;
        public string serverUrl = "https://game-server.example:9001/bowlingapp.io/";
        GameData GameData;
        private NetManager netManager;

        private Socket Socket;
        /// <summary>
        /// Indexed by roomId - 1, so roomId must be 1 to 5; roomId 2 selects "/europe".
        /// </summary>
        private string[] Rooms = { "/africa", "/europe", "/asia", "/america", "/australia" };

        /// <summary>
        /// True until an opponent is chosen. After that, WHOCANPLAY is ignored and ICANPLAY is
        /// accepted only from opponentId.
        /// </summary>
        private bool iCanPlay = true;

        private string mySocketId;
        private string opponentId;

        private bool myDataSent;
        private string myData;
        void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }
        // Use this for initialization
        void Start()
        {
            GameData = GameData.instance;
            netManager = NetManager.instance;
            mySocketId = string.Empty;
            opponentId = string.Empty;

            // These keys must match the ones OnOpponentData reads from the peer's profile.
            Dictionary<string, object> myDictionary = new Dictionary<string, object>();
            myDictionary["ID"] = GameData.userID;
            myDictionary["Name"] = GameData.userName;
            myDictionary["FBID"] = GameData.userFBID;
            myDictionary["Chips"] = GameData.userChips;
            myDictionary["Ball"] = GameData.userBall;
            myDictionary["Pin"] = GameData.userPin;

            myData = Json.Encode(myDictionary);
        }

        /// <summary>
        /// Relies on Start having set GameData and myData. Each call builds a new SocketManager.
        /// </summary>
        public void Connect()
        {            
            Manager = new SocketManager(new System.Uri(serverUrl), new SocketOptions());
            Socket = Manager.GetSocket(Rooms[GameData.roomId - 1]);
            Socket.Once("CONNECTED", OnConnected);
            Socket.On("WHOCANPLAY", MyResponse);
            Socket.On("ICANPLAY", OpponentResponse);
            Socket.On("OPPONENTDATA", OnOpponentData);
            Socket.On("SHOOT", OnShoot);
            Socket.On("CHANGEPOSITION", OnChangePosition);
            Socket.On("CHANGEBALL", OnChangeBall);
            Socket.On("CHANGEPIN", OnChangePin);
            Socket.On("LEAVE", OnOpponentLeave);
            Socket.On(SocketIOEventTypes.Error, (socket, packet, args) => Debug.LogError(string.Format("Error: {0}", args[0].ToString())));
        }
        void OnConnected(Socket socket, Packet packet, params object[] args)
        {
            // args[0] is taken as this client's socket id, which MyResponse uses to ignore its own
            // WHOCANPLAY.
            mySocketId = args[0].ToString();
            Socket.Emit("WHOCANPLAY", mySocketId);
            StartCoroutine("WaitForOpponents");
        }
        void OpponentResponse(Socket socket, Packet packet, params object[] args)
        {
            // ICANPLAY from X while free is accepted and MYDATA is sent to X. A later ICANPLAY
            // from Y is dropped, while a repeat from X sends MYDATA again.
            if (!iCanPlay && args[0].ToString() != opponentId) return;
            iCanPlay = false;
            opponentId = args[0].ToString();
            Socket.Emit("MYDATA", opponentId, myData);
            myDataSent = true;
        }

        void MyResponse(Socket socket, Packet packet, params object[] args)
        {
            string otherPlayerId = args[0].ToString();
            if (iCanPlay && otherPlayerId != mySocketId)
            {
                opponentId = otherPlayerId;
                iCanPlay = false;
                Socket.Emit("ICANPLAY", opponentId, mySocketId);
            }
        }
        void OnOpponentData(Socket socket, Packet packet, params object[] args)
        {
            // A peer profile arrived, so the AI fallback timer is cancelled and AiPlayer 0 marks
            // the opponent as human.
            StopCoroutine("WaitForOpponents");
            Dictionary<string, object> results = Json.Decode(args[0].ToString()) as Dictionary<string, object>;
            GameData.opponentID = long.Parse(results["ID"].ToString());
            GameData.opponentName = results["Name"].ToString();
            GameData.opponentFBID = results["FBID"].ToString();
            GameData.opponentChips = long.Parse(results["Chips"].ToString());
            GameData.opponentBall = int.Parse(results["Ball"].ToString());
            GameData.opponentPin = int.Parse(results["Pin"].ToString());
            GameData.AiPlayer = 0;
            StartCoroutine("Wait5sec");
            // The opponent's picture is loaded only when the FBID is longer than four characters.
            if (GameData.opponentFBID.Length > 4)
            {
                StartCoroutine(netManager.LoadUserPicture("opponent"));
            }
            // The side that was answered via ICANPLAY has not sent its profile yet, so it replies
            // here once.
            if (!myDataSent)
            {
                Socket.Emit("MYDATA", opponentId, myData);
                myDataSent = true;
            }
        }
        void OnOpponentLeave(Socket socket, Packet packet, params object[] args)
        {
            GuiController.instance.showWin();
            GameData.opponentConnected = false;
            Manager.Close();
            Destroy(gameObject);
        }

        void OnShoot(Socket socket, Packet packet, params object[] args)
        {
            Dictionary<string, object> results = Json.Decode(args[0].ToString()) as Dictionary<string, object>;

            Vector3 direction = GameData.StringToVector3(results["direction"].ToString());
            // Parsed with the invariant culture, matching SendShoot, so the decimal separator
            // agrees across locales.
            float shootTime = float.Parse(results["shootTime"].ToString(), CultureInfo.InvariantCulture);

            GameObject.Find("GameController").GetComponent<GameController>().PlayerShoot(direction, shootTime);

        }
        void OnChangePin(Socket socket, Packet packet, params object[] args)
        {
            GameData.opponentPin = int.Parse(args[0].ToString());
        }
        void OnChangeBall(Socket socket, Packet packet, params object[] args)
        {
            GameData.opponentBall = int.Parse(args[0].ToString());
        }
        void OnChangePosition(Socket socket, Packet packet, params object[] args)
        {
            GameObject.Find("GameController").GetComponent<GameController>().ReceivedPosition(float.Parse(args[0].ToString()));
        }

        IEnumerator WaitForOpponents()
        {
            // AI fallback after a random 10 to 20 seconds. AiPlayer becomes 1 or 2, and chips are
            // the user's plus 1000 to 49000 in steps of 1000. Ball and pin fall in 0 to roomId +
            // 2.
            yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 20f));

            GameData.AiPlayer = UnityEngine.Random.Range(1, 3);
            GameData.opponentID = UnityEngine.Random.Range(1000, 99999);
            GameData.opponentName = "Player" + GameData.opponentID;
            GameData.opponentChips = Convert.ToInt64(GameData.userChips + UnityEngine.Random.Range(1, 50) * 1000);
            GameData.opponentBall = UnityEngine.Random.Range(0, GameData.roomId + 3);
            GameData.opponentPin = UnityEngine.Random.Range(0, GameData.roomId + 3);
            // Removing the LEAVE handler before closing keeps a late LEAVE from showing a win
            // after the fallback.
            Socket.Off("LEAVE");
            Manager.Close();
            GameData.opponentConnected = true;
            Destroy(gameObject);
        }
        /// <summary>
        /// Sets opponentConnected only five seconds after a human opponent's data arrives.
        /// </summary>
        IEnumerator Wait5sec()
        {
            yield return new WaitForSeconds(5);
            GameData.opponentConnected = true;
        }

        public void GameOver()
        {
            Socket.Off("LEAVE");
            Manager.Close();
            GameData.opponentConnected = false;
            Destroy(gameObject);
        }

        #region CommandsToOpponent

        public void SendLeave()
        {
            // OnLeave runs as the acknowledgement callback, so the loss screen and shutdown follow
            // the server's answer.
            Socket.Emit("ILEAVE", OnLeave, opponentId);
        }
        void OnLeave(Socket socket, Packet packet, params object[] args)
        {
            GuiController.instance.showLost();
            Manager.Close();
            Destroy(gameObject);
        }
        /// <summary>
        /// Sends GameData.userBall (and SendChangePin sends GameData.userPin), so GameData must be
        /// updated before the call.
        /// </summary>
        public void SendChangeBall(int ballId)
        {
            Socket.Emit("CHANGEBALL", opponentId, GameData.userBall);
        }
        public void SendChangePin(int pinId)
        {
            Socket.Emit("CHANGEPIN", opponentId, GameData.userPin);
        }
        public void SendChangePosition(float pos)
        {
            Socket.Emit("CHANGEPOSITION", opponentId, pos);
        }
        /// <summary>
        /// Both values are sent as strings inside JSON; OnShoot on the peer decodes them with the
        /// matching GameData and invariant-culture conversions.
        /// </summary>
        public void SendShoot(Vector3 direction, float shootTime)
        {
            Dictionary<string, object> results = new Dictionary<string, object>();
            results["direction"] = GameData.Vector3ToString(direction);
            results["shootTime"] = shootTime.ToString(CultureInfo.InvariantCulture);
            Socket.Emit("SHOOT", opponentId, Json.Encode(results));
        }
        #endregion
    }
}
