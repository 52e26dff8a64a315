// Stand-in for Photon PUN classic: offline play on this machine only (one local player, RPCs called at once).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable {
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public struct PhotonMessageInfo {
    public PhotonPlayer sender;
    public PhotonView photonView;
    public double timestamp;
}

public class PhotonPlayer {
    public int ID { get; }
    public string NickName { get; set; } = "";
    public bool IsLocal { get; }
    public bool IsMasterClient { get; }

    public PhotonPlayer(int id, bool isLocal, bool isMasterClient) => (ID, IsLocal, IsMasterClient) = (id, isLocal, isMasterClient);
}

public class RoomOptions {
    public byte MaxPlayers;
}

public class TypedLobby { }

public class Room {
    public string Name { get; internal set; }
    public int MaxPlayers { get; internal set; }
}

// Values written with SendNext and read back with ReceiveNext in the same order.
public class PhotonStream {
    private readonly List<object> data;
    private int readIndex;

    public PhotonStream(bool write, object[] data = null) {
        isWriting = write;
        this.data = data == null ? new List<object>() : new List<object>(data);
    }

    public bool isWriting { get; }
    public int Count => data.Count;

    public void SendNext(object value) => data.Add(value);
    public object ReceiveNext() => data[readIndex++];
    public object[] ToArray() => data.ToArray();
}

public class PhotonView : Photon.MonoBehaviour {
    private int id;

    public int viewID { get => id; set => PhotonNetwork.Register(this, value); }

    public PhotonPlayer owner => PhotonNetwork.player;
    public bool isMine => true;

    public static PhotonView Find(int viewID) => PhotonNetwork.FindView(viewID);

    internal void SetId(int value) => id = value;

    // A view without an id, or copied with the id of a live view, gets a fresh one.
    private void Awake() => PhotonNetwork.Register(this, id);

    private void OnDestroy() => PhotonNetwork.Unregister(this);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
        if (target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered)
            Deliver(methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) {
        if (targetPlayer != null && targetPlayer.IsLocal)
            Deliver(methodName, parameters);
    }

    // Calls every [PunRPC] method of that name (and argument count) on this GameObject's scripts.
    private void Deliver(string methodName, object[] parameters) {
        parameters = parameters ?? new object[0];
        var info = new PhotonMessageInfo { sender = PhotonNetwork.player, photonView = this, timestamp = Time.time };
        bool found = false;
        foreach (var behaviour in GetComponents<UnityEngine.MonoBehaviour>()) {
            var seen = new HashSet<MethodInfo>();
            for (var type = behaviour.GetType(); type != null; type = type.BaseType) {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true) || !seen.Add(method.GetBaseDefinition()))
                        continue;
                    var ps = method.GetParameters();
                    bool withInfo = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                    if (ps.Length != parameters.Length && !withInfo)
                        continue;
                    found = true;
                    var args = withInfo ? parameters.Append(info).ToArray() : parameters;
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
        }
        if (!found)
            Debug.LogError("PhotonView " + viewID + ": no [PunRPC] method " + methodName + " with " + parameters.Length + " arguments on " + name);
    }
}

public static class PhotonNetwork {
    private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    private static int lastId;

    public static readonly PhotonPlayer player = new PhotonPlayer(1, true, true);

    public static bool offlineMode;
    public static bool automaticallySyncScene;

    static PhotonNetwork() {
        Engine.Resetting += () => {
            views.Clear();
            lastId = 0;
            LeaveRoom();
        };
    }

    // Only this machine takes part, so its player is the master client and the whole list.
    public static bool isMasterClient => player.IsMasterClient;
    public static PhotonPlayer[] playerList => new[] { player };

    public static string playerName { get => player.NickName; set => player.NickName = value; }

    public static bool inRoom => room != null;
    public static Room room { get; private set; }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
        if (inRoom) {
            Debug.LogError("CreateRoom: already in room " + room.Name);
            return false;
        }
        room = new Room { Name = roomName ?? Guid.NewGuid().ToString(), MaxPlayers = roomOptions == null ? 0 : roomOptions.MaxPlayers };
        return true;
    }

    public static void LeaveRoom() => room = null;

    public static void LoadLevel(string levelName) => SceneManager.LoadScene(levelName);

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab \"" + prefabName + "\" registered in Resources");
            return null;
        }
        // The prefab is an asset, so placing it for the copy puts the clone there before its Awake.
        var pt = prefab.transform;
        var old = (pt.position, pt.rotation);
        (pt.position, pt.rotation) = (position, rotation);
        var clone = UnityEngine.Object.Instantiate(prefab);
        (pt.position, pt.rotation) = old;
        // Awake already gave the active views fresh ids; the others get theirs now.
        foreach (var view in clone.GetComponentsInChildren<PhotonView>(true)) {
            if (FindView(view.viewID) != view)
                Register(view, 0);
        }
        return clone;
    }

    public static void Destroy(PhotonView targetView) => UnityEngine.Object.Destroy(targetView.gameObject);
    public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

    // Gives the view that id, or a fresh one for 0 or an id held by another view, and makes it findable.
    internal static void Register(PhotonView view, int id) {
        Unregister(view);
        while (id == 0 || views.ContainsKey(id))
            id = ++lastId;
        view.SetId(id);
        views[id] = view;
    }

    internal static void Unregister(PhotonView view) {
        if (views.TryGetValue(view.viewID, out var current) && ReferenceEquals(current, view))
            views.Remove(view.viewID);
    }

    internal static PhotonView FindView(int id) => views.TryGetValue(id, out var view) && view ? view : null;
}

namespace Photon {
    public class MonoBehaviour : UnityEngine.MonoBehaviour {
        private PhotonView cachedView;

        public PhotonView photonView => cachedView ? cachedView : (cachedView = GetComponent<PhotonView>());
    }

    public class PunBehaviour : MonoBehaviour { }
}
